// Stand-in for UnityEngine.GameObject (Unity engine): components, active state, tag, layer, scene,
// the Find* queries and SendMessage.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        private static readonly Dictionary<Type, RequireComponent[]> requirements = new Dictionary<Type, RequireComponent[]>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal int sceneHandle;
        private Transform transformField;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneHandle = SceneManager.GetActiveScene().handle;
            transformField = (Transform)AddComponentInternal(typeof(Transform), false);
            if (components != null)
                foreach (Type t in components) AddComponent(t);
        }

        // Used by Instantiate: a bare object whose components are added and filled before any message runs.
        internal GameObject(string name, bool active, int scene)
        {
            this.name = name;
            activeSelfField = active;
            sceneHandle = scene;
            transformField = (Transform)AddComponentInternal(typeof(Transform), false);
        }

        public Transform transform => transformField;

        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when the tag is not defined in
        /// the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is kept as the layer here, while Unity logs an error for a layer outside 0 to
        /// 31.
        /// </summary>
        public int layer { get; set; }

        public bool CompareTag(string tag) => this.tag == tag;

        public Scene scene => new Scene(transform.root.gameObject.sceneHandle);

        internal void MoveToScene(Scene target)
        {
            sceneHandle = target.handle;
            foreach (Transform child in transform.children) child.gameObject.MoveToScene(target);
        }

        // ---- Active state ----

        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformField; t != null; t = t.parentField)
                    if (!t.gameObject.activeSelfField) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            // A destroyed object ignores the call here, where Unity throws a
            // MissingReferenceException.
            if (isDestroyed || activeSelfField == value) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            bool now = activeInHierarchy;
            if (was && !now) UnityRuntime.DeactivateTree(this);
            else if (!was && now) UnityRuntime.ActivateTree(this);
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (!requirements.TryGetValue(componentType, out RequireComponent[] reqs))
                requirements[componentType] = reqs = (RequireComponent[])Attribute.GetCustomAttributes(componentType, typeof(RequireComponent), true);
            foreach (RequireComponent req in reqs)
                if (!req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            return AddComponentInternal(componentType, true);
        }

        internal Component AddComponentInternal(Type componentType, bool wake)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObjectField = this;
            Serializer.FillDefaults(c);
            components.Add(c);
            if (wake && activeInHierarchy) UnityRuntime.Wake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
                if (c is T t) list.Add(t);
            foreach (Transform child in transform.children)
                child.gameObject.CollectInChildren(list, includeInactive);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parentField)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        // ---- Messages ----

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            // The message is delivered even while this object is inactive, where Unity sends no
            // messages to inactive objects; disabled behaviours receive it in both.
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.isDestroyed)
                    received |= Messages.Send(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- Queries over active objects ----

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            // A tag not defined in the tag manager is searched for like any other here, where
            // Unity throws.
            foreach (GameObject go in UnityRuntime.FindAll(typeof(GameObject)))
                if (go.tag == tag) list.Add(go);
            return list.ToArray();
        }
    }
}
