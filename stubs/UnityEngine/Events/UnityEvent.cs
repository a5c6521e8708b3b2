// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent, which calls the listeners
// added in code and the calls a view wires to it (a target object, a method name and an optional argument).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// A call wired in a view, as Unity's inspector does: <c>_method</c> on <c>_target</c> (a component, or a
    /// GameObject whose components are searched). A one-parameter method gets the event's own argument when
    /// <c>_dynamic</c> is set, else the static argument of its parameter type (for a component parameter, that
    /// component of the <c>_object</c> GameObject).
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object _target;
        public string _method;
        public bool _dynamic;
        public string _string;
        public float _float;
        public int _int;
        public bool _bool;
        public Object _object;

        internal void Invoke(object arg, Type argType)
        {
            if (_target == null || string.IsNullOrEmpty(_method)) return;
            object target = _target;
            MethodInfo method = Find(target.GetType(), argType);
            if (method == null && _target is GameObject go)
            {
                foreach (Component c in go.GetComponents<Component>())
                {
                    method = Find(c.GetType(), argType);
                    if (method != null) { target = c; break; }
                }
            }
            if (method == null)
            {
                Debug.LogError("UnityEvent: no method " + _method + " on " + _target.name);
                return;
            }
            ParameterInfo[] ps = method.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { Argument(ps[0].ParameterType, arg, argType) };
            method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        MethodInfo Find(Type type, Type argType)
        {
            MethodInfo zero = null;
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (m.Name != _method || m.IsGenericMethodDefinition) continue;
                int n = m.GetParameters().Length;
                if (n == 1 && (!_dynamic || argType != null && m.GetParameters()[0].ParameterType.IsAssignableFrom(argType))) return m;
                if (n == 0) zero = m;
            }
            return zero;
        }

        object Argument(Type type, object arg, Type argType)
        {
            if (_dynamic) return arg;
            if (type == typeof(string)) return _string;
            if (type == typeof(float)) return _float;
            if (type == typeof(int)) return _int;
            if (type == typeof(bool)) return _bool;
            if (type.IsEnum) return Enum.ToObject(type, _int);
            if (_object is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return _object;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> _calls = new List<PersistentCall>();
        [NonSerialized] List<Delegate> _listeners;

        protected void Add(Delegate call)
        {
            if (call == null) return;
            if (_listeners == null) _listeners = new List<Delegate>();
            _listeners.Add(call);
        }

        protected void Remove(Delegate call) { if (_listeners != null) _listeners.Remove(call); }

        /// <summary>Removes the listeners added in code; calls wired in the view stay, as in Unity.</summary>
        public void RemoveAllListeners() { if (_listeners != null) _listeners.Clear(); }

        /// <summary>The wired calls first, then a snapshot of the code listeners, each with the argument.</summary>
        protected void Call(object arg, Type argType, Action<Delegate> each)
        {
            if (_calls != null)
            {
                foreach (PersistentCall c in _calls.ToArray()) c.Invoke(arg, argType);
            }
            if (_listeners == null) return;
            foreach (Delegate d in _listeners.ToArray()) each(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { Call(null, null, d => ((UnityAction)d)()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { Call(arg0, typeof(T0), d => ((UnityAction<T0>)d)(arg0)); }
    }
}
