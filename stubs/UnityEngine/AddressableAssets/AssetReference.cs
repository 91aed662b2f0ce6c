// Stand-in for UnityEngine.AddressableAssets.AssetReference (Unity Addressables): a serialized
// reference to an addressable asset by key (Unity's asset GUID). The key is set by the
// constructor, as in Unity, and is copied with the object that holds the reference. Assets come
// from the host's registry (see Addressables.cs) and stay owned by it, so ReleaseAsset has
// nothing to free.
using System;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] protected string m_AssetGUID;

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public virtual void ReleaseAsset()
        {
        }
    }
}
