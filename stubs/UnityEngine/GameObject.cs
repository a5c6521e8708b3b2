// Stand-in for Unity's UnityEngine.GameObject: a named, activatable holder of components in a Transform
// hierarchy; activating it runs Awake/OnEnable down the hierarchy, deactivating runs OnDisable.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new List<Component>();
        [NonSerialized] internal Transform _transform;
        [NonSerialized] internal bool _asset, _dying;
        [NonSerialized] internal bool _activeSelf = true;

        public GameObject() : this("New Game Object", false) { }
        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        /// <summary>
        /// With asset true, for the Resources loader: an object of a loaded view (a prefab) that is never live
        /// (no lifecycle, not found by Find or FindObjectsOfType) and that Instantiate copies into the scene.
        /// Every object of such a view is made this way.
        /// </summary>
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            _asset = asset;
            _transform = new Transform();
            Attach(_transform);
            if (!asset) EngineLoop._gameObjects.Add(this);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag here, while Unity rejects a tag that is not defined in
        /// the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept as the layer here, while Unity accepts only layers 0 to 31 and reports
        /// an error for others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// An undefined tag simply compares unequal in this stub, while Unity reports an error for
        /// a tag not defined in the project.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (_transform._parent == null || _transform._parent._gameObject.activeInHierarchy); }
        }

        /// <summary>In the scene, active in the hierarchy and not being destroyed: its behaviours run.</summary>
        internal bool IsLive { get { return !_asset && !_dying && !_destroyed && activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool before = IsLive;
            _activeSelf = value;
            if (IsLive != before) RefreshHierarchy();
        }

        /// <summary>Runs Awake/OnEnable or OnDisable on this object and its children as their liveness now says.</summary>
        internal void RefreshHierarchy()
        {
            foreach (Component c in _components.ToArray()) c.Refresh();
            List<Transform> children = _transform._children;
            for (int i = 0; i < children.Count; i++) children[i]._gameObject.RefreshHierarchy();
        }

        // ---- Components

        internal void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            if (!_asset && c is Behaviour b) EngineLoop._behaviours.Add(b);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>Adds the component (and the [RequireComponent] ones it lacks); Awake/OnEnable run at once on a live object.</summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(_transform is RectTransform)) _transform.ReplaceWith(new RectTransform());
                return _transform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
                }
            }
            c.Refresh();
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in _components) if (c.GetType().Name == type || c.GetType().FullName == type) return c;
            return null;
        }

        public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }
        public Component[] GetComponents(Type type) { return _components.FindAll(c => type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            List<Component> found = new List<Component>();
            CollectDown(type, found, includeInactive, true);
            return found.Count > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> found = new List<Component>();
            CollectDown(type, found, includeInactive, false);
            return found.ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            Component[] found = GetComponentsInParent(type, includeInactive);
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return Cast<T>(GetComponentsInParent(typeof(T), includeInactive)); }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            List<Component> found = new List<Component>();
            for (Transform t = _transform; t != null; t = t._parent)
            {
                if (!includeInactive && !t._gameObject.activeInHierarchy) continue;
                found.AddRange(t._gameObject._components.FindAll(c => type.IsInstanceOfType(c)));
            }
            return found.ToArray();
        }

        /// <summary>This object's components then its children's, depth first; inactive objects only when asked.</summary>
        void CollectDown(Type type, List<Component> found, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in _components)
            {
                if (!type.IsInstanceOfType(c)) continue;
                found.Add(c);
                if (firstOnly) return;
            }
            foreach (Transform child in _transform._children)
            {
                child._gameObject.CollectDown(type, found, includeInactive, firstOnly);
                if (firstOnly && found.Count > 0) return;
            }
        }

        static T[] Cast<T>(Component[] components)
        {
            T[] result = new T[components.Length];
            for (int i = 0; i < components.Length; i++) result[i] = (T)(object)components[i];
            return result;
        }

        // ---- Messages by name, to every MonoBehaviour of the object (disabled ones too, as in Unity)

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver) NoReceiver(methodName);
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            for (Transform t = _transform; t != null; t = t._parent) any |= t._gameObject.Deliver(methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) NoReceiver(methodName);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (Transform t in GetComponentsInChildren<Transform>()) any |= t._gameObject.Deliver(methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) NoReceiver(methodName);
        }

        bool Deliver(string methodName, object value)
        {
            bool any = false;
            foreach (Component c in _components.ToArray())
            {
                if (!(c is MonoBehaviour) || c._destroyed) continue;
                System.Reflection.MethodInfo method = Messages.FindForValue(c.GetType(), methodName, value != null);
                if (method == null) continue;
                any = true;
                Messages.Call(c, method, value);
            }
            return any;
        }

        void NoReceiver(string methodName) { Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")"); }

        // ---- Finding

        /// <summary>The first active object in the scene with that name, or at that path ("A/B", "/Root/B").</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineLoop._gameObjects.ToArray())
            {
                if (!go.IsLive) continue;
                Transform t = go._transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t._gameObject.name == parts[i]) { t = t._parent; i--; }
                if (i < 0 && (!name.StartsWith("/") || t == null)) return go;
            }
            return null;
        }

        // ---- Destroying (see Object.Destroy)

        internal void DestroyHierarchy()
        {
            if (_destroyed) return;
            SetDying(this);
            RefreshHierarchy();
            SendOnDestroy(this);
            Transform parent = _transform._parent;
            if (parent != null) parent._children.Remove(_transform);
            _transform._parent = null;
            MarkDestroyed(this);
        }

        static void SetDying(GameObject go)
        {
            go._dying = true;
            foreach (Transform child in go._transform._children) SetDying(child._gameObject);
        }

        static void SendOnDestroy(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is Behaviour b && b._awoken && !b._destroyed) Messages.Send(b, "OnDestroy");
            }
            foreach (Transform child in go._transform._children.ToArray()) SendOnDestroy(child._gameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go._destroyed = true;
            EngineLoop.Forget(go);
            foreach (Component c in go._components)
            {
                c._destroyed = true;
                EngineLoop.Forget(c);
            }
            foreach (Transform child in go._transform._children) MarkDestroyed(child._gameObject);
        }
    }
}
