/*
 * Acts as the game's central, scene-wide hub (reachable through the static instance) for
 * randomness, screen metrics, load readiness, saving, memory warnings and purchase timeouts. Awake
 * seeds the local random source and the obscured-value keys. Init, which is called from outside,
 * picks render scale and sets up tweening. Start reads screen size and sets _loaded. From then on
 * Update handles the Escape and Space keys and saves periodically. The first true read of
 * FullyLoaded runs one-time post-load work, including a tuning-data callback that installs the
 * server random source.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using CUDLR;
using CodeStage.AntiCheat.ObscuredTypes;

public class Brain : MonoBehaviour
{
    public const float PHYSICS_TIMESTEP_DISABLED = 60f;
    public const float PHYSICS_TIMESTEP_ENABLED = 0.0333f;
    public const float PHYSICS_MAXDELTA_DISABLED = 0.3333333f;
    public const float PHYSICS_MAXDELTA_ENABLED = 1f;
    public const float ASPECT_RATIO_FOR_WIDESCREEN = 1.5f;
    public const float ASPECT_RATIO_FOR_WIDESCREEN_SLOTMACHINE = 1.6f;
    public const float ASPECT_RATIO_FOR_IPHONE5 = 1.775f;
    public const float ASPECT_RATIO_FOR_WIDESCREEN_SLOTMACHINE_LIGHTS = 1.7377778f;

    /// <summary>
    /// Real-time seconds between periodic saves in Update.
    /// </summary>
    const float MIN_SAVE_SECONDS = 120;
    /// <summary>
    /// Small margin added by SaveSoon so the local save lands just after the point the persister
    /// reports for its next server save.
    /// </summary>
    const float FAST_SAVE_DELAY = .25f;

    public Transform _offscreenCoinSpewLoc;
    public BrainPrefab _brainPrefab;
    public int _scaleFactor;
    public float _normalizeFactor;
    public UnityRandom _rnd; //For non-server related randomness
    /// <summary>
    /// Backing field for _secureRnd; it stays unset until GotTuningData seeds it from the tuning
    /// data.
    /// </summary>
    private UnityRandom m_secureRnd;

    public bool _debugSecureRnd = false;
    public bool _lockSecureRndUsage;
    /// <summary>
    /// Both get and set throw while _lockSecureRndUsage is true, so any access during a locked
    /// window fails loudly instead of returning or replacing the generator.
    /// </summary>
    public UnityRandom _secureRnd {
        get {
            if (_debugSecureRnd) FC.Debug.Log("_secureRnd: someone gets me");
            if (_lockSecureRndUsage) throw new Exception("_secureRnd is locked, but someone tries to get it!");
            return m_secureRnd;
        }
        set {
            if (_debugSecureRnd) FC.Debug.Log("_secureRnd: someone sets me");
            if (_lockSecureRndUsage) throw new Exception("_secureRnd is locked, but someone tries to set it!");
            m_secureRnd = value;
        }
    } //For Server related randomness
    public SlotMachineModel _slotMachineModel;
    public event Action<SlotMachineModel> OnCreatedSlotMachineModel;
    public SlotMachineSpinResolverModel _slotMachineSpinResolverModel;
    /// <summary>
    /// Raises OnCreatedSlotMachineModel; with no subscribers the call does nothing.
    /// </summary>
    public void CreatedSlotMachineModel(SlotMachineModel obj) {
        if (OnCreatedSlotMachineModel != null) OnCreatedSlotMachineModel(obj);
    }
    public PersistedData _pd;
    public ExpManagerModel _xp;
    public TuningData _tuningData;
    public CreditBalanceModel _credits;
    public BonusModel _bonusModel;
    public VipManagerModel _vipManagerModel;
    public TournamentDataManager _tdm;
    public ReelSpinManager _rsm;
    public DynamicTuningManager _dtm;
    public GameSettings _gameSettings;
    public GameConsts _gameConsts;
    public KeyManager _keyManager;
    public PiggyBankModel _piggyBankModel;
    public SlotMachine _slotMachine;

    public static bool _widescreen;
    public static float _aspectRatio;
    public static float _screenWidth;            // width of screen in tk2d pixel coordinates
    public static float _aspectRatioMultiplierToWidescreen;
    public static float _realScreenHeight; // height of screen in unity window coordinates
    public static float _realScreenWidth;


    public static Vector2 _normalizePixelFactor;
    public static float _slotMachineMiddle;

    public static bool _loaded;
    public static bool _slowDevice = false;
    bool _awake;
    public bool _fakeBrain;
    public static Shader _blendShader;
    public static Shader _premulShader;
    private static Shader _premulHueShiftShader;
    private static Shader _blendHueShiftShader;
    public LevelUpModel _levelUpModel;

    public static Brain instance; //FOR Unity Component

    public Action<string> _alertButtonClicked;
    public Action _alertCancelled;
    public static bool _fullyLoaded;
    public static float _fullyLoadedTime;
    public static float _gameStartLoadingTime;

    public Action _escapeKeyOverrideCb;

    private float[] _startMemory = new float[3];
    private float[] _currentMemory = new float[3];
    private bool _memoryReset = false;
    private float _nextMemoryWarning = 0;
    private float _resetMemoryWarningTime = 0;
    
    private Coroutine _iapStoreWaiter;
    private Coroutine _iapQueryInvWaiter;
    private Coroutine _iapFailWaiter;

    /// <summary>
    /// True as soon as at least one purchased SKU is recorded; false when persisted data or its SKU
    /// list is absent.
    /// </summary>
    public bool IsPayer()
    {
        if(_pd == null || _pd.purchasedSkus == null)
            return false;
        return _pd.purchasedSkus.Count > 0;
    }
	public static Shader _PremulHueShiftShader
	{
		get{ return _premulHueShiftShader; }
	}

	public static Shader _BlendHueShiftShader
	{
		get{ return _blendHueShiftShader; }
	}
	/// <summary>
	/// Loads the four tk2d vertex-colour shaders into statics by name; Unity's Shader.Find yields
	/// null for shaders not included in the build.
	/// </summary>
	private static void FindShaders()
    {
        _blendShader = Shader.Find("tk2d/BlendVertexColor");
        _premulShader = Shader.Find("tk2d/PremulVertexColor");
        _premulHueShiftShader = Shader.Find("tk2d/PremulVertexColorHueShift");
        _blendHueShiftShader = Shader.Find("tk2d/BlendVertexColorHueShift");
    }

   

    /// <summary>
    /// Waits one frame before adding the CUDLR Server component, so the caller's retry loop runs
    /// before the server tries to start.
    /// </summary>
    private IEnumerator SetupCudlrInternal()
    {
        yield return 1;
        gameObject.AddComponent<Server>();
    }

    /// <summary>
    /// Tries up to 10 times to start CUDLR, waiting one second after each attempt. After each
    /// failure it picks a new port in 55000–55999, since Random.Range with int arguments excludes
    /// the maximum. On success, logs buffered so far are replayed into the CUDLR console. The
    /// address line at the end is logged even when the server was already running.
    /// </summary>
    public IEnumerator SetupCudlr(float delay)
    {
        if (!Server.Enabled) {
            if (delay > 0) {
                yield return new WaitForSeconds(delay);
            }

            //no cudlr for a fake brain, as this will prevent shutting down this instance
			if(!_fakeBrain && Application.isPlaying)
			{
                int retries = 0;
                while (retries < 10 && !Server.Enabled) {
                    retries++;
                    StartCoroutine(SetupCudlrInternal());
                    yield return new WaitForSeconds(1);
                    if (Server.Enabled) {
                        break;
                    }
                    FC.Debug.LogWarning("Error: CUDLR couldn't start on port " + Server.Port + ", so trying a new random port.");
                    Server.Port = UnityEngine.Random.Range(55000, 56000);
                }

                if (Server.Enabled) {
                    foreach (string log in ConsoleLog.instance._logs) {
                        CUDLR.Console.Log(log);
                    }
                    FC.Debug.Log("CUDLR: Started!");
                } else {
                    FC.Debug.LogWarning("Error: CUDLR couldn't start!");
                }
			}
        }

        FC.Debug.Log("CUDLR IP: " + Network.player.ipAddress + ":" + Server.Port);
        yield return 1;
    }

    /// <summary>
    /// Runs before Init and Start, so instance and _rnd exist before any other component reads
    /// them.
    /// </summary>
    void Awake() {
        instance = this;
        int device = HelperMethods.DeviceId.GetHashCode ();
        // The cast keeps only the low 32 bits of the tick count; the seed sum may wrap around in
        // unchecked integer arithmetic.
        int time = (int)DateTime.UtcNow.Ticks;
        _rnd = new UnityRandom (device + time + 73 + 1); 
        // Each obscured value type gets a fresh per-launch key drawn from _rnd, so the keys differ
        // between runs.
        ObscuredDouble.SetNewCryptoKey ((long)_rnd._rand.NextDouble ());
        ObscuredLong.SetNewCryptoKey ((long)_rnd._rand.NextDouble ());
        ObscuredULong.SetNewCryptoKey ((ulong)_rnd._rand.NextDouble ());
        ObscuredFloat.SetNewCryptoKey (_rnd._rand.Next ());
        ObscuredInt.SetNewCryptoKey(_rnd._rand.Next ());
        ObscuredString.SetNewCryptoKey (_rnd.Value ().ToString());

        Application.targetFrameRate = 30;
        // Physics stays effectively idle: with a 60-second fixed step, FixedUpdate runs at most
        // once per simulated minute, and the small maximum delta caps catch-up after long frames.
        Time.maximumDeltaTime = PHYSICS_MAXDELTA_DISABLED;
        Time.fixedDeltaTime = PHYSICS_TIMESTEP_DISABLED;

        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
    }

    /// <summary>
    /// Builds the managers and decides render scale. The device speed score depends on how long
    /// startup has taken when this runs. Only the part after the _awake/_loaded guard is protected
    /// from running twice; the managers above are created on every call.
    /// </summary>
    public void Init() {
        FindShaders();
        CollectMemoryStats(true);

        StartCoroutine(PendingIapTrackingEventsTick());
        new IAPManager();

        new VipManagerModel(this);
		new LevelUpModel(this);

        GameObject tdmGO = new GameObject("Tournament Manager");
        _tdm = tdmGO.AddComponent<TournamentDataManager>();
        _rsm = (ReelSpinManager)Instantiate(GameLoadingManager.instance._reelSpinManager);
        _rsm.gameObject.AddComponent<ReelManagerView>();

        int speedScore = GetDeviceSpeedScore();

        //dynamically reduce the render size on slow high-dpi devices
        if (!GameSettings.instance._isSlotsVacation && IsHalfRenderSizeDevice()) {
            FC.Debug.Log("IsHalfRenderSizeDevice: true! setting screen to half size of: " + Screen.width + " x " + Screen.height + ". time:" + Time.realtimeSinceStartup.ToString("N2"));
            // Example: a 2048x1536 screen becomes 1024x768 before the normalize factor below is
            // computed.
            Screen.SetResolution(Screen.width / 2, Screen.height / 2, true);
        }

        // Maps real pixels to the 1024x768 virtual layout. For example, a width of 2048 gives an x
        // factor of 0.5.
        _normalizePixelFactor = new Vector2(1024.0f / Screen.width, 768.0f / Screen.height);

        PlatformResolutionPlatform platResolution = _brainPrefab._platformResolution;

        //Auto detect platform resolution, ignoring the prefab setting.
        platResolution = PlatformResolutionPlatform.AutoDetect;

        if (platResolution == PlatformResolutionPlatform.AutoDetect) {
            float minScreenDimension = Mathf.Min(Screen.height, Screen.width);

            // The shorter side decides the tier, so orientation does not matter: 320x480 gives
            // OneX, and 640x1136 gives TwoX.
            if (minScreenDimension <= 400) {
                platResolution = PlatformResolutionPlatform.OneX;
            } else if (minScreenDimension <= 900) {
                platResolution = PlatformResolutionPlatform.TwoX;
            } else {
                platResolution = PlatformResolutionPlatform.TwoX;
            }
        }
        
        FC.Debug.Log("platform resolution setting: " + platResolution + ", " + Screen.width + "x" + Screen.height + ", dpi=" + Screen.dpi.ToString("N0"));

        // Double-resolution assets are used only when the tier is TwoX and startup was fast (score
        // 10). Every other case falls back to 1x assets, a normalize factor of 2, and _slowDevice
        // set to true.
        if (platResolution == PlatformResolutionPlatform.TwoX && speedScore >= 10) {
            _scaleFactor = 2;
            _normalizeFactor = 1.0f;
            _slowDevice = false;
        } else {
            _scaleFactor = 1;
            _normalizeFactor = 2.0f;
            _slowDevice = true;
        }

        FC.Debug.Log("Speed Score is: " + speedScore + ", slowDevice: " + _slowDevice + ", realTimeSinceStartUp: " + Time.realtimeSinceStartup);

        // Produces "1x" or "2x", which selects the tk2d asset platform.
        tk2dSystem.CurrentPlatform = _scaleFactor + "x";

        if (_awake || _loaded) { return; }
        _awake = true;

        HOTween.Init(false, false, true);
        HOTween.defEaseType = EaseType.EaseInOutCubic;
        HOTween.defUpdateType = UpdateType.Update;
        HOTween.EnableOverwriteManager(true);
    }

    /// <summary>
    /// _loaded is set even for a fake brain; it enables Update and is one of the conditions
    /// FullyLoaded checks.
    /// </summary>
    void Start() {
        if (!_fakeBrain) {
            GetScreenSize();


            EtceteraAndroidManager.askForReviewWillOpenMarketEvent += AskForReviewYes;
            EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClickedEvent;
            EtceteraAndroidManager.alertCancelledEvent += AlertCancelledEvent;
        }

        _loaded = true;
    }

    /// <summary>
    /// Uses time since startup as a proxy for device speed. Examples: 3 s gives 10, 7 s gives 5,
    /// and 12 s gives 0.
    /// </summary>
    public int GetDeviceSpeedScore() {
        if (Time.realtimeSinceStartup >= 10f) {
            return 0; //sup par device
        } else if (Time.realtimeSinceStartup >= 5f && Time.realtimeSinceStartup < 10f) {
            return 5; //middle device
        }

        return 10; //great device
    }

    /// <summary>
    /// Applies only when startup has taken at least 5 seconds and the screen reports at least 240
    /// dpi.
    /// </summary>
    private bool IsHalfRenderSizeDevice() {
        return Time.realtimeSinceStartup >= 5f && Screen.dpi >= 240;
    }

    #region GlobalFunctions
    /// <summary>
    /// Always divides the longer tk2d extent by the shorter one, so _aspectRatio is at least 1 in
    /// either orientation, and the real width/height are swapped to match. Example: 1024x768 gives
    /// 1.333, which is below 1.5, so the layout is not widescreen, the middle is 512, and the
    /// multiplier is 1.333/1.5 ≈ 0.889. A ratio of 1.775 is widescreen, with middle 420 and
    /// multiplier 1.
    /// </summary>
    public void GetScreenSize() {
        Rect screenSize = CameraLocator.instance._uiTk2d.ScreenExtents;

        if (screenSize.width > screenSize.height) {
            _aspectRatio = screenSize.width
                         / screenSize.height;
            _screenWidth = screenSize.width;
            _realScreenHeight = Screen.height;
            _realScreenWidth = Screen.width;
        } else {
            _aspectRatio = screenSize.height
                         / screenSize.width;
            _screenWidth = screenSize.height;
            _realScreenHeight = Screen.width;
            _realScreenWidth = Screen.height;
        }

        if (_aspectRatio >= ASPECT_RATIO_FOR_WIDESCREEN) {
            _widescreen = true;
            _slotMachineMiddle = 420;
            _aspectRatioMultiplierToWidescreen = 1f;
        } else {
            _widescreen = false;
            _slotMachineMiddle = 512;
            _aspectRatioMultiplierToWidescreen = _aspectRatio / ASPECT_RATIO_FOR_WIDESCREEN;
        }

        FC.Debug.Log("realScreenSize(" + Screen.width + "x" + Screen.height + ") tk2dScreenSize(" + screenSize.width + "x" + screenSize.height + ") platform(" + tk2dSystem.CurrentPlatform + ") aspectRatio(" + _aspectRatio + ") widescreen(" + _widescreen + ") tk2dScreenWidth(" + _screenWidth + ")");
    }
    #endregion

    #region EtceteraAndroidEvents

    /// <summary>
    /// Relays an Android alert button press to whatever callback is currently assigned; with none
    /// assigned it only logs.
    /// </summary>
    void AlertButtonClickedEvent(string buttonText) {
        FC.Debug.Log("Alert button clicked: " + buttonText);
        if (_alertButtonClicked != null) {
            _alertButtonClicked(buttonText);
        }
    }

    void AlertCancelledEvent() {
        FC.Debug.Log("Alert button cancelled");
        if (_alertCancelled != null) {
            _alertCancelled();
        }
    }


    #endregion


    /// <summary>
    /// Polls FullyLoaded once per frame. Each read runs the readiness checks and, on the first
    /// success, the one-time startup work. After that it spawns the custom game objects from the
    /// game settings.
    /// </summary>
    public IEnumerator CheckFullyLoaded() {
        while (!FullyLoaded) {
            yield return 1;
        }

		if (GameSettings.instance._customGameObjects != null)
		{
			foreach(var go in GameSettings.instance._customGameObjects)
			{
				GameObject.Instantiate(go);
			}
		}

        FC.Debug.Log("FULLY LOADED: time(" + Time.time.ToString("N2") + ") realTime(" + Time.realtimeSinceStartup.ToString("N2") + ") frame(" + Time.frameCount.ToString("N0") + ")");
    }

    /// <summary>
    /// Until loading completes, _fullyLoadedTime is still 0, so this simply equals Time.time.
    /// </summary>
    public static float TimeSinceFullyLoaded
    {
        get { return Time.time - _fullyLoadedTime; }
    }

    /// <summary>
    /// Once true, the result is cached in _fullyLoaded. Before that, every read rechecks all the
    /// singletons and loaded flags below and returns false at the first one missing.
    /// </summary>
    public static bool FullyLoaded {
        get {
            if (_fullyLoaded) {
                return true;
            }
            if (instance == null) {
                return false;
            }
            if (UILobby.instance == null || !UILobby.instance._loaded || !UILobby.instance.CheckForInitialTilesLoaded()) {
                return false;
            }
            if (UiManager.instance == null || !UiManager.instance._loaded) {
                return false;
            }
            if (LobbyTopBar.instance == null) {
                return false;
            }
            if (!GameLoadingManager._loaded) {
                return false;
            }
            if(ConsoleLog.instance == null)
            {
                return false;
            }
            if(DataPersister.instance == null || !DataPersister.instance._loadedData || DataPersister.instance._data == null)
            {
                return false;
            }
            if(Bonus.instance == null)
            {
                return false;
            }
            if(AudioPlayer.instance == null)
            {
                return false;
            }
            if(IAPManager.instance == null)
            {
                return false;
            }
            if(SpewManager.instance == null)
            {
                return false;
            }
            if(FreeGiftManager.instance == null)
            {
                return false;
            }
            if(CreditBalance.instanceTotalCredits == null)
            {
                return false;
            }
            if(instance._xp == null)
            {
                return false;
            }
            if (!_loaded)
            {
                return false;
            }


            // Side effects in a getter: this block runs exactly once, on the first read where
            // every check passes. It records the load time, registers the tuning callback,
            // notifies dependent systems, uploads startup timing and saves.
            _fullyLoaded = true;
            _fullyLoadedTime = Time.time;
            TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);

            BrainForPausing.instance.AfterLoaded();
            IAPManager.instance.AfterLoaded();
            BackgroundThemeDownloader.Start();
            CreditBalance.OnFullyLoaded();

            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.startup_time, val = _gameStartLoadingTime, val2 = _fullyLoadedTime, cnt = 1, AdjustDeviceId = AdjustExtension.AdvertisingId, AndroidId = AdjustExtension.AndroidId }, true);
            FlexibleUICamera.ForceUpdateAll();
            DataPersister.instance.SaveData();
            return true;
        }
    }

    /// <summary>
    /// Replaces the server random source with one seeded by the tuning data's rng value. This
    /// throws if _lockSecureRndUsage is set at that moment.
    /// </summary>
    private static void GotTuningData(TuningData tuningData) {
        instance._secureRnd = new UnityRandom(tuningData.rng);
        TrackingEventManager.OnFullyLoaded();
    }

    /// <summary>
    /// Returns null when there is no persisted data; otherwise it creates the collection on first
    /// use and stores it on _pd, so later calls return the same object.
    /// </summary>
    public GenericKeyValueCollection GetGenericKeyValueCollection()
    {
        if(_pd == null)
            return null;

        if(_pd.genericKeyValueCollection == null)
            _pd.genericKeyValueCollection = new GenericKeyValueCollection();
        return _pd.genericKeyValueCollection;
    }

    /// <summary>
    /// Matches the 1024x768 virtual space used by _normalizePixelFactor.
    /// </summary>
    public static Vector3 GetMiddleScreenPosition()
    {
        // The center of the screen ...
        return new Vector3(512.0f, 384.0f, 0.0f);
    }

    void LateUpdate()
    {
    }

    private float _nextSaveTime = 0;

    /// <summary>
    /// Nothing runs until Start has set _loaded.
    /// </summary>
    void Update() {
        if (!_loaded) {
            return;
        }
        if (Input.GetKeyUp(KeyCode.Escape)) {
            // Escape has a fixed priority: it is ignored during a UI state transition, then the
            // override callback is tried, then UiManager's back navigation.
            if (UiManager.instance != null && UiManager.instance._inStateTransition)
            {
                FC.Debug.Log("Brain.Update: UiManager._inStateTransition");
            }
            else if (_escapeKeyOverrideCb != null)
            {
                FC.Debug.Log("Brain.Update: _escapeKeyOverrideCb");
                _escapeKeyOverrideCb();
            }
            else if (UiManager.instance != null)
            {
                FC.Debug.Log("Brain.Update: UiManager.GoBack");
                UiManager.instance.GoBack(false);
            }
            else
            {
                FC.Debug.Log("Brain.Update: UiManager is null");
            }
        }

        // Space spins only while the UI is in the SlotMachine state and the slot machine object is
        // active in the hierarchy.
        if (Input.GetKeyUp(KeyCode.Space) && UiManager.instance != null && UiManager.instance._state == UiState.SlotMachine
            && SlotMachine.instance != null && SlotMachine.instance.gameObject != null && SlotMachine.instance.gameObject.activeInHierarchy) {
            UiManager.instance.SpinReels();
        }

        // _nextSaveTime starts at 0, so the first loaded frame saves immediately and then every
        // 120 real-time seconds. SaveSoon can move this deadline.
        if (Time.realtimeSinceStartup >= _nextSaveTime) {
            _nextSaveTime = Time.realtimeSinceStartup + MIN_SAVE_SECONDS;
            DataPersister.instance.SaveData();
        }

    }

    public void CollectMemoryStats(bool startup = false) {
        FC.Debug.Log("Memory startup stats: " + GetMemoryDebugMessage());
    }

    /// <summary>
    /// Reports 0 warnings while DataPersister is missing; the other two values come straight from
    /// Unity.
    /// </summary>
    public string GetMemoryDebugMessage() {
        return "warnings=" + (DataPersister.instance != null ? DataPersister.instance._log.memoryWarnings : 0).ToString("N0") +
        ", secondsSinceGameStart=" + Time.realtimeSinceStartup.ToString("N0") +
        ", systemMemorySize=" + SystemInfo.systemMemorySize.ToString("N0");
    }

    /// <summary>
    /// Stays alive while the deadline keeps being pushed forward by new warnings, then clears the
    /// warning count once 30 seconds pass without another warning. The _memoryReset flag keeps a
    /// single instance running.
    /// </summary>
    IEnumerator ResetMemoryWarning() {
        _memoryReset = true;

        while (_resetMemoryWarningTime > 0 && _resetMemoryWarningTime > Time.time) {
            yield return new WaitForSeconds(_resetMemoryWarningTime - Time.time);
        }

        if (Time.time >= _resetMemoryWarningTime) {
            FC.Debug.Log("ResetMemoryWarning: reset.");
            DataPersister.instance._log.memoryWarnings = 0;
        }
        _memoryReset = false;
    }

    /// <summary>
    /// Warnings before full load are ignored. After that, every warning is counted, extends the
    /// reset deadline and unloads assets. Logging, tracking and console clearing happen at most
    /// once per 30 seconds.
    /// </summary>
    public void ReceivedMemoryWarning(string message) {
        if (!FullyLoaded) {
            return;
        }

        DataPersister.instance._log.memoryWarnings++;

        _resetMemoryWarningTime = Time.time + 30;
        if (!_memoryReset) {
            StartCoroutine(ResetMemoryWarning());
        }

        UiManager.instance.UnloadAssets(0f, false);

        if (Time.time < _nextMemoryWarning) {
            FC.Debug.Log("ReceivedMemoryWarning: need to wait");
            return;
        }

        _nextMemoryWarning = Time.time + 30;

        CollectMemoryStats(false);

        string finalMessage = null;

        string memoryDebugMessage = GetMemoryDebugMessage();

        finalMessage = "ReceivedMemoryWarning !!!!!!!!!!!!!!!: " + memoryDebugMessage;
        FC.Debug.LogError(finalMessage);

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.memory_warning, cnt = DataPersister.instance._log.memoryWarnings, txt_val = memoryDebugMessage, val = _currentMemory[1] - _startMemory[1] }, true);

        //Clear console log afterwards
        ConsoleLog.instance.Clear();
    }

    /** Ets android manager events for askingforreview can happen twice or more so make sure we only open the market once */
    void AskForReviewYes() {
        //Don't do anything here.
    }

    #region DownloadingAndError
    /// <summary>
    /// The dialog is suppressed only when a full-screen window is open and either the coin spew is
    /// showing or the slot machine is spinning or finishing a spin. In every other case it is
    /// shown.
    /// </summary>
    public void ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState dialogState, string internalError, Action onOneButtonCb = null, string oneButtonText = null, string genericError = null, string customTitle = null, bool stillShowTopBar = false, bool closeFromBlack = false)
    {
        FC.Debug.Log("ShowDownloadingAndErrorDialog: " + dialogState + ", " + internalError);

        if (UiManager.instance != null && UiManager.instance._currentFullScreenWindow != null) {
            if (SpewManager.instance != null && SpewManager.instance.Shown()) {
                return;
            }
            if (SlotMachine.instance != null && SlotMachine.instance.IsSpinningOrEndOfSpin) {
                return;
            }
        }

        DownloadingAndErrorDialog.ShowDialog(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, closeFromBlack, null, null, null, null);
    }

    /// <summary>
    /// Passes the text both as the internal error and as the message shown to the player.
    /// </summary>
    public void ShowGenericErrorMessage(string txt, Action cb = null, string buttonText = "Retry") {
        ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.GenericError, txt, cb, buttonText, txt);
    }

    /// <summary>
    /// Same path as the error dialog, but in Info state, with closing from the black background
    /// allowed.
    /// </summary>
    public void ShowGenericInfoMessage(string txt, Action cb = null, string buttonText = "OK", string customTitle = "DeluxeWin 5-Reel Slots", bool stillShowTopBar = false) {
        ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.Info, txt, cb, buttonText, txt, customTitle, stillShowTopBar, true);
    }
    #endregion

    #region IAP_UI_WAITERS
    /// <summary>
    /// Stops a pending waiter if there is one. The field is not cleared, so calling this again only
    /// repeats the stop.
    /// </summary>
    public void CancelIapFailWaiter() {
        if (_iapFailWaiter != null) {
            StopCoroutine(_iapFailWaiter);
        }
    }

    /// <summary>
    /// Restarts the timer: any earlier fail waiter is stopped, so only the latest error is reported
    /// to IAPManager after 2 seconds.
    /// </summary>
    public void RunIapFailWaiter(string error) {
        CancelIapFailWaiter();
        _iapFailWaiter = StartCoroutine(IapFailWaiter(error));
    }

    IEnumerator IapFailWaiter(string error) {
        yield return new WaitForSeconds(2f);
        IAPManager.instance.AfterFailWait(error);
    }

    public void CancelIapQueryInventoryWaiter() {
        if (_iapQueryInvWaiter != null) {
            StopCoroutine(_iapQueryInvWaiter);
        }
    }

    /// <summary>
    /// If nothing cancels it within 30 seconds, the inventory query is reported to IAPManager as
    /// failed with a timeout message.
    /// </summary>
    public void RunIapQueryInventoryWaiter() {
        CancelIapQueryInventoryWaiter();
        _iapQueryInvWaiter = StartCoroutine(IapQueryInventoryWaiter());
    }

    IEnumerator IapQueryInventoryWaiter() {
        yield return new WaitForSeconds(30);
        IAPManager.instance.QueryInventoryFailedEvent("Query Inventory timeout.");
    }

    public void CancelIapStoreWaiter() {
        if (_iapStoreWaiter != null) {
            StopCoroutine(_iapStoreWaiter);
        }
    }

    /// <summary>
    /// If nothing cancels it within 30 seconds, the purchase is reported to IAPManager as failed
    /// with error code 0.
    /// </summary>
    public void RunIapStoreWaiter() {
        CancelIapStoreWaiter();
        _iapStoreWaiter = StartCoroutine(IapStoreWaiter());
    }

    IEnumerator IapStoreWaiter() {
        yield return new WaitForSeconds(30);
        IAPManager.instance.PurchaseFailedEvent("Store timeout.", 0);
    }

    /// <summary>
    /// Runs once, 330 seconds after Init starts it, to clear old pending purchase tracking entries;
    /// it does not repeat.
    /// </summary>
    IEnumerator PendingIapTrackingEventsTick() {
        yield return new WaitForSeconds(30 * 11);
        DataPersister.instance._log.PurchaseTracking_ClearOld();
    }
    #endregion

    /// <summary>
    /// Uses the string form of the coroutine calls because Unity's StopCoroutine by name only stops
    /// coroutines that were started by name.
    /// </summary>
    public void RunSetPromoWaitForBilling(PromoResponse promo) {
        StopCoroutine("SetPromoWaitForBilling");
        StartCoroutine("SetPromoWaitForBilling", promo);
    }

    IEnumerator SetPromoWaitForBilling(PromoResponse promo) {
        yield return 0;
    }

    /// <summary>
    /// A null action is allowed; the delay still elapses and nothing is called.
    /// </summary>
    public IEnumerator CallWithDelay(Action function, float delay) {
        yield return new WaitForSeconds(delay);

        if (function != null) {
            function();
        }
    }

    /// <summary>
    /// Reschedules the next periodic save relative to now, which can move it earlier or later.
    /// Example: a server save due in 10 s sets the next save 10.25 s from now; one due in 0.1 s
    /// sets it 0.25 s from now.
    /// </summary>
    internal void SaveSoon() {
        float secondsUntilNextServerSave = DataPersister.instance.SecondsUntilNextServerSave();

        if (secondsUntilNextServerSave <= FAST_SAVE_DELAY) {
            _nextSaveTime = Time.realtimeSinceStartup + FAST_SAVE_DELAY;
        } else {
            _nextSaveTime = Time.realtimeSinceStartup + secondsUntilNextServerSave + FAST_SAVE_DELAY;
        }
    }
}
