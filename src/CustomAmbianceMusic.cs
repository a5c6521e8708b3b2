/*
 * On destruction, fades out the stored music source, if one is set, and drops the reference.
 */
using UnityEngine;

public class CustomAmbianceMusic: MonoBehaviour
{
    private const float _VOLUME = 0.5f;

    private FCSoundClip _music;
    private AudioSource _musicSrc;
    
    void Awake()
    {
    }

    void OnDestroy()
    {
        if (_musicSrc == null)
        {
            return;
        }

        // Zero target volume, zero time and zero delay.
        AudioPlayer.instance.FadeAudioSource(_musicSrc, 0f, 0f, 0f, false);
        _musicSrc = null;
    }
}
