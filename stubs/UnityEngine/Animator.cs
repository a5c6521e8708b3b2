// Stand-in for Unity's UnityEngine.Animator, AnimatorStateInfo and AnimationEvent. The animator keeps the
// parameters the code sets. What its controller would hold comes from the view as a list of states: a state
// is entered by the trigger (or bool set true) of its name, plays for its length in game time while the
// animator is enabled, sends its animation events to the object's components at their times, and then goes
// back to the first state (the default) unless it loops. With no states it only keeps its parameters.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Serializable]
    public sealed class AnimationEvent
    {
        public string functionName;
        public float time;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public struct AnimatorStateInfo
    {
        internal string _name;
        internal float _time, _length;

        public int fullPathHash { get { return _name == null ? 0 : Animator.StringToHash(_name); } }
        public float length { get { return _length; } }
        public float normalizedTime { get { return _length > 0f ? _time / _length : 0f; } }

        /// <summary>True for the state's full path ("Base.idle") or its own name ("idle").</summary>
        public bool IsName(string name)
        {
            return _name != null && (_name == name || _name.EndsWith("." + name, StringComparison.Ordinal));
        }
    }

    public sealed class Animator : Behaviour
    {
        /// <summary>A state as a view gives it: its full path name ("Base.idle"), and the trigger that enters it when that differs from its last part.</summary>
        [Serializable]
        internal sealed class State
        {
            public string name;
            public string trigger;
            public float length = 1f;
            public bool loop;
            public AnimationEvent[] events = new AnimationEvent[0];

            internal string Trigger { get { return string.IsNullOrEmpty(trigger) ? name.Substring(name.LastIndexOf('.') + 1) : trigger; } }
        }

        [SerializeField] State[] _states = new State[0];

        [NonSerialized] readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        [NonSerialized] readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        [NonSerialized] readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        [NonSerialized] State _current;
        [NonSerialized] float _time;
        [NonSerialized] int _nextEvent;

        /// <summary>Unity's hash of a state or parameter name (here a stable string hash).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void SetTrigger(string name) { Enter(name); }
        public void SetFloat(string name, float value) { _floats[name] = value; }
        public void SetInteger(string name, int value) { _ints[name] = value; }

        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
            if (value) Enter(name);
        }

        public float GetFloat(string name) { return _floats.TryGetValue(name, out float v) ? v : 0f; }
        public int GetInteger(string name) { return _ints.TryGetValue(name, out int v) ? v : 0; }
        public bool GetBool(string name) { return _bools.TryGetValue(name, out bool v) && v; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            State s = Current;
            return s == null ? new AnimatorStateInfo() : new AnimatorStateInfo { _name = s.name, _time = _time, _length = s.length };
        }

        State Current
        {
            get
            {
                if (_current == null && _states.Length > 0) _current = _states[0];
                return _current;
            }
        }

        void Enter(string trigger)
        {
            foreach (State s in _states)
            {
                if (s.Trigger != trigger) continue;
                _current = s;
                _time = 0f;
                _nextEvent = 0;
                return;
            }
        }

        /// <summary>Called each frame by the engine loop while enabled: plays the current state on.</summary>
        void Update()
        {
            State s = Current;
            if (s == null) return;
            _time += Time.deltaTime;
            AnimationEvent[] events = s.events ?? new AnimationEvent[0];
            while (_current == s && _nextEvent < events.Length && events[_nextEvent].time <= _time)
            {
                Send(events[_nextEvent++]);
            }
            if (_current != s || _time < s.length) return;
            if (s.loop)
            {
                _time = s.length > 0f ? _time % s.length : 0f;
                _nextEvent = 0;
            }
            else if (s != _states[0])
            {
                _current = _states[0];
                _time = 0f;
                _nextEvent = 0;
            }
        }

        /// <summary>Calls the event's method on each component of the object, with the parameter its signature takes.</summary>
        void Send(AnimationEvent e)
        {
            bool received = false;
            foreach (Component c in gameObject.GetComponents<Component>())
            {
                MethodInfo m = Messages.Find(c.GetType(), e.functionName, 1) ?? Messages.Find(c.GetType(), e.functionName, 0);
                if (m == null) continue;
                received = true;
                object arg = null;
                if (m.GetParameters().Length == 1)
                {
                    Type p = m.GetParameters()[0].ParameterType;
                    if (p == typeof(string)) arg = e.stringParameter;
                    else if (p == typeof(float)) arg = e.floatParameter;
                    else if (p == typeof(int)) arg = e.intParameter;
                    else if (p == typeof(AnimationEvent)) arg = e;
                    else arg = e.objectReferenceParameter;
                }
                Messages.Call(c, m, arg);
            }
            if (!received) Debug.LogError("AnimationEvent '" + e.functionName + "' on '" + name + "' has no receiver!");
        }
    }
}
