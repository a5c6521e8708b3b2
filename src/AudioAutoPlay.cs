/*
 * Plays the configured sound once through the shared AudioPlayer when the component starts.
 */
using UnityEngine;

public class AudioAutoPlay : MonoBehaviour
{
    //variables
    public FCSoundClip _sound;

    public float _delay;

    public float _volume = 1;

	// Use this for initialization
	void Start ()
    {
        // AudioPlayer.instance must already be set before this Start runs.
        AudioPlayer.instance.PlaySoundEffect(_sound, _delay, _volume);
	}
	
}
