using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using TMPro;
using Facebook.Unity;
using FC;

/// <summary>
/// A timed play of coins.
/// </summary>
public class Bonus : MonoBehaviour
{
    private PersistedData _pd;

    #region Events
    /// <summary>
    /// An event that fires off when the bonus is collected.
    /// </summary>
    public event System.Action _onBonusCollected;

    /// <summary>
    /// An event that fires off when the bonus is ready.
    /// </summary>
	public event System.Action _onBonusReady;
    #endregion Events

    #region Public Variables

    /// <summary>
    /// The button to use when the bonus is ready to collect.
    /// </summary>
	public Button _displayButton;

    /// <summary>
    /// A decoration to display when the bonus is ready to collect.
    /// </summary>
    public GameObject _displayDecoration;

    /// <summary>
    /// The button to use when the bonus is not ready to collect.
    /// </summary>
    public Button _offButton;

    /// <summary>
    /// An object to display when the bonus is not ready.
    /// </summary>
    public GameObject _fbConnectObject;

    /// <summary>
    /// The text that displays the ready/connect prompt.
    /// </summary>
	public TextMeshProUGUI _displayText;

    /// <summary>
    /// The text that displays the time till the bonus is ready.
    /// </summary>
	public TextMeshProUGUI _timerText;

    /// <summary>
    /// The coin source to pull coins from when the bonus is collected.
    /// </summary>
	public GameObject _coinSource;

    /// <summary>
    /// A flag to hide the button background.
    /// </summary>
    public bool _hideButtonBackground;

    /// <summary>
    /// A reference the the review button prefab. 
    /// </summary>
    public ReviewButtonLobby _reviewButtonLobby;

    /// <summary>
    /// A background image to display for the bonus.
    /// </summary>
    public GameObject _background;

    /// <summary>
    /// A flag to hide the background during the ready state.
    /// </summary>
    public bool _hideBackgroundInReadyState;

    /// <summary>
    /// A sprite to display to the player.
    /// </summary>
    public GameObject _coinSprite;
    #endregion Public Variables

    #region Protected Variables
    /// <summary>
    /// The model associated with this bonus.
    /// </summary>
    protected BonusModel _bonusModel;

    /// <summary>
    /// A flag to check if the bonus is being collected. 
    /// </summary>
    protected bool _isCollectingBonus = false;

    /// <summary>
    /// A flag to check if the previous state was bonus ready.
    /// </summary>
    protected bool _wasBonusReady = false;

    /// <summary>
    /// The previous timestamp for update.
    /// </summary>
    protected uint _prevUpdateSec = 0;

    /// <summary>
    /// A clock to track the amount of time to display a connect FB buton;
    /// </summary>
    protected uint _fbToggleClock = 0;

    /// <summary>
    /// A flag to check if the bonus is being shown.
    /// </summary>
    [HideInInspector]
    public bool _showingBonus = false;
    #endregion Protected Variables

    #region Private Variables
    /// <summary>
    /// How long to show the time until bonus versus the FB button.
    /// </summary>
    private float _fbToggleTime = 5f; //How long to show the time until bonus versus the FB button;
    #endregion Private Variables

    #region Global Variables
    /// <summary>
    /// The text to display to the user when the bonus is ready.
    /// </summary>
	public string _bonusReadyText = "READY!";

    /// <summary>
    /// A current instance of this object. 
    /// </summary>
    public static Bonus instance = null;

    /// <summary>
    /// A flag to check if the bonus is being collected.
    /// </summary>
    public bool _CollectingBonus { get { return _isCollectingBonus; } }

    /// <summary>
    /// The next time to collect the bonus.
    /// </summary>
    public DateTime _NextCollectionTime 
    {
        get
        {
            // Stored value is converted to UTC so it compares directly against server UTC time in
            // the ready check and the countdown.
            return _pd.bct.ToUniversalTime();
        }

        set
        {
            _pd.bct = value;
        }
    }

    /// <summary>
    /// A flag to check if the current time is the same or after the next collect time.
    /// </summary>
    public bool _IsBonusReady 
    {
        get
        {
            // Never ready until both tuning data and server time have arrived, so a bonus cannot
            // be claimed against the local clock or missing payout values.
            if (!TuningDataManager.instance._tuningDataDownloaded || !ServerTimeManager.instance._hasServerTime)
                return false;

            return ServerTimeManager.instance.GetServerTimeUtcNow() >= _NextCollectionTime;
        }
    }

    /// <summary>
    /// A flag to check if the current state is in the bonus ready state and the fb connect state.
    /// </summary>
    public bool _ShowingFBConnect
    {
        // True only while the bonus is ready and the connect phase of the toggle cycle is active.
        get
        {
            if (!_IsBonusReady)
                return false;
            if (!_IsFBToggleState)
                return false;

            return true;
        }
    }

    /// <summary>
    /// A flag to check if the current state is in the FB toggle state.
    /// </summary>
    public bool _IsFBToggleState
    {
        get
        {
            // With no connect object assigned, the toggle never enters the connect phase.
            if (_fbConnectObject == null)
                return false;

            //Don't show the FB connect if we're already connected; make sure it's not showing
            if (FB.IsLoggedIn)
                return false;

            //A little pause on startup to get FBManager running, otherwise we'll get a blank view
            if (Time.timeSinceLevelLoad <= _fbToggleTime)
                return false;

            //Check if we're showing the FB state or not
            if (_fbToggleClock < _fbToggleTime)
                return false;

            return true;
        }
    }

    /// <summary>
    /// A flat to check if the review button should be shown.
    /// </summary>
    public bool ShouldShowReviewButton 
    {
        get
        {
            if (!_reviewButtonLobby.ShouldShowButton())
                return false;

            // The review prompt appears only after at least _fbToggleTime seconds of the cooldown
            // have passed. With a 3600 s bonus time and a 5 s toggle, it can show once 3595 s or
            // fewer remain.
            return SecondsUntilNextBonus() <= (int)BonusModel.GetBonusTime(Brain.instance) - _fbToggleTime;
        }
    }

    /// <summary>
    /// A flag to check if the current state is in the off state.
    /// </summary>
    public bool _IsOffToggleState
    {
        // This is not the exact inverse of _IsFBToggleState, because it does not check
        // _fbConnectObject for null.
        get
        {
            //Don't show the FB connect if we're already connected; make sure it's not showing
            if (FB.IsLoggedIn)
                return true;

            //A little pause on startup to get FBManager running, otherwise we'll get a blank view
            if (Time.timeSinceLevelLoad <= _fbToggleTime)
                return true;
            
            //Check if we're showing the FB state or not
            if (_fbToggleClock >= _fbToggleTime)
                return false;

            return true;
        }
    }

    /// <summary>
    /// A flag to check if the chest timer has time left
    /// </summary>
    public bool _BonusChestTimerStillHasTimeLeft
    {
        get
        {
            return !_IsBonusReady;
        }
    }
    #endregion Global Variables

    #region Unity Standard Methods

    /// <summary>
    /// Verify we had an input.
    /// Initialize variables.
    /// Catch loading events.
    /// </summary>
    void Awake()
    {
        if (_displayButton == null)
            FC.Debug.LogError("[TimedBonusController] Must have a display button reference");

        if (_offButton == null)
            FC.Debug.LogError("[TimedBonusController] Must have an off button reference");

        if (_displayText == null)
            FC.Debug.LogError("[TimedBonusController] Must have a text reference");

        // The model is shared through Brain so other systems read the same instance.
        _bonusModel = new BonusModel(Brain.instance);
        Brain.instance._bonusModel = _bonusModel;

        // The last Bonus to wake becomes the static instance.
        instance = this;

        // _pd is only assigned once persisted data has loaded. The server-time callback is
        // registered inside it so that _pd is never null when bct is read there.
        DataPersister.instance.AddOnDataLoadedCallback(delegate (PersistedData pd)
        {
            _pd = pd;

            ServerTimeManager.instance.AddOnSetServerTimeCb(delegate ()
            {
                // This only applies to a first session with no saved time, which gets a first
                // bonus 15 minutes after server time is known. Saved times are left untouched.
                if (!_pd.bct.IsSet())
                {
                    _pd.bct = ServerTimeManager.instance.GetServerTimeUtcNow().AddMinutes(15);
                }
            });
        });
    }
    #endregion Unity Standard Methods

    #region Public Methods
    /// <summary>
    /// Update the current state and show the bonus if ready.
    /// </summary>
    public void BUpdate()
    {
        // Runs at most once per whole second of unscaled time, since the cast truncates. Each pass
        // that gets through is therefore one tick of _fbToggleClock. It also skips entirely until
        // tuning data is downloaded.
        if (_prevUpdateSec >= (uint)Time.unscaledTime || !TuningDataManager.instance._tuningDataDownloaded)
            return;

        _prevUpdateSec = (uint)Time.unscaledTime;

		if (_IsBonusReady)
        {
            // The ready event fires only on the transition from not-ready to ready, not on every
            // tick.
            if (!_wasBonusReady && _onBonusReady != null)
            {                
                _onBonusReady();

                //Start over again
                _fbToggleClock = 0;
            }

            if (_hideBackgroundInReadyState && _background != null)
                _background.SetActive(false);

            _displayButton.gameObject.SetActive(true);
            _displayButton.interactable = true;
            _displayButton.targetGraphic.gameObject.SetActive(true);

            //Hide the off button
            _offButton.gameObject.SetActive(false);
            _offButton.targetGraphic.gameObject.SetActive(false);

            //Hide the FB object
            if (_fbConnectObject != null)
                _fbConnectObject.gameObject.SetActive(false);

            //Hide the Review button
            if (_reviewButtonLobby != null)
                _reviewButtonLobby.gameObject.SetActive(false);

            //Show the collect text, but for only one look per bonus collection
            if (!_showingBonus)
                _timerText.gameObject.SetActive(false);

            _displayText.gameObject.SetActive(true);
            _displayText.text = _bonusReadyText;
            _wasBonusReady = true;

            //Show the coins in decoration
            if (_displayDecoration != null)
                _displayDecoration.SetActive(true);

            if (_coinSprite != null)
                _coinSprite.SetActive(false);
        }
        else
        {
            if (_hideBackgroundInReadyState && _background != null)
                _background.SetActive(true);

            // The display button stays active but is not interactable. UpdateOffToggleState then
            // decides whether it is shown at all.
            _displayButton.interactable = false;

            //Show the off button
            _offButton.gameObject.SetActive(true);
            _offButton.targetGraphic.gameObject.SetActive(true);

            //Hide coins in decoration
            if (_displayDecoration != null)
                _displayDecoration.SetActive(false);

            if (_coinSprite != null)
                _coinSprite.SetActive(true);

            //Update counter
            if (!_wasBonusReady)
            {
                // The counter only advances while the bonus was not ready on the previous tick.
                // With _fbToggleTime = 5 it cycles 0..10 and then wraps: values 0-4 give the timer
                // (5 s) and values 5-10 give the connect phase (6 s).
                if (++_fbToggleClock > 2 * _fbToggleTime)
                    _fbToggleClock = 0;
            }


            //Update state
            _wasBonusReady = false;

            //Update off toggle state
            UpdateOffToggleState();
        }
    }

    /// <summary>
    /// Clicked the facebook button.
    /// </summary>
    public void ClickedFacebookButton()
    {        
        LobbyBottomBar.instance.ConnectToFB("bottom bar");
    }
    #endregion Public Methods

    #region Protected Methods

    /// <summary>
    /// Update the off toggle state to show what is necessary (off button, facebook button, or timer).
    /// </summary>
    protected void UpdateOffToggleState()
    {
        // The connect and review prompts both replace the timer, the off button, the display
        // button and the coin sprite.
        bool showFB = (_IsFBToggleState && _fbConnectObject != null);
        bool showReview = (_reviewButtonLobby != null && ShouldShowReviewButton);
        bool showFormat = showFB || showReview;

        // The timer text is only refreshed when no prompt covers it.
        if (!showFormat)
            UpdateOffTimeFormat();

        // Update FB Button
        if (_fbConnectObject != null)
            _fbConnectObject.SetActive(showFB);

        // Review Button
        if (_reviewButtonLobby != null)
            _reviewButtonLobby.gameObject.SetActive(showReview);

        // Off Button
        if (_offButton != null)
        {
            _offButton.gameObject.SetActive(!showFormat);
            _offButton.targetGraphic.gameObject.SetActive(!showFormat);
        }

        // Display Button
        if (_displayButton != null)
            _displayButton.gameObject.SetActive(!showFormat);

        if (_coinSprite != null)
            _coinSprite.SetActive(!showFormat);
    }

    /// <summary>
    /// Update the off time format.
    /// </summary>
    protected void UpdateOffTimeFormat()
    {
        // Show timer instead of formatt (time to cash in) when it's NOT available
        _displayText.gameObject.SetActive(false);

        //Only show the timer if we're not showing the bonus form
        if(!_showingBonus)
            _timerText.gameObject.SetActive(true);

        //Dealing with 9-slice
        if (_hideButtonBackground && _displayButton != null)
            _displayButton.targetGraphic.gameObject.SetActive(false);

        //Time until bonus format
        if (!_showingBonus)
        {
            TimeSpan timelinesUntilBonus = TimeToNextBonus();
            // This clamps the display at 00:00:00 when the next collection time has already passed
            // but the ready state has not yet been processed.
            if (timelinesUntilBonus.TotalMilliseconds < 0)
            {
                timelinesUntilBonus = TimeSpan.Zero;
            }

            // Days are only shown when at least one full day remains. Otherwise the format is
            // HH:MM:SS, for example 01:02:03.
            if (timelinesUntilBonus.Days > 0)
            {
                _timerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", timelinesUntilBonus.Days, timelinesUntilBonus.Hours, timelinesUntilBonus.Minutes, timelinesUntilBonus.Seconds);
            }
            else
            {
                _timerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timelinesUntilBonus.Hours, timelinesUntilBonus.Minutes, timelinesUntilBonus.Seconds);
            }
        }
    }
    #endregion Protected Methods

    #region Daily Bonus Chest Methods
    /// <summary>
    /// Occurs when we click on the ON button and open the bonus chest.
    /// </summary>
	public void ButtonClicked_On()
	{
        GetBonus();
    }

    /// <summary>
    /// Occurs when we click on the OFF button and show the timer, or FB.
    /// </summary>
    public void ButtonClicked_Off()
	{
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);

        //Don't show the Store if we're in the FB state
        if (_IsFBToggleState)
            return;

        UiManager.instance.ShowIAPScreen(transform);
        // The referrer is set after the screen is requested.
        IAPScreen._refer = "collect_hourly_bonus";
    }

    /// <summary>
    /// Get the amount of seconds until the next bonus is ready.
    /// </summary>
    public int SecondsUntilNextBonus()
    {
        // Rounds to the nearest whole second. The result is negative once the collection time has
        // passed.
        return Mathf.RoundToInt((float)(_NextCollectionTime.Subtract(ServerTimeManager.instance.GetServerTimeUtcNow()).TotalSeconds));
    }

    /// <summary>
    /// Get the time span until the next bonus is ready.
    /// </summary>
    public TimeSpan TimeToNextBonus()
    {
        return _NextCollectionTime - ServerTimeManager.instance.GetServerTimeUtcNow();
    }

    /// <summary>
    /// Collect the bonus and show the fun-filled effects!
    /// </summary>
    /// <returns>bool - is ready</returns>
    public bool GetBonus()
    {
        return GetBonus(_coinSource.transform, CoinSpewType.Normal);
    }

    /// <summary>
    /// Collect the bonus and show the fun-filled effects!
    /// </summary>
    /// <param name="_effectSpawnLoc">where to start the SPEW</param>        
    /// <param name="_spewType">Type of SPEWING</param>
    /// <param name="onSpewFinish"></param>
    /// <returns>bool - is ready</returns>
    public bool GetBonus(Transform _effectSpawnLoc, CoinSpewType _spewType, Action onSpewFinish = null)
    {
        // _isCollectingBonus blocks a second claim until GetBonus_Complete runs two seconds later,
        // even though the next collection time has already moved.
        if (_IsBonusReady && !_isCollectingBonus)
        {
            FC.Debug.Log("GetBonus - opening chest!");
            _isCollectingBonus = true;

            float amount = 0f;
            var skuLevel = TuningDataManager._data;
            float baseAmount = (float)skuLevel.hourlyBase;

            // The returning bonus is stored as the extra amount over base. With base 1000 and
            // multiplier 1.5 it is 500; a multiplier of 1 adds nothing.
            float returningMultiplier = 0f;
            if (DataPersister.instance._data.daysPlayedInARow > 0)
            {
                returningMultiplier = baseAmount * ((float)skuLevel.hourlyReturningMultiplier - 1f);
            }

            // The VIP bonus is likewise stored as extra only. With base 1000, returning 500 and a
            // gift multiplier of 2, it is (1500 * 2) - 1000 - 500 = 1500, for a total of 3000.
            float bonusMultiplier = 0f;
            if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
            {
                bonusMultiplier = (baseAmount + returningMultiplier) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
                bonusMultiplier -= baseAmount;
                bonusMultiplier -= returningMultiplier;
            }

            amount = baseAmount + bonusMultiplier + returningMultiplier;

            // Start our bonus
            if (GameSettings.instance._isClassic && gameObject != null && gameObject.activeInHierarchy)
                StartCoroutine(ShowBonusCor(amount, 5f));

            // Set next collection time
            var now = ServerTimeManager.instance.GetServerTimeUtcNow();
            // The next time is measured from the claim moment, not from the previous due time, so
            // any time the bonus sat unclaimed is not carried over.
            _NextCollectionTime = now.AddSeconds(BonusModel.GetBonusTime(Brain.instance));
            _pd.bcct = ServerTimeManager.instance.GetServerTimeUtcNow();

            // Track our Tracking engine
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.hourly_bonus)
            {
                coin_source = (ulong)amount
            });

            // Classic + SDK follows classic rules as initial coins are loaded via JSON
            if (GameSettings.instance._isClassic)
            {
                // One fifth of the amount is passed as the coin spew value, for example 600 for a
                // 3000 claim.
                var skipCoinSpew = amount / 5f;

                Brain.instance._credits.AddCredits(amount, true, CreditBalanceModel.Giver.Other, skipCoinSpew, true);
            }
            else // Else, wait until the animation starts to give the player coins
            {
                // In this mode the spew loop is given the amount separately from the credit add.
                Brain.instance._credits.AddCredits(amount, false, CreditBalanceModel.Giver.SlotMachineWin, 0d, false);
                SpewManager.instance.SpewCoinsLoop(2, _effectSpawnLoc, new Vector3(0, 0, -500), CreditBalance.instanceTotalCredits, default(Vector3), amount);
            }

            // Post-spew callbacks
            HelperMethods.CallAfterDelay((Action)GetBonus_Complete + onSpewFinish, 2.0f);

            // Show our win amount
            if (RegularWinMessages.instance != null)
                RegularWinMessages.instance.ShowWinAmount(amount, _effectSpawnLoc.position + new Vector3(0, 160, 0));

            // Save our data
            DataPersister.instance.SaveData(force: true);

            if (_hideBackgroundInReadyState && _background != null)
                _background.SetActive(true);

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Run the bonus
    /// </summary>
    /// <param name="amount">amount to translate to</param>
    /// <param name="steps">amount of steps in the count</param>
    /// <returns></returns>
    private IEnumerator ShowBonusCor(float amount, float steps)
    {
        // While _showingBonus is set, BUpdate and UpdateOffTimeFormat leave the timer text to this
        // coroutine.
        _showingBonus = true;
        _displayButton.gameObject.SetActive(false);
        _timerText.gameObject.SetActive(true);

        if (GameSettings.instance._isClassic)
        {
            // Steps of 1/5 count 0%, 20% … 100%, each held for one coin-sound length.
            // Floating-point accumulation may stop short of 1, so the exact amount is written
            // afterwards.
            for (float i = 0f; i <= 1; i += 1f / steps)
            {
                _timerText.text = (amount * i).ToString("N0");
                yield return new WaitForSeconds(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH);
            }

            _timerText.text = amount.ToString("N0");
            yield return new WaitForSeconds(1.5f);
        }
        else
        {
            _timerText.text = amount.ToString("N0");

            // The text blinks off and on once per step, one second each, so 5 steps take 5
            // seconds.
            for (int i = 0; i < steps; i++)
            {
                yield return new WaitForSeconds(0.5f);
                _timerText.gameObject.SetActive(false);

                yield return new WaitForSeconds(0.5f);
                _timerText.gameObject.SetActive(true);
            }
        }

        _showingBonus = false;
    }

    /// <summary>
    /// Occurs when the collection of the bonus completes.
    /// </summary>
    protected void GetBonus_Complete()
    {
        if (_onBonusCollected != null)
            _onBonusCollected();

        // The flag is cleared after listeners run, so a claim attempted from a listener is still
        // refused.
        _isCollectingBonus = false;
    }
    #endregion
}
