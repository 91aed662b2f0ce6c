// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): scene records, the active
// scene and loading. A load happens at the start of the next frame: in Single mode every root object
// not kept by DontDestroyOnLoad is destroyed, a new active scene is made, then sceneLoaded is raised
// (the host builds the scene's content in its handler).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class SceneRecord
        {
            public string name;
        }

        private static readonly Dictionary<int, SceneRecord> scenes = new Dictionary<int, SceneRecord>();
        private static readonly List<(string name, LoadSceneMode mode)> pending = new List<(string, LoadSceneMode)>();
        private static int nextHandle = 1;
        private static int activeHandle;
        private static int dontDestroyHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            ResetScenes();
        }

        internal static SceneRecord Record(int handle) => scenes.TryGetValue(handle, out SceneRecord r) ? r : null;

        private static Scene NewScene(string name)
        {
            int handle = nextHandle++;
            scenes[handle] = new SceneRecord { name = name };
            return new Scene(handle);
        }

        public static Scene GetActiveScene() => new Scene(activeHandle);

        internal static Scene DontDestroyOnLoadScene()
        {
            if (dontDestroyHandle == 0) dontDestroyHandle = NewScene("DontDestroyOnLoad").handle;
            return new Scene(dontDestroyHandle);
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => pending.Add((sceneName, mode));

        internal static void RunPendingLoads()
        {
            while (pending.Count > 0)
            {
                var (name, mode) = pending[0];
                pending.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                {
                    foreach (Object o in UnityRuntime.objects.ToArray())
                        if (o is GameObject go && !go.isDestroyed && go.transform.parentField == null && go.sceneHandle != dontDestroyHandle)
                            UnityRuntime.DestroyNow(go);
                }
                Scene scene = NewScene(name);
                if (mode == LoadSceneMode.Single) activeHandle = scene.handle;
                sceneLoaded?.Invoke(scene, mode);
            }
        }

        /// <summary>EngineLoop.Reset: one fresh active scene, no pending loads, no sceneLoaded handlers.</summary>
        internal static void ResetScenes()
        {
            scenes.Clear();
            pending.Clear();
            sceneLoaded = null;
            nextHandle = 1;
            dontDestroyHandle = 0;
            activeHandle = NewScene("Untitled").handle;
        }
    }
}
