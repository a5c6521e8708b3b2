/*
 * Moves a runner character and a looping strip of ground tiles behind the slot machine. Update
 * eases the current speed toward a target speed, then shifts every tile left and moves the
 * left-most tile to the far end once it passes _loopingBarrier. The distance moved each frame is
 * sent through _onGroundMoved, so other objects can scroll with the ground. Slot machine events
 * pick the speed level. Jumps and spin attacks are chains of DOTween tweens that share _jumpStart
 * and _jumpingTween. Rings burst from winning symbols, fly to the runner and then follow the
 * ground.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class RunningAnimationController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; SkyDomeController reads it in its own Awake, so this
    /// Awake has to run first.
    /// </summary>
    public static RunningAnimationController instance = null;

    /// <summary>
    /// One speed level: the animator speed to reach, the local x targets for the runner root and
    /// the reels holder, and the ground scroll multiplier; ChangeSpeed applies all four.
    /// </summary>
    [Serializable]
    public class RunnerSpeedConfig
    {
        public float _runnerSpeed;
        public float _runnerXPos;
        public float _runnerMachineXPos;
        public float _groundSpeedMod;
    }

    [Header("Linked GameObjects")]
    public Animator _runner;
    [HideInInspector]
    public Transform _runnerT;
    public Transform _runnerRoot;
    public ParticleSystem[] _runnerSpeedParticles;
    public GameObject[] _runnerSpeedVfx;
    [HideInInspector]
    public bool _runnerSpeedVfxOn = false;

    public TileableGround[] _groundTilesNormal;
    public TileableGround[] _groundTilesBonusGame;
    public Transform _ringParent;
    public Transform _springBoardPrefab;
    public Transform _ringPrefab;
    public float _finalRingFallYPos;
    public Transform _loopingBarrier;

    [Header("Speed Config")]
    public float _groundSpeedMod;
    public float _runnerAccel;
    public float _xPosTweenTime;
    public float _machineTweenDelay;
    public RunnerSpeedConfig _runnerWalkConfig;
    public RunnerSpeedConfig _runnerRunConfig;
    public RunnerSpeedConfig _runnerRocketConfig;
    public RunnerSpeedConfig _runnerBallConfig;

    /// <summary>
    /// Seconds after the last spin sequence ends before Update drops a faster runner back to the
    /// walk config.
    /// </summary>
    public float _timeUntilSlowDown;

    public ParticleSystem[] _effectsCollect;
    public ParticleSystem[] _effectInbincible;

    int _idleAnimationHash;

    /// <summary>
    /// The current speed moves toward the target by _runnerAccel each frame, and the Animator
    /// "Speed" parameter follows the current value.
    /// </summary>
    float _runnerCurrentSpeed;
    float _runnerTargetSpeed;
    float _timeLastSpinEnded;

    TileableGround[] _currentGroundTiles;

    /// <summary>
    /// The tiles form a ring of indices: the left-most tile is next to be recycled and the end-most
    /// tile is the far one that a recycled tile is placed after.
    /// </summary>
    int _leftMostTileIndex;
    int _endMostTileIndex;

    /// <summary>
    /// Saved indices for the set that is not in use, so each tile set resumes its own order when
    /// SwitchGroundTiles swaps back.
    /// </summary>
    int _leftMostTileIndexNormal;
    int _endMostTileIndexNormal;

    int _leftMostTileIndexBonus;
    int _endMostTileIndexBonus;

    /// <summary>
    /// Last index of the current tile set, where the index ring wraps back to 0.
    /// </summary>
    int _highestPossibleIndex;

    public AnimationCurve _jumpHeight;
    [Header("Jump Config")]
    public float _defaultJumpHeight = 20f;
    public float _jumpAnimTime = 0.6f, _jumpAnimTimeToTarget = 0.5f, _jumpAnimTimeFromTarget = 0.5f;
    public AnimationCurve _jumpHeightToTarget;
    public AnimationCurve _jumpHeightFromTarget;

    public FCSoundClip _jump;
    public FCSoundClip _jumpAttackRising;
    public FCSoundClip _jumpAttack;

    public Transform _eggmanRoot;
    public Animator _eggmanAnim;
    public int _numTaunts;

    private List<ReelSymbol> _usedSymbols = new List<ReelSymbol>();

    public GameObject _debugUI;

    Vector3 _eggmanStartPos;
    Vector3 _eggmanStartRot;

    private SlotMachine _slotMachine;

    /// <summary>
    /// Landing point shared by the jump-at-target and spin-attack tweens; SpinAttackAtTarget lands
    /// at whatever value was stored here last.
    /// </summary>
    private Vector3 _jumpStart;
    /// <summary>
    /// Holds whichever phase of a target jump or spin attack is running, so KillJumpingTween can
    /// stop it.
    /// </summary>
    private Tweener _jumpingTween;

    /// <summary>
    /// Receives the signed x distance the ground moved this frame. The value is negative while
    /// moving forward.
    /// </summary>
    public event Action<float> _onGroundMoved;

    /// <summary>
    /// Expects SlotMachine.instance to be set already, because it is stored and subscribed to here.
    /// </summary>
    void Awake()
    {
        RunningAnimationController.instance = this;

        _slotMachine = SlotMachine.instance;

        _currentGroundTiles = _groundTilesNormal;

        _leftMostTileIndex = _leftMostTileIndexBonus = 0;
        _endMostTileIndex = _highestPossibleIndex = _currentGroundTiles.Length - 1;
        _endMostTileIndexBonus = _groundTilesBonusGame.Length - 1;

        _idleAnimationHash = Animator.StringToHash("Base.idle");

        _runnerT = _runner.transform;

        _eggmanStartPos = _eggmanRoot.position;
        _eggmanStartRot = _eggmanRoot.localRotation.eulerAngles;

        // Current speed starts at 0, so the runner ramps up to walking speed over the first
        // frames.
        ChangeSpeed(_runnerWalkConfig);

        _slotMachine.OnPaylineAnimate += OnPaylineSymbolAnimation;
        _slotMachine.OnSpinStart += OnSpinStart;
        _slotMachine.OnStartFreeSpins += OnFreeSpinStart;
        _slotMachine.OnEndFreeSpins += OnFreeSpinStop;
        _slotMachine.OnEndOfSpinSequenceDone += OnEndOfSpinSequenceDone;
    }

    void OnDestroy()
    {
        instance = null;

        _slotMachine.OnPaylineAnimate -= OnPaylineSymbolAnimation;
        _slotMachine.OnSpinStart -= OnSpinStart;
        _slotMachine.OnStartFreeSpins -= OnFreeSpinStart;
        _slotMachine.OnEndFreeSpins -= OnFreeSpinStop;
        _slotMachine.OnEndOfSpinSequenceDone -= OnEndOfSpinSequenceDone;
    }

    void Update()
    {
        // Drops back to walking once no spin is running, the slow-down delay has passed and the
        // runner is faster than walking, outside the bonus game. Example: a sequence ended at 10 s
        // with _timeUntilSlowDown 3 falls back after 13 s.
        if (!_slotMachine.IsSpinningOrEndOfSpin
            && _timeLastSpinEnded + _timeUntilSlowDown < Time.time
            && _runnerTargetSpeed > _runnerWalkConfig._runnerSpeed
            && SlotMachine.instance._inBonusGame == false)
        {
            ChangeSpeed(_runnerWalkConfig);
        }

        // Steps by a fixed amount per frame, not scaled by frame time, and clamps so the target is
        // not overshot. Example: current 2, target 5, accel 0.5 gives 2.5, 3, … and reaches 5
        // after six frames.
        if (_runnerTargetSpeed != _runnerCurrentSpeed)
        {
            if (_runnerTargetSpeed > _runnerCurrentSpeed)
            {
                _runnerCurrentSpeed = Math.Min(_runnerCurrentSpeed + _runnerAccel, _runnerTargetSpeed);
            }
            else
            {
                _runnerCurrentSpeed = Math.Max(_runnerCurrentSpeed - _runnerAccel, _runnerTargetSpeed);
            }
        }

        _runner.SetFloat("Speed", _runnerCurrentSpeed);

        float groundSpeed = _runnerCurrentSpeed;

        AnimatorStateInfo currentState = _runner.GetCurrentAnimatorStateInfo(0);
        int nameHash = currentState.fullPathHash;

        // While the base layer is in the idle state, the ground holds still even if the speed is
        // above zero.
        if (nameHash == _idleAnimationHash)
            groundSpeed = 0f;

        if (groundSpeed > 0f)
        {
            int count = 0;
            // Walks from the end-most tile back through the ring and wraps below 0, so every tile
            // moves once. The end tile moves before the left-most one, so a recycled tile is
            // placed against the end tile's new position.
            int tileIndex = _endMostTileIndex;

            // Negative, so tiles move left. Example: speed 4, mod 2, deltaTime 0.02 gives −0.16.
            float moveDistance = (-groundSpeed * _groundSpeedMod) * Time.deltaTime;

            while (count < _currentGroundTiles.Length)
            {
                if (tileIndex < 0)
                    tileIndex = _highestPossibleIndex;

                _currentGroundTiles[tileIndex]._t.position = new Vector3(_currentGroundTiles[tileIndex]._t.position.x + moveDistance,
                                                                         _currentGroundTiles[tileIndex]._t.position.y,
                                                                         _currentGroundTiles[tileIndex]._t.position.z);

                // Only the left-most tile can leave the screen; it is recycled once its right edge
                // (x + width/2) is left of the barrier.
                if (tileIndex == _leftMostTileIndex)
                {
                    if (_loopingBarrier.position.x > (_currentGroundTiles[tileIndex]._t.position.x + (_currentGroundTiles[tileIndex]._width / 2f)))
                    {
                        OnTileBecomeInvisible(_currentGroundTiles[tileIndex]);
                    }
                }

                ++count;
                --tileIndex;
            }

            if (_onGroundMoved != null)
            {
                _onGroundMoved(moveDistance);
            }
        }
    }

    /// <summary>
    /// Swaps which tile set is shown and scrolled. It saves the index pair of the set being left
    /// and restores the other's; the normal pair is first saved on the switch to bonus.
    /// </summary>
    public void SwitchGroundTiles(bool toBonus)
    {
        if (toBonus)
        {
            for (int i = 0, iMax = _groundTilesNormal.Length; i < iMax; ++i)
            {
                _groundTilesNormal[i].gameObject.SetActive(false);
            }

            for (int i = 0, iMax = _groundTilesBonusGame.Length; i < iMax; ++i)
            {
                _groundTilesBonusGame[i].gameObject.SetActive(true);
            }

            _currentGroundTiles = _groundTilesBonusGame;

            _leftMostTileIndexNormal = _leftMostTileIndex;
            _endMostTileIndexNormal = _endMostTileIndex;

            _leftMostTileIndex = _leftMostTileIndexBonus;
            _endMostTileIndex = _endMostTileIndexBonus;
        }
        else
        {
            for (int i = 0, iMax = _groundTilesNormal.Length; i < iMax; ++i)
            {
                _groundTilesNormal[i].gameObject.SetActive(true);
            }

            for (int i = 0, iMax = _groundTilesBonusGame.Length; i < iMax; ++i)
            {
                _groundTilesBonusGame[i].gameObject.SetActive(false);
            }

            _currentGroundTiles = _groundTilesNormal;

            _leftMostTileIndexBonus = _leftMostTileIndex;
            _endMostTileIndexBonus = _endMostTileIndex;

            _leftMostTileIndex = _leftMostTileIndexNormal;
            _endMostTileIndex = _endMostTileIndexNormal;
        }

        _highestPossibleIndex = _currentGroundTiles.Length - 1;
    }

    public void IncreaseOrDecreaseTargetSpeed(float amount)
    {
        SetTargetSpeed(_runnerCurrentSpeed + amount);
    }

    public void SetTargetSpeed(float amount)
    {
        // Clamps to 0 up to the ball speed, the fastest level. Example: current 4,
        // IncreaseOrDecreaseTargetSpeed(3), ball 6 gives a target of 6.
        _runnerTargetSpeed = Mathf.Clamp(amount, 0f, _runnerBallConfig._runnerSpeed);
    }

    public void RandomEggmanTaunt()
    {
        _eggmanAnim.SetInteger("TauntIndex", UnityEngine.Random.Range(0, _numTaunts));
        _eggmanAnim.SetTrigger("Taunt");
    }

    public void RestoreEggman(float animTime)
    {
        MoveEggman(_eggmanStartPos, _eggmanStartRot, animTime);
    }

    public void MoveEggman(Vector3 pos, Vector3 rot, float animTime)
    {
        Vector3 startPos = _eggmanRoot.position;
        Vector3 startRot = _eggmanRoot.localRotation.eulerAngles;

        // Tweens a 0→1 factor linearly and lerps both position and Euler angles from where the
        // root is now.
        DOTween.To(() => 0f,
            t =>
            {
                _eggmanRoot.position = Vector3.Lerp(startPos, pos, t);
                _eggmanRoot.localRotation = Quaternion.Euler(Vector3.Lerp(startRot, rot, t));
            },
        1f, animTime).SetEase(Ease.Linear);
    }

    public void KillJumpingTween()
    {
        if (_jumpingTween != null)
        {
            // Killing without completing skips OnComplete, so the onComplete callback, the
            // "Grounded" trigger and any next tween phase do not run.
            _jumpingTween.Kill(false);
        }
    }

    /// <summary>
    /// Two phases: fly to the target, call onTargetHit, then fly back to the start, call onComplete
    /// and set "Grounded". _jumpingTween is replaced at each phase.
    /// </summary>
    public void JumpAtTarget(Vector3 targetPos, Action onTargetHit = null, Action onComplete = null)
    {
        _runner.SetTrigger("SpinJump");

        if (_jump != null && _jump._audioClip != null)
        {
            AudioPlayer.instance.PlaySoundEffect(_jump);
        }

        _jumpStart = _runnerRoot.position;

        _jumpingTween = DOTween.To(() => 0f,
            t =>
            {
                Vector3 pos = Vector3.Lerp(_jumpStart, targetPos, t);
                // x and z follow the straight lerp, while y is shaped by the curve: a value of 1
                // puts the runner at the target height and 0 at the start height.
                pos.y = _jumpStart.y + ((targetPos.y - _jumpStart.y) * _jumpHeightToTarget.Evaluate(t));
                _runnerRoot.position = pos;
            },
        1f, _jumpAnimTimeToTarget).SetEase(Ease.Linear).OnComplete(() =>
        {
            if (onTargetHit != null)
            {
                onTargetHit();
            }

            // The return uses the same start-to-target height span with _jumpHeightFromTarget, so
            // that curve should end at 0 to land at the start height.
            _jumpingTween = DOTween.To(() => 0f,
                t =>
                {
                    Vector3 pos = Vector3.Lerp(targetPos, _jumpStart, t);
                    pos.y = _jumpStart.y + ((targetPos.y - _jumpStart.y) * _jumpHeightFromTarget.Evaluate(t));
                    _runnerRoot.position = pos;
                },
            1f, _jumpAnimTimeFromTarget).SetEase(Ease.Linear).OnComplete(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }

                _jumpingTween = null;
                _runner.SetTrigger("Grounded");
            });
        });
    }

    /// <summary>
    /// Rises 3 units straight up over 0.7 s from the current position, which becomes the landing
    /// point, then continues with SpinAttackAtTarget.
    /// </summary>
    public void SpinAttackAtTargetFull(Vector3 targetPos, Action onTargetHit = null, Action onComplete = null)
    {
        _runner.SetTrigger("SpinJump");

        AudioSource risingSource = null;

        if (_jumpAttackRising != null && _jumpAttackRising._audioClip != null)
        {
            // The callback captures the playing AudioSource so the rising sound can be stopped
            // when the rise ends.
            AudioPlayer.instance.PlaySoundEffect(_jumpAttackRising, 0f, 1f, src => { risingSource = src; });
        }

        _jumpStart = _runnerRoot.position;

        _jumpingTween = DOTween.To(() => _jumpStart,
            pos =>
            {
                _runnerRoot.position = pos;
            },
        _jumpStart + Vector3.up * 3f, 0.7f).SetEase(Ease.Linear).OnComplete(() =>
        {
            if (risingSource != null)
                risingSource.Stop();

            SpinAttackAtTarget(targetPos, onTargetHit, onComplete);
        });
    }

    public void SpinAttackAtTarget(Vector3 targetPos, Action onTargetHit = null, Action onComplete = null)
    {
        _runner.SetTrigger("SpinJump");

        if (_jumpAttack != null && _jumpAttack._audioClip != null)
        {
            AudioPlayer.instance.PlaySoundEffect(_jumpAttack);
        }

        AudioSource attackSource = null;

        // Starts from wherever the root is now, such as the top of the rise, and reaches the
        // target in a straight 0.2 s line.
        Vector3 highPos = _runnerRoot.position;

        //First finish jump to high point
        _jumpingTween = DOTween.To(() => 0f,
            t =>
            {
                _runnerRoot.position = Vector3.Lerp(highPos, targetPos, t);
            },
        1f, 0.2f).SetEase(Ease.Linear).OnComplete(() =>
        {
            if (onTargetHit != null)
            {
                onTargetHit();
            }

            _runner.SetTrigger("Fall");

            if (attackSource != null)
                attackSource.Stop();

            _jumpingTween = DOTween.To(() => 0f,
                t =>
                {
                    // Lands at the stored _jumpStart, not at highPos, so a direct call returns to
                    // the last stored start point.
                    Vector3 pos = Vector3.Lerp(targetPos, _jumpStart, t);
                    pos.y = _jumpStart.y + ((targetPos.y - _jumpStart.y) * _jumpHeightFromTarget.Evaluate(t));
                    _runnerRoot.position = pos;
                },
            1f, _jumpAnimTimeFromTarget).SetEase(Ease.Linear).OnComplete(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }

                _runner.SetTrigger("Grounded");
                _jumpingTween = null;
            });
        });
    }

    public void Jump(bool highJump = false, float height = -1)
    {
        _runner.SetTrigger(highJump ? "HighJump" : "SpinJump");

        // −1 means no height was given; use the default.
        if (height == -1f)
        {
            height = _defaultJumpHeight;
        }

        Vector3 startPos = _runnerRoot.position;

        DOTween.To(() => 0f,
            t =>
            {
                Vector3 pos = startPos;
                // Only y changes. The curve gives the fraction of height at time t. Example:
                // height 20 and curve value 0.5 raise the runner by 10.
                pos.y = startPos.y + (height * _jumpHeight.Evaluate(t));
                _runnerRoot.position = pos;
            },
        1f, _jumpAnimTime).SetEase(Ease.Linear).OnComplete(() =>
        {
            _runner.SetTrigger("Grounded");
        });
    }

    /// <summary>
    /// Steps up one level: run→rocket (turning on the speed effects), then rocket→ball. It matches
    /// the target against the config speeds exactly, so any other target is left as it is.
    /// </summary>
    public void IncreaseSpeedLevel(float delayTweens = 0f)
    {
        if (_runnerTargetSpeed == _runnerRunConfig._runnerSpeed)
        {
            ChangeSpeed(_runnerRocketConfig, delayTweens);

            if (!_runnerSpeedVfxOn)
                ToggleSpeedVfx(true);

            return;
        }

        if (_runnerTargetSpeed == _runnerRocketConfig._runnerSpeed)
        {
            ChangeSpeed(_runnerBallConfig, delayTweens);
        }
    }

    /// <summary>
    /// The base level: rocket with effects during free spins, otherwise run without effects.
    /// </summary>
    public void MoveAtNormalSpeed()
    {
        if (_slotMachine.IsFreeSpinning())
        {
            ChangeSpeed(_runnerRocketConfig);

            if (!_runnerSpeedVfxOn)
                ToggleSpeedVfx(true);
        }
        else
        {
            ChangeSpeed(_runnerRunConfig);

            if (_runnerSpeedVfxOn)
                ToggleSpeedVfx(false);
        }
    }

    public void ChangeSpeed(RunnerSpeedConfig newSpeed, float delayTweens = 0f)
    {
        _runnerTargetSpeed = newSpeed._runnerSpeed;
        _groundSpeedMod = newSpeed._groundSpeedMod;

        // Target speed and ground multiplier change at once, while the runner's x position tweens.
        // The reels holder waits an extra _machineTweenDelay so it moves after the runner.
        _runnerRoot.DOLocalMoveX(newSpeed._runnerXPos, _xPosTweenTime).SetDelay(delayTweens);
        _slotMachine._reelsHolder.DOLocalMoveX(newSpeed._runnerMachineXPos, _xPosTweenTime).SetDelay(_machineTweenDelay + delayTweens);
    }

    Action onCameraComplete;

    void CameraAnimComplete()
    {
        if (onCameraComplete != null)
            onCameraComplete();
    }

    public void AttachToEndTile(Transform t)
    {
        t.SetParent(GetEndTile(), true);
    }

    public Transform GetEndTile()
    {
        // The tile that is furthest along in scroll order, which is where objects that should
        // scroll in from off-screen are parented.
        return (_currentGroundTiles[_endMostTileIndex]._t);
    }

    /// <summary>
    /// Puts a springboard on the end-most tile, so it scrolls in with the ground, bounces the runner
    /// as it passes and goes once it is behind the looping barrier.
    /// </summary>
    public void SpawnSpringBoard()
    {
        Transform board = UnityEngine.Object.Instantiate<Transform>(_springBoardPrefab);
        board.position = GetEndTile().position;
        AttachToEndTile(board);
        // The barrier x becomes the board's removal point and the runner's x becomes its trigger
        // point.
        board.GetComponent<SpringBoardController>().Init(this, _loopingBarrier.position.x, _runnerT.position.x);
    }

    void OnTileBecomeInvisible(TileableGround _tile)
    {
        float halfEndMostWidth = _currentGroundTiles[_endMostTileIndex]._width / 2f;
        float halfCurrentWidth = _tile._width / 2f;
        // Places the tile so it sits flush against the end tile's right edge. Example: end tile at
        // local x 30, widths 10 and 10, gives 30 + 5 + 5 = 40.
        float newLoc = _currentGroundTiles[_endMostTileIndex]._t.localPosition.x + halfEndMostWidth + halfCurrentWidth;

        Vector3 newPos = _tile._t.localPosition;
        newPos.x = newLoc;

        _tile._t.localPosition = newPos;

        // The recycled tile is now last, so the next index becomes left-most and the recycled
        // index becomes end-most. Example with 4 tiles: left 3, end 2 becomes left 0, end 3.
        _leftMostTileIndex = ((_leftMostTileIndex == _highestPossibleIndex) ? 0 : _leftMostTileIndex + 1);
        _endMostTileIndex = ((_leftMostTileIndex == 0) ? _highestPossibleIndex : _leftMostTileIndex - 1);
    }

    void ToggleSpeedVfx(bool active)
    {
        for (int i = 0, iMax = _runnerSpeedParticles.Length; i < iMax; ++i)
        {
            ParticleSystem particle = _runnerSpeedParticles[i];
            // Emission stops at once. On turn-off, deactivating the object is handed to
            // HelperMethods.CallAfterDelay with 0.5, so it is not done here.
            particle.enableEmission = active;

            if (active)
            {
                particle.gameObject.SetActive(active);
            }
            else
            {
                HelperMethods.CallAfterDelay(() =>
                {
                    particle.gameObject.SetActive(active);
                }, 0.5f);
            }
        }

        for (int i = 0, iMax = _runnerSpeedVfx.Length; i < iMax; ++i)
        {
            _runnerSpeedVfx[i].SetActive(active);
        }

        _runnerSpeedVfxOn = active;
    }

    void OnSpinStart()
    {
        // Raises a walking runner to run but leaves rocket or ball speed as they are.
        if (_runnerTargetSpeed < _runnerRunConfig._runnerSpeed)
            ChangeSpeed(_runnerRunConfig);
    }

    void OnEndOfSpinSequenceDone()
    {
        _timeLastSpinEnded = Time.time;
    }

    void OnFreeSpinStart(int freeSpins)
    {
        MoveAtNormalSpeed();
    }

    void OnFreeSpinStop(double totalWin)
    {
        MoveAtNormalSpeed();
    }

    //Automatic trigger for ExplodeRingToRunner
    void OnPaylineSymbolAnimation(PaylineSymbolPositions payline, PaylineController.PaylineAnimationState state, int index)
    {
        // Only the Animate phase spawns rings; index 0 starts a new round, so symbols used before
        // can burst again.
        if (state._phase != PaylineController.PaylineAnimationPhase.Animate)
            return;

        if (index == 0)
            _usedSymbols.Clear();

        for (int i = 0; i < payline._paylineResult._count; ++i)
        {
            ReelSymbol currentSymbol = payline.GetSymbolForIdx(i);

            // Meeting a symbol that has already burst stops the rest of this payline.
            if (_usedSymbols.Contains(currentSymbol))
                return;

            _usedSymbols.Add(currentSymbol);

            Camera symbolsCamera = CameraLocator.instance._symbols;
            Vector3 screenPos = symbolsCamera.WorldToScreenPoint(currentSymbol.GetPosition(false));

            Camera cameraAbove = CameraLocator.instance._3DSceneAbove;
            // Sets the depth from the 3D camera to the runner's z plane, so the symbol's screen
            // point becomes a world point level with the runner.
            screenPos.z = _runnerT.position.z - cameraAbove.transform.position.z;

            // A z multiplier of 0 keeps this burst flat in the runner's plane.
            ExplodeRingToRunner(cameraAbove.ScreenToWorldPoint(screenPos), new Vector3(UnityEngine.Random.Range(0.9f, 2f), UnityEngine.Random.Range(0.9f, 2f), 0f));
        }
    }

    public void ExplodeRingsToRunner(Vector3 startPos, int numRings, float lowRange, float highRange, Action onComplete)
    {
        for (int i = 0; i < numRings; ++i)
        {
            // onComplete is passed to every ring, so it is called once per ring.
            ExplodeRingToRunner(startPos,
                                new Vector3(UnityEngine.Random.Range(lowRange, highRange), UnityEngine.Random.Range(lowRange, highRange), UnityEngine.Random.Range(lowRange, highRange)),
                                onComplete);
        }
    }

    public void ExplodeRingToRunner(Vector3 startPos, Vector3 dirMod, Action onComplete = null)
    {
        Transform ringT = UnityEngine.Object.Instantiate<Transform>(_ringPrefab);
        ringT.SetParent(_ringParent, false);
        ringT.position = startPos;

        RingController ring = ringT.GetComponent<RingController>();
        ring.Init(this, _runnerT.position.x);

        // Random unit direction with y made non-negative, so rings burst upward or sideways and
        // not downward.
        Vector3 dir = UnityEngine.Random.insideUnitSphere.normalized;
        dir.y = Mathf.Abs(dir.y);

        Vector3 fdir = new Vector3(dir.x * dirMod.x, dir.y * dirMod.y, dir.z * dirMod.z);

        Vector3 imPos = ringT.position + fdir;

        // First an ease-out burst lasting 0.2–0.52 s. Then a 0.5 s ease-in chase that reads the
        // runner's position every step, so it follows a moving runner.
        DOTween.Sequence().Append(ringT.DOMove(imPos, UnityEngine.Random.Range(0.2f, 0.52f)).SetEase(Ease.OutCirc))
            .Append(DOTween.To(() => 0f, t =>
            {
                ringT.position = Vector3.Lerp(imPos, _runnerT.position, t);
            }, 1f, 0.5f).SetEase(Ease.InCirc)).OnComplete(() =>
            {
                // After landing, the ring's OnGroundMove is added to the ground event so it
                // scrolls with the tiles.
                _onGroundMoved += ring.OnGroundMove;

                if (onComplete != null)
                    onComplete();
            });
    }

    /// <summary>
    /// Floors at 1. ChangeSpeed overwrites this value with the config's multiplier.
    /// </summary>
    public void IncrementGroundMod(float value)
    {
        _groundSpeedMod += value;

        if (_groundSpeedMod < 1f)
            _groundSpeedMod = 1f;
    }

    /// <summary>
    /// Floors at 0.1 so the speed ramp keeps moving.
    /// </summary>
    public void IncrementAcceleration(float value)
    {
        _runnerAccel += value;

        if (_runnerAccel < 0.1f)
            _runnerAccel = 0.1f;
    }

    public void DebugJumpToRandomSymbol()
    {
        // The integer Random.Range excludes its max, so reels 0–4 and rows 0–2.
        int randomReel = UnityEngine.Random.Range(0, 5);
        int randomIndex = UnityEngine.Random.Range(0, 3);

        ReelSymbol symbol = ReelManagerView.instance.GetSymbols(randomReel, false)[randomIndex];

        Vector3 targetPosition = symbol._SymbolRoot.position;

        JumpAtTarget(targetPosition);
    }

    public void DebugJump()
    {
        Jump();
    }

    public void DebugToggleCameraTransition()
    {
        // Ends a running bonus game, or forces the mini-game when none is running.
        if (SonicBonusGame.instance != null)
        {
            SonicBonusGame.instance.EndBonusGame();
        }
        else
        {
            SlotMachine.instance.ResetSymbolsAndPaylineForSpin();
            SlotMachine.instance.DebugForceMiniGame();
        }
    }

    public void ResetButton()
    {
        // Clearing both values skips the ramp, so the runner and ground stop on the next frame.
        _runnerTargetSpeed = 0f;
        _runnerCurrentSpeed = 0f;
    }
}
