// Stand-in for MonoBehaviour.Invoke timers (Unity engine): the named method runs once the simulated
// time reaches its due time, after Update; CancelInvoke drops the target's pending calls of a method.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Invokes
    {
        private struct Entry
        {
            public MonoBehaviour target;
            public string method;
            public double due;
            public long order;
        }

        private static readonly List<Entry> pending = new List<Entry>();
        private static readonly List<Entry> due = new List<Entry>();
        private static long counter;

        public static void Add(MonoBehaviour target, string method, float time)
        {
            pending.Add(new Entry { target = target, method = method, due = Time.timeAsDouble + time, order = counter++ });
        }

        public static void Clear() => pending.Clear();

        public static void Cancel(MonoBehaviour target, string method) =>
            pending.RemoveAll(e => ReferenceEquals(e.target, target) && e.method == method);

        public static void Run()
        {
            double now = Time.timeAsDouble + 1e-5;
            due.Clear();
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                if (pending[i].due > now) continue;
                due.Add(pending[i]);
                pending.RemoveAt(i);
            }
            if (due.Count == 0) return;
            due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.order.CompareTo(b.order));
            foreach (Entry e in due)
            {
                if (!e.target) continue;
                var m = Messages.Find(e.target.GetType(), e.method);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
                else Messages.Call(m, e.target);
            }
        }
    }
}
