// Stand-in for Unity's native object registry and life cycle (Unity engine): every live Object,
// Awake/OnEnable/Start/OnDisable/OnDestroy dispatch, activation of hierarchies and delayed Destroy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class UnityRuntime
    {
        internal static readonly List<Object> objects = new List<Object>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        private static readonly List<(Object target, double due)> pendingDestroy = new List<(Object, double)>();
        private static readonly List<MonoBehaviour> snapshot = new List<MonoBehaviour>();
        internal static int updateTick;
        private static bool needsCompaction;

        public static void Register(Object o) => objects.Add(o);

        // ---- Queries ----

        private static bool IsActive(Object o)
        {
            if (o.isDestroyed) return false;
            if (o is Component c) return c.gameObjectField != null && c.gameObjectField.activeInHierarchy;
            if (o is GameObject go) return go.activeInHierarchy;
            return true;
        }

        /// <summary>The live objects of the type that are not on an inactive object, in creation order.</summary>
        public static List<Object> FindAll(Type type)
        {
            var found = new List<Object>();
            foreach (Object o in objects)
                if (type.IsInstanceOfType(o) && IsActive(o)) found.Add(o);
            return found;
        }

        /// <summary>
        /// The first match in creation order is returned here; Unity's FindObjectOfType makes no
        /// promise about which of several matches it gives.
        /// </summary>
        public static Object FindFirst(Type type)
        {
            foreach (Object o in objects)
                if (type.IsInstanceOfType(o) && IsActive(o)) return o;
            return null;
        }

        // ---- Awake / OnEnable / OnDisable ----

        /// <summary>A component on an object that is (or just became) active: Awake once, OnEnable if enabled.</summary>
        public static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.isDestroyed) return;
            mb.messages ??= Messages.For(mb.GetType());
            if (!mb.awoken)
            {
                mb.awoken = true;
                behaviours.Add(mb);
                Messages.Call(mb.messages.Awake, mb);
                if (mb.isDestroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabledField)
            {
                Messages.Call(mb.messages.OnEnable, mb);
                QueueStart(mb);
            }
        }

        private static void QueueStart(MonoBehaviour mb)
        {
            if (mb.started || mb.startPending || mb.isDestroyed) return;
            mb.startPending = true;
            pendingStart.Add(mb);
        }

        public static void WakeScriptableObject(ScriptableObject so)
        {
            Messages.Table table = Messages.For(so.GetType());
            so.awoken = true;
            Messages.Call(table.Awake, so);
            if (!so.isDestroyed) Messages.Call(table.OnEnable, so);
        }

        public static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabledField)
            {
                Messages.Call(mb.messages.OnEnable, mb);
                QueueStart(mb);
            }
            else Messages.Call(mb.messages.OnDisable, mb);
        }

        /// <summary>The object (root of the change) and its active children, depth first.</summary>
        private static List<MonoBehaviour> CollectActive(GameObject root)
        {
            var list = new List<MonoBehaviour>();
            Collect(root, list);
            return list;
        }

        private static void Collect(GameObject go, List<MonoBehaviour> list)
        {
            foreach (Component c in go.components)
                if (c is MonoBehaviour mb) list.Add(mb);
            foreach (Transform child in go.transform.children)
                if (child.gameObject.activeSelfField) Collect(child.gameObject, list);
        }

        public static void ActivateTree(GameObject root)
        {
            foreach (MonoBehaviour mb in CollectActive(root))
            {
                if (mb.isDestroyed || !mb.gameObject.activeInHierarchy) continue;
                if (!mb.awoken) Wake(mb);
                else if (mb.enabledField)
                {
                    Messages.Call(mb.messages.OnEnable, mb);
                    QueueStart(mb);
                }
            }
        }

        public static void DeactivateTree(GameObject root)
        {
            foreach (MonoBehaviour mb in CollectActive(root))
            {
                if (mb.isDestroyed) continue;
                Coroutines.StopAll(mb);
                if (mb.awoken && mb.enabledField) Messages.Call(mb.messages.OnDisable, mb);
            }
        }

        // ---- Frame phases ----

        public static void RunStarts()
        {
            if (pendingStart.Count == 0) return;
            snapshot.Clear();
            snapshot.AddRange(pendingStart);
            foreach (MonoBehaviour mb in snapshot)
            {
                if (mb.isDestroyed || mb.started)
                {
                    pendingStart.Remove(mb);
                    mb.startPending = false;
                    continue;
                }
                if (!mb.isActiveAndEnabled) continue;
                mb.started = true;
                mb.startPending = false;
                pendingStart.Remove(mb);
                Messages.Call(mb.messages.Start, mb);
            }
        }

        public static void RunUpdate() => RunMessage(0);

        public static void RunFixedUpdate() => RunMessage(1);

        public static void RunLateUpdate() => RunMessage(2);

        /// <summary>
        /// Behaviours are called in the order they first woke, the same in every phase; Unity fixes
        /// no order between scripts unless a script execution order is set.
        /// </summary>
        private static void RunMessage(int which)
        {
            snapshot.Clear();
            snapshot.AddRange(behaviours);
            foreach (MonoBehaviour mb in snapshot)
            {
                Action<Object> m = which == 0 ? mb.messages.Update : which == 1 ? mb.messages.FixedUpdate : mb.messages.LateUpdate;
                if (m == null || !mb.started || mb.isDestroyed || !mb.enabledField || !mb.gameObject.activeInHierarchy) continue;
                Messages.Call(m, mb);
            }
        }

        // ---- Destroy ----

        public static void ScheduleDestroy(Object target, float delay)
        {
            pendingDestroy.Add((target, Time.timeAsDouble + delay));
        }

        public static void RunDestroys()
        {
            if (pendingDestroy.Count == 0) return;
            double now = Time.timeAsDouble + 1e-5;
            var due = new List<Object>();
            for (int i = 0; i < pendingDestroy.Count; i++)
            {
                if (pendingDestroy[i].due > now) continue;
                due.Add(pendingDestroy[i].target);
                pendingDestroy.RemoveAt(i--);
            }
            foreach (Object o in due) DestroyNow(o);
        }

        public static void DestroyNow(Object target)
        {
            if (target.isDestroyed || target.destroying) return;
            switch (target)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    c.destroying = true;
                    if (c is MonoBehaviour mb)
                    {
                        Coroutines.StopAll(mb);
                        if (mb.awoken && mb.enabledField && mb.gameObject.activeInHierarchy) Messages.Call(mb.messages.OnDisable, mb);
                        if (mb.awoken) Messages.Call(mb.messages.OnDestroy, mb);
                    }
                    c.gameObjectField.components.Remove(c);
                    MarkDestroyed(c);
                    break;
                case ScriptableObject so:
                    so.destroying = true;
                    if (so.awoken)
                    {
                        Messages.Table table = Messages.For(so.GetType());
                        Messages.Call(table.OnDisable, so);
                        Messages.Call(table.OnDestroy, so);
                    }
                    MarkDestroyed(so);
                    break;
                default:
                    MarkDestroyed(target);
                    break;
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            var all = new List<GameObject>();
            CollectTree(root.transform, all);
            foreach (GameObject go in all)
            {
                go.destroying = true;
                foreach (Component c in go.components) c.destroying = true;
            }
            if (root.activeInHierarchy) DeactivateTree(root);
            foreach (GameObject go in all)
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        Coroutines.StopAll(mb);
                        if (mb.awoken) Messages.Call(mb.messages.OnDestroy, mb);
                    }
                }
            root.transform.Detach();
            foreach (GameObject go in all)
            {
                foreach (Component c in go.components) MarkDestroyed(c);
                MarkDestroyed(go);
            }
        }

        private static void CollectTree(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (Transform child in t.children) CollectTree(child, list);
        }

        private static void MarkDestroyed(Object o)
        {
            o.isDestroyed = true;
            needsCompaction = true;
        }

        /// <summary>Drops destroyed objects from the registries (end of frame).</summary>
        public static void Compact()
        {
            Coroutines.Compact();
            if (!needsCompaction) return;
            needsCompaction = false;
            objects.RemoveAll(o => o.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
        }

        /// <summary>Destroys everything at once (EngineLoop.Reset).</summary>
        public static void DestroyAll()
        {
            for (int pass = 0; pass < 10 && objects.Count > 0; pass++)
            {
                foreach (Object o in objects.ToArray())
                    if (o is GameObject go && !go.isDestroyed && go.transform.parentField == null) DestroyNow(go);
                foreach (Object o in objects.ToArray())
                    if (!o.isDestroyed && !(o is Component)) DestroyNow(o);
                objects.RemoveAll(o => o.isDestroyed);
            }
            objects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            pendingDestroy.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            updateTick = 0;
            needsCompaction = false;
        }
    }
}
