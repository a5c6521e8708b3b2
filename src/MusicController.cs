using System;
using UnityEngine;

/// <summary>
/// Plays one music track at a time, looping, in the Music sound group: the slot machine's own music,
/// a bonus game's music that gives way to the saved track afterwards, or a track asked for by name.
/// </summary>
public class MusicController : MonoBehaviour
{
    public static MusicController instance;

    /// <summary>
    /// Told of every fade of the music: time, target volume and delay, so other music-like sounds
    /// can follow it.
    /// </summary>
    public event Action<float, float, float> OnFadeMusic;

    public float _musicVolume = 1f;

    private SlotMachine _slotMachine;
    private FCMusicClip _current;
    private FCMusicClip _saved;
    private int _volumePercent = 100;

    void Awake()
    {
        instance = this;
    }

    public void SetSlotMachineRef(SlotMachine slotMachine)
    {
        _slotMachine = slotMachine;
    }

    /// <summary>
    /// Starts the track after delay at volumePercent of the music volume, fading in over fadeInTime.
    /// With save, it is also the track that PlaySavedMusic comes back to.
    /// </summary>
    public void Play(FCMusicClip music, bool save = true, float delay = 0f, int volumePercent = 100, float fadeInTime = 0f)
    {
        if (music == null || music._audioClip == null)
        {
            return;
        }

        if (save)
        {
            _saved = music;
        }

        StopCurrent(fadeInTime);
        _current = music;
        _volumePercent = volumePercent;

        FCSoundClip loop = new FCSoundClip { _audioClip = music._audioClip, _mixer = music._mixer, _looping = true };
        AudioPlayer.instance.PlaySoundEffect(loop, delay, _musicVolume * volumePercent / 100f, src => AudioPlayer.instance._musicAudioSource = src, null,
            fadeInTime, 1f, 0f, null, AudioPlayer.SoundGroup.Music);
    }

    /// <summary>
    /// Plays the slot machine's music; without restart a track that is already playing goes on.
    /// </summary>
    public void PlayMusic(float fadeInTime = 1f, bool restart = true)
    {
        if (_slotMachine == null || _slotMachine._music == null)
        {
            return;
        }

        if (!restart && _current == _slotMachine._music && AudioPlayer.instance._musicAudioSource != null)
        {
            return;
        }

        Play(_slotMachine._music, true, 0f, 100, fadeInTime);
    }

    public void PlayBonusMusic(FCMusicClip music)
    {
        Play(music, false, 0f, 100, 0.5f);
    }

    public void PlaySavedMusic()
    {
        if (_saved != null && _saved._audioClip != null)
        {
            Play(_saved, true, 0f, 100, 0.5f);
        }
        else
        {
            FadeMusic(0.5f, false, 0f, 0);
        }
    }

    /// <summary>
    /// Fades the music to volumePercent of the music volume after delay. Without resume the track
    /// ends when the fade is done; with resume a track that had ended starts again.
    /// </summary>
    public void FadeMusic(float time, bool resume, float delay = 0f, int volumePercent = 100)
    {
        float target = _musicVolume * volumePercent / 100f;
        if (OnFadeMusic != null)
        {
            OnFadeMusic(time, target, delay);
        }

        if (resume)
        {
            _volumePercent = volumePercent;
        }

        AudioSource source = AudioPlayer.instance._musicAudioSource;
        if (source == null)
        {
            if (resume && _current != null)
            {
                Play(_current, false, delay, volumePercent, time);
            }
            return;
        }

        if (delay > 0f)
        {
            HelperMethods.CallAfterDelay(() => AudioPlayer.instance.FadeAudioSource(source, time, target, 0f, !resume), delay);
        }
        else
        {
            AudioPlayer.instance.FadeAudioSource(source, time, target, 0f, !resume);
        }
    }

    /// <summary>
    /// After the game comes back from a pause, a track that stopped meanwhile starts again.
    /// </summary>
    public void ResumeMusic()
    {
        AudioSource source = AudioPlayer.instance._musicAudioSource;
        if (_current != null && (source == null || !source.isPlaying))
        {
            Play(_current, false, 0f, _volumePercent, 1f);
        }
    }

    private void StopCurrent(float time)
    {
        AudioSource source = AudioPlayer.instance._musicAudioSource;
        if (source != null)
        {
            AudioPlayer.instance.FadeAudioSource(source, time, 0f, 0f, true);
            AudioPlayer.instance._musicAudioSource = null;
        }
    }
}
