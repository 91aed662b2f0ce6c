// Stand-in for UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus (Unity
// Addressables / Resource Manager): how a load ended.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }
}
