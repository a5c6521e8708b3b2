// Stand-in for Unity's player loop: the frame (Start, Update, coroutines, Invoke timers, Start of what was enabled
// meanwhile, LateUpdate, end-of-frame coroutines, then the pending Destroys) on a fixed step of 1/30 s of game
// time, and the application's pause and quit messages. The host and the tests drive it; it keeps the live objects
// the engine works on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal sealed class Invocation
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Due;
            public float Rate;
            public int Frame;
        }

        internal static readonly List<GameObject> _gameObjects = new List<GameObject>();
        internal static readonly List<Behaviour> _behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> _invokes = new List<Invocation>();
        internal static readonly List<KeyValuePair<Object, float>> _pendingDestroys = new List<KeyValuePair<Object, float>>();
        static bool _inEndOfFrame, _forgotten;
        const double Epsilon = 1e-6;

        /// <summary>Set by Quit (Application.Quit): the host stops running frames.</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>As last set by Pause.</summary>
        public static bool Paused { get; private set; }

        /// <summary>Runs one frame of 1/30 s of game time.</summary>
        public static void Step()
        {
            Time.Advance();
            int frame = Time._frameCount;

            StartPending();
            SendToStarted(1);

            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (!c._done && c._endOfFrame < 0 && Ready(c)) Advance(c);
            }

            foreach (Invocation i in _invokes.ToArray())
            {
                if (!_invokes.Contains(i) || i.Frame >= frame || Time._time < i.Due - Epsilon) continue;
                if (i.Rate < 0f) _invokes.Remove(i);
                else
                {
                    i.Due += i.Rate;
                    i.Frame = frame;
                }
                System.Reflection.MethodInfo method = Messages.FindForValue(i.Owner.GetType(), i.Method, false);
                if (method != null) Messages.Call(i.Owner, method, null);
                else Debug.LogError("Trying to Invoke method: " + i.Owner.GetType().Name + "." + i.Method + " couldn't be called.");
            }

            // Behaviours enabled during Update or a coroutine start in this frame, before LateUpdate.
            StartPending();
            SendToStarted(2);

            _inEndOfFrame = true;
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (c._done || c._endOfFrame < 0 || c._endOfFrame > frame) continue;
                c._endOfFrame = -1;
                Advance(c);
            }
            _inEndOfFrame = false;

            DestroyDue();
            Compact();
        }

        /// <summary>Runs frames for this many seconds of game time (stops early once Quit was called).</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / Time.Step - Epsilon);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        /// <summary>Destroys every object in the scene (OnDisable/OnDestroy run), drops coroutines and timers, resets time and input, and makes Resources read its folder afresh.</summary>
        public static void Reset()
        {
            foreach (GameObject go in _gameObjects.ToArray())
            {
                if (!go._destroyed && go._transform._parent == null) go.DestroyHierarchy();
            }
            _gameObjects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _pendingDestroys.Clear();
            Time.Reset();
            Input.Reset();
            Resources.Forget();
            QuitRequested = false;
            Paused = false;
        }

        /// <summary>The app goes to the background (true) or comes back (false): OnApplicationPause to every live MonoBehaviour.</summary>
        public static void Pause(bool paused)
        {
            Paused = paused;
            SendToLive("OnApplicationPause", paused, true);
        }

        /// <summary>OnApplicationQuit to every live MonoBehaviour, then QuitRequested is set for the host.</summary>
        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            SendToLive("OnApplicationQuit", null, false);
        }

        /// <summary>Start to every behaviour that is enabled and live and has not started yet.</summary>
        static void StartPending()
        {
            foreach (Behaviour b in _behaviours.ToArray())
            {
                if (b._enabledLive && !b._started)
                {
                    b._started = true;
                    if (b.FrameMethods[0] != null) Messages.Call(b, b.FrameMethods[0], null);
                }
            }
        }

        /// <summary>Update (1) or LateUpdate (2) to every behaviour that is enabled, live and started.</summary>
        static void SendToStarted(int which)
        {
            foreach (Behaviour b in _behaviours.ToArray())
            {
                if (b._enabledLive && b._started && b.FrameMethods[which] != null) Messages.Call(b, b.FrameMethods[which], null);
            }
        }

        static void SendToLive(string message, object value, bool withValue)
        {
            foreach (Behaviour b in _behaviours.ToArray())
            {
                if (b is MonoBehaviour && !b._destroyed && b._gameObject.IsLive) Messages.Send(b, message, value, withValue);
            }
        }

        static void DestroyDue()
        {
            while (true)
            {
                List<KeyValuePair<Object, float>> due = _pendingDestroys.FindAll(p => p.Value <= Time._time + Epsilon);
                if (due.Count == 0) return;
                _pendingDestroys.RemoveAll(p => p.Value <= Time._time + Epsilon);
                foreach (KeyValuePair<Object, float> p in due) Object.DestroyNow(p.Key);
            }
        }

        static void Compact()
        {
            _coroutines.RemoveAll(c => c._done);
            if (!_forgotten) return;
            _forgotten = false;
            _gameObjects.RemoveAll(g => g._destroyed);
            _behaviours.RemoveAll(b => b._destroyed);
        }

        /// <summary>A destroyed object: its coroutines and timers end, and the lists drop it at the end of the frame.</summary>
        internal static void Forget(Object o)
        {
            if (o is MonoBehaviour mb)
            {
                StopCoroutines(mb, null);
                _invokes.RemoveAll(i => i.Owner == mb);
            }
            _forgotten = true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            _invokes.Add(new Invocation { Owner = owner, Method = method, Due = Time._time + time, Rate = rate, Frame = Time._frameCount });
        }

        // ---- Coroutines

        internal static void StopCoroutines(Behaviour owner, Predicate<Coroutine> which)
        {
            if (!(owner is MonoBehaviour) || _coroutines.Count == 0) return;
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (!c._done && c._owner == owner && (which == null || which(c))) Finish(c, false);
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c._waitOn is Coroutine other) return other._done;
            if (c._waitOn is AsyncOperation op) return op.isDone;
            return Time._frameCount >= c._waitFrame && Time._time >= c._waitTime - Epsilon;
        }

        /// <summary>Runs the coroutine on to its next wait; a nested enumerator runs first, and the one under it goes on when it ends.</summary>
        internal static void Advance(Coroutine c)
        {
            while (!c._done)
            {
                IEnumerator top = c._stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c, false);
                    return;
                }
                if (c._done) return;
                if (!more)
                {
                    c._stack.Pop();
                    if (c._stack.Count > 0) continue;
                    Finish(c, true);
                    return;
                }
                object y = top.Current;
                c._waitOn = null;
                c._waitTime = 0;
                if (y is IEnumerator nested)
                {
                    c._stack.Push(nested);
                    continue;
                }
                if (y is Coroutine other)
                {
                    if (other._done) continue;
                    c._waitOn = other;
                    return;
                }
                if (y is AsyncOperation op)
                {
                    if (op.isDone) continue;
                    c._waitOn = op;
                    return;
                }
                if (y is WaitForEndOfFrame)
                {
                    c._endOfFrame = Time._frameCount + (_inEndOfFrame ? 1 : 0);
                    return;
                }
                // null, a number, WaitForFixedUpdate or anything else: the next frame.
                c._waitFrame = Time._frameCount + 1;
                if (y is WaitForSeconds wait) c._waitTime = Time._time + wait._seconds;
                return;
            }
        }

        /// <summary>Ends a coroutine; one that ran to its end lets the coroutines that yielded it go on at once.</summary>
        static void Finish(Coroutine c, bool ranToEnd)
        {
            c._done = true;
            c._stack.Clear();
            if (!ranToEnd) return;
            foreach (Coroutine waiting in _coroutines.ToArray())
            {
                if (!waiting._done && waiting._waitOn == c) Advance(waiting);
            }
        }
    }
}
