using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays every sound effect on an AudioSource of its own, for its clip's length or a set time, and
/// tells the caller when it starts and when it ends. Sounds belong to a group that the options turn
/// on and off; a sound of a group that is off still runs its time, muted.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    public const float CLASSIC_COIN_SOUND_LENGTH = 0.1f;

    public enum SoundGroup
    {
        Music,
        Important
    }

    /// <summary>
    /// One playing sound, as OnSoundPlay and OnSoundStop report it.
    /// </summary>
    public class PlayParams
    {
        public string clipName;
        public AudioClip clip;
        public float delay;

        public AudioSource _source;
        public SoundGroup _group;
    }

    public static AudioPlayer instance;

    public event Action<PlayParams> OnSoundPlay;
    public event Action<PlayParams> OnSoundStop;

    public AudioPlayerGlobalAudio _globalAudio;
    public AudioVoPack _globalVo;
    public AudioMixerGroup _secondaryMusicMixerGroup;
    public FCMusicClip _lobbyMusic;

    [HideInInspector]
    public AudioSource _musicAudioSource;

    private readonly Dictionary<SoundGroup, bool> _groupEnabled = new Dictionary<SoundGroup, bool>();
    private readonly List<PlayParams> _playing = new List<PlayParams>();
    private readonly List<AudioSource> _freeSources = new List<AudioSource>();
    private readonly Dictionary<AudioSource, IEnumerator> _fades = new Dictionary<AudioSource, IEnumerator>();

    void Awake()
    {
        instance = this;
    }

    public void SetGlobalAudio(AudioPlayerGlobalAudio globalAudio)
    {
        _globalAudio = globalAudio;
        _globalVo = globalAudio != null ? globalAudio.GetVoPack(globalAudio._defaultVoPack) : null;
    }

    public bool GetGroupEnabled(SoundGroup group)
    {
        bool enabled;
        return !_groupEnabled.TryGetValue(group, out enabled) || enabled;
    }

    /// <summary>
    /// Mutes or unmutes the group's playing sounds; without force nothing happens when the group is
    /// already in that state.
    /// </summary>
    public void SetGroupEnabled(SoundGroup group, bool enabled, bool force = false)
    {
        if (!force && GetGroupEnabled(group) == enabled)
        {
            return;
        }

        _groupEnabled[group] = enabled;
        for (int i = 0; i < _playing.Count; i++)
        {
            if (_playing[i]._group == group)
            {
                _playing[i]._source.mute = !enabled;
            }
        }
    }

    public void PlayLobbyMusic()
    {
        if (_lobbyMusic != null && _lobbyMusic._audioClip != null)
        {
            MusicController.instance.Play(_lobbyMusic);
        }
        else
        {
            MusicController.instance.FadeMusic(0.5f, false, 0f, 0);
        }
    }

    public void PlaySoundEffect(FCSoundClip sound, Action<AudioSource> audioSourceCallback)
    {
        PlaySoundEffect(sound, 0f, 1f, audioSourceCallback);
    }

    /// <summary>
    /// Plays the sound after delay at startVolume (reached over fadeInTime when that is set), from
    /// startTime into the clip, beside parent when given. It lasts duration seconds when that is set,
    /// otherwise its clip's length, or until it is stopped when it loops. audioSourceCallback gets the
    /// source when the sound starts and stopCallback when it ends.
    /// </summary>
    public void PlaySoundEffect(FCSoundClip sound, float delay = 0f, float startVolume = 1f, Action<AudioSource> audioSourceCallback = null, Action<AudioSource> stopCallback = null,
        float fadeInTime = 0f, float pitch = 1f, float startTime = 0f, Transform parent = null, SoundGroup group = SoundGroup.Important, float duration = 0f)
    {
        if (sound == null || sound._audioClip == null)
        {
            return;
        }

        if (sound._mixer != null && sound._mixer == _secondaryMusicMixerGroup)
        {
            group = SoundGroup.Music;
        }

        AudioSource source = GetSource(sound, parent);
        source.pitch = pitch;
        source.mute = !GetGroupEnabled(group);

        PlayParams p = new PlayParams { clipName = sound._audioClip.name, clip = sound._audioClip, delay = delay, _source = source, _group = group };
        StartCoroutine(PlayCor(p, startVolume, fadeInTime, startTime, duration, audioSourceCallback, stopCallback));
    }

    public void PlaySoundEffectForTime(FCSoundClip sound, float time, Action<AudioSource> audioSourceCallback, Action<AudioSource> stopCallback = null)
    {
        PlaySoundEffect(sound, 0f, 1f, audioSourceCallback, stopCallback, duration: time);
    }

    public void PlayRandomSoundEffect(FCSoundClip[] sounds, float delay = 0f, float volume = 1f, Action<AudioSource> audioSourceCallback = null, Action<AudioSource> stopCallback = null)
    {
        if (sounds == null || sounds.Length == 0)
        {
            return;
        }

        PlaySoundEffect(sounds[UnityEngine.Random.Range(0, sounds.Length)], delay, volume, audioSourceCallback, stopCallback);
    }

    /// <summary>
    /// Fades the source from startVolume (its current volume when that is 0) to targetVolume over
    /// time. A fade to silence, or one with forcePause, ends the sound.
    /// </summary>
    public void FadeAudioSource(AudioSource source, float time = 0.5f, float targetVolume = 0f, float startVolume = 0f, bool forcePause = false)
    {
        if (source == null)
        {
            return;
        }

        IEnumerator running;
        if (_fades.TryGetValue(source, out running))
        {
            StopCoroutine(running);
        }

        IEnumerator fade = FadeCor(source, time, targetVolume, startVolume > 0f ? startVolume : source.volume, forcePause);
        _fades[source] = fade;
        StartCoroutine(fade);
    }

    private IEnumerator FadeCor(AudioSource source, float time, float targetVolume, float startVolume, bool forcePause)
    {
        float elapsed = 0f;
        while (elapsed < time && source != null)
        {
            source.volume = Mathf.Lerp(startVolume, targetVolume, elapsed / time);
            yield return null;
            elapsed += Time.deltaTime;
        }

        _fades.Remove(source);
        if (source == null)
        {
            yield break;
        }

        source.volume = targetVolume;
        if (forcePause || targetVolume <= 0f)
        {
            source.Stop();
        }
    }

    private IEnumerator PlayCor(PlayParams p, float volume, float fadeInTime, float startTime, float duration, Action<AudioSource> onStart, Action<AudioSource> onStop)
    {
        AudioSource source = p._source;
        _playing.Add(p);

        if (p.delay > 0f)
        {
            yield return new WaitForSeconds(p.delay);
        }

        source.volume = fadeInTime > 0f ? 0f : volume;
        source.Play();
        source.time = startTime;
        if (fadeInTime > 0f)
        {
            FadeAudioSource(source, fadeInTime, volume, 0f, false);
        }

        if (OnSoundPlay != null)
        {
            OnSoundPlay(p);
        }
        if (AudioPlayerStatsClient.instance != null)
        {
            AudioPlayerStatsClient.instance.TrackSound(p.clipName);
        }
        if (onStart != null)
        {
            onStart(source);
        }

        float endTime = duration > 0f ? Time.time + duration : float.MaxValue;
        while (source != null && source.isPlaying && Time.time < endTime)
        {
            yield return null;
        }

        _playing.Remove(p);
        if (source == null)
        {
            yield break;
        }

        source.Stop();
        IEnumerator fade;
        if (_fades.TryGetValue(source, out fade))
        {
            StopCoroutine(fade);
            _fades.Remove(source);
        }

        if (OnSoundStop != null)
        {
            OnSoundStop(p);
        }
        if (onStop != null)
        {
            onStop(source);
        }

        if (_musicAudioSource == source)
        {
            _musicAudioSource = null;
        }
        source.clip = null;
        _freeSources.Add(source);
    }

    private AudioSource GetSource(FCSoundClip sound, Transform parent)
    {
        AudioSource source = null;
        while (source == null && _freeSources.Count > 0)
        {
            source = _freeSources[_freeSources.Count - 1];
            _freeSources.RemoveAt(_freeSources.Count - 1);
        }
        if (source == null)
        {
            source = new GameObject("Sound").AddComponent<AudioSource>();
            source.playOnAwake = false;
        }

        source.transform.SetParent(parent != null ? parent : transform, false);
        source.gameObject.name = "Sound: " + sound._audioClip.name;
        source.clip = sound._audioClip;
        source.outputAudioMixerGroup = sound._mixer;
        source.loop = sound._looping;
        return source;
    }
}
