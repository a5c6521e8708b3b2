// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour: parts attached to a GameObject,
// the lifecycle messages (found by name on private or public methods, as Unity does), SendMessage,
// coroutines and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public partial class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject != null ? _gameObject._transform : null; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
        /// <summary>
        /// An undefined tag just compares unequal here, while Unity reports an undefined tag as an
        /// error.
        /// </summary>
        public bool CompareTag(string tag) { return _gameObject.tag == tag; }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return _gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return _gameObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { return _gameObject.GetComponentInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return _gameObject.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return _gameObject.GetComponentInParent<T>(includeInactive); }
        public Component GetComponentInParent(Type type, bool includeInactive = false) { return _gameObject.GetComponentInParent(type, includeInactive); }
        public T[] GetComponentsInParent<T>() { return _gameObject.GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return _gameObject.GetComponentsInParent<T>(includeInactive); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) { return _gameObject.GetComponentsInParent(type, includeInactive); }

        public void SendMessage(string methodName) { _gameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { _gameObject.SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { _gameObject.SendMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { _gameObject.SendMessageUpwards(methodName, value, options); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { _gameObject.SendMessageUpwards(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { _gameObject.BroadcastMessage(methodName, parameter, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { _gameObject.BroadcastMessage(methodName, null, options); }

        /// <summary>Brings the lifecycle in line with whether the object is live; only behaviours have one.</summary>
        internal virtual void Refresh() { }

        internal void DestroyComponent()
        {
            if (this is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed (" + name + ").");
                return;
            }
            Behaviour b = this as Behaviour;
            if (b != null)
            {
                b._dying = true;
                b.Refresh();
                if (b._awoken) Messages.Send(b, "OnDestroy");
            }
            if (_gameObject != null) _gameObject._components.Remove(this);
            _destroyed = true;
            EngineLoop.Forget(this);
        }
    }

    public partial class Behaviour : Component
    {
        bool _enabled = true;
        [NonSerialized] internal bool _awoken, _started, _enabledLive, _dying;
        [NonSerialized] System.Reflection.MethodInfo[] _frameMethods;

        /// <summary>This behaviour's Start, Update and LateUpdate (null where it has none), looked up once.</summary>
        internal System.Reflection.MethodInfo[] FrameMethods { get { return _frameMethods ?? (_frameMethods = Messages.FrameMethods(GetType())); } }

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Refresh();
            }
        }

        /// <summary>True once OnEnable has run and until OnDisable: enabled on an object active in the scene.</summary>
        public bool isActiveAndEnabled { get { return _enabledLive; } }

        internal override void Refresh()
        {
            bool live = !_dying && !_destroyed && _gameObject != null && _gameObject.IsLive;
            if (live && !_awoken)
            {
                _awoken = true;
                Messages.Send(this, "Awake");
                live = !_dying && !_destroyed && _gameObject.IsLive;
            }
            bool on = live && _enabled;
            if (on && !_enabledLive)
            {
                _enabledLive = true;
                Messages.Send(this, "OnEnable");
            }
            else if (!on && _enabledLive)
            {
                _enabledLive = false;
                Messages.Send(this, "OnDisable");
            }
            if (!live) EngineLoop.StopCoroutines(this, null);
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        // ---- Coroutines (run by EngineLoop; they stop when the object is deactivated or destroyed)

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // A null routine throws ArgumentNullException here, where Unity throws
            // NullReferenceException.
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            return Begin(routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = Messages.FindForValue(GetType(), methodName, value != null);
            IEnumerator routine = method == null ? null : Messages.Invoke(this, method, value) as IEnumerator;
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Begin(routine, methodName);
        }

        Coroutine Begin(IEnumerator routine, string methodName)
        {
            if (_dying || _destroyed || _gameObject == null || !_gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine, methodName);
            EngineLoop._coroutines.Add(c);
            EngineLoop.Advance(c);
            return c;
        }

        public void StopCoroutine(IEnumerator routine) { if (routine != null) EngineLoop.StopCoroutines(this, c => c._routine == routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineLoop.StopCoroutines(this, c => c == routine); }
        /// <summary>Stops only the coroutines that were started by this method name, as Unity does.</summary>
        public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(this, c => c._methodName == methodName); }
        public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, null); }

        // ---- Invoke timers (game time; they keep running while disabled, as in Unity)

        public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { EngineLoop._invokes.RemoveAll(i => i.Owner == this); }
        public void CancelInvoke(string methodName) { EngineLoop._invokes.RemoveAll(i => i.Owner == this && i.Method == methodName); }
        public bool IsInvoking() { return EngineLoop._invokes.Exists(i => i.Owner == this); }
        public bool IsInvoking(string methodName) { return EngineLoop._invokes.Exists(i => i.Owner == this && i.Method == methodName); }
    }

    /// <summary>Finds message methods by name on a type and its bases (public or private), cached, and calls them.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> _cache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The method of that name with exactly <paramref name="args"/> parameters, or null.</summary>
        internal static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (_cache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == args) { found = m; break; }
                }
            }
            _cache[key] = found;
            return found;
        }

        /// <summary>For SendMessage, StartCoroutine and Invoke by name: the one-parameter form when a value is given, else either.</summary>
        internal static MethodInfo FindForValue(Type type, string name, bool withValue)
        {
            return withValue ? Find(type, name, 1) ?? Find(type, name, 0) : Find(type, name, 0) ?? Find(type, name, 1);
        }

        static readonly Dictionary<Type, MethodInfo[]> _frameCache = new Dictionary<Type, MethodInfo[]>();

        internal static MethodInfo[] FrameMethods(Type type)
        {
            if (!_frameCache.TryGetValue(type, out MethodInfo[] methods))
            {
                methods = new[] { Find(type, "Start", 0), Find(type, "Update", 0), Find(type, "LateUpdate", 0) };
                _frameCache[type] = methods;
            }
            return methods;
        }

        internal static object Invoke(object target, MethodInfo method, object value)
        {
            object[] args = method.GetParameters().Length == 1 ? new object[] { value } : null;
            return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        /// <summary>Sends a lifecycle message (exact parameter count) when the target has it.</summary>
        internal static void Send(object target, string name, object value = null, bool withValue = false)
        {
            MethodInfo method = Find(target.GetType(), name, withValue ? 1 : 0);
            if (method != null) Call(target, method, value);
        }

        /// <summary>Calls a message method; an exception is logged and the frame goes on, as in Unity.</summary>
        internal static void Call(object target, MethodInfo method, object value)
        {
            try
            {
                object result = Invoke(target, method, value);
                if (method.Name == "Start" && result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
