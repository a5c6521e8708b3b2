/*
 * Counts how often each named sound plays, but only for names already listed in the asset. Each
 * entry's _stats string mirrors "name count" so the count is visible in the inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AudioPlayerStats : ScriptableObject
{
	[Serializable]
	public class Entry
	{
		public string _stats;

		public string _sound;

		public int _numPlayed;

		/// <summary>
		/// _numPlayed is still 0 here, so _stats starts as "name 0".
		/// </summary>
		public Entry(string s)
		{
			this._sound = s;
			this._stats = s + " " + this._numPlayed;
		}
	}

	public List<AudioPlayerStats.Entry> _list = new List<AudioPlayerStats.Entry>();

	public void TrackSound(string sound)
	{
		// Find returns the first entry with this exact name. A name that is not listed is ignored
		// and adds no entry.
		AudioPlayerStats.Entry entry = this._list.Find((AudioPlayerStats.Entry e) => e._sound == sound);
		if (entry == null)
		{
			return;
		}
		entry._numPlayed++;
		entry._stats = entry._sound + " " + entry._numPlayed;
	}

	public void CleanNonZero()
	{
		// Keeps only the sounds never played, dropping every entry with a count above zero.
		this._list.RemoveAll((AudioPlayerStats.Entry e) => e._numPlayed != 0);
	}
}
