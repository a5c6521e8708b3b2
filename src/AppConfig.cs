/*
 * Holds a flat set of serializable settings with no logic of its own: feature switches, tuning
 * numbers for reels, timers, rewards, tournaments and dialogs, and strings for ids, links and
 * version text. The class is partial, so other declarations can add members to the same type.
 * After it come five small classes. Each one closes the generic OverrideField over one config type
 * or array, giving a concrete, non-generic type for each override.
 */
using UnityEngine;
using System;

[Serializable]
public partial class AppConfig
{
    // Feature toggles used in case release day code goes awry and a quick fix is needed.
    public bool fixedImagesFeature;
    /// <summary>
    /// Apart from _usingWebConfig, no field here has an initializer. Until something assigns them,
    /// every flag reads false, every number 0 and every string null, so code that reads a string
    /// setting has to handle null.
    /// </summary>
    public bool abilitiesTokensFeature;
    public bool onboardingFeature;
    public bool socialSoundsFeature;
    public bool tutorialAbilitiesFeature;

    /// <summary>
    /// An int, so it cannot hold a fractional probability. What range the reader expects is decided
    /// where it is read, not here.
    /// </summary>
    public int debugFullBonusLevelCapProbability;
  
    public bool  enableDynProgressiveReels;

    /// <summary>
    /// Three spin/snap pairs, one for each suffix: none, Std and Classic. Each value is an
    /// independent float, and this class enforces no relation between spin and snap or between the
    /// variants.
    /// </summary>
    public float symbolSpinVelMul;
    public float symbolSnapVelMul;
    public float symbolSpinVelMulStd;
    public float symbolSnapVelMulStd;
    public float symbolSpinVelMulClassic;
    public float symbolSnapVelMulClassic;

    /// <summary>
    /// Kept as one string, so any structure it carries has to be parsed by the code that reads it.
    /// </summary>
    public string purchaseCards;
    
    /// <summary>
    /// The version text and the twelve upgradeNow flags after it are separate fields. Nothing in
    /// this class links the flags to the version.
    /// </summary>
    public string upgradeNowAppVersion;
    public bool upgradeNowReelSpeed;
    public bool upgradeNowWinCelebration;
    public bool upgradeNowAnimationSpeed;
    public bool upgradeNowBonusGame;
    public bool upgradeNowSymbolConflicts;
    public bool upgradeNowLevelCrash;
    public bool upgradeNowReturnBonus;
    public bool upgradeNowSlotSelection;
    public bool upgradeNowWatchAndEarn;
    public bool upgradeNowWatchables;
    public bool upgradeNowAssetLoadHandling;
    public bool upgradeNowRunningAnimation;
    /// <summary>
    /// The retry count and the per-retry delay are separate ints. Both are 0 until a loader sets
    /// them.
    /// </summary>
    public int maxMysteryGiftRetries;
    public int mysteryGiftRetryDelayMS;
    public int trustedRewardsTimeoutMinutes;

    public float loadingTitleItemMaximumAppearTime;

    /// <summary>
    /// Five independent balance-save switches, one for each suffix. Each is false until set.
    /// </summary>
    public bool saveBettingBalance;
    public bool saveStandardBalance;
    public bool saveSocialSlotBalance;
    public bool saveMegaJackBalance;
    public bool saveQuickHitBalance;

    public bool aceCashFrenzyOneOff;
    public bool eggoflifeTwoSevens;

    public bool enableDynamicGameConfigLoading;
    public string goldfishServerURL;
    /// <summary>
    /// An int rather than a bool, so it can carry more than two states.
    /// </summary>
    public int allowUserFbData;
    public bool enableSonicBonus;
    public float machineJamTimeoutSeconds;
    public bool fetchEightVideosForForceWatchAndEarn;
    public int maxNumTimesToWatchVideo;
    public string betAreaString;
    public int maxErrorsForLobbyHttpRequest;
    /// <summary>
    /// These timing values are doubles, while the reel and projected-time values are floats.
    /// Assigning one of these to a float field needs an explicit cast.
    /// </summary>
    public double normalSpeedTopSpinEaseSeconds;
    public double autoSpinDelayMidWinCelebration;
    public double bonusGameLevelRequirement;
    public int tournamentGradePayoutLimit;
    public int tournamentGradePayoutPercent;
    
    /// <summary>
    /// Two parallel sets suffixed 1 and 2, each with an InMillis, a Min and a Max value. Which set
    /// applies is decided by the code that reads them.
    /// </summary>
    public double lowTierInAppRewardInMillis1;
    public double lowTierInAppRewardInMillis2;
    public double lowTierInAppRewardMin1;
    public double lowTierInAppRewardMax1;
    public double lowTierInAppRewardMin2;
    public double lowTierInAppRewardMax2;
    public double lowTierInAppRewardCooldownMinutes;
    public double lowTierInAppRewardRecentPurchaseMinutes;
    public double lowTierInAppRewardMinutesWithoutPurchases;
    public double lowTierInAppRewardHighFrequencyTotalRewards;
    public double lowTierInAppRewardHighFrequencyWithinXMinutes;
    /// <summary>
    /// The only int in this run of doubles, so the count it holds is whole-numbered.
    /// </summary>
    public int lowTierInAppRewardNumberOfTotalRewards;
    public double lowTierInAppRewardMinutesSinceFreeSpins;
    public double lowTierInAppRewardMinutesSinceFeatureMachine;
    /// <summary>
    /// Excluded-slot lists are held as plain text, suffixed 1, 2 and 4. The slot id lists that
    /// follow are also text.
    /// </summary>
    public string lowTierInAppRewardExcludedSlots1;
    public string lowTierInAppRewardExcludedSlots2;
    public string lowTierInAppRewardExcludedSlots4;
    public double lowTierInAppRewardElapsedMinutesSinceCatVideo;
    public string lowTierInAppRewardClassicMachineVideoDisabled;
    public string classicSlotIds;
    public string lightsSlotIds;

    public bool forceReelSpeedOverride;
    public bool forceAnimationValuesOverride;
    public float snapFacetToStopForThisManySeconds;
    public bool overrideArShowValues;
    public bool overrideSpinResultTransValues;

    public bool allowInterstatials;
    public bool allowWatchables;
    public bool allowForceWatchables;
    public int minMinutesBetIncreaseX2VideoOffered;
    public int minCoinsEventBannerSecsShown;
    public int bigWinCoinsSpinMinSpins;
    public double soundDecayExplosionsHoldSeconds;
    public int soundDecayExplosionMaxPerSecond;


    public bool tournamentCashCelebrationDisabled;

    public int welcomeImpatienceSeconds;
    public int charityLinkMilestone;
    public int charityFocusSecondsToOpenMarket;

    public int wheelMaxWins;
    public int soundDecayMultiMultiplierEventSeconds;
    public int soundDecayExplosionFrequencyMaxSeconds;
    /// <summary>
    /// Guids packed into one string. Splitting them is left to the reader.
    /// </summary>
    public string noDuplicateSpinResultSlotGuids;

    /// <summary>
    /// All link settings are strings: a site, a set of types, and one identifier each for Facebook,
    /// iOS and Android.
    /// </summary>
    public string funLinkSite;
    public string funLinkTypes;
    public string funLinkFbIdentifier;
    public string funLinkIosIdentifier;
    public string funLinkAndroidIdentifier;

    public int slotHologramSeenEnoughCount;

    public int numberOfTicketsForReferring;
    public int pendingFriendSecondsBeforeCalled;
    public int triviaQuestionSecondsBeforeCalled;

    /// <summary>
    /// A switch, a VIP-level offset, an auto-close flag and its delay as a double. The delay field
    /// is present whether or not auto-close is on.
    /// </summary>
    public bool usePlusLevelLevelAchievedDialog;
    public int plusLevelAchievedDialogVipLevelsPastLobbyVip;
    public bool plusLevelLevelAchievedDialogAutoClose;
    public double plusLevelLevelAchievedDialogAutoCloseSeconds;
  

    public bool returnBonusCloseWindowOption;
    public bool cardGamePlusLevelFlow;
    public bool slotMachineFlowPixie;
    public bool finalBoardFlow;

    public string lightsCardPackPortraitUrl;
    public string lightsCardPackLandscapeUrl;
    public string frontOfShowdownCardUriPhone;
    public string frontOfShowdownCardUriTablet;
    /// <summary>
    /// An int, so timeouts and spin durations in this group are whole numbers only.
    /// </summary>
    public int productionHttpRequestTimeoutMs;
    public int bonusGameRewardSpinMs;
    public int bonusGameUltimateRewardSpinMs;

    public bool slotSelectionRandomizerOverride;
    public int replaySlotFrequencyMax;

    public int receivableConfigMinimumThreshold;
    public int rewardedGiftAmount;

    public string realSlotIdsOverride;

    /// <summary>
    /// Minimum and maximum come as a pair of doubles. This class does not compare them.
    /// </summary>
    public double bigWinSplashMinInSeconds;
    public double bigWinSplashMaxInSeconds;
    public float projectedTimeCheckIntervalSeconds;
    public float projectedTimeCheckMinSeconds;
    public float problemDetectedAnimationMinBeforeCanceledSeconds;
    public int bigWinSplashFocusLoseRequiredMS;

    public bool largeWildGridPrefabsEnabled;
    public bool largeWildGridHighRollerPopUp;

    public bool showOnlyHighWomensFeatures;

    public float jpUpdateLimitMultiplier;

    public bool overrideTournamentTutorial;
    public bool isForceTournamentTutorial;
    public int tournamentTutorialAfterHowManyGames;
    public string tournamentTutorialTriggersABTest;

    // Not set in code. Used purely to determine if the web config is being used.
    public bool _usingWebConfig = false;

    // Facebook feedback is sent to support instead of Facebook
    public bool sendingFacebookReviewsToFCH;
    /// <summary>
    /// A double paired with the flag above it, so it can hold a fractional value.
    /// </summary>
    public double sendingFacebookReviewsToFCHrestMinutes;

    public int triviaResultSeconds;
    public int maxTriviaDiffPerQuestion;
}

/// <summary>
/// Marked Serializable like each wrapper below. These classes add no members and only forward to
/// OverrideField's constructors.
/// </summary>
[Serializable]
public class GameGenerationOvr : OverrideField<GameGeneration>
{
    /// <summary>
    /// Parameterless constructor that uses the base's parameterless constructor. It is there for
    /// code, such as a deserializer, that creates an instance before filling it.
    /// </summary>
    public GameGenerationOvr() { }
    /// <summary>
    /// Passes the value straight to the base constructor.
    /// </summary>
    public GameGenerationOvr(GameGeneration val) : base(val) { }
}

[Serializable]
public class PrefabFootprintConfigOvr : OverrideField<PrefabFootprintConfig>
{
    public PrefabFootprintConfigOvr() { }
    public PrefabFootprintConfigOvr(PrefabFootprintConfig val) : base(val) { }
}

[Serializable]
public class LobbyConfigOvr : OverrideField<LobbyConfig>
{
    public LobbyConfigOvr() { }
    public LobbyConfigOvr(LobbyConfig val) : base(val) { }
}

[Serializable]
public class SlotMachineLobbyConfigOvr : OverrideField<SlotMachineLobbyConfig>
{
    public SlotMachineLobbyConfigOvr() { }
    public SlotMachineLobbyConfigOvr(SlotMachineLobbyConfig val) : base(val) { }
}

/// <summary>
/// The type argument is the whole array, so the wrapped value is one array reference, not a
/// separate override per element.
/// </summary>
[Serializable]
public class SlotMachineLobbyConfigArrOvr : OverrideField<SlotMachineLobbyConfig[]>
{
    public SlotMachineLobbyConfigArrOvr() { }
    public SlotMachineLobbyConfigArrOvr(SlotMachineLobbyConfig[] val) : base(val) { }
}
