// Stand-in for Unity's AudioSource, AudioClip and UnityEngine.Audio.AudioMixerGroup: nothing is heard, but a
// source plays for its clip's length (over its pitch) in game time, unscaled as Unity's audio is, unless it
// loops; it can be delayed, paused and stopped, and one-shots keep it playing until they end.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// Nothing is heard, because clips have no samples. isPlaying, time and Pause are worked out
    /// from Time.unscaledTime, the start mark and the pitch, so a 1 s clip at pitch 2 ends 0.5 s
    /// after Play.
    /// </summary>
    public sealed class AudioClip : Object
    {
        [SerializeField] float _length = 1f;

        /// <summary>A blank placeholder, one second long.</summary>
        internal AudioClip() { }

        public float length { get { return _length; } }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip _clip;
        [SerializeField] AudioMixerGroup _outputAudioMixerGroup;
        [SerializeField] float _volume = 1f;
        [SerializeField] float _pitch = 1f;
        [SerializeField] bool _loop;
        [SerializeField] bool _mute;
        [SerializeField] bool _playOnAwake = true;

        [NonSerialized] bool _playing, _paused;
        [NonSerialized] float _start, _pausedAt, _oneShotsEnd;

        public AudioClip clip { get { return _clip; } set { _clip = value; } }
        public AudioMixerGroup outputAudioMixerGroup { get { return _outputAudioMixerGroup; } set { _outputAudioMixerGroup = value; } }
        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
        public float pitch { get { return _pitch; } set { _pitch = value; } }
        public bool loop { get { return _loop; } set { _loop = value; } }
        public bool mute { get { return _mute; } set { _mute = value; } }
        public bool playOnAwake { get { return _playOnAwake; } set { _playOnAwake = value; } }

        static float Now { get { return Time.unscaledTime; } }

        /// <summary>Seconds of clip played since Play (negative while a PlayDelayed waits).</summary>
        float Played { get { return ((_paused ? _pausedAt : Now) - _start) * Math.Abs(_pitch); } }

        bool ClipRunning { get { return _playing && _clip != null && (_loop || Played < _clip.length); } }

        public bool isPlaying { get { return !_paused && (ClipRunning || Now < _oneShotsEnd); } }

        /// <summary>The play position in the clip, in seconds.</summary>
        public float time
        {
            get
            {
                if (!ClipRunning) return 0f;
                float t = Math.Max(0f, Played);
                return _loop && _clip.length > 0f ? t % _clip.length : t;
            }
            set
            {
                float at = (_paused ? _pausedAt : Now) - value / Math.Max(Math.Abs(_pitch), 1e-6f);
                if (_playing) _start = at;
            }
        }

        void OnEnable() { if (_playOnAwake) Play(); }

        void OnDisable() { Stop(); }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            if (_clip == null) return;
            _playing = true;
            _paused = false;
            _start = Now + delay;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        /// <summary>
        /// volumeScale is ignored here. A one-shot only moves back the time at which isPlaying
        /// turns false, by the clip's length divided by the pitch.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            _oneShotsEnd = Math.Max(_oneShotsEnd, Now + clip.length / Math.Max(Math.Abs(_pitch), 1e-6f));
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _oneShotsEnd = 0f;
        }

        public void Pause()
        {
            if (_paused || !isPlaying) return;
            _paused = true;
            _pausedAt = Now;
        }

        public void UnPause()
        {
            if (!_paused) return;
            float pausedFor = Now - _pausedAt;
            _start += pausedFor;
            _oneShotsEnd += pausedFor;
            _paused = false;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
    }
}
