// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity engine): the owner object,
// its transform, CompareTag and the GetComponent family forwarded to the GameObject; Behaviour.enabled.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectField;

        public GameObject gameObject => gameObjectField;

        public Transform transform => gameObjectField.transform;

        public override string name
        {
            get => gameObjectField != null ? gameObjectField.name : base.name;
            set { if (gameObjectField != null) gameObjectField.name = value; else base.name = value; }
        }

        /// <summary>
        /// Compares the strings only, so a tag not defined in the tag manager just gives false
        /// here, while Unity reports it as an error.
        /// </summary>
        public bool CompareTag(string tag) => gameObjectField.tag == tag;

        public T GetComponent<T>() => gameObjectField.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObjectField.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectField.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => gameObjectField.GetComponentsInChildren<T>(false);

        public T GetComponentInParent<T>() => gameObjectField.GetComponentInParent<T>(false);
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (this is MonoBehaviour mb && !isDestroyed) UnityRuntime.EnabledChanged(mb);
            }
        }

        public bool isActiveAndEnabled => enabledField && !isDestroyed && gameObjectField.activeInHierarchy;
    }
}
