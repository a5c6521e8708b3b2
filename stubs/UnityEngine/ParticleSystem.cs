// Stand-in for Unity's UnityEngine.ParticleSystem: holds the start and emission settings (the old properties
// the game uses) and plays in game time: once started it reports playing until its delay and duration have
// passed, unless it loops; Simulate leaves it paused at the given time. No particle is drawn.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [SerializeField] float _duration = 5f;
        [SerializeField] bool _loop = true;
        [SerializeField] float _startDelay;
        [SerializeField] float _startLifetime = 5f;
        [SerializeField] float _startSize = 1f;
        [SerializeField] Color _startColor = Color.white;
        [SerializeField] bool _enableEmission = true;
        [SerializeField] float _emissionRate = 10f;

        [NonSerialized] bool _playing, _paused;
        [NonSerialized] float _start, _pausedAt;

        public float duration { get { return _duration; } }
        public bool loop { get { return _loop; } set { _loop = value; } }
        public float startDelay { get { return _startDelay; } set { _startDelay = value; } }
        public float startLifetime { get { return _startLifetime; } set { _startLifetime = value; } }
        public float startSize { get { return _startSize; } set { _startSize = value; } }
        public Color startColor { get { return _startColor; } set { _startColor = value; } }
        public bool enableEmission { get { return _enableEmission; } set { _enableEmission = value; } }
        public float emissionRate { get { return _emissionRate; } set { _emissionRate = value; } }

        float Elapsed { get { return _paused ? _pausedAt : Time.time - _start; } }

        public bool isPlaying { get { return _playing && !_paused && (_loop || Elapsed < _startDelay + _duration); } }

        /// <summary>Seconds into the current cycle.</summary>
        public float time
        {
            get
            {
                if (!_playing) return 0f;
                float t = Math.Max(0f, Elapsed - _startDelay);
                return _loop && _duration > 0f ? t % _duration : Math.Min(t, _duration);
            }
            set
            {
                if (_paused) _pausedAt = value + _startDelay;
                else _start = Time.time - value - _startDelay;
            }
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        /// <summary>Starts from the beginning, or resumes a paused system where it stood.</summary>
        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps._paused) ps._start = Time.time - ps._pausedAt;
                else if (!ps.isPlaying) ps._start = Time.time;
                ps._playing = true;
                ps._paused = false;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps._playing = false;
                ps._paused = false;
            }
        }

        /// <summary>Removes the live particles; as none are drawn, the play state stays as it is.</summary>
        public void Clear(bool withChildren = true)
        {
        }

        /// <summary>Fast-forwards to t seconds (from the start when restart is set) and pauses there.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                float at = restart || !ps._playing ? t : ps.Elapsed + t;
                ps._playing = true;
                ps._paused = true;
                ps._pausedAt = at;
            }
        }

        /// <summary>Emits particles at once, whether or not the system plays; none are drawn.</summary>
        public void Emit(int count)
        {
        }
    }
}
