/*
 * Holds build-wide constants and default settings, plus serializable data classes for per-theme
 * tag and bet overrides, lobby card style, win animations and sound. GameConsts assigns itself to
 * the static instance in its constructor, so the most recently built object is the shared one. Its
 * const fields need no instance. The settings classes only carry data with defaults and have no
 * behavior.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameConsts
{
    /// <summary>
    /// Last GameConsts constructed; null until one exists.
    /// </summary>
    public static GameConsts instance;

    public const string BUNDLE_ID = "com.foxcubgames.deluxewinneonslots";
    public const string FB_APP_ID = "YOUR_FACEBOOK_APP_ID";
    /// <summary>
    /// Also the fallback title for the Info dialog.
    /// </summary>
    public const string PRODUCT_NAME = "DeluxeWin 5-Reel Slots";
    public const string APPLE_APP_ID = "YOUR_APPLE_APP_ID";
    public const string GAME_ID = "dwn";

    public const string ADJUST_APP_TOKEN = "YOUR_ADJUST_APP_TOKEN";
    public const string ADJUST_REVENUE_TRACKING_TOKEN = "YOUR_ADJUST_REVENUE_TRACKING_TOKEN";

    public const string PUSHWOOSH_APP_CODE = "YOUR_PUSHWOOSH_APP_CODE";

    // If > 0, game will never download these theme's asset bundles and json files.
    public const int INCLUDED_THEMES_IN_BUILD = 1;

    public const string GOOGLE_IAB_KEY = "YOUR_GOOGLE_IAB_PUBLIC_KEY";

    /// <summary>
    /// Unlike the consts, these instance fields can be changed on the object behind instance at run
    /// time.
    /// </summary>
    public int                          START_KEYS = 1;
    public ulong                        ON_CONNECTED_COIN_BONUS = 5000;
    public string                       ON_CONNECTED_GIFT_GUID = "fb-connect";
    public int                          VIP_POINT_GRANT_LEVEL = 8;
    public int                          VIP_POINT_GRANT_AMOUNT = 100;
    public float                        FIRST_BONUS_TIME = 900; // 15 min
    /// <summary>
    /// Starts empty; nothing in this class fills it.
    /// </summary>
    public List<string>                 INITIAL_THEMES = new List<string>();

    /// <summary>
    /// Maps each AdjustExtension event index to its token. Reading an index that has no entry
    /// through the indexer throws KeyNotFoundException.
    /// </summary>
    public Dictionary<AdjustExtension.EventTokenIndex, string> ADJUST_EVENTS = new Dictionary<AdjustExtension.EventTokenIndex, string> {
        { AdjustExtension.EventTokenIndex.spin1,        "YOUR_ADJUST_EVENT_TOKEN_SPIN1"},
        { AdjustExtension.EventTokenIndex.spin10,       "YOUR_ADJUST_EVENT_TOKEN_SPIN10"},
        { AdjustExtension.EventTokenIndex.spin20,       "YOUR_ADJUST_EVENT_TOKEN_SPIN20"},
        { AdjustExtension.EventTokenIndex.spin50,       "YOUR_ADJUST_EVENT_TOKEN_SPIN50"},
        { AdjustExtension.EventTokenIndex.spin100,      "YOUR_ADJUST_EVENT_TOKEN_SPIN100"},

        { AdjustExtension.EventTokenIndex.level2,       "YOUR_ADJUST_EVENT_TOKEN_LEVEL2"},
        { AdjustExtension.EventTokenIndex.level3,       "YOUR_ADJUST_EVENT_TOKEN_LEVEL3"},
        { AdjustExtension.EventTokenIndex.level5,       "YOUR_ADJUST_EVENT_TOKEN_LEVEL5"},
        { AdjustExtension.EventTokenIndex.level7,       "YOUR_ADJUST_EVENT_TOKEN_LEVEL7"},
        { AdjustExtension.EventTokenIndex.level10,      "YOUR_ADJUST_EVENT_TOKEN_LEVEL10"},
        { AdjustExtension.EventTokenIndex.level15,      "YOUR_ADJUST_EVENT_TOKEN_LEVEL15"},
        { AdjustExtension.EventTokenIndex.level20,      "YOUR_ADJUST_EVENT_TOKEN_LEVEL20"},

        { AdjustExtension.EventTokenIndex.betlevel1,    "YOUR_ADJUST_EVENT_TOKEN_BETLEVEL1"},
        { AdjustExtension.EventTokenIndex.betlevel2,    "YOUR_ADJUST_EVENT_TOKEN_BETLEVEL2"},
        { AdjustExtension.EventTokenIndex.betlevel3,    "YOUR_ADJUST_EVENT_TOKEN_BETLEVEL3"},
        { AdjustExtension.EventTokenIndex.betlevel4,    "YOUR_ADJUST_EVENT_TOKEN_BETLEVEL4"},
        { AdjustExtension.EventTokenIndex.betlevel5,    "YOUR_ADJUST_EVENT_TOKEN_BETLEVEL5"},
    };

    /// <summary>
    /// Every construction overwrites the static instance.
    /// </summary>
    public GameConsts()
    {
        instance = this;
    }

    // Version of the client's messages to the server, sent with them and logged when one fails.
    public const int GAME_CLIENT_VERSION = 1;
}

/// <summary>
/// Serializable so Unity can store it in inspector fields; pairs a theme with a primary and a
/// secondary tag type.
/// </summary>
[Serializable]
public class ThemeTagOverride
{
    public string _theme;
    public ThemeSelectorTags.TagType _primaryTag;
    public ThemeSelectorTags.TagType _secondaryTag;

    public ThemeTagOverride(string theme, ThemeSelectorTags.TagType primaryTag, ThemeSelectorTags.TagType secondaryTag)
    {
        _theme = theme;
        _primaryTag = primaryTag;
        _secondaryTag = secondaryTag;
    }
}

/// <summary>
/// Per-theme bet settings: a bet range kept as a string and a default bet index.
/// </summary>
[Serializable]
public class BetRangeOverride
{
    public string _theme;
    public string _betRange;
    public int defaultBetIndex;
}

/// <summary>
/// Chooses a card view style for a theme id.
/// </summary>
[System.Serializable]
public class LobbyCardSettings
{
    public string _themeId;
    public ThemeSelectorCardViewSwitcher.Style _style;
}

/// <summary>
/// Toggles and durations for win presentations. Epic defaults to 30, twice mega's 15 and three
/// times big's 10.
/// </summary>
[Serializable]
public class AnimationSettings
{
    public bool _hasBigWinBanners = true;
    public bool _hasFreeSpinSummaryBanner = true;
    public bool _hasCoinAnimations = true;
    public bool _hasCreditBalanceAnimations = true;
    public bool _hasCoinsTextAnimations = true;

    public float _bigWinAnimationTime = 10.0f;
    public float _megaWinAnimationTime = 15.0f;
    public float _epicWinAnimationTime = 30.0f;

    public bool _bigWinCountUpTimeDependsOnAudioClipLength;

    /// <summary>
    /// Defaults to zero, unlike the other durations.
    /// </summary>
    public float _paylineAnimationTime;
}

[Serializable]
public class SoundSettings
{
    public bool _pitchTransitionToSuspenseSound = true;
}
