/*
 * Logs play and stop events from the AudioPlayer singleton at error level, with optional filters.
 * Subscription happens half a second after Start. Each handler then does nothing while the
 * component is disabled. It logs only events that pass both case-insensitive substring filters.
 */
using System;
using System.Collections;
using UnityEngine;

public class AudioPlayerDebug : MonoBehaviour
{
	public string _soundFilter = string.Empty;
	public string _clipNameFilter = string.Empty;

	void Start ()
	{
		StartCoroutine(DelayedInit());
	}

	IEnumerator DelayedInit ()
	{
		// Events raised before this half-second wait ends are never logged.
		yield return new WaitForSeconds(0.5f);

		AudioPlayer.instance.OnSoundPlay += OnSoundPlay;
		AudioPlayer.instance.OnSoundStop += OnSoundStop;
	}

	private void OnSoundPlay (AudioPlayer.PlayParams p)
	{
		if (!this.enabled) return;

		if (CheckFilters(p))
			LogParams(p, "<Play>");
	}

	private void OnSoundStop (AudioPlayer.PlayParams p)
	{
		if (!this.enabled) return;

		if (CheckFilters(p))
			LogParams(p, "<Stop>");
	}

	private bool CheckFilters (AudioPlayer.PlayParams p)
	{
		bool result = true;

		// An empty filter passes everything. For example, filter "Coin" matches clipName
		// "bigcoin_01" because both sides are lowercased.
		if (!String.IsNullOrEmpty(_soundFilter) && p != null && p.clipName != null)
		{
			if (!p.clipName.ToLower().Contains(_soundFilter.ToLower()))
			{
				result = false; // filter not matched
			}
		}

		if (!String.IsNullOrEmpty(_clipNameFilter) && p != null && p.clip != null)
		{
			if (!p.clip.name.ToLower().Contains(_clipNameFilter.ToLower()))
			{
				result = false; // filter not matched
			}
		}

		return result;
	}

	void LogParams (AudioPlayer.PlayParams p, string suffix = "")
	{
		FC.Debug.LogErrorFormat("{0} Time: {1} sound={2} delay={3} clip={4}",
							suffix,
							Time.time,
							p.clipName,
							p.delay,
							p.clip.name);
	}
}
