using System;

/// <summary>
/// The Resources paths of the views that make up this game: the bars, the lobby, the machine
/// (phone and tablet), and each window. An empty path means the game has no such view.
/// </summary>
[Serializable]
public class PrefabFootprintConfig
{
    public string betInterstitial;
    public string bottomBar;
    public string bottomBarTablet;
    public string cloudSync;
    public string coinFountain;
    public string coinStore;
    public string coinStorePostPurchase;
    public string dailyBonus;
    public string dailyStreakReward;
    public string deviceGuidConflict;
    public string downloadingAndError;
    public string downloadingAnimation;
    public string generic;
    public string genericBigWin;
    public string giftBox;
    public string globalSidebar;
    public string hourlyBonusPopup;
    public string identityScreen;
    public string lobbyMap;
    public string masteryStarsWindow;
    public string mysteryGiftWindow;
    public string newGameUnlockedScreen;
    public string options;
    public string paytable;
    public string phone;
    public string piggyBankWindow;
    public string progressiveWinDialogPhone;
    public string progressiveWinDialogTablet;
    public string rankScreen;
    public string rateUs;
    public string reelsConfigData;
    public string resultsScreen;
    public string sideBar;
    public string slotsProgressiveCounter;
    public string tablet;
    public string tiledLobby;
    public string tiledLobbyGameSpecificObject;
    public string topBar;
    public string topBarTablet;
    public string tournamentIsntOverScreen;
    public string vipMain;
    public string winNotifications;
    public string winnerBonusWindow;
}
