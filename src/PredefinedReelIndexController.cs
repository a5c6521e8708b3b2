/*
 * Supplies server-provided reel stop indexes for each theme. The static constructor reads the
 * enable flag and, once SlotMachine exists, subscribes OnEndOfSpin and OnSlotMachineLoad. Data
 * arrives per theme through GotPredefinedReelIndexes or LoadIndexesFromString and is parsed into
 * entries of reel sets. OnSlotMachineLoad selects the current theme's data,
 * GetNextSetOfReelIndexes reads from the current entry and set, and OnEndOfSpin advances
 * _orderInSpin and _orderInList.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class PredefinedReelIndexes
{
	public string _themeId;
	public string[] _rawReelIndexesArray;

	/// <summary>
	/// One list entry per raw line; each entry holds one or more reel sets of numReels stop
	/// indexes.
	/// </summary>
	public List<List<int[]>> _parsedReelIndexes;
	public int _orderInList;
    public int _orderInSpin;
}

public static class PredefinedReelIndexController
{
    private const int SPIN_BUFFER_FOR_DOWNLOAD = 100;
    /// <summary>
    /// Keyed by the lower-cased theme id.
    /// </summary>
    private static Dictionary<string, PredefinedReelIndexes> _reelIndexesForTheme;

    public static bool _enableIndexes;

    public static bool _debugText;

    private static PredefinedReelIndexes _currentThemeIndexes;
    
    static PredefinedReelIndexController()
    {
        _enableIndexes = GameSettings.instance._useServerSpins;
        _reelIndexesForTheme = new Dictionary<string, PredefinedReelIndexes>();
        
        if (SlotMachine.instance == null)
        {
            // Polls on Brain's coroutine runner until SlotMachine.instance exists, then
            // subscribes.
            Brain.instance.StartCoroutine(WaitForSlotMachine());
        }
        else
        {
            GotSlotMachine();
        }
    }

    private static IEnumerator WaitForSlotMachine()
    {
        while (SlotMachine.instance == null)
        {
            yield return 1;
        }
        
        GotSlotMachine();
    }
    
    private static void GotSlotMachine()
    {
        SlotMachine.instance._model.OnEndOfSpin += OnEndOfSpin;
        SlotMachine.instance.OnLoad += OnSlotMachineLoad;
    }

    public static bool UseReelIndexes
    {
        get
        {
            return _enableIndexes;
        }
    }
    public static bool HasSpinsForTheme
    {
        get
        {
            // True while the current entry index is inside the parsed list; this requires the
            // current theme's data to be parsed.
            return _enableIndexes && _currentThemeIndexes != null && _currentThemeIndexes._orderInList < _currentThemeIndexes._parsedReelIndexes.Count;
        }
    }

    public static List<int[]> GetCurrentSpin()
    {
        return _currentThemeIndexes._parsedReelIndexes[_currentThemeIndexes._orderInList];
    }
    
    public static int GetCurrentOrderInSpin()
    {
        return _currentThemeIndexes._orderInSpin;
    }

	public static bool NeedsPredefinedReelIndexes()
	{
		if (_enableIndexes)
		{
			if (_reelIndexesForTheme.Count == 0)
			{
				return true;
			}
			
			if (UiManager.instance._state == UiState.SlotMachine && _currentThemeIndexes != null)
			{
				// Requests more data once fewer than 100 entries remain: with 500 parsed, order
				// 401 returns true and order 400 does not.
				if (_currentThemeIndexes._orderInList > _currentThemeIndexes._parsedReelIndexes.Count - SPIN_BUFFER_FOR_DOWNLOAD)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	public static void GotPredefinedReelIndexes(PredefinedReelIndexes[] indexes)
	{
		for (int i = 0, iMax = indexes.Length; i < iMax; i++)
		{
			var themeKey = indexes[i]._themeId.ToLower();
			if (!_reelIndexesForTheme.ContainsKey(themeKey))
			{
				_reelIndexesForTheme.Add(themeKey, indexes[i]);
			}
			else // we already have this theme, update the old version with the new indexes
			{
				// A repeated theme replaces the stored object. When it exactly matches the theme
				// id now played, not lower-cased, it also becomes current, restarts at entry 0 and
				// is parsed at once.
				_reelIndexesForTheme[themeKey] = indexes[i];

                if (UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._themeId == indexes[i]._themeId)
                {
                    _currentThemeIndexes = _reelIndexesForTheme[themeKey];
                    _reelIndexesForTheme[themeKey]._orderInList = 0;
                    var numReels = SlotMachine.instance._themeConfig._reelsConfig._NumReels;
                    _reelIndexesForTheme[themeKey]._parsedReelIndexes = ParseThemeReelIndexes(indexes[i]._rawReelIndexesArray, numReels);
                }
            }
		}
	}

    public static int GetNextSetOfReelIndexes(int totalSymbolsOnReel, int reel)
    {
		var spinOrder = _currentThemeIndexes._parsedReelIndexes[_currentThemeIndexes._orderInList];
        // A -1 in the current set means reuse that reel's value from the nearest earlier set in
        // the entry. With sets [4,7,1] and [2,-1,5], set 1 reel 1 returns 7, and with 5 symbols on
        // the reel 7 % 5 = 2.
        var retval = spinOrder[_currentThemeIndexes._orderInSpin][reel];

        if (retval == -1)
        {
            for (int i = _currentThemeIndexes._orderInSpin - 1; i >= 0; i--)
            {
                retval = spinOrder[i][reel];
                
                if (retval != -1)
                {
                    break;
                }
            }
        }

        // If every earlier set also holds -1, the result stays -1, since C#'s % keeps the
        // dividend's sign.
        return retval % totalSymbolsOnReel;
    }
    
    public static void LoadIndexesFromString(string rawIndexes)
    {
        var themeConfig = SlotMachine.instance._themeConfig;
        PredefinedReelIndexes tempRetv;

        if (_reelIndexesForTheme.TryGetValue(themeConfig._id.ToLower(), out tempRetv))
        {
            _currentThemeIndexes = tempRetv;

            var numReels = themeConfig._reelsConfig._NumReels;

            // A trailing comma is dropped so it does not add an empty value, which would parse as
            // 0.
            if (rawIndexes[rawIndexes.Length - 1] == ',')
            {
                rawIndexes = rawIndexes.Remove(rawIndexes.Length - 1);
            }
            
            // This replaces the parsed data but keeps _orderInList and _orderInSpin; data loads
            // only for a theme already in the dictionary.
            _currentThemeIndexes._parsedReelIndexes = ParseThemeReelIndexes(rawIndexes, numReels);
        }
        else
        {
            _currentThemeIndexes = null;
        }
    }

    public static void OnSlotMachineLoad(SlotMachineThemeConfig _themeConfig)
    {
        if (UseReelIndexes)
        {
            PredefinedReelIndexes tempRetv;
            if (_reelIndexesForTheme.TryGetValue(_themeConfig._id.ToLower(), out tempRetv))
            {
                _currentThemeIndexes = tempRetv;

                // Parsing is deferred to the theme's first load and reused afterwards.
                if (_currentThemeIndexes._parsedReelIndexes == null)
                {
                    var numReels = _themeConfig._reelsConfig._NumReels;
                    _currentThemeIndexes._parsedReelIndexes = ParseThemeReelIndexes(_currentThemeIndexes._rawReelIndexesArray, numReels);
                }
            }
            else
            {
                _currentThemeIndexes = null;
            }
        }
    }

    private static void OnEndOfSpin()
    {
        if (HasSpinsForTheme)
        {
            // Only runs while _currentThemeIndexes is set and not exhausted.
            var numSpinOrderCombinations = _currentThemeIndexes._parsedReelIndexes[_currentThemeIndexes._orderInList].Count;

            if (numSpinOrderCombinations > 1)
            {
                // For an entry with 3 sets, _orderInSpin goes 0, 1, 2 over three spins, then
                // resets to 0 and the next entry begins.
                if (_currentThemeIndexes._orderInSpin >= (numSpinOrderCombinations - 1))
                {
                    _currentThemeIndexes._orderInSpin = 0;
                    _currentThemeIndexes._orderInList++;
                }
                else
                {
                    _currentThemeIndexes._orderInSpin++;
                }
            }
            else // the old way
            {
                // Single-set entries advance one entry per spin.
                _currentThemeIndexes._orderInList++;
            }

            if (!HasSpinsForTheme)
            {
                ZENLANIX.Debug.LogWarning("we ran out of predefined reel indexes! " + _currentThemeIndexes._themeId + " Num: " + _currentThemeIndexes._parsedReelIndexes.Count);
            }
        }
    }

    
    private static void OnSimulatorStarted()
    {
        if (_currentThemeIndexes != null)
        {
            // Rewinds to the first entry; _orderInSpin is left as it is.
            _currentThemeIndexes._orderInList = 0;
        }
    }
    
    private static List<List<int[]>> ParseThemeReelIndexes(string[] rawIndexes, int numReels)
    {
		var retval = new List<List<int[]>>();

		for (int i = 0, iMax = rawIndexes.Length; i < iMax; i++)
		{
			var spinOrder = rawIndexes[i].Split(',');
			var spinOrderList = new List<int[]>();

            // Values are grouped numReels at a time, e.g. numReels 3 turns "4,7,1,2,-1,5" into
            // [4,7,1] and [2,-1,5]; the value count must be a multiple of numReels.
            for (int j = 0, jMax = spinOrder.Length; j < jMax; j += numReels)
            {
                var reelSet = new int[numReels];
                for (int k = 0; k < numReels; k++)
                {
                    // A value that does not parse becomes 0, since TryParse sets its out value to
                    // 0 on failure.
                    int.TryParse(spinOrder[j + k], out reelSet[k]);
                }

                spinOrderList.Add(reelSet);
            }

            retval.Add(spinOrderList);
        }
        
        return retval;
    }
    
    private static List<List<int[]>> ParseThemeReelIndexes(string rawIndexes, int numReels)
    {
        // Any line-ending style separates entries, and blank lines are dropped.
        var split = rawIndexes.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
        return ParseThemeReelIndexes(split, numReels);
    }
}
