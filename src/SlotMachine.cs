using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using FC;

#if UNITY_IOS && !TEST_BUILD
using UnityEngine.iOS;
#endif

[RequireComponent (typeof(UiManagerSlotMachine))]
public class SlotMachine : MonoBehaviour
{
    public enum State
    {
        Idle,
        HandlingResults, //for when done spinning and waiting to show the results
        MinigGame,//while a minigame is in progress
        FreeSpinsSummary,//the summary is the last payline animations and the UI message and summary before credits go into the total credits
        Spinning //for when the reels are actually spinning
    }
    public State _state { get; private set; }
    
    public SlotMachineThemeConfig _themeConfig => _model._themeConfig;
    public string _themeId => _themeConfig == null ? null : _themeConfig._id;

    public SlotMachineModel _model { get; set; }
    
    public int _scatterWinCount => _model._scatterWinCount;

    [HideInInspector]
    public bool _simulatorRunning;
    [HideInInspector]
    public bool _simulatorAllRunning;

    [HideInInspector] public bool _simulatorAnyRunning => _simulatorRunning || _simulatorAllRunning;
    
    public bool _inFreeSpinsStartScreen { get; private set; }

    public Transform _reelsHolder;
    public Animator _reelHolderAnimator;

    [Header("Components")] public SymbolCollectionManager _symbolCollectionManagerPrefab;
    public SymbolLandAnimation _symbolLandAnimationPrefab;
    public RegularWinMessages _regularWinMessagesPrefab;
    
    public RegularWinMessages _regularWinMessages { get; private set; }

    [HideInInspector]
    public Transform _t;
    [HideInInspector]
    public GameObject _go;

    [HideInInspector]
    public UiManagerSlotMachine _uiManagerSlotMachine;
    private GameSettings _gameSettings;

    [HideInInspector]
    public SlotMachineSpinResolverModel _spinResolver;

    [HideInInspector]
    public SymbolCollectionManager _symbolCollectionManager;

    [HideInInspector]
    public GameObject _themeSpecificUIObject;
    [HideInInspector]
    public FCMusicClip _music;

    [HideInInspector]
    public AudioSource _reelSpinSound;

    [HideInInspector]
    public float _processingDelay = 0f;
    [HideInInspector]
    public float _freeSpinsDelay = 0f;
    [HideInInspector]
    public float _freeSpinsBannerShowDelay = 0f;
    public float _delayNoWin = 0f;
    public float _delayBeforeAnyWin = 0.25f;
    
    public const float NO_WIN_AUTOSPIN_DELAY = 0.5f;
    public static float _additionalAutospinDelay; // Time between spins in addition to payline animation time

    public const float _defaultSpinDelay = 0.5f;
    public const float _winAutoSpinDelay = 2.5f;
    public const float _bigWinSpinDelay = 2.5f;

    public SpinTracking _spinTracking = new SpinTracking();

    public static float _paylineAnimTime;

    [HideInInspector]
    public bool _doThousandSpinSimulations = false;
    [HideInInspector]
    public int _numberOfSimulations;
    
    [HideInInspector]
    public bool _didSpin;
    
    [HideInInspector]
    public bool _isWaitingToSpinFromLockout;

    [HideInInspector]
    public bool _isSpinning = false;//used to merge spin button calls and not spin twice, or stop while stopping
    [HideInInspector]
    public bool _isHandlingEndOfSpin = false;
    [HideInInspector]
    public bool _triedToSpin = false;
    [HideInInspector]
    public bool _isStopping = false;
    [HideInInspector]
    public bool _isStarting = false;
    [HideInInspector]
    public bool _shouldStopAfterStart = false;
    
    [HideInInspector]
    public int _numReelsSpinning;

    public event System.Action OnBetChange;

    [HideInInspector]
    public bool _isAutoSpinning = false;
    [HideInInspector]
    public bool _didQuickStop = false;
    [HideInInspector]
    public bool _forcedQuickStop = false;

    [HideInInspector]
    public bool _editReelMode = false;
    
    [HideInInspector]
    public int _bonusGameNumFreeSpins = 0;
    [HideInInspector]
    public int _bonusGameFreeSpins = 0;
    [HideInInspector]
    public int _bonusGameFreeSpinsDone = 0;
    
    [HideInInspector]
    public bool _doneFreeSpinning;
    [HideInInspector]
    public int _totalFreeSpins;
    
    [HideInInspector]
    public float _spinStartTime;

    [HideInInspector]
    public double _lastFreeSpinPayout;

    [HideInInspector]
    public int _prevNumFreeSpins;
    private Transform _currentFreeSpinEffect;

    public SpinResultSummary _lastSpinResultSummary;
    public SpinResultSummary _lastWinResultSummary;
    public List<PaylineResult> _lastPaylineResults;
    
    [HideInInspector]
    public double _bonusGameWinnings;
    
    [HideInInspector]
    public bool _stoppedAnimatingSymbols;

    [HideInInspector]
    public int _spinLockout = 0;
    [HideInInspector]
    public float _baseUiZ;
    
    [HideInInspector]
    public bool _loaded = false;
    [HideInInspector]
    public bool _themeLoaded = false;

    [HideInInspector]
    public Transform _spewCoinsTransform;

    [HideInInspector]
    public TripleJackpotSymbolEffect _tripleJackpotEffect;

    [HideInInspector] public bool _gotBigWin;
    [HideInInspector] public bool _bigWinBannerClosed;
    
    public System.Func<bool> ShouldPlayFreeSpinsWinAccent;
    public System.Func<bool> ShouldPlayBonusGameWinAccent;
    public System.Func<SymbolValue, bool> ShouldPlayDefaultSymbolStopSounds;
    public System.Func<bool> ShouldPlayWinLineWhooshSound;
    public System.Func<bool> ShouldUseDefaultFreeSpinsEffect;

    public event System.Func<bool> ShouldStartMinigame;
    public System.Action<MiniGameBase, TreasurePrize> OnEndMinigame;
    
    public event System.Action<int> OnStartFreeSpins;
    public event System.Action<int> OnRetriggerFreeSpins;

    public event System.Action<List<PaylineResult>> OnBeforeSpinResultCalculation;
    public event System.Action<List<PaylineResult>, SpinResultSummary> OnPostProcessSpinResults;
    public event System.Action<List<PaylineResult>, SpinResultSummary> OnAfterSpinResultCalculation;
    public event System.Action OnBeforeCreditsAssign;
    public event System.Func<int, IEnumerator> OnStartFreeSpinsBlocking;
    public System.Action<int> OnReelSuspense;
    public event System.Action onBigWinSequenceDone;

    public System.Action<PaylineSymbolPositions, PaylineController.PaylineAnimationState, int> OnPaylineAnimate;

    public event System.Action<double> OnEndFreeSpins;
    public event System.Action<double> OnBeforeFreeSpinsSummary;
    public event System.Action<double> OnAfterFreeSpinsSummary;
    
    public event System.Action OnResetForSpin;
    public event System.Action OnBeforeSpinReels;
    public event System.Action OnSpinStart;
    public event System.Action OnSpinStarted;

    public event System.Action<int> OnReelBounceBack;
    public event System.Action<int> OnReelStop;
    public event System.Action<int> OnReelStopLate;
    public event System.Action OnBeforeReelsStopped;
    public event System.Action OnReelsStopped;
    public event System.Func<IEnumerator> OnReelsStopBlocking;
    public event System.Action OnPayout;
    private bool _isBigWinSoundActive;

    public event System.Action OnBeforeDisable;
    public event System.Action OnEarlyLoad;
    public event System.Action<SlotMachineThemeConfig> OnLoad;
    public event System.Action OnBeforeShowPaylineResults;
    public event System.Func<IEnumerator> OnAfterShowPaylineResultsBlocking;
    public event System.Func<IEnumerator> OnBeforeSpinReelsBlocking;
    public event System.Action<double> OnBetAmountChange;
    public event System.Action OnEndOfSpinSequenceDone;

    private string _lastThemeId = "Lobby";
    
    public event System.Action OnMaxBet;

    public event System.Action<UiManagerSlotMachine> OnLoadUi;
    
    public event System.Action<UiManagerSlotMachine> OnUnloadUi;

    public void AddStartFreeSpinsCallback(System.Action<int> callback)
    {
        if(callback != null)
        {
            OnStartFreeSpins -= callback;
            OnStartFreeSpins += callback;
            
            if(_model._numFreeSpins > 0)
            {
                callback.Invoke(_model._numFreeSpins);
            }
        }
    }

    public static SlotMachine instance;

	void Awake() 
    {
        instance = this;
        _gameSettings = GameSettings.instance;

        _go = gameObject;
        _t = transform;

        _go.AddComponent<BetAmountManager>();
        
        if(_gameSettings._useInformationMessages)
        {
            _go.AddComponent <InformationMessages>();
        }

        _symbolCollectionManager = Instantiate(_symbolCollectionManagerPrefab);
        _symbolCollectionManager.transform.parent = _t;
        
        if (_symbolLandAnimationPrefab != null)
        {
            SymbolLandAnimation symbolLandAnimation = Instantiate(_symbolLandAnimationPrefab);
            symbolLandAnimation.transform.parent = _t;
        }

        _paylineAnimTime = _gameSettings._animationSettings._paylineAnimationTime;
        _additionalAutospinDelay = _paylineAnimTime;

        Brain.instance._slotMachine = this;
        _model = new SlotMachineModel(Brain.instance, this);
        _spinResolver = _model._spinResolver;

        _loaded = false;
        _themeLoaded = false;
        _isHandlingEndOfSpin = false;
        _isSpinning = false;
        _state = State.Idle;

        UiManager.instance._slotMachine = this;
        UiManager.instance._slotMachineModel = _model;
	}

    public void SetupForTheme()
    {
        GameObject[] extrasPrefab = _themeConfig._reelsConfig._SlotMachineExtras._objects;
        _extras = new GameObject[extrasPrefab.Length];
		for(int i = 0; i < _extras.Length; i++)
        {
            _extras[i] = Instantiate(extrasPrefab[i]) as GameObject;
            _extras[i].transform.parent = transform;
            _extras[i].transform.localPosition = new Vector3(0,0,_extras[i].transform.localPosition.z);
            
            UiManagerSlotMachine ui = _extras[i].GetComponent<UiManagerSlotMachine>();
            if (ui != null)
            {
                _uiManagerSlotMachine = ui;
            }
        }

        UiManager.instance._slotMachineUi = _uiManagerSlotMachine;

        _spewCoinsTransform = _uiManagerSlotMachine._spinButton.transform;
        OnLoadUi?.Invoke(_uiManagerSlotMachine);
    }

    private GameObject[] _extras;

    bool _symbolTagChanged;

    internal void UnloadSlotMachine()
    {
        if(_themeSpecificUIObject != null)
        {
            Destroy(_themeSpecificUIObject);
            _themeSpecificUIObject = null;
        }
        
        OnUnloadUi?.Invoke(_uiManagerSlotMachine);

        for(int i=0; i<_extras.Length; i++)
        {
            Destroy(_extras[i]);
        }
        _extras = null;
        
        _themeLoaded = false;
    }
    
    public void AddOnUiLoadCallback(System.Action<UiManagerSlotMachine> cb)
    {
        OnLoadUi += cb;

        if(_uiManagerSlotMachine != null)
        {
            cb(_uiManagerSlotMachine);
        }
    }

    public void SetUiActive(bool active)
    {
        _uiManagerSlotMachine.gameObject.SetActive(active);
    }

    void Start()
    {
        enabled = false;
        
        gameObject.SetActive(false);

        CreateRegularWinMessages();
        LobbyTopBar.instance.AddSlotMachineCallbacks();
        
        _originalReelsPos = _reelsHolder.position;
    }

    private Vector3 _originalReelsPos;

    public void MoveReels(Vector3 offset, float animTime = 0f, DG.Tweening.Ease easeType = Ease.Linear, bool savePos = false)
    {
        if(savePos)
        {
            _originalReelsPos = _reelsHolder.position;
        }
        DOTween.To(() => _reelsHolder.position, pos => _reelsHolder.position = pos, _originalReelsPos + offset, animTime)
            .SetEase(easeType);
    }

    private void CreateRegularWinMessages()
    {
        if(_regularWinMessagesPrefab != null)
        {
            _regularWinMessages = Instantiate(_regularWinMessagesPrefab);
        }
    }

    public void LoadSlotMachine()
    {
        _themeLoaded = false;
        bool hasActiveTournament = TournamentDataManager.instance.TournamentForThemeExists(_themeConfig._id) && UiManager.instance._enterTournament;
       
        bool tournamentIsProgressive = TournamentDataManager.instance.TryGetProgressiveTournament(_themeConfig._id) != null;
        
        if(_gameSettings._hasTournaments && TournamentGameUiFCE.instance != null)
        {
            bool offset = false;
            
            GameObject progressivePanel = TournamentGameUiFCE.instance._progressivePanel;
            if(progressivePanel != null)
            {
                if(hasActiveTournament && tournamentIsProgressive)
                {
                    offset = true;
                    progressivePanel.SetActive(true);
                }
                else
                {
                    progressivePanel.SetActive(false);
                }
            }
        
            GameObject tournamentParent = TournamentGameUiFCE.instance._tournamentParent.gameObject;
            if(tournamentParent != null)
            {
                if(hasActiveTournament && !tournamentIsProgressive)
                {
                    tournamentParent.SetActive(true);
                    offset = true;
                }
                else
                {
                    tournamentParent.SetActive(false);
                }
            }
            
            if(offset)
            {
                TournamentGameUiFCE.instance.OffsetReels();
            }
        }
        _spinLockout = 0;
        _didSpin = false;

        if(OnEarlyLoad != null)
        {
            OnEarlyLoad.Invoke();
        }

        if(_themeConfig._themeSpecificUIObjectPrefab != null)
        {
            _themeSpecificUIObject = GameObject.Instantiate(_themeConfig._themeSpecificUIObjectPrefab) as GameObject;
            _themeSpecificUIObject.transform.parent = this.transform;
        }
        
        UiManagerSlotMachine ui = UiManager.instance._slotMachineUi;
        
        if(ui._spinButton != null) {
            ui._spinButton.gameObject.SetActive(false);
            ui._spinButton.gameObject.SetActive(true);
        }
        
        if (ui._spinButtonCanvas != null)
        {
            ui._spinButtonCanvas.overrideSorting = true;
            ui._spinButtonCanvas.sortingLayerName = "Default";
            ui._spinButtonCanvas.sortingOrder = 1;
        }
        
        StartCoroutine(WaitForLoaded());
	}

	IEnumerator WaitForLoaded()
    {
        yield return new WaitForEndOfFrame();
        
        UiManager.instance.TryShowEnteringHelp();

        _loaded = true;
        _state = State.Idle;
        _baseUiZ = _t.position.z;

        UiManager.instance.SetSlotMachineButtonStatus(false);       

        PaylineController.instance.AddDoneShowingResultsCallback(PaylineResultsDone, false);

        DataPersister.instance.RemoveOnDataLoadedCallback(DataPersisterOnDataLoaded);
        DataPersister.instance.AddOnDataLoadedCallback(DataPersisterOnDataLoaded);

        if(OnLoad != null)
        {
            OnLoad.Invoke(_themeConfig);
        }
        
        UILobby.instance._startPlayingAfterJump = false;
        
        FC.Debug.Log("SlotMachine.LoadSlotMachine: done! " + _themeId);
        _themeLoaded = true;
	}

    private void DataPersisterOnDataLoaded(PersistedData data)
    {
        if (!_gameSettings._isLights)
        {
            if (DataPersister.instance._log.betAmounts == null)
            {
                DataPersister.instance._log.betAmounts = new Dictionary<string, int>();
            }

            if (!DataPersister.instance._log.betAmounts.ContainsKey(_themeId))
            {
                DataPersister.instance._log.betAmounts.Add(_themeId, BetAmountManager.GetDefaultBetAmountIndex(_themeId));
            }

            _model._currentBetAmountIndex = DataPersister.instance._log.betAmounts[_themeId];
        }
        else
        {
            if (DataPersister.instance._log.lastBetAmount <= 0)
            {
                _model._currentBetAmountIndex = BetAmountManager.GetDefaultBetAmountIndex(_themeId);
            }
            else
            {
                _model._currentBetAmountIndex = _model.GetBetAmountIndexForBet(DataPersister.instance._log.lastBetAmount);
                if (_model._currentBetAmountIndex == -1)
                {
                    _model._currentBetAmountIndex = BetAmountManager.GetDefaultBetAmountIndex(_themeId);
                }
            }
        }

        if (gameObject.activeInHierarchy)
        {
            ChangeBetIndex(0);
        }
    }

    void OnEnable()
    {
        instance = this;
        
        _t = transform;
        _isHandlingEndOfSpin = false;
        _isSpinning = false;

        //don't preserve this setting when disabled/enabled
        SetAutoSpin(false);

        _model.DisableFreeSpinMode();
    }
    
    public void SlotMachineIsEntered()
    {
        _spinTracking.Reset();    

        if(_themeId != _lastThemeId) 
        {
            TrackingEvent ev = new TrackingEvent(TrackingEventCategory.play, TrackingEventType.change_machine) { previous_machine = _lastThemeId };
            TrackingEngine.UploadEvent(ev, sendToOurTrackingSystem: true);
            _lastThemeId = _themeId;
        }
    }

    ///When this object disabled save the data. 
    void OnDisable()
    {
        if(_loaded)
        {
            if(ConsoleLog.instance != null)
            {
                FC.Debug.Log("OnDisable: " + _themeId + " => " + _model._currentBetAmountIndex);
                SaveData();
            }
            
            if(PaylineController.instance != null)
            {
                PaylineController.instance.RemoveDoneShowingResultsCallback(PaylineResultsDone);
            }
            
            if(_tripleJackpotEffect != null)
            {
                Destroy(_tripleJackpotEffect.gameObject);
                _tripleJackpotEffect = null;
            }

            SymbolPoolManager.DestroyPools();
            _model.UnloadSlotMachine();
            _processOutOfCoinsEventRunning = false;
        }
    }

    public void SaveData()
    {
        if(_gameSettings._isLights)
        {
            if (!string.IsNullOrEmpty(_themeId) && _loaded && DataPersister.instance != null && DataPersister.instance._log != null && _model._currentBetAmount > 0)
            {
                DataPersister.instance._log.lastBetAmount = _model._currentBetAmount;
            }
            else
            {
                FC.Debug.Log("SlotMachine: not saving because something is null");
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(_themeId) && _loaded && DataPersister.instance != null && DataPersister.instance._log != null && DataPersister.instance._log.betAmounts != null)
            {
                if (!DataPersister.instance._log.betAmounts.ContainsKey(_themeId))
                {
                    DataPersister.instance._log.betAmounts.Add(_themeId, 0);
                }

                DataPersister.instance._log.betAmounts[_themeId] = _model._currentBetAmountIndex;
            }
            else
            {
                FC.Debug.Log("SlotMachine: not saving because something is null");
            }
        }
    }
    
    public void BeforeDisable()
    {
        if(!gameObject.activeInHierarchy)
        {
            return;
        }

        //clearing this reference will make sure we gather this at the slot machine start point in case it should gather it
        _themeUnlocked = null;
        
        _spinTracking.SendAndReset("slot machine disabled");

        SpewManager.instance.StopCoinsLoop();
        
        if(_gameSettings._isLights && UiManagerLights.instance != null)
        {
            UiManagerLights.instance.AnimateCredits(false, true);
        }

        if(OffScreenCameras.instance != null)
        {
            OffScreenCameras.instance.CleanAnimations();
        }   
        
        if(OnBeforeDisable != null)
        {
            OnBeforeDisable.Invoke();
        }
    }

    public void OnPause()
    {
        if (_spinTracking != null)
        {
            _spinTracking.SendAndReset("game paused");
        }
    }

    public void SetAutoSpin(bool status)
    {
        _isAutoSpinning = status;
        
        if(_isHandlingEndOfSpin && status)
        {
            _didQuickStop = false;
        }

        Screen.sleepTimeout = _isAutoSpinning || _isFreeSpinningOrWonFreeSpins ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
        
        if(_uiManagerSlotMachine != null && !_isFreeSpinningOrWonFreeSpins)
        {
            _uiManagerSlotMachine.SetSpinSubText(GetSpinButtonSubText());
        }

        if(status && !_isSpinning)
        {
            _didQuickStop = false;
            TrySpinAgain();
        }
    }

    public string GetSpinButtonSubText()
    {
        return _isAutoSpinning ? "Push to Stop" : "Hold for Auto Spin";
    }

    public void SpinReels(bool alsoStopReels = true)
    {        
        _didSpin = true;

        bool tuningDataReady = TuningDataManager.instance._tuningDataDownloaded;
        if(tuningDataReady == false)
        {
            FC.Debug.Log("SpinReels: not spinning because waiting for tuning data");
            Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "trying to spin without tuning data");
        }
        else if(LevelUpAnimationBase._block)
        {
            FC.Debug.Log("SpinReels: not spinning because LevelUpAnimationBase._block");
        }
        else
        {
            SpewManager.instance.StopCoinLoopAudio();

            if(_isWaitingToSpinFromLockout)
            {
                FC.Debug.Log("SpinReels: not spinning because _isWaitingToSpinFromLockout");
            }
            else if(SpewManager.instance._coinsLoopRunning) 
            {
                FC.Debug.Log("SpinReels: not spinning because _coinsLoopRunning");
                StopCountUp();
            }
            else if(IsCountingUp())
            {
                FC.Debug.Log("SpinReels: not spinning because IsCountingUp()");
                StopCountUp();
            }

            if(_isHandlingEndOfSpin) //wait for end of reel spin animation sequence before new spin
            {
                FC.Debug.Log("SpinReels: not spinning because _isHandlingEndOfSpin");
            }
            else if(UiManager.instance._getNewestSave)
            {
                FC.Debug.Log("SpinReels: not spinning because _getNewestSave");
                UiManager.instance.ShowLobby();
            }
            else if(!_isSpinning) //A default case was not met, so is this the start of a new spin cycle
            {
                StartCoroutine(SpinReelsRoutine());
            }
            else if(alsoStopReels) //is spinning so stop spinning starting right now
            {
                FC.Debug.Log("SpinReels: not spinning because already spinning");
                
                DoQuickStop();
                var uiButtonClick = AudioPlayer.instance._globalAudio._uiButtonClick;
                if (uiButtonClick != null && uiButtonClick._audioClip != null)
                {
                    AudioPlayer.instance.PlaySoundEffect(uiButtonClick);
                }
            }
            else
            {
                FC.Debug.Log("SpinReels: not spinning because everything failed");
            }
        }
    }

    public void BetMax()
    {
        ChangeBetIndexToMaxAffordable();
    }

    public void BetIncrease()
    {
        ChangeBetIndex(1);
    }

    public void BetDecrease()
    {
        ChangeBetIndex(-1);
    }

    public void BetCycle()
    {
        ChangeBetIndex(1, true);
    }

    public bool SetReelEditMode(bool forceOn = false)
    {
        if(forceOn)
        {
            if(_editReelMode)
            {
                return _editReelMode;
            }
        }

        _editReelMode = !_editReelMode;
        ReelManagerView.instance.SetReelEdit(_editReelMode);
        return _editReelMode;
    }

    public void SetBetButtonsNormal()
    {
        UiManager.instance.SetMaxBetGrey(false);
        if(_model.IsMaxBetIndex())
        {
            UiManager.instance.SetBetPlusGrey(true);
        }
        else
        {
            UiManager.instance.SetBetPlusGrey(false);
        }

        if(_model._currentBetAmountIndex == 0)
        {
            UiManager.instance.SetBetMinusGrey(true);
        }
        else
        {
            UiManager.instance.SetBetMinusGrey(false);
        }

        OnBetChange?.Invoke();
    }

    public void ChangeBetIndex(int amt, bool dropToLowestIfOutOfRange = false)
    {
        if (_model._numSpecialSpins > 0)
        {
            return;
        }
        
        if(_model._numFreeSpins > 0 && amt != 0)//do not allow changing the bet amount if you are free spinning
        {
            return;
        }
        
        double lastRecordedBetAmount = CreditBalance.instanceBetAmount.GetCredits();
        _model._currentBetAmountIndex += amt;

        double newBetAmount = _model.GetBetAmount(dropToLowestIfOutOfRange);
        newBetAmount += TournamentDataManager.instance.GetBetAnteAmount(newBetAmount, true);
        CreditBalance.instanceBetAmount.AddCredits(newBetAmount - lastRecordedBetAmount, true);

        CheckForOutOfCoins(true, true);
        
        SetBetButtonsNormal();
        
        if(lastRecordedBetAmount != newBetAmount && OnBetAmountChange != null)
        {
            OnBetAmountChange(newBetAmount);
        }
    }

    /// <summary>
    /// Changes the Current Bet Amount Index to the maximum bet amount that is affordable. Will also change the total credits text in the process
    /// </summary>
    public void ChangeBetIndexToMaxAffordable()
    {
        if (_model._numFreeSpins > 0) //do not allow changing the bet amount if you are free spinning
        {
            return;
        }

        double lastRecordedBetAmount = CreditBalance.instanceBetAmount.GetCredits();

        int index = -1;
        for (int i = _model._betAmounts.Length - 1; i >= 0; i--)
        {
            double betIndexAmount = _model.GetBetAmountForIndex(i);

            if ((double)_model._data.numCoins >= betIndexAmount)
            {
                index = i;
                break;
            }
        }

        if (index != -1)
        {
            _model._currentBetAmountIndex = index;

            double newBetAmount = _model.GetBetAmount(false);
            newBetAmount += TournamentDataManager.instance.GetBetAnteAmount(newBetAmount, true);
            CreditBalance.instanceBetAmount.AddCredits(newBetAmount - lastRecordedBetAmount, true);

            CheckForOutOfCoins(true, true);
            
            SetBetButtonsNormal();
            
            if(lastRecordedBetAmount != newBetAmount && OnBetAmountChange != null)
            {
                OnBetAmountChange(newBetAmount);
            }

            if (OnMaxBet != null)
            {
                OnMaxBet.Invoke();
            }
        }
    }

    public void AdjustCurrentBetIndex()
    {
        double thisBetAmount = _model.GetBetAmount(false);
        double wallet = CreditBalance.instanceTotalCredits.GetCredits() / 10f;

        if(wallet > thisBetAmount)
        {
            int increments = -1;
            
            for(int i=0; i<_model._betAmounts.Length; i++)
            {
                if(wallet > _model._betAmounts[i])
                {
                    if(i == _model._betAmounts.Length - 1)
                    {
                        increments = i;
                    }
                }
                else
                {
                    increments = i - 1;
                    break;
                }
            }
            
            if(increments != -1)
            {
                int change = increments - _model._currentBetAmountIndex;
                ChangeBetIndex(change);
            }
            else
            {
                ChangeBetIndex(0);
            }
        }
        else
        {
            ChangeBetIndex(0);
        }
    }

    public bool _allowAutoSpin = true;

    public bool _allowForceStop = true;

    /// <summary>
    /// Does all the calculations required to stop the reels quickly.
    /// </summary>
    private void DoQuickStop()
    {
        if(_isStopping)
        {
            return;
        }
        
        if(_isStarting)
        {
            _shouldStopAfterStart = true;
            return;
        }

        if(!ReelSpinManager.instance.CanQuickStop())
        {
            return;
        }

        _isStopping = true;
        FC.Debug.Log("stopping all slot machine coroutines");
        StopAllCoroutines();
        _didQuickStop = ReelSpinManager.instance.QuickStop();
        if (_didQuickStop)
        {
            SetAutoSpin(false);
        }

        if (_reelSpinSound != null)
        {
            AudioPlayer.instance.FadeAudioSource(_reelSpinSound, 0.5f, 0, startVolume: 0);
            _reelSpinSound = null;
        }
    }

    private void ReelBounceBack(int reelId)
    {
        if(OnReelBounceBack != null)
        {
            OnReelBounceBack(reelId);
        }
    }

    public void ReelHasStopped(int reelId)
    {
        --_numReelsSpinning;

        if(OnReelStop != null)
        {
            OnReelStop(reelId);
        }
        if(OnReelStopLate != null)
        {
            OnReelStopLate(reelId);
        }

        if(_numReelsSpinning == 0)
        {
            StartCoroutine(ReelsHaveStoppedCor());
        }
    }

    private void PlayBounceBackSounds(int reelId)
    {
    }

    public bool _inBonusGame => _state == State.MinigGame;

    [System.Diagnostics.Conditional("VERBOSE_LOGS")]
    public void VerboseLog(string log)
    {
        FC.Debug.Log(Time.realtimeSinceStartup.ToString("N4") + ": " + log);
    }

    IEnumerator ReelsHaveStoppedCor()
    {
        _isHandlingEndOfSpin = true;
        _isSpinning = false;
        _gotBigWin = false;
        _triedToSpin = false;
        _freeSpinsBannerShowDelay = 0f;
        _state = State.HandlingResults;
        _bigWinBannerClosed = true;
        
        if((SpewManager.instance._pile) != null)
        {
            if(_pileCor != null)
            {
                StopCoroutine(_pileCor);
            }
            _pileCor = PileCor();
            StartCoroutine(_pileCor);
        }

        if(_model._currentSpinResultSummary._containsAnyWin)
        {
            yield return new WaitForSeconds(_delayBeforeAnyWin);
        }
        else if(_delayNoWin > 0f)
        {
            yield return new WaitForSeconds(_delayNoWin);
        }

        if (OnBeforeReelsStopped != null)
        {
            OnBeforeReelsStopped();
        }
        
        if(OnReelsStopped != null)
        {
            OnReelsStopped.Invoke();
        }
        
        if(OnReelsStopBlocking != null)
        {
            yield return StartCoroutine(OnReelsStopBlocking());
        }
        
        if (_reelSpinSound != null)
        {
            AudioPlayer.instance.FadeAudioSource(_reelSpinSound, 0, 0, startVolume: 0, forcePause: true);
            _reelSpinSound = null;
        }
        
        if(UiManager.instance._pendingExpManagerStars != null)
        {
            UiManager.instance._pendingExpManagerStars();
        }
        
        _lastPaylineResults = null;
        _lastSpinResultSummary = null;
        
        if (_model._currentPaylineResults.Count > 0)
        {
            _symbolTagChanged = true;
        }

        if(OnBeforeSpinResultCalculation != null)
        {
            OnBeforeSpinResultCalculation(_model._currentPaylineResults);
        }

        _lastPaylineResults = _model._currentPaylineResults;
        _lastSpinResultSummary = _model._currentSpinResultSummary;
        if (_lastSpinResultSummary != null && _lastSpinResultSummary._totalPayout > 0)
        {
            _lastWinResultSummary = _lastSpinResultSummary;
        }
        
        if(_processingDelay > 0f)
        {
            yield return new WaitForSeconds(_processingDelay);
            _processingDelay = 0f;
        }
        
        if(OnPostProcessSpinResults != null)
        {
            OnPostProcessSpinResults(_model._currentPaylineResults, _model._currentSpinResultSummary);
        }
        
        if(OnAfterSpinResultCalculation != null)
        {
            OnAfterSpinResultCalculation(_model._currentPaylineResults, _model._currentSpinResultSummary);
        }
        
        //if any profile symbols have been collected, give the player some xp
        AddBonusExperience(_model._currentSpinResultSummary, _spinTracking);

        if(_themeConfig._bonusAfterPayout == false)
        {
            yield return StartCoroutine(MiniGameLoop(_model._currentSpinResultSummary));
        }
        
        yield return StartCoroutine(HandleFreeSpins(_model._currentSpinResultSummary));

        if(OnPayout != null)
        {
            OnPayout();//For pick me mini game to get reward
        }

        CheckFreeSpinningDone();
        
        if (_model._gotBigWin)
        {
            _gotBigWin = true;
            _bigWinBannerClosed = false;
        }

        if (OnBeforeShowPaylineResults != null)
        {
            OnBeforeShowPaylineResults.Invoke();
        }
        
        bool didNotWinFreeSpins = _model._currentSpinResultSummary._freeSpins == 0;
        PaylineController.instance.ShowPaylineResults(_model._currentPaylineResults, false, _inFreeSpinMode == false && _isAutoSpinning == false, didNotWinFreeSpins, autoSpinOnDone: true);

        if (TournamentDataManager.instance.IsProgressiveWinner() && !_isFreeSpinningOrWonFreeSpins)
        {
            if (_themeConfig._canOverrideJackpot)
            {
                _model._nextSpinForcedWinOverride = new ForcedWinOverride()
                {
                    _toWin = ForcedWinType.Bonus
                };
            }
            else
            {
                double jackpotAmount = TournamentDataManager.instance.TryClaimProgressiveGift();
                if (jackpotAmount > 0)
                {
                    JackpotWinnerDialog._blockReels = true;
                    UiManager.instance.ShowJackpotWinnerWindow(jackpotAmount);
                    SetAutoSpin(false);
                }
            }
        }

        while (JackpotWinnerDialog._blockReels)
        {
            yield return 1;
            yield return 1;
        }

        if (OnAfterShowPaylineResultsBlocking != null)
        {
            yield return StartCoroutine(OnAfterShowPaylineResultsBlocking());
        }

        while (BigWinText.instance._isBlockingFlow)
        {
            yield return 1;
        }
        
        if(OnBeforeCreditsAssign != null)
        {
            OnBeforeCreditsAssign();
        }
        if(_model._currentSpinResultSummary._tournamentPoints > 0 || _bonusGameWinnings > 0)
        {
            if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
            {
                string tourneyKey = _model._currentSpinResultSummary._tournamentKey;
                if (!string.IsNullOrEmpty(tourneyKey))
                {
                    if (TournamentDataManager.instance.IsTournamentKeyStillValid(tourneyKey))
                    {
                        double points = _model._currentSpinResultSummary._tournamentPoints;
                        
                        float delay = 0f;

                        if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
                        {
                            delay = 0.4f;
                            double ratio = TournamentDataManager.instance.GetTournamentPointRatio();
                            double bonusGameTournamentPoints = _bonusGameWinnings * ratio;
                            TournamentDataManager.instance.AddPointsToModel(bonusGameTournamentPoints);
                            points += bonusGameTournamentPoints;
                        }
                        
                        float amount = (float)(points / ((double)_model._lastBetAmount * 10.0f));

                        if (points > 0 && TournamentDataManager.instance.IsTournamentKeyStillValid(tourneyKey))
                        {
                            Transform coinTarget =
                                CreditBalance.instanceTotalCredits._coinTarget;
                            if (_gameSettings._isLights)
                            {
                                coinTarget = CreditBalance.instanceLastWin._coinTarget;
                            }

                            SpewManager.instance.SpewTournamentPoints(points, amount, coinTarget, delay: delay);
                        }
                    }
                }
            }
        }

        
        bool spewedCoins = false;
        
        if(_model._currentSpinResultSummary._totalPayout > 0 || _bonusGameWinnings > 0)
        {
            if(_regularWinMessages != null && _gameSettings._animationSettings._hasCoinsTextAnimations && !_gotBigWin)
            {
                if(_model._isFreeSpinningOrWonFreeSpins)
                {
                    _regularWinMessages.ShowWinAmount(_model._currentSpinResultSummary._totalPayout + _bonusGameWinnings, CreditBalance.instanceFreeSpin._coinTarget.position + new Vector3(0,100,0), particleDestroyTime: 1.6f);
                }
                else
                {
                    _regularWinMessages.ShowWinAmount(_model._currentSpinResultSummary._totalPayout + _bonusGameWinnings, particleDestroyTime: 1.6f);
                }
            }

            if(shouldShowBigTextAnimation && ((_model._currentSpinResultSummary._freeSpins == 0 || _prevNumFreeSpins != 0)))
            {
                if(_gotBigWin)
                {
                    _triedToSpin = false;
                    ShowBigWin(_model._currentSpinResultSummary);
                }
            }

            if(_gotBigWin && _gameSettings._isLights)
            {
                yield return new WaitForSeconds(BigWinText.instance._showDelay);
            }
            
            if(!_gotBigWin)
            {
                if(_themeConfig._showRegularMessages && _regularWinMessages != null)
                {
                    _regularWinMessages.ShowRandom();
                }
            }
                
            if(_isFreeSpinningOrWonFreeSpins == false && !_gameSettings._isClassic)
            {
                CreditBalance.instanceLastWin.Reset();
            }

            double winAmount = _model._currentSpinResultSummary._totalPayout;
            bool addCreditsImmediately = false;
            CreditBalance creditBalance = CreditBalance.instanceLastWin;

            if (_gameSettings._isClassic)
            {
                if (winAmount > 0 || _bonusGameWinnings > 0)
                {
                    creditBalance.Reset();
                }
            }
            
            // ugh i don't know the cleanest way to tell the credit balance that it's going straight to the total
            if (_doneFreeSpinning && !_gotBigWin)
            {
                addCreditsImmediately = true;
                creditBalance = CreditBalance.instanceFreeSpin;
            }

            if (_gameSettings._isClassic && _doneFreeSpinning)
            {
                addCreditsImmediately = true;
            }
            
            
            float animationTime = CreditBalance.AnimationTimeForWinAmountSpew(winAmount, 0, _gotBigWin ? "big_win" : string.Empty);

            if(_model._currentSpinResultSummary._totalPayout > 0 && _gameSettings._isLights && UiManagerLights.instance != null)
            {
                UiManagerLights.instance.AnimateCreditsFor(animationTime);
            }

            creditBalance.AddCredits(_model._currentSpinResultSummary._totalPayout, addCreditsImmediately, false, timeOverride: animationTime);
            if(_gameSettings._isClassic && _bonusGameWinnings > 0)
            {
                creditBalance.AddCredits(_bonusGameWinnings, true);
            }
            
            var credits = _model._isFreeSpinningOrWonFreeSpins ? CreditBalance.instanceFreeSpin : CreditBalance.instanceTotalCredits;
          
            if(winAmount > 0)
            {
                if(!_gotBigWin || _themeConfig._alwaysSpewCoinsOnWin)
                {
                    Vector3 customOffset = Vector3.zero;
                    Vector3 startOffset = Vector3.zero;
                    if (_model._isFreeSpinningOrWonFreeSpins)
                    {
                        float offsetTargetX = 512;
                        float offsetTargetY = 300;
                        var pos = _spewCoinsTransform.position;
                        customOffset = new Vector3(offsetTargetX, offsetTargetY, pos.z);

                        startOffset = new Vector3(-95, 58, 0);
                    }
                    
                    if (TournamentDataManager.instance.GuamStyleTournamentPoints() && _model._isFreeSpinningOrWonFreeSpins)
                    {
                        SpewManager.instance.SpewTournamentPoints(winAmount, 0.3f, _spewCoinsTransform, credits._coinTarget, null, credits, 0f, false, "<sprite=0>");
                    }
                    else
                    {
                        if (_gameSettings._animationSettings._hasFreeSpinSummaryBanner && _doneFreeSpinning)
                        {
                            
                        }
                        else if (_gameSettings._isClassic)
                        {
                            if(!_gameSettings._isLights) 
                            {
                                SpewManager.instance.LoopCoinAudio(animationTime);
                            }
                            
                            credits.AddCredits(winAmount, timeOverride: animationTime);
                            spewedCoins = true;
                        }
                        else
                        {
                            spewedCoins = true;
                            SpewManager.instance.SpewCoinsLoop(animationTime, _spewCoinsTransform, startOffset, credits, customOffset, winAmount);
                        }
                    }
                }
            }

            if(spewedCoins == false && !_doneFreeSpinning)
            {
                if (!TournamentDataManager.instance.GuamStyleTournamentPoints() || !_model._isFreeSpinningOrWonFreeSpins)
                {
                    credits.AddCredits(winAmount);
                }
            }

            while (BigWinText.instance._isBlockingFlow)
            {
                if (BigWinText.instance._interrupted)
                {
                    SpewManager.instance.StopCoinsLoop();
                }

                yield return 1;
                yield return 1;
                _triedToSpin = false;
            }

            _bigWinBannerClosed = true;
            if(_themeConfig._bonusAfterPayout)
            {
                yield return StartCoroutine(MiniGameLoop(_model._currentSpinResultSummary));
                creditBalance.AddCredits(_bonusGameWinnings);
            }

            if (_gotBigWin && MasteryStarsView.instance != null && MasteryStarsView.instance._canBeShownFirstTime)
            {
                _model._data.masteryStarsShown = true;
                UiManager.instance.ShowMasterStarsScreen();
            }
        }
        else if(_model._currentSpinResultSummary._freeSpins <= 0)
        {
            if(_themeConfig._bonusAfterPayout)
            {
                yield return StartCoroutine(MiniGameLoop(_model._currentSpinResultSummary));
            }

            if (_bonusGameWinnings > 0)
            {
                CreditBalance.instanceLastWin.Reset();
                CreditBalance.instanceLastWin.AddCredits(_bonusGameWinnings);
            }
        }

        if (DoneSpecialSpinning())
        {
            TrackSpecialSpinResults();
        }

        if (_doneFreeSpinning)
        {
            if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
            {
                TrackFreeSpinResults();
            }

            if (OnBeforeFreeSpinsSummary != null)
            {
                OnBeforeFreeSpinsSummary.Invoke(_model._freeSpinPayout);
            }

            if (_model._freeSpinPayout > 0)
            {
                float timeWaiting = Time.time;
                
                while (BigWinText.instance._isBlockingFlow || BigWinText.instance._currentBigWin != null)
                {
                    if (BigWinText.instance._interrupted)
                    {
                        SpewManager.instance.StopCoinsLoop();
                    }

                    yield return 1;
                    yield return 1;
                }

                _triedToSpin = false;
                
                //do not show free spin summary, just count up the credits and continue
                //AND add the count up time to the spin timing
                if (SpewManager.instance._coinsLoopRunning)
                {
                    while (SpewManager.instance._coinsLoopRunning)
                    {
                        yield return 1;
                    }

                    yield return new WaitForSeconds(0.75f);
                }

                yield return new WaitForSeconds(0.5f); //delay before this banner because the last top box free spin payout needs to have time to show before the banner shows up

                if (TournamentDataManager.instance.GuamStyleTournamentPoints())
                {
                    yield return new WaitForSeconds(0.75f); //delay before this banner because the last top box free spin payout needs to have time to show before the banner shows up
                    
                    if (_model._currentSpinResultSummary._totalPayout > 0)
                    {
                        yield return new WaitForSeconds(0.75f);
                        
                    }
                    
                }
                
                float delta = Time.time - timeWaiting;

                if (!_gotBigWin && delta < _freeSpinsBannerShowDelay)
                {
                    float timeToWait = _freeSpinsBannerShowDelay - delta;
                    timeToWait = Mathf.Clamp(timeToWait, 0f, 3f);
                    yield return new WaitForSeconds(timeToWait);
                }

                _state = State.FreeSpinsSummary;
                double freeSpinPayout = _model._freeSpinPayout;
                if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
                {
                    BigWinText.BigWinType winType = BigWinText.GetBigWinType((float)freeSpinPayout / (float)_model._lastBetAmount);

                    float countUpTime = CreditBalance.AnimationTimeForWinAmountCountUp(winType);
                    if (_gameSettings._isClassic)
                    {
                        countUpTime = CreditBalance.AnimationTimeForWinAmountSpew(freeSpinPayout, 0);
                    }
                    CreditBalance.instanceTotalCredits.AddCredits(freeSpinPayout, false, false, timeOverride: countUpTime);
                    CreditBalance.instanceFreeSpin.AddCredits(-freeSpinPayout, timeOverride: countUpTime);
                    
                    if (_gameSettings._isClassic && spewedCoins) 
                    {
                        SpewManager.instance.StopCoinsLoop();

                        yield return 1; //need to wait for at least on update call to stop the loop for classic, otherwise the volume will be off
                        SpewManager.instance.LoopCoinAudio(countUpTime);
                    }

                    if (!_gameSettings._isClassic)
                    {
                        SpewManager.instance._coinHitVolume = 0.3f;
                        SpewManager.instance.SpewCoinsLoop(CreditBalance.AnimationTimeForWinAmountCountUp(winType),
                            CreditBalance.instanceFreeSpin._coinTarget, Vector3.zero, CreditBalance.instanceTotalCredits);
                    }
                }
                else
                {
                    TrackFreeSpinResults();
                    freeSpinPayout = CreditBalance.instanceFreeSpin._actualCredits;
                    TournamentDataManager.instance.AddPointsToModel(freeSpinPayout);
                    SpewManager.instance.SpewTournamentPoints(freeSpinPayout, 0.6f, CreditBalance.instanceFreeSpin._coinTarget,
                        potentiallyUpdateTournamentPoints: GameLoadingManager._tabletSlotMachine);
                    CreditBalance.instanceFreeSpin.AddCredits(-freeSpinPayout, false, false, preText: "<sprite=0>");
                }

                SpinResultSummary summary = new SpinResultSummary(freeSpinPayout);

                if (OnEndFreeSpins != null)
                {
                    OnEndFreeSpins(_model._freeSpinPayout);
                }

                if (BigWinText.instance._customBigWinSkin != null &&
                    _gameSettings._animationSettings._hasFreeSpinSummaryBanner)
                {
                    BigWinText.instance.ShowFreeSpinsSummary(summary);

                    while (BigWinText.instance._isBlockingFlow)
                    {
                        if (BigWinText.instance._interrupted)
                        {
                            SpewManager.instance.StopCoinsLoop();
                        }

                        yield return 1;
                    }

                    _triedToSpin = false;
                }

                SpewManager.instance._coinHitVolume = 1f;
            }

            // unlock autospin and normal spinning
            _uiManagerSlotMachine.SetFreeSpinUiEnabled(false, immediate: _gameSettings._isClassic);
            
            if (_gameSettings._isClassic)
            {
                CreditBalance.instanceLastWin.Reset();
                CreditBalance.instanceLastWin.AddCredits(_model._freeSpinPayout, true);
            }
                    
            CreditBalance.instanceFreeSpin.Reset();

            if(OnAfterFreeSpinsSummary != null)
            {
                OnAfterFreeSpinsSummary(_model._freeSpinPayout);
            }
        }
        
        bool willShowSlider = false;
        
        if (_doneFreeSpinning)
        {
            willShowSlider = MasteryStarsModel.CheckForMasteryStars(_model._freeSpinPayout, _themeId);
        }
        else if (!_isFreeSpinningOrWonFreeSpins)
        {
            willShowSlider = MasteryStarsModel.CheckForMasteryStars(_model._currentSpinResultSummary._totalPayout + _bonusGameWinnings, _themeId);
        }
        
        //always update the winner bonus status model, it will either un-complete a status or complete one based on the payout
        WinnerBonusModel.UpdateWinnerBonus(_model._currentSpinResultSummary._totalPayout + _bonusGameWinnings);

        if (WinnerBonusView._gotLevelUp)
        {
            willShowSlider = true;
        }

        if(onBigWinSequenceDone != null)
        {
            onBigWinSequenceDone();
        }
      
        UiManager.instance.SetSlotMachineButtonStatusForSpin(true);
        UiManager.instance.SetUiButtonStatus(true);

        bool gotLevelUp = false;
        if(!_isFreeSpinningOrWonFreeSpins && !IsSpecialSpinningOrWonSpecialSpins()) 
        {
            while(SpewManager.instance._coinsLoopRunning)
            {
                yield return 1;
            }
            
            if(_gameSettings._isLights && _model._currentSpinResultSummary._totalPayout > 0)
            {
                //give LIGHTS a few eighths pause after coin counting stops to time with VO
                yield return new WaitForSeconds(0.6f);
            }
            

            _model._readyForLevelUp = true;
            if(_model._xp.WillLevelUp())
            {
                gotLevelUp = true;

                while(UiManager.instance._state == UiState.FullScreenWindow)
                {
                    yield return 1;
                    yield return 1;
                }

                if (willShowSlider)
                {
                    yield return new WaitForSeconds(0.5f);
                }
                
                while(_model._xp.CheckForLevelUp() == false)
                {
                    yield return 1; //ugh, seems like time delta is not always there? always counts up full frame?
                    yield return 1;
                }
                
                _themeUnlocked = GetThemeUnlocked();
                // The buttons were set for the bets before the level-up; the new level may open more.
                if (_model._numFreeSpins <= 0)
                {
                    SetBetButtonsNormal();
                }

                while(ExpManager.instance.IsLevelingUp())
                {
                    yield return 1;
                    yield return 1;
                }

                if(LevelUpAnimationBase._shown)
                {
                    _triedToSpin = false;
                    while(LevelUpAnimationBase._shown && LevelUpAnimationBase._block)
                    {
                        yield return 1;
                        yield return 1;
                    }
                    while(LevelUpAnimationBase._shown && _triedToSpin == false)
                    {
                        yield return 1;
                        yield return 1;
                    }
                }
             
                if(WinnerBonusView._gotReward == true)
                {
                    SetAutoSpin(false);
                    _triedToSpin = false;
                    UiManager.instance.ShowWinnerBonusRewardScreen();
                    while(WinnerBonusView._gotReward)
                    {
                        yield return 1;
                        yield return 1;
                    }
                }

                if (MysteryGiftWindow.WillShow())
                {
                    yield return new WaitForSeconds(1f);
                }

                if (MysteryGiftWindow.TryShowForCollecting())
                {
                    _triedToSpin = false;
                    while (MysteryGiftWindow._finished == false)
                    {
                        yield return 1;
                        yield return 1;
                    }
                }

                if(_gameSettings._isLights == false && _themeUnlocked != null)
                {
                    _triedToSpin = false;
                    UiManager.instance.ShowNewGameUnlocked(_themeUnlocked);
                    while(NewGameUnlockedScreen._finished == false)
                    {
                        yield return 1;
                        yield return 1;
                    }
                }
                
                TournamentDataManager.instance.TryShowTournamentResults();
                if (GameSettings.instance._isLights == false)
                {
                    while (TournamentDataManager._showingResults)
                    {
                        _triedToSpin = false;
                        yield return 1;
                        yield return 1;
                    }
                }

                MysteryGiftNotifManager.Show();

                if (_model._gotBigWin ||
                    ((_bonusGameWinnings >= _model.bigWinAmount && !_isFreeSpinningOrWonFreeSpins) || //no free spins OR no free spin bonus winnings
                     (_model._freeSpinPayout > _model.bigWinAmount && _doneFreeSpinning))) //free spins OR free spin bonus winnings
                {
                    if (ReviewScreen.ShouldShowPopUpReviewScreen())
                    {
                        UiManager.instance.ShowReviewScreen(true, 0f);

                        while (ReviewScreen._finished == false)
                        {
                            yield return 1;
                            yield return 1;
                        }

                        _triedToSpin = false;                            
                    }
                }
            }
            else
            {
                if(WinnerBonusView._gotReward == true)
                {
                    if (willShowSlider)
                    {
                        yield return new WaitForSeconds(0.5f);
                    }
                    UiManager.instance.ShowWinnerBonusRewardScreen();
                    while(WinnerBonusView._gotReward)
                    {
                        yield return 1;
                        yield return 1;
                    }
                }
                
                TournamentDataManager.instance.TryShowTournamentResults();
                
                if (GameSettings.instance._isLights == false)
                {
                    if (willShowSlider)
                    {
                        yield return new WaitForSeconds(0.5f);
                    }
                    while (TournamentDataManager._showingResults)
                    {
                        yield return 1;
                        yield return 1;
                    }
                }
                
                if (_model._gotBigWin ||
                    ((_bonusGameWinnings >= _model.bigWinAmount && !_isFreeSpinningOrWonFreeSpins) || //no free spins OR no free spin bonus winnings
                     (_model._freeSpinPayout > _model.bigWinAmount && _doneFreeSpinning))) //free spins OR free spin bonus winnings
                {
                    if (willShowSlider)
                    {
                        yield return new WaitForSeconds(0.5f);
                    }

                    if (ReviewScreen.ShouldShowPopUpReviewScreen())
                    {
                        UiManager.instance.ShowReviewScreen(true, 0f);

                        while (ReviewScreen._finished == false)
                        {
                            yield return 1;
                            yield return 1;
                        }
                    }
                }
               
                StartCoroutine(SaveAfterDelay(0.25f));
            }
        }

        if(_gotBigWin && _model._currentSpinResultSummary._totalPayout / (double)_model._lastBetAmount >= ReelSpinManager.instance._reelSpinList._epicWinAmount)
        {
#if UNITY_IOS && !TEST_BUILD
            Device.RequestStoreReview();
#endif

            WinNotification.instance.ShowWinNotifAfterBigWin((ulong) _model._currentSpinResultSummary._totalPayout, _themeConfig._name, WinNotification.NotifType.Epic);
            PromoManager.instance.TriggerPromoType(PromoInfo.TriggerType.Bigwin);
        }

        _isHandlingEndOfSpin = false;
        _state = State.Idle;
        if(OnEndOfSpinSequenceDone != null)
        {
            OnEndOfSpinSequenceDone();
        }
        
        if(AdManager.instance != null && !UiManager.instance._getNewestSave)
        {
            if(!_doneFreeSpinning && _model._currentSpinResultSummary._totalPayout == 0 && _model._currentSpinResultSummary._minigamePlays == 0 && _model._currentSpinResultSummary._freeSpins == 0 && !_model._isFreeSpinningOrWonFreeSpins)
            {
                AdManager.instance.PotentiallyShowAd();
            }
        }

        CheckForOutOfCoins();

        float spinDelay = _model._currentSpinResultSummary._totalPayout <= 0.0f ? NO_WIN_AUTOSPIN_DELAY : PaylineController.instance._NUM_PULSES * _paylineAnimTime + (_triedToSpin ? 0f : _additionalAutospinDelay);
        if(gotLevelUp && _triedToSpin)
        {
            spinDelay = 0.4f;
        } 
        else if(_triedToSpin)
        {
            spinDelay = 0.4f;
        }
        else if(_gameSettings._isLights == false)
        {
            if(_model._currentSpinResultSummary._freeSpins > 0)
            {
                spinDelay = _freeSpinsDelay;
            }
        }

        if(_gameSettings._isClassic == false && _model._isFreeSpinningOrWonFreeSpins)
        {
            if(_triedToSpin)
            {
                SpewManager.instance.StopCoinsLoop();
            }

            while(SpewManager.instance._coinsLoopRunning)
            {
                yield return 1;
                yield return 1;
            }
        }

        StartCoroutine(SpinAgainWithDelayCor(spinDelay));
        
        if(UiManager.instance._getNewestSave)
        {
            FC.Debug.Log("end of spin: we need to fetch a newer save");
            UiManager.instance.ShowLobby();
        }
    }

    void CheckFreeSpinningDone()
    { 
        if(_model._isFreeSpinningOrWonFreeSpins && _model._numFreeSpins + _model._numSpecialSpins <= 0)
        {
            OnFreeSpinningDone();
        }
    }

    public bool DoneSpecialSpinning()
    {
        return _model._specialSpinCount > 0 && _model._numSpecialSpins == 0 &&
               _lastSpinResultSummary?._specialSpins == 0;
    }

    void TrackSpecialSpinResults()
    {
        _spinTracking.AddFeatureWin(new TrackingEvent(TrackingEventCategory.play,
            TrackingEventType.feature_win)
        {
            feature = TrackingEventType.special_spins.ToString(),
            val = _model._specialSpinCount,
            coin_source = (ulong) _model._specialSpinPayout,
            tournament_gems_source = (ulong) _model._specialSpinTournamentPoints,
            exp_source = (ulong) _model._specialSpinXp
        });
    }

    /// <summary>
    /// Needs to be run after the banner is over, so the interrupted etc is already figured out
    /// </summary>
    void TrackFreeSpinResults()
    {
        _spinTracking.AddFeatureWin(new TrackingEvent(TrackingEventCategory.play,
            TrackingEventType.feature_win)
        {
            feature = TrackingEventType.free_spins.ToString(),
            val = _model._freeSpinCnt,
            val2 = _model._freeSpinReTriggers,
            coin_source = (ulong) _model._freeSpinPayout,
            tournament_gems_source = (ulong)(TournamentDataManager.instance.GuamStyleTournamentPoints()
                ? (double)CreditBalance.instanceFreeSpin._actualCredits
                : _model._freeSpinTournamentPoints),
            exp_source = (ulong) _model._freeSpinXp
        });
    }

    public bool shouldShowBigTextAnimation
    {
        get
        {
            if(_gameSettings._animationSettings._hasBigWinBanners)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Shows the custom big win screen.
    /// </summary>
    void ShowBigWin(SpinResultSummary summary)
    {
        if(BigWinText.instance._customBigWinSkin != null)
        {
            BigWinText.instance.ShowBigWinBigWinCustom(summary);
        }
    }

    IEnumerator _pileCor;

    IEnumerator PileCor()
    {
        if(_model._currentSpinResultSummary._totalPayout <= 0)
        {
            yield break;
        }

        bool startedSpin = false;
        CoinPileController pile = SpewManager.instance._pile;
        float waitTime = pile._delayTime;
      
        //we need to wait for at least more than 0.3 seconds or no seconds after the reels stop, if another spin starts
        while(waitTime > 0)
        {
            yield return new WaitForSeconds(0.1f);
            if(_isSpinning)
            {
                break;
            }
            waitTime -= 0.1f;
        }

        if(_isSpinning)
        {
            startedSpin = true;
        }
        
        var credits = _model._isFreeSpinningOrWonFreeSpins ? CreditBalance.instanceFreeSpin : CreditBalance.instanceTotalCredits;
        
        if(pile != null)
        {
            Vector3 pos = credits._coinTarget != null ? credits._coinTarget.position : credits.transform.position;
            pile.SetTarget(pos);

            var playFromTop = false;

            if(playFromTop)
            {
                
                pile.EmitTop(1f, 0.2f);
            }
            else
            {
                pile.Explode();
            }

            FCSoundClip coinSound = null;
            double times = _model._currentSpinResultSummary._totalPayout / _model._lastBetAmount;

            if(times > 0 && times <= 3)
            {
                coinSound = playFromTop ? AudioPlayer.instance._globalAudio._coinRainSound : AudioPlayer.instance._globalAudio._coinBurstSound;
            }
            else if(times > 3 && _model._gotBigWin == false)
            {
                coinSound = playFromTop ? AudioPlayer.instance._globalAudio._coinRainSound2 : AudioPlayer.instance._globalAudio._coinBurstSound2;
            }

            if(coinSound != null && coinSound._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(coinSound);
            }
        }

        _pileCor = null;
    }

    private void AddBonusExperience(SpinResultSummary summary, SpinTracking spinTracking)
    {
        if(summary._bonusXp != null) {
           
            int cnt = summary._bonusXp._symbolPositions.Length;
            for(int i=0; i<cnt; i++)
            {
                ReelSymbol symbol = ReelManagerView.instance.GetSymbols(summary._bonusXp._reelPositions[i])[summary._bonusXp._symbolPositions[i]];
                Transform root = symbol._SymbolRoot;

                _model._xp._view.AddFakeExperienceWithSpewingStars(_model._lastBetAmountXp, root, _model.GetExpStarAmount());
            }
        }
    }

    private SlotMachineLobbyConfig GetThemeUnlocked()
    {
        foreach(ThemeSpecificSettings theme in _gameSettings._themeSpecificSettings)
        {
            if(theme != null)
            {
                if(theme.RequiresLevel() && _model._xp._expLevel == theme._unlockLevel)
                {
                    if(theme._theme._TagType != ThemeSelectorTags.TagType.ComingSoon)
                    {
                        return theme._theme;
                    }
                }
            }
        }
        return null;
    }

    public void DebugForceMiniGame()
    {
        SpinResultSummary summary = new SpinResultSummary();
        summary._minigamePlays = 1;
        StartCoroutine(MiniGameLoop(summary));
    }

    public SlotMachineLobbyConfig _themeUnlocked;

    IEnumerator MiniGameLoop(SpinResultSummary summary)
    {
        bool showBonusPaylineAnimation = true;
        bool minigameCheckResult = (summary._minigamePlays > 0) && _themeConfig._genericMiniGamePrefab != null;
        bool startBonusGame = false;
        
        if(minigameCheckResult)
        {
            startBonusGame = true;
            if(ShouldStartMinigame != null)
            {
                startBonusGame = ShouldStartMinigame();
            }
        }
        
        if(startBonusGame == false)
        {
            yield break;
        }

        UiManager.instance.SetUiButtonStatus(false);
        UiManager.instance.SetSlotMachineButtonStatus(false);

		if(showBonusPaylineAnimation && summary._minigamePaylines.Count > 0)
		{
        	PaylineController.instance.ShowPaylineResults(summary._minigamePaylines, false, false);
		}

        float timer = 0.0f;

        bool shouldPlaySound = ShouldPlayBonusGameWinAccent != null ? instance.ShouldPlayBonusGameWinAccent() : true;

        while(timer < 1.5f)
        {
            yield return 1;
            timer += Time.deltaTime;

            if (shouldPlaySound)
            {
                shouldPlaySound = false;
                if (AudioPlayer.instance._globalAudio._defaultToBonusSound._audioClip != null)
                {
                    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._defaultToBonusSound);
                }
            }
            
            if(_themeConfig._bonusStartScreenPrefab != null)
            {
                break;
            }
            
            if(Input.touchCount > 0 && timer >= 0.3f)
            {
                break;
            }
        }

        _state = State.MinigGame;

        if(startBonusGame)
        {
            FC.Debug.Log("Starting bonus game " + _themeConfig._bonusGameType);
            MiniGameBase bonusGameInstance = null;

            if (_themeConfig._genericMiniGamePrefab != null)
            {
                    
                if(_themeConfig._bonusStartScreenPrefab != null)
                {
                    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._bonusEntranceBgm);
                    yield return new WaitForSeconds(1f);
                    bool blockBonusGame = true;
                    MiniGameBase._blockMinigame = true;
                   
                    StaticFreeSpinStartScreen staticScreen = Instantiate(_themeConfig._bonusStartScreenPrefab);
                    staticScreen.OnShowDescriptionPage += () => blockBonusGame = false;
                    staticScreen.OnShowStartPage += () => MiniGameBase._blockMinigame = false;
                    staticScreen.Show(true);
                        
                    while (blockBonusGame)
                    {
                        yield return 1;
                    }
                }
                    
                ResetSymbolsAndPaylineForSpin();

                GameObject gameGO =  Instantiate(_themeConfig._genericMiniGamePrefab);
                bonusGameInstance = gameGO.GetComponent<MiniGameBase>();
                
                if(bonusGameInstance == null)
                {
                    FC.Debug.LogError("Bonus game component not found in Bonus Game " + _themeConfig._genericMiniGamePrefab);
                }
            }
            else
            {
                FC.Debug.LogError("Bonus game not assigned for theme");
            }

            while(bonusGameInstance != null)
            {
                yield return 1;
            }
        }

        UiManager.instance.SetUiButtonStatus(true);
        UiManager.instance.SetSlotMachineButtonStatus(true);

        _state = State.HandlingResults;
		
        FC.Debug.Log("Showing bonus game done");


        if (SliderFreeSpins.instance != null)
        {
            SliderFreeSpins.instance.Hide();
            
        }
    }

    public bool WonXInARow(int num, bool ignoreSpecialSymbols = false)
	{
		if(_model._currentSpinResultSummary._containsAnyWin && _model._currentPaylineResults != null && _model._currentPaylineResults.Count > 0)
		{
            int highestPayline = - 1;
            for(int i = 0; i < _model._currentPaylineResults.Count; ++i)
            {
                PaylineResult result = _model._currentPaylineResults[i];
                if (ignoreSpecialSymbols && (result._symbol == SymbolValue.Hi_Bonus || result._symbol == SymbolValue.Hi_Scatter)) continue;

                if (result._count > highestPayline) highestPayline = result._count;
            }

            if (highestPayline == num) return true;
		}

		return false;
	}

    public bool WonWithSymbol(SymbolValue value)
    {
        if (_model._currentSpinResultSummary._containsAnyWin && _model._currentPaylineResults != null && _model._currentPaylineResults.Count > 0)
        {
            for (int i = 0; i < _model._currentPaylineResults.Count; i++)
            {
                PaylineResult result = _model._currentPaylineResults[i];
                if (result._symbol == value)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Did the player trigger a meta game?
    /// Could be free spins or a mini buff buffs game.
    /// </summary>
    /// <returns></returns>
	public bool WonFeature()
	{
        if (_model._currentSpinResultSummary._freeSpins > 0)
        {
            return WonFreeSpins() && !WonMoreFreeSpins();
        }

	    if (_model._currentSpinResultSummary._minigamePlays > 0)
        {
            return WonBonusGame();
        }

		return false;
	}
    
    public bool WonBonusGame()
    {
        return _model._currentSpinResultSummary._minigamePlays > 0;
    }

	public bool WonAnything()
	{
		return _model._currentSpinResultSummary._containsAnyWin;
	}

	public bool WonBigWin(float bigWinRatio)
	{
		return GetWinRatio() >= bigWinRatio;
	}

    /// <summary>
    /// Call this after the summary has changed to free spins.
    /// We can't override it so the free spin summary and free spin
    /// payout don't change, but we can catch this before everything
    /// updates.
    /// </summary>
    /// <returns></returns>
    public bool WonFreeSpins()
    {
        return (!_model._retriggerOnFinalFreeSpin &&
                _prevNumFreeSpins == 0 && _model._numFreeSpins > 0);
    }
    
    public bool WonMoreFreeSpins()
    {
        return _prevNumFreeSpins > 0 && _lastSpinResultSummary != null && _lastSpinResultSummary._freeSpins > 0;
    }

    public bool IsFreeSpinning()
    {
        return _inFreeSpinMode;
    }

    public bool IsSpecialSpinning() => _model._specialSpinCount > 0;
    
    public bool IsSpecialSpinningOrWonSpecialSpins() => _model._numSpecialSpins > 0 || _model._specialSpinCount > 0;

    public double GetWinRatio() 
    {
        return _model._currentSpinResultSummary._totalPayout / (double)_model._lastBetAmount;
    }

    IEnumerator HandleFreeSpins(SpinResultSummary summary)
    {
        int numFreeSpins = _model._numFreeSpins;

        if (WonFreeSpins())
        {
            if (OnStartFreeSpins != null)
            {
                OnStartFreeSpins(numFreeSpins);
            }

            bool shouldPlaySound =
                ShouldPlayFreeSpinsWinAccent == null || ShouldPlayFreeSpinsWinAccent();
            if (shouldPlaySound)
            {
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio
                    ._defaultToScatterSound);
            }

            if (GameSettings.instance._isBbc && AudioPlayer.instance._globalVo != null &&
                AudioPlayer.instance._globalVo._freeGamesStartVO != null &&
                AudioPlayer.instance._globalVo._freeGamesStartVO._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalVo
                    ._freeGamesStartVO, 1f);
            }

            bool shouldMakeFreeSpinsEffect =
                ShouldUseDefaultFreeSpinsEffect != null ? instance.ShouldUseDefaultFreeSpinsEffect() : true;
            if (shouldMakeFreeSpinsEffect)
            {
                TryCreateFreeSpinsEffect();
            }

            if (TournamentDataManager.instance.GuamStyleTournamentPoints())
            {
                CreditBalance.instanceFreeSpin.AddCredits(_model._freeSpinPayout,
                    false, false, preText: "<sprite=0>");
            }
            else
            {
                CreditBalance.instanceFreeSpin.AddCredits(_model._freeSpinPayout);
            }

            _inFreeSpinsStartScreen = true;
            if (OnStartFreeSpinsBlocking != null)
            {
                yield return StartCoroutine(OnStartFreeSpinsBlocking(numFreeSpins));
            }

            _inFreeSpinsStartScreen = false;

            if (numFreeSpins > 0)
            {
                UiManager.instance.SetBetMinusGrey(true);
                UiManager.instance.SetBetPlusGrey(true);
                UiManager.instance.SetMaxBetGrey(true);
            }
            else
            {
                SetBetButtonsNormal();
            }
        }
        else if (WonMoreFreeSpins())
        {
            bool shouldPlaySound =
                ShouldPlayFreeSpinsWinAccent == null || ShouldPlayFreeSpinsWinAccent();
            if (shouldPlaySound)
            {
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio
                    ._defaultToScatterSound);
                PlayRetriggerVoiceOver();
            }

            if (GameSettings.instance._isBbc)
            {
                PlayRetriggerVoiceOver();
            }

            if (OnRetriggerFreeSpins != null)
            {
                OnRetriggerFreeSpins(_lastSpinResultSummary._freeSpins);
            }
        }
    }

    private void PlayRetriggerVoiceOver()
    {
        if (AudioPlayer.instance._globalVo != null && AudioPlayer.instance._globalVo._lights_VO_Retrigger != null &&
            AudioPlayer.instance._globalVo._lights_VO_Retrigger._audioClip != null)
        {
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalVo._lights_VO_Retrigger);
        }
    }

    /// <summary>
    /// Try to create the free spin effect, e.g. the magical pen and rainbow squares
    /// </summary>
    void TryCreateFreeSpinsEffect()
    {
        Transform freeSpinEffect = _uiManagerSlotMachine._freeSpinEffectPrefab;
        if(freeSpinEffect != null)
        {
            if(_currentFreeSpinEffect == null)
            {
                _currentFreeSpinEffect = Instantiate(freeSpinEffect) as Transform;
                _currentFreeSpinEffect.parent = transform;
                _currentFreeSpinEffect.position = _reelsHolder.position;
            }
        }
    }

    void CoinHitCallback(double amount)
    {
    }

    public IEnumerator SaveAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        DataPersister.instance.SaveData();
    }

    public bool CheckForOutOfCoins(bool showDialog = true, bool processOutOfCoinsEvent = true)
    {
        if(_model.CheckForOutOfCoins(false))
        {
            if(showDialog && InformationMessages.instance != null)
            {
                InformationMessages.instance.ShowOutOfCoins();
            }

            if(processOutOfCoinsEvent && _processOutOfCoinsEventRunning == false)
            {
                StartCoroutine(ProcessOutOfCoinsEvent());
            }

            return true;
        }

        return false;
    }

    private IEnumerator ProcessOutOfCoinsEvent()
    {
        _processOutOfCoinsEventRunning = true;
        yield return new WaitForSeconds(_model.CheckForOutOfCoins(true) ? 2f : 5f);
        if(_model.CheckForOutOfCoins(false))
        {
            FC.Debug.LogWarning("OUT OF COINS!!!");
            if (TournamentDataManager.instance.CanPlayInTournament(false))
            {
                PromoManager.instance.TriggerPromoType(PromoInfo.TriggerType.OocTourney);
            }
            else
            {
                PromoManager.instance.TriggerPromoType(PromoInfo.TriggerType.OocNoTourney);
            }
            
            DataPersister.instance._data.oocDate = ServerTimeManager.instance.GetServerTimeUtcNow();
            
            if(System.DateTime.UtcNow >= _oocEventLimiter)
            {
                _oocEventLimiter = System.DateTime.UtcNow.AddMinutes(1);
                DataPersister.instance.SaveData(markDataForUploading:true);
                TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.out_of_coin) { bet = (ulong)_model.GetBetAmount(false) }, sendToOurTrackingSystem: true);
            }
        }
        
        _processOutOfCoinsEventRunning = false;
    }
    private bool _processOutOfCoinsEventRunning = false;
    private System.DateTime _oocEventLimiter = System.DateTime.MinValue;

    public bool _isFreeSpinningOrWonFreeSpins
    {
        get
        {
            return _model._isFreeSpinningOrWonFreeSpins && !_doneFreeSpinning;
        }
    }
    
    private bool _inFreeSpinMode;

    public void OnFreeSpinningDone()
    {
        _doneFreeSpinning = true;

        _inFreeSpinMode = false;
        if(_simulatorRunning == false)
        {
            if(SliderFreeSpins.instance != null)
            {
                SliderFreeSpins.instance.Hide();
            }

            if(_currentFreeSpinEffect != null) {
                Destroy(_currentFreeSpinEffect.gameObject);
                _currentFreeSpinEffect = null;
            }

            SetBetButtonsNormal();
            Brain.instance.SaveSoon();
        }
    }

    public string GetFreeSpinsText(int cnt)
    {
        return string.Format("{0} free spins", cnt);
    }

    public string GetFreeSpinResultsText(int numFreeSpins, double payout)
    {
        return string.Format("{0:N0}] with [{1}] free spins[", payout, numFreeSpins);
    }

    public string GetMinigamePlaysText(int cnt)
    {
        if(cnt == 1)
        {
            return "a free mini-game play";
        }
        else
        {
            return string.Format("{0} free mini-game plays", cnt);
        }
    }

    void PaylineResultsDone()
    {
        if(ShouldSpinAgain()) {
            StartCoroutine(SpinAgainWithDelayCor(0.1f));
        }
    }

    public void SpinAgain()
    {
        if(!gameObject.activeInHierarchy)
        {
            return;
        }

        StartCoroutine(SpinAgainWithDelayCor(NO_WIN_AUTOSPIN_DELAY));
    }

    IEnumerator SpinAgainWithDelayCor(float delay)
    {
        if(delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        // A count-up still running (a free spins total, a jackpot) makes the try fail, and nothing
        // tries again after it: autospin would stay on without spinning.
        while (IsCountingUp())
        {
            yield return null;
        }

        TrySpinAgain();
    }

    public void TrySpinAgain()
    {
        if(ShouldSpinAgain()) {
            SpinReels(false);
        }
    }

    private bool ShouldSpinAgain()
    {
        if(enabled == false || gameObject.activeInHierarchy == false)
        {
            return false;
        }

        if(UiManager.instance._inStateTransition)
        {
            return false;
        }
        
        if(_isHandlingEndOfSpin)
        {
            return false;
        }

        if(IsCountingUp())
        {
            return false;
        }

        if(SpewManager.instance._coinsLoopRunning)
        {
            return false;
        }

        if(_editReelMode)
        {
            return false;
        }

        if(_model._numSpecialSpins > 0)
        {
            return true;
        }
        
        if(_model._isFreeSpinningOrWonFreeSpins && _model._numFreeSpins > 0)
        {
            if(OptionsScreen._nonAutoFreeSpin)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        if(_triedToSpin)
        {
            return true;
        }
        
        if(_didQuickStop && !_forcedQuickStop)
        {
            return false;
        }

        if(_isAutoSpinning)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Resets the symbols and payline for spin.
    /// Also calls the callback to reset any special effects instances
    /// </summary>
    public void ResetSymbolsAndPaylineForSpin()
    {
        PaylineController.instance.Hide();

        if(OnResetForSpin != null)
        {
            OnResetForSpin();
        }

        StopCountUp();
        OffScreenCameras.instance.ResetForSpin();
    }

    public void StopCountUp()
    {
        if(CreditBalance.instanceLastWin != null)
        {
            CreditBalance.instanceLastWin.StopCreditsAnimation();
        }
        if(CreditBalance.instanceTotalCredits != null)
        {
            CreditBalance.instanceTotalCredits.StopCreditsAnimation();
        }
        if(CreditBalance.instanceFreeSpin != null)
        {
            CreditBalance.instanceFreeSpin.StopCreditsAnimation();
        }

        SpewManager.instance.StopCoinsLoop();

        if(_gameSettings._isLights && UiManagerLights.instance != null)
        {
            UiManagerLights.instance.AnimateCredits(false, true);
        }
    }

    public bool IsCountingUp()
    {
        if(CreditBalance.instanceLastWin != null && CreditBalance.instanceLastWin._uiIsUpdating)
        {
            return true;
        }
        
        if(CreditBalance.instanceTotalCredits != null && CreditBalance.instanceTotalCredits._uiIsUpdating)
        {
            return true;
        }
        
        if(CreditBalance.instanceFreeSpin != null && CreditBalance.instanceFreeSpin._uiIsUpdating)
        {
            return true;
        }

        return false;
    }

    IEnumerator SpinReelsRoutine()
    {
        if(!_uiManagerSlotMachine._spinButton.enabled)
        {
            //This shouldn't be happening, but we'll catch it just in case
            FC.Debug.Log("not spinning: spin button is not enabled");
            yield break;
        }
        else if(ExpManager.instance.IsLevelingUp())
        {
            //Redundancy in case the spin screen didn't end up downloading correctly
            //We certainly don't want to break the flow by spinning during a XP gain coin count up, but we sure don't want to soft lock either
            FC.Debug.Log("not spinning: we are leveling up");
            yield break;
        }

        if (_tripleJackpotEffect != null)
        {
            _tripleJackpotEffect.StopAnimation();
        }
        
        _stoppedAnimatingSymbols = false;

        if(!_model.CanPayForSpin())
        {
            CheckForOutOfCoins(true, false);
            SetAutoSpin(false);
            UiManager.instance.AddCreditsButton(null, true);

            if(IAPScreen.instance != null)
            {
                IAPScreen.instance._expandFromPosition = _uiManagerSlotMachine._spinButton.transform;
            }

            FC.Debug.Log("not spinning: out of coins");
            _triedToSpin = false;
            yield break;
        }
        
        if (_model.OutOfServerSpins())
        {
            Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "using server spins but no more left");
            yield break;
        }

        _state = State.Spinning;

        //init the spin, which resets the model variables for a new spin
        _model.InitSpin();
        if (_model._numFreeSpins > 0)
        {
            UiManager.instance.SetBetMinusGrey(true);
            UiManager.instance.SetBetPlusGrey(true);
            UiManager.instance.SetMaxBetGrey(true);
        }
        else
        {
            SetBetButtonsNormal();
        }

        _doneFreeSpinning = false;
        ResetSymbolsAndPaylineForSpin();
        _model.DisableFreeSpinMode();
        // Free spins kept in the save from a game that quit during them: their mode is on again
        // before the spin is paid and drawn.
        if (_model.EnableFreeSpinMode())
        {
            ActivateFreeSpinMode();
        }

        UiManager.instance.SetSlotMachineButtonStatusForSpin(false);

        if(_model._isFreeSpinningOrWonFreeSpins)
        {
            _totalFreeSpins++;
        }

        //figure out the cost for the spin, and make sure it isn't a free one
        SlotMachineModel.SpinType spinType = _model.PayCreditsToSpin();
        
        if (spinType == SlotMachineModel.SpinType.Paid)
        {
            FC.Debug.Log(string.Format("SpinReelsRoutine: Spinning slot machine for {0}. Current balance before spin: {1} Autospin: {2} Theme: {3} ", _model._lastBetAmount.ToString("N0"), DataPersister.instance._data.numCoins.ToString("N0"), _isAutoSpinning, _themeConfig == null? "null" : _themeConfig._id));
        }
        else if(spinType == SlotMachineModel.SpinType.FreeSpin)
        {
            _bonusGameFreeSpinsDone++;
            FC.Debug.Log(string.Format("SpinReelsRoutine: FREE Spinning slot machine for {0}. Free spins remaining: {1} Theme: {2} ", _model._lastBetAmount.ToString("N0"), _model._numFreeSpins.ToString(), _themeConfig == null ? "null" : _themeConfig._id.ToString()));
        }
        else if(spinType == SlotMachineModel.SpinType.Special)
        {
            FC.Debug.Log(string.Format("SpinReelsRoutine: SPECIAL Spinning slot machine for {0}. Special Spin Count: {1} Theme: {2} ", _model._lastBetAmount.ToString("N0"), _model._specialSpinCount.ToString(), _themeConfig == null ? "null" : _themeConfig._id.ToString()));
        }
        _model.IncrementSpinCounter();
        _model.ActivateOverridedForcedWin();
        
        _spinStartTime = Time.time;

        _isSpinning = true;
        _isStopping = false;
        _isStarting = true;
        _didQuickStop = false;
        _forcedQuickStop = false;
        _shouldStopAfterStart = false;
        _bonusGameWinnings = 0;

        while(_spinLockout > 0)
        {
            FC.Debug.Log("spin lockout: " + _spinLockout);
            _isWaitingToSpinFromLockout = true;
            yield return 1;
        }
        
        _isWaitingToSpinFromLockout = false;

        //generate the symbols
        _model.GenerateAndApplyFinalBoard();

        //setup the spin layers
        ReelSpinManager.instance.SetupSpin();

        //do these before anything is shown so we don't have a delay after the spin starts when moving it off the screen
        EnableFreeSpinMode();
        AddSpinResult();

        _numReelsSpinning = _model._reelsConfig._NumReels;
        
        if(OnBeforeSpinReelsBlocking != null)
        {
            bool forceStop = _allowForceStop;
            _allowForceStop = false;
            yield return StartCoroutine(OnBeforeSpinReelsBlocking());
            _allowForceStop = forceStop;
        }

        if(OnBeforeSpinReels != null)
        {
            OnBeforeSpinReels();
        }

        TryPlaySpinLoopSound();
        
        ReelSpinManager.instance.Spin();

        if(OnSpinStart != null)
        {
            OnSpinStart();
        }

        if(OnSpinStarted != null)
        {
            OnSpinStarted();
        }

        //tell the slot machine we are done starting
        _isStarting = false;

        //this happens when someone tried to stop the reels during the reel start up
        if(_shouldStopAfterStart && _allowForceStop)
        {
            DoQuickStop();
        }

        if (TournamentDataManager.instance.GuamStyleTournamentPoints())
        {
            double points = TournamentDataManagerModel.GetNormalPointsForBet((double)_model._lastBetAmount);
            if (_model._isFreeSpinningOrWonFreeSpins && _totalFreeSpins != 0)
            {
                SpewManager.instance.SpewTournamentPoints(points, 0.1f, _spewCoinsTransform, CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin, 0f, false, "<sprite=0>");
            }
            else
            {
                SpewManager.instance.SpewTournamentPoints(points, 0.1f, _spewCoinsTransform, potentiallyUpdateTournamentPoints: GameLoadingManager._tabletSlotMachine? false : true);
            }
        }

        _model.RunOnEndOfSpin();
    }

    private void AddSpinResult()
    {
        if (!_model._isFreeSpinningOrWonFreeSpins && _model._specialSpinCount == 0)
        {
            _spinTracking.AddSpinResult((float)_model._lastBetAmount, _model._currentSpinResultSummary);
        }
        else
        {
            _spinTracking.AddWinFrequency((float)_model._lastBetAmount, _model._currentSpinResultSummary._totalPayout);
        }
    }

    bool EnableFreeSpinMode()
    {
        if(_model.EnableFreeSpinMode())
        {
            //Activate the free spins
            ActivateFreeSpinMode();
            _spinTracking.AddSpinResult((float)_model._lastBetAmount, _model._currentSpinResultSummary);
            return true;
        }

        return false;
    }

    public void ActivateFreeSpinMode()
    {
        _lastFreeSpinPayout = _model._freeSpinPayout;
        _totalFreeSpins = 0;
        _inFreeSpinMode = true;

        //creating the free spin effects (e.g. rainbow squares and animated clip) is now done
        //in startcoroutine(handlefreespins)
    }

    public bool IsSpinningOrEndOfSpin 
    { 
        get 
            { 
                return _isSpinning || _isHandlingEndOfSpin; 
            } 
    }

    void TryPlaySpinLoopSound()
    {
        FCSoundClip preferredLoop = null;

        if (preferredLoop == null)
        {
            FCSoundClip[] soundLoops = null;
            if (AudioPlayer.instance._globalAudio != null)
            {
                soundLoops = AudioPlayer.instance._globalAudio._defaultReelSpinLoops;
            }

            if (soundLoops != null && soundLoops.Length > 0)
            {
                preferredLoop = soundLoops[UnityEngine.Random.Range(0, soundLoops.Length)];
            }
        }

        if (preferredLoop != null && preferredLoop._audioClip != null)
        {
            float delay = 0f;
            
            AudioPlayer.instance.PlaySoundEffect(preferredLoop,  delay, startVolume: 1f,
                audioSourceCallback: delegate(AudioSource src) { _reelSpinSound = src; });
        }
    }

    public SymbolSpriteData GetFinalBoardSymbolData(int reelId, int index)
    {
        return _model._symbolCollectionManagerModel._finalBoard[reelId][index];
    }

    IEnumerator DoSpinSimulations()
    {
        yield return new WaitForSeconds(1);

        FC.Debug.Log("Doing " + _numberOfSimulations + " 1000 spin simulations.");
        for(int i = 0; i < _numberOfSimulations; ++i)
        {
            for (int j = 0; j < 1000; ++j)
            {
                _model._spinResolver.ProcessSpinResult(_model._symbolCollectionManagerModel._finalBoard);
            }
        }
    }

    void ShowPaytable()
    {
        FullScreenWindow._sExpandFromPosition = null;
        UiManager.instance.ShowPaytable(PaytablePage.Layout.None);
    }

    public void StopTest()
    {
        if(!_stoppedAnimatingSymbols)
        {
            _stoppedAnimatingSymbols = true;
            ResetSymbolsAndPaylineForSpin();
            _isHandlingEndOfSpin = false;
            StopAllCoroutines();
        }
    }

	void ButtonSpinReels()
	{
		UiManager.instance.SpinReels();
	}

	void ButtonBetDecrease()
	{
		UiManager.instance.BetDecrease();
	}

	void ButtonBetIncrease()
	{
		UiManager.instance.BetIncrease();
	}
}
