// Stand-in for UnityEngine.Coroutine (Unity engine) and the scheduler that resumes coroutines in
// the frame loop: yield null / WaitForSeconds / custom instructions after Update, WaitForFixedUpdate
// after each physics step, WaitForEndOfFrame at the end of the frame; nested routines run inline.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, FixedUpdate, EndOfFrame, Routine }

        internal MonoBehaviour owner;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal Wait wait;
        internal int stamp;
        internal double resumeAt;
        internal bool done;
        internal bool completed;
        internal List<Coroutine> waiters;

        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> all = new List<Coroutine>();
        private static readonly List<Coroutine> snapshot = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner?.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Add(routine);
            all.Add(c);
            Advance(c);
            return c;
        }

        public static void Stop(MonoBehaviour owner, Coroutine c)
        {
            if (c != null && c.owner == owner) c.done = true;
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in all)
                if (ReferenceEquals(c.owner, owner)) c.done = true;
        }

        public static void Clear() => all.Clear();

        /// <summary>Runs the coroutine until its next yield.</summary>
        private static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack[c.stack.Count - 1];
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.RemoveAt(c.stack.Count - 1);
                    if (c.stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                switch (top.Current)
                {
                    case null:
                        c.wait = Coroutine.Wait.NextFrame;
                        c.stamp = UnityRuntime.updateTick;
                        return;
                    case WaitForSeconds w:
                        c.wait = Coroutine.Wait.Seconds;
                        c.stamp = UnityRuntime.updateTick;
                        c.resumeAt = Time.timeAsDouble + w.seconds;
                        return;
                    case WaitForFixedUpdate _:
                        c.wait = Coroutine.Wait.FixedUpdate;
                        return;
                    case WaitForEndOfFrame _:
                        c.wait = Coroutine.Wait.EndOfFrame;
                        return;
                    case Coroutine child:
                        if (child.completed) continue;
                        c.wait = Coroutine.Wait.Routine;
                        (child.waiters ??= new List<Coroutine>()).Add(c);
                        return;
                    case IEnumerator nested:
                        c.stack.Add(nested);
                        continue;
                    default:
                        c.wait = Coroutine.Wait.NextFrame;
                        c.stamp = UnityRuntime.updateTick;
                        return;
                }
            }
        }

        private static void Finish(Coroutine c)
        {
            c.done = true;
            c.completed = true;
            if (c.waiters == null) return;
            foreach (Coroutine waiter in c.waiters)
                if (!waiter.done && waiter.wait == Coroutine.Wait.Routine) Advance(waiter);
            c.waiters = null;
        }

        /// <summary>After Update: yield null, WaitForSeconds, custom instructions.</summary>
        public static void RunUpdatePhase()
        {
            Take();
            double now = Time.timeAsDouble;
            foreach (Coroutine c in snapshot)
            {
                if (c.done || c.stamp >= UnityRuntime.updateTick) continue;
                if (c.wait == Coroutine.Wait.NextFrame || (c.wait == Coroutine.Wait.Seconds && now + 1e-5 >= c.resumeAt))
                    Advance(c);
            }
        }

        public static void RunFixedPhase() => RunKind(Coroutine.Wait.FixedUpdate);

        public static void RunEndOfFramePhase() => RunKind(Coroutine.Wait.EndOfFrame);

        private static void RunKind(Coroutine.Wait kind)
        {
            Take();
            foreach (Coroutine c in snapshot)
                if (!c.done && c.wait == kind) Advance(c);
        }

        private static void Take()
        {
            snapshot.Clear();
            snapshot.AddRange(all);
        }

        public static void Compact() => all.RemoveAll(c => c.done);
    }
}
