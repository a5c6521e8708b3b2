/*
 * Keeps jackpot progress per slot theme across sessions. The static constructor registers with
 * DataPersister, and once data loads it parses each theme's JSON into an in-memory cache, using
 * default Data where parsing returns null. SetCurrentTheme must be called before GetJackpotData,
 * TrackSpin or TrackTrigger, which all work on that theme's entry. GetJackpotData creates the
 * entry when missing. Flush writes every cached entry back as JSON into the persisted dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debug = ZENLANIX.Debug;

//Persistent, per-theme jackpot
public static class PresistentJackpotModel
{
	[Serializable]
	public class Data
	{
		public int _triggerCount;
		/// <summary>
		/// A new entry needs 30 triggers to win. UseNextJackpot resets the count and this maximum
		/// after each win.
		/// </summary>
		public int _maxTriggerCount = 30;

		public double _jackpotValue;
		public double _prevJackpotValue;

		/// <summary>
		/// The previous round's spin count and bet total, saved by UseNextJackpot before it resets
		/// them.
		/// </summary>
		public int _prevNumSpins;
		public double _prevTotalAmount;

		public double _totalAmount;
		public int _numSpins;
	}

	private static System.Action _onDataLoaded;

	static PersistedData _pd;
	static bool _loadedData;

	static Dictionary<string, Data> _cachedData;
	static string _currentTheme;

	//Constructor for static class
	static PresistentJackpotModel()
	{
		_loadedData = false;
		_cachedData = new Dictionary<string, Data>();

		DataPersister.instance.AddOnDataLoadedCallback(OnPersistedDataLoaded);
	}

	static void OnPersistedDataLoaded(PersistedData persistedData)
	{
		_pd = persistedData;

		if (_pd.persistentJackpot == null)
		{
			_pd.persistentJackpot = new Dictionary<string, string>();
		}

		//Parse data from our cache
		foreach (var pair in _pd.persistentJackpot)
		{
			Data d = HelperMethods.ParseJson<Data>(pair.Value);
			if (d == null)
				d = new Data();

			// Each theme key from persisted data is added to the cache once, as it is loaded.
			_cachedData.Add(pair.Key, d);
		}
	}

	//Hook to tuing data
	static void OnTuningDataLoaded(TuningData data)
	{
		if (_onDataLoaded != null)
		{
			_onDataLoaded();
			_loadedData = true;
		}
	}

	public static void SetCurrentTheme(string theme)
	{
		_currentTheme = theme;
	}

	public static Data GetJackpotData()
	{
		if (!_cachedData.ContainsKey(_currentTheme))
		{
			//Create new entry
			Data d = new Data();
			_cachedData.Add(_currentTheme, d);
		}
		
		// Returns the cached object itself, so edits by callers are what Flush later writes out.
		return _cachedData[_currentTheme];
	}
	
	//Tracking of values
	public static void TrackSpin(double betAmount)
	{
		if (_currentTheme == string.Empty)
		{
			Debug.LogError("Current theme not set");
		}

		if (_cachedData.ContainsKey(_currentTheme))
		{
			Data d = _cachedData[_currentTheme];
			
			d._totalAmount += betAmount;
			d._numSpins++;

			//Update cur jackpot value
			d._jackpotValue += betAmount * 0.1;
		}
	}
	public static float TrackTrigger(int increment = 1)
	{
		if (_currentTheme == string.Empty)
		{
			Debug.LogError("Current theme not set");
		}

		if (_cachedData.ContainsKey(_currentTheme))
		{
			Data d = _cachedData[_currentTheme];
			d._triggerCount += increment;
			// Returns the fill fraction, for example 15 triggers out of 30 gives 0.5. A theme with
			// no entry returns 0 and records nothing.
			return ((float)d._triggerCount) / (float)d._maxTriggerCount;
		}

		return 0f;
	}

	public static void CheckForJackpot(double totalWin, string currentTheme)
	{
		if (!_loadedData)
			return;
	}

	public static void Flush()
	{
		foreach(var entry in _cachedData)
		{
			if (_pd.persistentJackpot.ContainsKey(entry.Key))
			{
				// Entries are serialized into the persisted dictionary only. Saving that data
				// elsewhere is left to other code.
				_pd.persistentJackpot[entry.Key] = HelperMethods.WriteJson<Data>(entry.Value);
			}

			else
			{
				_pd.persistentJackpot.Add(entry.Key, HelperMethods.WriteJson<Data>(entry.Value));
			}
		}
	}

	static double GetNextGoal(string theme)
	{
		return 0.0;
	}
}
