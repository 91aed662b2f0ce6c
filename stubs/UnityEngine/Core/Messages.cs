// Stand-in for Unity's script message dispatch (Unity engine): finds Awake, Update, ... by name on
// the most-derived type first (private ones included), binds them once per (Type, name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        internal sealed class Table
        {
            public Action<Object> Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy;
        }

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, Table> tables = new Dictionary<Type, Table>();
        private static readonly Dictionary<(Type, string), Action<Object>> named = new Dictionary<(Type, string), Action<Object>>();
        private static readonly Dictionary<(Type, string), MethodInfo> sendTargets = new Dictionary<(Type, string), MethodInfo>();
        private static readonly MethodInfo bindTyped = typeof(Messages).GetMethod(nameof(BindTyped), BindingFlags.NonPublic | BindingFlags.Static);

        public static Table For(Type type)
        {
            if (tables.TryGetValue(type, out Table table)) return table;
            table = new Table
            {
                Awake = Find(type, "Awake"),
                OnEnable = Find(type, "OnEnable"),
                Start = Find(type, "Start"),
                Update = Find(type, "Update"),
                FixedUpdate = Find(type, "FixedUpdate"),
                LateUpdate = Find(type, "LateUpdate"),
                OnDisable = Find(type, "OnDisable"),
                OnDestroy = Find(type, "OnDestroy"),
            };
            tables[type] = table;
            return table;
        }

        /// <summary>A parameterless instance method by name, or null.</summary>
        public static Action<Object> Find(Type type, string name)
        {
            if (named.TryGetValue((type, name), out Action<Object> bound)) return bound;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
                if (m == null || m.IsGenericMethodDefinition) continue;
                bound = m.ReturnType == typeof(void)
                    ? (Action<Object>)bindTyped.MakeGenericMethod(t).Invoke(null, new object[] { m })
                    : o =>
                    {
                        object r = m.Invoke(o, null);
                        if (r is IEnumerator e && o is MonoBehaviour mb) mb.StartCoroutine(e);
                    };
                break;
            }
            named[(type, name)] = bound;
            return bound;
        }

        private static Action<Object> BindTyped<T>(MethodInfo m) where T : class
        {
            var d = (Action<T>)m.CreateDelegate(typeof(Action<T>));
            return o => d((T)(object)o);
        }

        /// <summary>Runs a message; an exception is logged and the frame goes on, as in Unity.</summary>
        public static void Call(Action<Object> message, Object target)
        {
            if (message == null) return;
            try
            {
                message(target);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>SendMessage: a method by name taking no argument or one; returns whether one was found.</summary>
        public static bool Send(MonoBehaviour target, string name, object value)
        {
            // Only this one script is searched and called here, unlike Unity's SendMessage, which
            // calls the method on every MonoBehaviour of the GameObject.
            Type type = target.GetType();
            if (!sendTargets.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null && t != typeof(Object); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(Flags))
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        {
                            method = m;
                            if (m.GetParameters().Length == 1) break;
                        }
                sendTargets[(type, name)] = method;
            }
            if (method == null) return false;
            object[] args = method.GetParameters().Length == 1 ? new[] { value } : null;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
    }
}
