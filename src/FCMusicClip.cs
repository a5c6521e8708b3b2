/*
 * Serializable pairing of a music AudioClip with its output mixer group.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class FCMusicClip
{
	public AudioClip _audioClip;

	public AudioMixerGroup _mixer;
}
