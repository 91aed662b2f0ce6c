// Stand-in for UnityEngine.SceneManagement.Scene (Unity engine): a handle onto a scene record kept
// by SceneManager; objects belong to the scene of their root.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public int handle => m_Handle;

        public string name => SceneManager.Record(m_Handle)?.name;

        public bool isLoaded => SceneManager.Record(m_Handle)?.loaded ?? false;

        public bool IsValid() => SceneManager.Record(m_Handle) != null;

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (Object o in UnityRuntime.objects)
                if (o is GameObject go && !go.isDestroyed && go.transform.parentField == null && go.sceneHandle == m_Handle)
                    roots.Add(go);
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;

        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;

        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;

        public override int GetHashCode() => m_Handle;
    }
}
