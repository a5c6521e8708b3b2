/*
 * Shows one full-screen dialog for each group of states: cloud save sync, tuning data download, no
 * internet, and generic error or info. The live window for each group sits in a static slot, so
 * repeated calls reuse it. ShowDialog finds the slot through GetInstance, or instantiates the
 * prefab from Resources when the slot is empty. SetDialogState then registers the window, resets
 * the buttons, fills the texts for the state and logs an opened tracking event. Update fills the
 * progress bar over TIMEOUT_TIME and then reveals the buttons and error text; it also closes the
 * tuning dialog once data is ready and polls the connection in NoInternet. Button handlers run
 * their callback, mark the dialog ready to close and hide it; OnDestroy clears the slot and logs
 * how long the dialog was open.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

// only one dialog at a time plzz
public class DownloadingAndErrorDialog : FullScreenWindow
{
    /// <summary>
    /// Length of the progress bar fill; when it is reached, Update swaps the bar for the buttons
    /// and an error text.
    /// </summary>
    private const float TIMEOUT_TIME = 30.0f;
    /// <summary>
    /// Default labels for the two buttons, used by SetDialogState when no texts are passed.
    /// </summary>
    private const string buttonLeftText = "Get Help";
    private const string buttonRightText = "Retry";

    /// <summary>
    /// States share four instance slots: both save states use one slot, NoInternet and
    /// DownloadingTuningData each have their own, and Info and both generic error states use the
    /// generic slot. None is only the value before SetDialogState runs.
    /// </summary>
    public enum DialogState
    {
        None,
        Info,
        GenericErrorTwoButtons,

        GenericError,
        DownloadingTuningData,
        DownloadedSaveReadyToLoad,
        DownloadingSaveReloadAutomatically,
        NoInternet
    }

    /// <summary>
    /// One live dialog per slot. SetDialogState fills the slot for its state and OnDestroy clears
    /// it, so a later ShowDialog for a state in the same slot reuses that window.
    /// </summary>
    public static DownloadingAndErrorDialog instanceSave;
    public static DownloadingAndErrorDialog instanceNoInternet;
    public static DownloadingAndErrorDialog instanceGeneric;
    public static DownloadingAndErrorDialog instanceTuning;

    /// <summary>
    /// Time.time when the current state was last set; the progress bar fill and the duration in the
    /// closed event are measured from it.
    /// </summary>
    private float         _dialogStartedTime;
    /// <summary>
    /// Next Time.time at which NoInternet asks RemoteSaves to check the connection; it starts at
    /// zero, so the first check runs on the first Update in that state.
    /// </summary>
    private float         _nextCheckTime;
    /// <summary>
    /// Set by the button handlers just before Hide; Advance returns its negation once the dialog is
    /// not in a transition and not Info.
    /// </summary>
    private bool          _readyToClose;
    private DialogState   _dialogState;
    /// <summary>
    /// Diagnostic text sent with the tracking events and the feedback request; SetError never puts
    /// it in the visible error text.
    /// </summary>
    private string        _internalError;
    /// <summary>
    /// Message kept by SetError; on timeout, SetErrorState shows it again for the generic states.
    /// </summary>
    private string        _errorMsg;
    private Action        _onTwoButtonPressed1;
    private Action        _onTwoButtonPressed2;
    /// <summary>
    /// One-button callback. Handlers clear it after running it, and Hide runs it if it is still
    /// set, so it fires at most once per SetDialogState.
    /// </summary>
    public  Action        _onOneButtonPressed;

    public TextBoxProxy   _title;
    public TextBoxProxy   _mainText;
    public GameObject     _twoButtons;
    public GameObject     _oneButtons;
    public GameObject     _allButtons;
    public Image          _progressBar;
    public TextBoxProxy   _errorText;
    public TextBoxProxy   _oneButtonText;
    public TextBoxProxy   _twoButtonText1;
    public TextBoxProxy   _twoButtonText2;
    public Color          _defaultTextColor;
    public Color          _disabledTextColor;

    public float          _defaultWidth = 194.0f;
    public float          _longWidth = 310.0f;
    public float          _default2ButtonX;
    public float          _rightDefaultX = 130.0f;
    public float          _rightLongX = 140.0f;
    public float          _long2ButtonX = 24.0f;

    /// <summary>
    /// Maps a state to its slot; a state not listed, such as None, falls back to the generic
    /// instance.
    /// </summary>
    public static DownloadingAndErrorDialog GetInstance(DownloadingAndErrorDialog.DialogState dialogState)
    {
        switch (dialogState)
        {
            case DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad:
            case DownloadingAndErrorDialog.DialogState.DownloadingSaveReloadAutomatically:
                return instanceSave;
            case DownloadingAndErrorDialog.DialogState.NoInternet:
                return instanceNoInternet;
            case DownloadingAndErrorDialog.DialogState.DownloadingTuningData:
                return instanceTuning;
            case DownloadingAndErrorDialog.DialogState.Info:
            case DownloadingAndErrorDialog.DialogState.GenericErrorTwoButtons:
            case DownloadingAndErrorDialog.DialogState.GenericError:
                return instanceGeneric;
        }
        return instanceGeneric;
    }

    /// <summary>
    /// Writes the slot for a state. None matches no case, so nothing is stored, and passing null
    /// empties the slot.
    /// </summary>
    public static void SetInstance(DownloadingAndErrorDialog.DialogState dialogState, DownloadingAndErrorDialog instance)
    {
        switch (dialogState)
        {
            case DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad:
            case DownloadingAndErrorDialog.DialogState.DownloadingSaveReloadAutomatically:
                instanceSave = instance;
                break;
            case DownloadingAndErrorDialog.DialogState.NoInternet:
                instanceNoInternet = instance;
                break;
            case DownloadingAndErrorDialog.DialogState.DownloadingTuningData:
                instanceTuning = instance;
                break;
            case DownloadingAndErrorDialog.DialogState.Info:
            case DownloadingAndErrorDialog.DialogState.GenericErrorTwoButtons:
            case DownloadingAndErrorDialog.DialogState.GenericError:
                instanceGeneric = instance;
                break;
        }
    }

    /// <summary>
    /// Starting in None keeps Update's tuning and no-internet checks idle until SetDialogState
    /// assigns a real state.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        _dialogState = DownloadingAndErrorDialog.DialogState.None;
        _dialogStartedTime = Time.time;
    }

    /// <summary>
    /// Stores both strings but shows only the message, with null shown as empty.
    /// </summary>
    internal void SetError(string internalError, string errorMsg)
    {
        _internalError = internalError;
        _errorMsg = errorMsg;

        if (errorMsg == null)
            errorMsg = string.Empty;

        this._errorText.text = errorMsg;
    }

    /// <summary>
    /// Runs when the progress bar times out. Download, sync and no-internet states show a fixed
    /// connection-timeout message, the generic states show the stored message again, and Info and
    /// None show nothing.
    /// </summary>
    private void SetErrorState()
    {
        switch (_dialogState)
        {
            case DialogState.DownloadingTuningData:
            case DialogState.DownloadedSaveReadyToLoad:
            case DialogState.DownloadingSaveReloadAutomatically:
            case DialogState.NoInternet:
                SetError(_internalError, "Error: Server connection timeout. Please connect to the internet.");
                break;
            case DialogState.GenericErrorTwoButtons:
            case DialogState.GenericError:
                SetError(_internalError, _errorMsg);
                break;
            case DialogState.Info:
                // this is no error really
                break;
        }
    }

    /// <summary>
    /// Single entry point: the dialog already in the slot for this state is reused, or the prefab
    /// named in GameSettings is loaded and instantiated; either way SetDialogState does the rest.
    /// </summary>
    public static void ShowDialog(DownloadingAndErrorDialog.DialogState dialogState, string internalError,
                                    Action onOneButtonCb = null, string oneButtonText = null, string genericError = null, string customTitle = null, bool stillShowTopBar = false,
                                    bool closeFromBlack = false,
                                    string twoButtonsText1 = null, string twoButtonsText2 = null, Action onTwoButton1 = null, Action onTwoButton2 = null)
    {
        DownloadingAndErrorDialog instance = DownloadingAndErrorDialog.GetInstance(dialogState);
        if (instance == null)
        {
            // The prefab must carry this component; the new dialog registers itself in its slot
            // inside SetDialogState.
            GameObject prefab = Resources.Load(GameSettings.instance._footprint.downloadingAndError) as GameObject;
            GameObject dialog = GameObject.Instantiate<GameObject>(prefab);
            DownloadingAndErrorDialog dlg = dialog.GetComponent<DownloadingAndErrorDialog>();
            dlg.SetDialogState(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, twoButtonsText1, twoButtonsText2, onTwoButton1, onTwoButton2);
        }
        else
            instance.SetDialogState(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, twoButtonsText1, twoButtonsText2, onTwoButton1, onTwoButton2);
    }

    /// <summary>
    /// Rebuilds the dialog for a state. It registers this instance, restarts the timer and replaces
    /// every callback. DisableAll then hides all buttons and the bar, and only the pieces the state
    /// needs are turned back on.
    /// </summary>
    private void SetDialogState(DownloadingAndErrorDialog.DialogState dialogState, string internalError,
        Action onOneButtonCb = null, string oneButtonText = null, string genericError = null, string customTitle = null, bool stillShowTopBar = false, 
        string twoButtonsText1 = null, string twoButtonsText2 = null, Action onTwoButton1 = null, Action onTwoButton2 = null)
    {
        SetInstance(dialogState, this);
        this._dialogState = dialogState;
        _dialogStartedTime = Time.time;
        _internalError = internalError;
        _onOneButtonPressed = onOneButtonCb;
        _onTwoButtonPressed1 = onTwoButton1;
        _onTwoButtonPressed2 = onTwoButton2;

        // Null labels fall back to the defaults, so a rebuild that passes the current labels keeps
        // them.
        _twoButtonText1.text = twoButtonsText1 ?? buttonLeftText;
        _twoButtonText2.text = twoButtonsText2 ?? buttonRightText;
        EnableLeftButton();

        DisableAll();
        switch (this._dialogState)
        {
            case DialogState.DownloadedSaveReadyToLoad:
                _title.text = "Cloud Sync";
                _mainText.text = "We found your existing game on our servers. Press \"OK\" to load your saved game.";
                _oneButtonText.text = "OK";
                _oneButtons.SetActive(true);
                _allButtons.SetActive(true);
                break;
            // The three progress states leave _allButtons off; Update turns it on only after
            // TIMEOUT_TIME, so their buttons appear at timeout.
            case DialogState.DownloadingSaveReloadAutomatically:
                _twoButtons.SetActive(true);
				_progressBar.gameObject.SetActive(true);
                _title.text = "Cloud Sync";
                _mainText.text = "Now syncing your game with the Cloud...";
                break;
            case DialogState.DownloadingTuningData:
                _twoButtons.SetActive(true);
                _progressBar.gameObject.SetActive(true);
                _title.text         = "Hold on, finding the magic...";
                _mainText.text      = "Trying to connect to the internet.";
                break;
            case DialogState.NoInternet:
                _twoButtons.SetActive(true);
                _progressBar.gameObject.SetActive(true);
                _title.text         = "Internet Connection Required";
                _mainText.text      = "Cannot connect to server. Please check your internet connection.";
                break;
            case DialogState.GenericError:
                _oneButtons.SetActive(true);
                _allButtons.SetActive(true);
                _title.text         = "Error";
                // oneButtonText is used as given, with no default label as the two-button texts
                // have.
                _oneButtonText.text  = oneButtonText;
                _mainText.text      = genericError;
                break;
            case DialogState.GenericErrorTwoButtons:
                _allButtons.SetActive(true);
                _twoButtons.SetActive(true);
                _title.text         = customTitle ?? string.Empty;
                _mainText.text      = genericError;
                break;
            case DialogState.Info:
                _oneButtons.SetActive(true);
                _allButtons.SetActive(true);
				// Info falls back to the product name when no title or an empty title is given.
				_title.text         = string.IsNullOrEmpty(customTitle) ? GameConsts.PRODUCT_NAME : customTitle;
                _oneButtonText.text = oneButtonText;
                _mainText.text      = genericError;
                break;
        }

        _stillShowTopBar = stillShowTopBar;
        // The top bar may grey out only when stillShowTopBar is false, read back through
        // StillShowTopBar.
        UiManager.instance.SetTopBarCanGreyOut(!StillShowTopBar());

        // An opened debug event with the state name and internal error is logged each time a state
        // is set, retries included.
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.error_dialog, sub3 = this._dialogState.ToString(), sub6 = "opened", cnt = 1, txt_val = this._internalError }, true);

        DoneLoading();
    }

    /// <summary>
    /// Empties the slot for the last state and logs a closed event. Its value is the time since the
    /// state was last set, so a retry restarts that duration.
    /// </summary>
    private void OnDestroy()
    {
        SetInstance(_dialogState, null);
        float diff = Time.time - _dialogStartedTime;
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.error_dialog, sub3 = this._dialogState.ToString(), sub6 = "closed", val = diff, cnt = 1, txt_val = this._internalError }, true);
    }

    /// <summary>
    /// Resets to no buttons and no bar; the error text is cleared only if it is assigned.
    /// </summary>
    private void DisableAll()
    {
        _allButtons.SetActive(false);
        _twoButtons.SetActive(false);
        _oneButtons.SetActive(false);
        _progressBar.gameObject.SetActive(false);
        if (_errorText != null)
            _errorText.text = string.Empty;
    }

    /// <summary>
    /// With a right-button callback, runs it and closes. Otherwise it retries: the timer restarts,
    /// the next connection check is pushed five seconds out, and the same state is rebuilt, which
    /// restarts the progress bar.
    /// </summary>
    private void OnPress_Retry()
    {
        if (_onTwoButtonPressed2 != null)
        {
            _readyToClose = true;
            _onTwoButtonPressed2();
            Hide();
        }
        else
        {
            _dialogStartedTime = Time.time;
            _nextCheckTime = Time.time + 5.0f;
            // The current texts, title and button labels are passed back so the state is rebuilt
            // as it was shown.
            this.SetDialogState(_dialogState, _internalError, _onOneButtonPressed, _oneButtonText.text, _mainText == null ? string.Empty : _mainText.text, _title.text, _stillShowTopBar, _twoButtonText1.text, _twoButtonText2.text, _onTwoButtonPressed1, _onTwoButtonPressed2);
        }
    }

    /// <summary>
    /// With a left-button callback, runs it and closes; otherwise opens feedback with the state
    /// name and internal error and leaves the dialog open.
    /// </summary>
    private void OnPress_GetHelp()
    {
        if (_onTwoButtonPressed1 != null)
        {
            _readyToClose = true;
            _onTwoButtonPressed1();
            Hide();
        }
        else
        {
            OptionsScreen.FeedbackButtonPressed(this._dialogState.ToString(), this._internalError);
        }
    }

    /// <summary>
    /// Runs the one-button callback once; only GenericError and Info close afterwards, and every
    /// other state stays open.
    /// </summary>
    private void OnPress_Ok()
    {
        if (_onOneButtonPressed != null)
        {
            _onOneButtonPressed();
            _onOneButtonPressed = null;
        }

        if (_dialogState == DialogState.GenericError || _dialogState == DialogState.Info)
        {
            _readyToClose = true;
            Hide();
        }
    }

    /// <summary>
    /// Unlike OnPress_Ok, these three handlers close the dialog in every state, running and
    /// clearing their callback first.
    /// </summary>
    public void OnPress1Button()
    {
        if (_onOneButtonPressed != null)
        {
            _onOneButtonPressed();
            _onOneButtonPressed = null;
        }

        _readyToClose = true;
        Hide();
    }

    public void OnPress2Button1()
    {
        if (_onTwoButtonPressed1 != null)
        {
            _onTwoButtonPressed1();
            _onTwoButtonPressed1 = null;
        }

        _readyToClose = true;
        Hide();
    }

    public void OnPress2Button2()
    {
        if (_onTwoButtonPressed2 != null)
        {
            _onTwoButtonPressed2();
            _onTwoButtonPressed2 = null;
        }

        _readyToClose = true;
        Hide();
    }

    /// <summary>
    /// Each frame it advances the timeout bar, closes the tuning dialog when its data is ready, and
    /// polls the connection in NoInternet.
    /// </summary>
    private void Update()
    {
        if (_progressBar.gameObject.activeInHierarchy)
        {
            float currentTime = Time.time - _dialogStartedTime;
            // For example, 15 seconds in gives a fill of 0.5, and at 30 the bar is full.
            _progressBar.fillAmount = currentTime / TIMEOUT_TIME;
            // The _allButtons check makes the timeout switch happen once; hiding the bar stops
            // this block until a state is set again.
            if (!_allButtons.activeInHierarchy && currentTime >= TIMEOUT_TIME)
            {
                _allButtons.SetActive(true);
                _progressBar.gameObject.SetActive(false);
                SetErrorState();
            }
        }

        // The tuning dialog closes only when tuning and tournament data are loaded and, if
        // predefined reel indexes are in use, spins exist for the theme.
        if (_shown && _dialogState == DialogState.DownloadingTuningData && TuningDataManager.instance._tuningDataDownloaded && TournamentDataManager._dataLoaded && (!PredefinedReelIndexController.UseReelIndexes || PredefinedReelIndexController.HasSpinsForTheme))
        {
            HideOrHideImmediately(true);
        }
        
        // Polls every ten seconds while in NoInternet; each poll re-registers this window in its
        // slot.
        if (_dialogState == DownloadingAndErrorDialog.DialogState.NoInternet && Time.time >= this._nextCheckTime)
        {
            SetInstance(_dialogState, this); // no internet dialog is unique
            RemoteSaves.instance.CheckConnection();
            _nextCheckTime = Time.time + 10.0f;
        }
    }

    public void HideGenericErrorDialog()
    {
        if (this._dialogState == DialogState.GenericError)
            HideImmediately();
    }

    public override void Hide(bool overrideAdvance = false, bool runPendingActions = true)
    {
        // Handlers that clear the one-button callback before calling Hide keep it from running
        // twice.
        if (_onOneButtonPressed != null) 
        {
            _onOneButtonPressed(); // run on close callback for dialog force-closes so that the screen like loading on that dialog closes correctly
            _onOneButtonPressed = null;
        }
        base.Hide(overrideAdvance, runPendingActions);
    }

    /// <summary>
    /// Closes on a background click only when _closeFromBlackClick is set, passing overrideAdvance.
    /// </summary>
    private void BlackClicked()
    {
        if (_closeFromBlackClick)
            Hide(overrideAdvance: true);
    }

    /// <summary>
    /// Returns true during a state transition and false for Info; otherwise it stays true until a
    /// handler sets _readyToClose.
    /// </summary>
    protected override bool Advance()
    {
        if (_inStateTransition)
            return true;

        if (_dialogState == DownloadingAndErrorDialog.DialogState.Info)
            return false;

        // Not closing
        return !_readyToClose;
    }

    public void DisableLeftButton()
    {
    }

    public void EnableLeftButton()
    {
    }
}
