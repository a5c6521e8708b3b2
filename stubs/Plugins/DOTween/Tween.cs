// Stand-in for DOTween's tween types (DG.Tweening.Tween, Tweener, Sequence and the getter/setter delegates):
// a timeline of delay, duration and loops that the DOTween runner advances every frame, firing the callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public abstract class Tween
    {
        internal object _id;
        internal object _target;
        internal float _delay;
        internal float _duration;
        internal int _loops = 1;
        internal LoopType _loopType;
        internal TweenCallback _onStart;
        internal TweenCallback _onUpdate;
        internal TweenCallback _onComplete;
        internal Sequence _sequence;
        internal float _sequenceStart;
        internal bool _active = true;
        internal float _elapsed;
        bool _started;
        bool _complete;

        // Delay plus every loop; a tween inside a sequence never loops forever.
        internal float FullDuration { get { return _delay + _duration * Math.Max(_loops, 1); } }

        // Startup reads the start values, the first time the tween gets past its delay.
        internal abstract void Startup();

        // Puts the tween at a time inside one loop (0..duration).
        internal abstract void ApplyAt(float time);

        // Places the tween at a time since it was created (delay included) and fires what that crosses.
        internal void Goto(float elapsed)
        {
            _elapsed = elapsed;
            float played = elapsed - _delay;
            if (played < 0f)
            {
                // A sequence that loops or runs back rewinds a child it has already started.
                if (_started && _sequence != null)
                {
                    ApplyAt(0f);
                    _complete = false;
                }
                return;
            }
            if (!_started)
            {
                _started = true;
                Startup();
                if (_onStart != null) _onStart();
            }
            bool ends = _loops >= 0 && played >= _duration * _loops;
            int loop;
            float time;
            if (ends)
            {
                loop = _loops - 1;
                time = _duration;
            }
            else if (_duration <= 0f)
            {
                loop = 0;
                time = 0f;
            }
            else
            {
                loop = (int)(played / _duration);
                time = played - loop * _duration;
            }
            if (_loopType == LoopType.Yoyo && loop % 2 == 1) time = _duration - time;
            ApplyAt(time);
            if (_onUpdate != null) _onUpdate();
            if (!ends)
            {
                _complete = false;
            }
            else if (!_complete)
            {
                _complete = true;
                if (_sequence == null) _active = false;
                if (_onComplete != null) _onComplete();
            }
        }

        // Jumps to the end, firing OnComplete; a tween that loops forever has no end.
        internal void Complete()
        {
            if (_active && _loops >= 0) Goto(FullDuration);
        }

        public void Kill(bool complete = false)
        {
            if (!_active) return;
            if (complete) Complete();
            _active = false;
        }

        // A coroutine can yield on this until the tween is complete or killed.
        public YieldInstruction WaitForCompletion()
        {
            return DOTweenComponent.Instance().StartCoroutine(WaitWhileActive());
        }

        IEnumerator WaitWhileActive()
        {
            while (_active && !_complete) yield return null;
        }
    }

    public abstract class Tweener : Tween
    {
        internal Ease _ease = Ease.OutQuad;
        internal float _overshoot = EaseMath.DefaultOvershoot;

        // Also a member of Tweener, beside the extension for every tween, for a caller that names DG.Tweening in full
        // and has no using.
        public Tweener SetId(object id)
        {
            _id = id;
            return this;
        }

        internal override void ApplyAt(float time)
        {
            ApplyEased(EaseMath.Evaluate(_ease, _duration > 0f ? time / _duration : 1f, _overshoot));
        }

        internal abstract void ApplyEased(float position);

        // Swaps the ends: from the given value to the current one, and shows the given value at once.
        internal abstract void MakeFrom();
    }

    // A tween of one value of type T between a start read through the getter and an end.
    internal sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> _getter;
        readonly DOSetter<T> _setter;
        readonly Func<T, T, float, T> _interpolate;
        T _start;
        T _end;
        bool _hasStart;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> interpolate, object target)
        {
            _getter = getter;
            _setter = setter;
            _end = endValue;
            _duration = duration;
            _interpolate = interpolate;
            _target = target;
            DOTweenComponent.Add(this);
        }

        internal override void Startup()
        {
            if (!_hasStart) _start = _getter();
        }

        internal override void ApplyEased(float position)
        {
            _setter(_interpolate(_start, _end, position));
        }

        internal override void MakeFrom()
        {
            T now = _getter();
            _start = _end;
            _end = now;
            _hasStart = true;
            _setter(_start);
        }
    }

    // Tweens placed one after the other on the sequence's own timeline.
    public sealed class Sequence : Tween
    {
        readonly List<Tween> _children = new List<Tween>();
        float _lastTime;

        internal Sequence()
        {
            DOTweenComponent.Add(this);
        }

        public Sequence Append(Tween t)
        {
            t._sequence = this;
            if (t._loops < 0) t._loops = 1;
            t._sequenceStart = _duration;
            _children.Add(t);
            _duration = Math.Max(_duration, t._sequenceStart + t.FullDuration);
            return this;
        }

        internal override void Startup()
        {
        }

        // Moves every child whose span lies between the last time and this one, in the direction of travel,
        // so the child that holds the new time is applied last.
        internal override void ApplyAt(float time)
        {
            bool forward = time >= _lastTime;
            float from = Math.Min(time, _lastTime), to = Math.Max(time, _lastTime);
            _lastTime = time;
            int count = _children.Count;
            for (int i = 0; i < count; i++)
            {
                Tween child = _children[forward ? i : count - 1 - i];
                if (child._sequenceStart > to || child._sequenceStart + child.FullDuration < from) continue;
                child.Goto(time - child._sequenceStart);
            }
        }
    }
}
