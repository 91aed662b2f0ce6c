// Stand-in for UnityEngine.MonoBehaviour (Unity engine): coroutines and Invoke timers, run by the
// frame loop in UnityEngine.PlayerLoop.EngineLoop.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool startPending;
        internal Messages.Table messages;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine);

        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time);

        public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);
    }
}
