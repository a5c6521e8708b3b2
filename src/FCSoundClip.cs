/*
 * Serializable sound reference: clip, mixer group and a looping flag.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class FCSoundClip
{
	public AudioClip _audioClip;

	public AudioMixerGroup _mixer;

	public bool _looping;
}
