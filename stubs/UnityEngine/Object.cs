// Stand-in for Unity's UnityEngine.Object: names, instance ids, the rule that a destroyed object compares
// equal to null, Instantiate (see Cloner.cs), Destroy at the end of the frame, FindObject(s)OfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        /// <summary>
        /// Each instance takes an id from a static counter, and that id also serves as its hash.
        /// The _destroyed flag is what the null tests, the bool conversion and both Destroy paths
        /// check. DestroyImmediate tears the object down at once through DestroyNow, while Destroy
        /// queues it on EngineLoop with the game time it falls due.
        /// </summary>
        static int _nextId;
        [NonSerialized] internal int _instanceId = NewInstanceId();
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] string _name = "";
        [NonSerialized] HideFlags _hideFlags;

        /// <summary>A component's name is its GameObject's name, as in Unity.</summary>
        public string name
        {
            get { Component c = this as Component; return c != null && c._gameObject != null ? c._gameObject.name : _name; }
            set { Component c = this as Component; if (c != null && c._gameObject != null) c._gameObject.name = value; else _name = value; }
        }

        public HideFlags hideFlags { get { return _hideFlags; } set { _hideFlags = value; } }

        public int GetInstanceID() { return _instanceId; }

        internal static int NewInstanceId() { return ++_nextId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            if (other == null) return _destroyed;
            return other is Object o && this == o;
        }

        public override int GetHashCode() { return _instanceId; }

        // ---- Instantiate: the clone comes out with Awake/OnEnable already run when it is active.

        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, false, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, false, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        // ---- Destroy

        /// <summary>Destroys the object at the end of the current frame, or t seconds of game time later.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop._pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, t)));
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void DestroyImmediate(Object obj) { DestroyNow(obj); }
        /// <summary>
        /// allowDestroyingAssets is ignored, and the object is destroyed at once either way; Unity
        /// refuses to destroy an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyNow(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyHierarchy();
            else if (obj is Component c) c.DestroyComponent();
            else
            {
                if (obj is ScriptableObject so) so.SendDestroyMessages();
                obj._destroyed = true;
            }
        }

        /// <summary>
        /// Keeps the object's root across scene loads. This stand-in never unloads a scene (the game loads
        /// none), so every object already survives and there is nothing more to record.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // ---- Finding live objects (active in the scene, not assets)

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in EngineLoop._gameObjects.ToArray())
            {
                if (!go.IsLive) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (Component c in go._components) if (type.IsInstanceOfType(c)) result.Add(c);
            }
            return result.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] found = FindObjectsOfType(typeof(T));
            T[] result = new T[found.Length];
            Array.Copy(found, result, found.Length);
            return result;
        }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
