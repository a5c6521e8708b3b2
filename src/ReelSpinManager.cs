/*
 * Plans and drives the spin animation of every reel in a slot machine, given reel stop positions
 * that are already decided. When a machine loads, OnSlotMachineLoad takes the theme's ReelSpinList
 * and builds the per-movement configuration table. For each spin, SetupSpin picks a
 * ReelSpinSequence by checking board, win and free-spin conditions. CreateReelSpinInfo then
 * expands that sequence into a timed list of ReelSpinInfo blocks per reel. Spin starts the reels,
 * and Update consumes each reel's block list frame by frame until all lists are empty. QuickStop
 * can replace the remaining blocks partway through, and CheckMidSpinOutcomes can reject sequences
 * whose intermediate stops would show a better board than the real result.
 */
using URandom;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// MonoBehaviour that owns the per-reel spin plans in _reelSpinInfos and the shared _spinning flag.
/// It expects SetReels to supply the reel controllers before SetupSpin, because planning reads reel
/// lengths and final indexes from them.
/// </summary>
[RequireComponent(typeof(ReelSpinAudioAssistant))]
public class ReelSpinManager : MonoBehaviour
{
    /// <summary>
    /// Selects where GetReelSpinSequence takes the next sequence from. Disabled and
    /// UseModeFromGameSettings have no case there, so they fall through to _defaultSpin.
    /// </summary>
    public enum ReelSpinManagerMode
    {
        Disabled = 0,
        UseGlobalTestSequences,
        UseDefaultTestSequence,
        UseModeFromGameSettings,
        UseNewListTech,
    };

    #region fields


    /// <summary>
    /// Voice-over effects indexed in step with the two _scatterCount slots.
    /// </summary>
    private readonly ReelSpinSFX[] _scatterSfx = new ReelSpinSFX[2] { ReelSpinSFX.VOOneMore, ReelSpinSFX.VOTwoMore };
    /// <summary>
    /// Two per-spin counters passed by reference to ReelSpinInfo.PlaySFX so it can track landings
    /// across reels. SetupSpin resets both to zero.
    /// </summary>
    private int[] _scatterCount = new int[2] { 0, 0 };
    /// <summary>
    /// Time of the last landing sound, shared with PlaySFX by reference. SetupSpin resets it to -1
    /// for each spin.
    /// </summary>
    private float _lastLandingSoundTime = -1;
    /// <summary>
    /// Symbols that disqualify an intermediate stop in a hardcore mid-spin check when they appear
    /// on a reel whose position differs from its final one.
    /// </summary>
    private readonly SymbolValue[] _powerfulSymbols = new SymbolValue[4] { SymbolValue.Mid7, SymbolValue.Hi_Wild, SymbolValue.Hi_Scatter, SymbolValue.Hi_Bonus };

    /// <summary>
    /// Source list for _movementConfigDict. Only the first entry per movement is used, and later
    /// duplicates are logged and skipped.
    /// </summary>
    public List<ReelSpinMovementConfiguration> _movementConfigs;

    /// <summary>
    /// Quick-stop fallbacks, used when the theme's ReelSpinList leaves its own quick-stop sequences
    /// null.
    /// </summary>
    public ReelSpinSequence _defaultQuickStopReelSequence;
    public ReelSpinSequence _defaultQuickStopReelSequenceFreeSpins;

    public ReelSpinSequence _defaultQuickStopReelSequenceSpecialSpins;
    public ReelSpinList _defaultReelSpinList;

    /// <summary>
    /// Quick-stop sequences in effect for the loaded machine. Start seeds the normal and free-spin
    /// ones from the defaults, and OnSlotMachineLoad replaces all three.
    /// </summary>
    private ReelSpinSequence _quickStopReelSequence;
    private ReelSpinSequence _quickStopReelSequenceFreeSpins;
    private ReelSpinSequence _quickStopReelSequenceSpecialSpins;

    /// <summary>
    /// Last-resort sequence returned by GetReelSpinSequence and used by CreateReelSpinInfo when a
    /// plan comes out with no reel lists.
    /// </summary>
    public ReelSpinSequence _defaultSpin;

    /// <summary>
    /// Scanned in list order by UseGlobalTestSequences mode. The first entry whose conditions pass
    /// wins.
    /// </summary>
    public List<ReelSpinSequence> _globalTestSequences;
    public ReelSpinSequence _defaultTestSequence;
    public ReelSpinManagerMode _reelSpinManagerMode;
    public ReelSpinConditionBlockContainer _simulatorConditions;

    /// <summary>
    /// Active ReelSpinList, either from the theme config or from the GameSettings or inspector
    /// fallbacks.
    /// </summary>
    public ReelSpinList _reelSpinList { get; set; }
    public ReelController[] _reels { get; set; }
    /// <summary>
    /// One list of pending blocks per reel. The head of each list is the block currently playing,
    /// and blocks are removed as they finish.
    /// </summary>
    public List<List<ReelSpinInfo>> _reelSpinInfos { get; set; }
    /// <summary>
    /// Built by BuildMovementConfigDict. GetDistanceToMove, ParseSpinBlocks and the filler step
    /// look movements up here and throw if a movement is missing.
    /// </summary>
    public Dictionary<ReelSpinMovement, ReelSpinMovementConfiguration> _movementConfigDict { get; set; }

    /// <summary>
    /// True while any reel still has pending blocks. Spin sets it, and CheckEndOfSpin clears it
    /// once every list is empty.
    /// </summary>
    private bool _spinning;
    private bool _forcedReelPos;

    [Header("Sam test shit")]
    public bool _reelSpinResultsWriterLogging;
    public bool _useSameRand;

    /// <summary>
    /// Random source behind GetRandomPercent. The shuffle bags and percent-chance rolls in this
    /// class read Brain's generators directly.
    /// </summary>
    private UnityRandom _rand;

    /// <summary>
    /// Maps a VFX configuration to its theme replacement. It is rebuilt on each machine load and
    /// consulted in ActivateVfx.
    /// </summary>
    private Dictionary<ReelSpinVFXConfiguration, ReelSpinVFXConfiguration> _vfxOverrides;

    /// <summary>
    /// First ReelSpinManager to run Start claims this, and later instances leave it unchanged.
    /// </summary>
    public static ReelSpinManager instance;

    private List<ReelSpinSequence> _sequences = new List<ReelSpinSequence>();

    /// <summary>
    /// Scratch buffer for the per-spin log line. It is emptied after each use so it can be reused.
    /// </summary>
    private StringBuilder _sb = new StringBuilder();

    #endregion

    private List<FCSoundClip> _customScatterLandSounds;
    private List<FCSoundClip> _customBonusLandSounds;
    private List<FCSoundClip> _customWildLandSounds;

    public event System.Action OnReelSpinManagerSetUpForMachine;
    public event System.Action OnQuickStop;

    private SlotMachineModel _slotMachineModel;
    private SymbolCollectionManagerModel _symbolCollectionManagerModel;
    private int _numReels;
    public string _currentReelSpinStatsName { get; set; }
    /// <summary>
    /// Sequence chosen by the latest SetupSpin, passed to PlaySFX as blocks start.
    /// </summary>
    private ReelSpinSequence _currentSequence { get; set; }
    /// <summary>
    /// Same as _currentSequence but only updated outside free spins, so free-spin sequences do not
    /// overwrite it.
    /// </summary>
    private ReelSpinSequence _currentSequenceForStats { get; set; }
    /// <summary>
    /// Counts bounce-stop blocks that have started. Quick stop is refused once it equals the reel
    /// count; see CheckDisableQuickStop.
    /// </summary>
    private int _bounceStopCounter = 0;

    // maintained settings for global test sequences
    private Dictionary<ReelSpinMovement, ReelSpinMovementConfiguration> _movementConfigDictCopy;

    /// <summary>
    /// Running totals fed by AddSimulatorInfo. Every win adds to _currentWin and to exactly one of
    /// the scatter or normal totals.
    /// </summary>
    private double _currentWin;
    private double _scatterAmount;
    private double _normalWinAmount;

    public int _dynamicTuningManagerSimMin = 2;
    public int _dynamicTuningManagerSimMax = 20;
    public int _dynamicTuningManagerSimRuns = 100;

    public bool _midSpinLogging;
    [HideInInspector]
    public double _noSequenceFound = 0;
    [HideInInspector]
    public double _noSequenceFoundNoRatio = 0;

    [HideInInspector]
    public bool _useReelSpinResultsWriter = false;
    public bool _runDynamicTuningSimulation;

    /// <summary>
    /// When true, CheckSingleCondition converts condition symbol values through the ReelSpinList
    /// even if _useOverride is off. SetupSpin sets it per spin.
    /// </summary>
    private bool _forceOverride = false;
    public ReelSpinResultsWriter.ReelSpinResults _currentSpinResult;

    public ReelSpinAudioAssistant _audio { get; private set; }

    /// <summary>
    /// Resets the stats name and caches the required audio assistant. The RequireComponent
    /// attribute normally guarantees the assistant exists, but a missing one is still logged.
    /// </summary>
    void Awake()
    {
        _currentReelSpinStatsName = string.Empty;

        _audio = GetComponent<ReelSpinAudioAssistant>();

        if (_audio == null)
        {
            ZENLANIX.Debug.LogError("ReelSpinAudioAssistant is required");
        }
    }

    /// <summary>
    /// Claims the singleton and, unless the mode is Disabled, prepares the random source, VFX
    /// override table and default quick stops before starting the wait-for-dependencies coroutine.
    /// With Disabled, none of this state is created.
    /// </summary>
    void Start()
    {
        if (ReelSpinManager.instance == null)
        {
            instance = this;
        }

        if (_reelSpinManagerMode == ReelSpinManagerMode.Disabled)
        {
            return;
        }

        _useSameRand = false;
        if (_useSameRand)
        {
            _rand = new UnityRandom(5);
        }
        else
        {
            _rand = Brain.instance._rnd;
        }



        _vfxOverrides = new Dictionary<ReelSpinVFXConfiguration, ReelSpinVFXConfiguration>();

        // Provisional quick stops until a machine load supplies theme-specific ones. The
        // special-spin quick stop stays null until then.
        _quickStopReelSequence = _defaultQuickStopReelSequence;
        _quickStopReelSequenceFreeSpins = _defaultQuickStopReelSequenceFreeSpins;

        StartCoroutine(Initialize());
    }

    /// <summary>
    /// Builds the movement-to-configuration table from _movementConfigs, letting a theme override
    /// replace an entry with the same movement. For example, an override for Normal replaces the
    /// base Normal config, while a second base Normal entry is only logged. Overrides whose
    /// movement has no base entry are never added. Each chosen config has ResetSpeed called before
    /// it is stored.
    /// </summary>
    public void BuildMovementConfigDict(ReelSpinMovementConfiguration[] movementConfigOverrides)
    {
        _movementConfigDict = new Dictionary<ReelSpinMovement, ReelSpinMovementConfiguration>();

        for (int i = 0; i < _movementConfigs.Count; ++i)
        {
            if (!_movementConfigDict.ContainsKey(_movementConfigs[i]._movement))
            {
                ReelSpinMovementConfiguration config = _movementConfigs[i];

                // A null or empty override array leaves every base configuration in place.
                if (movementConfigOverrides != null && movementConfigOverrides.Length > 0)
                {
                    for (int j = 0; j < movementConfigOverrides.Length; ++j)
                    {
                        if (movementConfigOverrides[j]._movement == _movementConfigs[i]._movement)
                        {
                            config = movementConfigOverrides[j];
                            break;
                        }
                    }
                }

                // Speed is reset on every build so values changed during earlier spins do not
                // carry over into a new machine.
                config.ResetSpeed();
                _movementConfigDict.Add(config._movement, config);
            }
            else
            {
                ZENLANIX.Debug.LogError("Extra movement configuration found for movement type: " + _movementConfigs[i]._movement);
            }
        }
    }

    /// <summary>
    /// Coroutine that polls every 0.2 seconds until the audio player, its global audio, the slot
    /// machine and its model all exist. Only then does it subscribe to machine loads and wire the
    /// audio hooks. OnSlotMachineLoad therefore cannot fire before these references are ready.
    /// </summary>
    private IEnumerator Initialize()
    {
        while (AudioPlayer.instance == null || AudioPlayer.instance._globalAudio == null || SlotMachine.instance == null || SlotMachine.instance._model == null)
        {
            yield return new WaitForSeconds(0.2f);
        }

        SlotMachine.instance.OnLoad += OnSlotMachineLoad;

        _audio.SetupSoundDict();

        // Static hooks on ReelSpinInfo route audio-source registration through this manager's
        // assistant, so every ReelSpinInfo shares this one assistant.
        ReelSpinInfo.AddAudioSource = _audio.AddAudioSource;
        ReelSpinInfo.RemoveAudioSource = _audio.RemoveAudioSource;
    }

    // for bonus!!
    public void SetCustomLandingSounds(List<FCSoundClip> scatter, List<FCSoundClip> bonus, List<FCSoundClip> wild)
    {
        _customScatterLandSounds = scatter;
        _customBonusLandSounds = bonus;
        _customWildLandSounds = wild;
    }

    /// <summary>
    /// Applies a newly loaded theme. It resolves the ReelSpinList, rebuilds movement configs and
    /// quick-stop sequences, refreshes VFX overrides and the results writer, loads the VO pack and
    /// sound table, and then raises OnReelSpinManagerSetUpForMachine. Everything after the list
    /// lookup reads _reelSpinList, so the fallback chain must leave it set.
    /// </summary>
    private void OnSlotMachineLoad(SlotMachineThemeConfig themeConfig)
    {
        _reelSpinList = themeConfig._reelSpinList;
        _numReels = themeConfig._reelsConfig._NumReels;

        if(_reelSpinList == null)
        {
            // Fallback order: theme list, then the GameSettings default, then this component's
            // inspector default.
            _reelSpinList = GameSettings.instance._defaultReelSpinList ?? _defaultReelSpinList;           // hack for bonus machines
            if(_reelSpinList == null)
            {
                ZENLANIX.Debug.LogError("ERROR! NO REEL SPIN LIST SET FOR THEME!");
            }
        }

        // Theme overrides come from the reels config, so a machine can retune individual movements
        // without changing the shared list.
        BuildMovementConfigDict(themeConfig._reelsConfig._OverrideMovementConfigs);
        _slotMachineModel = SlotMachine.instance._model;
        _symbolCollectionManagerModel = SlotMachine.instance._model._symbolCollectionManagerModel;

        // Each quick-stop variant falls back independently to its default when the list leaves it
        // null.
        _quickStopReelSequence = _reelSpinList._quickStop ?? _defaultQuickStopReelSequence;
        _quickStopReelSequenceFreeSpins = _reelSpinList._quickStopFreeSpins ?? _defaultQuickStopReelSequenceFreeSpins;
        _quickStopReelSequenceSpecialSpins = _reelSpinList._quickStopSpecialSpins ?? _defaultQuickStopReelSequenceSpecialSpins;

        // Cleared first so overrides from a previously loaded machine do not leak into this one.
        _vfxOverrides.Clear();
        var vfxOverrides = _reelSpinList._vfxOverrides;
        if (vfxOverrides != null)
        {
            for (int i = 0, count = vfxOverrides.Length; i < count; ++i)
            {
                ReelSpinList.VfxOverride vfxOverride = vfxOverrides[i];
                if (vfxOverride._oldVfx == null || vfxOverride._newVfx == null)
                {
                    ZENLANIX.Debug.LogError("ReelSpinManager: Null Vfx found in Vfx Override List");
                }
                else
                {
                    // Dictionary.Add throws if two overrides name the same old VFX.
                    _vfxOverrides.Add(vfxOverride._oldVfx, vfxOverride._newVfx);
                }
            }
        }

        // Any writer from an earlier machine is destroyed before a new one may be created, so at
        // most one writer exists at a time.
        if (ReelSpinResultsWriter.instance != null)
        {
            Destroy(ReelSpinResultsWriter.instance);
            ReelSpinResultsWriter.instance = null;
        }
        // this setting is to log all results!
        if (_reelSpinResultsWriterLogging)
        {
            if (_reelSpinList._reelSpinResultsWriter != null)
            {
                Instantiate(_reelSpinList._reelSpinResultsWriter);
            }
            else
            {
                ZENLANIX.Debug.LogError("Reel spin results writer logging set to true but no reel spin results writer linked into reel spin list!"); 
            }
        }

        // The theme's VO pack becomes the global one before the sound table is rebuilt, so the
        // rebuilt table reflects it.
        AudioPlayer.instance._globalVo = AudioPlayer.instance._globalAudio.GetVoPack(themeConfig._voPack);

        _audio.SetupSoundDict();

        // Raised only after all per-machine state is rebuilt, so subscribers can rely on it.
        if (OnReelSpinManagerSetUpForMachine != null)
        {
            OnReelSpinManagerSetUpForMachine();
        }
    }

    /// <summary>
    /// Whole symbols a block passes in the given time, rounded to nearest. For example, speed 12
    /// over 0.5 s gives 6. Negative speeds give negative counts, and blocks that do not pass
    /// symbols count as 0.
    /// </summary>
    private int GetSymbolsToPass(ReelSpinInfo info, float time)
    {
        if (!info.DoesPassSymbols())
        {
            return 0;
        }

        return Mathf.RoundToInt(info._speed * time);
    }

    /// <summary>
    /// Total of unfinished time across a reel's pending blocks. For example, blocks of 1.0 s (0.4
    /// elapsed) and 0.5 s (none elapsed) give 1.1.
    /// </summary>
    private float InfosTimeRemaining(List<ReelSpinInfo> infos)
    {
        float sum = 0;
        for (int i = 0, count = infos.Count; i < count; ++i)
        {
            sum += (infos[i]._totalTime - infos[i]._elapsedTime);
        }
        return sum;
    }

    /// <summary>
    /// False once every reel has begun a bounce-stop block, meaning the reels are already landing.
    /// </summary>
    public bool CanQuickStop()
    {
        return _bounceStopCounter != _reels.Length;
    }

    /// <summary>
    /// Swaps the unfinished part of slow reels for the quick-stop sequence. The free-spin variant
    /// is used when free spins are in progress or won and the previous free-spin count is positive,
    /// and the special-spin variant overrides both when special spinning. Returns true, stops all
    /// SFX and raises OnQuickStop only if at least one reel was changed.
    /// </summary>
    public bool QuickStop()
    {
        if (!CanQuickStop())
        {
            return false;
        }
        ReelSpinSequence sequence = (SlotMachine.instance._prevNumFreeSpins > 0 && SlotMachine.instance._isFreeSpinningOrWonFreeSpins) ? _quickStopReelSequenceFreeSpins : _quickStopReelSequence;

        // special spins use their own quick stop sequence
        if (SlotMachine.instance.IsSpecialSpinning() && _quickStopReelSequenceSpecialSpins != null)
        {
            sequence = _quickStopReelSequenceSpecialSpins;
        }

        var info = CreateReelSpinInfo(sequence);
        // Reel 0's quick-stop length is the yardstick for every reel.
        float timeRemaining = InfosTimeRemaining(info._fullInfoLists[0]);
        ZENLANIX.Debug.Log("RSM: Quick stopping!");
        bool isQuickStopping = false;
        for (int i = 0; i < _reelSpinInfos.Count; ++i)
        {
            if (_reelSpinInfos[i] != null && _reelSpinInfos[i].Count > 0)
            {
                ReelSpinInfo spinInfo = _reelSpinInfos[i][0];
                float spinInfoTimeRemaing = InfosTimeRemaining(_reelSpinInfos[i]);
                // Reels that will finish sooner than the quick stop are left alone. For example,
                // with a 1.0 s quick stop, a reel with 3.2 s left is replaced but one with 0.6 s
                // left is not.
                if (spinInfoTimeRemaing < timeRemaining)
                {
                    continue;
                }
                List<ReelSpinInfo> newInfoList = new List<ReelSpinInfo>();
                // The current block is kept and told to quick-stop, but the rest of this reel's
                // plan is discarded.
                spinInfo.DoQuickStop();
                // A reel whose only pending block does not pass symbols keeps that single block
                // and gets no quick-stop blocks.
                if (_reelSpinInfos[i].Count == 1 && !spinInfo.DoesPassSymbols())
                {
                    continue;
                }
                newInfoList.Add(spinInfo);
                // Appended blocks are flagged as quick-stop blocks so later processing can
                // distinguish them from normal ones.
                for (int j = 0; j < info._fullInfoLists[i].Count; ++j)
                {
                    ReelSpinInfo quickStopInfo = info._fullInfoLists[i][j];
                    quickStopInfo._quickStop = true;
                    newInfoList.Add(quickStopInfo);
                }

                _reelSpinInfos[i] = newInfoList;
                isQuickStopping = true;
            }
        }

        if (isQuickStopping)
        {
            _audio.StopAllSfx();
            if (OnQuickStop != null)
            {
                OnQuickStop();
            }
        }
        return isQuickStopping;
    }

    /// <summary>
    /// Always returns true. A Disabled mode is only reported as an error.
    /// </summary>
    public bool Enabled()
    {
        if (_reelSpinManagerMode == ReelSpinManagerMode.Disabled)
        {
            ZENLANIX.Debug.LogError("RSM is set to disabled BUT YOU CAN'T DO THAT ANYMORE");
        }
        return true;
    }

    /// <summary>
    /// Runs once when a block first becomes active on a reel. The bounce-stop bookkeeping runs
    /// before the block's sounds and then its VFX.
    /// </summary>
    private void ActivateReelSpinBlock(ReelSpinInfo info, ReelController reel, int index)
    {
        CheckDisableQuickStop(info);
        if (info._sfx != null && info._sfx.Count > 0)
        {
            info.PlaySFX(index, _reelSpinList, _currentSequence, ref _scatterCount, ref _lastLandingSoundTime);
        }
        ActivateVfx(info, reel);
    }

    /// <summary>
    /// Sends a block's VFX to reels. Each configuration is first swapped for its theme override.
    /// Configurations that carry per-reel VFX hand entry j to reel j: entries for this reel join
    /// this reel's list, and entries for other reels are set on those reels straight away. The loop
    /// bound is taken before the loop, so appended per-reel entries are not themselves expanded. An
    /// empty list still calls SetReelVFX on the reel.
    /// </summary>
    private void ActivateVfx(ReelSpinInfo info, ReelController reel)
    {
        List<ReelSpinVFXConfiguration> vfx = new List<ReelSpinVFXConfiguration>();
        if (info._vfx != null)
        {
            for (int i = 0, count = info._vfx.Count; i < count; ++i)
            {
                vfx.Add(info._vfx[i]);
            }
        }

        var vfxConfigs = vfx;
        if (vfxConfigs != null && vfxConfigs.Count > 0)
        {
            // vfxConfigs is a fresh copy, so overrides written into it never alter the block's own
            // _vfx list.
            for (int i = 0, count = vfxConfigs.Count; i < count; ++i)
            {
                if (vfxConfigs[i] != null)
                {
                    if (_vfxOverrides.ContainsKey(vfxConfigs[i]))
                    {
                        vfxConfigs[i] = _vfxOverrides[vfxConfigs[i]];
                    }
                    if (vfxConfigs[i].HasReelVFX)
                    {
                        ReelSpinVFXConfiguration[] reelVfx = vfxConfigs[i]._reelVfx;
                        // A per-reel array longer than the reel count is rejected entirely and
                        // only logged.
                        if (_reels.Length < reelVfx.Length)
                        {
                            ZENLANIX.Debug.LogError("HUGE ERROR! NOT ENOUGH REELS FOR THIS REEL VFX BLOCK! " + vfxConfigs[i].name);
                        }
                        else
                        {
                            for (int j = 0, sum = reelVfx.Length; j < sum; ++j)
                            {
                                if (reelVfx[j] != null)
                                {
                                    if (_reels[j] == reel)
                                    {
                                        vfxConfigs.Add(reelVfx[j]);
                                    }
                                    else
                                    {
                                        var reelVfxList = new List<ReelSpinVFXConfiguration>();
                                        reelVfxList.Add(reelVfx[j]);
                                        _reels[j].SetReelVFX(reelVfxList);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Always called, even with an empty list.
        reel.SetReelVFX(vfxConfigs);
    }

    /// <summary>
    /// Advances one reel's plan by elapsedTime. Time is sliced so no slice moves more than a third
    /// of a symbol. When the head block finishes, the overrun time is carried into the next block
    /// through a recursive call. The recursive call passes checkForEndOfSpin as false so only the
    /// outermost call reports the reel stopping. Nothing happens for an empty list or non-positive
    /// time.
    /// </summary>
    private void UpdateReel(List<ReelSpinInfo> infoList, float elapsedTime, ReelController reel, int index, bool checkForEndOfSpin = true)
    {
        if (infoList.Count > 0 && elapsedTime > 0)
        {
            ReelSpinInfo spinInfo = infoList[0];

            // Locked reels do not animate. See the else branch for how their remaining blocks are
            // drained.
            if (!reel.IsLocked())
            {
                // The activation hook fires on the first update of each block, not when the plan
                // is built.
                if (!spinInfo._started)
                {
                    ActivateReelSpinBlock(spinInfo, reel, index);
                    spinInfo._started = true;
                }

                // Slice length is one third of the time per symbol. For example, at speed 30 the
                // slice is 1/90 s, so a 0.05 s frame runs as four slices of about 0.011 s and one
                // of about 0.006 s.
                float maxDeltaTime = spinInfo._speed == 0 ? 1f : 1f / Math.Abs(spinInfo._speed); // guard against zero speed
                maxDeltaTime /= 3f;
                float totalTimeChecked = 0;
                float distanceMoved = 0;
                while (totalTimeChecked < elapsedTime)
                {
                    float deltaTime = Mathf.Min(maxDeltaTime, elapsedTime - totalTimeChecked);
                    totalTimeChecked += deltaTime;

                    spinInfo._elapsedTime += deltaTime;

                    // Overrun example: a 0.3 s block at 0.29 s gets a 0.011 s slice. It is clamped
                    // to 0.3, and the 0.001 s overrun plus any unsliced frame time goes to the
                    // next block.
                    if (spinInfo._elapsedTime >= spinInfo._totalTime)
                    {
                        float leftOverTime = spinInfo._elapsedTime - spinInfo._totalTime;
                        leftOverTime += (elapsedTime - totalTimeChecked);
                        spinInfo._elapsedTime = spinInfo._totalTime;
                        totalTimeChecked = elapsedTime;
                        // Setting totalTimeChecked to elapsedTime ends the loop after this pass.
                        // The finished block still applies its last movement below, measured at
                        // its clamped end time, after the next block has had its leftover time.
                        infoList.Remove(spinInfo);

                        if (infoList.Count > 0)
                        {
                            ReelSpinInfo cutSpinInfo = infoList[0];
                            // A block marked _cut jumps the reel straight to its precomputed
                            // _setPos as it takes over.
                            if (cutSpinInfo._cut)
                            {
                                if (cutSpinInfo._setPos < 0)
                                {
                                    ZENLANIX.Debug.LogError("INFO'S SET POSITION IS NOT SET RIGHT! THIS IS A BIG PROBLEM!");
                                }

                                reel.SetPosition(cutSpinInfo._setPos);
                            }

                            // The recursion may itself finish the next block and recurse again, so
                            // a long frame can consume several short blocks.
                            UpdateReel(infoList, leftOverTime, reel, index, false);
                        }
                    }

                    // Mid-block cut: once elapsed time passes _cutTime, the reel snaps to _setPos.
                    // Zeroing _cutTime makes the snap happen only once.
                    if (spinInfo._cutTime > 0 && spinInfo._elapsedTime >= spinInfo._cutTime)
                    {
                        if (spinInfo._setPos < 0)
                        {
                            ZENLANIX.Debug.LogError("INFO'S SET POSITION IS NOT SET RIGHT! THIS IS A BIG PROBLEM!");
                        }

                        reel.SetPosition(spinInfo._setPos);
                        spinInfo._cutTime = 0;
                    }
                    // Distances are increments toward an absolute target, so the reel's total
                    // movement for a block matches the curve even when slice sizes vary.
                    float distanceToMove = GetDistanceToMove(spinInfo);
                    distanceMoved += distanceToMove;
                    spinInfo._elapsedDistance += distanceToMove;
                    if (distanceToMove != 0)
                    {
                        reel.Spin(distanceToMove);
                    }

                    // static reels don't move
                    if (spinInfo._speed == 0)
                    {
                        break;
                    }
                }
            }
            else if (checkForEndOfSpin)
            {
                // A locked reel drops its remaining blocks only after the reel to its left has
                // emptied its list. Locked reels therefore finish left to right, and their pending
                // VFX still fire.
                if (index == 0 || _reelSpinInfos[index - 1].Count == 0)
                {
                    for (int i = 0; i < infoList.Count; ++i)
                    {
                        ActivateVfx(infoList[i], reel);
                    }
                    infoList.Clear();
                }
            }

            // I moved the check end of spin to it's own call, but we need to check again when we're done. Hacky but works for now.
            if (checkForEndOfSpin && infoList.Count == 0)
            {
                reel.ReelHasStopped();
                CheckEndOfSpin();
            }
        }
    }

    /// <summary>
    /// Each started bounce-stop block moves the counter toward the reel count, which disables
    /// QuickStop. If a symbol-passing block starts after the counter has reached the reel count,
    /// the counter returns to 0 and quick stop becomes possible again.
    /// </summary>
    private void CheckDisableQuickStop(ReelSpinInfo info)
    {
        if (info._movement == ReelSpinMovement.BounceStop || info._movement == ReelSpinMovement.ReverseBounceStop)
        {
            _bounceStopCounter++;
        }
        if (!CanQuickStop() && info.DoesPassSymbols()) // we don't want outro's to reset bounce stop...
        {
            _bounceStopCounter = 0;
        }
    }

    /// <summary>
    /// Recomputes _spinning as "any reel list non-empty". Update stops driving the reels once it is
    /// false.
    /// </summary>
    private void CheckEndOfSpin()
    {
        _spinning = false;
        for (int i = 0; i < _reelSpinInfos.Count; ++i)
        {
            if (_reelSpinInfos[i].Count > 0)
            {
                _spinning = true;
                break;
            }
        }
    }

    /// <summary>
    /// Cap on the time one frame may advance the reels. Longer frames make the reels lag rather
    /// than jump.
    /// </summary>
    const float MAX_UPDATE_TIME = 0.05f;

    /// <summary>
    /// Each frame while spinning, every reel is advanced by the frame time, capped at
    /// MAX_UPDATE_TIME. For example, a 0.2 s hitch advances all reels by only 0.05 s. Reels are
    /// processed in index order, which the locked-reel drain in UpdateReel relies on.
    /// </summary>
    void Update()
    {
        if (_spinning)
        {
            for (int i = 0, count = _reelSpinInfos.Count; i < count; ++i)
            {
                UpdateReel(_reelSpinInfos[i], Mathf.Min(Time.deltaTime, MAX_UPDATE_TIME), _reels[i], i);
            }
        }
    }

    /// <summary>
    /// Returns the movement still owed for this slice: the block's target offset at its current
    /// elapsed time minus the distance already applied. For example, a Normal block at speed 20 and
    /// 0.5 s elapsed targets 10. With 9.6 already moved, it returns 0.4.
    /// </summary>
    private float GetDistanceToMove(ReelSpinInfo info)
    {
        // A block's own configuration wins over the shared table.
        ReelSpinMovementConfiguration movementConfig = info._config ?? _movementConfigDict[info._movement];
        float lastDistanceMoved = info._elapsedDistance;
        float percentComplete = info._elapsedTime / info._totalTime;
        float distance = 0;

        AnimationCurve animCurve = null;
        switch (info._movement)
        {
            case ReelSpinMovement.Rumble:
                if (percentComplete < 1)
                {
                    // Rumble offsets the block time by _speed and wraps it into one cycle, then
                    // scales the curve by _additionalParameter. For example, with a 0.2 s cycle,
                    // time 0.45 wraps to 0.05, giving curve(0.25).
                    float fixedTime = info._elapsedTime + info._speed;
                    while (fixedTime > movementConfig._timePerCycle)
                    {
                        fixedTime -= movementConfig._timePerCycle;
                    }

                    float lerp = fixedTime / movementConfig._timePerCycle;
                    return movementConfig._movementCurve.Evaluate(lerp) * movementConfig._additionalParameter - info._elapsedDistance;
                }
                else
                {
                    // When the rumble ends, the whole accumulated offset is undone so the reel
                    // returns to where it started.
                    return -lastDistanceMoved;
                }
            case ReelSpinMovement.Normal:
            case ReelSpinMovement.Reverse:
            case ReelSpinMovement.Sync:
            case ReelSpinMovement.ReverseSync:
                // Linear motion: target is speed times elapsed time. Direction comes from the sign
                // of _speed.
                distance = (info._speed * (info._elapsedTime)) - info._elapsedDistance;

                return distance;
            case ReelSpinMovement.BreatheUp:
            case ReelSpinMovement.BounceStop:
            case ReelSpinMovement.ReverseBounceStop:
                animCurve = movementConfig._movementCurve;
                // Bounce-type movements use the negated curve, so a positive speed moves the reel
                // against the curve's direction. Nudge below uses the curve as is.
                distance = (-animCurve.Evaluate(percentComplete) * info._speed) - info._elapsedDistance;

                return distance;
            case ReelSpinMovement.Nudge:
            case ReelSpinMovement.ReverseNudge:
                animCurve = movementConfig._movementCurve;
                distance = (animCurve.Evaluate(percentComplete) * info._speed) - info._elapsedDistance;

                return distance;
            case ReelSpinMovement.None:
                return 0;
            default:
                ZENLANIX.Debug.LogError("No reel spin movement found for: " + info._movement);
                return 0;
        }
    }

    /// <summary>
    /// Symbols passed from the start of the plan up to a given time. Whole blocks are added until
    /// the one containing the time, which is counted partially. For example, with blocks 1 s at
    /// speed 10 and 2 s at speed 20, time 2 gives 10 + 20 = 30.
    /// </summary>
    public int GetSymbolsFromStartAtTime(List<ReelSpinInfo> infoList, float time)
    {
        float currentTime = 0f;
        int symbols = 0;
        for (int i = 0, count = infoList.Count; i < count; ++i)
        {
            ReelSpinInfo info = infoList[i];
            if (currentTime + info._totalTime > time)
            {
                symbols += GetSymbolsToPass(info, (time - currentTime));
                return symbols;
            }
            symbols += GetSymbolsToPass(info, info._totalTime);
            currentTime += info._totalTime;
        }
        return symbols;
    }

    /// <summary>
    /// Symbols passed from a given time to the end of the plan. It walks blocks backwards, adding
    /// each block that lies entirely after the time and then the part of the straddling block. For
    /// example, with blocks 1 s at speed 10 and 2 s at speed 20 and time 2, the 2 s block starts at
    /// 1 &lt; 2, so it counts 20 × (3 - 2) = 20.
    /// </summary>
    public int GetSymbolsFromEndAtTime(List<ReelSpinInfo> infoList, float time)
    {
        float totalTime = 0;
        for (int i = 0, count = infoList.Count; i < count; ++i)
        {
            totalTime += infoList[i]._totalTime;
        }
        int symbols = 0;
        for (int i = infoList.Count - 1; i >= 0; --i)
        {
            ReelSpinInfo info = infoList[i];
            if (totalTime - info._totalTime < time)
            {
                symbols += GetSymbolsToPass(info, totalTime - time);
                return symbols;
            }
            // Whole blocks after the time exclude their cut time, matching the forward count in
            // DealWithCutting.
            symbols += GetSymbolsToPass(info, info._totalTime - info._cutTime);
            totalTime -= info._totalTime;
        }
        return symbols;
    }

    /// <summary>
    /// Reel index at a given time, found by stepping back from the final index by the symbols still
    /// to pass. For example, final index 5, 20 symbols still to pass and reel length 32 give 25.
    /// Index grows going backwards in time, so spinning forward lowers it.
    /// </summary>
    public int GetReelPositionAtTimeFromEnd(ReelController reel, List<ReelSpinInfo> infoList, float time)
    {
        int symbolsAwayFromLastPos = GetSymbolsFromEndAtTime(infoList, time);
        int lastIndex = reel.GetFinalReelIndex();

        int length = reel.GetLengthOfReel();
        int curIndex = lastIndex + symbolsAwayFromLastPos;

        return HelperMethods.Mod(curIndex, length);
    }

    /// <summary>
    /// Reel index at a given time, counted forward from the reel's current index. For example,
    /// current index 3, 10 symbols passed and length 32 give mod(-7, 32) = 25.
    /// </summary>
    public int GetReelPositionAtTimeFromStart(ReelController reel, List<ReelSpinInfo> infoList, float time)
    {
        int symbolsAwayFromLastPos = GetSymbolsFromStartAtTime(infoList, time);
        int lastIndex = reel.GetCurrentReelIndex();

        int length = reel.GetLengthOfReel();
        int curIndex = lastIndex - symbolsAwayFromLastPos;
        return HelperMethods.Mod(curIndex, length);
    }
    /// <summary>
    /// For each cutting block, precomputes the index to jump to so the reel still lands on the next
    /// pinned position, or on its final index if none follows. It then checks whether the approach
    /// to the cut has the wrong parity. If it does, the block is made one symbol faster and its cut
    /// happens one symbol later, so the jump lines up.
    /// </summary>
    public void DealWithCutting(ReelController reel, List<ReelSpinInfo> singleReelInfo, int index)
    {
        for (int i = 0; i < singleReelInfo.Count; ++i)
        {
            if (singleReelInfo[i]._cut || singleReelInfo[i]._cutTime > 0)
            {
                // first we must find how many symbols are passed after this block.
                int nextReelIndexPos = singleReelInfo.Count;
                // With no later pinned block, the target is the reel's final index and the
                // distance runs to the end of the list.
                int nextReelIndex = reel.GetFinalReelIndex();

                for (int j = i + 1; j < singleReelInfo.Count; ++j)
                {
                    if (singleReelInfo[j]._reelPos >= 0)
                    {
                        nextReelIndexPos = j;
                        nextReelIndex = singleReelInfo[j]._reelPos;
                        break;
                    }
                }

                int symbolsToTravel = 0;

                // get distance to next reel position!
                for (int j = i; j < nextReelIndexPos; ++j)
                {
                    // Cut time is excluded, so this counts only symbols passed after the jump.
                    symbolsToTravel += GetSymbolsToPass(singleReelInfo[j], singleReelInfo[j]._totalTime - singleReelInfo[j]._cutTime);
                }

                int reelLength = reel.GetLengthOfReel();

                int newPos = nextReelIndex + symbolsToTravel;

                int normalizedNewPos;

                normalizedNewPos = HelperMethods.Mod(newPos, reelLength);

                // Example: next pin at index 10, 4 symbols after the cut and length 32 give
                // _setPos 14.
                singleReelInfo[i]._setPos = normalizedNewPos;

                int curRelativePos = reel.GetCurrentReelIndex();

                // When this reel is already spinning, counting starts after its current block's
                // unfinished symbols.
                if (_reelSpinInfos != null && _reelSpinInfos.Count > index && _reelSpinInfos[index] != null && _reelSpinInfos[index].Count > 0)
                {
                    ReelSpinInfo nextInfo = _reelSpinInfos[index][0];
                    int offset = GetSymbolsToPass(nextInfo, nextInfo._totalTime - nextInfo._elapsedTime);

                    curRelativePos = HelperMethods.Mod(curRelativePos + offset, reelLength);
                }

                int prevCheckingIndex = 0;

                // Scans back to the earliest earlier block with a pinned position and starts
                // counting from there. Position 0 counts as a pin, as in the forward scan above.
                for (int j = i; j >= 0; --j)
                {
                    if (singleReelInfo[j]._reelPos >= 0)
                    {
                        prevCheckingIndex = j;
                        curRelativePos = singleReelInfo[j]._reelPos;
                    }
                }

                int relativeDistance = 0;
                for (int j = prevCheckingIndex; j <= i; ++j)
                {
                    if (j == i)
                    {
                        relativeDistance += GetSymbolsToPass(singleReelInfo[j], singleReelInfo[j]._cutTime);
                    }
                    else
                    {
                        relativeDistance += GetSymbolsToPass(singleReelInfo[j], singleReelInfo[j]._totalTime);
                    }
                }

                // Position the reel would reach at the moment of the cut if no jump happened.
                curRelativePos = HelperMethods.Mod(curRelativePos + relativeDistance, reelLength);

                bool cutInfo = false;

                // Parity test. For example, with 4 symbols to travel (even), position 7 before the
                // cut and next pin 10, the parities differ, so the block is adjusted. With 3
                // symbols (odd), it is adjusted when the parities match.
                if (symbolsToTravel % 2 == 0)
                {
                    if (curRelativePos % 2 != nextReelIndex % 2)
                    {
                        cutInfo = true;
                    }
                }
                else if (symbolsToTravel % 2 != 0)
                {
                    if (curRelativePos % 2 == nextReelIndex % 2)
                    {
                        cutInfo = true;
                    }
                }

                if (cutInfo)
                {
                    ReelSpinInfo infoToCut = singleReelInfo[i];
                    int overallSymbolcount = GetSymbolsToPass(infoToCut, infoToCut._totalTime);

                    int cutSymbols = Mathf.Abs(Mathf.RoundToInt(infoToCut._speed * infoToCut._cutTime));

                    // Adds one symbol to the block's total, away from zero. For example, 12
                    // symbols over 0.5 s (speed 24) becomes 13 / 0.5 = 26. A block passing 0
                    // symbols becomes -1.
                    infoToCut._speed = ((overallSymbolcount > 0 ? overallSymbolcount + 1 : overallSymbolcount - 1) / infoToCut._totalTime);

                    // The cut moves to the moment one more symbol has passed at the new speed. For
                    // example, a cut after 5 symbols becomes 6 / 26 ≈ 0.23 s. Clearing _cut stops
                    // the jump at block start in UpdateReel.
                    infoToCut._cutTime = Mathf.Abs((cutSymbols + 1) / infoToCut._speed);
                    infoToCut._cut = false;
                }
            }
        }
    }

    /// <summary>
    /// Appends one reel's blocks from a single-reel sequence to the container, advancing that
    /// reel's running time. Blocks whose conditions fail are skipped, and nested sequences are
    /// expanded in place and in order. Sync and Cascading blocks get speeds or durations computed
    /// from reel positions, so blocks parsed earlier for this reel must already be in place.
    /// </summary>
    private void ParseSpinBlocks(ReelSpinInfoContainer reelSpinInfoContainer, SingleReelSequence reelSequence, int reelId, Dictionary<string, float> cutTimes = null)
    {
        if (reelSequence != null && reelSequence._spinBlocks != null)
        {
            List<ReelSpinInfo> reelSpinInfo = reelSpinInfoContainer._fullInfoLists[reelId];
            float[] reelSpinTimes = reelSpinInfoContainer._reelSpinTimes;
            // randomly select subsequence if it's there!
            var originalSequence = reelSequence;
            // A multi-sequence draws one subsequence for this reel. A null draw falls back to the
            // multi-sequence itself.
            if (reelSequence._multiSequence)
            {
                reelSequence = reelSequence.GetRandomSubSequence();
                if (reelSequence == null)
                {
                    ZENLANIX.Debug.LogError("THIS SHOULD NEVER HAPPEN! NULL SUBSEQUENCE!");
                    reelSequence = originalSequence;
                }
            }
            var spinBlocks = reelSequence._spinBlocks;
            for (int blockIdx = 0; blockIdx < spinBlocks.Length; blockIdx++)
            {
                var spinBlock = spinBlocks[blockIdx];
                // No sequence is passed here, so any mid-spin-outcome condition on a block reaches
                // CheckMidSpinOutcomes with null, which logs and returns false.
                if (!AreConditionsMet(spinBlock._conditions, null, reelId))
                {
                    continue;
                }

                // Records this reel's running time at the block's start as a point
                // CheckMidSpinOutcomeCore should inspect.
                if (spinBlock._cancelSpinIfOutcomeHereIsBetter)
                {
                    reelSpinInfoContainer.AddTimeToCheck(reelSpinTimes[reelId]);
                }

                // The nested sequence is parsed before the block's own movement, so its blocks
                // come first on this reel.
                if (spinBlock._nestedSequence != null)
                {
                    ParseSpinBlocks(reelSpinInfoContainer, spinBlock._nestedSequence, reelId, cutTimes);
                }

                if (spinBlock._block == null)
                {
                    continue;
                }

                // BreatheUp blocks only play when GameSettings._isSega is set.
                if (!GameSettings.instance._isSega && spinBlock._block._movement == ReelSpinMovement.BreatheUp)
                {
                    continue;
                }

                ReelSpinBlock spinConfig = spinBlocks[blockIdx]._block;
                float customTime = -1;
                if (spinConfig._useThemeSpecificOverride && _reelSpinList._customMovementConfigs != null && _reelSpinList._customMovementConfigs.Length > 0)
                {
                    for (int i = 0, count = _reelSpinList._customMovementConfigs.Length; i < count; ++i)
                    {
                        customTime = _reelSpinList._customMovementConfigs[i]._time;
                    }
                }
                ReelSpinInfo reelInfo = new ReelSpinInfo(spinBlock, _movementConfigDict[spinConfig._movement], spinConfig._movement, customTime);

                //check if cut time is random.
                if (reelInfo.GetRandomCutTime())
                {
                    string id = reelSequence.name + spinConfig.name + reelId;
                    reelInfo.OverrideCutTime(id, reelId, reelSpinInfoContainer, cutTimes);
                }

                // This reel's running time now includes the block, so reelSpinTimes[reelId] is the
                // block's end time below.
                reelSpinTimes[reelId] += reelInfo._totalTime;

                if (reelInfo._movement == ReelSpinMovement.Sync || reelInfo._movement == ReelSpinMovement.ReverseSync)
                {
                    // _additionalParameter names the reel to sync with, counted from 1.
                    int syncToIndex = (int)reelInfo._config._additionalParameter - 1;
                    int syncFromPos = GetReelPositionAtTimeFromEnd(_reels[syncToIndex], reelSpinInfoContainer._fullInfoLists[syncToIndex], reelSpinTimes[reelId]);
                    int syncToPos = GetReelPositionAtTimeFromStart(_reels[reelId], reelSpinInfo, reelSpinTimes[reelId] - reelInfo._totalTime);

                    int reelLength = _reels[reelId].GetLengthOfReel();
                    int distanceToMove = 0;
                    if (reelInfo._movement == ReelSpinMovement.Sync)
                    {
                        distanceToMove = syncToPos - syncFromPos;
                    }
                    else if (reelInfo._movement == ReelSpinMovement.ReverseSync)
                    {
                        distanceToMove = syncFromPos - syncToPos;
                    }

                    // Distance is wrapped into [0, reelLength) before the speed search.
                    while (distanceToMove < 0)
                    {
                        distanceToMove += reelLength;
                    }
                    // Adds whole reel lengths until the speed beats the configured speed, so the
                    // reel lands on the same spot while looking fast. For example, distance 6,
                    // length 30, 0.5 s and config speed 40: 12 fails, then 72 is kept.
                    do
                    {
                        reelInfo._speed = distanceToMove / reelInfo._totalTime;
                        distanceToMove += reelLength;
                    } while (reelInfo._speed <= _movementConfigDict[reelInfo._movement].GetSpeed());
                    if (reelInfo._movement == ReelSpinMovement.ReverseSync)
                    {
                        // ReverseSync keeps the same magnitude but spins backwards.
                        reelInfo._speed = -reelInfo._speed;
                    }
                }

                // Cascading becomes a Normal block at the Normal config speed, lasting exactly
                // long enough to reach the final index. For example, 12 symbols at speed 24 last
                // 0.5 s. The reel's running time is corrected to match.
                if (reelInfo._movement == ReelSpinMovement.Cascading)
                {
                    int syncFromPos = GetReelPositionAtTimeFromStart(_reels[reelId], reelSpinInfo, reelSpinTimes[reelId] - reelInfo._totalTime);
                    int syncToPos = _reels[reelId].GetFinalReelIndex();
                    int reelLength = _reels[reelId].GetLengthOfReel();
                    int distance = syncFromPos - syncToPos;
                    while (distance < 0)
                    {
                        distance += reelLength;
                    }
                    reelInfo._movement = ReelSpinMovement.Normal;
                    ReelSpinMovementConfiguration prevSpinConfig = reelInfo._config ?? _movementConfigDict[ReelSpinMovement.Normal];
                    reelSpinTimes[reelId] -= reelInfo._totalTime;
                    reelInfo._totalTime = distance / prevSpinConfig.GetSpeed();
                    reelSpinTimes[reelId] += reelInfo._totalTime;
                    reelInfo._speed = prevSpinConfig.GetSpeed();
                }

                reelSpinInfo.Add(reelInfo);
            }
        }
        else
        {
            ZENLANIX.Debug.LogError("Warning! Null sequence!");
        }
    }

    /// <summary>
    /// For reel i, pads with the list's filler block up to longestTime and then appends the list's
    /// end sequence, when their conditions pass. It returns the reel's time before the end sequence
    /// if one was appended, otherwise its time after padding.
    /// </summary>
    private float AppendFillerAndEndSequence(ReelSpinInfoContainer reelSpinInfoContainer, int i, float longestTime)
    {
        float[] reelSpinTimes = reelSpinInfoContainer._reelSpinTimes;
        if (_reelSpinList._appendFiller != null)
        {
            // Only the filler's first spin block is used, with its duration overridden to the gap
            // to longestTime.
            var spinBlock = _reelSpinList._appendFiller._spinBlocks[0];
            var reelSpinBlock = _reelSpinList._appendFiller._spinBlocks[0]._block;
            if (AreConditionsMet(spinBlock._conditions, null, i))
            {
                ReelSpinInfo reelSpinInfo = new ReelSpinInfo(spinBlock, _movementConfigDict[reelSpinBlock._movement], reelSpinBlock._movement, longestTime - reelSpinTimes[i]);
                reelSpinTimes[i] += reelSpinInfo._totalTime;
                reelSpinInfoContainer._fullInfoLists[i].Add(reelSpinInfo);
            }
        }
        // The end sequence is gated by its first block's conditions. ParseSpinBlocks also checks
        // each block's conditions again.
        if (_reelSpinList._appendSequence != null && AreConditionsMet(_reelSpinList._appendSequence._spinBlocks[0]._conditions, null, i))
        {
            float previousTime = reelSpinTimes[i];
            ParseSpinBlocks(reelSpinInfoContainer, _reelSpinList._appendSequence, i, null);
            return previousTime;
        }
        else
        {
            return reelSpinTimes[i];
        }
    }

    /// <summary>
    /// Expands a sequence into a container of per-reel block lists and times. A base sequence is
    /// expanded first, into the same container. The pass reached through a base-sequence reference
    /// stops after padding; the outermost pass runs the append step, cutting and sound extension.
    /// When no container is given, a new one sized to the reel count is made.
    /// </summary>
    private ReelSpinInfoContainer CreateReelSpinInfo(ReelSpinSequence sequence, ReelSpinInfoContainer reelSpinInfoOverride = null, bool baseSequence = false)
    {
        var reelSpinInfoContainer = reelSpinInfoOverride ?? new ReelSpinInfoContainer(_reels.Length);
        List<List<ReelSpinInfo>> reelSpinInfo = reelSpinInfoContainer._fullInfoLists;
        float[] reelSpinTimes = reelSpinInfoContainer._reelSpinTimes;
        // Base-sequence blocks come first, and this sequence's blocks follow on the same reels.
        if (sequence._baseSequence != null)
        {
            reelSpinInfo = CreateReelSpinInfo(sequence._baseSequence, reelSpinInfoContainer, true)._fullInfoLists;
        }

        float longestTime = -1;
        int reelWithLongestTime = -1;
        // Reels beyond _numReels and null reel sequences add nothing. The reel with the longest
        // time is remembered, keeping the lower index on ties.
        for (int i = 0; i < _numReels; i++)
        {
            if (sequence._reelSequences[i] != null)
            {
                ParseSpinBlocks(reelSpinInfoContainer, sequence._reelSequences[i], i, sequence._cutTimes);

                if (reelSpinTimes[i] > longestTime)
                {
                    longestTime = reelSpinTimes[i];
                    reelWithLongestTime = i;
                }
            }
        }
        // Base pass: every reel is padded with a no-movement block up to the longest reel, so the
        // sequence that builds on it starts all reels at the same time.
        if (baseSequence)
        {
            for (int i = 0, count = sequence._reelSequences.Count; i < count; ++i)
            {
                ReelSpinInfo reelSpinInfo2 = new ReelSpinInfo(longestTime - reelSpinTimes[i]);
                reelSpinTimes[i] += reelSpinInfo2._totalTime;
                reelSpinInfo[i].Add(reelSpinInfo2);
            }
        }
        else if (sequence._canAppendSequences)
        {
            // The longest reel is processed first. Its time before its end sequence becomes the
            // padding target for every other reel, so all end sequences start together.
            longestTime = AppendFillerAndEndSequence(reelSpinInfoContainer, reelWithLongestTime, longestTime);

            for (int i = 0; i < _numReels; ++i)
            {
                if (i != reelWithLongestTime)
                {
                    AppendFillerAndEndSequence(reelSpinInfoContainer, i, longestTime);
                }
            }
        }

        // Cutting and sound extension run once, on the finished lists.
        if (!baseSequence)
        {
            for (int i = 0; i < reelSpinInfo.Count; ++i)
            {
                DealWithCutting(_reels[i], reelSpinInfo[i], i);
                _audio.PotentiallyExtendSounds(reelSpinInfo[i]);
            }

            // A container with no reel lists is replaced by a plan built from _defaultSpin.
            if (reelSpinInfoContainer._fullInfoLists.Count == 0)
            {
                reelSpinInfoContainer = CreateReelSpinInfo(_defaultSpin);
                ZENLANIX.Debug.LogError(string.Format("RSM: Spin {0} Empty Sequence List. Falling back on Spin {1}", sequence.gameObject.name, _defaultSpin.gameObject.name));
            }
        }

        return reelSpinInfoContainer;
    }

    /// <summary>
    /// Free-spin gate for one condition. Values not listed impose no restriction.
    /// </summary>
    private bool CheckFreeSpinCondition(ReelSpinFreeSpinEnum freeSpinType)
    {
        switch (freeSpinType)
        {
            case ReelSpinFreeSpinEnum.FreeSpinning:
                {
                    return SlotMachine.instance.IsFreeSpinning();
                }
            case ReelSpinFreeSpinEnum.NotFreeSpinning:
                {
                    return !SlotMachine.instance.IsFreeSpinning();
                }
            case ReelSpinFreeSpinEnum.WonFreeSpins:
                {
                    return SlotMachine.instance.WonFreeSpins();
                }
            case ReelSpinFreeSpinEnum.WonMoreFreeSpins:
                {
                    return SlotMachine.instance.WonMoreFreeSpins();
                }
            default: return true;
        }
    }

    /// <summary>
    /// Win-type gate for one condition. Unlisted win types impose no restriction.
    /// </summary>
    private bool CheckWinCondition(ReelSpinConditionBlock.ReelSpinCondition condition)
    {
        var winType = condition._winType;
        switch (winType)
        {
            case ReelSpinWinTypeEnum.Win:
                {
                    return SlotMachine.instance.WonAnything();
                }
            case ReelSpinWinTypeEnum.TwoOfAKind:
                {
                    return SlotMachine.instance.WonXInARow(2, true);
                }
            case ReelSpinWinTypeEnum.FourOfAKind:
                {
                    return SlotMachine.instance.WonXInARow(4, true);
                }
            case ReelSpinWinTypeEnum.FiveOfAKind:
                {
                    return SlotMachine.instance.WonXInARow(5, true);
                }
            case ReelSpinWinTypeEnum.ThreeOfAKind:
                {
                    return SlotMachine.instance.WonXInARow(3, true);
                }
            case ReelSpinWinTypeEnum.WinWithSymbol:
                {
                    // WinWithSymbol reads its symbol from _values[0]. CheckSingleCondition skips
                    // symbol counting for this win type, so those values are not also treated as
                    // board counts.
                    return SlotMachine.instance.WonWithSymbol(condition._values[0]);
                }
            case ReelSpinWinTypeEnum.WonBonusGame:
                {
                    return SlotMachine.instance.WonBonusGame();
                }
            case ReelSpinWinTypeEnum.DontWin:
                {
                    return !SlotMachine.instance.WonAnything();
                }
            case ReelSpinWinTypeEnum.WonFeature:
                {
                    return SlotMachine.instance.WonFeature();
                }
            case ReelSpinWinTypeEnum.BigWin:
                {
                    return SlotMachine.instance.WonBigWin(_reelSpinList._bigWinAmount);
                }
            default: return true;
        }
    }

    // returns false to quickstop!
    private bool CheckMidSpinOutcomeCore(ReelSpinSequence sequence, ReelSpinInfoContainer reelSpinInfoContainer, bool hardcore, out double payoutTotal)
    {
        // Compares the board at each recorded check time against the real final board. The check
        // times come from blocks with _cancelSpinIfOutcomeHereIsBetter. It returns false as soon
        // as any intermediate board matches or beats the final one, and also when no time yields a
        // usable board. payoutTotal stays -1 unless a hardcore check finds a positive payout below
        // a positive final payout; CheckMidSpinOutcomes uses that value to rank cut times.
        payoutTotal = -1;
        if (reelSpinInfoContainer._timesToCheck == null || reelSpinInfoContainer._timesToCheck.Count == 0)
        {
            ZENLANIX.Debug.LogError("Warning! No times to check even though we are supposed to check the entire sequence! " + sequence.name);
            return true;
        }

        List<float> reelSpinMechanicTimesToCheck = reelSpinInfoContainer._timesToCheck;
        List<int> finalReelPositions = new List<int>();

        // Final indexes are read once and reused for every check time.
        for (int i = 0; i < _reels.Length; ++i)
        {
            int endIndex = _reels[i].GetFinalReelIndex();
            finalReelPositions.Add(endIndex);
        }

        List<List<ReelSpinInfo>> infos = reelSpinInfoContainer._fullInfoLists;
        List<List<int>> reelPosForTimesToCheck = new List<List<int>>();

        List<SpinResultSummary> potentiallyBetterResults = new List<SpinResultSummary>();

        SymbolSpriteData[][] spriteData = null;

        for (int j = 0, timesCount = reelSpinMechanicTimesToCheck.Count; j < timesCount; ++j)
        {
            List<int> tempList = new List<int>();
            var badReels = new List<int>();
            var badReelsUsed = false;
            for (int i = 0, length = infos.Count; i < length; i++)
            {
                List<ReelSpinInfo> reelSpinInfo = infos[i];
                // Position of each reel at the check time, derived backwards from its final index.
                int reelPos = GetReelPositionAtTimeFromEnd(_reels[i], reelSpinInfo, reelSpinMechanicTimesToCheck[j]);
                int endIndex = finalReelPositions[i];
                if (reelPos != endIndex)
                {
                    badReels.Add(i);
                    badReelsUsed = true;
                }
                tempList.Add(reelPos);
            }
            // A time where every reel already sits on its final index shows the real result and is
            // ignored.
            if (!badReelsUsed)
            {
                continue;
            }
            reelPosForTimesToCheck.Add(tempList);
            SpinResultSummary currentResult = _symbolCollectionManagerModel.GetSpinResultSummaryForIndexes(tempList, out spriteData);

            // Hardcore mode discards boards where any reel that differs from its final index shows
            // a powerful symbol.
            if (hardcore)
            {
                bool bannedSymbols = false;
                foreach (int reelIndex in badReels)
                {
                    if (_symbolCollectionManagerModel.NumSymbolOnFinalReel(reelIndex, _powerfulSymbols, spriteData) > 0)
                    {
                        bannedSymbols = true;
                        break;
                    }
                }
                if (bannedSymbols)
                {
                    continue;
                }
            }

            potentiallyBetterResults.Add(currentResult);
            if (_midSpinLogging)
            {
                ZENLANIX.Debug.LogError("Check indexes: " + tempList[0] + " " + tempList[1] + " " + tempList[2] + " " + tempList[3] + " " + tempList[4] + " Total win: " + currentResult._totalPayout + " Free spins: " + currentResult._freeSpins);
            }
        }

        // Evaluated after the loop, so spriteData afterwards describes the final board.
        SpinResultSummary endResult = _symbolCollectionManagerModel.GetSpinResultSummaryForIndexes(finalReelPositions, out spriteData);

        // No candidate boards at all counts as a failure.
        if (potentiallyBetterResults.Count == 0)
        {
            return false;
        }

        if (_midSpinLogging)
        {
            ZENLANIX.Debug.LogError("Final indexes: " + finalReelPositions[0] + " " + finalReelPositions[1] + " " + finalReelPositions[2] + " " + finalReelPositions[3] + " " + finalReelPositions[4] + " Total win: " + endResult._totalPayout + " Free spins: " + endResult._freeSpins);
        }
        for (int i = 0, count = potentiallyBetterResults.Count; i < count; ++i)
        {
            SpinResultSummary midspinResult = potentiallyBetterResults[i];

            // A candidate with minigame plays equal to or above the final board's fails the
            // sequence.
            if (midspinResult._minigamePlays > 0)
            {
                if(midspinResult._minigamePlays >= endResult._minigamePlays)
                {
                    return false;
                }
            }

            // A candidate with any free spins fails if it has at least as many as the final board.
            // With fewer, it still fails if its first free-spin payline count is at least the
            // final board's.
            if (midspinResult._freeSpins > 0)
            {
                if (midspinResult._freeSpins >= endResult._freeSpins)
                {
                    return false;
                }
                else // this sequence is currently better, but maybe it's the same amount of free spins. In that case we want to make sure it's better by checking the number of paylines there are
                {
                    if (midspinResult._freeSpinsPaylines[0]._count >= endResult._freeSpinsPaylines[0]._count)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Payout comparison is only made when the final board has no free spins.
                if (endResult._freeSpins == 0)
                {
                    if (hardcore)
                    {
                        // Hardcore payout uses the expected total at the current bet rather than
                        // _totalPayout.
                        payoutTotal = midspinResult.GetExpectedTotalPayout(_slotMachineModel, _slotMachineModel.GetBetAmount(false));
                        if (payoutTotal > 0)
                        {
                            // Example: final payout 50 and candidate 20 keep payoutTotal at 20. A
                            // candidate of 60, or any positive candidate over a zero final payout,
                            // resets it to -1. Both cases fail the check.
                            if (endResult._totalPayout == 0 && payoutTotal > 0 || endResult._totalPayout > 0 && payoutTotal >= endResult._totalPayout)
                            {
                                // either payouts are equal or the real payout is better than this but soling lock prevented it
                                payoutTotal = -1;
                            }
                            return false;
                        }
                    }
                    else
                    {
                        // Non-hardcore fails when the candidate pays at least the final board, or
                        // pays anything when the final board pays nothing.
                        if((endResult._totalPayout > 0 && midspinResult._totalPayout >= endResult._totalPayout) ||
                            (endResult._totalPayout == 0 && midspinResult._totalPayout > 0))
                        {
                            return false;
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Stores each random cut's chosen time in the sequence's _cutTimes under its name, either the
    /// current or the lowest-payout time. Names already present are logged and left unchanged.
    /// </summary>
    private void SetCutTimes(List<RandomCutInfo> cutInfos, ReelSpinSequence sequence, bool useLowestCutTime = false)
    {
        for (int i = 0, count = cutInfos.Count; i < count; ++i)
        {
            if (!sequence._cutTimes.ContainsKey(cutInfos[i]._name))
            {
                sequence._cutTimes.Add(cutInfos[i]._name, useLowestCutTime ? cutInfos[i]._lowestPayoutCutTime : cutInfos[i]._currentCutTime);
            }
            else
            {
                ZENLANIX.Debug.LogError("THIS SHOULD NOT HAPPEN!");
            }
        }
    }

    /// <summary>
    /// Snapshots every cut's current time as its lowest-payout time.
    /// </summary>
    private void SetLowestPayoutCutTimes(List<RandomCutInfo> cutInfos)
    {
        for (int i = 0, count = cutInfos.Count; i < count; ++i)
        {
            cutInfos[i]._lowestPayoutCutTime = cutInfos[i]._currentCutTime;
        }
    }

    /// <summary>
    /// Decides whether a sequence may play without an intermediate stop beating the final board.
    /// Without random cuts, the first check decides. With random cuts, the sequence is rebuilt with
    /// the container reset while any RandomCutInfo reports more cuts. The search stops at the first
    /// passing combination. Otherwise it falls back to the combination with the lowest positive
    /// hardcore payout. The chosen cut times go into sequence._cutTimes, which later builds pass to
    /// ParseSpinBlocks.
    /// </summary>
    private bool CheckMidSpinOutcomes(ReelSpinSequence sequence, bool hardcore)
    {
        if (sequence == null)
        {
            ZENLANIX.Debug.LogError("Sequence is null in CheckSpinForMidSpinOutcomes!");
            return false;
        }

        ReelSpinInfoContainer reelSpinInfoContainer = CreateReelSpinInfo(sequence);

        // Stays -1 unless a hardcore check records a lower-paying board.
        double maxPayoutFound = -1;
        bool ret = CheckMidSpinOutcomeCore(sequence, reelSpinInfoContainer, hardcore, out maxPayoutFound);

        // Passing containers with no random cuts go straight to the final return.
        if (reelSpinInfoContainer._randomCutInfos != null && reelSpinInfoContainer._randomCutInfos.Count > 0)
        {
            double startingPayoutCheck = maxPayoutFound;
            sequence._cutTimes = new Dictionary<string, float>();
            List<RandomCutInfo> cutInfos = reelSpinInfoContainer._randomCutInfos;
            // Passing on the first build keeps that build's cut times.
            if (ret)
            { // we found some sort of sequence off the bat so we can bail out of here early, we just need to set the cut times!
                SetCutTimes(cutInfos, sequence);
                return true;
            }
            else
            {
                // reset lowest payout cut times...
                SetLowestPayoutCutTimes(cutInfos);
                // Repeats while any RandomCutInfo reports more cuts.
                bool cutsTimesStillValid = false;
                do
                {
                    cutsTimesStillValid = false;
                    for (int i = 0, count = cutInfos.Count; i < count; ++i)
                    {
                        if (cutInfos[i].HasMoreCuts())
                        {
                            cutsTimesStillValid = true;
                            break;
                        }
                    }
                    if (cutsTimesStillValid)
                    {
                        // Reset and rebuild into the same container, which keeps the cut
                        // bookkeeping across builds.
                        reelSpinInfoContainer.Reset(_reels.Length);
                        CreateReelSpinInfo(sequence, reelSpinInfoContainer);
                        ret = CheckMidSpinOutcomeCore(sequence, reelSpinInfoContainer, hardcore, out maxPayoutFound);
                        if (ret)
                        { // case, we found a check that is as good or better than we want to cut - we can bail out of here early, we just need to set the cut times!
                            SetCutTimes(cutInfos, sequence);
                            return true;
                        }
                        else
                        {
                            // A recorded payout lower than the best so far makes the current cuts
                            // the new fallback. For example, 20 then 12 keeps 12.
                            if (maxPayoutFound != -1)
                            {
                                if (startingPayoutCheck == -1 || maxPayoutFound < startingPayoutCheck)
                                {
                                    startingPayoutCheck = maxPayoutFound;
                                    // set lowest payout cut times to match current - whenever you find a new lowest payout
                                    SetLowestPayoutCutTimes(cutInfos);
                                }
                            }
                        }
                    }
                } while (cutsTimesStillValid);

                // case where none of our stops are good enough, we can cut to the lowest one though
                if (startingPayoutCheck > 0)
                {
                    // Falls back to the cuts that gave the lowest positive payout and accepts the
                    // sequence.
                    SetCutTimes(cutInfos, sequence, true);
                    return true;
                }
                else if (startingPayoutCheck == 0) // case, we're free spinning
                {
                    ZENLANIX.Debug.LogError("THIS SHOULD NOT HAPPEN");
                }
                else if (startingPayoutCheck == -1) // case, this sequence is fully locked out
                {
                    return false;
                }
            }
        }

        return ret;
    }
    /// <summary>
    /// Evaluates one condition. Each enabled check is ANDed in order: symbol counts, reels sharing
    /// a final index, free-spin state, win type, scatter trigger counts, random chance, mid-spin
    /// outcomes and scatter anticipation. Negate inverts the combined result. Once the result is
    /// false, the mid-spin and anticipation checks are skipped because of short-circuiting.
    /// </summary>
    public bool CheckSingleCondition(ReelSpinConditionBlock.ReelSpinCondition condition, ReelSpinSequence sequence = null, int reelId = -1)
    {
        bool meetsConditions = true;
        // Counts matching symbols on the final board: anywhere, on the given reel, or on the
        // listed reels (numbered from 1), summed over all values.
        if (condition._values != null && condition._values.Length > 0 && condition._winType != ReelSpinWinTypeEnum.WinWithSymbol)
        {
            int sum = 0;
            var mainModel = SlotMachine.instance._model._symbolCollectionManagerModel;
            var values = condition._values;
            // With an override in force, condition symbols are converted through the ReelSpinList
            // before counting.
            if (_reelSpinList._useOverride || _forceOverride)
            {
                values = _reelSpinList.GetConvertedSymbolValues(condition._values);
            }

            for (int i = 0; i < values.Length; ++i)
            {
                SymbolValue value = values[i];
                if (condition._anyReel)
                {
                    sum += mainModel.NumFinalBoardSymbols(value);
                }
                else if (condition._thisReel)
                {
                    if (reelId >= 0)
                    {
                        sum += mainModel.NumSymbolOnFinalReel(reelId, new SymbolValue[] { value }, null);
                    }
                    else
                    {
                        ZENLANIX.Debug.LogError("THIS REEL SPECIFIED AS CONDITION BUT THERE'S NO REEL ID TO CHECK!");
                    }
                }
                else if (condition._reelIds != null && condition._reelIds.Length > 0)
                {
                    for (int j = 0; j < condition._reelIds.Length; j++)
                    {
                        sum += mainModel.NumSymbolOnFinalReel(condition._reelIds[j] - 1, new SymbolValue[] { value }, null);
                    }
                }
            }

            // A bound of 0 means unbounded. For example, min 2 and max 0 pass for any sum of 2 or
            // more. Min 0 and max 0 always pass.
            bool passMin = (sum >= condition._min) || (condition._min == 0);
            bool passMax = (sum <= condition._max) || (condition._max == 0);
            bool passValue = passMin && passMax;
            meetsConditions = meetsConditions && passValue;
        }

        if (condition._reelsStopAtSamePlace)
        {
            if (condition._reelIds == null || condition._reelIds.Length == 0)
            {
                ZENLANIX.Debug.LogError("No reel ids specified but reels stop at same place IS specified!");
            }
            else
            {
                // Reel ids are counted from 1. Every listed reel must share the first one's final
                // index.
                int testId = condition._reelIds[0] - 1;
                int reelPos = _reels[testId].GetFinalReelIndex();
                for (int i = 1; i < condition._reelIds.Length; i++)
                {
                    testId = condition._reelIds[i] - 1;
                    meetsConditions = meetsConditions && (_reels[testId].GetFinalReelIndex() == reelPos);
                }
            }
        }

        meetsConditions = meetsConditions && CheckFreeSpinCondition(condition._freeSpinLogic);

        meetsConditions = meetsConditions && CheckWinCondition(condition);

        if (condition._numSpinsTriggerScatter > 0)
        {
            meetsConditions = meetsConditions && SlotMachine.instance._themeConfig._scatterWinCount == condition._numSpinsTriggerScatter;
        }


        if (condition._numSpinsTriggerScatterDuringFreeSpins > 0)
        {
            meetsConditions = meetsConditions && SlotMachine.instance._themeConfig._scatterWinCount == condition._numSpinsTriggerScatterDuringFreeSpins;
        }

        if (condition._percentChance > 0)
        {
            // The roll is drawn even when earlier checks already failed. Roll 0–9999 maps to
            // 0.00–99.99, so a _percentChance of 25 passes on rolls 0–2499, which is 25%.
            int roll = Brain.instance._secureRnd._rand.Next(0, 10000);
            float newRoll = roll / 100f;
            meetsConditions = meetsConditions && newRoll < condition._percentChance;
        }

        // Needs the sequence argument; callers passing none get false here.
        if (condition._cancelSpinBasedOnMidSpinOutcomes || condition._cancelSpinHardcore)
        {
            meetsConditions = meetsConditions && CheckMidSpinOutcomes(sequence, condition._cancelSpinHardcore);
        }

        if (condition._willFeatureAnticipate)
        {
            meetsConditions = meetsConditions && AreConditionsMet(_reelSpinList._scatterAnticipateConditions);
        }

        // Applied last, so negate flips the whole combined result.
        if (condition._negate)
        {
            meetsConditions = !meetsConditions;
        }

        return meetsConditions;
    }

    public bool AreConditionsForSequenceMet(ReelSpinSequence sequence)
    {
        return AreConditionsMet(sequence._conditions, sequence);
    }

    /// <summary>
    /// Every non-null block must pass for this to return true. A block either ANDs or ORs its
    /// conditions with short-circuit, and passes when that result differs from its _negate flag.
    /// For example, an OR block with no true condition and negate off fails. An empty condition
    /// array makes an AND block true and an OR block false. Null or empty input passes.
    /// </summary>
    public bool AreConditionsMet(ReelSpinConditionBlock[] conditions, ReelSpinSequence sequence = null, int reelId = -1)
    {
        if (conditions == null || conditions.Length == 0)
        {
            return true;
        }

        bool conditionsMet;

        for (int i = 0; i < conditions.Length; ++i)
        {
            if (conditions[i] == null)
            {
                continue;
            }

            ReelSpinConditionBlock conditionBlock = conditions[i];
            conditionsMet = !conditionBlock._or;
            for (int j = 0; j < conditionBlock._conditions.Length; ++j)
            {
                bool rawCondition = CheckSingleCondition(conditionBlock._conditions[j], sequence, reelId);

                if (conditionBlock._or)
                {
                    if (rawCondition)
                    {
                        conditionsMet = true;
                        break;
                    }
                }
                else
                {
                    if (!rawCondition)
                    {
                        conditionsMet = false;
                        break;
                    }
                }
            }

            if (conditionsMet == conditionBlock._negate)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A null sequence or null conditions are logged but still passed on unchanged.
    /// </summary>
    private bool IsSingleSequenceValid(ReelSpinSequence sequence)
    {
        if (sequence == null || sequence._conditions == null)
        {
            ZENLANIX.Debug.LogError("WUT");
        }
        return AreConditionsForSequenceMet(sequence);
    }

    /// <summary>
    /// Uniform value from 0 to 0.9999 in steps of 0.0001. Comparing with "&lt;" means a percent of
    /// 1 always passes and 0 never does.
    /// </summary>
    public double GetRandomPercent()
    {
        return _rand._rand.Next(0, 10000) / 10000d;
    }

    /// <summary>
    /// Draws from the list in shuffle-bag order and returns the first single sequence whose
    /// conditions pass. A multi-sequence whose own conditions pass ends the search with whatever
    /// its subsequences yield, including null. Returns null when the draws find nothing.
    /// </summary>
    private ReelSpinSequence GetRandomSubSequence(List<ReelSpinSequence> sequences)
    {
        var bag = new URandom.ShuffleBagCollection<int>(Brain.instance._rnd._rand);

        int size = sequences.Count;
        for (int i = 0; i < size; ++i)
        {
            bag.Add(i);
        }
        for (int i = 0; i < size; ++i)
        {
            int idx = bag.Next();
            var sequence = sequences[idx];
            if (sequence._multiSequence)
            {
                if (AreConditionsMet(sequences[idx]._conditions))
                {
                    return GetRandomSubSequence(sequences[idx]._subSequences);
                }
            }
            else if (IsSingleSequenceValid(sequence))
            {
                return sequence;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a weighted bag of valid sequences from the list and draws one. Multi-sequences are
    /// replaced by a drawn subsequence, which takes the parent's stats name and type. If nothing
    /// qualifies, it returns _normalSpinNoSuspense when lastCall is set, otherwise null.
    /// </summary>
    private ReelSpinSequence GetReelSpinSequenceFromList(List<ReelSpinSequenceWithProbability> weightedList, bool ignoreWinRatios = true, double ratio = 0, bool lastCall = true)
    {
        _sequences = new List<ReelSpinSequence>();
        var rand = new ShuffleBagCollection<ReelSpinSequence>(Brain.instance._rnd._rand);

        for (int i = 0, count = weightedList.Count; i < count; ++i)
        {
            ReelSpinSequenceWithProbability info = weightedList[i];
            // Entries with probability below 1 are excluded. Weights are truncated to int, so 2.9
            // weighs as 2.
            if (info.probability < 1)
            {
                continue;
            }

            // Win-ratio bounds are exclusive. For example, bounds 1 and 5 accept a ratio of 3 but
            // not 1 or 5.
            if (ignoreWinRatios || (info.minWinRatio < ratio && ratio < info.maxWinRatio))
            {
                if (IsSingleSequenceValid(info.sequence))
                {
                    ReelSpinSequence currentSeq = info.sequence;

                    bool decent = true;

                    if (decent && info.sequence._multiSequence)
                    {
                        currentSeq = GetRandomSubSequence(info.sequence._subSequences);
                    }

                    if (currentSeq != null)
                    {
                        currentSeq._statsName = info.sequence._statsName;
                        currentSeq._type = info.sequence._type;
                        rand.Add(currentSeq, (int)info.probability);
                    }
                }
            }
        }

        if (rand.Size > 0)
            return rand.Next();

        // With the default lastCall, callers never receive null from this method.
        return lastCall ? _reelSpinList._normalSpinNoSuspense : null;
    }

    /// <summary>
    /// True for an initial free-spin award, meaning free spins were won but not more free spins, or
    /// for a bonus game without free spins.
    /// </summary>
    private bool ShouldUseFeatureWinSequence()
    {
        if (SlotMachine.instance.WonFreeSpins() && !SlotMachine.instance.WonMoreFreeSpins())
        {
            return true;
        }
        if (SlotMachine.instance.WonBonusGame() && !SlotMachine.instance.WonFreeSpins())
        {
            return true;
        }
        return false;
    }

    private double GetCurrentWinRatio()
    {
        return SlotMachine.instance.GetWinRatio();
    }

    private bool AreFeatureAnticipateConditionsMet()
    {
        return AreConditionsMet(_reelSpinList._scatterAnticipateConditions);
    }

    /// <summary>
    /// Chooses the normal-mode sequence by priority. The order is: feature-win suspense (by
    /// chance), special spin, free spin, anticipation on a scatter miss (by chance), then generic
    /// sequences by win ratio above the suspense level, then miss suspense when nothing was won.
    /// Anything else gets _normalSpinNoSuspense.
    /// </summary>
    private ReelSpinSequence GetReelSpinSequenceFromFullList()
    {
        if (ShouldUseFeatureWinSequence() && GetRandomPercent() < _reelSpinList._suspenseOnScatterHitPercent)
        {
            ReelSpinSequence sequence = GetReelSpinSequenceFromList(_reelSpinList._scatterSequences);
            if (sequence == null)
            {
                ZENLANIX.Debug.LogError("Didn't find any valid feature win sequences!");
                return _reelSpinList._normalSpinNoSuspense;
            }
            else
            {
                return sequence;
            }
        }

        // Special spins use the list's sequence only when one is set, otherwise selection
        // continues.
        if (SlotMachine.instance.IsSpecialSpinning() && _reelSpinList._specialSpinSequence != null)
        {
            return _reelSpinList._specialSpinSequence;
        }
        if (SlotMachine.instance.IsFreeSpinning())
        {
            return _reelSpinList._freeSpinSequence;
        }
        if (AreFeatureAnticipateConditionsMet() && GetRandomPercent() < _reelSpinList._suspenseOnScatterMissPercent)
        {
            ReelSpinSequence sequence = GetReelSpinSequenceFromList(_reelSpinList._scatterMissSequences);
            if (sequence != null)
            {
                return sequence;
            }
            else
            {
                ZENLANIX.Debug.LogError("Could not find any suspense that match miss conditions!");
                return _reelSpinList._normalSpinNoSuspense;
            }
        }

        double ratio = GetCurrentWinRatio();
        // Generic sequences are filtered by win ratio and may return null. A second list is then
        // tried: always when its percent is 1, otherwise by chance.
        if (ratio > _reelSpinList._suspenseWinLevel)
        {
            ReelSpinSequence sequence = GetReelSpinSequenceFromList(_reelSpinList._genericSequences, false, ratio, false);
            if (sequence == null)
            {
                if (_reelSpinList._genericSequences2.Count > 0)
                {
                    if (_reelSpinList._percentTryGenericSequences2 == 1 || GetRandomPercent() < _reelSpinList._percentTryGenericSequences2)
                    {
                        return GetReelSpinSequenceFromList(_reelSpinList._genericSequences2, false, ratio);
                    }
                }
                _noSequenceFound++;
                return _reelSpinList._normalSpinNoSuspense;
            }
            else
            {
                return sequence;
            }
        }

        // Only a zero win ratio reaches the miss lists. The normal miss list is tried first, then
        // the backup list with its own chance.
        if (ratio == 0)
        {
            if (GetRandomPercent() < _reelSpinList._suspenseOnMissPercent)
            {
                ReelSpinSequence sequence = GetReelSpinSequenceFromList(_reelSpinList._normalMissSequences);
                if (sequence != null)
                {
                    return sequence;
                }
                else
                {
                    ZENLANIX.Debug.LogError("Couldn't find any normal miss sequences");
                }
            }

            if (GetRandomPercent() < _reelSpinList._suspenseOnBackupMissPercent)
            {
                ReelSpinSequence sequence = GetReelSpinSequenceFromList(_reelSpinList._backupMissSequences);
                if (sequence != null)
                {
                    return sequence;
                }
                else
                {
                    ZENLANIX.Debug.LogError("Couldn't find any backup miss sequences");
                }
            }
        }

        return _reelSpinList._normalSpinNoSuspense;
    }

    /// <summary>
    /// Resolves the sequence for the given mode. Global test mode returns the first sequence in
    /// list order whose conditions pass, expanding multi-sequences. If no subsequence is found it
    /// moves on to the next entry. Every unmatched case ends at _defaultSpin.
    /// </summary>
    public ReelSpinSequence GetReelSpinSequence(ReelSpinManagerMode mode)
    {
        switch (mode)
        {
            case ReelSpinManagerMode.UseNewListTech:
                {
                    return GetReelSpinSequenceFromFullList();
                }
            case ReelSpinManagerMode.UseDefaultTestSequence:
                {
                    if (_defaultTestSequence._multiSequence)
                    {
                        var sequence = GetRandomSubSequence(_defaultTestSequence._subSequences);
                        if (sequence == null)
                        {
                            ZENLANIX.Debug.LogError("Couldn't find a valid subsequence: " + _defaultTestSequence.gameObject.name);
                            return _defaultTestSequence;
                        }
                        else
                        {
                            return sequence;
                        }
                    }
                    else
                    {
                        return _defaultTestSequence;
                    }
                }
            case ReelSpinManagerMode.UseGlobalTestSequences:
                {
                    for (int i = 0, count = _globalTestSequences.Count; i < count; ++i)
                    {
                        if (_globalTestSequences[i] != null)
                        {
                            ReelSpinSequence seq = _globalTestSequences[i];
                            if (AreConditionsForSequenceMet(seq))
                            {
                                if (seq._multiSequence)
                                {
                                    var sequence = GetRandomSubSequence(seq._subSequences);
                                    if (sequence == null)
                                    {
                                        ZENLANIX.Debug.LogError("Couldn't find a valid subsequence: " + seq.gameObject.name);
                                    }
                                    else
                                    {
                                        return sequence;
                                    }
                                }
                                else
                                {
                                    return _globalTestSequences[i];
                                }
                            }
                        }
                    }
                    break;
                }
        }

        // Also reached by Disabled and UseModeFromGameSettings.
        return _defaultSpin;
    }

    public void SetReels(ReelController[] reels)
    {
        _reels = reels;
    }

    public void SetupSpin()
    {
        _scatterCount = new int[] { 0, 0 };
        _lastLandingSoundTime = -1;

        // unfortunately, we have to set this to force a soft override then a forced override

        // BOOOOO reset sequence override per spin
        if (_reelSpinList._useBoth)
        {
            // Anticipation is tried without the forced override, then with it. _forceOverride
            // stays true only if the forced check passes, and that choice stays in effect for the
            // rest of this spin's conditions.
            _forceOverride = false;
            if (!AreFeatureAnticipateConditionsMet())
            {
                _forceOverride = true;

                if (!AreFeatureAnticipateConditionsMet())
                {
                    _forceOverride = false;
                }
            }
        }

        ReelSpinSequence sequence = GetReelSpinSequence(_reelSpinManagerMode);
        // Free-spin sequences do not replace the stats name or stats sequence.
        if (!SlotMachine.instance.IsFreeSpinning())
        {
            _currentReelSpinStatsName = sequence._statsName;
            _currentSequenceForStats = sequence;
        }
        _currentSequence = sequence;

        // The end-index log is skipped while the simulator runs, and the builder is emptied after
        // each use.
        if (!Brain.instance._slotMachineModel.SimulatorRunning())
        {
            for (int i = 0, count = _reels.Length; i < count; ++i)
            {
                _sb.Append(_reels[i].GetFinalReelIndex());
                _sb.Append(" ");
            }

            ZENLANIX.Debug.Log(string.Format("RSM: Loading reel spin sequence: {0} End indexes: {1} Win ratio: {2} ", sequence.gameObject.name, _sb, SlotMachine.instance.GetWinRatio().ToString("N2")));
            _sb.Length = 0;
        }
        _reelSpinInfos = null;
        // Cut times chosen during condition checks are consumed by this build.
        _reelSpinInfos = CreateReelSpinInfo(sequence)._fullInfoLists;
        // Cleared so the next spin's checks start without stored cut times.
        sequence._cutTimes = null;
    }

    /// <summary>
    /// Accumulates simulator wins. Each amount goes to the overall total and to either the scatter
    /// or the normal total.
    /// </summary>
    public void AddSimulatorInfo(double winAmount, bool scatterWin)
    {
        _currentWin += winAmount;
        if (scatterWin)
        {
            _scatterAmount += winAmount;
        }
        else
        {
            _normalWinAmount += winAmount;
        }
    }

    public void ResetWin()
    {
    }

    public void UpdateConditionStats()
    {
    }

    /// <summary>
    /// Starts playback of the plan built by SetupSpin. Clearing the bounce counter re-enables quick
    /// stop, and setting _spinning lets Update begin advancing every reel.
    /// </summary>
    public void Spin()
    {
        _spinning = true;
        _bounceStopCounter = 0;
        for (int i = 0; i < _reels.Length; ++i)
        {
            _reels[i].ReelHasStarted();
        }
    }
}
