/*
 * Builds and tracks the visible slot-machine board. It loads the symbol set, holds ordered reel
 * strips (normal, free-spin and named), picks a stop position for each reel, fills _finalBoard
 * with sprite data and counts each landed symbol in _boardSymbols. A normal spin runs LoadSymbols
 * once to size the per-reel arrays, loads the reel strips, then calls NewSpin to reset the counts
 * and GenerateFinalBoardSymbols to choose positions and write the board. ForceWin and ForceOdds
 * generate boards repeatedly through SlotMachineModel and leave the chosen positions in
 * _lastFinalBoardPositions with _replayTrigger set; the next NewSpin turns that into replay mode,
 * and generation then reuses those positions. Forced-win objectives parsed from tuning data are
 * queued by type and advanced by slot machine events.
 */
using UnityEngine;
using URandom;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class SymbolCollectionManagerModel
{
	public const int NUM_XP_TO_JACKPOT_SYMBOLS = 5;	// every token can be converted into 1 Jackpot or 5 XP

	public SlotMachine _slotMachine;

	public SlotMachineModel _slotMachineModel;

	/// <summary>
	/// Template sprite data for each loaded symbol value, filled by LoadSymbols.
	/// GetSpriteIdForSymbolId returns these objects, and PutSpriteInfoIntoSymbolData copies their
	/// prefab and offset fields into new board entries.
	/// </summary>
	private Dictionary<SymbolValue, SymbolSpriteData> _spriteIds = new Dictionary<SymbolValue, SymbolSpriteData>();
	/// <summary>
	/// Its keys define which symbol values this machine knows. LoadNewSymbolCollectionFromReelsData
	/// skips weights for any other value, and NewSpin zeroes _boardSymbols for exactly these keys.
	/// </summary>
	private Dictionary<SymbolValue, Symbol> _symbolDict = new Dictionary<SymbolValue, Symbol>();

	/// <summary>
	/// Secondary reel strips looked up by name through GetConfig, and by _specialReelsName in
	/// GetReelsConfig when _useSpecialReels is set.
	/// </summary>
	public List<OrderedReels> _namedReels = new List<OrderedReels>();

	public string _specialReelsName = "special_reel";

	/// <summary>
	/// Strip index each reel used for the last generated board, one entry per reel, set to 0 by
	/// LoadSymbols. Replays, locked reels and rerolls read it. ForceWin and ForceOdds leave their
	/// chosen positions here for the replayed spin.
	/// </summary>
	public List<int> _lastFinalBoardPositions = new List<int>();

	/// <summary>
	/// Count of each symbol value on the current final board. It starts at zero for every known
	/// value (LoadSymbols, NewSpin), is incremented as rows are written and is kept consistent by
	/// ReplaceExistingSymbolValueInFinalBoard.
	/// </summary>
	public Dictionary<SymbolValue, int> _boardSymbols = new Dictionary<SymbolValue, int>();

	private PersistedData _data;
	public Brain _brain;

	public Symbol[] _symbols;
	/// <summary>
	/// One weighted bag per reel, appended in call order by LoadNewSymbolCollectionFromReelsData.
	/// The list index matches reelId only when reels are loaded 0..n-1 after NewSpin or LoadSymbols
	/// has cleared the list.
	/// </summary>
	private List<ShuffleBagCollection<SymbolValue>> _shuffleBags;
	private List<ShuffleBagCollection<SymbolValue>> _shuffleBagsSpinning;
	/// <summary>
	/// Normal strip, created on first load of reel data. The free-spin strip can be null when the
	/// resolver supplies no free-spin order.
	/// </summary>
	private OrderedReels _ordered;
	private OrderedReels _orderedFreeSpins;

	/// <summary>
	/// When true, GetReelsConfig returns the named reel whose name equals _specialReelsName, or
	/// null if no such reel is loaded.
	/// </summary>
	public bool _useSpecialReels;
	public int[,] _extraTopSymbolTallPositions;
	public int[,] _extraBottomSymbolTallPositions;

	/// <summary>
	/// Requests that the next spin reuse _lastFinalBoardPositions. NewSpin moves it into _replaying
	/// and clears it, so each request affects one spin.
	/// </summary>
	public bool _replayTrigger = false;
	private bool _replaying = false;

	private bool _useWeightsInOrderedReels = false;

	/// <summary>
	/// Expected payout keyed by the five reel indexes, e.g. "12-0-7-33-4". Entries persist across
	/// ForceOddsSim calls, so a repeated combination reuses its earlier payout instead of
	/// generating the board again.
	/// </summary>
	private Dictionary<string, double> _boardIndexesSimCache = new Dictionary<string, double>();

	/// <summary>
	/// Raised around board generation. For the Final phase, handlers get a list with one entry per
	/// reel, set to -1; writing an index into an entry forces that reel's stop. For MidOutcome, the
	/// list argument is null.
	/// </summary>
	public event System.Action<List<int>, BoardGenerationPhase> OnBeforeBoardGeneration;
	public event System.Action<SymbolSpriteData[][], BoardGenerationPhase> OnAfterBoardGeneration;


	// hacky, but add explicit SymbolSpriteData[][] _finalBoard { get; private set; }
	private SymbolSpriteData[][] __finalBoard;
	/// <summary>
	/// Reads are plain. Only reassigning the whole array goes through the private setter and can
	/// log the usage error; writes to single rows or cells do not.
	/// </summary>
	public SymbolSpriteData[][] _finalBoard { 
		get
		{
			return __finalBoard; 
		} 
		private set
		{
			if (_warnFinalBoardUsage)
			{
				FC.Debug.LogError("Final board usage");
			}

			__finalBoard = value;
		}
	}

	public bool _warnFinalBoardUsage { get; set; }


	/// <summary>
	/// Symbol values placed on each reel, in the order they were written.
	/// GetRandomSymbolIdForFinalBoard uses its Count as the next row index, and
	/// ReplaceExistingSymbolValueInFinalBoard overwrites by row, so that row must already be
	/// present.
	/// </summary>
	public List<List<SymbolValue>> _reelSymbols;
	public SymbolSpriteData[][] _extraTopSymbols;
	public SymbolSpriteData[][] _extraBottomSymbols;
	/// <summary>
	/// Per-reel override. When it is not None, GetNextSymbolSpriteId returns it instead of drawing
	/// from the bag. LoadSymbols and NewSpin reset it to None.
	/// </summary>
	public SymbolValue[] _reelOverrideSymbol;
	/// <summary>
	/// Fixed at five entries. A locked reel keeps its last position when no forced position is
	/// given, and ForceWin does nothing while any reel is locked.
	/// </summary>
	public bool[] _lockedReels = new bool[] { false, false, false, false, false };

	/// <summary>
	/// Set by AddForcedWins when a queue still has entries; SetupForcedWins then subscribes
	/// GotSpin.
	/// </summary>
	private bool _usingForcedWins = false;
	/// <summary>
	/// True once ForceOdds or a successful ForceWin has chosen a board. While it is set, ForceOdds
	/// returns at once and ForceWin does too unless forceOverride is passed.
	/// </summary>
	public bool _forcedWin;
	public int _spinsSinceStart;
	public string _forcedResult;
	public bool _usingBlankSymbols;

	private List<SymbolSpriteData> _subSprites = new List<SymbolSpriteData>();

	/// <summary>
	/// One FIFO queue per objective type, built from tuning data. Only the head entry is consulted;
	/// every key present holds at least one entry, because empty queues are removed wherever
	/// entries are dropped.
	/// </summary>
	public Dictionary<ForcedWinType, LinkedList<ForcedWin>> _forcedWins = new Dictionary<ForcedWinType, LinkedList<ForcedWin>>();

	/// <summary>
	/// Forced-win setup runs only after both callbacks arrive: the persisted-data callback stores
	/// the data and then registers SetupForcedWins for tuning data.
	/// </summary>
	public SymbolCollectionManagerModel(Brain brain, SlotMachine slotMachine, SlotMachineModel slotMachineModel)
	{
		_brain = brain;
		_slotMachine = slotMachine;
		_slotMachineModel = slotMachineModel;
		_slotMachine.OnReelStop += OnSlotMachineReelStop;
		DataPersister.instance.AddOnDataLoadedCallback(PersistedDataLoaded);
	}

	public int LockedReelsCount()
	{
		int count = 0;

		for (int i = 0, c = _lockedReels.Length; i < c; i++)
		{
			if (_lockedReels[i])
			{
				count++;
			}
		}

		return count;
	}

	public bool HasLockedReels()
	{
		int count = LockedReelsCount();

		if (count > 0)
		{
			return true;
		}

		/// None found, return false
		return false;
	}
	
	/// <summary>
	/// Consistency check on each reel stop. It compares the index the board was generated from with
	/// the strip position recorded in the current spin result summary, and only logs on a mismatch.
	/// </summary>
	private void OnSlotMachineReelStop(int reelId) 
	{
		var reels = _slotMachineModel._currentSpinResultSummary._orderedReels;

		if (_lastFinalBoardPositions[reelId] != reels._spinningPositions[reelId])
		{
			FC.Debug.LogError(string.Format("FinalBoard({0}) and Current Reel({1}) positions DO NOT match on reel {2}. Spin name: {3} note: this is a big deal! tell alex! ", _lastFinalBoardPositions[reelId],  reels._spinningPositions[reelId], reelId, ReelSpinManager.instance._currentReelSpinStatsName)); 
		}
	}

	public int _numSymbols
	{
		get
		{
			return _symbols.Length + 1; // hasn't this 1 symbol from original coding, because there is only one more symbol than SymbolValue.Last 
		}
	}

	/// <summary>
	/// These four wrappers route slot machine events into GotForcedWinObjective, tagged with the
	/// matching type; cnt is the running objective count passed by the event.
	/// </summary>
	private void GotBigWin(int cnt) 
	{
		GotForcedWinObjective(ForcedWinType.BigWin, cnt);
	} 

	private void GotRegularWin(int cnt) 
	{
		GotForcedWinObjective(ForcedWinType.Win, cnt);
	}

	private void GotScatterMatch(int cnt) 
	{
		GotForcedWinObjective(ForcedWinType.Scatter, cnt);
	}

	private void GotBonusGame(int cnt) 
	{
		GotForcedWinObjective(ForcedWinType.Bonus, cnt);
	}

	/// <summary>
	/// Handles the head entry of one type's queue. If the head is no longer active for cnt, it is
	/// dropped; when the queue empties, the type is removed and its event handler unsubscribed, so
	/// this type stops being tracked. If the head is still active, its spin counter is reset to 0
	/// instead.
	/// </summary>
	private void GotForcedWinObjective(ForcedWinType forcedWinType, int cnt)
	{
		FC.Debug.Log(string.Format("GotForcedWinObjective: {0} x {1}", forcedWinType, cnt));
	
		if (_forcedWins.ContainsKey(forcedWinType))
		{
			// First is safe here because a type key is present only while its queue is non-empty.
			if (!_forcedWins[forcedWinType].First.Value.IsActiveForObjectiveCount(cnt))
			{
				_forcedWins[forcedWinType].RemoveFirst();
				int remainingWins = _forcedWins[forcedWinType].Count;

				if (remainingWins == 0)
				{
					FC.Debug.Log("GotForcedWinObjective: done with this forced win");
					_forcedWins.Remove(forcedWinType);
	
					switch (forcedWinType)
					{
					case ForcedWinType.BigWin:
						_slotMachineModel._onSlotMachineWinBig -= GotBigWin;
						break;
					case ForcedWinType.Win:
						_slotMachineModel._onSlotMachineWinRegular -= GotRegularWin;
						break;
					case ForcedWinType.Bonus:
						_slotMachineModel._onBonusGamePlayed -= GotBonusGame;
						break;
					case ForcedWinType.Scatter:
						_slotMachineModel._onSlotMachineWinScatter -= GotScatterMatch;
						break;
					}
				}
				else 
				{
					FC.Debug.Log(string.Format("GotForcedWinObjective: still need more forced wins: {0}", remainingWins));
				}
			}
			else 
			{
				FC.Debug.LogFormat("GotForcedWinObjective: got {0} / {1} wins, so resetting spins since win to 0", _forcedWins[forcedWinType].First.Value._objectiveCount, cnt);
				_forcedWins[forcedWinType].First.Value._spinsSinceWin = 0;
			}
		}
		else
		{
			FC.Debug.LogError(string.Format("GotForcedWinObjective: not looking for this forced win type: {0}", forcedWinType));
		}
	}

	/// <summary>
	/// On every spin, when dynamic tuning applies, each type's head entry gets one spin. The first
	/// entry that reports true forces its type with forceOverride, so an earlier _forcedWin does
	/// not block it, and the break limits this to one forced type per spin.
	/// </summary>
	private void GotSpin(int cnt)
	{
		// iterate through the queues and check if any have reached their spin limit

		if (DynamicTuningManager.ShouldApplyDynamicTuning())
		{
			bool stillWorkingOnForcedWins = false;
			
			++_spinsSinceStart;
			
			foreach(var kvp in _forcedWins)
			{
				stillWorkingOnForcedWins = true;
	
				ForcedWinType type = kvp.Key;
				ForcedWin forcedWin = kvp.Value.First.Value;
				
				bool forceWin = forcedWin.AddSpin();

				if (forceWin)
				{
					// FORCE WIN
					ForceWin(type, false, true);
					
					break;
				}
			}
			
			// No queues remain, so this handler unsubscribes itself and stops counting spins.
			if (!stillWorkingOnForcedWins)
			{
				_slotMachineModel._onSlotMachineSpin -= GotSpin;
			}
		}
	}

	private void PersistedDataLoaded(PersistedData data) {
		// Stored for SetupForcedWins, which compares the tuned objectives with the player's
		// counters in this data.
		_data = data;

		TuningDataManager.instance.AddOnGotTuningDataCallback(SetupForcedWins);
	}

	/// <summary>
	/// Removing a delegate that was never added is a no-op in C#. Unsubscribing every handler first
	/// means that running this again for new tuning data does not leave duplicate subscriptions.
	/// </summary>
	private void SetupForcedWins(TuningData tuning) {
		_slotMachineModel._onSlotMachineSpin -= GotSpin;
		_slotMachineModel._onSlotMachineWinRegular -= GotRegularWin;
		_slotMachineModel._onBonusGamePlayed -= GotBonusGame;
		_slotMachineModel._onSlotMachineWinScatter -= GotScatterMatch;
		_slotMachineModel._onSlotMachineWinBig -= GotBigWin;
		/// Remove callback for signals that may or may not get added when called with no regard to whether they already exist

		_forcedWins.Clear();

		int forcedWinsCreated = 0;
		// this filters "10     ,    100   ,   10" into 3 capture groups so they can be converted back to numbers
		MatchCollection matches = Regex.Matches(tuning.forceResults, @"(\d+)[,\s]*(\d+)[,\s]*(\d+)");
		foreach (Match match in matches)
		{
			// Each match yields three integers passed straight to ForcedWin; the type key is taken
			// from the constructed object.
			ForcedWin forcedWin = new ForcedWin(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value));

			if (!_forcedWins.ContainsKey(forcedWin._type))
			{
				_forcedWins.Add(forcedWin._type, new LinkedList<ForcedWin>());
			}

			// Entries are appended in the order they appear in the tuning text, so each type's
			// queue keeps that order.
			_forcedWins[forcedWin._type].AddLast(forcedWin);
			forcedWinsCreated++;
		}

		FC.Debug.Log(string.Format("SymbolCollectionManager: got tuning data and processed {0} forced wins.", forcedWinsCreated));	/// Don't include Total Games Forced or else users will complain "it didn't force win when I reached zero games!"

		// Each type is subscribed only if entries remain after dropping those already met by the
		// stored counter.
		if (AddForcedWins(_data.bonusGamesPlayed, ForcedWinType.Bonus))
		{
			_slotMachineModel._onBonusGamePlayed += GotBonusGame;
		}

		if (AddForcedWins(_data.scatterMatches, ForcedWinType.Scatter))
		{
			_slotMachineModel._onSlotMachineWinScatter += GotScatterMatch;
		}

		if (AddForcedWins(_data.bigWins, ForcedWinType.BigWin))
		{
			_slotMachineModel._onSlotMachineWinBig += GotBigWin;
		}

		if (AddForcedWins(_data.wins, ForcedWinType.Win))
		{
			_slotMachineModel._onSlotMachineWinRegular += GotRegularWin;
		}
		
		// The spin handler is added only when at least one type still has entries.
		if (_usingForcedWins)
		{
			_slotMachineModel._onSlotMachineSpin += GotSpin;
		}
	}

	/// <summary>
	/// Drops head entries whose objective count is at or below the current count. For example,
	/// objectives 5, 10, 20 with a current count of 10 leave 20 at the head and return true, while
	/// a count of 25 empties the queue, removes the type and returns false. Only the head is
	/// tested, so a smaller objective queued behind a larger one stays.
	/// </summary>
	private bool AddForcedWins(int currentObjectiveCount, ForcedWinType forcedWinType)
	{
		LinkedList<ForcedWin> forcedWinList;
		if (!_forcedWins.TryGetValue(forcedWinType, out forcedWinList))
		{
			return false;
		}
		
		while (forcedWinList.Count > 0 && forcedWinList.First.Value._objectiveCount <= currentObjectiveCount)
		{
			forcedWinList.RemoveFirst();
		}
		
		if (forcedWinList.Count > 0)
		{
			_usingForcedWins = true;

			FC.Debug.Log( string.Format("forced win active: {0}, num spins: {1}", forcedWinType, forcedWinList.First.Value._maxSpins));

			return true;
		}

		_forcedWins.Remove(forcedWinType);
		return false;
	}

	public void SetForceSymbols() 
	{
	}

	/// <summary>
	/// Estimates how much picking the best (or, with increaseOdds false, the worst) of numSpins
	/// random boards shifts expected payout compared with taking the first board. For example, with
	/// payouts 0, 2, 1 and increaseOdds true, the run keeps 2, the first board paid 0, and it adds
	/// 2 to the difference. It returns the average difference over runs, writes the average kept
	/// payout into averageMax and adds to the two ref counters without resetting them.
	/// </summary>
	public double ForceOddsSim(int numSpins, int totalRuns, bool increaseOdds, ref double totalGenerated, ref double totalCacheUsed, ref double averageMax)
	{
		double totalResult = 0;

		SymbolCollectionManagerModel model = _slotMachineModel._symbolCollectionManagerModel;

		OrderedReels reelsConfig = model.GetReelsConfig();

		// Fixed at five reels, so _lastFinalBoardPositions must hold at least five entries.
		int[] reelIndices = new int[5];

		string cacheKey = string.Empty;
		double resultExpectedPayout = 0;
		double totalMax = 0;

		for (int run = 0; run < totalRuns; run++)
		{
			double resultMax = -1;
			double freeSpinMax = 0;

			for (int i = 0; i < numSpins; i++)
			{
				totalGenerated = totalGenerated + 1;

				// The trigger and the positions written below set up the replay path: while
				// NewSpin has replay mode on, GenerateFinalBoardSymbols reuses
				// _lastFinalBoardPositions instead of drawing new stops.
				model._replayTrigger = true;

				for (int reelIndex = 0; reelIndex < 5; reelIndex++)
				{
					reelIndices[reelIndex] = model.GetRandomPosition(reelsConfig, reelIndex);

					model._lastFinalBoardPositions[reelIndex] = reelIndices[reelIndex];
				}
				
				cacheKey = string.Concat(reelIndices[0] , "-" , reelIndices[1] , "-" , reelIndices[2] , "-" , reelIndices[3] , "-" , reelIndices[4]);

				// Cache miss: builds the board and evaluates its expected payout at the current
				// bet. A hit reuses the stored payout and counts the reuse.
				if (!_boardIndexesSimCache.TryGetValue(cacheKey, out resultExpectedPayout))
				{									
					_slotMachineModel.GenerateFinalBoard();
					List<PaylineResult> pes = _slotMachineModel.GetSpinResults(model._finalBoard);
					SpinResultSummary srs = _slotMachineModel.GetSpinResultSummary(pes, model._finalBoard);					

					double bet = _slotMachineModel.GetBetAmount();
					resultExpectedPayout = srs.GetExpectedTotalPayout(_slotMachineModel, bet);
	
					_boardIndexesSimCache.Add(cacheKey, resultExpectedPayout);
				}
				else
				{
					totalCacheUsed = totalCacheUsed + 1;
				}

				// The first board of each run is the baseline, standing in for a spin with no odds
				// change.
				if (i == 0)
				{
					freeSpinMax = resultExpectedPayout;
				}
	
				// && binds tighter than ||. When increasing, a larger payout replaces the kept
				// one, and the -1 start lets any non-negative payout in. When decreasing, -1 marks
				// that nothing has been kept yet, so the first payout is always taken and later
				// ones replace it only if smaller.
				if ( increaseOdds && (resultExpectedPayout > resultMax) ||
					(!increaseOdds) && ((resultMax == -1) || (resultExpectedPayout < resultMax))
				   )
				{
					resultMax = resultExpectedPayout;
				}
			}
			
			totalMax += resultMax;
			totalResult += (resultMax - freeSpinMax);
		}

		// With totalRuns 0, both divisions are 0/0 and give NaN.
		averageMax = totalMax / totalRuns;
		double averagePayoutDiff = totalResult / totalRuns;

		return averagePayoutDiff;
	}

	/// <summary>
	/// Biases one spin rather than forcing an outcome. It generates up to numSpins boards, keeps
	/// the positions of the highest (or lowest) expected payout and sets replay so the next spin
	/// shows that board.
	/// </summary>
	public void ForceOdds(bool increaseOdds, int numSpins, string desc)
	{
		if(_forcedWin == true)
		{
			return;
		}

		FC.Debug.Log(string.Format("SymbolCollectionManager: Changing odds of spin. IncreaseOdds: {0}, numSpins: {1}", increaseOdds, numSpins));

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dynamic_tuning) { sub1 = TrackingEventSub1.force_odds, sub3 = increaseOdds.ToString(), val = numSpins, cnt = 1 }, true);
		/// This is NOT a forced spin, this just increases/decreases odds and up to numSpins attempts are made to try and decrease/increase the odds
		_forcedWin = true;
		
		SymbolCollectionManagerModel model = _slotMachineModel._symbolCollectionManagerModel;
		List<int> savedReelIndexes = new List<int>();
		
		double decisionPayout = -1;	///	Initial decisionPayout is -1 because we don't want to save the very first symbol state before any attempts have been made

		double betAmount = _slotMachineModel.GetBetAmount();

		for (int i = 0; i < numSpins; i++)
		{
			_slotMachineModel.GenerateFinalBoard();

			List<PaylineResult> pes = _slotMachineModel.GetSpinResults(model._finalBoard);
			SpinResultSummary srs   = _slotMachineModel.GetSpinResultSummary(pes, model._finalBoard);

			double resultExpectedPayout = srs.GetExpectedTotalPayout(_slotMachineModel, betAmount);

			if ( increaseOdds && (resultExpectedPayout > decisionPayout) ||
				(!increaseOdds) && ((decisionPayout == -1) || (resultExpectedPayout < decisionPayout))
			   )
			{
				decisionPayout = resultExpectedPayout;

				// Copied because _lastFinalBoardPositions is the same list
				// GenerateFinalBoardSymbols rewrites for every new board.
				List<int> currentIndexes = _lastFinalBoardPositions;
				savedReelIndexes      = new List<int>();

				for (int j = 0; j < currentIndexes.Count; j++)
				{
					savedReelIndexes.Add(currentIndexes[j]);
				}
			}

			// When lowering odds, a zero payout cannot be beaten, so the search stops early.
			if (!increaseOdds && decisionPayout == 0)
			{
				break;
			}
		}

		/// Play the winning set
		_replayTrigger = true;

		// The label recorded for this chosen result.
		_forcedResult = desc;

		/// Save the winning set
		for (int i = 0; i < _slotMachineModel._reelsConfig._NumReels; i++)
		{
			// savedReelIndexes is filled only inside the loop, so numSpins must be at least 1 for
			// these entries to exist.
			_lastFinalBoardPositions[i] = savedReelIndexes[i];
		}
	}

	public void ForceWin(ForcedWinType forcedWinType, bool denyThisWinType = false, bool forceOverride = false)
	{
		// A single type becomes an override whose source and target type are the same.
		ForceWin(new ForcedWinOverride() { _fromWin = forcedWinType, _toWin = forcedWinType }, denyThisWinType, forceOverride);
	}

	/// <summary>
	/// The guards run in order: an existing forced spin (unless overridden), reel-edit mode, free
	/// or special spinning or locked reels, then the theme mapping and a None target. The loop then
	/// regenerates boards until the target result appears, or until its absence appears when
	/// denying, or until attempts run out.
	/// </summary>
	public void ForceWin(ForcedWinOverride forcedWin, bool denyThisWinType = false, bool forceOverride = false, bool isDebug = false)
	{
		if(_forcedWin && !forceOverride)
		{
			return;	// it's already gonna force something, don't do anything else
		}

		// don't mess up the spin that we are editing def.
		if(_slotMachine._editReelMode)
		{
			return;
		}

		// currently don't think it's dependable to force win w/ a free spin at this point
		if(_slotMachine._isFreeSpinningOrWonFreeSpins || _slotMachine.IsSpecialSpinning() || _slotMachine._model._symbolCollectionManagerModel.HasLockedReels())
		{
			return;
		}

		// check for special forceResults
		if (!denyThisWinType && forcedWin._toWin != ForcedWinType.None)
		{
			// The theme may swap the requested target for its own forced result; a None result
			// ends the method below.
			forcedWin = _slotMachineModel.GetForcedWinForTheme(forcedWin);
		}

		if (!isDebug && _brain._slotMachineModel._isFreeSpinningOrWonFreeSpins)
		{
			return;	// don't do any forcing when in free spins.  won't honor total cost and could have complications
		}

		if(forcedWin._toWin == ForcedWinType.None)
		{
			FC.Debug.Log("FORCE WIN: failed! " + forcedWin.ToString());
			return;	// user has not selected force win override
		}
		
		FC.Debug.Log(string.Format("FORCE WIN: {0}, deny={2}, debug={1}", forcedWin.ToString(), isDebug, denyThisWinType));

		bool isForcedSpin       = denyThisWinType;	// if we are trying to deny a things win, we want a 'forcedSpin' (a result opposite the forcedSpin is is what we are after)
		int numAttempts         = 0;
		// The default limit is 100 attempts. Some cases raise it after a miss, and setting
		// numAttempts to 20000 exceeds every limit, so the check at the end of the loop exits at
		// once.
		int maxNumAttemptsByForcedWinType  = 100;
		// this loop runs until it finds the forcedWin the user has specified or gives up
		while(isForcedSpin == denyThisWinType)
		{
			numAttempts++;
			_slotMachineModel.GenerateFinalBoard();

			List<PaylineResult> pes = _slotMachineModel.GetSpinResults(_finalBoard);

			SpinResultSummary srs = _slotMachineModel.GetSpinResultSummary(pes, _finalBoard);

			// Payout is converted by the tournament manager before it is compared with
			// bigWinAmount and with bet multiples.
			double currentPointWin = TournamentDataManager.instance.CheckPointsToCoinsGuam(srs._totalPayout);
			if(denyThisWinType)
			{
				// Deny succeeds when the board has no bonus plays (Bonus), no free spins
				// (Scatter), a win below the big-win amount (BigWin), or no bonus, free spins or
				// positive win at all (Win).
				switch(forcedWin._toWin)
				{
				case ForcedWinType.Bonus:
					if(srs._minigamePlays <= 0)
					{
						isForcedSpin = false;	// we denied a bonus block, yay!
					}
					break;
				case ForcedWinType.Scatter:
					if(srs._freeSpins <= 0)
					{
						isForcedSpin = false;	// denied free spins, yay
					}
					break;
				case ForcedWinType.BigWin:
					if(currentPointWin < _slotMachineModel.bigWinAmount)
					{
						isForcedSpin = false;
					}
					break;
				case ForcedWinType.Win:
					if(srs._minigamePlays <= 0 && srs._freeSpins <= 0 && currentPointWin <= 0)	// we denied a regular win
					{
						isForcedSpin = false;
					}
					break;
				default:
					FC.Debug.LogError("Not supported");
					break;
				}
			}
			else	// trying to force a win, not deny a win
			{
				switch(forcedWin._toWin)
				{
				case ForcedWinType.Bonus:
					// LoadSymbols adds a key for every loaded symbol, so this tests whether the
					// machine's symbol set has a bonus symbol, not whether one landed.
					if(!_boardSymbols.ContainsKey(SymbolValue.Hi_Bonus))
					{
						FC.Debug.LogError("No Bonus Symbols found");
						numAttempts = 20000;	// BAIL!
					}
					else
					{
						if(srs._minigamePlays > 0)// bonus block trigger, yay
						{
							isForcedSpin = true;
						}
						
						// A non-zero argument also sets the pick game's full-game flag, on every
						// attempt in this case.
						if(forcedWin._argInt != 0)
						{
							ProgressivePickGameModel._fullGameTrigger = true;
						}
					}
					break;
				case ForcedWinType.Scatter:
					if(!(_boardSymbols.ContainsKey(SymbolValue.Hi_Scatter)
						|| _slotMachine._themeConfig._usesAlternateFreeSpinSymbol))
					{
						FC.Debug.LogError("No Scatter Symbols found");
						numAttempts = 20000;	// BAIL!
					}
					else if(srs._freeSpins > 0)	// free spins! yay!
					{
						isForcedSpin = true;
					}
					break;
				case ForcedWinType.BigWin:
					if(	   srs._minigamePlays <= 0 && srs._freeSpins <= 0
						&& currentPointWin >= _slotMachineModel.bigWinAmount)// a big win, yay!
					{
						isForcedSpin = true;
					}
					break;
				case ForcedWinType.Win:
					if(	   srs._minigamePlays <= 0 && srs._freeSpins <= 0
						&& currentPointWin > 0 && currentPointWin < _slotMachineModel.bigWinAmount)// regular win, yay
					{
						isForcedSpin = true;
					}
					break;
				case ForcedWinType.BigWinOver10:
					// Bands at a bet of 100: BigWinOver10 accepts 1000 to 2499, BigWinOver25
					// accepts 2500 to 4999 and BigWinOver50 accepts 5000 and up. A miss raises the
					// attempt limit for the rarer bands.
					if(	   currentPointWin >= _slotMachineModel._lastBetAmount * 10f
						&& currentPointWin <  _slotMachineModel._lastBetAmount * 25f)
					{
						isForcedSpin = true;
					}
					else
					{
						maxNumAttemptsByForcedWinType = 1000;
					}
					break;

				case ForcedWinType.BigWinOver25:
					if (currentPointWin >= _slotMachineModel._lastBetAmount * 25f
						&& currentPointWin <  _slotMachineModel._lastBetAmount * 50f)
					{
						isForcedSpin = true;
					}
					else
					{
						maxNumAttemptsByForcedWinType = 10000;
					}
					break;

				case ForcedWinType.BigWinOver50:
					if (currentPointWin >= _slotMachineModel._lastBetAmount * 50f)
					{
						isForcedSpin = true;
					}
					else 
					{
						maxNumAttemptsByForcedWinType = 10000;
					}
					break;
					
				case ForcedWinType.WinWithSymbol:
					// these can run out if it never shows up.  leave it up to the tester to know what they are doing
					if(forcedWin._argSymbolValue != SymbolValue.None)
					{
						// Succeeds if any payline result on this board is for the requested
						// symbol.
						foreach(PaylineResult pe in pes)
						{
							if(pe._symbol == forcedWin._argSymbolValue)
							{
								isForcedSpin = true;	// gotcha
							}
						}
					}
					else
					{
						FC.Debug.LogError("Bad argument value.");
						isForcedSpin = true;	// bail!
					}
					break;
				case ForcedWinType.WinOverX:
					// A zero or negative argument counts as 1. For example, argument 3 at a bet of
					// 100 accepts wins from 300 up to but not including 1000.
					int multiplier = Mathf.Max(forcedWin._argInt, 1);
					if(currentPointWin >= _slotMachineModel._lastBetAmount * multiplier
					   && currentPointWin < _slotMachineModel._lastBetAmount * 10f)
					{
						isForcedSpin = true;
					}
					break;
				case ForcedWinType.AllSymbolsOnReelAre:
					// The reel index is taken from the argument, raised to at least 1.
					int reelId = Mathf.Max(forcedWin._argInt, 1);
					SymbolValue symbol = forcedWin._argSymbolValue;

					if (reelId == -1) // Check all reels
					{
						for (int i = 0; i < _slotMachineModel._reelsConfig._NumReels; i++)
						{
							if(_slotMachineModel._symbolCollectionManagerModel.BoardReelIsCoveredWithSymbol(_finalBoard, i, symbol))
							{
								isForcedSpin = true;
							}
						}
					}
					else
					{
						if(_slotMachineModel._symbolCollectionManagerModel.BoardReelIsCoveredWithSymbol(_finalBoard, reelId, symbol))
						{
							isForcedSpin = true;
						}
					}

					break;
				case ForcedWinType.ScattersCount:
					// we gotta make sure finalBoard contains a scatter
					if(_boardSymbols.ContainsKey(SymbolValue.Hi_Scatter))
					{
						// _boardSymbols now holds this board's counts, so this requires exactly
						// _argInt scatters on it.
						if(_boardSymbols[SymbolValue.Hi_Scatter] == forcedWin._argInt)
						{
							isForcedSpin = true;	// gotcha
						}
					}
					else
					{
						FC.Debug.LogError("No Scatter Symbols found");
						numAttempts = 20000;	// BAIL!!
					}
					break;
				case ForcedWinType.BonusPlays:
					
					if(!_boardSymbols.ContainsKey(SymbolValue.Hi_Bonus))
					{
						FC.Debug.LogError("No Bonus Symbols found");
						numAttempts = 20000;	// BAIL!
					}
					else if(srs._minigamePlays == forcedWin._argInt)
					{
						isForcedSpin = true;	// gotcha
					}

					break;
				case ForcedWinType.ScatterWinWithSymbol:
					// these can run out if it never shows up.  leave it up to the tester to know what they are doing
					if(forcedWin._argSymbolValue != SymbolValue.None)
					{
						foreach(PaylineResult pe in pes)
						{
							// Only scatter-type matches of the requested symbol count here.
							if(pe._symbol == forcedWin._argSymbolValue && pe._match == PaylineResultMatchType.Scatter)
							{
								isForcedSpin = true;	// gotcha
							}
						}
					}
					else
					{
						FC.Debug.LogError("Bad argument value.");
						isForcedSpin = true;	// bail!
					}
					break;
					
				case ForcedWinType.NoWin:
					if(currentPointWin <= 0)
					{
						isForcedSpin = true;
					}
					break;
				default:
					FC.Debug.LogError("Not supported");
					numAttempts = 20000;	// bail!
					break;
				}
			}

			// Checked after every attempt, so the bail value set inside a case ends the search on
			// that same attempt.
			if(numAttempts >= maxNumAttemptsByForcedWinType)
			{
				FC.Debug.LogWarning(string.Format("tried to force win but ran out of attempts ({2}) or failed: {0}, {1}", forcedWin._toWin, denyThisWinType, numAttempts));
				break;
			}
		}

		// Replay is requested only when the loop ended with the wanted result; if attempts ran
		// out, the last board is not replayed.
		if(isForcedSpin != denyThisWinType) // spin was changed b/c we wanted it to be.
		{
			_replayTrigger = true;	// don't continue with random spin, just replay it
			_forcedResult  = "Forced: " + forcedWin._toWin;
		}

		// A successful deny leaves this false, so denying a result does not block a later
		// ForceWin.
		_forcedWin = isForcedSpin;

		FC.Debug.Log( string.Format( "!!!!!!!!!!!!!!!! force win({0}) deny({1}) cnt({2}) gotWin({3})", forcedWin._toWin, denyThisWinType, numAttempts, isForcedSpin));
	}

	/// <summary>
	/// Sizes every per-reel structure from the reels config. Each visible row gets a None
	/// placeholder, and the extra top and bottom arrays are left empty until SetupFinalBoard fills
	/// them. Symbol values must be unique, including the star and tourney symbols, because
	/// _boardSymbols.Add throws on a repeated key.
	/// </summary>
	public void LoadSymbols(Symbol[] symbols)
	{
		ReelsConfig rc = _slotMachineModel._reelsConfig;
		int reelCount = rc._NumReels;
		_shuffleBags = new List<ShuffleBagCollection<SymbolValue>>(reelCount);
		_shuffleBagsSpinning = new List<ShuffleBagCollection<SymbolValue>>(reelCount);
		_reelSymbols = new List<List<SymbolValue>>(reelCount);
		_finalBoard = new SymbolSpriteData[reelCount][];
		_extraTopSymbols = new SymbolSpriteData[reelCount][];
		_extraBottomSymbols = new SymbolSpriteData[reelCount][];
		for (int reelId = 0; reelId < reelCount; reelId++)
		{
			ReelsConfig.Reel reel = rc._Reels[reelId];
			_finalBoard[reelId] = new SymbolSpriteData[reel._NumSymbolsVisible];
			_extraTopSymbols[reelId] = new SymbolSpriteData[reel._ExtraSymbolsTop];
			_extraBottomSymbols[reelId] = new SymbolSpriteData[reel._ExtraSymbolsBot];
			for (int rowId = 0; rowId < reel._NumSymbolsVisible; rowId++)
			{
				_finalBoard[reelId][rowId] = new SymbolSpriteData(SymbolValue.None);
			}
		}
		_usingBlankSymbols = false;

		_lastFinalBoardPositions = new List<int>(reelCount);
		for(int i = 0; i < reelCount; i++)
		{
			_lastFinalBoardPositions.Add(0);
		}

		_symbols = symbols;
		_spriteIds.Clear();
		_symbolDict.Clear();
		_boardSymbols.Clear();
		_subSprites.Clear();
		_reelOverrideSymbol = new SymbolValue[reelCount];
		for (int i = 0; i < _symbols.Length; i++)
		{
			Symbol symbol = _symbols[i];
			SymbolSpriteData sd = new SymbolSpriteData(symbol);
			// Low symbols make up the pool for GetRandomSubstituteSprite.
			if (Symbol.IsLowSymbol(symbol._value))
			{
				_subSprites.Add(sd);
			}
			_spriteIds[symbol._value] = sd;
			_symbolDict[symbol._value] = symbol;

			_boardSymbols.Add(symbol._value, 0);

			// A symbol whose value is None in the set means the reels use blank symbols.
			if (symbol._value == SymbolValue.None)
			{
				_usingBlankSymbols = true;
			}
		}

		SymbolCollectionManager scm = _slotMachine._symbolCollectionManager;

		// The star symbol is always added, built with the constructor's second argument set to
		// true; the tourney symbol is added only when present.
		_spriteIds[scm._starSymbol._value] = new SymbolSpriteData(scm._starSymbol, true);
		_symbolDict[scm._starSymbol._value] = scm._starSymbol;
		_boardSymbols.Add(scm._starSymbol._value, 0);

		if (scm._tourneySymbol != null)
		{
			_spriteIds[scm._tourneySymbol._value] = new SymbolSpriteData(scm._tourneySymbol, true);
			_symbolDict[scm._tourneySymbol._value] = scm._tourneySymbol;
			_boardSymbols.Add(scm._tourneySymbol._value, 0);
		}

		_reelSymbols.Clear();
		for (int i = 0; i < reelCount; i++ )
		{
			_reelSymbols.Add(new List<SymbolValue>());
			_reelOverrideSymbol[i] = SymbolValue.None;
		}
		_shuffleBags.Clear();
		_shuffleBagsSpinning.Clear();
	}

	// resets collection
	public void NewSpin()
	{
		// Bags are cleared so LoadNewSymbolCollectionFromReelsData can append fresh ones in reel
		// order. Every known symbol's board count returns to 0.
		_shuffleBags.Clear();
		_shuffleBagsSpinning.Clear();
		for (int i = 0; i < _reelSymbols.Count; i++)
		{
			_reelSymbols[i].Clear();
			_reelOverrideSymbol[i] = SymbolValue.None;
		}
		foreach (SymbolValue value in _symbolDict.Keys)
		{
			_boardSymbols[value] = 0;
		}

		// replaying techniques
		_replaying = false;
		// Consumes a pending replay request: _replaying stays true for this spin only, and the
		// trigger is cleared so the following spin is random again.
		if(_replayTrigger)
		{
			_replaying = true;
			_replayTrigger = false;
		}
	}

	public string GetNameForSymbolId(SymbolValue symbolId)
	{
		// Throws for an unknown value; the Safe variant below returns the given default instead.
		return _symbolDict[symbolId]._name;
	}

	public string GetNameForSymbolIdSafe(SymbolValue symbolId, string defaultValue)
	{
		if (_symbolDict.ContainsKey(symbolId))
		{
			return _symbolDict[symbolId]._name;
		}
		return defaultValue;
	}

	public Symbol GetSymbolForSymbolId(SymbolValue symbolId)
	{
		return _symbolDict[symbolId];
	}

	/// <summary>
	/// Builds a new board entry that takes its placement (tall position and height, size, strip
	/// position) from the input and its look (prefabs, offsets, stacking) from the template for the
	/// same value. The dynamic-height array is copied into a new array, so the entry does not share
	/// that array with the template, though its elements are the same objects.
	/// </summary>
	public SymbolSpriteData PutSpriteInfoIntoSymbolData(SymbolSpriteData data)
	{
		SymbolSpriteData targetSymbol = GetSpriteIdForSymbolId(data._symbolValue);
		SymbolSpriteData newData = new SymbolSpriteData(data._symbolValue);
		newData._tallSymbolPosition = data._tallSymbolPosition;
		newData._tallSymbolHeight = data._tallSymbolHeight;
		newData._symbolWidth = data._symbolWidth;
		newData._symbolHeight = data._symbolHeight;
		newData._stackableShortSymbol = targetSymbol._stackableShortSymbol;
		newData._reelStripPosition = data._reelStripPosition;
		newData._symbolAnimationPrefab = targetSymbol._symbolAnimationPrefab;
		newData._symbolStaticPrefab = targetSymbol._symbolStaticPrefab;
		newData._useCustomAnimationForSprite = targetSymbol._useCustomAnimationForSprite;
		newData._zOffset = targetSymbol._zOffset;
		newData._offscreenCameraDepthOffset = targetSymbol._offscreenCameraDepthOffset;

		if (targetSymbol._dynamicHeightTallSymbols != null && targetSymbol._dynamicHeightTallSymbols.Length > 0)
		{
			newData._dynamicHeightTallSymbols = new SymbolAnimation[targetSymbol._dynamicHeightTallSymbols.Length];
			for (int i = 0; i < targetSymbol._dynamicHeightTallSymbols.Length; ++i)
			{
				newData._dynamicHeightTallSymbols[i] = targetSymbol._dynamicHeightTallSymbols[i];
			}
		}
		
		return newData;
	}

	public SymbolSpriteData GetRandomSubstituteSprite()
	{
		// Picks uniformly among low symbols, or returns null when there are none.
		if (_subSprites.Count > 0)
		{
			int idx = UnityEngine.Random.Range(0, _subSprites.Count);
			return _subSprites[idx];
		}
		return null;
	}

	public SymbolSpriteData GetSpriteIdForSymbolId(SymbolValue symbolId)
	{
		// None may be absent from the map and then yields null; any other unknown value throws
		// KeyNotFoundException.
		if (symbolId == SymbolValue.None)
		{
			if (_spriteIds.ContainsKey(SymbolValue.None))
			{
				return _spriteIds[symbolId];
			}
			return null;
		}
		
		return _spriteIds[symbolId];
	}

	public void SetupSymbolCollectionForLanding(int reelId, SymbolValue symbolIdToLandOn, int symbolsToPass)
	{
	}
	
	public SymbolValue GetCurrentSymbolId(int reelId)
	{
		return SymbolValue.Hi_Bonus;
	}

	public SymbolValue GetNextSymbolId(int reelId)
	{
		return SymbolValue.Hi_Bonus;
	}

	public SymbolSpriteData GetNextSymbolSpriteId(int reelId)
	{
		// An override set by AddSymbolOverride takes priority over drawing from the reel's bag.
		if (_reelOverrideSymbol[reelId] != SymbolValue.None)
		{
			return GetSpriteIdForSymbolId(_reelOverrideSymbol[reelId]);
		}

		return GetSpriteIdForSymbolId(_shuffleBags[reelId].Next());
	}

	public SymbolSpriteData GetNextSpinningSymbolSpriteId(int reelId)
	{
		// Draws from the separate spinning bags, so symbols shown while spinning do not use up the
		// final-board bags.
		return GetSpriteIdForSymbolId(_shuffleBagsSpinning[reelId].Next());
	}

	public void AddSymbolOverride(int reelId, SymbolValue sv)
	{
		_reelOverrideSymbol[reelId] = sv;
	}

	/// <summary>
	/// Type bands come from enum order: Low is up to Low7, Mid is above Low7 up to Hi_Wild, Hi is
	/// above Hi_Wild. This loops until the bag yields a matching symbol, so a bag with none of that
	/// type never returns.
	/// </summary>
	public SymbolValue GetRandomSymbolIdOfType(int reelId, SymbolType symbolTypeOverride)
	{
		SymbolValue sv = SymbolValue.None;

		bool foundSymbolType = false;
		while (!foundSymbolType)
		{
			sv = _shuffleBags[reelId].Next();
			switch (symbolTypeOverride)
			{
				case SymbolType.Low:
					if (sv <= SymbolValue.Low7) 
					{
						foundSymbolType = true;
					}
					break;
				case SymbolType.Mid:
					if (sv > SymbolValue.Low7 && sv <= SymbolValue.Hi_Wild)
					{
						foundSymbolType = true;
					}
					break;
				case SymbolType.Hi:
					if (sv > SymbolValue.Hi_Wild)
					{
						foundSymbolType = true;
					}
					break;
			}
		}

		return sv;
	}

	/// <summary>
	/// Keeps _boardSymbols in step with a single-cell change. For example, if a row holding Low3
	/// (count 2) becomes Hi_Wild, Low3 drops to 1 and Hi_Wild gains 1. Writing the same value
	/// leaves the counts unchanged, and None is never counted.
	/// </summary>
	public void ReplaceExistingSymbolValueInFinalBoard(int reelId, int row, SymbolSpriteData data) 
	{
		SymbolValue existingValue = _finalBoard[reelId][row]._symbolValue;
		if (existingValue != SymbolValue.None && data._symbolValue != existingValue)
		{
			_boardSymbols[existingValue]--;

			// The count is clamped at zero; the error is logged only when no simulator is running.
			if (_boardSymbols[existingValue] < 0)
			{
				_boardSymbols[existingValue] = 0;
				if (!_slotMachine._simulatorAnyRunning)
				{
					FC.Debug.LogError("SymbolCollectionManager error!  Board symbol has been reduced below zero: " + existingValue);		
				}
			}
		}

		_finalBoard[reelId][row] = data;
		_reelSymbols[reelId][row] = data._symbolValue;

		if (data._symbolValue != SymbolValue.None && data._symbolValue != existingValue)
		{
			_boardSymbols[data._symbolValue]++;
		}
	}

	/// <summary>
	/// Writes into the next unfilled row, at index _reelSymbols[reelId].Count, by changing that
	/// row's existing object in place. Calls per reel must therefore not exceed its visible rows.
	/// </summary>
	public SymbolValue GetRandomSymbolIdForFinalBoard(int reelId, SymbolValue symbolValueOverride)
	{
		// static override
		_finalBoard[reelId][_reelSymbols[reelId].Count]._symbolValue = symbolValueOverride;
		_reelSymbols[reelId].Add(symbolValueOverride); // sets this board to have used up this symbol, so the next one cannot be the same
		
		_boardSymbols[symbolValueOverride]++;

		return symbolValueOverride; 
	}

	/// <summary>
	/// Draws by rejection. A bonus or scatter is redrawn if the board already has three of it or
	/// this reel already holds one. A bag that can only yield rejected values never returns.
	/// </summary>
	public SymbolValue GetRandomSymbolIdForFinalBoard(int reelId, bool notFinal = false)
	{
		SymbolValue sv = SymbolValue.None;
		bool goodScatter = false;

		while (goodScatter == false)
		{
			sv = _shuffleBags[reelId].Next();
			if (sv == SymbolValue.Hi_Bonus || sv == SymbolValue.Hi_Scatter)
			{
				if (_boardSymbols[sv] >= 3)
				{
					continue;
				}

				if (_reelSymbols[reelId].Contains(sv))
				{
					continue;
				}
			}

			goodScatter = true;
		}

		// With notFinal set, the draw is returned without being written to the board or counted.
		if (notFinal)
		{
			return sv;
		}
		
		return GetRandomSymbolIdForFinalBoard(reelId, sv);
	}

	/// <summary>
	/// Builds one reel's weighted bag from column reelId of each symbol's weight array. Unknown
	/// symbols and weights of zero or less are skipped, and the bag is appended to the final or
	/// spinning list depending on finalSymbols.
	/// </summary>
	public void LoadNewSymbolCollectionFromReelsData(UnityRandom rnd, Dictionary<SymbolValue, int[]> data, int reelId, bool finalSymbols = true)
	{
		ShuffleBagCollection<SymbolValue> symbols = new ShuffleBagCollection<SymbolValue>(rnd._rand);
		foreach (var kvp in data)
		{
			SymbolValue symbolValue = kvp.Key;
			
			if (!_symbolDict.ContainsKey(symbolValue)) continue;
			
			int weight = kvp.Value[reelId];
			if (weight > 0)
			{
				symbols.Add(symbolValue, weight);
			}
		}

		if (finalSymbols)
		{
			_shuffleBags.Add(symbols);
		}
		else
		{
			_shuffleBagsSpinning.Add(symbols);
		}
	}
	

	/// <summary>
	/// Get the precise reel index that will make someSymbol appear on the screen
	/// Currently this function doesn't accomodate for resolver-provided symbolOnStart and symbolOnStartPosition
	/// Might get dangerous depending on how the resolver is configured
	/// </summary>
	/// <returns>The precise reelIndex that will make the given symbol (or SymbolValue.None if not provided) appear at given position (or -1 for random position) on reel</returns>
	private int GetStartReelPosition(UnityRandom rand, int reelId, SymbolValue symbolOnStart, int symbolOnStartPosition)
	{
		// Scans every strip index. Each is shifted back by the visible rows plus the extra top
		// rows and wrapped. For example, with length 20, 3 visible rows and 1 extra top row,
		// offset 0 checks strip index 16. A normal match returns the offset minus a random or
		// given row, wrapped. A tall-symbol match counts only at its last segment (height - 1) and
		// returns the offset unchanged. With no match, it logs and returns 0.
		List<SymbolValue> reelStrip = _ordered._symbols[reelId];
		int reelStripLength = reelStrip.Count;

		int startIndex = 0;
		if (symbolOnStart == SymbolValue.None)
		{
			return startIndex;
		}

		bool gotStart = false;
		ReelsConfig.Reel reelConfig = _slotMachineModel._reelsConfig._Reels[reelId];
		int symbolStart = 0;


		for (int offsetedStartIndex = startIndex, end = startIndex + reelStripLength; offsetedStartIndex < end; offsetedStartIndex++)
		{
			symbolStart = offsetedStartIndex - reelConfig._NumSymbolsVisible - reelConfig._ExtraSymbolsTop;
			symbolStart %= reelStripLength;
			if (symbolStart < 0)
			{
				symbolStart += reelStripLength;
			}

			bool tallSymbolCheck = true;
			bool symbolMatch = reelStrip[symbolStart] == symbolOnStart;
			bool checkEqualTo = true;

			if (symbolMatch)
			{
				int rowPos = _ordered._tallPositions[reelId][symbolStart];

				if (rowPos != -1)
				{
					checkEqualTo = false;
					tallSymbolCheck = rowPos == _slotMachineModel._themeConfig._tallSymbolHeight - 1;
				}
			}

			if (symbolMatch && tallSymbolCheck)
			{
				gotStart = true;

				// got the start index for the symbol, adjust the index so symbol appears at provided row position
				symbolStart = offsetedStartIndex;
				if (checkEqualTo)
				{
					int reelPosForward = (int)rand.Range(0, reelConfig._NumSymbolsVisible - 1);
					if (symbolOnStartPosition != -1)
					{
						reelPosForward = symbolOnStartPosition;
					}
					
					symbolStart -= reelPosForward;
					symbolStart %= reelStripLength;
					if (symbolStart < 0)
					{
						symbolStart += reelStripLength;
					}
				}

				break;
			}
		}
		
		if (gotStart)
		{
			return symbolStart;
		}
		FC.Debug.LogErrorFormat("GetStartReelPosition: can't find symbol {0} in reel id {1}", symbolOnStart, reelId);
		
		return 0;
	}

	/// <summary>
	/// "free" selects the free-spin strip, which may be null. Otherwise the first named reel with
	/// that name is used, and any other name falls back to the normal strip.
	/// </summary>
	private OrderedReels GetConfig(string reelType)
	{
		if (reelType == "free")
		{
			return _orderedFreeSpins;
		}

		OrderedReels namedReel = _namedReels.Find((OrderedReels a) => { return a._reelName == reelType; });
		if (namedReel != null)
		{
			return namedReel;
		}

		return _ordered;
	}

	public int GetNumWeightings(int reelId, string reelType)
	{
		OrderedReels reels = GetConfig(reelType);
		// A missing strip reports 0 weightings instead of throwing.
		return reels == null ? 0 : reels._weightsShuffleBags[reelId].Size;
	}

	public SymbolValue GetSymbolAt(int reelId, int pos, string reelType)
	{
		OrderedReels reels = GetConfig(reelType);
		return reels == null ? SymbolValue.None : reels._symbols[reelId][pos];
	}

	public int GetReelPosition(int reelid)
	{
		OrderedReels r = GetReelsConfig();
		return r._spinningPositions[reelid];
	}

	/// <summary>
	/// Loads one reel: the normal strip and its start position, then the free-spin and named
	/// strips. The null checks only log, and execution continues either way.
	/// </summary>
	public void LoadSymbolCollectionFromSlotDesignerReelData(
		UnityRandom rnd,
		SlotMachineSpinResolverModel spinResolver,
		int reelId, 
		int tallSymbolHeight,
		SymbolValue symbolOnStart = SymbolValue.None, 
		int symbolOnStartPosition = -1,
		List<SymbolValue> ignoredSymbols = null)
	{
		if(spinResolver == null)
		{
			FC.Debug.LogError("Bad data input.");
		}
		if(rnd == null)
		{
			FC.Debug.LogError("Random not initialized.");
		}

		
		if (_ordered == null)
		{
			_ordered = new OrderedReels(_slotMachineModel, "normal");
		}

		_ordered.SetSymbols(reelId, spinResolver._reelsOrder[reelId], tallSymbolHeight, spinResolver._reelsOrderWeights[reelId], ignoredSymbols);
		
		int startReelIndex = 0;
		if (symbolOnStart != SymbolValue.None)
		{
			startReelIndex = GetStartReelPosition(rnd, reelId, symbolOnStart, symbolOnStartPosition);
		}

		// The normal strip starts at 0 unless a start symbol was requested; secondary strips start
		// at random positions.
		_ordered.SetPosition(reelId, startReelIndex);

		SetupSecondaryReels("free", ref _orderedFreeSpins, spinResolver._reelsOrderFreeSpins[reelId], spinResolver._reelsOrderFreeSpinsWeights[reelId], reelId, tallSymbolHeight, rnd, ignoredSymbols);
		foreach (var nr in spinResolver._namedReels)
		{
			// Existing named reels are updated in place; a new one is appended only if
			// SetupSecondaryReels created it. Because namedReels is a local, an empty order for
			// one reel nulls only the local and leaves an already listed reel in _namedReels.
			OrderedReels namedReels = _namedReels.Find((OrderedReels r) => { return r._reelName == nr._name; });
			bool added = namedReels != null;
			SetupSecondaryReels(nr._name, ref namedReels, nr._reelsOrder[reelId], nr._reelsWeights[reelId], reelId, tallSymbolHeight, rnd, ignoredSymbols);
			if (namedReels != null && !added)
			{
				_namedReels.Add(namedReels);
			}
			else if (!added)
			{
				FC.Debug.LogError("** not adding " + nr._name);
			}
		}
	}

	/// <summary>
	/// Creates the strip on first use, loads this reel's symbols and weights and picks a random
	/// start. Empty data sets the reference to null; for the free-spin field, that clears the whole
	/// free-spin strip.
	/// </summary>
	private void SetupSecondaryReels(string reelName, ref OrderedReels orderdReels, List<SymbolValue> data, List<int> dataWeights, int reelId, int tallSymbolHeight, UnityRandom rnd, List<SymbolValue> ignoredSymbols)
	{
		if ((data != null) && (data.Count > 0))
		{
			if (orderdReels == null)
			{
				orderdReels = new OrderedReels(_slotMachineModel, reelName);
			}
			
			orderdReels.SetSymbols(reelId, data, tallSymbolHeight, dataWeights, ignoredSymbols);
			// there won't be a weight tune for reels randomStart, because it's entirely unnecessary at this point
			int randomStartPosition = (int)rnd.Range(0, data.Count - 1);
			orderdReels.SetPosition(reelId, randomStartPosition);
		}
		else
		{
			orderdReels = null; // okay .. lets make sure this data is null since the new resolver data has no data.
		}
	}

	public void SaveReelPositions()
	{
		OrderedReels r = GetReelsConfig();
		List<int> positions = r._spinningPositions;
		int i = 0;
		// Copies only as many entries as both lists have.
		for(int count = positions.Count, countSave = _lastFinalBoardPositions.Count; i < count && i < countSave; i++)
		{
			_lastFinalBoardPositions[i] = positions[i];
		}
	}

	public void AdvanceConfigSymbolDifference(int reelId, int diff)
	{
		OrderedReels config = GetReelsConfig();
		config.AdvanceNumeric(reelId, diff);
	}

	/// <summary>
	/// Advances the active strip one symbol (or back one), resolves special symbols and returns the
	/// shared template from _spriteIds. The tall and strip-position fields written here therefore
	/// stay on that template for later callers.
	/// </summary>
	public SymbolSpriteData GetNextSymbolSpriteIdSlotDesigner(int reelId, bool backwards = false)
	{
		OrderedReels config = GetReelsConfig();
		OrderedReels.SymbolData sd = config.Advance(reelId, _slotMachineModel, backwards);
		sd._value = CheckForSpecialSymbol(sd._value);
		SymbolSpriteData spriteId = GetSpriteIdForSymbolId(sd._value);

		if (spriteId != null)
		{
			spriteId._tallSymbolPosition = sd._tallPosition;
			spriteId._reelStripPosition = sd._reelStripPosition;
			if (sd._tallHeight > 0)
			{
				spriteId._tallSymbolHeight = sd._tallHeight;
			}
		}
		else
		{
			FC.Debug.LogError("Something bad for " + sd._value);
		}

		return spriteId;
	}

	public void RerollReel(int reelId, bool forceNew)
	{
		int randomPosition = -1;
		int lastPos = _lastFinalBoardPositions[reelId];
		// With forceNew, redraws until the position differs from the last one, so the strip needs
		// at least two possible positions.
		do 
		{
			randomPosition = GetRandomPosition(GetReelsConfig(), reelId);
		} 
		while (forceNew && lastPos == randomPosition);

		SetReelPositionAndGenerateFinalBoardSymbols(reelId, randomPosition);
	}

	public void SetReelPositionAndGenerateFinalBoardSymbols(int reelId, int position)
	{
		_lastFinalBoardPositions[reelId] = position;
		// Uses the replacing mode, so board counts are adjusted cell by cell instead of appended.
		SetupFinalBoard(reelId, position, GetReelsConfig(), true);
	}

	/// <summary>
	/// Evaluates arbitrary reel indexes on a separate board, leaving _finalBoard, _reelSymbols and
	/// _boardSymbols untouched.
	/// </summary>
	public SpinResultSummary GetSpinResultSummaryForIndexes(List<int> indexes, out SymbolSpriteData[][] board)
	{
		board = GetBoardFromIndexes(indexes);

		List<PaylineResult> resultPaylines = _slotMachineModel.GetSpinResults(board);

		return _slotMachineModel.GetSpinResultSummary(resultPaylines, board);
	}

	private SymbolSpriteData[][] GetBoardFromIndexes(List<int> indexes)
	{
		if (OnBeforeBoardGeneration != null)
		{
			OnBeforeBoardGeneration(null, BoardGenerationPhase.MidOutcome);
		}

		SymbolSpriteData[][] result = new SymbolSpriteData[indexes.Count][];

		OrderedReels reelsConfig = GetReelsConfig();
		
		for (int i = 0, c = indexes.Count; i < c; i++)
		{
			result[i] = SetupFinalBoard(i, indexes[i], reelsConfig, false, true);
		}

		if (OnAfterBoardGeneration != null)
		{
			OnAfterBoardGeneration(result, BoardGenerationPhase.MidOutcome);
		}

		return result;
	}

	/// <summary>
	/// Reads visible rows plus extra top rows from the strip at this position, plus one extra
	/// bottom symbol through the ref argument. It then writes in one of three ways: replacing cells
	/// with count upkeep, returning a detached column, or appending to the live board. Strip order
	/// is reversed into rows: with 3 visible rows and 1 extra top row, entries 0, 1, 2 go to rows
	/// 2, 1, 0 and entry 3 becomes extra top 0.
	/// </summary>
	private SymbolSpriteData[] SetupFinalBoard(int reelId, int randomPosition, OrderedReels config, bool replacing = false, bool returnBoard = false)
	{

		ReelsConfig.Reel reel = _slotMachineModel._reelsConfig._Reels[reelId];
		int extraTop = reel._ExtraSymbolsTop;


		// With variable-height tall symbols, tall positions are recomputed from the strip index at
		// the top of the window, (position + extraTop) wrapped by strip length.
		if (_slotMachineModel._themeConfig._variableHeightTallSymbols == true)
		{
			// calculating from the top
			config.UpdateTallPositions(reelId, 3, (randomPosition + extraTop) % config.SymbolsCount(reelId), 3, _slotMachineModel._themeConfig._ignoredTallSymbols);
		}

		SymbolSpriteData[] boardData = null;

		int numSymbols = reel._NumSymbolsVisible;
		SymbolSpriteData extraSymbolBottom = new SymbolSpriteData(SymbolValue.None);
		List<SymbolSpriteData> spritesData = config.GetSymbolsAtPosition(randomPosition, reelId, numSymbols + extraTop, ref extraSymbolBottom);


		for (int i = 0; i < spritesData.Count; i++)
		{
			spritesData[i]._symbolValue = CheckForSpecialSymbol(spritesData[i]._symbolValue);
			spritesData[i] = PutSpriteInfoIntoSymbolData(spritesData[i]);
		}

		extraSymbolBottom._symbolValue = CheckForSpecialSymbol(extraSymbolBottom._symbolValue);
		extraSymbolBottom = PutSpriteInfoIntoSymbolData(extraSymbolBottom);

		if (returnBoard)
		{
			boardData = new SymbolSpriteData[numSymbols];
		}

		for (int rowPos = 0; rowPos < numSymbols; rowPos++)
		{
			int rowId = numSymbols - rowPos - 1;

			if (replacing)
			{
				// Replacing is basically calling ReplaceExistingSymbolValueInFinalBoard for all symbols
				ReplaceExistingSymbolValueInFinalBoard(reelId, rowId, spritesData[rowPos]);
			}
			else if (returnBoard)
			{
				boardData[rowId] = spritesData[rowPos];
			}
			else
			{
				// Appends to _reelSymbols and increments counts, so this path expects the reel to
				// have been cleared by NewSpin first.
				_finalBoard[reelId][rowId] = spritesData[rowPos];
				_reelSymbols[reelId].Add(spritesData[rowPos]._symbolValue); // sets this board to have used up this symbol, so the next one cannot be the same

				_boardSymbols[spritesData[rowPos]._symbolValue]++;
			}
		}

		// Extra top and bottom symbols are set for the live board, including when replacing, and
		// always at bottom index 0, so each reel needs at least one extra bottom slot.
		if (!returnBoard)
		{
			// figure out the top and bottom symbols.
			for (int i = 0; i < extraTop; i++)
			{
				_extraTopSymbols[reelId][i] = spritesData[spritesData.Count - extraTop + i];
			}

			// these are one off from the above, so the top is always 0 and the bottom is always n
			_extraBottomSymbols[reelId][0] = extraSymbolBottom;
		}

		return boardData;
	}

	// called from slotmachine
	public void GenerateFinalBoardSymbols()
	{
		// One entry per reel, -1 meaning no forced stop; OnBeforeBoardGeneration handlers may
		// overwrite entries.
		var forcedPositions = new List<int>();
		for (int i = 0, c = _slotMachineModel._reelsConfig._NumReels; i < c; i++ )
		{
			forcedPositions.Add(-1);
		}
		if (OnBeforeBoardGeneration != null)
		{
			OnBeforeBoardGeneration(forcedPositions, BoardGenerationPhase.Final);
		}

		for (int i = 0, c = _slotMachineModel._reelsConfig._NumReels; i < c; i++ )
		{
			GenerateFinalBoardSymbols(i, forcedPositions[i]);
		}

		if (OnAfterBoardGeneration != null)
		{
			OnAfterBoardGeneration(_finalBoard, BoardGenerationPhase.Final);
		}
	}

	/// <summary>
	/// The position comes from the forced value, else the predefined index sequence, else a random
	/// draw. Replay, reel-edit mode without a forced value, or a locked reel without a forced value
	/// then switch to the last position, unless that is -1. Otherwise the new position is recorded
	/// for later replays.
	/// </summary>
	public void GenerateFinalBoardSymbols(int reelId, int forcedPosition = -1)
	{
		OrderedReels config = GetReelsConfig();

		int randomPosition;
		if (forcedPosition != -1)
		{
			randomPosition = forcedPosition;
		}
		else if (PredefinedReelIndexController.UseReelIndexes)
		{
			randomPosition = PredefinedReelIndexController.GetNextSetOfReelIndexes(config._symbols[reelId].Count, reelId);
		}
		else
		{
			randomPosition = GetRandomPosition(config, reelId);
		}

		// _replaying alone is enough, so during a replay the last position wins even over a forced
		// position.
		if (_replaying || 
		    (_slotMachine._editReelMode && forcedPosition == -1) || // attempting to set an exact forcedPosition on editor wants all reels to advance
		    (forcedPosition == -1 && _lockedReels[reelId])) // reel is locked always forces it to it's previous position
		{
			if (_lastFinalBoardPositions[reelId] != -1)
			{
				randomPosition = _lastFinalBoardPositions[reelId];
			}
		}
		else
		{
			_lastFinalBoardPositions[reelId] = randomPosition;
		}

		SetupFinalBoard(reelId, randomPosition, config);
	}

	/// <summary>
	/// Special values are passed to the model to resolve. If the result is still special or None,
	/// it becomes Low7, so a special value is not returned from here.
	/// </summary>
	private SymbolValue CheckForSpecialSymbol(SymbolValue value)
	{
		if (value == SymbolValue.Hi_Special1 ||
			value == SymbolValue.Hi_Special2 ||
			value == SymbolValue.Hi_Special3 ||
			value == SymbolValue.Hi_Special4)
		{
			_slotMachineModel.HandleSpecialSymbol(ref value);
			
			if (value == SymbolValue.Hi_Special4 ||
			    value == SymbolValue.Hi_Special3 ||
			    value == SymbolValue.Hi_Special1 ||
			    value == SymbolValue.Hi_Special2 ||
			    value == SymbolValue.None)
			{
				value = SymbolValue.Low7;
			}
		}

		return value;
	}

	/// <summary>
	/// The special named reel comes first (and may be null), then the free-spin strip while free
	/// spinning with a non-zero count and a loaded strip, then the normal strip.
	/// </summary>
	public OrderedReels GetReelsConfig()
	{
		if (_useSpecialReels == true)
		{
			OrderedReels namedReels = _namedReels.Find((OrderedReels r) => { return r._reelName == _specialReelsName; });
			return namedReels;
		}
		else if (_slotMachineModel._isFreeSpinningOrWonFreeSpins && _slotMachineModel._freeSpinCnt != 0 && _orderedFreeSpins != null)
		{
			return _orderedFreeSpins;
		}

		return _ordered;
	}

	public int GetCurrentReelIndex(int reelId)
	{
		return GetReelsConfig()._spinningPositions[reelId];
	}

	public int GetReelLength(int reelId)
	{
		return GetReelsConfig()._symbols[reelId].Count;
	}

	// This would be the starting point for reel index
	private int GetRandomPosition(OrderedReels config, int reelId)
	{
		// Weighted strips draw a start index from their bag; unweighted strips draw uniformly over
		// the strip length with the secure generator.
		if (config._useWeights)
		{
			return config._weightsShuffleBags[reelId].Next(); 
		}
		else
		{
			return (int)_brain._secureRnd.Range(0, config.SymbolsCount(reelId));
		}
	}

	public void SetReelPos(int reelId, int pos, bool checkBlank = true)
	{
		OrderedReels config = GetReelsConfig();
		// The blank-symbol check only warns; the position is set regardless.
		if (checkBlank && config.WouldPutBlankSymbolsTogether(reelId, pos))
		{
			FC.Debug.LogWarning("BIG PROBLEM WITH CUTTING! BLANK SYMBOLS ARE TOGETHER ON REEL ID: " + reelId);
		}
		config.SetPosition(reelId, pos);
	}

	// used for spin cutting when reel is spinning.  forces the pos to be the new position based off spintime
	// overridePos is used for spintime generated by timeSpinning
	public bool SetOrderedReelPos(int reelId, int spinTime, bool blankSymbols = false, int overridePos = -1)
	{
		OrderedReels r = GetReelsConfig();

		int count = r.SymbolsCount(reelId);
		int pos = overridePos >= 0 ? overridePos : _lastFinalBoardPositions[reelId];
		pos += spinTime;

		if (count > 0)
		{
			while (pos >= count)
			{
				pos -= count;
			}
			while (pos < 0)
			{
				pos += count;
			}

			if (blankSymbols && r.WouldPutBlankSymbolsTogether(reelId, pos))
			{
				FC.Debug.LogError("BIG PROBLEM WITH CUTTING! BLANK SYMBOLS ARE TOGETHER!");
			}

			r.SetPosition(reelId, pos);
		}
		else
		{
			FC.Debug.LogError(string.Format("Not setting ordered reel pos because symbols count is messed up! reelid: {0} count: {1}", reelId, count));
		}

		// returns whether this reel has met it's stop at or its stop at after function is called.
		return false;
	}

	public int NumFinalBoardSymbols(SymbolValue symbol)
	{
		// Values not in the symbol set count as 0 instead of throwing.
		if (!_boardSymbols.ContainsKey(symbol))
		{
			return 0;
		}
		return _boardSymbols[symbol];
	}

	/// <summary>
	/// True only when every row of reelId holds the symbol. A reel with no rows counts as covered,
	/// and a reelId outside the board returns false.
	/// </summary>
	public bool BoardReelIsCoveredWithSymbol(SymbolSpriteData[][] board, int reelId, SymbolValue symbol)
	{
		for (int i = 0; i < board.Length; i++)
		{
			if (i != reelId)
				continue;

			for (int j = 0; j < board[i].Length; j++)
			{
				SymbolValue currentSymbol = board[i][j]._symbolValue;

				if (currentSymbol != symbol)
				{
					return false;
				}
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Counts rows of the reel matching any listed value, so a value listed twice counts each of
	/// its rows twice. It uses the given board when provided, else _finalBoard.
	/// </summary>
	public int NumSymbolOnFinalReel(int reelId, SymbolValue[] symbols, SymbolSpriteData[][] boardOverride = null)
	{
		int count = 0;
		SymbolSpriteData[][] board = boardOverride != null ? boardOverride : _finalBoard;

		for (int i = 0; i < board.Length; i++)
		{
			if (i != reelId)
				continue;

			for (int j = 0; j < board[i].Length; j++)
			{
				for (int m = 0, c = symbols.Length; m < c; m++ )
				{
					SymbolValue curSymbol = symbols[m];
					if (curSymbol == board[i][j]._symbolValue)
					{
						count++;
					}
				}
			}
		}

		return count;
	}
}
