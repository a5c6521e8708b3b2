/*
 * Holds only a public fading flag, with no behavior of its own.
 */
using UnityEngine;

public class AudioFadeController
{
	public bool fading;
}
