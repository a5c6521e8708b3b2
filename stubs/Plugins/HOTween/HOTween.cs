// Stand-in for HOTween (Holoville.HOTween.HOTween and Tweener): tweens of a target's fields or properties, found by
// name, run each frame by the hidden "HOTween" object, with the overwrite manager that lets a newer tween take over
// a property from an older one on the same target.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
    public class HOTween : MonoBehaviour
    {
        public static EaseType defEaseType = EaseType.EaseOutQuad;
        public static UpdateType defUpdateType = UpdateType.Update;

        static HOTween _instance;
        static readonly List<Tweener> _tweens = new List<Tweener>();
        static bool _permanentInstance;
        static bool _overwriteAllowed;
        static bool _overwriteEnabled;

        // Without a permanent instance the runner object goes away while no tween runs.
        public static void Init(bool p_permanentInstance, bool p_renameInstanceToCountTweens, bool p_allowOverwriteManager)
        {
            // This stub ignores p_renameInstanceToCountTweens, unlike HOTween, which renames its
            // runner object to show how many tweens are running.
            _permanentInstance = p_permanentInstance;
            _overwriteAllowed = p_allowOverwriteManager;
        }

        public static void EnableOverwriteManager(bool enable)
        {
            _overwriteEnabled = enable;
        }

        public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
        {
            return Add(new Tweener(p_target, p_duration, p_parms, false));
        }

        // Sets the target to the given values now and tweens back to the values it had.
        public static Tweener From(object p_target, float p_duration, TweenParms p_parms)
        {
            return Add(new Tweener(p_target, p_duration, p_parms, true));
        }

        static Tweener Add(Tweener t)
        {
            if (_instance == null)
            {
                // A destroyed instance that this class did not let go of went with an engine reset, and its tweens too.
                if (!ReferenceEquals(_instance, null)) _tweens.Clear();
                GameObject go = new GameObject("HOTween");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<HOTween>();
            }
            _tweens.Add(t);
            return t;
        }

        // A starting tween takes its properties from the older running tweens of the same target.
        internal static void Overwrite(Tweener starting)
        {
            if (!_overwriteAllowed || !_overwriteEnabled) return;
            foreach (Tweener t in _tweens)
            {
                if (t != starting && !t.destroyed && t._started && Equals(t._target, starting._target)) t.Release(starting);
            }
        }

        void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tweener t in _tweens.ToArray())
            {
                if (t.destroyed) continue;
                if (t._target is UnityEngine.Object o && o == null)
                {
                    t.Kill();
                    continue;
                }
                try
                {
                    t.Advance(dt);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.Kill();
                }
            }
            _tweens.RemoveAll(t => t.destroyed);
            if (!_permanentInstance && _tweens.Count == 0 && _instance == this)
            {
                _instance = null;
                Destroy(gameObject);
            }
        }
    }

    public class Tweener
    {
        // One tweened field or property of the target.
        sealed class PropTween
        {
            internal string _name;
            internal Func<object> _get;
            internal Action<object> _set;
            internal object _value;
            internal bool _isRelative;
            internal object _start;
            internal object _end;
        }

        internal readonly object _target;
        internal bool _started;
        readonly TweenParms _parms;
        readonly float _duration;
        readonly DG.Tweening.Ease _ease;
        readonly bool _isFrom;
        readonly List<PropTween> _props = new List<PropTween>();
        float _elapsed;

        public bool destroyed { get; private set; }
        public bool isComplete { get; private set; }

        internal Tweener(object target, float duration, TweenParms parms, bool isFrom)
        {
            _target = target;
            _duration = duration;
            _parms = parms;
            string ease = parms._easeType.ToString();
            _ease = ease.StartsWith("Ease") ? (DG.Tweening.Ease)Enum.Parse(typeof(DG.Tweening.Ease), ease.Substring(4)) : DG.Tweening.Ease.Linear;
            foreach (TweenParms.Property p in parms._props)
            {
                PropTween prop = Find(target, p._name);
                if (prop == null)
                {
                    Debug.LogWarning("HOTween: " + (target == null ? "null" : target.GetType().Name) + " has no tweenable field or property \"" + p._name + "\"");
                    continue;
                }
                prop._value = Convert(p._value, prop._get().GetType());
                prop._isRelative = p._isRelative;
                if (isFrom)
                {
                    prop._end = prop._get();
                    prop._start = p._isRelative ? Sum(prop._end, prop._value) : prop._value;
                    prop._set(prop._start);
                }
                _props.Add(prop);
            }
            _isFrom = isFrom;
        }

        public void Kill()
        {
            destroyed = true;
        }

        internal void Advance(float dt)
        {
            _elapsed += dt;
            float played = _elapsed - _parms._delay;
            if (played < 0f) return;
            if (!_started)
            {
                _started = true;
                if (!_isFrom)
                {
                    foreach (PropTween p in _props)
                    {
                        p._start = p._get();
                        p._end = p._isRelative ? Sum(p._start, p._value) : p._value;
                    }
                }
                HOTween.Overwrite(this);
                if (_parms._onStartWParms != null) _parms._onStartWParms(new TweenEvent(this, _parms._onStartParms));
            }
            int loops = _parms._loops;
            bool ends = loops >= 0 && played >= _duration * loops;
            int loop = ends ? loops - 1 : _duration > 0f ? (int)(played / _duration) : 0;
            float time = ends ? _duration : played - loop * _duration;
            if (_parms._loopType == LoopType.Yoyo && loop % 2 == 1) time = _duration - time;
            float position = DG.Tweening.EaseMath.Evaluate(_ease, _duration > 0f ? time / _duration : 1f, DG.Tweening.EaseMath.DefaultOvershoot);
            foreach (PropTween p in _props) p._set(Lerp(p._start, p._end, position));
            if (_parms._onUpdate != null) _parms._onUpdate();
            if (!ends) return;
            isComplete = true;
            destroyed = true;
            if (_parms._onComplete != null) _parms._onComplete();
            if (_parms._onCompleteWParms != null) _parms._onCompleteWParms(new TweenEvent(this, _parms._onCompleteParms));
        }

        // Gives up the properties that a newer tween of the same target now drives; with none left it is killed.
        internal void Release(Tweener newer)
        {
            _props.RemoveAll(p => newer._props.Exists(q => q._name == p._name));
            if (_props.Count == 0) Kill();
        }

        static PropTween Find(object target, string name)
        {
            if (target == null) return null;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            PropertyInfo pi = target.GetType().GetProperty(name, flags);
            FieldInfo fi = pi == null ? target.GetType().GetField(name, flags) : null;
            Type type = pi != null && pi.CanRead && pi.CanWrite ? pi.PropertyType : fi != null ? fi.FieldType : null;
            // This stub tweens only public instance float, Vector2, Vector3 and Color members of
            // reference-type targets, and drops any other property with a warning; HOTween also
            // tweens other types, such as int and Quaternion.
            if (target.GetType().IsValueType || !(type == typeof(float) || type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color))) return null;
            if (pi != null) return new PropTween { _name = name, _get = () => pi.GetValue(target), _set = v => pi.SetValue(target, v) };
            return new PropTween { _name = name, _get = () => fi.GetValue(target), _set = v => fi.SetValue(target, v) };
        }

        static object Convert(object value, Type type)
        {
            return type == typeof(float) && !(value is float) ? System.Convert.ToSingle(value) : value;
        }

        static object Sum(object a, object b)
        {
            if (a is float f) return f + (float)b;
            if (a is Vector2 v2) return v2 + (Vector2)b;
            if (a is Vector3 v3) return v3 + (Vector3)b;
            return (Color)a + (Color)b;
        }

        static object Lerp(object a, object b, float t)
        {
            if (a is float f) return DG.Tweening.DOTween.LerpFloat(f, (float)b, t);
            if (a is Vector2 v2) return Vector2.LerpUnclamped(v2, (Vector2)b, t);
            if (a is Vector3 v3) return Vector3.LerpUnclamped(v3, (Vector3)b, t);
            return DG.Tweening.DOTween.LerpColor((Color)a, (Color)b, t);
        }
    }
}
