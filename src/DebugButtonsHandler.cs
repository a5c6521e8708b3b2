/*
 * An admin-only debug panel whose public methods serve as button handlers, each changing shared
 * game state directly. Awake turns the object off for non-admins. Otherwise it caches label
 * proxies from the child OptionsScreenDebugButtons and fills them in, and Start adds the PDCV and
 * CUDLR labels afterwards. Many win handlers build a ForcedWinOverride and hand it to ForceWin,
 * which queues it on the slot machine model for the next spin and closes the options screen
 * through Hide. Other handlers change persisted data, promo and review timers, the save server,
 * test purchases and mini-game forcing flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

/// <summary>
/// attached to a DebugButtonsHandler prefab for debuging.
/// </summary>
public class DebugButtonsHandler : MonoBehaviour
{
	// ---------------------------------------------------------------------
	private TextBoxProxy _cudlrIP; // only used in debugging (CUDLR)
	/// <summary>
	/// Shows RemoteSaves.SAVE_HOST; Awake fills it and each SetServer handler refreshes it after
	/// switching the server type.
	/// </summary>
	private TextBoxProxy _server;
	private TextBoxProxy _reelEditText; // text showing reel edit mode is on.
	private TextBoxProxy _pdcvButtonText; // text showing PDCV mode is on.
	private TextBoxProxy _toggleDynTuningMsg;
	private TextBoxProxy _latestBoard; 
	/// <summary>
	/// Mirrors PredefinedReelIndexController._enableIndexes; it must be wired, because
	/// UpdatedPredefinedReelIndexesText writes to it without a null check.
	/// </summary>
	private TextBoxProxy _reelIndexesText;
	
    //==============================================================================
    public OptionsScreenDebugButtons _buttons { get; set; }

    //---------------------------------------------------------------------
    void Hide()
    {
        // Closing is skipped when the OptionsScreen singleton does not exist, so handlers can call
        // this from any context.
        if (OptionsScreen.instance != null) OptionsScreen.instance.Hide();
    }

	//---------------------------------------------------------------------

	private void Awake()
	{
		// For non-admins the object is deactivated and Awake returns before any reference is
		// cached. Because the object is inactive, Unity never calls Start, so the null fields are
		// not read there.
		if (!DataPersister.IsAdmin)
		{
			this.gameObject.SetActive(false);
			return;
		}

		// get references.
		_buttons = this.GetComponentInChildren<OptionsScreenDebugButtons>();
		_server = _buttons._server;
		_latestBoard = _buttons._latestBoard;
		// The child button objects _cudlr, _reelEdit, _toggleDynTuning and _reelIndexes are
		// dereferenced without checks, so the prefab must wire all of them.
		_cudlrIP = _buttons._cudlr._text;
		_reelEditText = _buttons._reelEdit._text;
        _toggleDynTuningMsg = _buttons._toggleDynTuning._text;
		_reelIndexesText = _buttons._reelIndexes._text;

		// This runs before the _server null check below and relies on _reelIndexesText having just
		// been cached.
		UpdatedPredefinedReelIndexesText();

		if (_server != null)
		{ 
			_server.text = RemoteSaves.SAVE_HOST;
		}

		SetDynamicTuningMsg();
        // Passes the cached buttons so SetIapFreeToggleText does not search the children a second
        // time.
        SetIapFreeToggleText(_buttons);
	}

	//---------------------------------------------------------------------

	void Start()
	{
		string pdcvTextString = "PDCV OFF";
		if (_pdcvButtonText != null)
		{
			_pdcvButtonText.text = pdcvTextString;
		}

		// The address label is written only while the CUDLR server is running; SetupCUDLR
		// refreshes it later if the server is started from the panel.
		if (CUDLR.Server.Enabled && DataPersister.IsAdmin)
		{
			SetCUDLRText();
		}
    }

	//--------------------------------------------------------------------

	public void TestLocalNotifs()
	{
		// Only raises the static test flag and closes the options screen; this handler schedules
		// nothing itself.
		BrainForPausing._testNotifs = true;
		Hide();
	}

	//--------------------------------------------------------------------

	public void ForceCloudSync()
	{
		// The coroutine belongs to this MonoBehaviour, so deactivating the object, as DisableAdmin
		// does, stops it before it reaches the save.
		StartCoroutine(ForceCloudSyncCor());
	}
	
	public static IEnumerator ForceCloudSyncCor()
	{
		// The request carries the player's guid from persisted data; the save below runs after the
		// request finishes, whether it succeeded or set req.error.
		string url = string.Format("http://game-admin.example/admin/forceCloudSync?guid={0}", DataPersister.instance._data.guid);
		WWW req = new WWW(url);
		yield return req;
		FC.Debug.Log("ForceCloudSync: " + url + ", " + req.text + ", " + req.error);

		// Save data
		DataPersister.instance.SaveData(true, false);
	}

	//--------------------------------------------------------------------

	public void DisableAdmin()
	{
		// Both admin flags are cleared first, so SetActive receives false and later Awake calls
		// also deactivate the panel.
		OptionsScreen._allowAdmin = false;
		DataPersister.IsAdmin = false;
		this.gameObject.SetActive(DataPersister.IsAdmin);
	}

	//--------------------------------------------------------------------

	public void ReelEditDev()
	{
		if (SlotMachine.instance != null)
		{
			// Passes false, which does not force edit mode on, so each press toggles it; the label
			// is refreshed afterwards to match.
			SlotMachine.instance.SetReelEditMode(false);
			UpdateReelEditText();
		}
	}

	//--------------------------------------------------------------------

	public void DisableReelEditDev()
	{
		// This acts only while edit mode is on, so the toggling call turns it off. ForceBonusGame,
		// ForceBonusGameFullPath and ForceScatters call this first so that a forced spin is not
		// taken in edit mode.
		if (SlotMachine.instance != null && SlotMachine.instance._editReelMode)
		{
			SlotMachine.instance.SetReelEditMode(false);
			UpdateReelEditText();
		}
	}

	//--------------------------------------------------------------------
	
	public void UpdateReelEditText()
	{
		// When no SlotMachine exists, the label reads Off.
		if (SlotMachine.instance != null && SlotMachine.instance._editReelMode)
		{
			_reelEditText.text = "Reel Edit: ON!"; 
		}
		else
		{
			_reelEditText.text = "Reel Edit: Off";
		}
	}

	//--------------------------------------------------------------------
	
	public void TogglePredefinedReelIndexes()
	{
		// Flips the static flag and then re-syncs the label and overlay text.
		PredefinedReelIndexController._enableIndexes = !PredefinedReelIndexController._enableIndexes;
		UpdatedPredefinedReelIndexesText();
	}

	//--------------------------------------------------------------------
	
	public void UpdatedPredefinedReelIndexesText()
	{
		_reelIndexesText.text = PredefinedReelIndexController._enableIndexes ? "Server Reel Indexes: On" : "Server Reel Indexes: Off";
		// The UiManager debug text is mirrored only while the overlay flag set by
		// ShowReelIndexesDebugText is on.
		if (PredefinedReelIndexController._debugText)
		{
			UiManager.instance._debugText.text = PredefinedReelIndexController._enableIndexes ? "Server Reel Indexes: On" : "Server Reel Indexes: Off";
		}
	}
	
	//--------------------------------------------------------------------
	
	public void ShowReelIndexesDebugText()
	{
		// Turning the overlay off clears the shared debug text so a stale status does not remain
		// on screen.
		PredefinedReelIndexController._debugText = !PredefinedReelIndexController._debugText;
		if (PredefinedReelIndexController._debugText)
		{
			UiManager.instance._debugText.text = PredefinedReelIndexController._enableIndexes ? "Server Reel Indexes: On" : "Server Reel Indexes: Off";
		}
		else
		{
			UiManager.instance._debugText.text = string.Empty;
		}
	}

	//--------------------------------------------------------------------
	
	public void RunSimulator()
	{
	}


    //--------------------------------------------------------------------

    public void ReplayLatestBoard()
    {
        // Unlike most handlers, this one has no null check, so SlotMachine.instance, its model and
        // the symbol collection model must exist.
        SlotMachine.instance._model._symbolCollectionManagerModel._replayTrigger = true;
        Hide();
    }

    //--------------------------------------------------------------------
	
	public void ForceBonusSymbolOn3rdReel()
	{
		if (SlotMachine.instance != null && SlotMachine.instance._symbolCollectionManager != null)
		{
			SlotMachine.instance._model._nextSpinForcedWinOverride = new ForcedWinOverride() { _toWin = ForcedWinType.BonusSymbolOnMidReel };
		}
		Hide();
	}

	//---------------------------------------------------------------------

	public void PeterPanChests()
	{
		if (PeterPanMiniGame.instance != null)
		{
			// Each PeterPan handler only sets a forcing field on the mini game when it exists,
			// then always queues a bonus through ForceBonusGame, so the bonus is forced even
			// without a mini game instance.
			PeterPanMiniGame.instance._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.TREASURE_BONUS;
		}

		ForceBonusGame();
	}

	//---------------------------------------------------------------------

	public void PeterPanExtraMove()
	{
		if (PeterPanMiniGame.instance != null)
		{
			PeterPanMiniGame.instance._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.EXTRA_MOVE;
		}

		ForceBonusGame();
	}

	//---------------------------------------------------------------------

	public void PeterPanWheel()
	{
		if (PeterPanMiniGame.instance != null)
		{
			PeterPanMiniGame.instance._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.COLLECT_CANNON_BALLS;
		}

		ForceBonusGame();
	}

	//---------------------------------------------------------------------

	public void PeterPanPachinko()
	{
		if (PeterPanMiniGame.instance != null)
		{
			PeterPanMiniGame.instance._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.FREE_SPINS;
		}

		ForceBonusGame();
	}

	//---------------------------------------------------------------------

	public void PeterPanPickX()
	{
		// this is a test jackpot game. The game will always be Pick X.
		if (PeterPanMiniGame.instance != null)
		{
			PeterPanMiniGame.instance._testJackpotGame = true;
		}

		ForceBonusGame();
	}

	//---------------------------------------------------------------------

	public void AllMidReelWild()
	{
		// AllReelIs puts the reel id into _argInt and the symbol into _argSymbolValue; here reel 2
		// is forced to Hi_Wild.
		AllReelIs(2, SymbolValue.Hi_Wild);
	}

	//---------------------------------------------------------------------

	public void AllReelWithMid7()
	{
		AllReelIs(-1, SymbolValue.Mid7);
	}

	//---------------------------------------------------------------------

	public void AllReelIs(int reelId, SymbolValue symbol)
	{
		ForceWin(new ForcedWinOverride() { _toWin = ForcedWinType.AllSymbolsOnReelAre, _argSymbolValue = symbol, _argInt = reelId });
	}

    //---------------------------------------------------------------------

    public void ArthurWinWithArthur()
    {
        // Builds the same override as WinWithMid3; ArthurWinWithLady likewise matches WinWithMid2.
        WinWithSymbol(SymbolValue.Mid3);
    }

    //---------------------------------------------------------------------

    public void ArthurWinWithLady()
    {
        WinWithSymbol(SymbolValue.Mid2);
    }

    //---------------------------------------------------------------------

    public void WinWithMid7()
	{
		WinWithSymbol(SymbolValue.Mid7);
	}
	
	//---------------------------------------------------------------------
	
	public void WinWithMid6()
	{
		WinWithSymbol(SymbolValue.Mid6);
	}

	//---------------------------------------------------------------------

	public void WinWithMid5()
	{
		WinWithSymbol(SymbolValue.Mid5);
	}

	//---------------------------------------------------------------------

	public void WinWithMid4()
	{
		WinWithSymbol(SymbolValue.Mid4);
	}

	//---------------------------------------------------------------------
	
	public void WinWithMid3()
	{
		WinWithSymbol(SymbolValue.Mid3);
	}

	//---------------------------------------------------------------------

	public void WinWithMid2()
	{
		WinWithSymbol(SymbolValue.Mid2);
	}

	//---------------------------------------------------------------------

	public void WinWithMid1()
	{
		WinWithSymbol(SymbolValue.Mid1);
	}

	//---------------------------------------------------------------------

	public void WinWithLow7()
	{
		WinWithSymbol(SymbolValue.Low7);
	}
	
	//---------------------------------------------------------------------
	
	public void WinWithLow6()
	{
		WinWithSymbol(SymbolValue.Low6);
	}
	
	//---------------------------------------------------------------------
	
	public void WinWithLow5()
	{
		WinWithSymbol(SymbolValue.Low5);
	}
	
	//---------------------------------------------------------------------
	
	public void WinWithLow4()
	{
		WinWithSymbol(SymbolValue.Low4);
	}
	
	//---------------------------------------------------------------------
	
	public void WinWithLow3()
	{
		WinWithSymbol(SymbolValue.Low3);
	}
	
	//---------------------------------------------------------------------
	
	public void WinWithLow2()
	{
		WinWithSymbol(SymbolValue.Low2);
	}
	
	//---------------------------------------------------------------------
	
	public void WinWithLow1()
	{
		WinWithSymbol(SymbolValue.Low1);
	}

	//----------------------------------------------------------------------
	
	public void WinWithSymbol(SymbolValue sym)
	{
		// WinWithSymbol and ScatterWinWithSymbol build the same override shape and differ only in
		// _toWin, so each symbol handler above is a one-line wrapper.
		ForceWin(new ForcedWinOverride() { _toWin = ForcedWinType.WinWithSymbol, _argSymbolValue = sym });
	}

	//---------------------------------------------------------------------

	public void ScatterWinWithMid7()
	{
		ScatterWinWithSymbol(SymbolValue.Mid7);
	}

	//---------------------------------------------------------------------

	public void ScatterWinWithMid6()
	{
		ScatterWinWithSymbol(SymbolValue.Mid6);
	}

	//---------------------------------------------------------------------

	public void ScatterWinWithMid5()
	{
		ScatterWinWithSymbol(SymbolValue.Mid5);
	}

	//--------------------------------------------------------------------

	public void ScatterWinWithMid4()
	{
		ScatterWinWithSymbol(SymbolValue.Mid4);
	}

	//---------------------------------------------------------------------

	public void ScatterWinWithMid3()
	{
		ScatterWinWithSymbol(SymbolValue.Mid3);
	}
	
	//--------------------------------------------------------------------

	public void ScatterWinWithMid2()
	{
		ScatterWinWithSymbol(SymbolValue.Mid2);
	}
	
	//--------------------------------------------------------------------
	
	public void ScatterWinWithMid1()
	{
		ScatterWinWithSymbol(SymbolValue.Mid1);
	}
	
	//---------------------------------------------------------------------
	
	public void ScatterWinWithLow7()
	{
		ScatterWinWithSymbol(SymbolValue.Low7);
	}
	
	//---------------------------------------------------------------------
	
	public void ScatterWinWithLow6()
	{
		ScatterWinWithSymbol(SymbolValue.Low6);
	}
	
	//---------------------------------------------------------------------
	
	public void ScatterWinWithLow5()
	{
		ScatterWinWithSymbol(SymbolValue.Low5);
	}
	
	//--------------------------------------------------------------------
	
	public void ScatterWinWithLow4()
	{
		ScatterWinWithSymbol(SymbolValue.Low4);
	}
	
	//---------------------------------------------------------------------
	
	public void ScatterWinWithLow3()
	{
		ScatterWinWithSymbol(SymbolValue.Low3);
	}
	
	//--------------------------------------------------------------------
	
	public void ScatterWinWithLow2()
	{
		ScatterWinWithSymbol(SymbolValue.Low2);
	}
	
	//--------------------------------------------------------------------
	
	public void ScatterWinWithLow1()
	{
		ScatterWinWithSymbol(SymbolValue.Low1);
	}

	//--------------------------------------------------------------------

	public void ScatterWinWithSymbol(SymbolValue sym)
	{
		ForceWin(new ForcedWinOverride() { _toWin = ForcedWinType.ScatterWinWithSymbol, _argSymbolValue = sym });
	}

	//---------------------------------------------------------------------

	public void WinWithScatter2X()
	{
		// The scatter count of 2 travels in _argInt, the same field that WinOverX and
		// WinWithWildsCount use for their numbers.
		ForceWin(new ForcedWinOverride() { _toWin = ForcedWinType.ScattersCount, _argInt = 2 });
	}

	//---------------------------------------------------------------------

	public void WinOver2()
	{
		WinOverX(2);
	}

	//---------------------------------------------------------------------

	public void WinOverX(int winWager)
	{
		// WinOver2 passes 2, which is stored as _argInt = 2 with type WinOverX.
		ForceWin(new ForcedWinOverride() { _toWin = ForcedWinType.WinOverX, _argInt = winWager });
	}

	//---------------------------------------------------------------------

	public void WinWithWildsCount1()
	{
		WinWithWildsCount(1);
	}

	//---------------------------------------------------------------------

	public void WinWithWildsCount2()
	{
		WinWithWildsCount(2);
	}

	//---------------------------------------------------------------------

	public void WinWithWildsCount3()
	{
		WinWithWildsCount(3);
	}

	//---------------------------------------------------------------------

	public void WinWithWildsCount(int count)
	{
		ForceWin(new ForcedWinOverride() { _toWin = ForcedWinType.WinWithWildsCount, _argInt = count });
	}

	//---------------------------------------------------------------------
	
	public void ForceWin(ForcedWinOverride win)
	{
		// With no machine or model, the override is dropped without any message, but the screen
		// still closes.
		if (SlotMachine.instance != null && SlotMachine.instance._model != null)
		{
			// Assigning the field replaces any override already queued, so only the force pressed
			// last applies to the next spin.
			SlotMachine.instance._model._nextSpinForcedWinOverride = win;
		}
		Hide();
	}

	//---------------------------------------------------------------------
	
	public void ForceBonusGame()
	{
		DisableReelEditDev();
		if (SlotMachine.instance != null && SlotMachine.instance._model != null)
		{
			SlotMachine.instance._model._nextSpinForcedWinOverride = new ForcedWinOverride() { _toWin = ForcedWinType.Bonus };
		}
		Hide();
	}

	//---------------------------------------------------------------------

	public void ForceBonusGameFullPath()
	{
		DisableReelEditDev();
		if (SlotMachine.instance != null && SlotMachine.instance._model != null)
		{
			// Identical to ForceBonusGame except that _argInt is 1 instead of the default 0.
			SlotMachine.instance._model._nextSpinForcedWinOverride = new ForcedWinOverride() { _toWin = ForcedWinType.Bonus, _argInt = 1 };
		}
		Hide();
	}

	//---------------------------------------------------------------------
	
	public void ForceScatters()
	{
		DisableReelEditDev();
		if (SlotMachine.instance != null && SlotMachine.instance._model != null)
		{
			SlotMachine.instance._model._nextSpinForcedWinOverride = new ForcedWinOverride() { _toWin = ForcedWinType.Scatter };
		}
		Hide();
	}
	
	//---------------------------------------------------------------------
	
	public void ResetFreeSpins()
	{
		// Only while free spins are active or just won, the remaining count is cut to 1;
		// SlotMachine.instance._model must be non-null for the check.
		if (SlotMachine.instance != null && SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins)
		{
			SlotMachine.instance._model._numFreeSpins = 1;
		}
		Hide();
	}
	
	//---------------------------------------------------------------------
	
	public void StickFreeSpins()
	{
		// Sets a static flag and does not close the screen; nothing here resets the flag.
		OptionsScreen._nonAutoFreeSpin = true;
	}

	//---------------------------------------------------------------------

	public void BigWin()
	{
		// BigWin, MegaWin, EpicWin and WinOver50 differ only in the ForcedWinType passed, and
		// carry no arguments.
		ForceWin(new ForcedWinOverride() { _toWin = ForcedWinType.BigWin });
	}

	//---------------------------------------------------------------------

	public void MegaWin()
	{
		ForceWin(new ForcedWinOverride() { _toWin = ForcedWinType.BigWinOver10 });
	}

	//---------------------------------------------------------------------
	
	public void EpicWin()
	{
		ForceWin(new ForcedWinOverride() { _toWin = ForcedWinType.BigWinOver25 });
	}

	//---------------------------------------------------------------------

	public void WinOver50()
	{
		ForceWin(new ForcedWinOverride() { _toWin = ForcedWinType.BigWinOver50 });
	}

    //---------------------------------------------------------------------

	public void ResetPromoViewTimes()
	{
		// Replacing both dictionaries with empty ones forgets every seen-promo time and segment
		// block; nothing is saved here.
		PersistedDataLog log = PersistedDataLog.GetLog();
		log.seenPromoLog = new Dictionary<string, DateTime>();
		log.promoSegmentBlocks = new Dictionary<string, PersistedDataLog.SegmentBlock>();
		PromoManager.instance.ResetSkippedPromos();
	}

	//---------------------------------------------------------------------

	public void SetPromoTestMode()
	{
		// Test mode and the reset check time are saved immediately, so they are stored before the
		// screen closes.
		PromoManager._testMode = true;
		PromoManager.ResetCheckTime();
		DataPersister.instance.SaveData(true, false);
		Hide();
	}

	//---------------------------------------------------------------------

	public void ForceShowNextPromo()
	{
		PromoManager.instance.SkipCurrentlyDisplaying();
		Hide();
	}

    //---------------------------------------------------------------------

    public void ConsecDaysPromoDebug()
	{
		// Every entry's start and last-claimed dates move back one day, so a claim made today then
		// appears made yesterday. A null array is skipped.
		PersistedData data = DataPersister.instance._data;
		if (data.consecPromoInfo != null) {
			for (int i = 0; i < data.consecPromoInfo.Length; ++i) {
                ConsecPromoInfo p = data.consecPromoInfo[i];
                p.lastClaimedDate = p.lastClaimedDate.AddDays(-1);
                p.startDate = p.startDate.AddDays(-1);
            }
        }
	}

	//---------------------------------------------------------------------

	public void ForcePopUpReview()
	{
		// Closes the options screen before showing the review screen.
		Hide();
		UiManager.instance.ShowReviewScreen(true, 0);
	}

	//---------------------------------------------------------------------

	public void ResetReview()
	{
		PersistedDataLog log = DataPersister.instance._log;
		// A last review time of DateTime.MinValue and an interval of 0 reset the review timing
		// data.
		log.lastReviewAppTime = DateTime.MinValue;
		log.currentReviewAppInterval = 0;
	}

	//---------------------------------------------------------------------

	public void AllowDailyBonus()
	{
		// Setting the next collection time to the current server time makes the gift due now; the
		// lobby pop-ups are then tried after the screen closes.
		DailyGiftController.instance._nextCollectionTime = ServerTimeManager.instance.GetServerTimeLocal(false);
		Hide();
		PromoManager.instance.TryShowingLobbyPopUps();
	}

	//---------------------------------------------------------------------

	public void AllowHourlyBonus()
	{
		DataPersister.instance._data.bct = ServerTimeManager.instance.GetServerTimeLocal(false);
	}

	//---------------------------------------------------------------------

	public void GiveReturnBonus()
	{
		// Moves the last played day back by one and sets the streak to 1; nothing is saved here.
		DataPersister.instance._data.lastDayPlayed = DataPersister.instance._data.lastDayPlayed.AddDays(-1);
		DataPersister.instance._data.daysPlayedInARow = 1;
	}

	//---------------------------------------------------------------------

	public void TestDailyWheelWeights()
	{
		DailyGiftController.instance.TestDailyWheelWeights();
	}

    //---------------------------------------------------------------------

	public void ToggleDailyBonusJackpot() {
    }

    //---------------------------------------------------------------------

    public void SetServerLocal()
    {
		// Only the local server path increments _localServerCounter; otherwise the four SetServer
		// handlers follow the same steps.
		RemoteSaves._localServerCounter++;
		RemoteSaves._server = RemoteSaves.ServerType.Local;
		// The chosen server is stored as an int override in the log. The label is then re-read
		// from SAVE_HOST, the promo check time is reset, and the data is saved with SaveData(true,
		// true).
		DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;

        _server.text = RemoteSaves.SAVE_HOST; 

		PromoManager.ResetCheckTime();
		DataPersister.instance.SaveData(true, true);
	}

	//---------------------------------------------------------------------

	public void SetServerProd()
	{
		RemoteSaves._server = RemoteSaves.ServerType.Prod;
		DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;

        _server.text = RemoteSaves.SAVE_HOST; 

		PromoManager.ResetCheckTime();
		DataPersister.instance.SaveData(true, true);
	}
	
	//---------------------------------------------------------------------

	public void SetServerDev()
	{
		RemoteSaves._server = RemoteSaves.ServerType.Dev;
		DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;

        _server.text = RemoteSaves.SAVE_HOST; 

		PromoManager.ResetCheckTime();
		DataPersister.instance.SaveData(true, true);
	}

	public void SetServerStage()
	{
		RemoteSaves._server = RemoteSaves.ServerType.Stage;
		DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;

		_server.text = RemoteSaves.SAVE_HOST;

		PromoManager.ResetCheckTime();
		DataPersister.instance.SaveData(true, true);
	}

	//---------------------------------------------------------------------
	
	public void SetupCUDLR()
	{
		// The setup coroutine runs on Brain with a 0f argument; the label is set right away rather
		// than when the coroutine finishes.
		Brain.instance.StartCoroutine(Brain.instance.SetupCudlr(0f));

		SetCUDLRText();
	}

	//---------------------------------------------------------------------

	public void SetCUDLRText()
	{
		if (_cudlrIP != null)
		{
			// Writes the device IP from Unity's legacy Network.player API and the CUDLR port, as
			// "CUDLR:\n<ip>:<port>".
			_cudlrIP.text = string.Format("CUDLR:\n{0}:{1}", Network.player.ipAddress, CUDLR.Server.Port);
		}
	}

	//---------------------------------------------------------------------

	public void ForceUpdate()
	{
		// Only raises the static flag; the screen stays open.
		RemoteSaves._forceUpdate = true;
	}
	
	//---------------------------------------------------------------------

	public void ResetData()
	{
		Hide();
		// ResetKeys also calls Hide, so the screen is asked to close twice, which is harmless
		// because Hide only closes the OptionsScreen singleton when one exists.
		UiManager.instance.ResetData(true, null);
		ResetKeys();
	}

	//---------------------------------------------------------------------
	
	public void IncreaseLevel()
	{
		// The level is incremented first, and then the XP bar is reset with true.
		Brain.instance._xp.IncrementLevel();
		ExpManager.instance.ResetBar(true);
	}

    //---------------------------------------------------------------------

    public void IncreaseVipLevel()
    {
        // Does nothing but log when the VIP view is absent.
        if (VipManagerView.instance == null)
        {
            FC.Debug.LogWarning("VipManagerView is null. Most probably that user is on no-vip experiment. So nothing will happen.");
            return;
        }

        VipManagerModel vipModel = Brain.instance._vipManagerModel;
        int currentPointsForCurrentLevel = vipModel.GetCurrentPointsForLevel();
        int currentPointsForNextLevel = vipModel.GetPointsForNextLevel();
        // The gap between the two point values is added; for example, with 120 current and 200 for
        // the next level, 80 points are added.
        int pointsToIncreaseLevel = currentPointsForNextLevel - currentPointsForCurrentLevel;
        DateTime now = vipModel._now;

        // Points are added without the multiplier, with tracking sub-event none and the model's
        // own _now time.
        vipModel.AddPointsNoMult(pointsToIncreaseLevel, TrackingEventSub2.none, now, false);
    }

    //---------------------------------------------------------------------

    public void LevelUpNextSpin()
	{
		// Adds exactly the next experience amount the view shows, passed raw with true.
		Brain.instance._xp.AddExperienceRaw(ExpManager.instance._nextExpAmountView, true);
	}

	//---------------------------------------------------------------------

	public void AddKeys()
	{
		if (Brain.instance._keyManager != null)
		{
			// Adds 5 keys when a key manager exists; the screen closes either way.
			int amount = 5;
			Brain.instance._keyManager.AddKeys(amount, true);
		}
		Hide();
	}

	//---------------------------------------------------------------------
	
	public void ResetKeys()
	{		
		if (Brain.instance._keyManager != null)
		{
			Brain.instance._keyManager.ResetKeys();
		}
		Hide();
	}


    // ---------------------------------------------------------------------

    public void IapFreeToggle()
    {
        // Passing null makes SetIapFreeToggleText look up the buttons again; the label is always
        // set to the same fixed text.
        SetIapFreeToggleText(null);
    }

    // ---------------------------------------------------------------------

    public void SetIapFreeToggleText(OptionsScreenDebugButtons buttons = null)
    {
        // Searches the child components only when the caller did not supply the buttons.
        if (buttons == null)
        {
            buttons = this.GetComponentInChildren<OptionsScreenDebugButtons>();
        }

        buttons._freeIap._text.text = "IAP: not free";
    }

	//---------------------------------------------------------------------

	public void Add100KToPiggyBank()
	{
		PersistedData data = DataPersister.instance._data;
		// Adds 100000 to the persisted piggy bank total in memory only; nothing is saved here.
		data.piggyBankTotal += 100000;
	}

	//---------------------------------------------------------------------

	public void Add1MToPiggyBank()
	{
		PersistedData data = DataPersister.instance._data;
		data.piggyBankTotal += 1000000;
	}

    //---------------------------------------------------------------------

    public void WinnerBonusLevelUp()
    {
        WinnerBonusModel.LevelUpWinnerBonus();
    }

    //---------------------------------------------------------------------

    public void WinnerBonusOneSpinLeft()
    {
        WinnerBonusModel.SetWinnerBonusSpinsToOne();
    }

	//---------------------------------------------------------------------

	public void OnPDCVButtonPressed() {
		// Only logs a warning; this handler changes no state.
		FC.Debug.LogWarning("OptionsScreen.OnPDCVButtonPressed: PDCV flow is disabled, so nothing to do.");
	}

	//---------------------------------------------------------------------

	public void ForceCrash()
	{
		// Dereferencing a null GameObject throws NullReferenceException on purpose.
		GameObject nullObject = null;
		nullObject.transform.localPosition = this.transform.localPosition;
	}

	//---------------------------------------------------------------------

	private IEnumerator ForceCrashOOM()
	{
		FC.Debug.Log("ForceCrashOOM");
		StringBuilder sb = new StringBuilder ();
		List<string> list = new List<string> ();
		// The coroutine yields every 10 iterations and keeps appending to one StringBuilder,
		// storing a copy of its growing contents each time, so memory use climbs until an
		// allocation fails; exceptions are caught, logged, and the loop continues.
		for(int i =0;i < int.MaxValue;++i){
			FC.Debug.Log(i);
			if(i % 10 == 0){
				yield return 1;
			}
			try{
				sb.AppendFormat ("!! {0},{1},{2},{3} !!\n", i, i * 2, Mathf.Pow(i, 2), int.MaxValue - i);
				list.Add(sb.ToString());
			}catch{
				FC.Debug.Log("ForceCrashOOM .... BOOOM!!");
			}
		}
	}

	//---------------------------------------------------------------------
	
	public void ForceCrashWorker(int i){
		// Postfix i++ passes the unchanged value and there is no base case, so the recursion
		// continues until the stack overflows.
		ForceCrashWorker (i++);
	}
	
	//---------------------------------------------------------------------
	
	public void ToggleDynamicTuningMsg()
	{
	}
	
	//---------------------------------------------------------------------
	
	public void SetDynamicTuningMsg()
	{
	}

	//---------------------------------------------------------------------

	public void BuyCoinPack()
	{
		// Buys the third entry of _packageData, so the list needs at least three packages.
		IAPManager.instance.PurchaseWithoutConsume(IAPManager.instance._packageData[2].sku);
		Hide();
	}

	//---------------------------------------------------------------------

	public void BuyPromoSku()
	{
		IAPManager.instance.PurchaseWithoutConsume("promo_34");
	}

	//---------------------------------------------------------------------

	public void BuyPiggyBankUnconsumed()
	{
		// Buys the first piggy bank SKU from tuning data, which must contain at least one SKU.
		IAPManager.instance.PurchaseWithoutConsume(TuningDataManager._data._piggyBankSkus[0]);
		Hide();
	}

	//---------------------------------------------------------------------

	public void BuyKeyUnlockUnconsumed()
	{
		IAPManager.instance.PurchaseWithoutConsume("unlock1_99");
		Hide();
	}

	//---------------------------------------------------------------------
	
	public void BuyPromoUnconsumed()
	{
		// Only raises the static flag on Promo and closes the screen; no purchase starts here.
		Promo._unconsumedPurchase = true;
		Hide();
	}

    public void ShowDebugUI() {
        // Loads the DebugUI prefab from Resources; when it is missing, the handler does nothing.
        GameObject prefab = Resources.Load("DebugUI") as GameObject;
        if (prefab != null) {
            GameObject.Instantiate(prefab);
        }
    }
}
