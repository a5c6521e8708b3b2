// Stand-in for DOTween's entry points (DG.Tweening.DOTween, DOVirtual) and its hidden runner object, whose
// Update advances every live tween by the frame's deltaTime.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float>(getter, setter, endValue, duration, LerpFloat, null);
        }

        public static Tweener To(DOGetter<double> getter, DOSetter<double> setter, double endValue, float duration)
        {
            return new TweenerCore<double>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, null);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2>(getter, setter, endValue, duration, Vector2.LerpUnclamped, null);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped, null);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new TweenerCore<Color>(getter, setter, endValue, duration, LerpColor, null);
        }

        // A tween of a value that lives only in the setter's calls.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return To(() => startValue, setter, endValue, duration);
        }

        // Tweens only the alpha of a colour; the other channels stay as the getter reads them.
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return To(() => getter().a, a =>
            {
                Color c = getter();
                c.a = a;
                setter(c);
            }, endValue, duration);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        // Kills the tweens with this id or target; with complete they first jump to their end.
        public static int Kill(object targetOrId, bool complete = false)
        {
            return ForEach(t => Matches(t, targetOrId), t => t.Kill(complete));
        }

        // Kills every tween but those with one of the given ids or targets.
        public static int KillAll(bool complete, params object[] idsOrTargetsToExclude)
        {
            return ForEach(t => Array.Find(idsOrTargetsToExclude, x => Matches(t, x)) == null, t => t.Kill(complete));
        }

        public static int Complete(object targetOrId)
        {
            return ForEach(t => Matches(t, targetOrId), t => t.Complete());
        }

        static bool Matches(Tween t, object targetOrId)
        {
            return targetOrId != null && (targetOrId.Equals(t._id) || ReferenceEquals(targetOrId, t._target));
        }

        static int ForEach(Predicate<Tween> match, Action<Tween> action)
        {
            int count = 0;
            foreach (Tween t in DOTweenComponent.Live())
            {
                if (!match(t)) continue;
                action(t);
                count++;
            }
            return count;
        }

        internal static float LerpFloat(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        internal static Color LerpColor(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public static class DOVirtual
    {
        // Tweens a float from one value to another, handing each step to the callback.
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return DOTween.To(v => onVirtualUpdate(v), from, to, duration);
        }
    }

    // The hidden "[DOTween]" object that runs the tweens on the engine's frame loop.
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        static DOTweenComponent _instance;
        static readonly List<Tween> _tweens = new List<Tween>();

        internal static DOTweenComponent Instance()
        {
            if (_instance == null)
            {
                // The engine was reset (or this is the first tween): the old tweens went with it.
                _tweens.Clear();
                GameObject go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<DOTweenComponent>();
            }
            return _instance;
        }

        internal static void Add(Tween t)
        {
            Instance();
            _tweens.Add(t);
        }

        // The running top-level tweens, copied so callbacks may add or kill tweens meanwhile.
        internal static List<Tween> Live()
        {
            return _tweens.FindAll(t => t._active && t._sequence == null);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in Live())
            {
                if (!t._active) continue;
                if (t._target is UnityEngine.Object o && o == null)
                {
                    t._active = false;
                    continue;
                }
                try
                {
                    t.Goto(t._elapsed + dt);
                }
                catch (Exception e)
                {
                    // As the library's safe mode: a tween whose target or callback fails is killed, not the frame.
                    Debug.LogException(e);
                    t._active = false;
                }
            }
            _tweens.RemoveAll(t => !t._active || t._sequence != null);
        }
    }
}
