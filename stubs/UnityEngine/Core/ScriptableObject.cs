// Stand-in for UnityEngine.ScriptableObject (Unity engine): CreateInstance fills serialized fields
// the way Unity's serializer leaves them, then runs Awake and OnEnable.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool awoken;

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillDefaults(so);
            UnityRuntime.WakeScriptableObject(so);
            return so;
        }
    }
}
