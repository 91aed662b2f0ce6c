// Stand-in for UnityEngine.Object (Unity engine): instance ids, names, "fake null" after Destroy,
// Destroy at the end of the frame, Instantiate (serializer-style clone) and the FindObject(s) queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal static int nextInstanceId = 1;

        private int instanceId;
        private string objectName = "";
        internal bool isDestroyed;
        internal bool destroying;

        protected Object()
        {
            // Ids here are positive and count up from 1 for every object, unlike Unity, which
            // gives objects created at runtime negative instance ids.
            instanceId = nextInstanceId++;
            UnityRuntime.Register(this);
        }

        public virtual string name
        {
            get => objectName;
            set => objectName = value ?? "";
        }

        public int GetInstanceID() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return Compare(this, (Object)other);
        }

        private static bool Compare(Object a, Object b)
        {
            // Only a destroyed object counts as null here. In Unity, a MonoBehaviour or
            // ScriptableObject made with new has no native object, so it also compares equal to
            // null.
            bool aNull = ReferenceEquals(a, null) || a.isDestroyed;
            bool bNull = ReferenceEquals(b, null) || b.isDestroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) => Compare(a, b);

        public static bool operator !=(Object a, Object b) => !Compare(a, b);

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.isDestroyed;

        // ---- Destruction ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            UnityRuntime.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // A GameObject that is not a root has its whole root moved here. Unity instead logs a
            // warning that DontDestroyOnLoad only works for root GameObjects, and moves nothing.
            go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene());
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original) => Serializer.Instantiate(original, null, false, null, null);

        public static Object Instantiate(Object original, Transform parent) => Serializer.Instantiate(original, parent, false, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Serializer.Instantiate(original, null, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiate((Object)original, position, rotation);

        // ---- Queries (active objects only, creation order) ----

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = UnityRuntime.FindAll(type);
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<Object> found = UnityRuntime.FindAll(typeof(T));
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++) result[i] = (T)found[i];
            return result;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)UnityRuntime.FindFirst(typeof(T));

        public static T FindAnyObjectByType<T>() where T : Object => (T)UnityRuntime.FindFirst(typeof(T));
    }
}
