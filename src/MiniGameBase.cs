/*
 * Runs a full-screen bonus-game window that moves and scales itself into view, hosts a subclass's
 * game, then pays out and removes itself. Start holds off through DelayedStart until UiManager is
 * loaded and has a state, then registers with FullScreenWindow, plays bonus music and resets the
 * coin balance, and StartCor places and tweens the window in before AfterShow clears _showing.
 * When play ends a subclass runs EndGame, which puts the final amount into _genericCoinPrize,
 * credits it, shows the big-win summary and calls HideWindow. HideWindow scales the window down,
 * and OnScaledDownComplete then runs _closeCb once and destroys the object.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

public class MiniGameBase : MonoBehaviour , iWindow {
    /// <summary>
    /// Passed to FullScreenWindow.WindowIsShowing in Start when the window registers.
    /// </summary>
    public bool _fadeBackground = true;
    
    public bool _showCongratsDialog = true;
    
    /// <summary>
    /// When true, EndGame pays the coin prize through HandlePrizes after the banner closes; when
    /// false, it adds the credits to the total balance itself while the banner counts up.
    /// </summary>
    public bool _congratsHandlesPrizes = true;

    public string _customCongratsDialogText = string.Empty;
    
    public FCMusicClip _music;

    public bool _scaleTweenIn = true;

    public bool _autoSetPosition = true;

    public Vector3 _bonusObjectCoinPosition;
    
    //flags for keeping status
    public bool _shown;
    /// <summary>
    /// Set by OnScaledDownComplete so the close callback, WindowIsHidden and Destroy happen only
    /// once, even if the scale-down tween completes again.
    /// </summary>
    public bool _done;

    //local references
    public Transform _t;

    public AnimationCurve _flyinCurve;

    public TextBoxProxy _totalCoinsText;
    private Transform _totalCoinsTextT;
    public CreditBalance _totalCoinsCreditBalance;
    
    /// <summary>
    /// Reset to zero in Start; EndGame pays this value when it is positive and otherwise falls back
    /// to the credits shown on _totalCoinsCreditBalance.
    /// </summary>
    public ObscuredDouble _totalWinnings;

    //calculating total
    
    public Vector3 _totalCoinsPosition;
    
    //spawning coins and calculating total
    public AnimationCurve _coinFlyCurve;

    /// <summary>
    /// Carries the final payout: EndGame sets its quantity, type and position before it is given
    /// out or spewed.
    /// </summary>
    public TreasurePrize _genericCoinPrize;

    //top bar
    public tk2dSprite _topBarCoin;

    public string _name;

    /// <summary>
    /// Invoked from OnScaledDownComplete just before the window is destroyed.
    /// </summary>
    public event Action _closeCb;

    /// <summary>
    /// Set in Awake, so it refers to whichever instance woke most recently.
    /// </summary>
    public static MiniGameBase _instanceBase = null;

    /// <summary>
    /// True from Awake until AfterShow runs at the end of the show tween.
    /// </summary>
    public bool _showing = false;


    protected TrackingEventType _miniGameType;
    protected string _trackingName = null;
    protected double _trackingVal1 = 0;
    protected double _trackingVal2 = 0;
    public static bool _blockMinigame = false;

    public tk2dSprite _customCongratsDialogArt;
    public bool _showBigTextBanner;
    /// <summary>
    /// Stops Start from launching a second DelayedStart while one is still waiting; DelayedStart
    /// clears it before calling Start again.
    /// </summary>
    protected bool _delayedStart = false;
    [HideInInspector]
    public bool _endingGame = false;

    public static event Action<int> _onBonusGamesPlayedIncremented = null;
    /// <summary>
    /// Subscribes cb to _onBonusGamesPlayedIncremented, or unsubscribes it when removeCallback is
    /// true.
    /// </summary>
    public static void AddOnBonusGamesPlayedCb(Action<int> cb, bool removeCallback=false) {
        if (removeCallback) {
            _onBonusGamesPlayedIncremented -= cb;
        }
        else {
            _onBonusGamesPlayedIncremented += cb;
        }
    }

	/// <summary>
	/// Caches the transform and the coin text's starting world position and resets the status
	/// flags; subclasses that override it must call base.Awake.
	/// </summary>
	protected virtual void Awake() {
        FC.Debug.Log("MiniGameBase: Awake");
        _instanceBase = this;
        _t = transform;
        if (_totalCoinsText != null) {
            _totalCoinsTextT = _totalCoinsText.transform;
            _totalCoinsPosition = _totalCoinsTextT.position;
        }

        _showing = true;
        _shown = false;
        _done = false;
        _delayedStart = false;
    }

    public bool Shown() {
        return _shown;
    }

    protected virtual void Start () {
        // If the UI is not loaded or has no state yet, Start defers to DelayedStart and returns;
        // the later call runs with _delayedStart false, so it defers again if the state is still
        // None.
        if(!_delayedStart && (UiManager.instance._state == UiState.None || !UiManager.instance._loaded)) {
            _delayedStart = true;
            StartCoroutine(DelayedStart());
            return;
        }
        FC.Debug.Log("MiniGameBase: Start");
        FullScreenWindow.WindowIsShowing(this, _fadeBackground);
        _shown = true;
        _showing = true;
        MusicController.instance.PlayBonusMusic(_music);

        if (_totalCoinsCreditBalance != null) {
            _totalCoinsCreditBalance._uiUpdateTime = 0.1f;
            _totalCoinsCreditBalance.Reset();
        }

        // Clears winnings from any earlier run before the game starts counting.
        _totalWinnings = 0;


        StartCoroutine(StartCor());
    }

    private IEnumerator StartCor() {
        if(_autoSetPosition) {
            // Keeps the window out of view for one frame, then plays the slide-in sound if its
            // clip is set and centers the window at x 512 and half of FlexibleUICamera.height.
            _t.position = new Vector3(9999, 9999, _t.position.z);
            yield return 1;
            {
                FCSoundClip slideSfx = (FCSoundClip)AudioPlayer.instance._globalAudio._menuSlideOpenIn;
                if (slideSfx != null) {
                    if (slideSfx._audioClip != null) {
                        AudioPlayer.instance.PlaySoundEffect(slideSfx);
                    }
                }
            }

            _t.position = new Vector3(512, FlexibleUICamera.height * 0.5f, _t.position.z);
        }
        if (_scaleTweenIn) {
            // The getter always returns (0, 1, 1), so the tween widens the window from zero width
            // to full scale over 0.5 s no matter its current scale, and then calls AfterShow.
            DOTween.To(
                () => {
                    return new Vector3(0.0f, 1.0f, 1.0f);
                },
                (value) => {
                    _t.localScale = value;
                },
                new Vector3(1.0f, 1.0f, 1.0f),
                0.5f).OnComplete(AfterShow);
        }
        else {
            AfterShow();
        }
    }

    protected virtual void AfterShow() {
        _showing = false;
    }

    IEnumerator DelayedStart() {
        // Waits a frame at a time until UiManager is loaded, then hides the lobby and loads the
        // first configured theme's slot machine before retrying Start half a second later.
        while (!UiManager.instance._loaded) {
            yield return 1;
        }
        UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0]);
        yield return new WaitForSeconds(0.5f);
        _delayedStart = false;
        Start();
    }
    
    /// <summary>
    /// Base step: if a big-win banner is blocking flow, it acts as a click on that banner;
    /// subclasses override this to move their own game forward.
    /// </summary>
    protected virtual bool Advance() {
        if (BigWinText.instance != null && BigWinText.instance._isBlockingFlow) {
            BigWinText.instance.CustomBigWinOnClick();
        }        

        return true;
    }

    /// <summary>
    /// Hiding only advances the game through Advance; the window itself closes through HideWindow.
    /// </summary>
    public void Hide() {
        if (!_shown) {
            return;
        }

        Advance();
    }

    public void HideImmediately() {
        Hide();
    }

    /// <summary>
    /// Clears _shown first so later calls return early, and destroys every child collider so the
    /// closing window takes no more clicks.
    /// </summary>
    public void HideWindow() {
        if (!_shown) {
            return;
        }
        _shown = false;

        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach (Collider col in colliders) {
            Destroy(col);
        }

        FullScreenWindow.WindowIsHiding(this);

        {
            FCSoundClip slideSfx = (FCSoundClip)AudioPlayer.instance._globalAudio._menuSlideClosedOut;
            if (slideSfx != null) {
                if (slideSfx._audioClip != null) {
                    AudioPlayer.instance.PlaySoundEffect(slideSfx);
                }
            }
        }
        // Shrinks the width to 0.01 over 0.25 s, starting from the current scale, and then runs
        // OnScaledDownComplete.
        DOTween.To(
            () => {
                return _t.localScale;
            },
            (value) => {
                _t.localScale = value;
            },
            new Vector3(0.01f, 1.0f, 1.0f),
            0.25f).OnComplete(OnScaledDownComplete);
    }

    void OnScaledDownComplete() {
        FC.Debug.Log("MiniGameBase: done hiding. Destroying it now. _done=" + _done);
        if (_done) { return; }

        if (this._closeCb != null) {
            FC.Debug.Log("MiniGameBase: running _closeCb");
            _closeCb();
        }
        _done = true;


        FullScreenWindow.WindowIsHidden(this);

        Destroy(gameObject);
    }

    public virtual void SetBlackStatus(bool status) {
        if (status) {
            UiManager.instance.SetBlackStatus(true, true, 1.0f, 0.0f, 0.8f);
        }
        else {
            UiManager.instance.SetBlackStatus(false, true, 1.0f, 0.0f, 0.8f);
        }
    }

    public bool StillShowTopBar() {
        return false;
    }

    public bool CanCloseFromBlackClick() {
        return false;
    }

    /// <summary>
    /// Resets the global physics settings and asks UiManager to apply its own before the payout
    /// starts. With _totalWinnings at 0 and the credit balance showing 500, the amount paid is 500;
    /// with neither present it is 0.
    /// </summary>
    protected IEnumerator EndGame(float delay, bool addCoinsToBank = true, Action afterDelayCb = null) {
        if (_endingGame) { yield break; };
        Physics.bounceThreshold = 2.0f;
        Physics.sleepThreshold = 0.15f;
        Physics.solverIterationCount = 6;
        Physics.gravity = new Vector3(0, -9.81f, 0.0f);
        UiManager.instance.SetPhysicsSettings();
        _endingGame = true;
        double amount = _totalWinnings > 0 ? (double)_totalWinnings : (_totalCoinsCreditBalance != null ? _totalCoinsCreditBalance.GetCredits() : 0);
        _genericCoinPrize.SetQuantity(amount, addCoinsToBank);
        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }
        if (afterDelayCb != null) {
            afterDelayCb();
        }
        // Outside free spins, the prize later syncs both model and view. During free spins, the
        // model is updated here by adding to the free-spin payout and, unless tournament points
        // are in use, to the credits, so later only the view syncs.
        SyncType syncType = SyncType.ModelView;
        if (SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins) {
            SlotMachine.instance._model._freeSpinPayout += _genericCoinPrize._quantity;
            syncType = SyncType.View;
            if (!TournamentDataManager.instance.GuamStyleTournamentPoints()) {
                Brain.instance._credits.AddCredits(_genericCoinPrize._quantity, false, CreditBalanceModel.Giver.SlotMachineWin);
            }
        }

        // In tournament-points mode the prize is not changed into coins or added to
        // _bonusGameWinnings; HandlePrizes spews it as points instead.
        if (!TournamentDataManager.instance.GuamStyleTournamentPoints()) {
            _genericCoinPrize._type = TreasurePrizeType.CoinVariableAmount;
            if (UiManager.instance != null && UiManager.instance._slotMachineUi != null && UiManager.instance._slotMachineUi._spinButtonCanvas != null) {
                _genericCoinPrize.transform.position = UiManager.instance._slotMachineUi._spinButtonCanvas.transform.position;
            }
            // Added to, not set: a selector ends after the game that it started, with no prize of its own.
            SlotMachine.instance._bonusGameWinnings += _genericCoinPrize._quantity;
        }
        //fire an event so that info gets written into trigger
        if (SlotMachine.instance.OnEndMinigame != null) {            
            SlotMachine.instance.OnEndMinigame(this, _genericCoinPrize);
        }
        // The banner path shows a summary with the rounded prize, so 1234.6 is shown and counted
        // as 1235.
        if(_showCongratsDialog) {
            if(_showBigTextBanner) {
                SpinResultSummary summary = new SpinResultSummary();
                summary._totalPayout = Math.Round(_genericCoinPrize._quantity);
                BigWinText bigWinBanner = BigWinText.instance;
                bigWinBanner.ShowFreeSpinsSummary(summary);
                if(!_congratsHandlesPrizes) {                    
                    float countUpTime = CreditBalance.AnimationTimeForWinAmountSpew(summary._totalPayout);
                    CreditBalance.instanceTotalCredits.AddCredits((double)summary._totalPayout, timeOverride:countUpTime, giver:CreditBalanceModel.Giver.SlotMachineWin);
                }
                // Yields each frame while the banner blocks flow, and stops the coin spew loop
                // whenever the banner reports it was interrupted.
                while (bigWinBanner._isBlockingFlow) {
                    if (bigWinBanner._interrupted) {
                        SpewManager.instance.StopCoinsLoop();
                    }
                    yield return 1;
                }

                if (_congratsHandlesPrizes) {
                    HandlePrizes(syncType);
                }
                CongratsScreenBeforeCloseCb();
            }
            else {
                FC.Debug.LogError("some how got into a legacy code path for congrats screen");
            }
        }
        else {
            // With no congrats dialog the window closes directly and no prize hand-off happens
            // here.
            HideWindow();
        }

        // The played-games counter goes up after the banner wait, whether or not a dialog was
        // shown.
        DataPersister.instance._data.bonusGamesPlayed += 1;
        Brain.instance._slotMachineModel.OnBonusGamePlayed(DataPersister.instance._data.bonusGamesPlayed);

        // Points count only when the spin carries a tournament key that is still valid. For
        // example, a 1000-coin prize with a point ratio of 0.5 gives 500 points; in
        // tournament-points mode the raw 1000 is used.
        double tournamentPoints = 0;
        SpinResultSummary spinSummary = Brain.instance._slotMachineModel._currentSpinResultSummary;
        if (spinSummary != null && spinSummary._tournamentKey.IsNotEmpty() && TournamentDataManager.instance.IsTournamentKeyStillValid(spinSummary._tournamentKey)) {
            tournamentPoints =  _genericCoinPrize._quantity;
            if (!TournamentDataManager.instance.GuamStyleTournamentPoints()) {
                tournamentPoints *= TournamentDataManager.instance.GetTournamentPointRatio();
            }
        }
        // Falls back to the GameObject name when no tracking name was set.
        if (_trackingName.IsEmpty()) {
            _trackingName = gameObject.name;
        }
        // A feature-win event is recorded only outside free spins, with the coin source set to 0
        // in tournament-points mode.
        if (!Brain.instance._slotMachineModel._isFreeSpinningOrWonFreeSpins) { 
            SlotMachine.instance._spinTracking.AddFeatureWin(new TrackingEvent(
                TrackingEventCategory.play,
                TrackingEventType.feature_win) {
                    feature = _trackingName,
                    val = _trackingVal1,
                    val2 = _trackingVal2,
                    coin_source = TournamentDataManager.instance.GuamStyleTournamentPoints() ? 0 : (ulong)_genericCoinPrize._quantity,
                    tournament_gems_source = (ulong)tournamentPoints
                });
        }

        FC.Debug.Log("_genericCoinPrize._quantity = " + _genericCoinPrize._quantity);        

        // The coroutine ends 1.6 s after the tracking event is recorded.
        yield return new WaitForSeconds(1.6f);
    }

    /// <summary>
    /// Gives the coin prize in normal play; in tournament-points mode it spews points to the
    /// free-spin balance during free spins, or to the default target otherwise.
    /// </summary>
    protected void HandlePrizes(SyncType syncType) {
        if (!TournamentDataManager.instance.GuamStyleTournamentPoints()) {
            _genericCoinPrize.GivePrize(null, syncType, CreditBalanceModel.Giver.SlotMachineWin, false, true);
        }
        else if (SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins) {
            SpewManager.instance.SpewTournamentPoints(_genericCoinPrize._quantity, 0.6f, _genericCoinPrize.transform, CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin, 0f, false, "<sprite=0>");
        }
        else {
            SpewManager.instance.SpewTournamentPoints(_genericCoinPrize._quantity, 0.6f, _genericCoinPrize.transform);
            // Points are added to the tournament model only when syncType includes the Model flag.
            if ((syncType & SyncType.Model) != 0) {
                TournamentDataManager.instance.AddPointsToModel(_genericCoinPrize._quantity);
            }
        }
    }

    /// <summary>
    /// Restores the music saved before the bonus, then starts closing the window.
    /// </summary>
    private void CongratsScreenBeforeCloseCb() {
        MusicController.instance.PlaySavedMusic();
        HideWindow();
    }

    /// <summary>
    /// Logs an error and does not keep cb; the _closeCb event is the hook that runs on close.
    /// </summary>
    public void AddOnCloseCallback(Action cb) {
        FC.Debug.LogError("AddOnCloseCallback: not supported");
    }

    public bool IsBlackEnabled() {
        return true;
    }

    public void LostFocus() {

    }

    public void GainedFocus() {

    }

    public virtual bool HasCustomPendingSkuMessage() {
        return false;
    }
}
