/*
 * Exposes a game's configuration as read-only properties over a GameSettingsAsset, most of them
 * unwrapping a `_value` field, and registers itself in Awake as the static instance that survives
 * scene loads. Once AddOnTuningDataLoadedCallback is called, downloaded tuning text goes through
 * OnTuningDataDownloaded into UpdateThemeData. There a regular expression turns per-theme records
 * into new theme, tag, bet-range and theme-specific arrays that replace those on the asset. The
 * key manager, lobby and bet amount manager are then nudged to re-read them. GetThemeSettings and
 * GetLobbyCardSettings do linear lookups over the resulting arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

using FC;

public class GameSettings : MonoBehaviour
{
    /// <summary>
    /// Every property getter dereferences this asset, so it must be assigned before any property is
    /// read or the getter throws a NullReferenceException.
    /// </summary>
    public GameSettingsAsset _asset = null;

    /// <summary>
    /// Set in Awake; if more than one GameSettings wakes, the last one to run Awake is the one held
    /// here.
    /// </summary>
    public static GameSettings instance = null;

    #region Properties

    public GameGeneration _generation
    {
        get { return _asset._generation; }
    }

    public bool _isClassic
    {
        // Lights counts as classic as well, so code that must tell Lights apart from plain Classic
        // has to check _isLights rather than this.
        get { return _generation == GameGeneration.Classic || _generation == GameGeneration.Lights; }
    }

    public bool _isSlotsVacation
    {
        get { return _generation == GameGeneration.SlotsVacation; }
    }

    public bool _isLights
    {
        get { return _generation == GameGeneration.Lights; }
    }

    public bool _isBbc
    {
        get { return _generation == GameGeneration.BBC; }
    }

    public bool _isSega
    {
        get { return _generation == GameGeneration.Sega; }
    }

    public PrefabFootprintConfig _footprint
    {
        get { return _asset._footprint._value; }
    }

    public double _defaultBetAmountForCoinCountup
    {
        get { return _asset._defaultBetAmountForCoinCountup._value; }
    }

    public bool _dailyBonusAnimate
    {
        get { return _asset._dailyBonusAnimate._value; }
    }

    public bool _unlockThemesByLevel
    {
        get { return _asset._unlockThemesByLevel._value; }
    }

    public bool _allThemesUnlocked
    {
        get { return _asset._allThemesUnlocked._value; }
    }

    public ThemeSpecificSettings[] _themeSpecificSettings
	{
		get { return _asset._themeSpecificSettings._value; }
	}

	public LobbyCardSettings[] _lobbyCardSettings
	{
		get { return _asset._lobbyCardSettings._value; }
	}

	public string _firstLoadThemeFocus
	{
		get { return _asset._firstLoadThemeFocus._value; }
	}

    public bool _giveDailyGiftOnFirstSession
	{
		get { return _asset._giveDailyGiftOnFirstSession._value; }
	}

	public BetRangeOverride[] _betRangeOverrides
	{
		get { return _asset._betRangeOverrides._value; }
	}

    public float _betTextFontSizeOverride
    {
        get { return _asset._betTextFontSizeOverride._value; }
    }

    public bool _noPrizesOnLevelUp
    {
        get { return _asset._noPrizesOnLevelUp._value; }
    }

    public bool _useInformationMessages
    {
        get { return _asset._useInformationMessages._value; }
    }

    public bool _confirmMaxBet
    {
        get { return _asset._confirmMaxBet._value; }
	}

    public float _minVipProgressBarFill
    {
        get { return _asset._minVipProgressBarFill._value; }
	}
	
    public bool _useDailyWheel
    {
        get { return _asset._useDailyWheel._value; }
    }

    public bool _hasTournaments
    {
        get { return _asset._hasTournaments._value; }
    }

    public bool _usePiggyBank
    {
        get { return _asset._usePiggyBank._value; }
    }

    public bool _useWinnerBonus
    {
        get { return _asset._useWinnerBonus._value; }
    }

    public bool _canEnterTournamentFromLobby
    {
        get { return _asset._canEnterTournamentFromLobby._value; }
    }

    public Spinner.Style _spinnerStyle
    {
        get { return _asset._spinnerStyle._value; }
    }

    public bool _useDebugMath
    {
        get { return _asset._useDebugMath._value; }
    }

    /// <summary>
    /// Unlike most properties, this returns the asset member directly instead of its `_value`, as
    /// do _generation, _useInfiniteLobby and _defaultReelSpinList.
    /// </summary>
    public bool _useServerSpins
    {
        get { return _asset._useServerSpins; }
    }

    public TextAsset _levelUpPrizes
    {
        get { return _asset._levelUpPrizes._value; }
    }

    public TextAsset _xpLevels
    {
        get { return _asset._xpLevels._value; }
    }

    public TextAsset _betAmounts
    {
        get { return _asset._betAmounts._value; }
    }

    public TextAsset _xpPerBet
    {
        get { return _asset._xpPerBet._value; }
    }

    public TextAsset _xpPerBetByXpReq
    {
        get { return _asset._xpPerBetByXpReq._value; }
    }

    public int _dailyBonusAmount
    {
        get { return _asset._dailyBonusAmount._value; }
    }

    public float _dailyReturnBonusMultiplier
    {
        get { return _asset._dailyReturnBonusMultiplier._value; }
    }

    public int _hourlyBonusAmount
    {
		get { return _asset._hourlyBonusAmount._value; }
    }

    public float _hourlyReturnBonusMultiplier
    {
        get { return _asset._hourlyReturnBonusMultiplier._value; }
    }

	public TextAsset _forceResults
	{
		get { return _asset._forceResults._value; }
	}

    public VipDebugOverrideData _vipData
    {
        get { return _asset._vipData._value; }
    }

    public TextAsset _dailyWheelWeights
    {
        get { return _asset._dailyWheelWeights._value; }
    }

    public TextAsset _piggyBankData
    {
        get { return _asset._piggyBankData._value; }
    }

    public TextAsset _mysteryGift
    {
		get { return _asset._mysteryGift._value; }
    }
    
    public TextAsset _winnerBonusData
    {
        get { return _asset._winnerBonusData._value; }
    }

    public TextAsset _masterStarsData
    {
        get { return _asset._masterStarsData._value; }
	}

	public TextAsset _themeOrderData
	{
		get { return _asset._themeOrderData._value; }
	}

	/// <summary>
	/// UpdateThemeData overwrites this array in full. After tuning data is applied, it holds only
	/// the themes listed in that data, in listed order, including any listed twice.
	/// </summary>
	public SlotMachineLobbyConfig[] _themes
	{
		get { return _asset._themes._value; }
	}

	public float startCoins
	{
		 get { return _asset.startCoins._value; }
	}

	public LobbyConfig _lobby
	{
        get { return _asset._lobbyConfig._value; }
	}

    public bool _useInfiniteLobby
    {
		get { return _asset._useInfiniteLobby; }
    }

    public ThemeTagOverride[] _tagOverrides
    {
        get { return _asset._tagOverrides._value; }
    }

    public ReelSpinList _defaultReelSpinList
    {
        get { return _asset._defaultReelSpinList; }
    }

    public float _coinAnimationTimeMulitiplier
    {
        get { return _asset._coinAnimationTimeMulitiplier._value; }
    }

    public bool _useCustomOverlayExpStars
    {
        get { return _asset._useCustomOverlayExpStars._value; }
    }

    public bool _giveXpInFreeSpins
	{
		get { return _asset._giveXpInFreeSpins._value; }
    }

    public float _mysteryGiftSliderYPos
    {
        get { return _asset._mysteryGiftSliderYPos._value; }
    }

    public AnimationSettings _animationSettings
    {
        get { return _asset._animationSettings._value; }
    }

    public SoundSettings _soundSettings
    {
		get { return _asset._soundSettings._value; }
    }

    public UnityEngine.GameObject[] _customGameObjects
    {
        get { return _asset._customGameObjects._value; }
    }

    public UnityEngine.Object[] _moveOutOfResources
    {
        get { return _asset._moveOutOfResources._value; }
    }

    #endregion

    #region Setup

    /// <summary>
    /// True only when a footprint exists and names a non-empty tournament-isn't-over screen; a null
    /// footprint yields false rather than an exception.
    /// </summary>
    public bool _useTournamentIsntOver
    {
        get { return _footprint != null && !string.IsNullOrEmpty(_footprint.tournamentIsntOverScreen); }
    }

    #endregion

    #region Engine Functions

    /// <summary>
    /// Publishes this object as the shared instance and keeps it alive across scene loads, so later
    /// scenes can reach it through GameSettings.instance.
    /// </summary>
    private void Awake()
	{
		instance = this;
		DontDestroyOnLoad( this );
    }

    #endregion

    #region Global Audio

    public AudioPlayerGlobalAudio GetGlobalAudio()
	{
        AudioPlayerGlobalAudio globalAudio;

        // Loads the "global-audio" prefab from Resources on every call without instantiating it,
        // and returns the component on the prefab asset itself. If the resource is missing, the
        // cast gives null and GetComponent throws.
        var assetObject = UnityEngine.Resources.Load("global-audio") as GameObject;
		globalAudio = assetObject.GetComponent<AudioPlayerGlobalAudio>();

		return globalAudio;
	}

    #endregion

    #region LDM Data Handling

    /// <summary>
    /// Registers first and then replays any cached data at once, so the settings are applied
    /// whether the download finished before or after this call. Each later callback rebuilds the
    /// asset arrays again.
    /// </summary>
    public void AddOnTuningDataLoadedCallback()
    {
        TuningDataManager.instance.AddOnGotTuningDataCallback(OnTuningDataDownloaded);
        if (TuningDataManager._cachedData != null)
            OnTuningDataDownloaded(TuningDataManager._cachedData);
    }

    /// <summary>
    /// The order matters: the asset arrays are replaced first, and the unlock, lobby refresh and
    /// bet-override steps that follow read the replaced data. Without theme data, nothing changes.
    /// </summary>
    private void OnTuningDataDownloaded(TuningData data)
    {
        if (data._gameSettingsThemeData != null)
        {
            UpdateThemeData(data._gameSettingsThemeData, GetLobbyCard, _asset);

            // Attempt to unlock themes in case the s2s regular post has already come
            // back and everything is persisted
            if (Brain.instance._keyManager != null && Brain.instance._xp != null && Brain.instance._xp.PersistedDataLoaded())
                Brain.instance._keyManager.UnlockThemesOnLevelUp();

            // Refresh lobby data in case lobby loaded prior to s2s response
            if (UILobby.instance != null)
                UILobby.instance.UpdateLobbyData();
            
            // Update custom bet increments
            if (BetAmountManager._betOverridesLoaded)
                BetAmountManager.SetUpBetOverrides();
        }
    }

    /// <summary>
    /// Static, taking the lookup function and target asset as parameters so it can run without a
    /// GameSettings instance. A null themeData leaves the asset untouched.
    /// </summary>
    public static void UpdateThemeData(string themeData, Func<string, SlotMachineLobbyConfig> LobbyConfigGetFunction, GameSettingsAsset asset)
    {
        if (themeData != null)
        {
            List<SlotMachineLobbyConfig> themes = new List<SlotMachineLobbyConfig>();
            List<ThemeTagOverride> tagOverrides = new List<ThemeTagOverride>();
            List<BetRangeOverride> overrides = new List<BetRangeOverride>();
            List<ThemeSpecificSettings> themeSpecificSettings = new List<ThemeSpecificSettings>();

            // assign themes, tag overrides, bet range overrides
            string reg = @"(?<themeid>\w+)(\s*\[(?<tag>(.*?))\])??\r?\nbetOverrides:\s*(?<betOverrides>\d+(?:,\d+)*,?)??\r?\ndefaultbet:\s*(?<defaultBet>\d+)??\r?\nunlock:\s*(?<unlockLevel>\d+)?\r?\n?";
            // Each record is a theme id with an optional bracketed tag, then betOverrides,
            // defaultbet and unlock lines whose values may be blank. For example, "fortune
            // [hot]\nbetOverrides: 1,2,5\ndefaultbet: 2\nunlock: 10\n" gives themeid fortune, tag
            // hot, betOverrides "1,2,5", defaultBet "2", unlockLevel "10". Text that does not fit
            // this four-line shape is not matched and is skipped without any message.
            foreach (Match match in Regex.Matches(themeData, reg))
            {
                string id = match.Groups["themeid"].Value;
                string tag = string.Empty;
                // The tag group is defined in the pattern, so this lookup yields a group; its
                // Value is empty when no bracket was matched, which leaves tag empty.
                if (match.Groups["tag"] != null)
                    tag = match.Groups["tag"].Value;

                if (id == string.Empty)
                {
                    FC.Debug.LogError("missing theme id??");
                    continue;
                }
                else
                {
                    // The lookup lowercases the id. A theme it cannot find is left out of themes
                    // and gets no unlock setting, but its bet overrides below are still recorded.
                    var theme = LobbyConfigGetFunction.Invoke(id);
                    if (theme != null)
                    {
                        // A tag is taken only from the first record for a theme. A duplicate
                        // record still adds the theme to themes again and adds another unlock
                        // setting.
                        if (tag.IsNotEmpty() && !themes.Contains(theme))
                        {
                            var tagOverride = GameSettings.GetTag(id, tag);
                            if (tagOverride != null)
                                tagOverrides.Add(tagOverride);
                        }

                        themes.Add(theme);

                        if (match.Groups["unlockLevel"].Value.IsNotEmpty())
                        {
                            var override_UnlockLevel = new ThemeSpecificSettings();
                            override_UnlockLevel._theme = theme;
                            override_UnlockLevel._unlockCondition = UnlockCondition.Level;
                            // The group holds digits only, but a digit string beyond the int range
                            // makes int.Parse throw. The update is then abandoned before any of
                            // the four arrays is assigned to the asset.
                            override_UnlockLevel._unlockLevel = int.Parse(match.Groups["unlockLevel"].Value);
                            themeSpecificSettings.Add(override_UnlockLevel);
                        }
                    }

                    // Bet overrides
                    if (match.Groups["betOverrides"].Value.IsNotEmpty() || match.Groups["defaultBet"].Value.IsNotEmpty())
                    {
                        // The theme key is the id exactly as written, not lowercased, and an
                        // override is created when either the bet list or the default bet is
                        // present.
                        var bro = new BetRangeOverride();
                        bro._theme = id;
                        if (match.Groups["betOverrides"].Value.IsNotEmpty())
                            bro._betRange = match.Groups["betOverrides"].Value;

                        if (match.Groups["defaultBet"].Value.IsNotEmpty())
                            bro.defaultBetIndex = int.Parse(match.Groups["defaultBet"].Value);

                        overrides.Add(bro);
                    }
                }
            }

            // assign
            var theGameAsset = asset;
            // The four arrays are assigned together only after every record is parsed, so anything
            // absent from themeData is dropped from all four settings.
            theGameAsset._themes._value = themes.ToArray();
            theGameAsset._tagOverrides._value = tagOverrides.ToArray();
            theGameAsset._betRangeOverrides._value = overrides.ToArray();
            theGameAsset._themeSpecificSettings._value = themeSpecificSettings.ToArray();
        }
    }

    /// <summary>
    /// gets the lobby config with the id
    /// </summary>
    private SlotMachineLobbyConfig GetLobbyCard(string themeId)
    {
        // The id is lowercased, so dictionary keys and theme _id values must be lowercase to
        // match. If the UiManager dictionary is present and non-empty, only it is searched, and a
        // missing id does not fall back to the linear scan over _themes.
        themeId = themeId.ToLower();
        // 1) for normal game
        // if Ui manager is initialized and hte dictionary is there, fire away
        if (UiManager.instance != null && UiManager.instance._themeConfigs != null && UiManager.instance._themeConfigs.Count != 0)
        {
            SlotMachineLobbyConfig output;
            if (UiManager.instance._themeConfigs.TryGetValue(themeId, out output))
                return output;
        }
        // 2) for brain tests
        else
        {
            // use linear search
            for (int i = 0; i < _themes.Length; i++)
            {
                if (_themes[i]._id == themeId)
                    return _themes[i];
            }
        }
        
        FC.Debug.LogError("GameSettings.GetLobbyCard: Can't find theme config for: " + themeId);
        return null;
    }

    /// <summary>
    /// Checks run in order: "cs", or text containing both "coming" and "soon", sets the ComingSoon
    /// type. Otherwise "hot" or "new" sets the second value, Hot winning for "hot new". "Coming
    /// Soon" gives ComingSoon and None; "Hot" gives None and Hot. An unrecognised tag logs an error
    /// and returns null, and an empty tag returns null silently.
    /// </summary>
    public static ThemeTagOverride GetTag(string themeId, string tag)
    {
        var type = ThemeSelectorTags.TagType.None;
        var hideInTSWithOut = ThemeSelectorTags.TagType.None;
        if (tag != string.Empty)
        {
            if (tag.ToLower() == "cs")
            {
                type = ThemeSelectorTags.TagType.ComingSoon;
            }
            else if (tag.ToLower().Contains("coming") && tag.ToLower().Contains("soon"))
            {
                type = ThemeSelectorTags.TagType.ComingSoon;
            }
            else if (tag.ToLower().Contains("hot"))
            {
                hideInTSWithOut = ThemeSelectorTags.TagType.Hot;
            }
            else if (tag.ToLower().Contains("new"))
            {
                hideInTSWithOut = ThemeSelectorTags.TagType.New;
            }

            if (type == ThemeSelectorTags.TagType.None && hideInTSWithOut == ThemeSelectorTags.TagType.None)
                FC.Debug.LogError("Tag not recognized: " + themeId);
            else
                return new ThemeTagOverride(themeId, type, hideInTSWithOut);
        }
        return null;
    }
    #endregion

    #region Public Functions

    /// <summary>
    /// Returns the first entry whose theme id equals themeId exactly, case-sensitive, or null when
    /// none matches. It assumes the array and each entry's _theme are non-null.
    /// </summary>
    public ThemeSpecificSettings GetThemeSettings(string themeId)
    {
        for (int i = 0, n = _themeSpecificSettings.Length; i < n; ++i)
        {
            var settings = _themeSpecificSettings[i];
            if (settings._theme._id == themeId)
                return settings;
        }

        return null;
    }

    /// <summary>
    /// Tolerates a null array and returns the first entry with an exactly equal theme id, otherwise
    /// null.
    /// </summary>
    public LobbyCardSettings GetLobbyCardSettings( string themeId )
    {
        if (_lobbyCardSettings != null) {
            for (int i = 0, n = _lobbyCardSettings.Length; i < n; ++i) {
                var lobbyCardSettings = _lobbyCardSettings[ i ];
                if (lobbyCardSettings._themeId == themeId) {
                    return lobbyCardSettings;
                }
            }
        }
        return null;
    }
    #endregion

	#region Context Only

	/// <summary>
	/// Offered in the Inspector's context menu; logs every current theme id on its own line,
	/// reflecting any tuning data already applied.
	/// </summary>
	[UnityEngine.ContextMenu("Print ids")]
	public void PrintGameIds() {
		string msg = string.Empty;
		foreach (var theme in _themes) {
			msg += theme._id + "\n";
		}
		FC.Debug.Log(msg);
	}
	#endregion
}
