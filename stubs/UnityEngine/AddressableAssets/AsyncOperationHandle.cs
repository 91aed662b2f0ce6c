// Stand-in for UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<T> (Unity
// Addressables / Resource Manager): the handle of a load. In this stand-in every load is finished
// when its handle is returned, so a handler added to Completed runs at once (Unity also calls a
// handler added to a finished operation straight away); removing one does nothing.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(AsyncOperationStatus status, TObject result)
        {
            Status = status;
            Result = result;
        }

        public AsyncOperationStatus Status { get; }

        public TObject Result { get; }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { value?.Invoke(this); }
            remove { }
        }
    }
}
