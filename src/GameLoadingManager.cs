using UnityEngine;
using System.Collections;

/// <summary>
/// Drives startup in a fixed order: lobby assets first, then the slot machine, then the
/// non-essential assets.
/// </summary>
public class GameLoadingManager : MonoBehaviour {
    public GameObject _importantStuff;
    public GameObject _paylines;
    public ReelSpinManager _reelSpinManager;
    [HideInInspector] public PromoManager _promoManager;
    public GameObject _spewManager;
    public GameObject _bigWinText;
    public GameObject _uiManager;
    public GameSettings _gameSettings;
    public Transform _uiCanvas;
    public TreasurePrizeDefinitions _prizeDef;
    public TextAsset _defaultPaylineFile;
    public TextAsset _globalPaylineFile;

    public static GameLoadingManager instance;
    public static bool _loaded = false;
    public static bool _tabletSlotMachine;

    private void Awake() {
        // Set before the coroutine starts so that anything created during loading can reach this
        // manager.
        instance = this;
        StartCoroutine(LoadLobbyAssets());
    }

    // this function is for generic async assets to be loaded before we enter the lobby. right now its only 2 things so we can
    // move on to loading the slot machine assets.
    private IEnumerator LoadLobbyAssets() {
        _gameSettings = GameSettings.instance;

        var brain = Brain.instance;
        brain._gameSettings = _gameSettings;

        // moved creation of some models before brain initialization so we can use the same initialization order
        // when entering the lobby for the first time vs. having a game path cold boot directly into a slot machine
        // game.  This is done to ensure initialization dependencies are not overlooked because they were coded into
        // the startup logic rather than relying on the initialization in code or during initialization all the core
        // components were enforced to be initialized.
        brain._gameConsts = new GameConsts();

        //////////////////////// moved server time creation here from ServerRequestManager, i think its going to get us more reliable and faster grabs of server time
        new ServerTimeManager();

        DataPersister.instance.Start();

        //////////////////////// moved all slot machine configuration data to Importantstuff.prefab
        Instantiate(_importantStuff); // NOTE DONT NEED PAYTABLE SETTINGS ANYMORE..

        _gameSettings.AddOnTuningDataLoadedCallback();

        brain.Init();

        // Waits one frame after brain.Init. The credit model and prize definitions are created
        // only after it.
        yield return 1;

        brain._credits = new CreditBalanceModel(false);

        // load our prize definitions and do some "post parsing" to cache information we need
        _prizeDef.LoadPrizes();

        if (_gameSettings._usePiggyBank) {
            brain._piggyBankModel = new PiggyBankModel();
        }

        #region footprint loading

        PrefabFootprintConfig footprint = _gameSettings._footprint;

        if (footprint == null) {
            FC.Debug.LogError("no footprint set in game settings");
        }

        AsynchronousLoadingManager alm = AsynchronousLoadingManager._instance;

        string topBarPrefabName = footprint.topBar;
        string bottomBarPrefabName = footprint.bottomBar;

        // Below 1.6, for example 4:3 = 1.33, the tablet bars are used when they are configured.
        // Otherwise the phone bars stay.
        if (Brain._aspectRatio < 1.6f) {
            if (StringExtensions.IsNotEmpty(footprint.topBarTablet)) {
                topBarPrefabName = footprint.topBarTablet;
            }
            
            if (StringExtensions.IsNotEmpty(footprint.bottomBarTablet)) {
                bottomBarPrefabName = footprint.bottomBarTablet;
            }
        }

        // Each request is awaited before the next one starts, so these prefabs finish loading
        // strictly in order.
        var topBarRequest = alm.RequestGameObjectLoad(topBarPrefabName, true);
        while (topBarRequest._loading) {
            yield return 1; // wait until we've fully loaded before moving on
        }
        topBarRequest = null;

        var bottomBarRequest = alm.RequestGameObjectLoad(bottomBarPrefabName, true);
        while (bottomBarRequest._loading) {
            yield return 1; // wait until we've fully loaded before moving on
        }
        bottomBarRequest = null;

        if (_gameSettings._hasTournaments) {
            // The side bar loads only when tournaments are enabled.
            var sideBarLoad = alm.RequestGameObjectLoad(footprint.sideBar, true);
            while (sideBarLoad._loading) {
                yield return 1;
            }
            sideBarLoad = null;
        }

        var winNotifLoad = alm.RequestGameObjectLoad(footprint.winNotifications, true);
        while (winNotifLoad._loading) {
            yield return 1;
        }
        winNotifLoad = null;

        // The PromoManager exists before the lobby prefab is requested.
        GameObject promoManager = new GameObject("Promo Manager");
        _promoManager = promoManager.AddComponent<PromoManager>();

        // Parents the lobby under the UI canvas and zeroes its offset and size delta, so it fills
        // its anchors exactly.
        var lobby = alm.RequestGameObjectLoad(footprint.tiledLobby, true, delegate(GameObject go) {
            RectTransform rtrans = go.GetComponent<RectTransform>();
            rtrans.SetParent(_uiCanvas);
            rtrans.anchoredPosition = Vector2.zero;
            rtrans.sizeDelta = Vector2.zero;
        });
        while (lobby._loading) {
            yield return 1;
        }
        lobby = null;

        // The lobby map is optional and is skipped when its name is empty.
        if (!string.IsNullOrEmpty(footprint.lobbyMap)) {
            var mapLoadingRq = alm.RequestGameObjectLoad(footprint.lobbyMap, true, delegate(GameObject go) {
                RectTransform rtrans = go.GetComponent<RectTransform>();
                rtrans.SetParent(_uiCanvas);
                rtrans.anchoredPosition = Vector2.zero;
                rtrans.sizeDelta = Vector2.zero;
            });
            while (mapLoadingRq._loading) {
                yield return 1;
            }
            mapLoadingRq = null;
        }

        ////////////////////////
        if (_uiManager != null) {
            Instantiate(_uiManager); // UIManager is now instantiated separately to the ReelSpinManager so we can have a different parent for it and also so it no longer needs to load GameMechanicsConfiguration , which we don't need since GameMechanics is now mapped to GameConsts
        } else {
            FC.Debug.LogError("UIManager not set");
        }

        #endregion footprint loading

        yield return 1;

        // Slot machine loading starts only after every lobby asset above has finished.
        StartCoroutine(LoadSlotMachineAssets()); // replacing AsyncOperations.asyncLoadLevel ...
    }

    /// <summary>
    /// Started from the slot machine load callback. _loaded becomes true before the full-load check
    /// is awaited.
    /// </summary>
    private IEnumerator LoadNonEssentialAssets() {
        new Tracking(Brain.instance);
        _loaded = true;

        if (AudioPlayer.instance != null) { // guard for simulator
            AudioPlayer.instance.SetGlobalAudio(GameSettings.instance.GetGlobalAudio());
            UiManager.instance.PlayFirstMusic();
        }

        UILobby.instance._extraTimeToLoadTilesStart = Time.time;

        yield return StartCoroutine(Brain.instance.CheckFullyLoaded());

        // The lobby entry sequence runs only when a loading background is present.
        if (LoadingBackgroundController._instance != null) {
            UiManager.instance._enteringLobbyAnimationsPlaying = true; //need to delay the sliding in of the tiles until we let the LoadingBackgroundController fade in the lobby and play the clouds animating away

            DataPersister.instance._log.llt = Time.time; // store time when lobby load finished
            LoadingBackgroundController._instance.LoadingComplete();

            if (!GameSettings.instance._useInfiniteLobby) {
                UILobby.instance.GetVisibleTilesForSlideIn();
            }

            LobbyTopBar.instance.Hide(true);
        }
    }

    private IEnumerator LoadSlotMachineAssets() {
        Instantiate(_spewManager);
        Instantiate(_bigWinText);
        yield return 1;

        string slotMachinePrefabName = string.Empty;

        PrefabFootprintConfig footprint = _gameSettings._footprint;

        string slotMachinePrefabname = footprint.phone;
        // Aspect ratios at or above this threshold use the phone prefab. The threshold is
        // 1.7377778 for classic lights games and 1.6 otherwise. For example, 16:10 = 1.6 gets
        // phone on most games but tablet on classic lights.
        float widescreenAspect = 1.0f;
        if (_gameSettings._isClassic) {
            if (_gameSettings._isLights) {
                widescreenAspect = 1.7377778f;
            } else {
                widescreenAspect = 1.6f; // for classic games (killdevil, nautilus) we currently use the same aspect ratio as other games
            }
        } else {
            widescreenAspect = 1.6f;
        }
        if (Brain._aspectRatio >= widescreenAspect) {
            _tabletSlotMachine = false;
            slotMachinePrefabname = footprint.phone;
        } else {
            // The tablet flag is set even when no tablet prefab exists, in which case the phone
            // prefab loads.
            if (!string.IsNullOrEmpty(footprint.tablet)) {
                slotMachinePrefabname = footprint.tablet;
            }
            _tabletSlotMachine = true;
        }

        var slotMachineRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad(slotMachinePrefabname, true, delegate(GameObject go) {
            Brain.instance._slotMachine = go.GetComponent<SlotMachine>();
            // Runs inside the load callback, so non-essential loading can begin before the loop
            // below exits.
            StartCoroutine(LoadNonEssentialAssets());
        });
        while (slotMachineRequest._loading) {
            yield return 1;
        }
        slotMachineRequest = null;

        // Initializing the ReelSpinAnimation controller
        AsynchronousLoadingManager._instance.RequestGameObjectLoad(GameSettings.instance._footprint.reelsConfigData, true, null, null, false);
    }
}
