/*
 * Holds one game's configuration as a Unity asset. A few fields are plain values; most are
 * OverrideField values, grouped under inspector headers for machines, features, amounts, data
 * files and objects. The asset only stores these values and has no logic of its own.
 */
using UnityEngine;

/// <summary>
/// One game's settings, as GameSettings reads them: the views, the machines and their unlocks,
/// the lobby, the features it uses, the bonus amounts and the data files.
/// </summary>
public class GameSettingsAsset : ScriptableObject
{
    /// <summary>
    /// These first fields are stored directly rather than wrapped in OverrideField.
    /// </summary>
    public GameGeneration _generation;
    public PrefabFootprintConfigOvr _footprint;
    public LobbyConfigOvr _lobbyConfig;
    public bool _useInfiniteLobby;
    public ReelSpinList _defaultReelSpinList;
    public bool _useServerSpins;

    /// <summary>
    /// Header attributes only group the fields in the Unity inspector; they change no value.
    /// </summary>
    [Header("Machines")]
    public SlotMachineLobbyConfigArrOvr _themes;
    public OverrideField<ThemeSpecificSettings[]> _themeSpecificSettings;
    public OverrideField<LobbyCardSettings[]> _lobbyCardSettings;
    public OverrideField<ThemeTagOverride[]> _tagOverrides;
    public OverrideField<BetRangeOverride[]> _betRangeOverrides;
    public OverrideField<string> _firstLoadThemeFocus;
    public OverrideField<bool> _unlockThemesByLevel;
    public OverrideField<bool> _allThemesUnlocked;

    [Header("Features")]
    public OverrideField<bool> _useInformationMessages;
    public OverrideField<bool> _confirmMaxBet;
    public OverrideField<bool> _useDailyWheel;
    public OverrideField<bool> _hasTournaments;
    public OverrideField<bool> _usePiggyBank;
    public OverrideField<bool> _useWinnerBonus;
    public OverrideField<bool> _canEnterTournamentFromLobby;
    public OverrideField<bool> _useDebugMath;
    public OverrideField<bool> _noPrizesOnLevelUp;
    public OverrideField<bool> _giveXpInFreeSpins;
    public OverrideField<bool> _useCustomOverlayExpStars;
    public OverrideField<bool> _dailyBonusAnimate;
    public OverrideField<bool> _giveDailyGiftOnFirstSession;
    public OverrideField<Spinner.Style> _spinnerStyle;
    public OverrideField<VipDebugOverrideData> _vipData;

    [Header("Amounts")]
    public OverrideField<float> startCoins;
    public OverrideField<double> _defaultBetAmountForCoinCountup;
    public OverrideField<int> _dailyBonusAmount;
    public OverrideField<float> _dailyReturnBonusMultiplier;
    public OverrideField<int> _hourlyBonusAmount;
    public OverrideField<float> _hourlyReturnBonusMultiplier;
    public OverrideField<float> _betTextFontSizeOverride;
    public OverrideField<float> _minVipProgressBarFill;
    public OverrideField<float> _coinAnimationTimeMulitiplier;
    public OverrideField<float> _mysteryGiftSliderYPos;
    public OverrideField<AnimationSettings> _animationSettings;
    public OverrideField<SoundSettings> _soundSettings;

    [Header("Data")]
    public OverrideField<TextAsset> _levelUpPrizes;
    public OverrideField<TextAsset> _xpLevels;
    public OverrideField<TextAsset> _betAmounts;
    public OverrideField<TextAsset> _xpPerBet;
    public OverrideField<TextAsset> _xpPerBetByXpReq;
    public OverrideField<TextAsset> _forceResults;
    public OverrideField<TextAsset> _dailyWheelWeights;
    public OverrideField<TextAsset> _piggyBankData;
    public OverrideField<TextAsset> _mysteryGift;
    public OverrideField<TextAsset> _winnerBonusData;
    public OverrideField<TextAsset> _masterStarsData;
    public OverrideField<TextAsset> _themeOrderData;

    [Header("Objects")]
    public OverrideField<GameObject[]> _customGameObjects;
    /// <summary>
    /// With only UnityEngine imported, Object here is UnityEngine.Object, so any Unity asset type
    /// can be listed.
    /// </summary>
    public OverrideField<Object[]> _moveOutOfResources;
}
