/*
 * Exposes the most recently awakened component as a static instance that forwards sound names to
 * an optional stats asset.
 */
using UnityEngine;

public class AudioPlayerStatsClient : MonoBehaviour
{
	public AudioPlayerStats _audios;

	public static AudioPlayerStatsClient instance;

	private void Awake()
	{
		AudioPlayerStatsClient.instance = this;
	}

	public void TrackSound(string sound)
	{
		if (this._audios != null)
		{
			this._audios.TrackSound(sound);
		}
	}
}
