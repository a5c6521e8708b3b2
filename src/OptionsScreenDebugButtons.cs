/*
 * Builds the admin debug panel in Awake. Each AddButton call instantiates a button prefab wired to
 * one action, mostly methods of the DebugButtonsHandler on the same GameObject. Each AddPage call
 * instantiates a page that receives one list of buttons, giving up to three pages in a fixed
 * order. Start shows only the page whose index is stored in the persisted log, and ChangePage
 * steps that index with wrap-around and writes it back, so the last page viewed returns next time.
 * DettachOrClose moves the panel onto its own world-space canvas, and a second call destroys that
 * canvas together with the panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine.UI;

public class OptionsScreenDebugButtons : MonoBehaviour
{
    public DebugButton _buttonPrefab;
    public DebugPage _pagePrefab;
    public TextBoxProxy _server;
    public TextBoxProxy _latestBoard;
    public GameObject _saveGamePrefab;
    public GameObject _finalBoardDebug;

    /// <summary>
    /// Five buttons are kept in properties with private setters. Each one is also added to exactly
    /// one page's list in Awake.
    /// </summary>
    public DebugButton _cudlr { get; private set; }
    public DebugButton _freeIap { get; private set; }
    public DebugButton _reelEdit { get; private set; }
    public DebugButton _toggleDynTuning { get; private set; }
    public DebugButton _reelIndexes { get; private set; }

    private Canvas canvas;
    private List<DebugButton> _buttons = new List<DebugButton>();
    private List<DebugPage> _pages = new List<DebugPage>();
    /// <summary>
    /// Backed by PersistedDataLog instead of a field, so every read and write goes through the log.
    /// GetLog must return a log for either accessor to work.
    /// </summary>
    private int _pageIndex { get { return PersistedDataLog.GetLog().debugPageIndex; } set { PersistedDataLog.GetLog().debugPageIndex = value; } }

	public void TempSonicBonus()
	{
		RunningAnimationController.instance.DebugToggleCameraTransition ();
	}

    void Awake()
    {
        // A DebugButtonsHandler must be on the same GameObject, because most actions below are its
        // methods, bound as method-group delegates.
        DebugButtonsHandler buttonsHandler = GetComponent<DebugButtonsHandler>();

        // cudlr
        _cudlr = AddButton("Cudlr", buttonsHandler.SetupCUDLR);

        // iap free
        _freeIap = AddButton("IAP: make free", buttonsHandler.IapFreeToggle);

        // reel editor
        _reelEdit = AddButton("Reel Edit", buttonsHandler.ReelEditDev);

        // show msg when dynamic tuning is in effect
        _toggleDynTuning = AddButton("Dynamic Tuning\nTurn Msg ON", buttonsHandler.ToggleDynamicTuningMsg);

        // load predefined reel indexes
        _reelIndexes = AddButton("Server Reel Indexes", buttonsHandler.TogglePredefinedReelIndexes);

        // Buttons are collected in this list and handed to AddPage, which passes them to the
        // page's Setup.
        List<DebugButton> buttons = new List<DebugButton>();

        // completely unique buttons
        buttons.Add(_cudlr);
        buttons.Add(AddButton("Server LOCAL", buttonsHandler.SetServerLocal));
        buttons.Add(AddButton("Server PROD", buttonsHandler.SetServerProd));
        buttons.Add(AddButton("Server DEV", buttonsHandler.SetServerDev));
        buttons.Add(AddButton("Server STAGE", buttonsHandler.SetServerStage));
        buttons.Add(AddButton("Level: +1", buttonsHandler.IncreaseLevel));
        buttons.Add(AddButton("Level: next spin", buttonsHandler.LevelUpNextSpin));
        
        buttons.Add(AddButton("VIP++", buttonsHandler.IncreaseVipLevel));
        buttons.Add(AddButton("Keys: +5", buttonsHandler.AddKeys));
        buttons.Add(AddButton("Keys: reset", buttonsHandler.ResetKeys));
        buttons.Add(AddButton("Server Reel Indexes Debug Text", buttonsHandler.ShowReelIndexesDebugText));

        // buttons that trigger editor functionality
        buttons.Add(_reelIndexes);
        buttons.Add(_reelEdit);

        // win size
        buttons.Add(AddButton("Win: >50", buttonsHandler.WinOver50));
        buttons.Add(AddButton("Win: epic", buttonsHandler.EpicWin));
        buttons.Add(AddButton("Win: mega", buttonsHandler.MegaWin));
        buttons.Add(AddButton("Win: big", buttonsHandler.BigWin));
        buttons.Add(AddButton("Win: small", buttonsHandler.WinOver2));

        // scatters & bonus
        buttons.Add(AddButton("Scatter: 2x", buttonsHandler.WinWithScatter2X));
        buttons.Add(AddButton("Scatter: 3+", buttonsHandler.ForceScatters));
        buttons.Add(AddButton("Bonus: 3+", buttonsHandler.ForceBonusGame));
        buttons.Add(AddButton("Bonus: full", buttonsHandler.ForceBonusGameFullPath));

        // replay
        buttons.Add(AddButton("Replay", buttonsHandler.ReplayLatestBoard));

        // free spins
        buttons.Add(AddButton("Free Spins: no auto spin", buttonsHandler.StickFreeSpins));
        buttons.Add(AddButton("Free Spins: reset", buttonsHandler.ResetFreeSpins));

        AddPage(buttons);

        // A fresh list starts each page, so no button is handed to two pages.
        buttons = new List<DebugButton>();

        // misc
        buttons.Add(AddButton("Force OOS", buttonsHandler.OnPDCVButtonPressed));
        buttons.Add(AddButton("Force Crash", buttonsHandler.ForceCrash));

        // review
        buttons.Add(AddButton("Review: Pop up", buttonsHandler.ForcePopUpReview));
        buttons.Add(AddButton("Review: Reset", buttonsHandler.ResetReview));

        buttons.Add(_freeIap);

        // iap sim
        buttons.Add(AddButton("Add 100k to Piggy", buttonsHandler.Add100KToPiggyBank));
        buttons.Add(AddButton("Add 1M to Piggy", buttonsHandler.Add1MToPiggyBank));

        buttons.Add(AddButton("Winner Bonus: Level up", buttonsHandler.WinnerBonusLevelUp));
        buttons.Add(AddButton("Winner Bonus: Reduce Spins to 1", buttonsHandler.WinnerBonusOneSpinLeft));

        buttons.Add(AddButton("Toggle Daily Wheel Jackpot", buttonsHandler.ToggleDailyBonusJackpot));

        buttons.Add(AddButton("Allow Daily Bonus", buttonsHandler.AllowDailyBonus));
        buttons.Add(AddButton("Allow Hourly Bonus", buttonsHandler.AllowHourlyBonus));

        buttons.Add(AddButton("Give Return Bonus", buttonsHandler.GiveReturnBonus));

        // These two buttons use this class's own methods, which hide the options window and
        // instantiate a prefab.
        buttons.Add(AddButton("Save Game\nManager", OpenSaveGameWindow));

        buttons.Add(AddButton("Test local notifs", buttonsHandler.TestLocalNotifs));

        buttons.Add(AddButton("Debug\nFinal Board", FinalBoardDebug));

        buttons.Add(AddButton("Unconsumed Coin Purchase", buttonsHandler.BuyCoinPack));
        buttons.Add(AddButton("Unconsumed Piggy Bank", buttonsHandler.BuyPiggyBankUnconsumed));
        buttons.Add(AddButton("Unconsumed Key Unlock", buttonsHandler.BuyKeyUnlockUnconsumed));
        buttons.Add(AddButton("Unconsumed Promo", buttonsHandler.BuyPromoUnconsumed));

        buttons.Add(AddButton("Show Debug UI", buttonsHandler.ShowDebugUI));

        AddPage(buttons);
        
        buttons = new List<DebugButton>();
        buttons.Add(AddButton("De-admin", buttonsHandler.DisableAdmin));
        buttons.Add(_toggleDynTuning);
        buttons.Add(AddButton("reset promo\n display times", buttonsHandler.ResetPromoViewTimes));
        buttons.Add(AddButton("Set Promo\n Test Mode", buttonsHandler.SetPromoTestMode));
        buttons.Add(AddButton("Force Show\n Next Promo", buttonsHandler.ForceShowNextPromo));
        // Each lambda captures a fixed integer for TriggerPromo. The cast there means each number
        // has to match a TriggerType value.
        buttons.Add(AddButton("Trigger\n Welcome", () => { this.TriggerPromo( 1); }));
        buttons.Add(AddButton("Trigger\n OOC", () => { this.TriggerPromo( 3); }));
        buttons.Add(AddButton("Trigger\n OOC Tourney", () => { this.TriggerPromo( 4); }));
        buttons.Add(AddButton("Trigger\n Big Win", () => { this.TriggerPromo( 5); }));
        buttons.Add(AddButton("Consec Days ++", buttonsHandler.ConsecDaysPromoDebug));
        AddPage(buttons);
    }

    void AddPage(List<DebugButton> buttons)
    {
        // Without a page prefab the method returns, and the buttons passed in are never given to a
        // page.
        if (_pagePrefab == null) return;
        DebugPage page = Instantiate(_pagePrefab) as DebugPage;
        page.gameObject.SetActive(true);
        // Parented with false, so the page keeps its prefab-local layout under this panel.
        page.transform.SetParent(transform, false);
        page.Setup(buttons);
        _pages.Add(page);
    }

    DebugButton AddButton(string text, UnityAction onClick)
    {
        // Without a button prefab this returns null. That null then goes into the page list and
        // into any property it was assigned to.
        if (_buttonPrefab == null) return null;
        DebugButton button = Instantiate(_buttonPrefab) as DebugButton;
        button.gameObject.SetActive(true);
        // No parent is set here.
        button.Setup(text, onClick);
        return button;
    }

    void Start()
    {
        // Only the page at the stored index is active. If that index is not below the page count,
        // every page stays hidden until ChangePage brings it back into range.
        for (int i = 0; i < _pages.Count; i++) _pages[i].gameObject.SetActive(i == _pageIndex);
    }

    public void DebugButtonPressed(string call)
    {
        if (OptionsScreen.instance != null)
        {
            // SendMessage invokes the named method on the components of the options window's
            // GameObject, so the string has to match a method name there.
            OptionsScreen.instance.SendMessage(call);
        }
    }

    public void OpenSaveGameWindow()
    {
        if (OptionsScreen.instance != null)
        {
            // The options window is hidden first, then the save prefab is instantiated without a
            // parent.
            OptionsScreen.instance.Hide();
        }

        Instantiate(_saveGamePrefab);
    }

    public void FinalBoardDebug()
    {
        if (OptionsScreen.instance != null)
        {
            OptionsScreen.instance.Hide();
        }

        Instantiate(_finalBoardDebug);
    }

    public void ChangePage(int addIndex)
    {
        // Wraps at both ends. With 3 pages at index 0, addIndex -1 gives -1 and lands on 2; at
        // index 2, +1 gives 3 and lands on 0. A step past either end always lands on the last or
        // first page, for example 1 plus 3 gives 0 rather than 1.
        int index = _pageIndex + addIndex;
        if (index < 0) index = _pages.Count - 1;
        else if (index >= _pages.Count) index = 0;
        // Written back to the log, so Start opens this page the next time the panel is built.
        _pageIndex = index;

        for (int i = 0; i < _pages.Count; i++)
        {
            DebugPage page = _pages[i];
            if (i == _pageIndex)
            {
                page.gameObject.SetActive(true);
            }
            else
            {
                page.gameObject.SetActive(false);
            }
        }
    }

    public void TriggerPromo(int index) {
        // The integer is cast straight to the enum, with no range check here.
        PromoManager.instance.TriggerPromoType((PromoInfo.TriggerType) index);
    }

    public void DettachOrClose()
    {
        // A canvas exists only after a detach, so the first call detaches and the second call
        // destroys.
        if (canvas != null)
        {
            Destroy(canvas.gameObject);
        }
        else
        {
            GameObject obj = new GameObject("Debug Parent");
            canvas = obj.AddComponent<Canvas>();
            // A world-space canvas drawn by the UI camera on the "Fade" sorting layer, with a
            // scaler and a raycaster so its buttons still receive clicks.
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.worldCamera = CameraLocator.instance._ui;
            canvas.sortingLayerName = "Fade";
            obj.AddComponent<CanvasScaler>();
            obj.AddComponent<GraphicRaycaster>();

            // Passing true keeps the current world position, so the panel does not move when its
            // parent changes.
            transform.SetParent(obj.transform, true);
        }
    }
}
