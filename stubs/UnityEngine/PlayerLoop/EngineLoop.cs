// Stand-in for Unity's player loop (Unity engine): the host steps frames here. One Step() runs the
// fixed steps due (FixedUpdate, physics, WaitForFixedUpdate), then Start, Update, Invoke timers,
// coroutines, LateUpdate and the end of the frame (WaitForEndOfFrame, delayed Destroy).
using UnityEngine.SceneManagement;

namespace UnityEngine.PlayerLoop
{
    public static class EngineLoop
    {
        private static double fixedAccumulator;

        /// <summary>Simulated seconds per frame (before Time.timeScale); default 0.02.</summary>
        public static float FrameTime { get; set; } = 0.02f;

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.frameCount++;
            SceneManager.RunPendingLoads();

            float delta = FrameTime * Time.timeScale;
            fixedAccumulator += delta;
            float fixedStep = Time.fixedDeltaTime;
            while (fixedStep > 0f && fixedAccumulator + 1e-6 >= fixedStep)
            {
                fixedAccumulator -= fixedStep;
                Time.fixedTimeValue += fixedStep;
                Time.inFixedStep = true;
                UnityRuntime.RunStarts();
                UnityRuntime.RunFixedUpdate();
                if (Physics.autoSimulation) Physics.Simulate(fixedStep);
                Coroutines.RunFixedPhase();
                Time.inFixedStep = false;
            }

            Time.frameDelta = delta;
            Time.frameTime += delta;
            UnityRuntime.RunStarts();
            UnityRuntime.updateTick++;
            UnityRuntime.RunUpdate();
            Invokes.Run();
            Coroutines.RunUpdatePhase();
            UnityRuntime.RunLateUpdate();
            Coroutines.RunEndOfFramePhase();
            UnityRuntime.RunDestroys();
            UnityRuntime.Compact();
        }

        /// <summary>Destroys every object at once (OnDisable/OnDestroy run), drops pending coroutines,
        /// invokes, destroys and scene loads, starts a fresh active scene (sceneLoaded handlers are
        /// cleared), resets Time to zero (timeScale 1, fixedDeltaTime 0.02), turns
        /// Physics.autoSimulation back on and reseeds Random. Layer names and FrameTime are kept.</summary>
        public static void Reset(int seed = 0)
        {
            UnityRuntime.DestroyAll();
            SceneManager.ResetScenes();
            Time.ResetClock();
            fixedAccumulator = 0;
            Physics.autoSimulation = true;
            Random.InitState(seed);
            Object.nextInstanceId = 1;
        }

        /// <summary>Names a layer for LayerMask.NameToLayer.</summary>
        public static void DefineLayer(int index, string name) => LayerMask.SetLayerName(index, name);
    }
}
