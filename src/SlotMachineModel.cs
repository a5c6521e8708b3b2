using System;
using System.Collections.Generic;
using FC;
using UnityEngine;
using System.Text;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using Debug = FC.Debug;

/// <summary>
/// Module description:
/// - **The in-game handler of the Slot Machine:** Responsible for spinning logic, spin results calculations, prize distribution, and other events that happen during the gameplay. 
/// </summary>
public class SlotMachineModel
{
    public const int FREE_SPINS = 5;
    public const int MINIGAME_PLAYS = 1;
    public const int MAX_REELS = 5;
    const bool _betAmountDependsOnLevel = true;
	private bool _IsFreeSpinningOrWonFreeSpins; 
    public Brain _brain;
    public ExpManagerModel _xp;
    public CreditBalanceModel _creditBalance;
    public SlotMachineSpinResolverModel _spinResolver;
    public SymbolCollectionManagerModel _symbolCollectionManagerModel;
    public SlotMachineThemeConfig _themeConfig;
    public PersistedData _data;
    public ReelsConfig _reelsConfig;
    public ObscuredDouble _lastBetAmount;
    public double _lastBetAmountXp;
    public double _lastBetAmountStarsXp;
    public int _amountStarsXp;
    public event ReelSpecialSymbol OnReelSpecialSymbol;
    public event Action OnSpinReels;
    public event Action OnBeforeFinalBoardGeneration; //called before the final board is generated
    public event Action OnBeforeSpinResultsCalculation; //called after the final board is generated but before calculations happen
    public event Action OnAfterFinalBoardGeneration; //called after the final board is generated. The game did not calculate payout yet.
    public event Action<List<PaylineResult>, SymbolSpriteData[][]> OnPreProcessSpinResults; //called after payouts were calculated for each payline. Payout amount per payline is available for public read/write if you need to change anything without touching the core logic
    public event Action<List<PaylineResult>, SpinResultSummary, SymbolSpriteData[][]> OnPostProcessSpinResults; //called after payouts were calculated for each payline. Payout amount per payline is available for public read/write if you need to change anything without touching the core logic
    public event Action<SymbolSpriteData[][], SlotMachineSpinResolverModel.RawSpinResults> OnBeforeDetermineBestResultOnPayline; //the most core of core, you probably don't want to bother with this
    public event Action<bool> OnOutOfCoinsCheck;
    public event ProcessPayoutDelegate OnProcessPayout;
    public event Action OnEndOfSpin;
    public double[] _betAmounts { get; private set; }
    public int __tournamentBetIndex = -1;
    public List<CustomMechanics> _customMechanics { get; private set; }
    
    public int __currentBetAmountIndex;
    public int _currentUnfilteredBetAmountIndex;
    public double _currentBetAmount;
    public int _maxNormalBetIndex;
    public double _freeSpinPayout;
    public double _freeSpinTournamentPoints;
    public double _freeSpinXp;
    public int _freeSpinCnt;
    public int _freeSpinReTriggers;
    public int _numSpecialSpins;
    public int _specialSpinCount;
    public double _specialSpinPayout;
    public double _specialSpinTournamentPoints;
    public double _specialSpinXp;
    public bool _readyForLevelUp;
    public bool _gotBigWin;
    public bool _retriggerOnFinalFreeSpin;
    public SpinResultSummary _currentSpinResultSummary;
    public List<PaylineResult> _currentPaylineResults;
    private TournamentDataManager _tdm;
    public SlotMachine _view;
    public GameObject _mechanicsContainer;
    public ForcedWinOverride _nextSpinForcedWinOverride;
    private StringBuilder _spinLogger = new StringBuilder();

    public delegate void ProcessPayoutDelegate(PayoutTable.Entry entry, SlotMachineSpinResolverModel.ProcessPaylineData data);
    public delegate void ReelSpecialSymbol(ref SymbolValue value);

    public int _numSpins
    {
        get { return _brain._pd.numSpins; }
        set { _brain._pd.numSpins = value; }
    }
    public SlotMachineModel(Brain brain, SlotMachine machine)
    {
        _brain = brain;
        _view = machine;
        Init();
    }

    #region Events Triggers
    public void InvokeDetermineBestResultOnPayline (SymbolSpriteData[][] board, SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
    {
        if (OnBeforeDetermineBestResultOnPayline != null)
            OnBeforeDetermineBestResultOnPayline(board, rawSpinResults);
    }
    
    public void InvokeOnProcessPayout(PayoutTable.Entry entry, SlotMachineSpinResolverModel.ProcessPaylineData data)
    {
        if (OnProcessPayout != null)
            OnProcessPayout(entry, data);
    }
    #endregion

    public void RunOnEndOfSpin()
    {
        if (OnEndOfSpin != null)
            OnEndOfSpin();
    }

    #region Event Callbacks
    /// <summary>
    /// Register this event if you want to use external objects to check total bonus games played or save data immediately when event occur.
    /// </summary>
    public event Action<int> _onBonusGamePlayed;
    /// <summary>
    /// Register this event if you want to use external objects to check total number of spins or save data immediately when event occur.
    /// </summary>
    public event Action<int> _onSlotMachineSpin;
    /// <summary>
    /// Register this event if you want to use external objects to check total number of regular wins (aka small wins) or save data immediately when event occur.
    /// </summary>
    public event Action<int> _onSlotMachineWinRegular;
    /// <summary>
    /// Register this event if you want to use external objects to check total number of big wins or save data immediately when event occur.
    /// </summary>
    public event Action<int> _onSlotMachineWinBig;
    /// <summary>
    /// Register this event if you want to use external objects to check total number of free spins won (aka scatters) or save data immediately when event occur.
    /// </summary>
    public event Action<int> _onSlotMachineWinScatter;

    public event Action<int> _onBet;

    public void OnBonusGamePlayed(int totalBonusGamesPlayed)
    {
        if (_onBonusGamePlayed != null)
            _onBonusGamePlayed(totalBonusGamesPlayed);
        Brain.instance.SaveSoon();
    }

    public void OnSlotMachineSpin(int totalSpins)
    {
        if (_onSlotMachineSpin != null)
            _onSlotMachineSpin(totalSpins);
        if (_onBet != null) {
            _onBet(_currentBetAmountIndex);
        }
    }

    public void OnSlotMachineWinRegular (int totalRegularWins)
    {
        if (_onSlotMachineWinRegular != null)
            _onSlotMachineWinRegular(totalRegularWins);
    }

    public void OnSlotMachineWinBig (int totalBigWins)
    {
        if (_onSlotMachineWinBig != null)
            _onSlotMachineWinBig(totalBigWins);
        Brain.instance.SaveSoon();
    }

    public void OnSlotMachineWinScatter (int totalScatterWins)
    {
        if (_onSlotMachineWinScatter != null)
            _onSlotMachineWinScatter(totalScatterWins);
    }

    #endregion

    public bool _isFreeSpinningOrWonFreeSpins
	{
		get
		{
			return _IsFreeSpinningOrWonFreeSpins;
		}
		private set
		{
			_IsFreeSpinningOrWonFreeSpins = value;
            Screen.sleepTimeout = (_IsFreeSpinningOrWonFreeSpins || _view._isAutoSpinning) ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
		}
	}


    public int _scatterWinCount
    {
        get
        {
            return _isFreeSpinningOrWonFreeSpins ? _themeConfig._scatterWinCountFreeSpins : _themeConfig._scatterWinCount;
        }
    }
    private void Init()
    {
        _brain._slotMachineModel = this;
        _spinResolver = new SlotMachineSpinResolverModel(_brain);
        _brain._slotMachineSpinResolverModel = _spinResolver;
        _creditBalance = _brain._credits;
        _xp = _brain._xp;
        _symbolCollectionManagerModel = new SymbolCollectionManagerModel(_brain, _view, this);
        _tdm = _brain._tdm;
        DataPersister.instance.AddOnDataLoadedCallback(
            DataPersisterOnDataLoaded);

        _brain.CreatedSlotMachineModel(this);

        _xp._onLevelIncreased += _xp__onLevelIncreased;
    }

    private void DataPersisterOnDataLoaded(PersistedData data)
    {
        _data = data;
        _numSpins = data.numSpins;
    }

    static string NUM_FREE_SPINS_KEY_PREFIX = "num_free_spins_";
    public enum SpinType
    {
        None,
        Paid,
        FreeSpin,
        Special
    }

    public SpinType _spinType;
    #region Free Spin

    public void SetFreeSpins(int freeSpins)
    {
        _numFreeSpins = freeSpins;
        _currentSpinResultSummary._freeSpins = freeSpins;
    }

    #endregion


    public bool CanPayForSpin()
    {
        return _numFreeSpins > 0 || _numSpecialSpins > 0 || !CheckForOutOfCoins();
    }

    public bool CheckForOutOfCoins(bool minBet = false)
    {
        double betAmount = minBet ? GetBetAmountForIndex(0) : GetBetAmount();
        betAmount += TournamentDataManager.instance.GetBetAnteAmount(betAmount);
        var result = (_data.numCoins < betAmount);
        if (OnOutOfCoinsCheck != null)
            OnOutOfCoinsCheck(result);
        return result;
    }

    public bool OutOfServerSpins()
    {
        return PredefinedReelIndexController.UseReelIndexes && !PredefinedReelIndexController.HasSpinsForTheme;
    }

    public void DisableFreeSpinMode()
    {
        if (_isFreeSpinningOrWonFreeSpins && _numFreeSpins + _numSpecialSpins <= 0)
        {
            _isFreeSpinningOrWonFreeSpins = false;
        }
    }

    public bool EnableFreeSpinMode()
    {
        if (_numFreeSpins <= 0 || _isFreeSpinningOrWonFreeSpins == true)
        {
            return false;
        }
        {
            _isFreeSpinningOrWonFreeSpins = true;
            if (_lastBetAmount == 0)
                _lastBetAmount = GetBetAmount();
            _freeSpinTournamentPoints = 0;
            _freeSpinCnt = 0;
            _freeSpinReTriggers = 0;
            // Free spins kept from a game that quit during them start before any spin of this one.
            if (_currentSpinResultSummary == null)
                _currentSpinResultSummary = new SpinResultSummary();
            _freeSpinPayout = _currentSpinResultSummary._totalPayout;
            if (TournamentDataManager.instance.GuamStyleTournamentPoints())
                _freeSpinPayout *= TournamentDataManager.instance.GetTournamentPointsRatioGuam();
            _currentSpinResultSummary._totalPayout = 0;
            return true;
        }
    }

   


    public SpinType PayCreditsToSpin()
    {

        if (_numSpecialSpins > 0)
        {
            _numSpecialSpins--;
            _specialSpinCount++;
            _spinType = SpinType.Special;
            return _spinType;
        }

        if (_specialSpinCount > 0)
        {
            _specialSpinCount = 0;
            _specialSpinPayout = 0;
            _specialSpinTournamentPoints = 0;
            _specialSpinXp = 0;
        }
        _view._prevNumFreeSpins = _numFreeSpins;
        if (!_isFreeSpinningOrWonFreeSpins)
        {
            _lastBetAmount = GetBetAmount();
            // The ante is paid on top of the bet; wins are not multiplied by it.
            _creditBalance.AddCredits(-(_lastBetAmount + TournamentDataManager.instance.GetBetAnteAmount(_lastBetAmount)), true, CreditBalanceModel.Giver.SlotMachineWin, 0, false);
            if (Brain.instance._piggyBankModel != null) Brain.instance._piggyBankModel.GivePiggyBankCoinsForBet((float)_lastBetAmount);
            WinnerBonusModel.IncreaseWinnerBonusSpins();
            _spinType = SpinType.Paid;
        }
        else
        {
            _numFreeSpins--;
            _freeSpinCnt++;
            _spinType = SpinType.FreeSpin;
        }

        return _spinType;
    }

    public void IncrementSpinCounter()
    {
        _numSpins++;
        OnSlotMachineSpin(_numSpins);
    }

    public double AddExperience()
    {
        _lastBetAmountXp = _xp.AddExperienceFromBetAmount((double)_lastBetAmount, 1);
        _xp._view.AddExperienceToView(_lastBetAmountXp);
        return _lastBetAmountXp;
    }

    public float GetExpStarAmount()
    {
        float normalizedAmount = (float)(_currentBetAmountIndex / ((float)_betAmounts.Length - 1));
        return normalizedAmount;
    }

    #region Bet Amount

    public double GetBetAmount(bool dropToLowestIfOutOfRange = false)
    {
        if (_betAmounts == null || _betAmounts.Length == 0)
        {
            return 1000;
        }
        if (_currentBetAmountIndex < 0)
            _currentBetAmountIndex = 0;
        else if (_currentBetAmountIndex >= _betAmounts.Length)
        {
            if (dropToLowestIfOutOfRange)
                _currentBetAmountIndex = 0;
            else
                _currentBetAmountIndex = _betAmounts.Length - 1;
        }
        double val = GetBetAmountForIndex(_currentBetAmountIndex);
        _view.SaveData();
        return val;
    }

    public double GetBetAmountForIndex(int betIndex)
    {
        if (_betAmounts == null || _betAmounts.Length == 0)
        {
            return 1000;
        }
		
		double val = 0d;
		if(betIndex < 0)
		{
			betIndex = 0;
			val = _betAmounts[betIndex];
		}
		else if(betIndex >= _betAmounts.Length)
		{
            betIndex = _betAmounts.Length - 1;
			val = _betAmounts[betIndex];
		}
		else
		{
			val = _betAmounts[betIndex];
		}

        return val;
    }


    public int _currentBetAmountIndex
    {
        get
        {
            return __currentBetAmountIndex;
        }
        set
        {
            __currentBetAmountIndex = value;
            if (value >= 0 && value < _betAmounts.Length)
            {
                _currentUnfilteredBetAmountIndex = BetAmountManager.GetUnfilteredBetAmountIndexForBet(_betAmounts[value]);
                _currentBetAmount = _betAmounts[value];
            }
        }
    }

    public double _minBetAmount
    {
        get
        {
            return _betAmounts.Length > 0 ? _betAmounts[0] : 100;
        }
    }

    public double _maxBetAmount
    {
        get
        {
            return _betAmounts.Length > 0 ? _betAmounts[_betAmounts.Length - 1] : 100;
        }
    }

    public bool IsMaxBetIndex()
    {
        return _currentBetAmountIndex == _betAmounts.Length - 1;
    }

    #endregion

    internal void SetupForTheme(SlotMachineThemeConfig themeConfig)
    {
        _themeConfig = themeConfig;
        _reelsConfig = _themeConfig._reelsConfig;
        _spinResolver.LoadDataNew(_themeConfig);
        
        for (int i = 0; i < _reelsConfig._NumReels; i++)
        {
            _symbolCollectionManagerModel.LoadSymbolCollectionFromSlotDesignerReelData(
                Brain.instance._rnd,
                _spinResolver,
                i,
                _themeConfig._tallSymbolHeight,
                SymbolValue.None,
                _themeConfig._helpScreenPositions,
                _themeConfig._ignoredTallSymbols
                );
        }
    }
    public void _xp__onLevelIncreased(int xpLevel)
    {
        if (_betAmounts != null && _betAmounts.Length > 0)
        {
            _maxNormalBetIndex = _betAmounts.Length - 1;
        }
    }

    public void LoadSlotMachine()
    {
        CustomMechanicsLoad();
        _view.LoadSlotMachine();
        _xp__onLevelIncreased((int) _data.xpLevel);
    }

    public void UnloadSlotMachine()
    {
        CustomMechanicsUnload();
        _view.UnloadSlotMachine();
    }


    public void UpdateBetAmounts(bool nextLevel = false)
    {
        ObscuredInt level = _brain._pd.xpLevel;
        if (nextLevel)
            level++;
        double[] a = BetAmountManager.GetBetAmountsForLevelAndTheme(level,_themeConfig._id);
        if (a != null)
            _betAmounts = a;
        if (_betAmounts == null)
        {
            Debug.LogError("Bet amounts is null");
        }
        
        if (_currentBetAmountIndex >= _betAmounts.Length){
            _currentBetAmountIndex = _betAmounts.Length-1;
        }
    }



    public int GetBetAmountIndexForBet(double bet)
    {
        int idx = 0;
        
        for (int i = 0, imax = _betAmounts.Length; i < imax; ++i) {
            if (_betAmounts[i] <= bet) {
                idx = i;
            } else {
                break;
            }
        }
        
        return idx;
    }

    //    Done before calling paytable
    public void InitSpin()
    {
        _symbolCollectionManagerModel._forcedWin = false;
        _readyForLevelUp = false;
        SpinLoggerReset();
    }

//    Done after a paytable is called
    public void PrepareSpin()
    {
        _symbolCollectionManagerModel.NewSpin();
    }

    public void ReloadMechanics()
    {
        for (int i = 0; i < _customMechanics.Count; i++)
        {
            CustomMechanics cm = _customMechanics[i];
            cm.Unload();
            cm.Init(Brain.instance);
            cm.LateInit();
        }
    }
    public T GetCustomMechanics<T>() where T : CustomMechanics
    {
        var result = _customMechanics.Find((m) => m is T);
        if (result == null)
        {
            Debug.Log("Mechanics not found " + typeof(T));
        }
        return (T) result;
    }

    public CustomMechanics GetCustomMechanics(string name)
    {
        var result = _customMechanics.Find((m) => m.GetType().Name == name);
        if (result == null)
        {
            Debug.Log("Mechanics not found " + name);
        }
        return result;
    }

    public void CustomMechanicsLoad()
    {
        _customMechanics = new List<CustomMechanics>();
        if (_themeConfig._customMechanicsContainer != null)
        {
            _mechanicsContainer = UnityEngine.Object.Instantiate(_themeConfig._customMechanicsContainer) as GameObject;
            _mechanicsContainer.transform.parent = _view.transform;
            CustomMechanics[] mechanics = _mechanicsContainer.GetComponentsInChildren<CustomMechanics>();

            for (int i = 0, imax = mechanics.Length; i < imax; ++i)
            {
                CustomMechanics cm = mechanics[i];
                _customMechanics.Add(cm);
            }
        }

        _customMechanics.Sort(delegate(CustomMechanics s1, CustomMechanics s2)
        {
            if (s1.executionOrder > s2.executionOrder) return 1;
            if (s1.executionOrder < s2.executionOrder) return -1;
            return 0;
        });

        _brain._lockSecureRndUsage = true;
        for (int i = 0, imax = _customMechanics.Count; i < imax; ++i)
        {
            CustomMechanics cm = _customMechanics[i];
            cm.Init(_brain);
            Debug.LogFormat("Found custom mechanics: {0} order={1}", cm.GetType(), cm.executionOrder);
        }

        for (int i = 0, imax = _customMechanics.Count; i < imax; ++i)
        {
            CustomMechanics cm = _customMechanics[i];
            cm.LateInit();
        }
        _brain._lockSecureRndUsage = false;
    }

    internal void CustomMechanicsUnload()
    {
        for (int i = 0, imax = _customMechanics.Count; i < imax; ++i)
        {
            CustomMechanics cm = _customMechanics[i];
            if (cm != null)
                cm.Unload();
        }

        if (_mechanicsContainer != null)
        {
            UnityEngine.Object.Destroy(_mechanicsContainer);
        }
    }

    private string FinalBoardToString()
    {
        return BoardToString(_symbolCollectionManagerModel._finalBoard);
    }

    public static string BoardToString(SymbolSpriteData[][] board)
    {
        if (board == null) return "null";
        StringBuilder builder = new StringBuilder();

        int len = 12;
        builder.AppendLine("--------------------------------");

        for (int r = 0; r < board.Length; r++)
        {
            for (int c = 0; c < board[r].Length; c++)
            {
                string val = board[r][c]._symbolValue.ToString();
                int vlen = val.Length;
                int diff = len - vlen;
                builder.Append(val);
                for (; diff > 0; diff--)
                    builder.Append(" ");
                builder.Append(" ");
            }
            builder.Append("\n");
        }
        builder.Append("--------------------------------");
        return builder.ToString();
    }

    internal List<PaylineResult> GetSpinResults(SymbolSpriteData[][] board)
    {
        List<PaylineResult> results;
        if (_themeConfig._use1024Paylines)
        {
            results = _spinResolver.ProcessSpinResultWaysToPay(board);
        }
        else if (_themeConfig._useIslandPays)
        {
            results = _spinResolver.ProcessSpinResultIslandPays(board);
        }
        else
        {
            results = _spinResolver.ProcessSpinResult(board);
        }
            
        if(OnPreProcessSpinResults != null)
            OnPreProcessSpinResults(results, board);
        return results;
    }

	public void HandleSpecialSymbol(ref SymbolValue value)
    {
        if (OnReelSpecialSymbol != null)
            OnReelSpecialSymbol(ref value);
    }

    public void GenerateFinalBoard()
    {
        PrepareSpin();

        if (OnBeforeFinalBoardGeneration != null)
            OnBeforeFinalBoardGeneration();

        _symbolCollectionManagerModel.GenerateFinalBoardSymbols();
        

        if (OnBeforeSpinResultsCalculation != null)
            OnBeforeSpinResultsCalculation();

        
        _currentPaylineResults = null;
        _currentSpinResultSummary = null;

        if (OnAfterFinalBoardGeneration != null)
            OnAfterFinalBoardGeneration();
    }

    public SpinResultSummary GetSpinResultSummary(List<PaylineResult> results, SymbolSpriteData[][] board)
    {
        SpinResultSummary spinSummary = new SpinResultSummary();

        for (int i = 0, imax = results.Count; i < imax; ++i)
        {
            PaylineResult result = results[i];
            if (result._payOut > 0)
            {
                double toAdd = result._payOut * _lastBetAmount;
                int toAddInt = Mathf.RoundToInt((float)toAdd);
                if (Mathf.Approximately((float)toAdd, toAddInt)) toAdd = toAddInt;
                spinSummary._totalPayout += toAdd;
            }

            if (result._symbol == SymbolValue.Hi_Scatter)
            {
                if (!result._awardPayoutOnly)
                {
                    spinSummary._freeSpinsPaylines.Add(result);
                    int additionalScatters = Mathf.Max(result._symbolPositions.Length - _scatterWinCount, 0);
                    spinSummary._freeSpins += FREE_SPINS + additionalScatters;
                    _brain._pd.scatterMatches++;
                }
            }
            else if (result._symbol == SymbolValue.Hi_Bonus)
            {
                if (!result._awardPayoutOnly)
                {
                    spinSummary._minigamePaylines.Add(result);
                    spinSummary._minigamePlays += MINIGAME_PLAYS;
                }
            }
            else if (result._symbol == SymbolValue.Xp_Star && !result._awardPayoutOnly)
            {
                spinSummary._bonusXp = result;
            }
        }

        if (SlotMachine.instance._themeId == "Sonic" && SonicTuning.instance != null)
            spinSummary._totalPayout = SonicTuning.instance._paytableModifier * spinSummary._totalPayout;

        if (OnPostProcessSpinResults != null)
            OnPostProcessSpinResults(results, spinSummary, board);

        bool[] locked = _symbolCollectionManagerModel._lockedReels;
        spinSummary._lockedReels = new bool[locked.Length];
        for (int i = 0, imax = locked.Length; i < imax; ++i)
        {
            spinSummary._lockedReels[i] = locked[i];
        }
        
        
        if (TournamentDataManager.instance.IsBettingInTournament()) {
        
            if (TournamentDataManager._data.bigWinPoints > 0)
            {
                if (_isFreeSpinningOrWonFreeSpins)
                {
                    spinSummary._totalPayout = spinSummary._totalPayout * TournamentDataManager.instance.GetTournamentPointsRatioGuam();
                }
                else
                {
                    spinSummary._tournamentPoints = TournamentDataManagerModel.GetNormalPointsForBet(_lastBetAmount);
                }
                
            }
            else
            {
                spinSummary._tournamentPoints = spinSummary._totalPayout * TournamentDataManager.instance.GetTournamentPointRatio();
            }
            spinSummary._tournamentKey = TournamentDataManager._data.key;
        }
        
        return spinSummary;
    }

    public void GenerateAndApplyFinalBoard()
    {

        if (!SimulatorRunning())
        {
            LogAction("GenerateAndApplyFinalBoard is called");
            LogActionFormat("Starting xp: ({0}, {1})", _xp._expAmount.ToString(), _xp._expLevel.ToString());
        }

        double bonusXp = 0;
        if (!SimulatorRunning())
        {
            if (GameSettings.instance._giveXpInFreeSpins || !_IsFreeSpinningOrWonFreeSpins)
                bonusXp = AddExperience();
        }

        if (!SimulatorRunning())
        {
            LogActionFormat("Updated xp to ({0}, {1})", _xp._expAmount.ToString(), _xp._expLevel.ToString());
            LogActionFormat("Rnd before GenerateFinalBoard :: {0}", _brain._secureRnd.Range(0, 100).ToString());
        }

        GenerateFinalBoard();

        if (!SimulatorRunning())
        {
            LogActionFormat("Rnd after GenerateFinalBoard :: {0}", _brain._secureRnd.Range(0, 100).ToString());
        }


        if (OnSpinReels != null)
            OnSpinReels();
        
        if (!SimulatorRunning()) LogAction(FinalBoardToString());
        SymbolSpriteData[][] board = _symbolCollectionManagerModel._finalBoard;
        
        _currentPaylineResults = GetSpinResults(board);

        _currentSpinResultSummary = GetSpinResultSummary(_currentPaylineResults, board);
        
        #region Single Reel Spins
        _currentSpinResultSummary._totalXp += bonusXp;
        _currentSpinResultSummary._forcedResult = _symbolCollectionManagerModel._forcedResult;
        _symbolCollectionManagerModel._forcedResult = null;
        #endregion
        
        _currentSpinResultSummary._totalXp *= PromoAction.GetPassiveBuffMod(PromoAction.GiftType.Exp);
        _currentSpinResultSummary._totalPayout *= PromoAction.GetPassiveBuffMod(PromoAction.GiftType.Coins);

        if (_currentSpinResultSummary._bonusXp != null)
        {
            double addedXp = _currentSpinResultSummary._bonusXp._count * _lastBetAmountXp;
            LogActionFormat("_currentSpinResultSummary._bonusXp != null, so adding {0} xp", addedXp.ToString());
            _xp.AddExperienceRaw(addedXp, false);
            _currentSpinResultSummary._totalXp += addedXp;
        }
        HandleBigWin();
        LogActionFormat("_currentSpinResultSummary._totalPayout = {0}", _currentSpinResultSummary._totalPayout.ToString());
        if (_currentSpinResultSummary._totalPayout > 0)
        {
            if (!TournamentDataManager.instance.GuamStyleTournamentPoints() || (!_isFreeSpinningOrWonFreeSpins && _currentSpinResultSummary._freeSpins <= 0))
                _creditBalance.AddCredits(_currentSpinResultSummary._totalPayout, false, CreditBalanceModel.Giver.SlotMachineWin,0, false);
            if (_gotBigWin == true)
            {
                
                _brain._pd.bigWins++;
                OnSlotMachineWinBig(_brain._pd.bigWins);
                if (TournamentDataManager.instance.GuamStyleTournamentPoints() && !_isFreeSpinningOrWonFreeSpins)
                    _currentSpinResultSummary._tournamentPoints += TournamentDataManagerModel.GetBigWinPointsForBet(_lastBetAmount);
            }
            else
            {
                _brain._pd.wins++;
                OnSlotMachineWinRegular(_brain._pd.wins);
            }

            if (_isFreeSpinningOrWonFreeSpins)
            {
                //update the freespin payout ticker
                _view._lastFreeSpinPayout = _freeSpinPayout;
                _freeSpinPayout += _currentSpinResultSummary._totalPayout;
                _freeSpinXp += _currentSpinResultSummary._totalXp;
                _freeSpinTournamentPoints += _currentSpinResultSummary._tournamentPoints;
            }
            else if (_specialSpinCount > 0)
            {
                _specialSpinPayout += _currentSpinResultSummary._totalPayout;
                _specialSpinXp += _currentSpinResultSummary._totalXp;
                _specialSpinTournamentPoints += _currentSpinResultSummary._tournamentPoints;
            }
        }

        if ((!string.IsNullOrEmpty(_currentSpinResultSummary._tournamentKey) &&
             TournamentDataManager.instance.IsTournamentKeyStillValid(_currentSpinResultSummary._tournamentKey)) 
            || TournamentDataManager.instance.ProgressiveTournamentActive())
        {
            if (_currentSpinResultSummary._tournamentPoints > 0)
                TournamentDataManager.instance.AddPointsToModel(_currentSpinResultSummary._tournamentPoints, false);
		
            if (!TournamentDataManager._data.IsProgressiveTournament() || _lastBetAmount >= TournamentDataManager._data.minBetAmount)
            {
                TournamentDataManager.instance.AddBetScore(_lastBetAmount);
            }
        }

        _retriggerOnFinalFreeSpin = false;
        if (_currentSpinResultSummary._freeSpins > 0)
        {
            _brain._pd.scatterMatches++;
            OnSlotMachineWinScatter(_brain._pd.scatterMatches);
            if (_numFreeSpins == 0 && _isFreeSpinningOrWonFreeSpins)
            {
                _retriggerOnFinalFreeSpin = true;
            }
            _numFreeSpins += _currentSpinResultSummary._freeSpins;
            _freeSpinReTriggers++;
        }
        
        if (_currentSpinResultSummary._specialSpins > 0)
        {
            _numSpecialSpins += _currentSpinResultSummary._specialSpins;
        }
    }

    private void HandleBigWin()
    {
        _gotBigWin = false;
        double TotalPayout = TournamentDataManager.instance.CheckPointsToCoinsGuam(_currentSpinResultSummary._totalPayout - _currentSpinResultSummary._bigWinIgnoredPayout);
        if (TotalPayout >= bigWinAmount)
            _gotBigWin = true;
    }

    #region Experience |  Big Win
    public double bigWinBonusXpAmount
    {
        get { return _lastBetAmountXp; }
    }

    public double bigWinAmount
    {
        get { return _lastBetAmount * ReelSpinManager.instance._reelSpinList._bigWinAmount; }
    }
    #endregion


    #region Forced Win
    /// <summary>
    /// Using the _nextSpinForcedWinOverride field, activates the forced win sequence
    /// NOTE: The _nextSpinForcedWinOverride will be reset to null if the forced win sequence is activated.
    /// </summary>
    /// <returns>If overrided force win was activated</returns>
    public bool ActivateOverridedForcedWin()
    {
        bool result = ActivateOverridedForcedWin(_nextSpinForcedWinOverride);
        _nextSpinForcedWinOverride = null;
        return result;
    }

    /// <summary>
    /// Activates overrided forced win.
    /// NOTE: The function will not check to see if the theme configuration overrided the forced win sequence
    /// and be sure to check if symbols exist before using those overrides
    /// </summary>
    /// <returns>Whether if the forced sequence is valid</returns>
    public bool ActivateOverridedForcedWin(ForcedWinOverride forcedWinOverride)
    {
        if (forcedWinOverride == null)
            return false;

        _symbolCollectionManagerModel.ForceWin(forcedWinOverride,false, false, true);
        return true;
    }

    /// <summary>
    /// Gets the forced win that is available for the theme
    /// </summary>
    /// <returns>The forced win for theme.</returns>
    /// <param name="forcedWin">Forced win.</param>
    public ForcedWinOverride GetForcedWinForTheme(ForcedWinOverride forcedWin)
    {
        //first check if the theme has an override forced win sequence
        if (_themeConfig._forcedWinOverrides != null)
        {
            for (int i = 0, imax = _themeConfig._forcedWinOverrides.Length; i < imax; ++i)
            {
                ForcedWinOverride forcedWinOverride = _themeConfig._forcedWinOverrides[i];
                if (forcedWinOverride._fromWin == forcedWin._fromWin)
                {
                    return forcedWinOverride;
                }
            }
        }

        //if an override was not found, we need to check if game objects exist that the forced win sequence wants
        //to pivot into
        bool hasMiniGame = _hasMiniGame;
        bool hasScatters = _hasScatters;

        if (forcedWin._fromWin == ForcedWinType.Bonus && !hasMiniGame)
        {
            ForcedWinOverride noWinOverride = new ForcedWinOverride();
            noWinOverride._fromWin = ForcedWinType.Bonus;
            noWinOverride._toWin = ForcedWinType.None;
            return noWinOverride;
        }

        if (forcedWin._fromWin == ForcedWinType.Scatter && !hasScatters)
        {
            ForcedWinOverride noWinOverride = new ForcedWinOverride();
            noWinOverride._fromWin = ForcedWinType.Scatter;
            noWinOverride._toWin = ForcedWinType.None;
            return noWinOverride;
        }

        return forcedWin;
    }

    /// <summary>
    /// Gets whether if the game supports the bonus mini game
    /// </summary>
    /// <value><c>true</c> if this instance has mini game; otherwise, <c>false</c>.</value>
    public bool _hasMiniGame{
        get
        {
            SlotMachineThemeConfig config = _themeConfig;
            //to account for cross-promotion support, we check here if the game has a mini game prefab
            return config._genericMiniGamePrefab != null;
        }
    }

    /// <summary>
    /// Gets whether if the game supports free spins (scatters)
    /// </summary>
    /// <value><c>true</c> if this instance has scatters; otherwise, <c>false</c>.</value>
    public bool _hasScatters
    {
        get
        {
            SlotMachineThemeConfig config = _themeConfig;

            for (int i = 0, imax = config._symbols.Length; i < imax; ++i)
            {
                if (config._symbols[i]._value == SymbolValue.Hi_Scatter)
                {
                    return true;
                }
            }

            return false;
        }
    }
    #endregion
    #region Free Spins

    public int _numFreeSpins
    {
        get
        {
            return GetNumFreeSpins(_brain._pd, _themeConfig._id);
        }
        set
        {
            SetNumFreeSpins(_brain._pd, _themeConfig._id, value);
        }
    }

    static string NumFreeSpinsKey(string type)
    {
        return NUM_FREE_SPINS_KEY_PREFIX + type;
    }

    static void SetNumFreeSpins(PersistedData pd, string type, int count)
    {
        if (pd.genericKeyValueCollection == null) pd.genericKeyValueCollection = new GenericKeyValueCollection();
        string key = NumFreeSpinsKey(type);
        pd.genericKeyValueCollection.Set(key, count);
        if (count == 0)
        {
            pd.genericKeyValueCollection.Remove(key);
        }
    }

    static int GetNumFreeSpins(PersistedData pd, string type)
    {
        int value = 0;
        if (pd.genericKeyValueCollection == null) return value;
        pd.genericKeyValueCollection.TryGetInt(NumFreeSpinsKey(type), out value);
        return value;
    }

    public static void ResetFreeSpins(PersistedData pd)
    {
        if (pd.genericKeyValueCollection == null) return;
        List<string> keysToRemove = new List<string>();
        foreach (KeyValuePair<string, string> pair in pd.genericKeyValueCollection)
        {
            string key = pair.Key;
            if (key.StartsWith(NUM_FREE_SPINS_KEY_PREFIX))
            {
                keysToRemove.Add(key);
            }
        }
        keysToRemove.Map(key => pd.genericKeyValueCollection.Remove(key));
    }
    #endregion
    
    #region Logs
    public bool SimulatorRunning()
    {
#if SIMULATOR
        if (SimanTester.instance != null)
            return SimanTester.instance.running;
 #endif
        return false;
    }
  
    public void LogAction(string msg)
    {
        _spinLogger.AppendLine(msg);
    }
  
    public void LogActionFormat(string fmt, params string[] args)
    {
        _spinLogger.AppendLine(string.Format(fmt, args));
    }

    public void LogSecureRandomTest(string descr)
    {
        string msg = string.Format("{0}: {1}", descr, _brain._secureRnd.Range(0, 100).ToString());
        LogAction(msg);
    }

    public void SpinLoggerReset()
    {
        _spinLogger.Length = 0;
    }
    public string SpinLoggerRead()
    {
        return _spinLogger.ToString();

    }

    public void SpinLoggerPrint()
    {
#if SIMULATOR
        if(SimanTester.instance != null)
            SimanTester.instance.SpinLoggerPrint();
#endif
    }
    #endregion
}
