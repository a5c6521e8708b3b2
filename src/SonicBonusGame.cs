/*
 * Runs a pick-a-box bonus round. Before any tap, SetupPrizes fixes each round's prize order, the
 * hit-or-miss result of each round's speed boost and the final payout, so taps only reveal that
 * order one prize at a time. Start and StartAnimation move the runner, the _eggmanRoot object and
 * the scene camera holder into this scene, and EndBonusGameCor puts them back. Taps go through
 * OnItemClick, which starts a jump or queues the item for CheckForNewTargets. Each hit calls
 * SpawnRandomPrize, and a speed-boost prize runs ToNextRound. Two flags gate input:
 * _isHandlingPick while a jump chain runs, and _isHandlingRound while boards change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using ZENLANIX;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class SonicBonusGame : MiniGameBase
{
    [Header("Setup")]
    public Transform _boardRoot;
    public Transform _eggmanRoot;
    public Transform _sonicRoot;
    public Transform _cameraRoot;
    public GameObject _uiRoot;
    public Animator _anim;
    public SonicBonusItem _pickItem;
    public SonicBonusItem _eggmanItem;
    public GameObject _targetImage;

    [Header("UI")]
    public CreditBalance _coinsBalance;
    public TextMeshProUGUI _attackText;
    public TextMeshProUGUI _animalText;
    public TextMeshProUGUI _multiplierText;
    public TextMeshProUGUI _multiplierPrize;
    public GameObject _advanceButton;
    public RectTransform _animalRoot;
    public SonicBonusAnimalNode _animalNode;
    public Transform _startT;
    public float _startDelay;

    [Header("Tuning")]
    public Prize[] _prizes;
    public Vector3[] _spawnOffsets;
    public RunningAnimationController.RunnerSpeedConfig[] _roundRunConfigs;

    [Header("Sounds")]
    public FCSoundClip _eggmanHit;
    public FCSoundClip _eggmanMiss;
    public FCSoundClip _eggmanDeath;
    public FCSoundClip _bonusCountUp;
    public FCSoundClip _bonusCountUpLoop;
    public FCSoundClip _bonusStart;
    public FCSoundClip _bonusComplete;
    public FCSoundClip _ringCollect;
    public FCSoundClip _speedBoost;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null once this game object is gone.
    /// </summary>
    public static SonicBonusGame instance;

    private RunningAnimationController _rac;
    private Transform _sonicOriginalParent;
    private Transform _cameraOriginalParent;
    private Transform _eggmanOriginalParent;
    private int _eggmanOriginalLayer;

    /// <summary>
    /// For each round, the prizes in the order they are revealed. SpawnRandomPrize takes entry
    /// _roundPicks whichever item was actually hit.
    /// </summary>
    private Prize[][] _roundPrizes;
    /// <summary>
    /// Holds one hit-or-miss result for each speed boost drawn in SetupPrizes. ToNextRound takes
    /// one per round change, in round order.
    /// </summary>
    private Queue<bool> _eggmanHitResults;

    private Transform _currentBoard;
    private SonicBonusAnimalNode[] _animalsNodes;
    private SonicBonusAnimalNode _currentNode;
    private State _state;
    /// <summary>
    /// Cooldown reference for CheckForNewTargets. JumpAtItem pushes it far ahead until a hit lands
    /// and sets the real time.
    /// </summary>
    private float _lastHitTime;
    /// <summary>
    /// True while a jump chain is running. Also true from Start until the first board has finished
    /// dealing, so early taps are ignored.
    /// </summary>
    private bool _isHandlingPick;
    /// <summary>
    /// True from a speed boost until the next board has dealt. Taps are ignored then, and prizes
    /// revealed then are dimmed and not awarded.
    /// </summary>
    private bool _isHandlingRound;

    private int _currentRound;
    private int _roundPicks;
    private int _numAttacks;
    private int _animalsSaved;
    private int _eggmanHits;
    private List<SonicBonusItem> _items = new List<SonicBonusItem>();
    /// <summary>
    /// Items tapped during a running jump, without duplicates, waiting for CheckForNewTargets to
    /// attack them in tap order.
    /// </summary>
    private Queue<SonicBonusItem> _targetItems = new Queue<SonicBonusItem>();

    private bool _forceAdvance;
    private double _coinPrizeAmount;
    private double _animalPrizeAmount;

    private SonicTuning _tuning;

    [System.Serializable]
    public class Prize
    {
        public PrizeType _prizeType;
        public GameObject _prize;
        public FCSoundClip _onOpen;

        /// <summary>
        /// Only a SpeedBoost ends a round. SetupPrizes keeps it out of the first
        /// _minGoodPicksPerRound picks and stops counting prizes after it.
        /// </summary>
        public bool WillEndRound() { return _prizeType == PrizeType.SpeedBoost; }
    }

    public enum PrizeType
    {
        None,
        Coins,
        Animal,
        Attack,
        SpeedBoost,
    }

    public enum State
    {
        None,
        Start,
        Stage1,
        Stage2,
        End,
    }

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        _rac = RunningAnimationController.instance;
        _tuning = SonicTuning.instance;
    }

    protected override void Start()
    {
        // SetupPrizes must run before SetupUI, because SetupUI labels the animal nodes from
        // _animalPrizeAmount, which SetupPrizes reads.
        base.Start();

        SlotMachine.instance._reelHolderAnimator.SetTrigger("BonusGameStart");

        _state = State.Start;
        _isHandlingPick = true;
        _currentRound = 0;
        _roundPicks = 0;

        SetupPrizes();
        SetupSonic();
        SetupEggman();
        SetupUI();

        _rac.SwitchGroundTiles(true);
        // Run speed starts at round 0's config. ToNextRound switches to the next entry before each
        // chase.
        _rac.ChangeSpeed(_roundRunConfigs[0], 0);

        SlotMachine.instance.SetUiActive(false);

        StartCoroutine(ShowStartText());

        CameraAnimator.instance.Animate("SonicBonusEnter", StartAnimation);
        // The animator stays off until the camera enter animation completes and StartAnimation
        // enables it and fires CreateBoard.
        _anim.enabled = false;
    }

    private IEnumerator ShowStartText()
    {
        yield return new WaitForSeconds(_startDelay);

        // The banner is moved 1000 units left, eases back to its start over 1 s, then leaves 1000
        // units to the right over 1 s. The completion handler hides it and restores its x, so it
        // can be shown again.
        float origPos = _startT.position.x;
        _startT.position += Vector3.left * 1000;
        _startT.gameObject.SetActive(true);
        PlaySfx(_bonusStart, 0.5f);

        DOTween.Sequence()
            .Append(_startT.DOMoveX(origPos, 1.0f).SetEase(Ease.OutBack))
            .Append(_startT.DOMoveX(origPos + 1000, 1.0f).SetEase(Ease.InBack))
            .OnComplete(() =>
            {
                _startT.gameObject.SetActive(false);
                _startT.position = new Vector3(origPos, _startT.position.y, _startT.position.z);
            });
    }

    /// <summary>
    /// Callback of the SonicBonusEnter camera animation. The camera is taken over only now so that
    /// the enter animation can play first.
    /// </summary>
    private void StartAnimation()
    {
        SetupCamera();
        _uiRoot.SetActive(true);
        _state = State.Stage1;
        _anim.enabled = true;
        _anim.SetTrigger("CreateBoard");
    }

    public double GetAnimalPrizeAmount()
    {
        // The animal bonus read in SetupPrizes, scaled by _animalPrizeMod.
        return _animalPrizeAmount * _tuning._animalPrizeMod;
    }

    private double GetTierAmount(int tier)
    {
        // Tier i pays _animalTiers[i] times the animal amount. With the default tiers, tier 2 pays
        // 3× and tier 8 pays 9×.
        return _tuning._animalTiers[tier] * GetAnimalPrizeAmount();
    }

    private void SetupUI()
    {
        _rac._debugUI.SetActive(false);
        _pickItem.gameObject.SetActive(false);
        _advanceButton.SetActive(false);
        _uiRoot.SetActive(false);
        _multiplierText.text = "1x";
        _animalText.text = GetAnimalPrizeAmount().ToString("N0");
        _attackText.text = "0";
        _coinsBalance.Reset();

        // One node per tier. The scene template is node 0, and the clones are parented under
        // _animalRoot. Before any animal is saved, the text shows the untiered amount.
        int numAnimals = _tuning._animalTiers.Length;
        _animalsNodes = new SonicBonusAnimalNode[numAnimals];
        _animalsNodes[0] = _animalNode;
        _animalNode.SetPrizeAmount(GetTierAmount(0));

        for (int i = 1; i < numAnimals; i++)
        {
            SonicBonusAnimalNode newNode = Instantiate(_animalNode);
            newNode.transform.SetParent(_animalRoot);
            newNode.SetPrizeAmount(GetTierAmount(i));
            _animalsNodes[i] = newNode;
        }

        _currentNode = null;
    }

    private void SetupPrizes()
    {
        if (_tuning == null)
        {
            _tuning = SonicTuning.instance;
        }

        // The animal bonus comes from the slot model's CustomSonicSpins mechanics. The coin unit
        // is the last bet.
        _animalPrizeAmount = SlotMachine.instance._model.GetCustomMechanics<CustomSonicSpins>().GetAnimalBonus();
        _coinPrizeAmount = SlotMachine.instance._model._lastBetAmount;

        // With a last bet of 0 the unit falls back to 300. With _coinPrizeMod 0.5 each coin pick
        // is then worth 150.
        if (_coinPrizeAmount == 0)
        {
            _coinPrizeAmount = 300;
        }

        _coinPrizeAmount *= _tuning._coinPrizeMod;

        double[] transitionCoins = new double[_tuning._numRounds];
        int[] animals = new int[_tuning._numRounds];
        int[] attacks = new int[_tuning._numRounds];
        int numHits = 0;

        _eggmanHitResults = new Queue<bool>();
        _roundPrizes = new Prize[_tuning._numRounds][];

        for (int r = 0; r < _tuning._numRounds; r++)
        {
            // Each round gets a fresh weighted bag in which every prize type appears as many times
            // as the round's weight. Types with weight 0 are left out.
            URandom.ShuffleBagCollection<Prize> prizes = new URandom.ShuffleBagCollection<Prize>(Brain.instance._rnd._rand);

            for (int i = 0; i < _prizes.Length; i++)
            {
                Prize prize = _prizes[i];
                prize._prize.SetActive(false);
                int weight = _tuning._rounds[r].GetPrizeWeight(prize._prizeType);
                if (weight > 0)
                {
                    prizes.Add(prize, weight);
                }
            }

            // The board gets one item per entry drawn here, so the round's prize array and its
            // item count have the same length.
            int size = prizes.Size;

            _roundPrizes[r] = new Prize[size];

            animals[r] = 0;
            transitionCoins[r] = 0;
            attacks[r] = 0;

            bool speedBoostPlaced = false;

            for (int i = 0; i < size; i++)
            {
                Prize prize = prizes.Next();

                if (!speedBoostPlaced && prize.WillEndRound())
                {
                    // A speed boost among the first _minGoodPicksPerRound picks rejects the whole
                    // order. r-- together with the loop's r++ redraws this round from a new bag,
                    // and the counters reset on the next pass. Nothing has been enqueued for this
                    // round yet, because rejection happens before any enqueue.
                    if (i < _tuning._minGoodPicksPerRound)
                    {
                        r--;
                        break;
                    }
                    else
                    {
                        speedBoostPlaced = true;
                        // Round coins are each coin pick before the boost plus
                        // _transitionCoinPrizes units. For example, 2 coin picks,
                        // _transitionCoinPrizes 3 and a unit of 150 give 750.
                        transitionCoins[r] += _tuning._rounds[r]._transitionCoinPrizes * _coinPrizeAmount;

                        // The hit is rolled with UnityEngine.Random, not the bag's generator, and
                        // queued for ToNextRound to replay.
                        bool eggmanHit = Random.value < _tuning._rounds[r]._eggmanHitChance;

                        _eggmanHitResults.Enqueue(eggmanHit);

                        if (eggmanHit)
                        {
                            numHits++;
                        }
                    }
                }

                _roundPrizes[r][i] = prize;

                // Prizes after the first boost stay in the order, because they are shown dimmed
                // when the board clears, but they add nothing to the totals.
                if (!speedBoostPlaced)
                {
                    if (prize._prizeType == PrizeType.Coins)
                    {
                        transitionCoins[r] += _coinPrizeAmount;
                    }
                    else if (prize._prizeType == PrizeType.Animal)
                    {
                        animals[r]++;
                    }
                    else if (prize._prizeType == PrizeType.Attack)
                    {
                        attacks[r]++;
                    }
                }
            }
        }

        // The hit count indexes _multipliers, clamped to its last entry. With the defaults
        // {1,2,3,5}, 0 hits give 1, 2 hits give 3, and 4 or more give 5.
        int multiplier = _tuning._multipliers[numHits >= _tuning._multipliers.Length ? _tuning._multipliers.Length - 1 : numHits];
        int totalAnimals = animals.Sum();
        double savedAnimalPrize = 0;

        if (totalAnimals > 0)
        {
            // The animal prize is the tier for the total count. For example, 3 animals give
            // GetTierAmount(2), the same tier SetCurrentAnimalNode shows after the third animal is
            // revealed.
            savedAnimalPrize = GetTierAmount(totalAnimals - 1);
        }

        double totalCoinPrize = transitionCoins.Sum();

        // For example, 1500 coins, animal tier amount A and 2 hits pay (1500 + A) × 3.
        // EndBonusGameCor pays this value, not what the on-screen balances added up.
        _totalWinnings = (totalCoinPrize + savedAnimalPrize) * multiplier;
    }

    private void SetupSonic()
    {
        Transform runner = _rac._runnerRoot;
        // The original parent is kept so that EndBonusGameCor can put the runner back.
        _sonicOriginalParent = runner.parent;
        runner.SetParent(_sonicRoot);
    }

    private void SetupCamera()
    {
        // The camera animator is switched off so it does not move the holder while the holder is
        // parented under _cameraRoot. It is switched back on before the exit animation.
        CameraAnimator.instance.SetAnimatorActive(false);
        Transform location = CameraLocator.instance._3DSceneBelow.transform;
        _cameraOriginalParent = location.parent;
        location.SetParent(_cameraRoot);
    }

    private void SetupEggman()
    {
        Transform eggman = _rac._eggmanRoot;
        _eggmanOriginalParent = eggman.parent;
        // The object's layer is saved and then replaced with this game object's layer.
        // EndBonusGameCor restores the saved layer.
        _eggmanOriginalLayer = eggman.gameObject.layer;
        eggman.SetParent(_eggmanRoot);
        eggman.localPosition = Vector3.zero;
        eggman.localRotation = Quaternion.identity;
        HelperMethods.ChangeLayer(eggman.gameObject, gameObject.layer, true);
    }

    public void SetupBoard()
    {
        // Any previous board is destroyed and _items is emptied first, so _items holds only this
        // round's items.
        if (_currentBoard != null && _currentBoard.gameObject != null)
        {
            Destroy(_currentBoard.gameObject);
            _items.Clear();
        }

        _currentBoard = new GameObject("Current Board").transform;
        _currentBoard.SetParent(_boardRoot);
        _currentBoard.localPosition = Vector3.zero;
        _currentBoard.localRotation = Quaternion.identity;

        int i = 0;
        int numItems = _roundPrizes[_currentRound].Length;

        Vector3 startPos = _eggmanRoot.position;

        // The first nine items take _spawnOffsets[r * 3 + c], filling rows of three. The break
        // only leaves the column loop, so later rows stop at once as well.
        for(int r = 0; r < 3; r++)
        {
            for(int c = 0; c < 3; c++)
            {
                if(i >= numItems)
                {
                    break;
                }

                i++;

                SonicBonusItem item = Instantiate(_pickItem);
                item.SetOnClick(OnItemClick);
                Transform t = item.transform;
                t.SetParent(_currentBoard);
                t.localRotation = Quaternion.identity;
                t.localPosition = _spawnOffsets[r * 3 + c];
                item._spriteT.position = startPos;
                item.gameObject.SetActive(true);
                _items.Add(item);
            }
        }

        // Items beyond nine go on one row at x = i - 6 after the increment, so the 10th item sits
        // at 4 and the 11th at 5.
        while(i < numItems)
        {
            i++;
            SonicBonusItem item = Instantiate(_pickItem);
            item.SetOnClick(OnItemClick);
            Transform t = item.transform;
            t.SetParent(_currentBoard);
            t.localRotation = Quaternion.identity;
            t.localPosition = new Vector3(i - 6, 0, 0);
            item._spriteT.position = startPos;
            item.gameObject.SetActive(true);
            _items.Add(item);
        }

        // Each item's sprite is lerped from _eggmanRoot's position to its slot over 1 s. Only when
        // this finishes are both input flags cleared and taps accepted.
        DOTween.To(() => { return 0; }, (float t) =>
        {
            for(int index = 0; index < _items.Count; index++)
            {
                SonicBonusItem item = _items[index];
                item._spriteT.transform.position = Vector3.Lerp(startPos, item.transform.position, t);
            }
        }, 1, 1).SetEase(Ease.InSine).OnComplete(() =>
        {
            _isHandlingPick = false;
            _isHandlingRound = false;
        });
    }

    public void EggmanDefeated()
    {
        PlaySfx(_eggmanDeath);
    }

    private void PlaySfx(FCSoundClip clip, float delay = 0)
    {
        // A missing clip or audio clip is skipped silently.
        if (clip != null && clip._audioClip != null)
        {
            AudioPlayer.instance.PlaySoundEffect(clip, delay);
        }
    }

    private IEnumerator ToNextRound(Prize prize, float delay)
    {
        // Set first so that taps are ignored and any prize revealed from here on is shown dimmed
        // without being awarded.
        _isHandlingRound = true;

        // Target markers are cleared and the queue is emptied. This also makes a waiting
        // CheckForNewTargets stop.
        while (_targetItems.Count > 0)
        {
            _targetItems.Dequeue().SetTargetVisible(false);
        }

        // Waits until the current jump chain misses, so that no hit lands while the board is being
        // cleared.
        while (_isHandlingPick)
        {
            yield return null;
        }

        // Every item left reveals the next prizes in the round's order, which are the ones after
        // the boost. The items left equal the prizes left, so _roundPicks stays in range.
        for (int i = 0; i < _items.Count; i++)
        {
            SonicBonusItem item = _items[i];
            SpawnRandomPrize(item.transform.position);
            Destroy(item.gameObject);
        }

        _items.Clear();

        yield return new WaitForSeconds(delay);

        // The last round has no further speed config, so the current speed is kept.
        if (_currentRound + 1 < _roundRunConfigs.Length)
        {
            _rac.ChangeSpeed(_roundRunConfigs[_currentRound + 1]);
        }

        _anim.SetTrigger("Chase");

        yield return new WaitForSeconds(0.5f);

        Destroy(_currentBoard.gameObject);
        // Adds the round's transition units to the on-screen balance only. The coin picks were
        // already added as they were revealed.
        _coinsBalance.AddCredits(_tuning._rounds[_currentRound]._transitionCoinPrizes * _coinPrizeAmount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, 1f);

        bool eggmanHit = _eggmanHitResults.Dequeue();

        if (eggmanHit)
        {
            _eggmanHits++;
            // The hit count starts at zero and is incremented first, so the first hit shows
            // _multipliers[1]. The index is clamped to the last entry, as in SetupPrizes.
            _multiplierText.text = _tuning._multipliers[_eggmanHits >= _tuning._multipliers.Length ? _tuning._multipliers.Length - 1 : _eggmanHits] + "x";
        }

        // Otherwise _isHandlingRound stays true until SetupBoard deals the next board and clears
        // it.
        if(_currentRound + 1 < _tuning._numRounds)
        {
            _rac.IncreaseOrDecreaseTargetSpeed(_tuning._sonicSpeedRoundIncrease);
            _currentRound++;
            _roundPicks = 0;
        }
        else
        {
            _state = State.End;
            _anim.SetBool("Finished", true);

            // The finish animation has 8 s before the payout count-up starts.
            yield return new WaitForSeconds(8.0f);
            EndBonusGame();
        }
    }

    public void AnimPlaySfx(string key)
    {
        // Animation-event keys are mapped to sounds. Unknown keys play nothing.
        if (key == "SpeedBoost")
        {
            PlaySfx(_speedBoost);
        }
        else if (key == "Rings")
        {
            PlaySfx(_ringCollect);
        }
        else if (key == "BonusComplete")
        {
            PlaySfx(_bonusComplete);
        }
    }

    public void SetSonicAnim(string trigger)
    {
        _rac._runner.SetTrigger(trigger);
    }

    public void Advance()
    {
        // Read by EndBonusGameCor to skip the count-up.
        _forceAdvance = true;
    }

    public void EndBonusGame()
    {
        StartCoroutine(EndBonusGameCor());
    }

    public void DebugButtonClick(string anim)
    {
        // Removes the board and fires any animator trigger by name, skipping the normal round
        // flow.
        Destroy(_currentBoard.gameObject);
        _anim.SetTrigger(anim);
    }

    private IEnumerator EndBonusGameCor()
    {
        _advanceButton.SetActive(true);
        float countupTime = _tuning._endCountUpTime;
        // _totalWinnings is counted up on the inherited total balance over _endCountUpTime, with
        // the loop sound playing for the same time. The sound's source is caught so it can be
        // stopped early.
        _totalCoinsCreditBalance.AddCredits(_totalWinnings, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, countupTime);
        AudioSource countUpAudioSource = null;
        AudioPlayer.instance.PlaySoundEffectForTime(_bonusCountUpLoop, _tuning._endCountUpTime, (AudioSource source) =>
        {
            countUpAudioSource = source;
        });
        // Cleared here so that an earlier Advance tap does not skip the count-up.
        _forceAdvance = false;

        float startTime = Time.time;
        float currentTime = startTime;

        // Polled each frame until the count-up time has passed. An Advance tap stops the credit
        // animation and the loop sound and leaves at once.
        while(startTime + _tuning._endCountUpTime > currentTime)
        {
            currentTime = Time.time;
            if(_forceAdvance)
            {
                _totalCoinsCreditBalance.StopCreditsAnimation();
                _forceAdvance = false;
                if(countUpAudioSource != null)
                {
                    countUpAudioSource.Stop();
                }
                break;
            }
            else
            {
                yield return null;
            }
        }

        PlaySfx(_bonusCountUp);

        yield return new WaitForSeconds(_tuning._endPauseTime);

        // Everything borrowed in Start and StartAnimation is returned: the _eggmanRoot object's
        // parent and layer, the runner's parent, and the camera holder with its animator.
        _rac._eggmanRoot.SetParent(_eggmanOriginalParent);
        HelperMethods.ChangeLayer(_rac._eggmanRoot.gameObject, _eggmanOriginalLayer, true);
        _rac.RestoreEggman(1.0f);
        _rac._runnerRoot.transform.SetParent(_sonicOriginalParent);
        CameraLocator.instance._3DSceneBelow.transform.SetParent(_cameraOriginalParent);
        CameraAnimator.instance.SetAnimatorActive(true);
        // The slot UI, normal run speed and debug UI come back only once the exit camera animation
        // completes.
        CameraAnimator.instance.Animate("SonicBonusExit", () =>
        {
            SlotMachine.instance._reelHolderAnimator.SetTrigger("BonusGameEnd");
            SlotMachine.instance.SetUiActive(true);
            _rac.ChangeSpeed(_rac._runnerRunConfig);
            _rac._debugUI.SetActive(true);
        });
        _rac.SwitchGroundTiles(false);

        StartCoroutine(EndGame(0, true));
    }

    private void OnItemClick(SonicBonusItem item)
    {
        // Taps during a board change are dropped entirely, and no marker is shown.
        if (_isHandlingRound)
            return;

        // The first tap starts a chain. Taps during the chain queue the item once, and each queued
        // item is attacked after the previous hit.
        if (!_isHandlingPick)
        {
            _isHandlingPick = true;
            StartCoroutine(CheckForNewTargets());
            JumpAtItem(item);
        }
        else
        {
            if (!_targetItems.Contains(item))
            {
                _targetItems.Enqueue(item);
            }
        }

        // The marker is shown for both a started and a queued target. ToNextRound hides the queued
        // markers.
        item.SetTargetVisible(true);
    }

    private void JumpAtItem(SonicBonusItem item, bool instant = false)
    {
        Vector3 itemPos = item.transform.position;

        System.Action hitCallback = () =>
        {
            // An item that a second jump reaches (tapped while the board was dealt, then again) is
            // already off the board, and its prize already out.
            if (_state == State.Stage1 && _items.Remove(item))
            {
                Destroy(item.gameObject);
                SpawnRandomPrize(itemPos);
            }
            // Starts the cooldown that CheckForNewTargets waits on before the next queued attack.
            _lastHitTime = Time.time;
        };

        System.Action missCallback = () =>
        {
            // Ends the chain. CheckForNewTargets then leaves, and the next tap starts a fresh
            // chain.
            _isHandlingPick = false;
        };

        // Pushed 1000 s ahead so that queued targets wait until this jump's hit sets the real
        // time.
        _lastHitTime = Time.time + 1000;

        if (instant)
        {
            // Queued targets cut the current jump short and use a direct spin attack.
            _rac.KillJumpingTween();
            _rac.SpinAttackAtTarget(itemPos, hitCallback, missCallback);
        }
        else
        {
            // A fresh tap picks a jump or a full spin attack with equal chance.
            if(Random.value < 0.5f)
            {
                _rac.JumpAtTarget(itemPos, hitCallback, missCallback);
            }
            else
            {
                _rac.SpinAttackAtTargetFull(itemPos, hitCallback, missCallback);
            }
        }
    }

    private IEnumerator CheckForNewTargets()
    {
        while(_isHandlingPick)
        {
            if(_targetItems.Count > 0)
            {
                // Waits _attackCooldown seconds after the last hit (0.35 s by default).
                while(Time.time < _lastHitTime + _tuning._attackCooldown)
                {
                    yield return null;
                }

                // The queue may have been emptied by ToNextRound during the wait.
                if (_isHandlingRound || _targetItems.Count == 0)
                    yield break;

                // An item tapped again while the runner was at it is already hit and gone.
                SonicBonusItem next = _targetItems.Dequeue();
                if (next != null)
                    JumpAtItem(next, true);
            }

            yield return null;
        }
    }

    private void SetCurrentAnimalNode(int index)
    {
        // Only one node is highlighted, the one for the number of animals saved so far. The text
        // shows that tier's amount.
        if(_currentNode != null)
        {
            _currentNode.SetHighlight(false);
        }

        _currentNode = _animalsNodes[index];
        _currentNode.SetHighlight(true);
        _currentNode.ShowImage();
        _animalText.text = GetTierAmount(index).ToString("N0");
    }

    public void SpawnRings(Vector3 spawnPos, int numRings, float lowRange, float highRange)
    {
        _rac.ExplodeRingsToRunner(spawnPos, numRings, lowRange, highRange, () =>
        {
            // One ring sound per ring, each 0.15 s apart. For example, 4 rings sound at 0, 0.15,
            // 0.3 and 0.45 s.
            for (int i = 0; i < numRings; i++)
            {
                PlaySfx(_ringCollect, i * 0.15f);
            }
        });
    }

    private void SpawnRandomPrize(Vector3 spawnPos)
    {
        // The prize is taken by position in the round's order, not by which item was hit.
        Prize prize = _roundPrizes[_currentRound][_roundPicks];
        _roundPicks++;
        GameObject instance = Instantiate(prize._prize);
        instance.transform.position = spawnPos;
        instance.transform.SetParent(_currentBoard);
        instance.SetActive(true);

        // Only prizes revealed during play are awarded. A SpeedBoost starts ToNextRound with a 2 s
        // delay.
        if (!_isHandlingRound)
        {
            PlaySfx(prize._onOpen);

            switch (prize._prizeType)
            {
                case PrizeType.Coins:
                    _coinsBalance.AddCredits(_coinPrizeAmount, true, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, 0f);
                    SpawnRings(spawnPos, 4, 1.5f, 3);
                    break;
                case PrizeType.Animal:
                    _animalsSaved++;
                    SetCurrentAnimalNode(_animalsSaved - 1);
                    break;
                case PrizeType.Attack:
                    _numAttacks++;
                    _attackText.text = _numAttacks.ToString();
                    break;
                case PrizeType.SpeedBoost:
                    StartCoroutine(ToNextRound(prize, 2.0f));
                    break;
                default:
                    ZENLANIX.Debug.LogError("SonicBonusGame: Invalid prize type - " + prize._prizeType);
                    break;
            }
        }
        else
        {
            // Prizes revealed while the board clears are only shown, at half alpha.
            SpriteRenderer sr = instance.GetComponentInChildren<SpriteRenderer>();
            Color col = sr.color;
            col.a = 0.5f;
            sr.color = col;
        }
    }

    private void OnDestroy()
    {
        instance = null;
    }
}
