// Stand-in for the copying done by Unity's Object.Instantiate: a whole GameObject hierarchy is copied component
// by component, field by field; references into the copied hierarchy point at the copies, [Serializable]
// objects, arrays and lists are copied, other object references are kept; then Awake/OnEnable run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> _plainStructs = new Dictionary<Type, bool>();

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original._destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is GameObject g ? g : (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
            }
            clone.name = source.name + "(Clone)";

            Transform t = clone._transform, st = source._transform;
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
                if (worldPositionStays)
                {
                    t.position = st.position;
                    t.rotation = st.rotation;
                }
            }
            else if (st._parent != null)
            {
                t.position = st.position;
                t.rotation = st.rotation;
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;

            clone._activeSelf = source._activeSelf;
            if (clone.IsLive) clone.RefreshHierarchy();
            return map[original];
        }

        /// <summary>The objects and components of the hierarchy, made without running anything yet (the root starts inactive).</summary>
        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name);
            clone._activeSelf = false;
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.hideFlags = source.hideFlags;
            map[source] = clone;
            foreach (Component c in source._components)
            {
                if (c is Transform)
                {
                    if (c is RectTransform) clone._transform.ReplaceWith(new RectTransform());
                    map[c] = clone._transform;
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source._transform._children)
            {
                GameObject childClone = CloneTree(child._gameObject, map);
                childClone._activeSelf = child._gameObject._activeSelf;
                childClone._transform._parent = clone._transform;
                clone._transform._children.Add(childClone._transform);
            }
            return clone;
        }

        /// <summary>An asset (ScriptableObject, material…) copied as a whole, its copyable fields copied deeply.</summary>
        static Object CloneAsset(Object original)
        {
            Object clone = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            // All fields, [NonSerialized] ones included, start as the original's values, so any
            // field that CopyFields skips stays shared with the original. Unity's copy does not
            // carry [NonSerialized] fields over.
            CopyAllFields(original, clone);
            clone._instanceId = Object.NewInstanceId();
            clone.name = original.name + "(Clone)";
            CopyFields(original, clone, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance), 0);
            if (clone is ScriptableObject so) so.SendAwake();
            return clone;
        }

        static void CopyAllFields(object from, object to)
        {
            for (Type t = from.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(to, f.GetValue(from));
                }
            }
        }

        /// <summary>The fields a copy takes: every instance field below Object, except [NonSerialized] and delegate ones.</summary>
        static FieldInfo[] FieldsOf(Type type)
        {
            if (_fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields without [SerializeField], and readonly fields, are copied
                    // here too. Unity's copy leaves them as the copy's constructor set them.
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            _fields[type] = fields;
            return fields;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in FieldsOf(from.GetType()))
            {
                object value = f.GetValue(from);
                if (value == null || IsCopyable(value.GetType())) f.SetValue(to, Copy(value, map, depth));
            }
        }

        /// <summary>
        /// What Unity would serialize: simple values, structs, engine objects, [Serializable] classes of the game
        /// or plug-ins, and one-dimensional arrays and lists of those. Anything else stays as the copy's own
        /// constructor made it (so no dictionary or runtime state is shared between original and copy).
        /// </summary>
        static bool IsCopyable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsCopyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsCopyable(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (depth >= MaxDepth || !IsCopyable(t)) return value;
            if (t.IsValueType)
            {
                if (IsPlainStruct(t)) return value;
                object boxed = RuntimeHelpers.GetObjectValue(value);
                CopyFields(value, boxed, map, depth + 1);
                return boxed;
            }
            if (t.IsArray)
            {
                Array from = (Array)value;
                Array to = Array.CreateInstance(t.GetElementType(), from.Length);
                for (int i = 0; i < from.Length; i++) to.SetValue(Copy(from.GetValue(i), map, depth + 1), i);
                return to;
            }
            if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList to = (IList)Activator.CreateInstance(t, list.Count);
                foreach (object item in list) to.Add(Copy(item, map, depth + 1));
                return to;
            }
            object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        /// <summary>A struct with no references in it (Vector3, Color…) is copied as it is.</summary>
        static bool IsPlainStruct(Type t)
        {
            if (_plainStructs.TryGetValue(t, out bool plain)) return plain;
            plain = true;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum || (ft.IsValueType && ft != t && IsPlainStruct(ft))) continue;
                plain = false;
                break;
            }
            _plainStructs[t] = plain;
            return plain;
        }
    }
}
