/*
 * Plays each configured ambient sound entry again and again on its own random timer, and keeps the
 * volume of the sounds now playing in step with the music setting. Awake creates one PlayingSound
 * timer per entry. Update plays any timer whose delay has run out, and PlaySound restarts that
 * timer with a new delay taken from the free-spins range or the normal range. Callbacks passed to
 * AudioPlayer add and remove the playing sources, so music fades and music toggles reach them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomAmbientSounds: MonoBehaviour
{
    [System.Serializable]
    public class SoundEntry
    {
        public FCSoundClip[] _sound;
        public Vector2 _timeRange;
        public Vector2 _timeRangeFreeSpins;
        public bool _playOnAwake;
    }

    public SoundEntry[] _sounds;

    /// <summary>
    /// Timers, one per entry in _sounds and in the same order.
    /// </summary>
    private List<PlayingSound>  _playingSounds = new List<PlayingSound>();
    private List<AudioSource>   _audioSources  = new List<AudioSource>();
    
    private float   _musicVolume;
    private bool    _prevMusicState;
    private SlotMachine _slotMachine;
    
    private class PlayingSound
    {
        public SoundEntry _sound;
        public float _startTime;
        public float _timePlaying;
    }

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        
        MusicController.instance.OnFadeMusic += OnFadeMusic;

        for (int i = 0; i < _sounds.Length; ++i)
        {
            var snd = _sounds[i];
            _playingSounds.Add(
            new PlayingSound()
            {
                _sound       = snd, 
                _startTime   = Time.time,
                _timePlaying = snd._playOnAwake ? 0f : Random.Range(snd._timeRange.x / 2f, snd._timeRange.y / 2f)
            });
        }

        // This records the starting setting, so Update reacts only to a change.
        _prevMusicState = _musicEnabled;
    }

    void OnDestroy()
    {
        if (MusicController.instance != null)
        {
            MusicController.instance.OnFadeMusic -= OnFadeMusic;
        }
    }

    void Update()
    {
        // A toggle fades each source at once, either to the volume last set by OnFadeMusic or to
        // near silence.
        if (_musicEnabled != _prevMusicState)
        {
            _prevMusicState = _musicEnabled;
            foreach (var source in _audioSources )
            {
                if (source != null)
                {
                    AudioPlayer.instance.FadeAudioSource(
                        source, 
                        0f, 
                        _musicEnabled ? _musicVolume : 0.001f, 
                        0f, 
                        false
                    );
                }
            }
        }
        foreach (var playingSound in _playingSounds)
        {
            // PlaySound resets _startTime, so an entry plays once for each delay that runs out.
            if (playingSound._startTime + playingSound._timePlaying < Time.time)
            {
                PlaySound(playingSound);
            }
        }
    }

    private bool _musicEnabled
    {
        get
        {
            return DataPersister.instance._data.music;
        }
    }

    private void OnFadeMusic(float time, float volume, float delay)
    {
        // When music is off, 0.001 is used instead of 0.
        _musicVolume = _musicEnabled ? volume : 0.001f;
        foreach (var source in _audioSources )
        {
            if (source != null)
            {
                AudioPlayer.instance.FadeAudioSource(source, time, _musicVolume, delay, false);
            }
        }
        // Entries that Unity has destroyed compare equal to null and are pruned after the fade.
        _audioSources.RemoveAll(source => { return source == null; });
    }

    private void PlaySound(PlayingSound snd)
    {
        // The first callback adds the source it is given and the second removes that same source,
        // which keeps _audioSources in step.
        AudioPlayer.instance.PlayRandomSoundEffect(
            snd._sound._sound, 0f, 1f, 
            src => 
            { 
                _audioSources.Add(src); 
            },
            src => 
            { 
                _audioSources.RemoveAll(source => 
                { 
                    return source == src; 
                }); 
            }
            );

        snd._startTime = Time.time;
        // The choice of range is made at the moment of play, so a delay drawn before free spins
        // start keeps its old length.
        var timeRange = _slotMachine._model._isFreeSpinningOrWonFreeSpins ? snd._sound._timeRangeFreeSpins : snd._sound._timeRange;
        snd._timePlaying = Random.Range(timeRange.x, timeRange.y);
    }
}
