// Stand-in for Unity's deserialization of prefabs and ScriptableObject assets: builds a view file
// (Name.prefab.json) as a GameObject hierarchy kept out of the scene, and an asset file (Name.asset.json) as a
// ScriptableObject, sets the fields that the file gives, and gives the rest Unity's serialization defaults.
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal sealed class ViewFiles
    {
        const int MaxDepth = 10;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly string[] _pluginNamespaces = { "TMPro", "Spine", "Vectrosity", "DoozyUI", "DG.Tweening" };
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        readonly Func<string, Type, Object> _load;
        readonly Dictionary<string, GameObject> _paths = new Dictionary<string, GameObject>();
        readonly List<KeyValuePair<Component, JObject>> _pending = new List<KeyValuePair<Component, JObject>>();
        readonly string _file;

        ViewFiles(string file, Func<string, Type, Object> load)
        {
            _file = file;
            _load = load;
        }

        /// <summary>
        /// A view: its objects are made as assets (no lifecycle until Instantiate copies them into the scene).
        /// started gets the root before references are followed, so that views referring to each other load once.
        /// </summary>
        internal static GameObject BuildView(string name, JObject node, Func<string, Type, Object> load, Action<Object> started)
        {
            ViewFiles view = new ViewFiles(name, load);
            GameObject root = view.Build(node, null, "", name);
            started(root);
            foreach (KeyValuePair<Component, JObject> p in view._pending) view.Populate(p.Key, p.Value, p.Key.gameObject, 0);
            return root;
        }

        /// <summary>An asset: {"type": "ClassName", "fields": {…}}; Awake/OnEnable run once its fields are set.</summary>
        internal static ScriptableObject BuildAsset(string name, JObject node, Func<string, Type, Object> load, Action<Object> started)
        {
            Type type = FindType((string)node["type"]);
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Asset " + name + ": no ScriptableObject type " + node["type"]);
                return null;
            }
            ScriptableObject asset = ScriptableObject.Construct(type);
            asset.name = name;
            started(asset);
            new ViewFiles(name, load).Populate(asset, node["fields"] as JObject ?? new JObject(), null, 0);
            asset.SendAwake();
            return asset;
        }

        /// <summary>Makes one object of the view and its components, then its children; fields are set afterwards.</summary>
        GameObject Build(JObject node, Transform parent, string path, string name)
        {
            GameObject go = new GameObject((string)node["name"] ?? name, true);
            if (parent != null) go._transform.SetParent(parent, false);
            go.SetActive((bool?)node["active"] ?? true);
            go.tag = (string)node["tag"] ?? go.tag;
            go.layer = (int?)node["layer"] ?? 0;
            _paths.TryAdd(path, go);
            foreach (JToken c in node["components"] as JArray ?? new JArray())
            {
                Type type = FindType((string)c["type"]);
                if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                {
                    Debug.LogError("View " + _file + ": no component type " + c["type"]);
                    continue;
                }
                // A component that an earlier one's [RequireComponent] already added is reused, not doubled.
                Component existing = go.GetComponents(type).FirstOrDefault(e => e.GetType() == type && !_pending.Any(p => p.Key == e));
                _pending.Add(new KeyValuePair<Component, JObject>(existing ?? go.AddComponent(type), c["fields"] as JObject ?? new JObject()));
            }
            foreach (JToken child in node["children"] as JArray ?? new JArray())
            {
                string childName = (string)child["name"] ?? "GameObject";
                Build((JObject)child, go._transform, path.Length == 0 ? childName : path + "/" + childName, childName);
            }
            return go;
        }

        /// <summary>Sets the fields the file gives, then the defaults of the others; host holds placeholder children.</summary>
        void Populate(object target, JObject fields, GameObject host, int depth)
        {
            Type type = target.GetType();
            HashSet<string> given = new HashSet<string>();
            foreach (JProperty p in fields.Properties())
            {
                FieldInfo f = FindField(type, p.Name);
                PropertyInfo prop = f == null ? FindProperty(type, p.Name) : null;
                if (f == null && prop == null)
                {
                    Debug.LogWarning(_file + ": " + type.Name + " has no serialized field " + p.Name);
                    continue;
                }
                given.Add(p.Name);
                try
                {
                    if (f != null) f.SetValue(target, Read(p.Value, f.FieldType, host, depth + 1));
                    else prop.SetValue(target, Read(p.Value, prop.PropertyType, host, depth + 1));
                }
                catch (Exception e)
                {
                    Debug.LogError(_file + ": " + type.Name + "." + p.Name + ": " + e.Message);
                }
            }
            ApplyDefaults(target, given, host, depth);
        }

        /// <summary>
        /// Unity's defaults on the fields that the file leaves out: strings, [Serializable] objects, arrays and lists
        /// are never null; a game type's field of an engine or plug-in view type gets a blank child named after it.
        /// Engine types keep their own values.
        /// </summary>
        void ApplyDefaults(object target, HashSet<string> given, GameObject host, int depth)
        {
            for (Type t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (!IsSerialized(f) || given.Contains(f.Name)) continue;
                    Type ft = f.FieldType;
                    object value = f.GetValue(target);
                    if (value != null)
                    {
                        if (depth < MaxDepth && IsSerializableClass(value.GetType())) ApplyDefaults(value, new HashSet<string>(), host, depth + 1);
                        continue;
                    }
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (depth < MaxDepth && (IsList(ft) || (ft.IsArray && ft.GetArrayRank() == 1) || IsSerializableClass(ft)))
                    {
                        f.SetValue(target, NewValue(ft, host, depth + 1));
                    }
                    else if (host != null && IsViewType(ft) && !IsEngineOrPlugin(t)) f.SetValue(target, Placeholder(host, f.Name, ft));
                }
            }
        }

        /// <summary>An empty array or list, or a [Serializable] object with its own defaults.</summary>
        object NewValue(Type type, GameObject host, int depth)
        {
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            object value = type.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            if (!IsList(type)) ApplyDefaults(value, new HashSet<string>(), host, depth);
            return value;
        }

        /// <summary>A blank child of the host named after the field, holding the field's type.</summary>
        static Object Placeholder(GameObject host, string name, Type type)
        {
            GameObject child = new GameObject(name, true);
            child._transform.SetParent(host._transform, false);
            if (type == typeof(GameObject)) return child;
            return child.AddComponent(type);
        }

        /// <summary>A JSON value as the field's type; references to objects are "#Child/Path" or a Resources path.</summary>
        object Read(JToken token, Type type, GameObject host, int depth)
        {
            if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) return Reference((string)token, type);
            if (type.IsEnum)
            {
                return token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, (long)token);
            }
            if (type.IsArray || IsList(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                JArray items = (JArray)token;
                IList list = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    object item = Read(items[i], element, host, depth);
                    if (type.IsArray) list[i] = item;
                    else list.Add(item);
                }
                return list;
            }
            if (token is JObject o && depth < MaxDepth && ((type.IsValueType && !type.IsPrimitive) || IsSerializableClass(type)))
            {
                object value = type.IsValueType ? Activator.CreateInstance(type) : NewValue(type, null, depth);
                Populate(value, o, host, depth);
                return value;
            }
            return token.ToObject(type);
        }

        Object Reference(string path, Type type)
        {
            if (path == null) return null;
            if (!path.StartsWith("#"))
            {
                Object found = _load(path.StartsWith("Resources/") ? path.Substring(10) : path, type);
                if (found == null) Debug.LogWarning(_file + ": nothing of type " + type.Name + " at " + path);
                return found;
            }
            GameObject go;
            if (!_paths.TryGetValue(path.Substring(1).Trim('/'), out go))
            {
                Debug.LogWarning(_file + ": no object at " + path);
                return null;
            }
            if (type.IsInstanceOfType(go)) return go;
            if (type.IsInstanceOfType(go._transform)) return go._transform;
            return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        // ---- Types and fields

        /// <summary>A type by its full name ("Spinner.Style" or "Spinner+Style" for a nested one), or by its name alone.</summary>
        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Type found;
            if (_types.TryGetValue(name, out found)) return found;
            string dotted = name.Replace('+', '.');
            // The engine's own load context: a copy of the game loaded beside it (a test's earlier start) holds
            // types that are not this engine's.
            foreach (Assembly assembly in System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Object).Assembly).Assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t == null || !typeof(Object).IsAssignableFrom(t)) continue;
                    if (t.FullName.Replace('+', '.') == dotted) found = t;
                    else if (t.Name == name && (found == null || (found.Name == name && found.Namespace != null && t.Namespace == null))) found = t;
                }
                if (found != null && found.FullName.Replace('+', '.') == dotted) break;
            }
            if (found != null) _types[name] = found;
            return found;
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Declared);
                if (f != null && IsSerialized(f)) return f;
            }
            return null;
        }

        /// <summary>A settable property of an engine or plug-in type (their state is not in plain fields).</summary>
        static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (p != null) return p.SetMethod != null && p.SetMethod.IsPublic && IsEngineOrPlugin(t) ? p : null;
            }
            return null;
        }

        /// <summary>Public or [SerializeField], and not [NonSerialized], static, readonly or const: as Unity serializes.</summary>
        static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && (f.Attributes & FieldAttributes.NotSerialized) == 0
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.IsArray && t.IsDefined(typeof(SerializableAttribute), false)
                && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
        }

        /// <summary>A type of the engine or of a plug-in.</summary>
        static bool IsEngineOrPlugin(Type t)
        {
            // 2D Toolkit and Spine's components sit in the global namespace; tk2dFc… is the game's own wrapper.
            if (t.Assembly == typeof(Object).Assembly || (t.Name.StartsWith("tk2d") && !t.Name.StartsWith("tk2dFc")) || t.Name.StartsWith("Skeleton")) return true;
            foreach (string ns in _pluginNamespaces)
            {
                if (t.Namespace != null && (t.Namespace == ns || t.Namespace.StartsWith(ns + "."))) return true;
            }
            return false;
        }

        /// <summary>GameObject, Transform, or a concrete engine or plug-in component: a left-out field of it gets a blank child.</summary>
        static bool IsViewType(Type t)
        {
            if (t == typeof(GameObject)) return true;
            return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Component) && t != typeof(Behaviour)
                && t != typeof(MonoBehaviour) && IsEngineOrPlugin(t);
        }
    }
}
