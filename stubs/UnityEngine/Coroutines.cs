// Stand-in for Unity's coroutine types: YieldInstruction and its waits, CustomYieldInstruction, Coroutine
// and AsyncOperation. EngineLoop decides when a coroutine that yielded one of them goes on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Waits this many seconds of game time (scaled by Time.timeScale), and at least one frame.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    /// <summary>Goes on after LateUpdate of the same frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>There is no physics step apart from the frame: waits one frame.</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>An IEnumerator that holds the coroutine that yields it while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>Waits unscaled time (Time.realtimeSinceStartup, which follows the frame loop's fixed step).</summary>
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float _until = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f) _until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < _until;
                if (!wait) _until = -1f;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }

        public override bool keepWaiting { get { return !_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }

        public override bool keepWaiting { get { return _predicate(); } }
    }

    /// <summary>A running coroutine: a stack of enumerators (nested ones run to their end first) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _routine;
        internal readonly string _methodName;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;

        // What it waits for: a frame number, a game time, the end of a frame, or another operation.
        internal int _waitFrame;
        internal double _waitTime;
        internal int _endOfFrame = -1;
        internal object _waitOn;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            _owner = owner;
            _routine = routine;
            _methodName = methodName;
            _stack.Push(routine);
        }
    }

    /// <summary>
    /// An operation that completes later; a coroutine that yields it goes on once isDone. Loaders derive
    /// their requests from it and call SetProgress / Complete.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        bool _isDone;
        float _progress;
        Action<AsyncOperation> _completed;

        public bool isDone { get { return _isDone; } }
        public float progress { get { return _isDone ? 1f : _progress; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        /// <summary>A handler added after completion is called at once, as in Unity.</summary>
        public event Action<AsyncOperation> completed
        {
            add { if (_isDone) value(this); else _completed += value; }
            remove { _completed -= value; }
        }

        protected internal void SetProgress(float progress) { _progress = progress; }

        protected internal void Complete()
        {
            if (_isDone) return;
            _isDone = true;
            Action<AsyncOperation> handlers = _completed;
            _completed = null;
            handlers?.Invoke(this);
        }
    }
}
