/*
 * Tracks per-theme mastery progress by comparing a persisted best win per theme against win
 * thresholds parsed from tuning data. The thresholds are grouped into ordered levels, and each
 * threshold in a level counts as one star. The static constructor subscribes to both the
 * persisted-data and tuning-data callbacks, and both must have fired before any query runs,
 * because the lookups read _pd and _allStarsData. Level and star counts are computed lazily and
 * cached per theme. CheckForMasteryStars clears those cache entries when a new record reaches the
 * next threshold, then uploads a tracking event and raises _onNewStar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class MasteryStarsModel {

	public static event Action _onMasterStarsDataLoaded;
	public static event Action _onNewStar;

	/// <summary>
	/// The outer index is the level and the inner lists hold that level's thresholds in tuning
	/// order. The lookups stop at the first unmet threshold, so they rely on ascending values.
	/// </summary>
	static List<List <double>> _allStarsData;
	static List<string> _levelNames;

	/// <summary>
	/// Entries stay valid until CheckForMasteryStars removes the theme after a new star.
	/// </summary>
	static Dictionary<string, int> _cachedLevelForTheme;
	static Dictionary<string, int> _cachedStarsInLevelForTheme;

	static bool _loadedData;
	public static PersistedData _pd { get; private set; }

	static MasteryStarsModel() {
		DataPersister.instance.AddOnDataLoadedCallback(OnPersistedDataLoaded);
		TuningDataManager.instance.AddOnGotTuningDataCallback(OnTuningDataLoaded);

		_cachedLevelForTheme = new Dictionary<string, int>();
		_cachedStarsInLevelForTheme = new Dictionary<string, int>();
	}
	

	/// <summary>
	/// A subscriber added after loading is called at once, so it does not miss the one-time event.
	/// </summary>
	public static void AddOnMasterStarsDataLoadedCallback(Action cb) {
		if (cb != null) {
			_onMasterStarsDataLoaded += cb;
			if (_loadedData)
				cb();
		}
	}

	public static void RemoveOnMasterStarsDataLoadedCallback(Action cb) {
		_onMasterStarsDataLoaded -= cb;
	}


	static void OnPersistedDataLoaded(PersistedData data) {
		_pd = data;
		// for users with previous data saved they will not have the dictionary
		if(_pd.highestWinForTheme == null) {
			_pd.highestWinForTheme = new Dictionary<string, double>();
		}
	}

	static void OnTuningDataLoaded(TuningData data) {

		ParseTuningData(data._masteryStarsData);

		if (_onMasterStarsDataLoaded != null) {
			_onMasterStarsDataLoaded();
		}
		_loadedData = true;
	}

	public static bool IsMaxLevelAndStars(string theme) {
		int level = GetLevelForTheme(theme);
		// This is true only on the last level with every one of its thresholds reached.
		if ( GetLevelForTheme(theme) == _allStarsData.Count - 1)  {
			int starNum = _allStarsData[level].Count;
			if (GetStarsInLevelForTheme(theme) == starNum)  {
				return true;
			}
		}

		return false;
	}

	public static double GetHighestWinForTheme(string theme) {
		double result;
		if(_pd.highestWinForTheme.TryGetValue(theme, out result)) {
			return result;
		}
		return 0;
	}

	public static int GetLevelForTheme(string theme) {

		int result = 0;
		if(_cachedLevelForTheme.TryGetValue(theme, out result)) {
			return result;
		}

		double point = GetHighestWinForTheme(theme);
		if (point > 0) {
			// The loop scans downward for the highest level whose last threshold is met, and the
			// result is the level after it. With thresholds [[10,20],[50,100]], a best of 30 gives
			// level 1. A best of 150 gives 2, which is clamped to 1 so the final level reads as
			// full.
			for (int i = _allStarsData.Count - 1; i >= 0; i--) {
				int lastPos = _allStarsData[i].Count - 1;

				if (_allStarsData[i][lastPos] <= point) {
					result = i + 1;
					break;
				}
			}

			if (result == _allStarsData.Count) {
				result = _allStarsData.Count - 1;
			}
			
		} else {
			result = 0;
		}

		_cachedLevelForTheme.Add(theme, result);
		return result;
	}

	public static int GetStarsInLevelForTheme(string theme) {

		int result = 0;
		if(_cachedStarsInLevelForTheme.TryGetValue(theme, out result)) {
			return result;
		}

		int level = GetLevelForTheme(theme);
		double point = GetHighestWinForTheme(theme);

		if (point > 0) {
			// This counts thresholds met in order. With the data above, a best of 30 on level 1
			// gives 0 stars and a best of 150 gives 2.
			for (int i = 0, count = _allStarsData[level].Count; i < count; ++i) {
				if (_allStarsData[level][i] <= point) {
					result++;
				} else {
					break;
				}
			}
		} else {
			result = 0;
		}

		_cachedStarsInLevelForTheme.Add(theme, result);
		return result;
	}

	public static string GetLevelName(int level) {
		return _levelNames[level];
	}

	public static double[] GetWinAmountsForLevel(int level) {
		return _allStarsData[level].ToArray();
	}

	public static bool CheckForMasteryStars(double totalWin, string currentTheme) {

		// A best win of 0 counts as no record, and the Add below relies on that.
		if (!_loadedData || totalWin == 0) {
			// this function is also used by themeUnlockModel for theme progression
			// we shouldnt check for mastery stars if we havent loaded data yet
			// or if total win is zero
			return false;
		}
		
		double last = GetHighestWinForTheme(currentTheme);
		// Worked out from the stored win before the new one replaces it.
		double nextGoal = GetNextGoal(currentTheme);

		// Only a strictly higher win replaces the record. An equal or lower win returns false and
		// changes nothing.
		if (last > 0) {
			if (last < totalWin) {
				_pd.highestWinForTheme[currentTheme] = totalWin;
			}
			else {
				return false;
			}
		} else {
			_pd.highestWinForTheme.Add(currentTheme, totalWin);
		}

		// GetNextGoal returns -1 once every level is complete.
		if (totalWin >= nextGoal && nextGoal != -1) {
			// The caches are cleared so the level and stars in the event reflect the new record.
			_cachedLevelForTheme.Remove(currentTheme);
			_cachedStarsInLevelForTheme.Remove(currentTheme);

			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.feature, TrackingEventType.mastery_stars) {
				sub3 = GetLevelName(GetLevelForTheme(currentTheme)),
				sub4 = GetStarsInLevelForTheme(currentTheme).ToString(),
				val = (ulong)totalWin
			}, true);

			if(_onNewStar != null) {
				_onNewStar();
			}
			return true;
		}
		return false;
	}

	static double GetNextGoal(string theme) {

		int currentLevel = GetLevelForTheme(theme);
		int currentStars = GetStarsInLevelForTheme(theme);

		if(currentStars == _allStarsData[currentLevel].Count) {
			if(currentLevel == _allStarsData.Count - 1) {
				// all levels done for this theme
				return -1;
			}
			return _allStarsData[currentLevel + 1][0];
		} else {
			return _allStarsData[currentLevel][currentStars];
		}
	}

	static void ParseTuningData(string data) {

		_allStarsData = new List<List <double>>();
		_levelNames = new List<string>();

		int level = 0;
		string lastLevelName = null;
		// Each match is a word name and a digits-only number. A change of name starts a new level,
		// so "A,10 A,20 B,50" gives [10,20] and [50].
		foreach (Match match in Regex.Matches (data, @"(\w+)\,(\d+)")) {
			string levelName = match.Groups [1].Value;
			if (levelName != lastLevelName) {
				_levelNames.Add (levelName);
				lastLevelName = levelName;
				level += 1;

				_allStarsData.Add (new List<double> ());
			}

			// level counts levels added so far, so it is one past the current index.
			_allStarsData [level - 1].Add (Double.Parse (match.Groups [2].Value));
		}
	}
}
