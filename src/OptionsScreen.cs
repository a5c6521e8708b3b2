/*
 * Drives the options window. In Awake it registers itself as the static instance, aims its expand
 * animation at the lobby top bar's options button, shows the paytable button only inside a slot
 * machine, and adds a debug panel for admins. Start subscribes LoadFromSavedData to the data
 * persister; that method sets the music, sound and notification toggles and hooks their handlers,
 * and BeforeClose removes the subscription. Each toggle handler writes the new setting, changes
 * audio or notification state, and uploads a settings tracking event. The remaining button
 * handlers mostly log a dialog tracking event and then hand off to other managers.
 */
using UnityEngine;

public class OptionsScreen : FullScreenWindow
{
    public static bool _allowAdmin = true;

    public SlideToggleControl _musicToggle, _soundEffectToggle;
    public ToggleButton _notificationsToggle;
    public Transform _feedbackButton;
    public GameObject _closeGameButton;
    public GameObject _restorePurchasesButton;
    public GameObject _reviewGameButton;
    public GameObject _contactUsButton;
    public GameObject _paytableButton;

    public NotificationBadge _supportBadge;

    public TextBoxProxy _version;

    public GameObject _debugButtons, _debugButtonsPrefab;

    /// <summary>
    /// Counts presses for SuperSecretGuidButton. It is reset to 0 in Start, so the count starts
    /// over each time a window starts.
    /// </summary>
    private int _superSecretGuidButtonCounter = 0;

    /// <summary>
    /// Set in Awake to the newest OptionsScreen. The static methods here and
    /// OptionsScreenDebugButtons reach the window through it.
    /// </summary>
    public static OptionsScreen instance;

    public static bool _nonAutoFreeSpin = false;

    public static bool _sendingFeedback = false;

    public override void Awake()
    {
        // Assigned before base.Awake, so instance is already set for any code that base method
        // reaches.
        instance = this;

        base.Awake();

        // Reads the lobby top bar's options button, so LobbyTopBar.instance must exist before this
        // window wakes.
        _expandFromPosition = LobbyTopBar.instance._optionsButton;

        if (_paytableButton != null)
        {
            // The paytable button shows only when the parent UI state is SlotMachine. In every
            // other state it is hidden.
            if (UiManager.instance._parentState == UiState.SlotMachine) 
            {
                _paytableButton.gameObject.SetActive(true);
            }
            else
            {
                _paytableButton.gameObject.SetActive(false);
            }
        }

        if (_debugButtons != null)
        {
            // Only admins see the panel, and only admins get a prefab instance, so for other
            // players the debug buttons are never built. SetParent with false keeps the prefab's
            // local layout instead of its world position.
            _debugButtons.SetActive(DataPersister.IsAdmin);

            if (DataPersister.IsAdmin && _debugButtonsPrefab != null)
            {
                GameObject g = Instantiate(_debugButtonsPrefab);
                g.transform.SetParent(_debugButtons.transform, false);
            }
        }
    }

    public override void Start()
    {
        base.Start();

        // The toggles are filled from the persister's data-loaded callback rather than directly in
        // Start.
        DataPersister.instance.AddOnDataLoadedCallback(LoadFromSavedData);

        _superSecretGuidButtonCounter = 0;

        // With a fullVersion of 1.2.3, the label reads v1.2.3.
        string versionText = string.Format("v{0}", AppVersion.fullVersion);
        if (_version != null)
        {
            _version.text = versionText;
        }

        if (_contactUsButton != null)
        {
            // Contact-us is visible only for players that Brain.IsPayer reports as payers.
            _contactUsButton.SetActive(Brain.instance.IsPayer());
        }

        // The top bar's support badge is refreshed both when the window starts and when it closes.
        LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();

        DoneLoading();
    }

    protected override void AfterShow()
    {
        base.AfterShow();
    }

    protected override void BeforeShow()
    {
        // Runs each time the window is about to show, so the badge number is the notification
        // count at that moment.
        if (_supportBadge != null)
        {
            _supportBadge.gameObject.SetActive(true);
            _supportBadge.SetBadgeNumber(FCHelpshift.instance._support.getNotificationCount(false));
        }
    }

    protected override void BeforeClose()
    {
        base.BeforeClose();

        // Removes the same method Start added, so a closed window no longer reacts to later data
        // loads.
        DataPersister.instance.RemoveOnDataLoadedCallback(LoadFromSavedData);

        LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();
    }

    private void LoadFromSavedData(PersistedData d)
    {
        if (_soundEffectToggle != null)
        {
            // The saved value is applied before the handler is attached. The music toggle below
            // follows the same order.
            _soundEffectToggle.SetState(d.sounds, true);
            _soundEffectToggle._onToggle += SoundTogglePressed;
        }

        if (_musicToggle != null)
        {
            _musicToggle.SetState(d.music, true);
            _musicToggle._onToggle += MusicTogglePressed;
        }
        
        if (_notificationsToggle != null)
        {
            _notificationsToggle._onPressEvent += NotificationsTogglePressed;
        }
        // Notifications default to on when there is no log. Otherwise the log's stored value is
        // shown.
        PersistedDataLog log = PersistedDataLog.GetLog();
        bool notifStatus = true;
        if (log != null)
        {
            notifStatus = log.notifications;
        }
        if (_notificationsToggle != null)
        {
            _notificationsToggle.UpdateState(notifStatus);
        }
    }

    void MusicTogglePressed(bool status)
    {
        // The setting is stored first. Music is then faded to zero at once, the Music group is
        // set, a track is restarted when turning on, and the music is faded back in.
        DataPersister.instance._data.music = status;

        MusicController.instance.FadeMusic(0f, false, 0f, 0);
        AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Music, status);
        if (status)
        {
            // Track choice when music is turned on. A classic machine that is not Lights, or the
            // lobby, uses PlayFirstMusic. Otherwise, a machine theme with its own music resumes
            // through PlayMusic. Otherwise, Lights plays the in-game ambience. For example, in the
            // lobby the first branch wins, whatever the machine flags say. If no branch matches,
            // no track is started.
            if ((GameSettings.instance._isClassic && !GameSettings.instance._isLights) || (UiManager.instance._parentState == UiState.Lobby))
            {
                UiManager.instance.PlayFirstMusic();
            }
            else if (SlotMachine.instance._themeConfig != null && SlotMachine.instance._themeConfig._music != null)
            {
                MusicController.instance.PlayMusic(0f, false);
            }
            else if (GameSettings.instance._isLights)
            {
                MusicController.instance.Play(AudioPlayer.instance._globalAudio._inGameAmbience, false, 0f, 100, 0.25f);
            }

        }
        // The fade back up runs for both on and off. When music is off, the group was just
        // disabled above.
        MusicController.instance.FadeMusic(0f, true, 0f);

        var tr = new TrackingEvent(TrackingEventCategory.settings);
        tr.sub2 = TrackingEventSub2.music;
        // sub6 carries the new state as the text of TrackingEventSub6.on or off.
        tr.sub6 = (status == true ? TrackingEventSub6.on.ToString() : TrackingEventSub6.off.ToString());
        tr.cnt = 1;
        TrackingEngine.UploadEvent(tr, true);
    }

    void SoundTogglePressed(bool status)
    {
        DataPersister.instance._data.sounds = status;
        // Sounds use the Important group. Enabling comes before the click, so the click is played
        // with the group already on.
        AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Important, status);
        if (status)
        {
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
        }

        // track action
        var tr = new TrackingEvent(TrackingEventCategory.settings);
        tr.sub2 = TrackingEventSub2.sound;
        tr.sub6 = (status == true ? TrackingEventSub6.on.ToString() : TrackingEventSub6.off.ToString());
        tr.cnt = 1;
        TrackingEngine.UploadEvent(tr, true);
    }

    void NotificationsTogglePressed(bool status)
    {
        // Only the log is updated. With no log, the choice is not stored, but the tracking event
        // is still sent.
        PersistedDataLog log = PersistedDataLog.GetLog();
        if (log != null)
        {
            log.notifications = status;
        }

        var tr = new TrackingEvent(TrackingEventCategory.settings);
        tr.sub2 = TrackingEventSub2.notification;
        tr.sub6 = (status == true ? TrackingEventSub6.on.ToString() : TrackingEventSub6.off.ToString());
        tr.cnt = 1;
        TrackingEngine.UploadEvent(tr, true);
    }

    public void ShowPaytable()
    {
        // The layout is Tournament or ProgressiveTournament only when tournament play is possible
        // and the machine is not classic. A classic machine during a tournament still gets
        // Layout.None.
        bool isTournament = TournamentDataManager.instance.CanPlayInTournament(true);
        PaytablePage.Layout layout = (isTournament && !GameSettings.instance._isClassic) ?
                                    (TournamentDataManager.instance.ProgressiveTournamentActive() ? PaytablePage.Layout.ProgressiveTournament : PaytablePage.Layout.Tournament) :
                                     PaytablePage.Layout.None;
        UiManager.instance.ShowPaytable(layout);

        // The paytable is requested from UiManager first, then this window closes.
        CloseButtonOnClick();
    }

    public void RestorePurchasesButtonPressed()
    {
        IAPManager.instance.RestorePurchases();
    }

    public void QuitButtonPressed()
    {
        // The close event is tracked before UiManager handles the quit.
        var tr = new TrackingEvent(TrackingEventCategory.dialog);
        tr.sub2 = TrackingEventSub2.options;
        tr.sub5 = TrackingEventSub5.close.ToString();
        tr.cnt = 1;
        TrackingEngine.UploadEvent(tr, true);

        UiManager.instance.QuitButtonPressed();
    }

    public void FeedbackButtonPressed()
    {
        // Passes a null first context and "Options Screen" as the second. The static overload
        // routes this to the FAQ view.
        OptionsScreen.FeedbackButtonPressed(null, "Options Screen");
    }

    public void FaqButtonPressed()
    {
        OptionsScreen.ShowFaq("OptionsScreen", "Button");
    }

    public void ReviewButtonPressed()
    {
        var tr = new TrackingEvent(TrackingEventCategory.dialog);
        tr.sub2 = TrackingEventSub2.options;
        tr.sub5 = TrackingEventSub5.rate.ToString();
        tr.cnt = 1;
        TrackingEngine.UploadEvent(tr, true);

        bool doNotRate = false;
        EtceteraAndroid.openReviewPageInPlayStore(doNotRate);
    }

    public void FacebookButtonPressed()
    {
        // Not logged in: track the click, start the Facebook connect with the source "options",
        // then hide the window. Already logged in: show only a dialog, and the window stays open.
        if (SocialNetworkFacebook._loggedIn == false)
        {
            // track action
            var tr = new TrackingEvent(TrackingEventCategory.dialog);
            tr.sub2 = TrackingEventSub2.options;
            tr.sub5 = TrackingEventSub5.facebook.ToString();
            tr.sub6 = TrackingEventSub6.click.ToString();
            tr.cnt = 1;
            TrackingEngine.UploadEvent(tr, true);

            LobbyBottomBar.instance.ConnectToFB("options");
            this.HideOrHideImmediately(true);
        }
        else
        {
            string button1Text = "Okay!";
            UiManager.instance.ShowGenericDialog("Facebook", "You are already connected to Facebook", null, button1Text, string.Empty);
        }
    }

    public void EmailFriendButtonPressed()
    {
        // In both invite handlers the window hides before tracking and before the invite flow
        // starts.
        this.HideOrHideImmediately(true);

        // track action
        var tr = new TrackingEvent(TrackingEventCategory.dialog);
        tr.sub2 = TrackingEventSub2.options;
        tr.sub5 = TrackingEventSub5.email.ToString();
        tr.cnt = 1;
        TrackingEngine.UploadEvent(tr, true);

        InviteFriends.EmailFriendButtonPressed();
    }

    public void TextFriendButtonPressed()
    {
        this.HideOrHideImmediately(true);

        // track action
        var tr = new TrackingEvent(TrackingEventCategory.dialog);
        tr.sub2 = TrackingEventSub2.options;
        tr.sub5 = TrackingEventSub5.sms.ToString();
        tr.cnt = 1;
        TrackingEngine.UploadEvent(tr, true);

        InviteFriends.TextFriendButtonPressed();
    }

    public static void FeedbackButtonPressed(string context1, string context2)
    {
        // Feedback opens the FAQ view with the same two context strings. It does not open the
        // conversation view that SendFeedback uses.
        OptionsScreen.ShowFaq(context1, context2);
    }

    public static void ShowFaq( string context1, string context2)
    {
        ZENLANIX.Debug.Log("OptionsScreen.ShowFaq");

        FCHelpshift.instance.onShowFAQsClick(context1, context2);
    }

    static void ShowAlert(string title, string message)
    {
        EtceteraAndroid.showAlert(title, message, "OK");
    }

    public static void SendFeedback(string errorText = null, string extraText = null)
    {
        ZENLANIX.Debug.Log("OptionsScreen.SendFeedback (ask for help)");
        // Both texts default to null and are passed unchanged to ShowConversation.
        FCHelpshift.instance.ShowConversation(errorText, extraText);
    }

    void SuperSecretGuidButton()
    {
        // Each press adds one. From the 31st press on, every press opens an email composer whose
        // subject carries the player's guid. Portrait orientation is enabled first.
        _superSecretGuidButtonCounter++;
        if (_superSecretGuidButtonCounter > 30)
        {
            string address = "support@studio.example";
            string subject = "guid: " + DataPersister.instance._data.guid;
            string body = "9876554321.  ALL HAIL MAGIC BONUS CASINO!  EVEN MORE SLOTTIER THAN SLOTS VACATION!";
            SocialNetworkFacebook.SetPortraitEnabled();
            EtceteraAndroid.showEmailComposer(address, subject, body, false);
        }
    }
}
