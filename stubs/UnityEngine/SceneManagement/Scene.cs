// Stand-in for UnityEngine.SceneManagement.Scene (Unity engine): a handle onto a scene record kept
// by SceneManager; objects belong to the scene of their root.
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
    }
}
