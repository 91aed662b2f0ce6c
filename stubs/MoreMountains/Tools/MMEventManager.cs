// Stand-in for MoreMountains.Tools.MMEventManager (MoreMountains Tools): a static registry of
// listeners per event type T (a struct). TriggerEvent calls OnMMEvent on every listener registered
// for T, in registration order, over a snapshot of the list: a listener may register or unregister
// during dispatch; one unregistered meanwhile is skipped, one added meanwhile waits for the next
// event. A listener registered twice is held once. Listeners that are destroyed Unity objects
// (Unity's fake null) are dropped when an event is dispatched.
using System.Collections.Generic;

namespace MoreMountains.Tools
{
    public static class MMEventManager
    {
        private static class Listeners<T> where T : struct
        {
            public static readonly List<MMEventListener<T>> List = new List<MMEventListener<T>>();
        }

        public static void AddListener<T>(MMEventListener<T> listener) where T : struct
        {
            if (!Listeners<T>.List.Contains(listener))
            {
                Listeners<T>.List.Add(listener);
            }
        }

        public static void RemoveListener<T>(MMEventListener<T> listener) where T : struct
        {
            Listeners<T>.List.Remove(listener);
        }

        public static void TriggerEvent<T>(T newEvent) where T : struct
        {
            List<MMEventListener<T>> list = Listeners<T>.List;
            MMEventListener<T>[] snapshot = list.ToArray();
            foreach (MMEventListener<T> listener in snapshot)
            {
                if (listener is UnityEngine.Object unityObject && unityObject == null)
                {
                    list.Remove(listener);
                    continue;
                }
                if (!list.Contains(listener))
                {
                    continue;
                }
                listener.OnMMEvent(newEvent);
            }
        }
    }
}
