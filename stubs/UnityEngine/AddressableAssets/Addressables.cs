// Stand-in for UnityEngine.AddressableAssets.Addressables (Unity Addressables): the catalogue of
// loadable assets. The catalogue is a registry the host fills (helper of this stand-in, not
// Unity's API):
//     Addressables.Register(string key, Object asset)   // a later call for a key replaces it
// An AssetReference whose key is registered loads that asset at once; a key that is not
// registered, or whose asset is destroyed or of another type, gives a Failed handle.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, Object> Registry = new Dictionary<string, Object>();

        public static void Register(string key, Object asset)
        {
            Registry[key] = asset;
        }

        internal static AsyncOperationHandle<TObject> Load<TObject>(string key) where TObject : Object
        {
            if (key != null && Registry.TryGetValue(key, out Object asset) && asset != null && asset is TObject result)
            {
                return new AsyncOperationHandle<TObject>(AsyncOperationStatus.Succeeded, result);
            }
            return new AsyncOperationHandle<TObject>(AsyncOperationStatus.Failed, null);
        }
    }
}
