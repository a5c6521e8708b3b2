// Stand-in for HOTween's tween settings (Holoville.HOTween.TweenParms, EaseType, LoopType, UpdateType, TweenEvent and
// the callback delegates in Holoville.HOTween.Core): what a tween changes, how, and whom it calls.
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween.Core
{
    public class TweenDelegate
    {
        public delegate void TweenCallback();
        public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
    }
}

namespace Holoville.HOTween
{
    public enum EaseType
    {
        Linear,
        EaseOutQuad,
        EaseInCubic,
        EaseOutCubic,
        EaseInOutCubic,
        EaseInQuint,
        EaseOutQuint,
        EaseInOutQuint,
        EaseOutBack,
        EaseOutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    // Tweens run in the frame's Update.
    public enum UpdateType
    {
        Update
    }

    // What a callback with parameters receives: the tween and the parameters given with the callback.
    public class TweenEvent
    {
        public readonly Tweener tween;
        public readonly object[] parms;

        internal TweenEvent(Tweener tween, object[] parms)
        {
            this.tween = tween;
            this.parms = parms;
        }
    }

    public class TweenParms
    {
        internal sealed class Property
        {
            internal string _name;
            internal object _value;
            internal bool _isRelative;
        }

        internal readonly List<Property> _props = new List<Property>();
        internal EaseType _easeType = HOTween.defEaseType;
        internal float _delay;
        internal int _loops = 1;
        internal LoopType _loopType;
        internal TweenDelegate.TweenCallback _onUpdate;
        internal TweenDelegate.TweenCallback _onComplete;
        internal TweenDelegate.TweenCallbackWParms _onStartWParms;
        internal TweenDelegate.TweenCallbackWParms _onCompleteWParms;
        internal object[] _onStartParms;
        internal object[] _onCompleteParms;

        // A field or property of the target, found by name; with isRelative the value is added to the start.
        public TweenParms Prop(string p_propName, object p_endVal, bool p_isRelative = false)
        {
            _props.Add(new Property { _name = p_propName, _value = p_endVal, _isRelative = p_isRelative });
            return this;
        }

        public TweenParms Ease(EaseType p_easeType)
        {
            _easeType = p_easeType;
            return this;
        }

        public TweenParms Delay(float p_delay)
        {
            _delay = p_delay;
            return this;
        }

        // -1 loops forever.
        public TweenParms Loops(int p_loops, LoopType p_loopType)
        {
            _loops = p_loops == 0 ? 1 : p_loops;
            _loopType = p_loopType;
            return this;
        }

        public TweenParms OnStart(TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
        {
            _onStartWParms = p_function;
            _onStartParms = p_funcParms;
            return this;
        }

        public TweenParms OnUpdate(TweenDelegate.TweenCallback p_function)
        {
            _onUpdate = p_function;
            return this;
        }

        public TweenParms OnComplete(TweenDelegate.TweenCallback p_function)
        {
            _onComplete = p_function;
            return this;
        }
    }

    // The callback that takes the event is an extension so that a parameterless "delegate { }" binds to the plain
    // OnComplete: C# takes extension methods only when no instance method fits.
    public static class TweenParmsExtensions
    {
        public static TweenParms OnComplete(this TweenParms parms, TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
        {
            parms._onCompleteWParms = p_function;
            parms._onCompleteParms = p_funcParms;
            return parms;
        }
    }
}
