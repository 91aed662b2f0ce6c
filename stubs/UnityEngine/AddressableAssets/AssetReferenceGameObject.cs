// Stand-in for UnityEngine.AddressableAssets.AssetReferenceGameObject (Unity Addressables): an
// AssetReference to a GameObject (a prefab). LoadAssetAsync returns a handle that is already done:
// Succeeded with the GameObject registered under the key, otherwise Failed (see Addressables.cs).
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReferenceGameObject : AssetReference
    {
        public AssetReferenceGameObject()
        {
        }

        public AssetReferenceGameObject(string guid) : base(guid)
        {
        }

        public AsyncOperationHandle<GameObject> LoadAssetAsync()
        {
            return Addressables.Load<GameObject>(m_AssetGUID);
        }
    }
}
