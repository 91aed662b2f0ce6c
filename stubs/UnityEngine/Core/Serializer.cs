// Stand-in for Unity's serializer as the game relies on it (Unity engine): serialized fields of
// string, list, array and [Serializable] class types are never null after AddComponent,
// CreateInstance and Instantiate; Instantiate clones a GameObject tree, copies serialized fields
// (deep for lists, arrays and [Serializable] classes) and points references into the tree at the
// clones, then wakes the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        private enum Kind { None, Value, String, ObjectRef, List, Array, Class, Struct }

        private sealed class Field
        {
            public FieldInfo info;
            public Kind kind;
            public Type type;
            public Kind elementKind;
            public Type elementType;
        }

        /// <summary>
        /// Nested classes and structs are filled or copied only up to 7 levels here, fewer than
        /// Unity's serializer, whose depth limit is 10.
        /// </summary>
        private const int MaxDepth = 7;
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, Field[]> plans = new Dictionary<Type, Field[]>();
        private static readonly Dictionary<Type, Kind> kinds = new Dictionary<Type, Kind>();

        private static readonly HashSet<Type> coreTypes = new HashSet<Type>
        {
            typeof(Object), typeof(GameObject), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour),
            typeof(ScriptableObject), typeof(Transform)
        };

        private static bool IsEngineType(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);

        // ---- What Unity serializes ----

        private static Kind KindOf(Type t)
        {
            if (kinds.TryGetValue(t, out Kind k)) return k;
            kinds[t] = Kind.None; // guards against recursion while classifying
            k = Classify(t);
            kinds[t] = k;
            return k;
        }

        private static Kind Classify(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return Kind.Value;
            if (t == typeof(string)) return Kind.String;
            if (typeof(Object).IsAssignableFrom(t)) return Kind.ObjectRef;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsElement(t.GetElementType()) ? Kind.Array : Kind.None;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsElement(t.GetGenericArguments()[0]) ? Kind.List : Kind.None;
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return Kind.None;
            if (t.IsValueType)
            {
                if (!IsEngineType(t) && !IsSerializableType(t)) return Kind.None;
                foreach (Field f in PlanFor(t))
                    if (f.kind != Kind.Value) return Kind.Struct;
                return Kind.Value;
            }
            if (t.IsClass && IsSerializableType(t) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
                && !t.ContainsGenericParameters)
                return Kind.Class;
            return Kind.None;
        }

        private static bool IsSerializableType(Type t) => t.IsDefined(typeof(SerializableAttribute), false);

        private static bool IsElement(Type e)
        {
            if (e.IsArray || (e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>))) return false;
            return KindOf(e) != Kind.None;
        }

        /// <summary>Serialized fields of a type: public or [SerializeField], not static, readonly or
        /// [NonSerialized]; every such field of engine (UnityEngine.*) types, private ones included.</summary>
        private static Field[] PlanFor(Type type)
        {
            if (plans.TryGetValue(type, out Field[] plan)) return plan;
            plans[type] = Array.Empty<Field>();
            var list = new List<Field>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !coreTypes.Contains(t); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    Kind kind = KindOf(f.FieldType);
                    if (kind == Kind.None) continue;
                    var field = new Field { info = f, kind = kind, type = f.FieldType };
                    if (kind == Kind.Array) field.elementType = f.FieldType.GetElementType();
                    if (kind == Kind.List) field.elementType = f.FieldType.GetGenericArguments()[0];
                    if (field.elementType != null) field.elementKind = KindOf(field.elementType);
                    list.Add(field);
                }
            }
            plan = list.ToArray();
            plans[type] = plan;
            return plan;
        }

        private static object New(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                // Unity's serializer builds such classes without running a constructor.
                return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        // ---- Defaults ----

        public static void FillDefaults(Object target) => Fill(target, target.GetType(), 0);

        private static void Fill(object target, Type type, int depth)
        {
            foreach (Field f in PlanFor(type))
            {
                object value = f.info.GetValue(target);
                switch (f.kind)
                {
                    case Kind.String:
                        if (value == null) f.info.SetValue(target, "");
                        break;
                    case Kind.List:
                        if (value == null) f.info.SetValue(target, New(f.type));
                        break;
                    case Kind.Array:
                        if (value == null) f.info.SetValue(target, Array.CreateInstance(f.elementType, 0));
                        break;
                    case Kind.Class:
                        if (depth >= MaxDepth) break;
                        if (value == null)
                        {
                            value = New(f.type);
                            if (value == null) break;
                            f.info.SetValue(target, value);
                        }
                        Fill(value, f.type, depth + 1);
                        break;
                    case Kind.Struct:
                        if (depth >= MaxDepth) break;
                        Fill(value, f.type, depth + 1);
                        f.info.SetValue(target, value);
                        break;
                }
            }
        }

        // ---- Copy ----

        private static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (Field f in PlanFor(type))
                f.info.SetValue(target, CopyValue(f.info.GetValue(source), f.kind, f.type, f.elementKind, f.elementType, map, depth));
        }

        private static object CopyValue(object value, Kind kind, Type type, Kind elementKind, Type elementType, Dictionary<Object, Object> map, int depth)
        {
            switch (kind)
            {
                case Kind.String:
                    return value ?? "";
                case Kind.ObjectRef:
                    return value is Object o && map.TryGetValue(o, out Object clone) ? clone : value;
                case Kind.List:
                {
                    var copy = (IList)New(type);
                    if (value is IList source)
                        foreach (object item in source)
                            copy.Add(CopyValue(item, elementKind, elementType, Kind.None, null, map, depth + 1));
                    return copy;
                }
                case Kind.Array:
                {
                    var source = value as Array;
                    Array copy = Array.CreateInstance(elementType, source?.Length ?? 0);
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(CopyValue(source.GetValue(i), elementKind, elementType, Kind.None, null, map, depth + 1), i);
                    return copy;
                }
                case Kind.Class:
                {
                    if (depth >= MaxDepth) return null;
                    object copy = New(type);
                    if (copy == null) return null;
                    if (value == null) Fill(copy, type, depth + 1);
                    else CopyFields(value, copy, type, map, depth + 1);
                    return copy;
                }
                case Kind.Struct:
                {
                    if (depth >= MaxDepth) return value;
                    object copy = New(type);
                    CopyFields(value, copy, type, map, depth + 1);
                    return copy;
                }
                default:
                    return value;
            }
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.isDestroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);

            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                Object clone = (Object)New(original.GetType());
                map[original] = clone;
                CopyFields(original, clone, original.GetType(), map, 0);
                clone.name = original.name + "(Clone)";
                if (clone is ScriptableObject so) UnityRuntime.WakeScriptableObject(so);
                return clone;
            }

            int scene = parent != null ? parent.gameObject.scene.handle : SceneManagement.SceneManager.GetActiveScene().handle;
            var pairs = new List<(Component source, Component clone)>();
            GameObject root = CloneTree(sourceRoot, scene, map, pairs);
            foreach (var (source, clone) in pairs)
                CopyFields(source, clone, source.GetType(), map, 0);
            root.name = sourceRoot.name + "(Clone)";

            Transform src = sourceRoot.transform, t = root.transform;
            if (parent != null)
            {
                t.parentField = parent;
                parent.children.Add(t);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent == null || worldSpace)
            {
                t.position = src.position;
                t.rotation = src.rotation;
            }

            if (root.activeInHierarchy) UnityRuntime.ActivateTree(root);
            return original is GameObject ? root : map[original];
        }

        private static GameObject CloneTree(GameObject source, int scene, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name, source.activeSelfField, scene)
            {
                tag = source.tag,
                layer = source.layer
            };
            map[source] = go;
            Transform st = source.transform, t = go.transform;
            map[st] = t;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var clone = (Component)New(c.GetType());
                clone.gameObjectField = go;
                if (c is Behaviour b) ((Behaviour)clone).enabledField = b.enabledField;
                go.components.Add(clone);
                map[c] = clone;
                pairs.Add((c, clone));
            }
            foreach (Transform child in st.children)
            {
                GameObject childClone = CloneTree(child.gameObject, scene, map, pairs);
                childClone.transform.parentField = t;
                t.children.Add(childClone.transform);
            }
            return go;
        }
    }
}
