/*
 * Coordinates which screen is up (lobby, slot machine or a full-screen window) and moves the
 * player between them, tracked by the singleton's _state, _parentState and the _inStateTransition
 * gate. Full-screen windows are opened through TryShowingFullscreenWindow, which sets the gate,
 * and FullScreenWindow's static events call OnOtherUiOpen and OnOtherUiClosed to switch _state and
 * restore it from _parentState. Clicks that arrive during a transition, a spin or an open window
 * are deferred by CacheSlotMachineButtonClick and replayed later. Entering a machine runs
 * HideLobbyAndLoadSlotMachine, then either a theme download or a Resources load, then
 * LoadSlotMachineAssetBundleCor, which sets up the machine and finally calls HideLobby. Data reset
 * and cloud-save loading are coroutines that first drive the UI back to the lobby before replacing
 * saved data.
 */
using System.Text;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using JsonFx.Json;
using Holoville.HOTween;
using DG.Tweening;

/// <summary>
/// Singleton component: Awake stores the last awakened instance in the static instance field, and
/// the rest of the game reaches lobby and window control through UiManager.instance.
/// </summary>
public class UiManager : MonoBehaviour
{
    /// <summary>
    /// Modulus used by ShowMessageRotation to cycle its switch cases 0, 1 and 2; the switch has no
    /// default, so a larger value would produce rotation steps that change no text, and a smaller
    /// one would skip the later messages.
    /// </summary>
    private const int MAX_LINES_PLAYED_MESSAGES = 3;

    public Canvas _canvas;
    public Camera _cameraUi;

    public MachineSymbolTutorial _machineSymbolTutorial;

    public AnimationCurve _bounceCurve;
    public AnimationCurve _easeInOutCurve;
    public AnimationCurve _easeInCurve;
    public AnimationCurve _easeOutCurve;

    public AnimationCurve _prizeMoveCurve;
    public AnimationCurve _prizeMoveCurveUp;
    public AnimationCurve _prizeScaleCurve;

    public AnimationCurve _prizeTextScaleCurveIn;
    public AnimationCurve _prizeTextScaleCurveOut;

    public AnimationCurve _textComeInCurve;

    /// <summary>
    /// Lobby configs keyed by the lowercased theme id, filled once in Awake from GameSettings; when
    /// two configs share an id, the first one is kept. GetThemeConfig and IsThemeValidForGame
    /// lowercase their argument, but GetThemeLobbyConfig looks up the id exactly as given.
    /// </summary>
    public Dictionary<string, SlotMachineLobbyConfig> _themeConfigs = new Dictionary<string, SlotMachineLobbyConfig>();

    /// <summary>
    /// Holds the lobby top bar buttons followed by the bottom bar buttons; rebuilt in Awake only
    /// while the application is playing. SetUiButtonStatus toggles the whole list, and
    /// GetUiButtonStatus reads just the first entry.
    /// </summary>
    public List<tk2dFcButtonWrapper> _uiButtons;
    public SlotMachine _slotMachine;
    public SlotMachineModel _slotMachineModel;
    public UiManagerSlotMachine _slotMachineUi;

    public GameObject _spinnerPrefab;

    // SvUI STUFF

    public UIComponent _mainScreenMiddle;

    public UnityEngine.UI.Image _black;
    public UnityEngine.UI.Image _white;

    public TMPro.TextMeshProUGUI _debugText;

    /// <summary>
    /// Gate that is true while a screen change or window opening is in progress.
    /// TryShowingFullscreenWindow, HideLobby, ShowLobby and HideLobbyAndLoadSlotMachine set it;
    /// tween completions, UnloadLobby and failed window loads clear it. While it is set, GoBack
    /// swallows input and CacheSlotMachineButtonClick defers clicks until it drops.
    /// </summary>
    public bool _inStateTransition;
    /// <summary>
    /// Screen the player sees now; becomes FullScreenWindow while a window is open, whereas
    /// _parentState keeps the lobby or slot machine underneath so OnOtherUiClosed can restore it.
    /// </summary>
    public UiState _state;
    /// <summary>
    /// Records the underlying screen at the moment a full-screen window opens.
    /// </summary>
    public UiState _lastState;
    public UiState _parentState;
    /// <summary>
    /// Read here to decide whether Back and black-overlay clicks hide a window, whether UI buttons
    /// may be enabled, and when a delayed theme entry may proceed; it is not assigned in this
    /// class.
    /// </summary>
    public iWindow _currentFullScreenWindow;

    public Action _pendingExpManagerStars;        //Callback to show the pending exp manager stars..set by the sidebar, cleared by the expmanager when they are shown.
    /// <summary>
    /// Raised for the length of AddCreditsButton's detours through the piggy bank and promo
    /// windows, and lowered once the coin store is opened or the detour is cancelled.
    /// </summary>
    public bool _tryingToShowCoinStore;
    /// <summary>
    /// True while a CallAfterTransition coroutine is waiting for the transition to end; IsInLobby
    /// reports false during that time.
    /// </summary>
    private bool _callAfterTransition;

    /// <summary>
    /// Set by SetSlotMachineButtonStatusForSpin. When false inside a loaded machine,
    /// CacheSlotMachineButtonClick stores the click for the end of the spin and asks the reels to
    /// spin, which may stop them early.
    /// </summary>
    public bool _slotMachineButtonsEnabled = true;

    /// <summary>
    /// Event that fires when black screen is visible, or when it's not visible anymore.
    /// The bool parameter indicate whether black screen is shown or not.
    /// </summary>
    public event Action<bool> _onBlackScreenChanged;
    public event Action _onLobbyShow;
    /// <summary>
    /// Although declared as an event, it is assigned with = in
    /// AddOnSlotMachineButtonEnableCallback, so it holds one callback at a time; a newer cached
    /// click replaces the older one. It is invoked once and cleared when machine buttons are
    /// enabled for the next spin.
    /// </summary>
    private event Action _onSlotMachineButtonEnableCallback;
    /// <summary>
    /// Multicast hook invoked just before a spin request and before the paytable opens; listeners
    /// are added and removed through AddOnMakeActionCallback and RemoveOnMakeActionCallback.
    /// </summary>
    private event Action _onMakeAction;
    public event Action _onPaytableClosed;
    public event Action<SlotMachineThemeConfig> _onSlotMachineChanged;

    /// <summary>
    /// Computed in Awake as 768 divided by the real screen height; a screen 1536 pixels high gives
    /// 0.5.
    /// </summary>
    private float _screenRatio;

    /// <summary>
    /// Static mode switch read by GotExistingGuidSoShowDialogAndLoadExistingSave: the value 2
    /// selects the side-by-side save comparison dialog, other values the downloading dialog, and
    /// that method sets it back to 0 when it finishes.
    /// </summary>
    public static int _facebookConnectedCloudSync = 0;
    protected static Vector3 _youWonXSize = new Vector3(35f, 35f, 1f);

    /// <summary>
    /// Only its y is used: GetLobbyHidePosition negates it, so the default -1000 sends the lobby
    /// scroll content to y = 1000 when it hides.
    /// </summary>
    public Vector3 _lobbyPositionOut = new Vector3(0f, -1000f, 0f);

    public static UiManager instance;

    /// <summary>
    /// Marks that first-load work in OnDataLoaded has already run; a later data load only reapplies
    /// the sound settings. ResetDataCor clears it before it sets up new data, so the first-load
    /// path runs again.
    /// </summary>
    public bool _loaded;
    public bool _enteringLobbyAnimationsPlaying;

    private PrefabFootprintConfig _footprint;

    public bool _enterTournament;

    [HideInInspector]
    public AudioSource _ambientMusic;
    [HideInInspector]
    public bool _ambientMusicStarted;

    private GameObject _lastSlotMachineResource;
    public SlotMachineThemeConfig _themeConfig;
    public SlotMachineLobbyConfig _themeConfigForLobby;

    /// <summary>
    /// Remembers the caller's "immediately" choice from HideLobbyAndLoadSlotMachine across the
    /// asynchronous load, because HideLobby is only called once the machine has been set up.
    /// </summary>
    private bool _loadSlotMachineImmediately;

    /// <summary>
    /// Download request whose asset bundle backs the machine now on screen; assigned at the end of
    /// machine setup and released with DoneWithAssetBundle when a different theme is chosen.
    /// </summary>
    private DownloadRequest _currentAssetBundle;

    /// <summary>
    /// The click currently waiting for the transition to end, kept so that repeated presses of the
    /// same button do not start a second waiting coroutine.
    /// </summary>
    private CallAfterTransitionEntry _callAfterTransitionEntry = null;

    /// <summary>
    /// Pairs the waiting coroutine with the callback it will run; CacheSlotMachineButtonClick
    /// compares the callback by delegate equality to detect repeats.
    /// </summary>
    private class CallAfterTransitionEntry {
        public IEnumerator _cor;
        public Action _callback;
    }

    // a flag for being inside ResetData
    // ResetData does a few terrible things and if commands come in from outdated thread servers,
    // we need a flag to know to ignore them while resetting data
    private bool _isDataResetting;

    private TournamentIdentityScreen _tournamentFacebookIdentityScreen;

    /// <summary>
    /// For OnApplicationPaused call in Brain.cs
    /// </summary>
    public bool _blackIsClicked;

    /// <summary>
    /// Earliest Time.time at which UnloadAssets may run again when a caller asks it to respect the
    /// timer; every run pushes it 3 seconds ahead.
    /// </summary>
    private float _nextUnloadTime;

    /// <summary>
    /// The running fade of the black overlay, killed before a new fade begins so that two tweens
    /// never drive the same color.
    /// </summary>
    private Holoville.HOTween.Tweener _blackTween;

    /// <summary>
    /// Last requested overlay state; SetBlackStatus returns at once when asked for the same state,
    /// so repeated calls neither restart the fade nor raise _onBlackScreenChanged again.
    /// </summary>
    public bool _blackStatus;

    /// <summary>
    /// Ever-increasing counter; its remainder by MAX_LINES_PLAYED_MESSAGES picks the next rotating
    /// message.
    /// </summary>
    private int _messageRotator;

    // we are in the middle of showing the downloading cloudsync save -> user accepts new save and loads it
    // we want to disable _fromLogo when we continue
    public bool _getNewestSave;

    /// <summary>
    /// True while a window is open over a machine, because _parentState stays SlotMachine even when
    /// _state has become FullScreenWindow.
    /// </summary>
    public bool InSlotMachine
    {
        get
        {
            if (_parentState == UiState.SlotMachine || _state == UiState.SlotMachine)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Runs before Start on this object and needs GameSettings, Brain, CameraLocator and, while
    /// playing, LobbyTopBar and LobbyBottomBar instances to exist already, since it reads all of
    /// them without null checks.
    /// </summary>
    private void Awake()
    {
        _loaded = false;

        FC.Debug.Log("UiManager Awake: " + Time.realtimeSinceStartup);

        instance = this;

        _screenRatio = 768f / Brain._realScreenHeight;

        Brain.instance.GetScreenSize();

        // Lowercases ids so lookups are case-insensitive; a duplicate id is skipped, leaving the
        // first config listed in GameSettings in place.
        foreach (SlotMachineLobbyConfig slotMachineLobbyConfig in GameSettings.instance._themes) {
            string key = slotMachineLobbyConfig._id.ToLower();

            if (_themeConfigs.ContainsKey(key)) {
                continue;
            }
            _themeConfigs.Add(key, slotMachineLobbyConfig);
        }

        _footprint = GameSettings.instance._footprint;

        // These static events drive the state machine: a window opening calls OnOtherUiOpen, which
        // switches _state to FullScreenWindow, and a window closing calls OnOtherUiClosed, which
        // restores _state from _parentState.
        FullScreenWindow._onOtherWindowClosed += OnOtherUiClosed;
        FullScreenWindow._onOtherWindowOpening += OnOtherUiOpen;

        _cameraUi = CameraLocator.instance._ui;

        // In edit mode the serialized _uiButtons list is left untouched and no buttons are
        // disabled.
        if (HelperMethods.IsApplicationPlaying())
        {
            _uiButtons = new List<tk2dFcButtonWrapper>();
            for (int i = 0; i < LobbyTopBar.instance._buttons.Length; ++i)
            {
                _uiButtons.Add(LobbyTopBar.instance._buttons[i]);
            }

            for (int i = 0; i < LobbyBottomBar.instance._buttons.Length; ++i)
            {
                _uiButtons.Add(LobbyBottomBar.instance._buttons[i]);
            }

            // Buttons stay disabled until data has loaded; WaitForLoaded turns them back on
            // through SetUiButtonsToProperStatus.
            SetUiButtonStatus(false);
        }

        SetPhysicsSettings();
    }

    /// <summary>
    /// Registers for data loading only while playing, so OnDataLoaded, and with it WaitForLoaded,
    /// starts only after DataPersister has its data.
    /// </summary>
    private void Start() {
        FC.Debug.Log("UiManager Start: " + Time.realtimeSinceStartup);

        if (HelperMethods.IsApplicationPlaying()) {
            DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
        }

        // Has an effect only when the serialized _blackStatus is true, since SetBlackStatus
        // returns early when the requested state is unchanged.
        if (!_black.enabled) {
            SetBlackStatus(false);
        }
    }
    
    /// <summary>
    /// Called from ShowLobby and from every OnDataLoaded, so it must tolerate repeats: lobby music
    /// is requested each time the music group is on, while the ambience layer starts only when it
    /// is not already tracked.
    /// </summary>
    public void PlayFirstMusic() {
        if (AudioPlayer.instance._globalAudio == null) {
            return;
        }

        if (AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music)) {
            AudioPlayer.instance.PlayLobbyMusic();
        }
        
        // Starts the ambience when a clip exists and either it has not started or the stored
        // AudioSource reference has been lost.
        if (AudioPlayer.instance._globalAudio._lobbyAmbience._audioClip != null && (!_ambientMusicStarted || _ambientMusic == null)) {
            if (AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music)) {
                // The ambience plays in the lights build or any non-classic build, routed through
                // the secondary music mixer so it layers with the lobby music.
                if (GameSettings.instance._isLights || !GameSettings.instance._isClassic) {
                    _ambientMusicStarted = true;
                    AudioPlayer.instance._globalAudio._lobbyAmbience._mixer = AudioPlayer.instance._secondaryMusicMixerGroup;
                    
                    // The AudioSource arrives through this callback and is stored so that
                    // StopLobbyAmbience can fade it later.
                    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._lobbyAmbience, 0, 1, delegate(AudioSource aSrc) {
                        _ambientMusic = aSrc;
                    }, null);

                    if (GameSettings.instance._isLights) {
                        AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Music, true, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fades the ambience from volume 1 to 0 and clears both tracking fields, so the next
    /// PlayFirstMusic starts it afresh.
    /// </summary>
    public void StopLobbyAmbience() {
        if (_ambientMusicStarted) {
            AudioPlayer.instance.FadeAudioSource(_ambientMusic, 1, 0, 0);
            _ambientMusicStarted = false;
            _ambientMusic = null;
        }
    }

    /// <summary>
    /// Wait until the game is loaded to do things.
    /// </summary>
    private IEnumerator WaitForLoaded()
    {
        // Shows the lobby immediately with onFirstLoad, which skips saving, purchase refresh, the
        // bottom bar slide and the sidebar reset, while the rest of the game finishes loading.
        SetUiButtonStatus(false);
        ShowLobby(true, true);

        // Each pass yields two frames, so these loops check readiness every second frame.
        while (!Brain.FullyLoaded)
        {
            yield return 1;
            yield return 1;
        }

        // FreeGiftManager is created elsewhere; Init and the tournament gift callback can only be
        // attached once its instance exists.
        while (FreeGiftManager.instance == null)
        {
            yield return 1;
            yield return 1;
        }

        FreeGiftManager.instance.Init();
        FreeGiftManager.instance.AddGotTournamentGiftsCallback(TournamentDataManager.instance.TournamentGiftsReceived);

        // Lobby popups are tried 2 seconds after PromoManager reports that promos have been
        // checked.
        StartCoroutine(CheckAndShowPromoAfterDelay(2f));

        if (Brain.instance._dtm == null) {
            Brain.instance._dtm = new DynamicTuningManager(Brain.instance);
        }
        // Re-enables lobby buttons only if no window is open and the lobby has loaded, matching
        // whatever appeared during loading.
        SetUiButtonsToProperStatus();
    }

    /// <summary>
    /// Entering a machine is refused while a newer cloud save is waiting to be accepted or loaded.
    /// </summary>
    public bool CanLeaveLobby()
    {
        return (!_getNewestSave);
    }

    /// <summary>
    /// Checks in order: a data reset in progress, an open gift box, then any state other than
    /// Lobby; the first match logs its reason and returns false.
    /// </summary>
    public bool ShouldLoadSlotMachine()
    {
        if (_isDataResetting)
        {
            FC.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're reloading data.");
            return false;
        }

        if (GiftBoxWindow.instance != null && GiftBoxWindow.instance._shown)
        {
            FC.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're in the gift box window");
            return false;
        }

        if (_state != UiState.Lobby)
        {
            FC.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're not in UiState == Lobby. state(" + _state + ")");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Entry point for playing a theme. It releases the previous theme when a different one is
    /// chosen, commits the UI state to SlotMachine straight away, then loads the machine either
    /// from a downloaded asset bundle or from Resources; both paths end in
    /// LoadSlotMachineAssetBundleCor.
    /// </summary>
    public void HideLobbyAndLoadSlotMachine(SlotMachineLobbyConfig theme, bool immediately = false, bool tryEnterTournament = false, DownloadRequest currentDownload = null)
    {
        // Runs only when a previous theme exists and differs; re-entering the same theme keeps
        // _themeConfig and the bundle, so LoadSlotMachineFromResources skips its load and setup
        // reuses the cached config.
        if (_themeConfigForLobby != null && _themeConfigForLobby._id != theme._id)
        {
            if (_themeConfig != null)
            {
                _themeConfig = null;
            }

            if (_currentAssetBundle != null)
            {
                _currentAssetBundle.DoneWithAssetBundle(DownloadRequestSource.SlotMachine);
                _currentAssetBundle = null;
            }

            if (_lastSlotMachineResource != null)
            {
                _lastSlotMachineResource = null;
            }

            // A zero delay starts the unused-asset sweep right after the old references are
            // dropped.
            UnloadAssets(0f);
        }

        // Locking the lobby and raising the transition gate keeps clicks deferred until HideLobby
        // or UnloadLobby clears the gate.
        UILobby.instance.SetLockStatus(true);
        _inStateTransition = true;

        FC.Debug.Log(string.Format("UiManager.HideLobbyAndLoadSlotMachine: {0}, newTheme={1}", GetCurrentStateDebugInfo(), theme._id));

        // The state switches before loading finishes; LoadSlotMachineAssetBundle checks
        // _parentState, so returning to the lobby during the load makes the late completion do
        // nothing.
        _state = UiState.SlotMachine;
        _parentState = UiState.SlotMachine;
        SetPhysicsSettings();

        _themeConfigForLobby = theme;
        _loadSlotMachineImmediately = immediately;

        _enterTournament = tryEnterTournament;
		// A theme that forbids jackpots keeps the caller's tryEnterTournament value; otherwise an
		// existing progressive tournament for this theme forces tournament entry on.
		if(!theme._forceNoJackpot)
		{
        Tournament progressiveTournament = TournamentDataManager.instance.TryGetProgressiveTournament(theme._id);

        if(progressiveTournament != null)
        {
            _enterTournament = true;
        }
		}
        bool downloadSlot = theme._DlSlot;

        if (downloadSlot)
        {
            DownloadRequestCallbackGroup cbGroup = new DownloadRequestCallbackGroup();
            cbGroup._assetBundleLoadedCb = LoadSlotMachineAssetBundle;

            // A request that has already finished downloading gets the slot machine callback group
            // and is loaded now; otherwise a new download is queued whose success handler is
            // SlotMachineDownloaded.
            if (currentDownload != null && !currentDownload._isDownloading)
            {
                currentDownload._callbacks[DownloadRequestSource.SlotMachine] = cbGroup;
                LoadSlotMachine(currentDownload);
            }
            else
            {
                cbGroup._successCb = SlotMachineDownloaded;
                DownloadManager.instance.DownloadTheme(theme._id, DownloadRequestSource.SlotMachine, cbGroup, 0);
            }
        }
        else
        {
            StartCoroutine(LoadSlotMachineFromResources(theme));
        }
    }

    /// <summary>
    /// Loads the machine prefab only when no theme config is cached. It first waits for asset
    /// bundles to unload, then loads "slot machine - " plus the lowercased id, so a theme id "Gold"
    /// loads "slot machine - gold".
    /// </summary>
    private IEnumerator LoadSlotMachineFromResources(SlotMachineLobbyConfig theme)
    {
        if (_themeConfig == null)
        {
            yield return StartCoroutine(DownloadManager.WaitForAssetBundleUnloaded());
            string resourceName = "slot machine - " + theme._id.ToLower();
            ResourceRequest loadRequest = Resources.LoadAsync(resourceName);
            yield return loadRequest;
            _lastSlotMachineResource = loadRequest.asset as GameObject;

            if (_lastSlotMachineResource == null)
            {
                FC.Debug.LogError("Theme not loaded " + resourceName);
            }
            else
            {
                _themeConfig = _lastSlotMachineResource.GetComponent<SlotMachineThemeConfig>();
                _themeConfig.Init();
            }
        }

        // Passes no request: for a non-download theme LoadSlotMachineAssetBundleCor uses the
        // _themeConfig set above, and if the load failed that config is null and setup logs an
        // error and stops.
        LoadSlotMachineAssetBundle(null);

        yield break;
    }

    /// <summary>
    /// Success handler for the theme download; the true result is handed back to the download
    /// system.
    /// </summary>
    private bool SlotMachineDownloaded(DownloadRequest req)
    {
        LoadSlotMachine(req);
        return true;
    }

    /// <summary>
    /// Ignores the request when a machine is already enabled, no theme is selected, the request is
    /// missing, or the request belongs to another theme; otherwise asks the request to load its
    /// bundle, which later reaches LoadSlotMachineAssetBundle through the callback group.
    /// </summary>
    private void LoadSlotMachine(DownloadRequest req)
    {
        if (SlotMachine.instance != null && SlotMachine.instance.enabled)
        {
            FC.Debug.Log("not playing slot machine because we already have one enabled");
            return;
        }

        if (_themeConfigForLobby == null)
        {
            FC.Debug.LogError("ThemeConfig is null in UiManager.LoadSlotMachine!");
            return;
        }

        bool loadingOur = false;

        if (req == null)
        {
            FC.Debug.LogError("LoadSlotMachine: DownloadRequest is null. this should not happen.");
            return;
        }

        // A download finishing for a theme the player has since moved away from must not open that
        // machine.
        if (req._theme == _themeConfigForLobby._id)
        {
            loadingOur = true;
        }

        if (!loadingOur)
        {
            FC.Debug.Log("not playing slot machine because we are trying to play " + _themeConfigForLobby._id + " but it isnt downloaded yet");
            return;
        }

        req.LoadAssetBundle(DownloadRequestSource.SlotMachine);
    }

    /// <summary>
    /// Late bundle completions after the player has left the machine are dropped.
    /// </summary>
    private void LoadSlotMachineAssetBundle(DownloadRequest req)
    {
        if (_parentState != UiState.SlotMachine)
        {
            return;
        }
        StartCoroutine(LoadSlotMachineAssetBundleCor(req));
    }

    /// <summary>
    /// Completes machine entry: it resolves the theme config from the bundle (or uses the cached
    /// one), sets up model, machine, reels, UI, audio and symbols in that order, then hides the
    /// lobby and records the bundle in use.
    /// </summary>
    private IEnumerator LoadSlotMachineAssetBundleCor(DownloadRequest req)
    {
        // A downloadable theme must arrive with its request; a null one means the wrong path
        // called in.
        if (req == null && _themeConfigForLobby._DlSlot)
        {
            FC.Debug.Log("LoadSlotMachineAssetBundle: DownloadRequest is null. this should not happen.");
            yield break;
        }

        if (req != null)
        {
            // A bundle for a different theme is handed back so its reference is released, and
            // setup stops.
            if (req._theme != _themeConfigForLobby._id)
            {
                req.DoneWithAssetBundle(DownloadRequestSource.SlotMachine);
                yield break;
            }

            // Uses the same naming rule as the Resources path: "slot machine - " plus the
            // lowercased theme id.
            string resourceName = "slot machine - " + req._theme.ToLower();
            AssetBundleRequest loadRequest = req._assetBundle.LoadAssetAsync(resourceName);
            yield return loadRequest;
            GameObject slotMachine = loadRequest.asset as GameObject;

            _themeConfig = slotMachine.GetComponent<SlotMachineThemeConfig>();
            _themeConfig.Init();
        }

        if (_themeConfig == null)
        {
            FC.Debug.LogError("LoadSlotMachineAssetBundle: _themeConfig is null!");
            yield break;
        }

        // Order matters: the model gets the theme before the machine and before reels are built
        // from _reelsConfig and the machine UI loads the theme.
        _slotMachineModel.SetupForTheme(_themeConfig);
        _slotMachine.SetupForTheme();
        LobbyTopBar.instance.SetupForSlots(true);

        ReelManagerView.instance.CreateReels(_slotMachine, _themeConfig._reelsConfig);
        _slotMachineUi.LoadTheme(_themeConfig);

        if (!_slotMachine.enabled || !_slotMachine.gameObject.activeSelf)
        {
            _slotMachine.enabled = true;
            _slotMachine.gameObject.SetActive(true);
        }

        StopLobbyAmbience();

        if (GameSettings.instance._isLights && _slotMachine._themeConfig != null && _slotMachine._themeConfig._music._audioClip != null) {
            MusicController.instance.Play(AudioPlayer.instance._globalAudio._inGameAmbience, false, 0, 100, 0.25f);
        }

        // The changed event fires only when the theme differs from the last one persisted, and the
        // id is persisted right after, so re-entering the same machine raises nothing.
        if (DataPersister.instance._log.lastSlotMachine != _themeConfig._id && _onSlotMachineChanged != null) {
            _onSlotMachineChanged(_themeConfig);
        }
        DataPersister.instance._log.lastSlotMachine = _themeConfig._id;

        _slotMachine.SlotMachineIsEntered();
        
        _slotMachine._model._symbolCollectionManagerModel.LoadSymbols(_themeConfig._symbols);

        // Each animated symbol's library is assigned to the first highlight in turn and its "clip"
        // played, so the highlight ends up on the last animated symbol in the list.
        if (PaylineController.instance._symbolHighlights.Count > 0)
        {
            SymbolHighlight ogSymbolHighlight = PaylineController.instance._symbolHighlights[0];
            foreach (var symbol in _themeConfig._symbols)
            {
                if (symbol._anim != null && ogSymbolHighlight != null)
                {
                    ogSymbolHighlight._animSprite.Library = symbol._anim;
                    ogSymbolHighlight._animSprite.Play("clip");
                }
            }
        }

        _slotMachine._model.UpdateBetAmounts(false);

        PaylineController.instance.gameObject.SetActive(true);
        PaylineController.instance.SetupSymbolHighlightSprites();
        PaylineController.instance.SetZ();
        PaylineController.instance.Hide();

        CreditBalance.instanceLastWin.Reset();

        _slotMachine._music = _themeConfig._music;
        MusicController.instance.SetSlotMachineRef(_slotMachine);

        // A theme with its own music plays it from the start; otherwise, outside the classic
        // build, music fades out and the stored music source is dropped.
        if (_themeConfig._music != null && _themeConfig._music._audioClip != null)
        {
            MusicController.instance.PlayMusic(0f);
        }
        else
        {
            if (!GameSettings.instance._isClassic)
            {
                MusicController.instance.FadeMusic(0f, false, 0, 0);

                if (AudioPlayer.instance._musicAudioSource != null)
                {
                    AudioPlayer.instance._musicAudioSource = null;
                }
            }
        }

        // The lobby is hidden only now that setup is done, using the choice saved by
        // HideLobbyAndLoadSlotMachine.
        HideLobby(_loadSlotMachineImmediately);
        _slotMachineModel.LoadSlotMachine();
        _currentAssetBundle = req;
    }

    /// <summary>
    /// Replaces rather than adds, so only the most recently cached click runs when the next spin
    /// ends.
    /// </summary>
    public void AddOnSlotMachineButtonEnableCallback(Action cb)
    {
        _onSlotMachineButtonEnableCallback = cb;
    }

    public void AddOnMakeActionCallback(Action cb)
    {
        _onMakeAction += cb;
    }
    public void RemoveOnMakeActionCallback(Action cb)
    {
        _onMakeAction -= cb;
    }

    /// <summary>
    /// Polls once per frame until the transition gate drops, then runs the callback and forgets the
    /// entry so the next cached click can register.
    /// </summary>
    private IEnumerator CallAfterTransition(Action toCall)
    {
        _callAfterTransition = true;
        while (_inStateTransition)
        {
            yield return 1;
        }
        _callAfterTransition = false;
        toCall();
        _callAfterTransitionEntry = null;
    }
    
    /// <summary>
    /// Returns true when the caller must stop because the click was dropped or deferred, and false
    /// when the action may run now. Clicks before the game is fully loaded are dropped; during a
    /// transition they wait for it to end; during a spin they wait for the buttons to re-enable;
    /// over a window they wait for the last window to hide.
    /// </summary>
    public bool CacheSlotMachineButtonClick(Action cb) {
        if (!Brain.FullyLoaded) {
            FC.Debug.Log("CacheSlotMachineButtonClick: Brain.FullyLoaded == false, not doing anything!");
            return true;
        }

        if (_inStateTransition) {
            // The same callback already waiting is not queued twice; a different callback starts a
            // new waiting coroutine and becomes the tracked entry.
            if (_callAfterTransitionEntry == null || (_callAfterTransitionEntry != null && _callAfterTransitionEntry._callback != cb)) {
                FC.Debug.Log("CacheSlotMachineButtonClick: _inStateTransition = true, caching click via CallAfterTransition");
                _callAfterTransitionEntry = new CallAfterTransitionEntry { _cor = CallAfterTransition(cb), _callback = cb };
                StartCoroutine(_callAfterTransitionEntry._cor);
            }
            return true;
        }

        // Reached when the machine is loaded and showing but its buttons are off for a spin: the
        // click is stored for when buttons return and a spin request is sent, which can end the
        // current spin sooner.
        if (_slotMachine.enabled && _slotMachine._loaded && _state == UiState.SlotMachine && !_slotMachineButtonsEnabled) {
            FC.Debug.Log("CacheSlotMachineButtonClick: in slot machine while spinning and no other windows are up, caching click via AddOnSlotMachineButtonEnableCallback");
            AddOnSlotMachineButtonEnableCallback(cb);
            SpinReels();
            return true;
        }

        if (_state == UiState.FullScreenWindow) {
            FC.Debug.Log("CacheSlotMachineButtonClick: in FSW state, caching click via AddLastWindowHidingCallback");
            FullScreenWindow.AddLastWindowHidingCallback(cb);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the Coroutine so callers such as ResetDataAndLoadSaveCor can yield until the reset,
    /// including doneCb, has finished.
    /// </summary>
    public Coroutine ResetData(bool fromOptionsScreen = true, Action doneCb = null)
    {
        return StartCoroutine(ResetDataCor(fromOptionsScreen, doneCb));
    }

    /// <summary>
    /// Raises _isDataResetting first so ShouldLoadSlotMachine refuses machine loads for the whole
    /// reset; the flag drops just before doneCb runs.
    /// </summary>
    private IEnumerator ResetDataCor(bool fromOptionsScreen, Action doneCb)
    {
        _isDataResetting = true;

        while (!Brain.FullyLoaded) {
            yield return 1;
        }

        // Repeats until the lobby is up: windows are all hidden followed by a 3-second wait, any
        // other state asks for the lobby, then each round waits for the transition gate. If
        // ShowLobby refuses, for example during free spins, the loop keeps retrying every frame.
        while (_state != UiState.Lobby)
        {
            if (_state == UiState.FullScreenWindow)
            {
                FullScreenWindow.HideAllWindows();
                yield return new WaitForSeconds(3);
            }
            else
            {
                ShowLobby();
                yield return 1;
            }
            while (_inStateTransition)
            {
                yield return 1;
            }
        }

        // Remote save coroutines are stopped before their data is reset so none of them writes
        // into the new state.
        RemoteSaves.instance.StopAllCoroutines();
        RemoteSaves.instance.ResetData();
        TuningDataManager.ResetCheckTime();

        if (GiftBoxWindow.instance != null && GiftBoxWindow.instance._shown)
        {
            GiftBoxWindow.instance.Hide();
        }

        if (TournamentLobbySideBar.instance != null)
        {
            TournamentLobbySideBar.instance.HideImmediate();
            TournamentLobbySideBar.instance.Clear();
        }

        UILobby.instance.Reset();

        IAPManager.instance._unconsumedPurchases = new HashSet<string>();

        SetUiButtonStatus(false);

        // A reset from options wipes downloads and creates fresh save data; ResetDataAndLoadSave
        // passes false so downloads survive and the downloaded save replaces the data afterwards.
        if (fromOptionsScreen)
        {
            DownloadManager.instance.DeleteDirectory(string.Empty);
            DownloadManager.instance._queue.Clear();
            DownloadManager.instance._downloads.Clear();
            DownloadManager.instance.StopAllCoroutines();
            DownloadManager.instance._currentDownload = null;

            _loaded = false;
            DataPersister.instance.SetupNewData();
            DataPersister.instance.OnDataLoaded();
            DataPersister.instance.SaveData(true, false);
        }

        // Lobby state is written again after the data replacement and once more after the short
        // wait below, in case anything during those steps changed it.
        _state = UiState.Lobby;
        _parentState = UiState.Lobby;

        SetUiButtonStatus(false);

        // One tenth of a second passes with UI buttons off before the engine cache is cleaned and
        // buttons return.
        yield return new WaitForSeconds(0.1f);

        if (fromOptionsScreen)
        {
            Caching.CleanCache();
        }

        SetUiButtonStatus(true);

        _state = UiState.Lobby;
        _parentState = UiState.Lobby;

        _isDataResetting = false;

        if (doneCb != null)
        {
            doneCb();
        }
    }

    /// <summary>
    /// Listeners on _onMakeAction run before the machine receives the spin, which honors the
    /// machine's current force-stop setting.
    /// </summary>
    public void SpinReels() {
        if (_onMakeAction != null) {
            _onMakeAction();
        }
        _slotMachine.SpinReels(_slotMachine._allowForceStop);
    }

    public void BetMax() {
        _slotMachine.BetMax();
    }

    public void BetIncrease() {
        _slotMachine.BetIncrease();
    }

    public void BetDecrease() {
        _slotMachine.BetDecrease();
    }

    public void BetCycle() {
        _slotMachine.BetCycle();
    }

    /// <summary>
    /// Stores where the window should expand from and whether it was triggered by running out of
    /// coins as statics read by the store window, then runs the normal press path.
    /// </summary>
    public void AddCreditsButton(Transform windowOpenPosition, bool fromOutOfCoins = false)
    {
        FullScreenWindow._sExpandFromPosition = windowOpenPosition;
        IAPScreen._fromOutOfCoins = fromOutOfCoins;
        AddCreditsButton();
    }

    /// <summary>
    /// May be entered several times per press: it passes itself as the close callback of the piggy
    /// bank and promo windows, and the static "tried" flags record which detours already happened
    /// so the second entry skips them or honors a cancel. The coin store opens only after both
    /// detours are settled.
    /// </summary>
    public void AddCreditsButton()
    {
        FC.Debug.Log("Pressed add credits button");

        if (CacheSlotMachineButtonClick(AddCreditsButton))
        {
            FC.Debug.Log("Cached button click, can't open coin store");
            return;
        }

        FC.Debug.Log("Trying to show coin store...");
        _tryingToShowCoinStore = true;

        if (Brain.instance._piggyBankModel != null && Brain.instance._piggyBankModel.IsPiggyBankDataReady &&
            PiggyBankWindow.ShouldShowPiggyBankOnCreditButtonClick()) {
            // On the re-entry after the piggy bank closed, a cancel request ends the whole press
            // and resets the flags; without a cancel the press moves on to the promo check.
            if (PiggyBankWindow._triedShowingPiggyBankBeforeIapScreen) {
                if (PiggyBankWindow._cancelShowingCoinstore) {
                    PiggyBankWindow._cancelShowingCoinstore = false;
                    PiggyBankWindow._triedShowingPiggyBankBeforeIapScreen = false;
                    _tryingToShowCoinStore = false;
                    return;
                }
            }
            else {
                // First entry: the piggy bank is shown with this method as its close callback, and
                // the flag makes the next entry skip showing it again.
                ShowPiggyBankWindow(AddCreditsButton);
                PiggyBankWindow._triedShowingPiggyBankBeforeIapScreen = true;
                return;
            }
        }

        // Same pattern as the piggy bank: after a promo shown before the store has closed, a
        // cancel ends the press and clears both detour flags.
        if (PromoManager._triedShowingPromoBeforeIapScreen) {
            if (PromoManager._cancelShowingCoinStore) {
                PromoManager._cancelShowingCoinStore = false;
                PiggyBankWindow._triedShowingPiggyBankBeforeIapScreen = false;
                PromoManager._triedShowingPromoBeforeIapScreen = false;
                _tryingToShowCoinStore = false;
                return;
            }
        }
        else if (PromoManager.instance.ShowPromoBeforeCoinStore(AddCreditsButton, "AddCreditsButton")) {
            PromoManager._triedShowingPromoBeforeIapScreen = true;
            return;
        }

        // All detour flags are cleared before the store opens so the next press starts the
        // sequence over.
        _tryingToShowCoinStore = false;
        PiggyBankWindow._triedShowingPiggyBankBeforeIapScreen = false;
        PromoManager._triedShowingPromoBeforeIapScreen = false;
        
        if (IAPScreen.instance == null)
        {
            ShowIAPScreenInternal();
        }
    }
    
    public void ShowIAPScreen(Transform windowOpenPosition = null, bool fromOutOfCoins = false, bool fromPromo = false)
    {
        FullScreenWindow._sExpandFromPosition = windowOpenPosition;
        IAPScreen._fromOutOfCoins = fromOutOfCoins;
        ShowIAPScreenInternal(FullScreenWindow.TransitionType.scale, fromPromo);
    }

    public void ShowIAPScreenInternal()
    {
        ShowIAPScreenInternal(FullScreenWindow.TransitionType.scale, false);
    }

    /// <summary>
    /// Opens the coin store once: tuning data must be downloaded, the click must not need caching,
    /// and a full-screen slot must be granted; the transition type is applied to the window after
    /// its asynchronous load.
    /// </summary>
    public void ShowIAPScreenInternal(FullScreenWindow.TransitionType transitionIn, bool fromPromo = false)
    {
        if (IAPScreen.instance == null)
        {
            // Without tuning data the downloading dialog is shown in place of the store.
            if (TuningDataManager.instance == null || (!TuningDataManager.instance._tuningDataDownloaded)) {
                Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "trying to open coin store without tuning data", null);
                return;
            }

            // The deferred call replays with the same transition type.
            if (CacheSlotMachineButtonClick(delegate { ShowIAPScreenInternal(transitionIn); }))
            {
                return;
            }

            if (TryShowingFullscreenWindow())
            {
                IAPScreen._refer = "lobby";

                AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.coinStore, true, delegate(GameObject go)
                {
                    if (go != null)
                    {
                        FullScreenWindow fsw = go.GetComponent<FullScreenWindow>();
                        fsw._transitionIn = transitionIn;
                    }
                });
            }
        }
    }

    /// <summary>
    /// An empty path in the footprint means the build has no post-purchase dialog, and nothing
    /// happens.
    /// </summary>
    public void ShowIAPPostPurchase(double finalCoinAmount, float finalVipPoints)
    {
        if(string.IsNullOrEmpty(_footprint.coinStorePostPurchase))
        {
            return;
        }

        if(CacheSlotMachineButtonClick(delegate { ShowIAPPostPurchase(finalCoinAmount, finalVipPoints); }))
        {
            return;
        }

        // This dialog is loaded and instantiated synchronously from Resources, unlike most windows
        // here, so the amounts are set in the same frame.
        if(TryShowingFullscreenWindow())
        {
            UnityEngine.Object resource = Resources.Load(_footprint.coinStorePostPurchase);
            if (resource != null)
            {
                GameObject go = Instantiate(resource) as GameObject;
                if (go != null)
                {
                    PostPurchaseDialog ppw = go.GetComponent<PostPurchaseDialog>();
                    if (ppw != null)
                    {
                        ppw.Set(finalCoinAmount, finalVipPoints);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unpacks coin amount and VIP points from the purchase result.
    /// </summary>
    public void ShowIAPPostPurchase(PurchaseResult purchaseResult)
    {
        ShowIAPPostPurchase(purchaseResult._coinsAmount, purchaseResult._vipPoints._points);
    }

    /// <summary>
    /// No caching step here: the screen opens only if a full-screen slot is granted right away. If
    /// the resource or instance is missing, the gate that TryShowingFullscreenWindow raised is
    /// dropped again.
    /// </summary>
    public void ShowNewGameUnlocked(SlotMachineLobbyConfig theme)
    {
        if(GameSettings.instance._footprint.newGameUnlockedScreen == string.Empty)
        {
            return;
        }

        if(!TryShowingFullscreenWindow())
        {
            return;
        }

        NewGameUnlockedScreen._finished = false;

        UnityEngine.Object resource = Resources.Load(GameSettings.instance._footprint.newGameUnlockedScreen);
        if (resource == null)
        {
            _inStateTransition = false;
            return;
        }

        GameObject go = Instantiate(resource) as GameObject;
        if (go == null)
        {
            _inStateTransition = false;
            return;
        }

        NewGameUnlockedScreen ngu = go.GetComponent<NewGameUnlockedScreen>();
        if (ngu == null)
        {
            return;
        }

        bool showGameName = true;
        string gameName = theme._name;

        // Classic and vacation builds show the screen without a game name.
        if (GameSettings.instance._isClassic || GameSettings.instance._isSlotsVacation)
        {
            showGameName = false;
            gameName = string.Empty;
        }

        ngu.Set(theme._id, gameName, showGameName);
    }

    void SetQuitButtonStatus(bool status, float animationTime = 0f)
    {
        // off for lights
        status = false;
    }

    /// <summary>
    /// Asks for confirmation through the generic dialog; Application.Quit runs only on a positive
    /// answer.
    /// </summary>
    public void QuitButtonPressed()
    {
        FC.Debug.Log("UiManager.QuitButtonPressed");

        string bodyText = "Quit DeluxeWin 5-Reel Slots?";
        instance.ShowGenericDialog("Quit?", bodyText, instance.QuitResponseReturned, "Quit", "Cancel");
    }

    private void QuitResponseReturned(bool response)
    {
        if (response)
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// GoBack handles the lobby, machine, window and transition cases and returns true for them, so
    /// the lines after it run only for states GoBack does not know.
    /// </summary>
    public void BackButtonPressed()
    {
        SpewManager.instance.StopCoinLoopAudio();
        if (GoBack())
        {
            return;
        }

        if (CacheSlotMachineButtonClick(BackButtonPressed))
        {
            return;
        }

        // Pending experience stars are shown before leaving the current screen.
        if (_pendingExpManagerStars != null)
        {
            _pendingExpManagerStars();
        }

        if (instance._currentFullScreenWindow != null)
        {
            instance._currentFullScreenWindow.Hide();
        }
        else
        {
            ShowLobby();
        }
    }

    public void OptionsButtonPressed()
    {
        if (CacheSlotMachineButtonClick(OptionsButtonPressed))
        {
            return;
        }
        // Opening options is blocked while a non-idle spin is about to level the player up.
        if (_slotMachine._state != SlotMachine.State.Idle && _slotMachine._model._xp.WillLevelUp())
        {
            return;
        }

        if (TryShowingFullscreenWindow())
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.options, true);
        }
    }

    public void SidebarButtonPressed()
    {
        if (CacheSlotMachineButtonClick(SidebarButtonPressed))
        {
            return;
        }

        if (_slotMachine._state != SlotMachine.State.Idle && _slotMachine._model._xp.WillLevelUp())
        {
            return;
        }

        if(TryShowingFullscreenWindow() && !string.IsNullOrEmpty(_footprint.globalSidebar))
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.globalSidebar, true, delegate (GameObject go)
            {
                if (go != null)
                {
                    Sidebar sidebar = go.GetComponent<Sidebar>();
                    // The sidebar is told whether it was opened from the lobby (true) or from
                    // inside a machine.
                    sidebar.Setup(!InSlotMachine);
                }
            });
        }
    }

    public void MysteryGiftButtonPressed()
    {
        if (CacheSlotMachineButtonClick(MysteryGiftButtonPressed))
        {
            return;
        }

        if(TryShowingFullscreenWindow())
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.mysteryGiftWindow, true);
        }
    }

    /// <summary>
    /// Requires piggy bank data and no pending level-up; during a transition the request is dropped
    /// instead of cached. The close callback is stored on the window statics once the load is
    /// requested.
    /// </summary>
    public void ShowPiggyBankWindow(Action onCloseCallback = null)
    {
        if (Brain.instance._piggyBankModel == null || !Brain.instance._piggyBankModel.IsPiggyBankDataReady)
        {
            return;
        }

        if (_slotMachine._state != SlotMachine.State.Idle && _slotMachine._model._xp.WillLevelUp())
        {
            return;
        }

        if (_inStateTransition) {
            return;
        }

        if (CacheSlotMachineButtonClick(()=> ShowPiggyBankWindow(onCloseCallback)))
        {
            return;
        }

        if (TryShowingFullscreenWindow())
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.piggyBankWindow, true);
            PiggyBankWindow._onCloseCallback = onCloseCallback;
        }
    }

    public void ShowWinnerBonusRewardScreen()
    {
        if (CacheSlotMachineButtonClick(ShowWinnerBonusRewardScreen))
        {
            return;
        }

        if (TryShowingFullscreenWindow())
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.winnerBonusWindow, true);
        }
    }

    public void ShowMasterStarsScreen()
    {
        if (_slotMachine._state != SlotMachine.State.Idle && _slotMachine._model._xp.WillLevelUp())
        {
            return;
        }

        // Mastery stars never open during a mini game.
        if (_slotMachine._state == SlotMachine.State.MinigGame)
        {
            return;
        }

        if(CacheSlotMachineButtonClick(ShowMasterStarsScreen))
        {
            return;
        }

        if(TryShowingFullscreenWindow())
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.masteryStarsWindow, true);
        }
    }

    /// <summary>
    /// Loaded and instantiated synchronously, with no caching or full-screen gate.
    /// </summary>
    public void ShowTournamentIsntOverScreen() {
        Instantiate(Resources.Load<GameObject>(_footprint.tournamentIsntOverScreen));
    }

    public void ShowDailyStreakReward(ConsecPromoInfo consecInfo)
    {
        if (CacheSlotMachineButtonClick(() => { ShowDailyStreakReward(consecInfo); } ))
        {
            return;
        }

        if(TryShowingFullscreenWindow())
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.dailyStreakReward, true, delegate(GameObject go)
            {
                DailyStreakReward reward = go.GetComponent<DailyStreakReward>();
                reward.Init(consecInfo);
            });
        }
    }

    public void ShowDeviceGuidConflictScreen()
    {
        if (CacheSlotMachineButtonClick(ShowDeviceGuidConflictScreen))
        {
            return;
        }

        // Only one device conflict dialog at a time.
        if (DeviceGuidConflictDialog.instance != null)
        {
            return;
        }

        if (TryShowingFullscreenWindow())
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.deviceGuidConflict, true);
        }
    }

    public void ShowVIPMainWindow(Transform fromPos = null, FullScreenWindow.TransitionType transitionIn = FullScreenWindow.TransitionType.scale)
    {
        // Does nothing when the VIP window already exists; otherwise applies the expand position
        // and transition to the window after it loads.
        if (VipMainWindow.instance == null)
        {
            if (CacheSlotMachineButtonClick(() => { ShowVIPMainWindow(fromPos, transitionIn); }))
            {
                return;
            }

            if (TryShowingFullscreenWindow())
            {
                AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.vipMain, true, delegate (GameObject go)
                {
                    if (go != null)
                    {
                        FullScreenWindow fsw = go.GetComponent<FullScreenWindow>();
                        fsw._expandFromPosition = fromPos;
                        fsw._transitionIn = transitionIn;
                    }
                });
            }
        }
    }
    
    /// <summary>
    /// Waits every frame until the lobby finishes jumping into a theme, then runs the callback.
    /// </summary>
    private IEnumerator ShowPromoAfterThemeEnter(Action cb) {
        while (UILobby.instance._startPlayingAfterJump) {
            yield return 1;
        }

        if (cb != null) {
            cb();
        }
    }

    /// <summary>
    /// Returns true when the promo was shown or scheduled, false when it was refused, deferred by
    /// click caching, or no full-screen slot was granted. A default coin-store sale opens the store
    /// instead, but only on an explicit request; with refer "auto" it returns false.
    /// </summary>
    public bool ShowPromoPopup(Promo promo, Action onCloseCallback = null, string refer = "auto", Transform clickedObject = null)
    {
        if (promo._info.IsCoinStorePromo() && promo._info._saleType == PromoInfo.SaleType.Default) {
            if (refer == "auto") {
                //need to ask for permission this time!
                return false;
            }
            ShowIAPScreen(clickedObject, fromPromo:true);
            return true;
        }

        if (UILobby.instance._startPlayingAfterJump) {
            // While the lobby is still jumping into a theme the popup is shown after that ends;
            // true is returned so the caller counts it as shown and does not queue it again.
            StartCoroutine(ShowPromoAfterThemeEnter(() => { ShowPromoPopup(promo, onCloseCallback, refer); }));            
            return true;
        }

        // A cached click returns false even though the popup will appear later, because the click
        // path replays it.
        if (CacheSlotMachineButtonClick(() => { ShowPromoPopup(promo, onCloseCallback, refer); }))
        {            
            return false;
        }

        if (TryShowingFullscreenWindow())
        {
            PromoManager.instance.LoadPromoBundle(promo._info, refer, delegate(FullScreenWindow fsw) {
                // A failed promo bundle load leaves no window to close, so the transition gate is
                // dropped here; otherwise the caller's close callback is attached to the window.
                if (fsw == null) {
                    _inStateTransition = false;                    
                }
                else if (onCloseCallback != null) {
                    fsw.AddOnCloseCallback(onCloseCallback);
                }
            });
            return true;
        }
        return false;
    }

    /// <summary>
    /// Opens either the daily wheel or the daily bonus depending on game settings, once no daily
    /// window exists and the click needs no caching.
    /// </summary>
    public void ShowDailyBonusWindow()
    {
        if (DailyHourlyWindow.instance == null)
        {
            if (CacheSlotMachineButtonClick(ShowDailyBonusWindow))
            {
                return;
            }

            if (TryShowingFullscreenWindow())
            {
                if (GameSettings.instance._useDailyWheel) {
                    DailyHourlyGiftController._instance.OpenDailyWheel();
                } else {
                    DailyHourlyGiftController._instance.OpenDailyBonus();
                }
            }
        }
    }

    /// <summary>
    /// No click caching: the gift box opens only if no instance exists and a full-screen slot is
    /// granted at once.
    /// </summary>
    public void ShowGiftBoxWindow(Transform fromPos = null)
    {
        if (GiftBoxWindow.instance == null)
        {
            if (TryShowingFullscreenWindow())
            {
                AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.giftBox, true, delegate (GameObject go)
                {
                    if (go != null)
                    {
                        GiftBoxWindow window = go.GetComponent<GiftBoxWindow>();
                        window._expandFromPosition = fromPos;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Picks the tablet or phone dialog, then credits the jackpot once the dialog loads. Classic
    /// builds loop coin audio for a time derived from the amount and the machine's max bet and pass
    /// that bet to the credit animation; other builds pass a 30 argument in its place.
    /// </summary>
    public void ShowJackpotWinnerWindow(double jackpotAmount)
    {
        string path = GameLoadingManager._tabletSlotMachine ? GameSettings.instance._footprint.progressiveWinDialogTablet : GameSettings.instance._footprint.progressiveWinDialogPhone;

        AsynchronousLoadingManager._instance.RequestGameObjectLoad(path, true, delegate (GameObject go) {
            if (go != null)
            {
                JackpotWinnerDialog winner = go.GetComponent<JackpotWinnerDialog>();
                winner._tournamentKey = TournamentDataManager._data.key;

                double maxBetAmount = SlotMachine.instance._model._maxBetAmount;
                if (GameSettings.instance._isClassic)
                {
                    SpewManager.instance.LoopCoinAudio(CreditBalance.AnimationTimeForWinAmountSpew(jackpotAmount, maxBetAmount));
                    CreditBalance.instanceTotalCredits.AddCredits(jackpotAmount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, maxBetAmount);
                }
                else
                {
                    CreditBalance.instanceTotalCredits.AddCredits(jackpotAmount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0d, 30f);
                }

                JackpotCounterManager.instance.SetWin(TournamentDataManager._data.key, jackpotAmount);
            }
        }
        );
    }

    /// <summary>
    /// Uses one tenth of the jackpot as the bet basis, so a 1,000,000 jackpot animates as if the
    /// bet were 100,000; the coin amount shown is the jackpot truncated to a whole number.
    /// </summary>
    public void ShowJackpotWinnerWindowFromBonusWheel(double jackpotAmount, Action onClose = null) {
        string path = GameLoadingManager._tabletSlotMachine ? GameSettings.instance._footprint.progressiveWinDialogTablet : GameSettings.instance._footprint.progressiveWinDialogPhone;

        AsynchronousLoadingManager._instance.RequestGameObjectLoad(path, true, go => {
            if (go == null) {
                return;
            }

            JackpotWinnerDialog winner = go.GetComponent<JackpotWinnerDialog>();
            winner._isDailyWheel = true;
            winner._coinAmount = (long)jackpotAmount;
            winner.AddOnCloseCallback(onClose);
            
            if (GameSettings.instance._isClassic) {
                SpewManager.instance.LoopCoinAudio(CreditBalance.AnimationTimeForWinAmountSpew(jackpotAmount, jackpotAmount / 10d));
                CreditBalance.instanceTotalCredits.AddCredits(jackpotAmount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, jackpotAmount / 10d);
            } else {
                CreditBalance.instanceTotalCredits.AddCredits(jackpotAmount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0d, 30f);
            }            
            
        });
    }

    /// <summary>
    /// Opens the paytable once, optionally jumping to a layout after a number of page skips;
    /// themeStart marks a paytable shown on entering a theme.
    /// </summary>
    public void ShowPaytable(PaytablePage.Layout startLayout = PaytablePage.Layout.None, int numPageSkips = 0, bool themeStart = false)
    {
        if (Paytable.instance == null)
        {
            if (CacheSlotMachineButtonClick(delegate { ShowPaytable(startLayout, numPageSkips, themeStart); }))
            {
                return;
            }

            if(_onMakeAction != null)
            {
                _onMakeAction();
            }

            if (TryShowingFullscreenWindow())
            {   
                AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.paytable, true, delegate(GameObject go)
                {
                    if (go != null)
                    {
                        Paytable paytableInstance = go.GetComponent<Paytable>();
                        paytableInstance._themeStart = themeStart;
                        if (startLayout != PaytablePage.Layout.None)
                        {
                            paytableInstance.SetPageToLayout(startLayout, numPageSkips);
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// Relays the paytable close to listeners of _onPaytableClosed.
    /// </summary>
    public void PaytableClosed()
    {
        if (_onPaytableClosed != null)
        {
            _onPaytableClosed();
        }
    }

    public void ShowTournamentBetDialog()
    {
        if (TournamentBetInterstitial.instance == null)
        {
            if (CacheSlotMachineButtonClick(ShowTournamentBetDialog))
            {
                return;
            }

            if (TryShowingFullscreenWindow())
            {
                AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.betInterstitial, true);
            }
        }
    }

    /// <summary>
    /// Shows the machine's custom tutorial when it has one, otherwise the default tutorial, but
    /// only if the theme lists help screen symbols. A theme flagged to show the paytable on start
    /// then opens it, on a tournament layout when the player may play in a tournament.
    /// </summary>
    public void TryShowEnteringHelp()
    {
        if (CacheSlotMachineButtonClick(TryShowEnteringHelp))
        {
            return;
        }

        MachineSymbolTutorial msTut = (_themeConfig != null && _themeConfig._customTutorial != null) ? _themeConfig._customTutorial : _machineSymbolTutorial;

        if (msTut != null && _themeConfig._helpScreenSymbols != null && _themeConfig._helpScreenSymbols.Length > 0 && TryShowingFullscreenWindow())
        {
            Instantiate(msTut);
        }

        if (_themeConfig != null && _themeConfig._showPaytableOnStart)
        {
            PaytablePage.Layout startLayout = PaytablePage.Layout.None;

            if (!GameSettings.instance._isClassic && TournamentDataManager.instance != null && TournamentDataManager._data != null && TournamentDataManager.instance.CanPlayInTournament())
            {
                // The progressive layout is chosen when a progressive tournament is active,
                // otherwise the plain tournament layout.
                startLayout = (TournamentDataManager.instance.ProgressiveTournamentActive()) ? PaytablePage.Layout.ProgressiveTournament : PaytablePage.Layout.Tournament;
            }

            ShowPaytable(startLayout, 0, true);
        }
    }

    public bool ShowTournamentUi() {
        return false;
    }

    public void ShowTournamentRankingScreen()
    {
        ShowTournamentRankingScreen(false);
    }

    /// <summary>
    /// avoidCache skips click caching; a cached click replays through the parameterless overload,
    /// which passes false.
    /// </summary>
    public void ShowTournamentRankingScreen(bool avoidCache)
    {
        if (!avoidCache && CacheSlotMachineButtonClick(ShowTournamentRankingScreen))
        {
            return;
        }

        if(TryShowingFullscreenWindow())
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.rankScreen, true);
        }
    }

    public void ShowTournamentFacebookIdentityScreen()
    {
        if (CacheSlotMachineButtonClick(ShowTournamentFacebookIdentityScreen))
        {
            return;
        }

        // The identity screen opens only outside the lobby and when tournament play is allowed;
        // the loaded screen is kept so the results screen can hide it first.
        if (TournamentDataManager.instance.CanPlayInTournament(false) && _state != UiState.Lobby && TryShowingFullscreenWindow())
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.identityScreen, true, delegate(GameObject go)
            {
                if (go != null)
                {
                    _tournamentFacebookIdentityScreen = go.GetComponent<TournamentIdentityScreen>();
                }
            });
        }
    }

    /// <summary>
    /// True during a UI transition, a bonus game, or while reels spin or finish a spin; GoBack
    /// turns Back presses into spin requests then.
    /// </summary>
    private bool WaitingOnSlotMachine
    {
        get
        {
            return _inStateTransition || (SlotMachine.instance != null && (SlotMachine.instance._inBonusGame || SlotMachine.instance.IsSpinningOrEndOfSpin));
        }
    }

    /// <summary>
    /// Refuses while loading, while a results view exists, or while results are already flagged as
    /// showing. The lights build uses a slideout that bypasses caching and the full-screen gate;
    /// other builds hide the identity screen and open a full window that clears the flag when
    /// closed.
    /// </summary>
    public bool ShowTournamentResultsScreen(TournamentUserScore data = null, TrackingEventSub5 trackingData = TrackingEventSub5.none)
    {
        if(!Brain.FullyLoaded || TournamentResultsScreenFCE.instance != null || TournamentResultsSlideout.instance != null || TournamentDataManager._showingResults)
        {
            return false;
        }

        bool useSlideout = GameSettings.instance._isLights;
   
        if (!useSlideout)
        {
            if (_tournamentFacebookIdentityScreen != null)
            {
                _tournamentFacebookIdentityScreen.Hide(true);
            }
            if(CacheSlotMachineButtonClick(()=> ShowTournamentResultsScreen(data, trackingData)))
            {
                return false;
            }
        }

        if (useSlideout || TryShowingFullscreenWindow())
        {            
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.resultsScreen, true, delegate(GameObject go) {
                if (go != null) {
                    if (useSlideout)
                    {
                        // set it immediately
                        TournamentResultsSlideout resultsTop = go.GetComponent<TournamentResultsSlideout>();
                        resultsTop.SetData(data);
                    }
                    else
                    {
                        TournamentResultsScreenFCE resultsTop = go.GetComponent<TournamentResultsScreenFCE>();
                        resultsTop.SetData(data);
                        resultsTop.AddOnCloseCallback(() => TournamentDataManager._showingResults = false);
                    }

                    TournamentDataManager._showingResults = true;
                }
            });
            return true;
        }

        FC.Debug.LogWarning("TRY SHOWING FULLSCREEN WINDOW FAILED FOR TOURNAMENT RESULTS SCREEN");
        return false;
    }

    public bool ShowTournamentsUnlockedScreen() {
        return true;
    }

    /// <summary>
    /// _blackIsClicked is true only for the duration of Hide, so code running inside it can tell
    /// the window was closed by a click on the overlay.
    /// </summary>
    public void BlackClicked()
    {
        if (_currentFullScreenWindow != null && _currentFullScreenWindow.CanCloseFromBlackClick())
        {
            _blackIsClicked = true;
            _currentFullScreenWindow.Hide();
            _blackIsClicked = false;
        }
    }

    /// <summary>
    /// Grants a full-screen slot by raising the transition gate, so after a true result the caller
    /// must open a window or clear _inStateTransition on failure. Pending stars run before the
    /// checks, even when the answer is false; it refuses before full load, while a new save is
    /// pending, or while levelling up outside the lobby.
    /// </summary>
    public bool TryShowingFullscreenWindow()
    {
        if (!Brain.FullyLoaded)
        {
            return false;
        }

        if (_pendingExpManagerStars != null)
        {
            _pendingExpManagerStars();
        }

        if(_getNewestSave)
        {
            return false;
        }

        if (!IsInLobby() && ExpManager.instance.IsLevelingUp())
        {
            return false;
        }

        _inStateTransition = true;
        return true;
    }

    // we dont have a back button anymore, this is just a go back command
    public bool GoBack(bool lobbyFromFSW = false)
    {
        // Returns true whenever the press was consumed, including during a transition, where it is
        // silently ignored.
        if (_inStateTransition)
        {
            FC.Debug.Log("UiManager.GoBack - _inStateTransition");
            return true;
        }

        switch (_state)
        {
            // if we are in the lobby, the phone's back button will close the app (android only)
            case UiState.Lobby:
                FC.Debug.Log("UiManager.GoBack - Lobby");
                instance.QuitButtonPressed();
                return true;

            // if we are in game, hitting the back button begins the spin or ends 
            case UiState.SlotMachine:
                // During a spin, bonus game, transition or remaining special spins, Back becomes a
                // spin request.
                if (WaitingOnSlotMachine || SlotMachine.instance._model._numSpecialSpins > 0)
                {
                    SpinReels();
                }
                else
                {
                    // Leaving the machine may show the tournament-not-over screen in place of
                    // going to the lobby.
                    if (GameSettings.instance._useTournamentIsntOver && TournamentIsntOverScreen.ShouldShow())
                    {
                        ShowTournamentIsntOverScreen();
                    }
                    else
                    {
                        ShowLobby();
                    }
                }
                return true;

            case UiState.FullScreenWindow:
                FC.Debug.Log("UiManager.GoBack - FullScreenWindow");
                // With lobbyFromFSW the lobby is requested right after the window starts hiding.
                _currentFullScreenWindow.Hide();
                if (lobbyFromFSW)
                {
                    ShowLobby();
                }
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Completion step of an animated lobby hide: re-enables UI and machine buttons, hides the
    /// lobby views and middle screen, and drops the transition gate. Classic builds with a finite
    /// lobby first snap the scroll content to the hide position.
    /// </summary>
    public void UnloadLobby()
    {
        if (GameSettings.instance._isClassic && !GameSettings.instance._useInfiniteLobby)
        {
            UILobby.instance._scrollRectTransform.localPosition = GetLobbyHidePosition();
        }

        SetUiButtonStatus(true);
        SetSlotMachineButtonStatus(true);

        UILobby.instance.Hide();
        UILobbyMap.Hide();

        if (_mainScreenMiddle != null)
        {
            _mainScreenMiddle._go.SetActive(false);
        }
        _inStateTransition = false;
    }

    /// <summary>
    /// Keeps the lobby's shown x and negates _lobbyPositionOut.y; with the defaults the result is
    /// (shown x, 1000).
    /// </summary>
    Vector2 GetLobbyHidePosition()
    {
        return new Vector2(UILobby.instance._scrollRectShownPos.x, -_lobbyPositionOut.y);
    }

    /// <summary>
    /// Animated hides disable buttons, raise the gate and slide the lobby away with one of three
    /// tweens whose completion re-enables input; the immediate path enables the machine buttons and
    /// hides everything at once. Both end by stopping the credit animation and unloading assets
    /// after 1 second.
    /// </summary>
    public void HideLobby(bool immediately = false)
    {
        if (!immediately)
        {
            SetUiButtonStatus(false);
            SetSlotMachineButtonStatus(false);
            _inStateTransition = true;

            // Declared as null first so the handler can refer to itself and unsubscribe after its
            // first run, turning the bottom bar off once its hide animation ends.
            System.Action lbbHideComplete = null;
            lbbHideComplete = delegate
            {
                LobbyBottomBar.instance.gameObject.SetActive(false);
                LobbyBottomBar._onHideComplete -= lbbHideComplete;
            };
            LobbyBottomBar._onHideComplete += lbbHideComplete;

            LobbyBottomBar.instance.Hide();
            if (TournamentLobbySideBar.instance != null)
            {
                TournamentLobbySideBar.instance.Hide(true);
            }

            // Without the lobby object the middle screen tweens over 0.5 seconds and its
            // completion does the work UnloadLobby would otherwise do.
            if (UILobby.instance == null)
            {
                Vector3 lobbyOutPos = _mainScreenMiddle._startPosition;
                HOTween.To(
                    _mainScreenMiddle._t,
                    0.5f,
                    new TweenParms().Prop("localPosition",lobbyOutPos).Ease(EaseType.EaseInCubic).OnComplete(delegate
                    {
                        SetUiButtonStatus(true);
                        SetSlotMachineButtonStatus(true);
                        _mainScreenMiddle._go.SetActive(false);
                        _inStateTransition = false;
                    })
                );
            }
            else if(ThemeSelectorAnimation._runningInstance != null)
            {
                // A running theme selector animation decides the timing and calls UnloadLobby when
                // the machine has loaded.
                ThemeSelectorAnimation._runningInstance.OnMachineLoad(new Action(UnloadLobby));
            }
            else
            {
                float time = 0.3f;

                // Slides the scroll content to the hide position over 0.3 seconds, then
                // UnloadLobby finishes the hide.
                DG.Tweening.DOTween.To(
                        delegate() { return UILobby.instance._scrollRectTransform.localPosition; },
                        delegate(Vector3 x) { UILobby.instance._scrollRectTransform.localPosition = x; },
                        GetLobbyHidePosition(),
                        time
                    ).SetEase(DG.Tweening.Ease.InCubic).OnComplete(UnloadLobby);
            }

            tk2dFcButtonWrapper backButton = LobbyTopBar.instance._backButton;
            if (backButton != null)
            {
                backButton.Show(true, 0.5f);
                // Only z changes, placing the back button at -1 so it draws in front.
                backButton.transform.localPosition = new Vector3(backButton.transform.localPosition.x, backButton.transform.localPosition.y, -1f);
            }

            SetQuitButtonStatus(false, 0.5f);
        }
        else
        {
            SetUiButtonStatus(true);
            SetSlotMachineButtonStatus(true);
            SetQuitButtonStatus(false, 0f);
            LobbyTopBar.instance._backButton.Show(true, 0);
            UILobby.instance.Hide();
            UILobbyMap.Hide();

            if (_mainScreenMiddle != null)
            {
                _mainScreenMiddle._go.SetActive(false);
            }
        }

        CreditBalance.instanceTotalCredits.StopCreditsAnimation();
        LobbyTopBar.instance.EnableDebugButtons(false);

        UnloadAssets(1f);
    }

    /// <summary>
    /// The destroyed-object checks rely on Unity's overloaded equality. ignoreTimer defaults to
    /// true, so the 3-second throttle applies only to callers passing false: a run at Time.time 10
    /// blocks such callers until 13, returning null.
    /// </summary>
    public Coroutine UnloadAssets(float delay, bool ignoreTimer = true) {
        if (this == null || gameObject == null) {
            return null;
        }

        if (ignoreTimer || Time.time >= _nextUnloadTime) {
            _nextUnloadTime = Time.time + 3f;
            return StartCoroutine(UnloadAssetsCor(delay));
        }
        return null;
    }

    /// <summary>
    /// Waits the delay, unloads unused assets, lets one frame pass, then forces a managed garbage
    /// collection.
    /// </summary>
    private IEnumerator UnloadAssetsCor(float delay) {
        if (delay > 0f) {
            yield return new WaitForSeconds(delay);
        }
        yield return Resources.UnloadUnusedAssets();
        yield return 1;
        System.GC.Collect();
    }

    private IEnumerator LoadSlotMachineAtStartup()
    {
        while (_slotMachineUi == null || !Brain.FullyLoaded)
        {
            yield return 1;
        }
    }

    /// <summary>
    /// The infinite lobby shows without the slide animation; other lobbies animate in.
    /// </summary>
    public void ShowLobby()
    {
        ShowLobby(GameSettings.instance._useInfiniteLobby);
    }

    /// <summary>
    /// Returns to the lobby unless a free or special spin is pending or the player is levelling up.
    /// It commits lobby state first, then either animates the lobby in with the gate raised until
    /// the tween ends, or snaps it into place; both paths disable the machine, reset buttons and
    /// load tournaments, and a shared tail ends the tournament and unloads assets after 2 seconds.
    /// </summary>
    public void ShowLobby(bool immediately, bool onFirstLoad = false)
    {
        // no lobby from a slot machine if its a free game or special game.
        if (_slotMachine != null && _slotMachine._model._themeConfig != null)
        {
            if (_slotMachine._model._numFreeSpins > 0 || _slotMachine._model._numSpecialSpins > 0)
            {
                return;
            }
        }
        
        FC.Debug.Log("UiManager.ShowLobby: " + GetCurrentStateDebugInfo());

        // Leaving while a level-up plays would lose it, so the request is refused and logged.
        if (ExpManager.instance.IsLevelingUp())
        {
            FC.Debug.LogError("Cannot return to the lobby because we are leveling up!");
            return;
        }

        // Saving and purchase refresh are skipped on the first lobby shown at load, when data was
        // just read.
        if (!onFirstLoad)
        {
            DataPersister.instance.SaveData(true, false);
            IAPManager.instance.RefreshPurchaseData();
        }

        LobbyTopBar.instance.EnableDebugButtons(true);
        LobbyTopBar.instance.SetupForLobby(immediately);
        CreditBalance.instanceTotalCredits.StopCreditsAnimation();

        _state = UiState.Lobby;
        _parentState = UiState.Lobby;
        SetPhysicsSettings();

        // The machine gets BeforeDisable and its paylines are hidden before it is deactivated
        // further down.
        if (SlotMachine.instance != null)
        {
            SlotMachine.instance.BeforeDisable();

            if (PaylineController.instance != null)
            {
                PaylineController.instance.Hide();
            }
        }

        if (SliderFreeSpins.instance != null && SliderFreeSpins.instance._go.activeInHierarchy)
        {
            SliderFreeSpins.instance.Hide();
        }

        if (UILobby.instance != null && UILobby.instance._instantShow)
        {
            UILobby.instance.Show();
        }

        UILobbyMap.Show();

        // Lobby popups are tried only on the animated path.
        if (!immediately)
        {
            PromoManager.instance.TryShowingLobbyPopUps();
        }
        
        PlayFirstMusic();

        LobbyBottomBar.instance.gameObject.SetActive(true);

        if (!onFirstLoad)
        {
            LobbyBottomBar.instance.Show();
        }

        // Input stays off while the lobby slides in; the tween completion disables the machine,
        // restores buttons and drops the gate.
        if (!immediately)
        {         
            SetSlotMachineButtonStatus(false);
            SetUiButtonStatus(false);
            _inStateTransition = true;
            
            FCSoundClip slideOut = AudioPlayer.instance._globalAudio._menuSlideClosedOut;
            if (slideOut != null && slideOut._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(slideOut, 0f, 1f);
            }

            if (SpewManager.instance != null)
            {
                SpewManager.instance.StartDisabling();
            }

            if (TournamentLobbySideBar.instance != null)
            {
                TournamentLobbySideBar.instance.Reset();
                TournamentLobbySideBar.instance.ShowCollapsed();
            }

            LobbyTopBar.instance.RunCollapseAnimation(0.5f);

            // Without the lobby object the middle screen returns to its start position over 0.5
            // seconds.
            if (UILobby.instance == null)
            {
                HOTween.To(
                    _mainScreenMiddle._t,
                    0.5f,
                    new TweenParms().Prop("localPosition", _mainScreenMiddle._startPosition).Ease(EaseType.EaseOutCubic).OnComplete(delegate
                    {
                        if (SlotMachine.instance != null)
                        {
                            SlotMachine.instance.enabled = false;
                            SlotMachine.instance.gameObject.SetActive(false);
                        }

                        SetUiButtonsToProperStatus();

                        _inStateTransition = false;
                        if (SpewManager.instance != null)
                        {
                            SpewManager.instance.DisableGameObject();
                        }

                    })
                );
            }
            else
            {
                // Slides the scroll content back to its shown position over 1 second, then unlocks
                // the lobby that HideLobbyAndLoadSlotMachine locked.
                DG.Tweening.DOTween.To(
                        delegate() { return UILobby.instance._scrollRectTransform.localPosition; },
                        delegate(Vector3 x) { UILobby.instance._scrollRectTransform.localPosition = x; },
                        UILobby.instance._scrollRectShownPos,
                        1f
                    ).SetEase(DG.Tweening.Ease.InQuint).OnComplete(delegate
                    {
                        if (SlotMachine.instance != null)
                        {
                            SlotMachine.instance.enabled = false;
                            SlotMachine.instance.gameObject.SetActive(false);
                        }

                        SetUiButtonsToProperStatus();

                        _inStateTransition = false;
                        UILobby.instance.SetLockStatus(false);
                        if (SpewManager.instance != null)
                        {
                            SpewManager.instance.DisableGameObject();
                        }
                        
                        if (GameSettings.instance._useInfiniteLobby)
                        {
                            UILobby.instance.InfiniteLobbyIntroAnimation();
                        }
                    });
            }

            if (LobbyTopBar.instance._backButton != null)
            {
                LobbyTopBar.instance._backButton.Show(false, 0.5f);
            }

            SetQuitButtonStatus(true, 0.5f);

            if (_onLobbyShow != null)
            {
                _onLobbyShow();
            }

            TournamentDataManager.instance.LoadTournaments(false);
        }
        else
        {
            // Immediate path: positions, machine shutdown and button states are applied in the
            // same frame.
            LobbyTopBar.instance.RunCollapseAnimation(0f);

            if (UILobby.instance != null)
            {
                UILobby.instance._scrollRectTransform.localPosition = UILobby.instance._scrollRectShownPos;
                UILobby.instance.SetLockStatus(false);
            }
            else
            {
                _mainScreenMiddle._t.localPosition = _mainScreenMiddle._startPosition;
            }

            if (SlotMachine.instance != null)
            {
                SlotMachine.instance.enabled = false;
                SlotMachine.instance.gameObject.SetActive(false);
            }

            SetUiButtonsToProperStatus();

            _inStateTransition = false;
            // The machine is already disabled here, so SetUiButtonsToProperStatus left its buttons
            // alone; they are switched off explicitly.
            SetSlotMachineButtonStatus(false);
            if (SpewManager.instance != null)
            {
                SpewManager.instance.DisableGameObject();
            }

            if (LobbyTopBar.instance._backButton != null)
            {
                LobbyTopBar.instance._backButton.Show(false, 0f);
            }

            SetQuitButtonStatus(true, 0f);

            TournamentDataManager.instance.LoadTournaments(false);

            // The first lobby shown during loading skips the sidebar reset and the infinite lobby
            // intro, which PlayGameLoadedAnimations can run later.
            if(TournamentLobbySideBar.instance != null && !onFirstLoad)
            {
                TournamentLobbySideBar.instance.Reset();
                TournamentLobbySideBar.instance.ShowCollapsed();
            }

            if (GameSettings.instance._useInfiniteLobby && !onFirstLoad)
            {
                UILobby.instance.InfiniteLobbyIntroAnimation();
            }

            if (_onLobbyShow != null)
            {
                _onLobbyShow();
            }
        }

        // Shared tail for both paths: support badge refresh, tournament end, payline shutdown
        // after the current animation, a connection check, and an asset sweep after 2 seconds.
        LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();
        TournamentDataManager.instance.EndTournament(false);
        if (PaylineController.instance != null)
        {
            PaylineController.instance.StopAfterNextAnimFinishes();
        }
        RemoteSaves.instance.CheckConnection();
        instance.UnloadAssets(2);
    }

    IEnumerator LoadTournamentsAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        TournamentDataManager.instance.LoadTournaments(false);
    }

    public void ShowNewVersionAvailableDialog(bool required = true)
    {
        if (TryShowingFullscreenWindow()) {
            if (DeviceGuidConflictDialog.instance != null) {
                DeviceGuidConflictDialog.instance.Hide(true);
            }

            if (NewVersionAvailableDialog.instance != null && NewVersionAvailableDialog.instance.Shown()) {
                return;
            }
        }
    }

    public void ShowCollectChestWindow()
    {
        AsynchronousLoadingManager._instance.RequestGameObjectLoad(
            _footprint.hourlyBonusPopup,
            true,
            delegate(GameObject go)
            {
                if (go != null) {
                    go.transform.SetParent(_canvas.transform);
                }
            }
        );
    }

    public void ShowFriendInvitedWindow() {
        Brain.instance.ShowGenericInfoMessage(
            "Your friend bonus will be upgraded once your friend accepts your invite.",
            null,
            "OK",
            "WELL DONE!");
    }

    public void ShowIncentivizedPushWindow()
    {

    }

    /// <summary>
    /// Case-insensitive lookup; returns null for unknown ids.
    /// </summary>
    public SlotMachineLobbyConfig GetThemeConfig(string themeId)
    {
        return (_themeConfigs.ContainsKey(themeId.ToLower())) ? _themeConfigs[themeId.ToLower()] : null;
    }

    /// <summary>
    /// Valid means known and not tagged ComingSoon.
    /// </summary>
    public bool IsThemeValidForGame(string themeId)
    {
        return (_themeConfigs != null && _themeConfigs.ContainsKey(themeId.ToLower()) && _themeConfigs[themeId.ToLower()]._TagType != ThemeSelectorTags.TagType.ComingSoon);
    }

    /// <summary>
    /// Counts configs whose tag is not ComingSoon; an empty dictionary gives 0.
    /// </summary>
    public int GetNumPlayableThemes()
    {
        int numThemes = 0;

        if (_themeConfigs != null && _themeConfigs.Count > 0)
        {
            Dictionary<string, SlotMachineLobbyConfig>.ValueCollection vals = _themeConfigs.Values;
            foreach (SlotMachineLobbyConfig v in vals)
            {
                if (v._TagType != ThemeSelectorTags.TagType.ComingSoon)
                {
                    ++numThemes;
                }
            }
        }

        return numThemes;
    }

    /// <summary>
    /// Stricter than checking _state: a pending transition, a callback waiting for the last window
    /// to hide, a click waiting for the spin to end, or a click waiting for a transition each make
    /// it false.
    /// </summary>
    public static bool IsInLobby() {
        if (instance == null) {
            return false;
        }

        if (instance._state != UiState.Lobby) {
            return false;
        }

        if (instance._inStateTransition) {
            return false;
        }

        if (FullScreenWindow._lastWindowHidingCallback != null) {
            return false;
        }

        if (instance._onSlotMachineButtonEnableCallback != null) {
            return false;
        }

        if (instance._callAfterTransition == true) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Opens a dialog only when none exists; a request made while one is showing is dropped, not
    /// queued.
    /// </summary>
    public void ShowGenericDialog(string title, string bodyText, Action<bool> callback, string yesButtonText = "Yes", string noButtonText = "No")
    {
        if (GenericDialog.instance == null)
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.generic, true, delegate(GameObject go)
            {
                if (go != null)
                {
                    GenericDialog dialog = go.GetComponent<GenericDialog>();
                    dialog.SetData(title, bodyText, callback, yesButtonText, noButtonText);
                }
            });
        }
    }

    /// <summary>
    /// Any downloading dialog is hidden first. The cloud sync prefab is instantiated synchronously,
    /// and SetData is called on CloudSyncDialog.instance in the same frame, so the instantiated
    /// dialog must have set that instance by then.
    /// </summary>
    public void ShowCloudSyncDialog(string bodyText1, string bodyText2, Action<CloudSyncDialog.CloudSyncData> callback, string newSaveJson, string newSaveGuid, int newSaveRid, int newSaveVersion)
    {
        DownloadingAndErrorDialog dld = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
        if (dld != null)
        {
            dld.HideImmediately();
        }

        if (CloudSyncDialog.instance == null)
        {
            GameObject go = (Resources.Load(GameSettings.instance._footprint.cloudSync) as GameObject);
            Instantiate(go);
        }
        CloudSyncDialog.instance.SetData(bodyText1, bodyText2, callback, newSaveJson, newSaveGuid, newSaveRid, newSaveVersion);
    }

    /// <summary>
    /// Machine buttons turn off only when a loaded theme sits under the window; the underlying
    /// screen is recorded before _state becomes FullScreenWindow.
    /// </summary>
    public void OnOtherUiOpen(iWindow window) {
        if (_parentState == UiState.SlotMachine && _slotMachine != null && _slotMachine._themeLoaded) {
            SetSlotMachineButtonStatus(false);
        }
        _lastState = _parentState;
        _state = UiState.FullScreenWindow;
    }

    public void UpdateUIButtonStatusToWindow(iWindow window)
    {
        SetUiButtonStatus(false);
    }

    /// <summary>
    /// Any click cached for the end of a spin is discarded before machine buttons are re-enabled,
    /// so SetSlotMachineButtonStatusForSpin finds nothing to run. State then returns to
    /// _parentState with matching time settings, and lobby popups are tried if no promo has been
    /// seen.
    /// </summary>
    public void OnOtherUiClosed()
    {
        if (_parentState == UiState.SlotMachine && _slotMachine != null && _slotMachine._themeLoaded)
        {
            _onSlotMachineButtonEnableCallback = null;
            SetSlotMachineButtonStatusForSpin(true);
            SetSlotMachineButtonStatus(true);
        }
        SetUiButtonsToProperStatus();
        _state = _parentState;
        SetPhysicsSettings();

        if (!PromoManager._seenPromo)
        {
            PromoManager.instance.TryShowingLobbyPopUps();
        }
    }

    /// <summary>
    /// On enable, the stored callback is copied and cleared before it runs, so the callback can
    /// cache a new click without that click being wiped; on disable the big win message is hidden.
    /// </summary>
    public void SetSlotMachineButtonStatusForSpin(bool status)
    {
        _slotMachineButtonsEnabled = status;

        if (status)
        {
            if (_onSlotMachineButtonEnableCallback != null)
            {
                Action onEnableCallback = _onSlotMachineButtonEnableCallback;
                _onSlotMachineButtonEnableCallback = null;
                FC.Debug.Log("running callback 1");
                
                onEnableCallback();
            }
        }
        else
        {
            BigWinText.instance.HideBigWinMessage(false);
        }      
    }
    
    /// <summary>
    /// No-op when the requested state is already set. Enabling also calls SpinAgain and resets the
    /// bet buttons; disabling hides the big win message unless asked not to or a level-up is
    /// playing.
    /// </summary>
    public void SetSlotMachineButtonStatus(bool status, bool hideBigWinMessage = true)
    {
        if (_slotMachineUi == null || _slotMachineUi._slotMachineButtonStatus == status)
        {
            return;
        }

        _slotMachineUi._slotMachineButtonStatus = status;

        for (int i = 0; i < _slotMachineUi._slotMachineButtons.Length; ++i)
        {
            tk2dFcButtonWrapper button = _slotMachineUi._slotMachineButtons[i];
            button.Enabled = status;
        }

        for (int i = 0; i < _slotMachineUi._reelBgButtons.Length; ++i)
        {
            tk2dButton button = _slotMachineUi._reelBgButtons[i];
            button.enabled = status;
        }

        if (!status && hideBigWinMessage && !ExpManager.instance.IsLevelingUp())
        {
            BigWinText.instance.HideBigWinMessage(false);
        }

        if (status)
        {
            _slotMachine.SpinAgain();
            _slotMachine.SetBetButtonsNormal();
        }
    }

    /// <summary>
    /// Reads the component enabled flag of the first button, so the list must not be empty.
    /// </summary>
    public bool GetUiButtonStatus()
    {
        return _uiButtons[0].enabled;
    }

    public void SetUiButtonStatus(bool status)
    {
        for (int i = 0; i < _uiButtons.Count; ++i)
        {
            if (_uiButtons[i] != null)
            {
                _uiButtons[i].Enabled = status;
            }
        }
    }

    /// <summary>
    /// Buttons are enabled only when no full-screen window is open and the lobby exists and has
    /// loaded; machine buttons follow the same value while a machine is enabled.
    /// </summary>
    public void SetUiButtonsToProperStatus()
    {
        bool newStatus = false;
        if (_currentFullScreenWindow == null)
        {
            newStatus = true;
        }

        if (UILobby.instance == null || !UILobby.instance._loaded)
        {
            newStatus = false;
        }

        SetUiButtonStatus(newStatus);

        if (SlotMachine.instance != null && SlotMachine.instance.enabled)
        {
            SetSlotMachineButtonStatus(newStatus);
        }
    }

    /// <summary>
    /// Fires _onBlackScreenChanged even when the overlay image is missing. Showing moves the
    /// overlay to the svUI layer; an animated change tweens the color linearly over duration after
    /// delay and deactivates the object once a hide completes, while a non-animated change sets
    /// color and activity at once.
    /// </summary>
    public void SetBlackStatus(bool status, bool animated = false, float duration = 2, float delay = 0, float alpha = 0.8f)
    {
        if (status == _blackStatus)
        { return; }
        _blackStatus = status;

        if (_onBlackScreenChanged != null) {
            _onBlackScreenChanged(_blackStatus);
        }

        if (_blackTween != null && !_blackTween.destroyed && !_blackTween.isComplete)
        {
            _blackTween.Kill();
        }
        
        Color blackColor = (status) ? new Color(0, 0, 0, alpha) : new Color(0, 0, 0, 0);
                
        if (_black == null || _black.gameObject == null)
        {
            return;
        }

        if (animated || status) {
            HelperMethods.ChangeLayer(_black.gameObject, "svUI");
        }
        
        UnityEngine.UI.Button blackButton = _black.GetComponent<UnityEngine.UI.Button>();
        if (blackButton != null) {
            blackButton.interactable = status;
        }

        if (animated)
        {
            if (status)
            {
                // The overlay is enabled before the fade-in so the tween is visible from its first
                // frame.
                if (!_black.gameObject.activeSelf || (blackButton != null && !blackButton.interactable)) {
                    _black.enabled = true;
                    _black.gameObject.SetActive(true);
                }
            }

            FC.Debug.Log(Time.realtimeSinceStartup + ": setting black status: " + status);

            _blackTween = HOTween.To(_black, duration,
                new TweenParms().Prop("color", blackColor).Delay(delay).Ease(EaseType.Linear).OnComplete(delegate(TweenEvent p_callbackData)
                {
                    if (!status)
                    {
                        _black.enabled = false;
                        _black.gameObject.SetActive(false);
                        HelperMethods.ChangeLayer(_black.gameObject, "svUI");
                    }
                })
            );
        }
        else
        {
            if (blackButton != null) {
                blackButton.interactable = status;
            }
            _black.gameObject.SetActive(status);
            _black.color = blackColor;
        }
    }

    /// <summary>
    /// A "From" tween: the white image starts fully opaque and fades to its current color, active
    /// only between tween start and completion.
    /// </summary>
    public void FadeFromWhite(float time, float delay)
    {
        if(_white == null)
        {
            return;
        }

        HOTween.From(_white, time,
                    new TweenParms().Prop("color", new Color(1, 1, 1, 1)).Delay(delay).OnStart(delegate(TweenEvent data)
                    {
                       FC.Debug.Log("on start");
                        _white.gameObject.SetActive(true);
                    }).OnComplete(delegate(TweenEvent data)
                    {
                        _white.gameObject.SetActive(false);
                    })
        );
    }

    public void SetTopBarCanGreyOut(bool status = true)
    {
        LobbyTopBar.instance.MoveAboveBlack(!status, true);
    }

    /// <summary>
    /// Debug string that also reports the frame count with thousands separators.
    /// </summary>
    public string GetCurrentStateDebugInfo()
    {
        SlotMachine slotMachine = SlotMachine.instance;
        return string.Format("lobbyState={0}, gameState={1}, machineTheme={2}, machineState={3}, frame={4:N0}",
            UiManager.instance._state,
            GetCurrentGameState(),
            slotMachine != null && slotMachine._themeConfig != null ? slotMachine._themeConfig._id : "null",
            slotMachine != null ? slotMachine._state.ToString() : "null",
            Time.frameCount
        );
    }

    /// <summary>
    /// An enabled machine means the player is in a machine; anything else reports Lobby.
    /// </summary>
    public GameState GetCurrentGameState()
    {
        if (SlotMachine.instance != null && SlotMachine.instance.enabled)
        {
            return GameState.SlotMachine;
        }
        return GameState.Lobby;
    }

    public string GetCurrentGameStateTheme()
    {
        GameState gameState = GetCurrentGameState();
        if (gameState == GameState.SlotMachine)
        {
            return SlotMachine.instance._themeId;
        }
        return gameState.ToString();
    }

    /// <summary>
    /// The machine UI has two text lines, and each helper activates one and deactivates the other
    /// so only one message shows.
    /// </summary>
    public void ShowFreeSpinsRemaining(int cnt)
    {
        _slotMachineUi._xPaysY.text = string.Format("{0} free spins remaining.", cnt);

        _slotMachineUi._xPaysY.gameObject.SetActive(true);
        _slotMachineUi._youWonX.gameObject.SetActive(false);
    }

    public void ShowTextJackpotLevel()
    {
        _slotMachineUi._xPaysY.gameObject.SetActive(false);
        _slotMachineUi._youWonX.gameObject.SetActive(true);
    }

    public void ShowTextXPaysY(int cnt, string symbolName, double winAmount, int paylineId)
    {
        // With 3, "Cherry" and 12500 this reads "3 x Cherry pays 12,500." using the current
        // culture's number grouping.
        _slotMachineUi._xPaysY.text = string.Format("{0} x {1} pays {2:N0}.", cnt, symbolName, winAmount);

        _slotMachineUi._xPaysY.gameObject.SetActive(true);
        _slotMachineUi._youWonX.gameObject.SetActive(false);
    }

    public void ShowTextXPaylinesWinsY(int numPaylines, double winAmount)
    {
        // One payline uses the singular word; any other count, including 0, uses the plural.
        if (numPaylines == 1)
        {
            _slotMachineUi._youWonX.text = string.Format("{0} payline wins {1:N0}!", numPaylines, winAmount);
        }
        else
        {
            _slotMachineUi._youWonX.text = string.Format("{0} paylines wins {1:N0}!", numPaylines, winAmount);
        }

        _slotMachineUi._xPaysY.gameObject.SetActive(false);
        _slotMachineUi._youWonX.gameObject.SetActive(true);
    }

    public void ShowTextYouWonX(string win)
    {
        _slotMachineUi._youWonX.text = string.Format("You won {0}!", win);

        _slotMachineUi._xPaysY.gameObject.SetActive(false);
        _slotMachineUi._youWonX.gameObject.SetActive(true);
    }

    public void ShowOutOfCoins()
    {
        Tracking.CompleteObjective(TrackingObjective.SawOutOfMoneyMessage);

        _slotMachineUi._youWonX.text = "You're out of coins. Get more now!";
        _slotMachineUi._xPaysY.gameObject.SetActive(false);
        _slotMachineUi._youWonX.gameObject.SetActive(true);
    }

    /// <summary>
    /// The counter is read before it is incremented, so values 0, 1, 2, 3 show the default lines
    /// message, the unlock hint, the bet hint, then the default again; 4 gives remainder 1.
    /// </summary>
    public void ShowMessageRotation()
    {
        int rotationPart = _messageRotator % MAX_LINES_PLAYED_MESSAGES;
        _messageRotator++;

        switch (rotationPart)
        {
            case 0:
                ShowLinesPlayed();
                break;

            case 1:
                ShowLinesPlayed("Level up to unlock scene!");
                break;

            case 2:
                ShowLinesPlayed("Bigger bets level up faster!");
                break;
        }
    }

    public void ShowLinesPlayed(string otherMsg = null)
    {
        _slotMachineUi._xPaysY.gameObject.SetActive(false);
        _slotMachineUi._youWonX.gameObject.SetActive(true);

        if (otherMsg == null)
        {
            _slotMachineUi._youWonX.text = "Playing 30 lines - Good Luck!";
        }
        else
        {
            _slotMachineUi._youWonX.text = otherMsg;
        }
    }

    /// <summary>
    /// Greying the plus button also hides the plus and max-bet effects when they exist.
    /// </summary>
    public void SetBetPlusGrey(bool isGrey)
    {
        _slotMachineUi._betPlus.Interactable = !isGrey;
        if (_slotMachineUi._betPlusFX != null)
        {
            _slotMachineUi._betPlusFX.SetActive(!isGrey);
        }

        if (_slotMachineUi._betMaxFX != null)
        {
            _slotMachineUi._betMaxFX.SetActive(!isGrey);
        }
    }

    public void SetMaxBetGrey(bool isGrey)
    {
        _slotMachineUi._maxBet.Interactable = !isGrey;
    }

    public void SetBetMinusGrey(bool isGrey)
    {
        _slotMachineUi._betMinus.Interactable = !isGrey;
    }

    public void SetInStateTransition(bool value)
    {
        _inStateTransition = value;
    }

    public void GenericMoveTransformInArc(Transform prize, Vector3 endPos, float totalTime, float arcAmount = 250f, Action onDoneCb = null)
    {        
        StartCoroutine(GenericMoveTransformInArcCor(prize, endPos, totalTime, arcAmount, onDoneCb));
    }

    /// <summary>
    /// Moves the transform 100 units closer on z than the nearer endpoint, then blends a straight
    /// lerp with a sideways offset perpendicular to the path. Moving along +x gives Cross((1,0,0),
    /// forward) = (0,-1,0), so with arcAmount 250 the bow bulges toward -y by up to 250 units,
    /// shaped by the curves.
    /// </summary>
    private IEnumerator GenericMoveTransformInArcCor(Transform prize, Vector3 endPos, float totalTime, float arcAmount, Action onDoneCb)
    {
        Vector3 startPos = prize.position;

        float time = 0f;

        startPos.z = Mathf.Min(endPos.z, startPos.z) - 100;
        endPos.z = startPos.z;

        prize.position = startPos;

        Vector3 diff = (endPos - startPos).normalized;
        Vector3 upVec = Vector3.Cross(diff, Vector3.forward) * arcAmount;
        upVec.z = 0;

        while (true)
        {
            // Each frame advances t by elapsed time over totalTime; the last frame is applied with
            // t at or past 1 before the loop ends and onDoneCb runs.
            yield return 1;
            time += Time.deltaTime;

            float t = time / totalTime;
            prize.position = Vector3.Lerp(startPos, endPos, _prizeMoveCurve.Evaluate(t)) + Vector3.Lerp(Vector3.zero, upVec, _prizeMoveCurveUp.Evaluate(t));

            if (t >= 1f)
            { break; }
        }

        if (onDoneCb != null)
        {
            onDoneCb();
        }
    }

    public void ResetDataAndLoadSave(string json, string newGuid, int expectedRandomId)
    {
        StartCoroutine(ResetDataAndLoadSaveCor(json, newGuid, expectedRandomId));
    }

    /// <summary>
    /// Resets without wiping downloads, then replaces the data with the downloaded save; once that
    /// finishes the downloading dialog is hidden, the lobby shown instantly, the pending-save flag
    /// cleared and the new guid recorded.
    /// </summary>
    private IEnumerator ResetDataAndLoadSaveCor(string json, string newGuid, int expectedRandomId)
    {
        yield return ResetData(false, delegate() {
            SetUiButtonStatus(false);
            // reset save data while preload dialog is spinning
            DataPersister.instance.ReplaceDataWithDownloadedSave(json, newGuid, expectedRandomId, delegate
            {
                DownloadingAndErrorDialog dld = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
                if (dld != null)
                {
                    dld.HideImmediately();
                }

                ShowLobby(true);
                _getNewestSave = false;
                HelperMethods.LaunchedGameAndGuidHasBeenSet(newGuid);

            });
        });
    }

    /// <summary>
    /// Waits each frame until the lobby is up and settled, or stops waiting early when the
    /// downloading dialog is already open as a window, then disables buttons, waits a quarter
    /// second and retries with the manual path.
    /// </summary>
    private IEnumerator WaitForLobbyToReloadSaveCor(string guid, string pdJson, int expectedRandomId)
    {
        FC.Debug.Log("WaitForLobbyToReloadSaveCor start");
        while (_state != UiState.Lobby || _inStateTransition) {
            DownloadingAndErrorDialog dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
            if (_state == UiState.FullScreenWindow && dialogInst != null) {
                FC.Debug.Log("WaitForLobbyToReloadSaveCor breaking out because we're looking at the downloading stuff dialog");
                break;
            }
            yield return 1;
        }

        FC.Debug.Log("WaitForLobbyToReloadSaveCor reloading save now");
        SetUiButtonStatus(false);
        yield return new WaitForSeconds(0.25f);
        GotExistingGuidSoShowDialogAndLoadExistingSave(guid, false, pdJson, expectedRandomId);
    }

    /// <summary>
    /// Handles a save found for an existing guid: autoLoadSave replaces data at once, otherwise the
    /// request waits for the lobby, then either a comparison dialog or the downloading dialog asks
    /// the player. _getNewestSave blocks leaving the lobby and new windows until one of these paths
    /// clears it.
    /// </summary>
    public void GotExistingGuidSoShowDialogAndLoadExistingSave(string guid, bool autoLoadSave, string pdJson, int expectedRandomId) {
        FC.Debug.Log(string.Format("GotExistingGuidSoShowDialogAndLoadExistingSave, autoLoadSave={0}", autoLoadSave));

        _getNewestSave = true;

        if (!autoLoadSave)
        {
            // A downloading dialog already on screen means this request is already in progress, so
            // it returns.
            DownloadingAndErrorDialog dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
            if (_state == UiState.FullScreenWindow && dialogInst != null) {
                FC.Debug.Log("GotExistingGuidSoShowDialogAndLoadExistingSave but Downloading save dialog already exists.  Returning!");
                return;
            }


            if (_state != UiState.Lobby || _inStateTransition == true) {
                _getNewestSave = true;
                StartCoroutine(WaitForLobbyToReloadSaveCor(guid, pdJson, expectedRandomId));
                return;
            }
        }

        if (autoLoadSave)
        {
            DataPersister.instance.ReplaceDataWithDownloadedSave(pdJson, guid, expectedRandomId, delegate()
            {
                DownloadingAndErrorDialog dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
                if (dialogInst != null)
                {
                    dialogInst.HideImmediately();
                }

                ShowLobby(true);
                _getNewestSave = false;
            });
            return;
        }

        if (_facebookConnectedCloudSync == 2)
        {
            // deserialize save & confirm good data here

            PersistedData val = null;

            try
            {
                // Drops the first 12 characters before deserializing; a shorter string throws and
                // is caught, leaving val null.
                string str = pdJson.Substring(12);
                val = JsonReader.Deserialize<PersistedData>(str);
            }
            catch (System.Exception e)
            {
                val = null;
                FC.Debug.LogError("LoadNewData fail! failed parsing json: JsonFx exception: " + e.Message + ", " + pdJson);
            }

            if (val != null)
            {
                // An unset update date on either save is shown as the current date.
                DateTime currentDate = DataPersister.instance._data.updateDate;
                if (!currentDate.IsSet())
                {
                    currentDate = DateTime.Now;
                }

                DateTime newDate = val.updateDate;
                if (!newDate.IsSet())
                {
                    newDate = DateTime.Now;
                }

                // Each side lists last played date as full month, day and year, the level, and
                // coins with thousands separators.
                string line1 = string.Format("Last Played: {0}\nLevel: {1}\nCoins: {2}", currentDate.ToString("MMMM dd, yyyy"), DataPersister.instance._data.xpLevel, DataPersister.instance._data.numCoins.ToString("N0"));
                string line2 = string.Format("Last Played: {0}\nLevel: {1}\nCoins: {2}", newDate.ToString("MMMM dd, yyyy"), val.xpLevel, val.numCoins.ToString("N0"));

                instance.ShowCloudSyncDialog(line1, line2, LoadSaveCallback, pdJson, guid, expectedRandomId, val.versionNumber);
            }
            else
            {
                // Unreadable save data ends the request and clears the pending flag so the lobby
                // is usable again.
                FC.Debug.LogWarning("LoadNewData fail! deserialized object was null.");
                _getNewestSave = false;
            }      

            DownloadingAndErrorDialog dld = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
            if (dld != null)
            {
                dld.HideImmediately();
            }
        }
        else
        {
            Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad, GetCloudSyncSaveInfoString("loading save"),
                delegate()
                {
                    ResetDataAndLoadSave(pdJson, guid, expectedRandomId);
                }
            );
        }

        // The mode is cleared after every non-automatic path, so the comparison dialog needs the
        // field set again next time.
        _facebookConnectedCloudSync = 0;
    }

    /// <summary>
    /// p1 loads the downloaded save through a reset; otherwise the local data is kept, takes the
    /// downloaded save's version number and is written.
    /// </summary>
    private void LoadSaveCallback(CloudSyncDialog.CloudSyncData data)
    {
        // load save
        if(data.p1)
        {
            StartCoroutine(ResetDataAndLoadSaveCor(data.newSaveJson, data.newSaveGuid, data.newSaveRid));
        }
        else
        {
            _getNewestSave = false;
            DataPersister.instance._data.versionNumber = data.newSaveVersion;
            DataPersister.instance.WriteData(true, true, false);
        }
    }

    public string GetCloudSyncSaveInfoString(string txt)
    {
        StringBuilder sb = new StringBuilder();
        if (sb == null)
        {
            FC.Debug.LogError("SB is null in GetCloudSyncSaveInfoString!");
            return "Bad info";
        }

        // The result is the text, a colon, then the days-played-in-a-row count from the persisted
        // data.
        sb.Append(txt + ": ");

        PersistedData pd = Brain.instance._pd;
        sb.AppendFormat(" daysPlayedInARow({0})", pd.daysPlayedInARow);

        return sb.ToString();
    }

    /// <summary>
    /// Sound and music settings are applied on every data load; first-load work runs once, clears
    /// the cached theme config, records the guid when set, and starts WaitForLoaded.
    /// </summary>
    private void OnDataLoaded(PersistedData d)
    {
        FC.Debug.Log("UiManager.OnDataLoaded is called; _loaded = " + _loaded);

        AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Important, d.sounds, true);
        AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Music, d.music, true);
        PlayFirstMusic();

        if (_loaded)
        { return; }

        _themeConfig = null;

        if (StringExtensions.IsNotEmpty(d.guid)) {
            HelperMethods.LaunchedGameAndGuidHasBeenSet(d.guid);
        }
        
        _loaded = true;
        StartCoroutine(WaitForLoaded());
    }

    /// <summary>
    /// Waits every frame until promos have been checked, then the given delay, before trying lobby
    /// popups.
    /// </summary>
    public IEnumerator CheckAndShowPromoAfterDelay(float delay) {
        while (!PromoManager.instance._checkedPromos) {
            yield return 1;
        }
        yield return new WaitForSeconds(delay);
        PromoManager.instance.TryShowingLobbyPopUps();
    }

    public void ShowReview() {
        string reviewQuestion = "Like DeluxeWin 5-Reel Slots?";
        string reviewMessage = "Leave us a 5-star review!";
        bool showCancel = false;
        EtceteraAndroid.askForReviewNow(reviewQuestion, reviewMessage, showCancel);
    }

    private IEnumerator PopUpReviewScreenCor(float delay)
    {
        yield return new WaitForSeconds(delay);
        PopUpReviewScreenImmediately();
    }

    private void PopUpReviewScreenImmediately()
    {
        if (TryShowingFullscreenWindow())
        {
            ReviewScreen._finished = false;
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.rateUs, true);
        }
    }

    /// <summary>
    /// A delay of exactly 0 opens the pop-up review now; other delays wait first. The non-pop-up
    /// variant opens the same window without setting the pop-up flags.
    /// </summary>
    public void ShowReviewScreen(bool popUpReview, float delay = 0)
    {
        if (popUpReview)
        {
            ReviewScreen._popUpReview = true;
            if (delay == 0)
            {
                PopUpReviewScreenImmediately();
            }
            else
            {
                StartCoroutine(PopUpReviewScreenCor(delay));
            }
        }
        else
        {
            ShowNormalReviewScreen();
        }
    }

    void ShowNormalReviewScreen()
    {
        if (TryShowingFullscreenWindow())
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(_footprint.rateUs, true);
        }
    }

    /// <summary>
    /// Only the returned enumerator is built here; the caller must start it as a coroutine.
    /// </summary>
    public IEnumerator RunAfterDelay(Action cb, float secondsDelay) {
        yield return new WaitForSeconds(secondsDelay);

        if (cb != null) {
            cb();
        }
        else {
            FC.Debug.LogError("UiManager.RunAfterDelay: you are trying to run null action");
        }
    }
    
    /// <summary>
    /// Reads the first configured theme, so GameSettings must list at least one.
    /// </summary>
    public static string GetFirstTheme() {
        return GameSettings.instance._themes[0]._id;
    }

    /// <summary>
    /// Get the lobby config for the lobby theme in memory (do not do backdoor loads)
    /// </summary>
    public static SlotMachineLobbyConfig GetThemeLobbyConfig(string themeId) {
        // The id is used as given while keys are lowercase, so callers must pass a lowercased id
        // to find a match.
        SlotMachineLobbyConfig config = null;
        if (instance._themeConfigs.TryGetValue(themeId, out config)) {
            return config;
        }

        return null;
    }

    public void EnterThemeDelayed(UITileNew tile) {
        StartCoroutine(EnterThemeDelayedCor(tile));
    }

    /// <summary>
    /// Waits each frame until no full-screen window is open, then replays the tile click with no
    /// pointer data.
    /// </summary>
    private IEnumerator EnterThemeDelayedCor(UITileNew tile) {
        while (_currentFullScreenWindow != null) {
            yield return 1;
        }

        if (tile != null) {
            tile.OnPointerClick(null);
        }
    }

    /// <summary>
    /// The finite lobby slides its visible tiles in through a coroutine stored on the lobby; the
    /// infinite lobby plays its intro animation.
    /// </summary>
    public void PlayGameLoadedAnimations() {
        LobbyBottomBar.instance.Show();
        LobbyTopBar.instance.Show(false);

        if (!GameSettings.instance._useInfiniteLobby)
        {
            UILobby.instance._tileSlideCor = StartCoroutine(UILobby.instance.SlideInVisibleTiles());
        }
        else
        {
            UILobby.instance.InfiniteLobbyIntroAnimation();
        }
    }

    /// <summary>
    /// The lobby uses one pair of engine time settings and every other state another. It is called
    /// after _state changes in Awake, machine entry, ShowLobby and OnOtherUiClosed, but not in
    /// OnOtherUiOpen, so an opened window keeps the settings of the screen beneath it.
    /// </summary>
    public void SetPhysicsSettings() {
        if (_state == UiState.Lobby) {
            Time.maximumDeltaTime = 1f;
            Time.fixedDeltaTime = 0.0333f;
        }
        else {
            Time.maximumDeltaTime = 0.3333333f;
            Time.fixedDeltaTime = 60f;
        }

        FC.Debug.Log("SetPhysicsSettings: " + Time.maximumDeltaTime.ToString("N4"));
    }
}
