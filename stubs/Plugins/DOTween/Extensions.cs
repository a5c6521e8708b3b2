// Stand-in for DOTween's extension methods (DG.Tweening.TweenSettingsExtensions and the shortcuts on Transform,
// RectTransform and UI graphics): the chained settings of a tween, and tweens of a component's values.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Each setting writes a field of the tween and returns it, so calls can be chained. The
    /// shortcuts build a TweenerCore over a component's value and pass the component as the target.
    /// That lets DOTween.Kill and Complete find the tween by target, and lets the runner stop it
    /// once the component is destroyed. Axis reads the whole vector at every step and writes back
    /// just one axis.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t._delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tweener
        {
            t._ease = ease;
            return t;
        }

        // The overshoot is how far Back eases go past the end, and the amplitude of Elastic ones.
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tweener
        {
            t._ease = ease;
            t._overshoot = overshoot;
            return t;
        }

        // -1 loops forever.
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t._loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t._loopType = loopType;
            return t.SetLoops(loops);
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t._id = id;
            return t;
        }

        // Plays from the given end value back to the current one, which shows the given value at once.
        public static T From<T>(this T t) where T : Tweener
        {
            t.MakeFrom();
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t._onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t._onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t._onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// Unlike DOTween, whose DOMove family and DOAnchorPos take an optional snapping flag,
        /// these shortcuts have no such parameter and never round to whole values.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.position, v => target.position = v, 0, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.position, v => target.position = v, 1, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        // Turns to the given euler angles the short way round on each axis.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3>(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, (a, b, t) =>
                new Vector3(a.x + DeltaAngle(a.x, b.x) * t, a.y + DeltaAngle(a.y, b.y) * t, a.z + DeltaAngle(a.z, b.z) * t), target);
        }

        // Swings the scale out by punch and back, vibrato times, and rests where it started.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity);
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Punch(target, () => target.localEulerAngles, v => target.localEulerAngles = v, punch, duration, vibrato, elasticity);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2>(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Vector2.LerpUnclamped, target);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return new TweenerCore<Color>(() => target.color, c => target.color = c, endValue, duration, DOTween.LerpColor, target);
        }

        static Tweener Vector(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3>(() => get(), v => set(v), endValue, duration, Vector3.LerpUnclamped, target);
        }

        // Moves one axis; the others keep whatever they hold at each step.
        static Tweener Axis(Transform target, Func<Vector3> get, Action<Vector3> set, int axis, float endValue, float duration)
        {
            return new TweenerCore<float>(() => get()[axis], f =>
            {
                Vector3 v = get();
                v[axis] = f;
                set(v);
            }, endValue, duration, DOTween.LerpFloat, target);
        }

        // The swings run evenly in time unless the caller sets an ease.
        static Tweener Punch(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            return new TweenerCore<Vector3>(() => get(), v => set(v), punch, duration,
                (start, p, t) => start + p * PunchCurve(t, vibrato, elasticity), target).SetEase(Ease.Linear);
        }

        // Half swings of falling size, one more than vibrato; the swings back are scaled by elasticity.
        static float PunchCurve(float t, int vibrato, float elasticity)
        {
            if (t <= 0f || t >= 1f) return 0f;
            int swings = Math.Max(vibrato, 0) + 1;
            float x = t * swings;
            int i = (int)x;
            float size = (1f - (float)i / swings) * (float)Math.Sin(Math.PI * (x - i));
            return i % 2 == 0 ? size : -size * elasticity;
        }

        static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            else if (d < -180f) d += 360f;
            return d;
        }
    }
}
