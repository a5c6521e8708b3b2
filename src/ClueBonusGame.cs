/*
 * Runs a chest-picking bonus round whose whole outcome is fixed in advance by ClueBonusGameModel
 * when the component wakes, so each player pick only replays the next precomputed step. Awake
 * builds the model and the prize panels. Start spawns one chest per pick button and switches to
 * Playing. PickButtonOnClick advances _currentStep, animates that step's prize onto the panels and
 * calls CheckCompletion. When the last step is reached the state becomes Ending, the winnings are
 * credited, unpicked chests show the leftover draws, and timed coroutines tear the board down.
 * Picks and the idle highlight both run only while the state is Playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class ClueBonusGame : MiniGameBase
{
    [Header("Game config")]
    public TextAsset _configWeights;

    [Header("Gameplay objects")]
    [Divider("white",2)]
    public ProgressivePickChest _chestPrefab;
    public ProgressivePickPrize _prizePrefab;
    public ClueBonusGamePanel _panelPrefab;
    public Transform _panelsRoot;
    public Sprite[] _panelsSprite;
    public Color[] _panelsColors;
    public ParticleSystem[] _pickVFX;
    public ParticleSystem[] _landVFX;
    public ParticleSystem[] _trailVFX;
    public ParticleSystem[] _winVFX;
    public FCSoundClip[] _pickSVX;
    /// <summary>
    /// One bump sound per prize panel, filled in Start from the global good-pick sounds.
    /// </summary>
    private FCSoundClip[] _bumpSVX;
    public Transform _bumpSprite;
    public PickGameButton[] _pickButtons;
    public Transform _prizeViewsRoot;
    public ParticleSystem _highlightFx;

    [Header("UI config")]
    public RectTransform _uiRoot;
    public MiniGameTopBar _topBarPrefab;

    public enum State
    {
        Starting,
        Playing,
        Ending,
    }

    public event Action<ClueBonusGame, ProgressivePickChest, ClueBonusGameModel.Prize> OnChestPick;
    public event Action<ClueBonusGame> OnStart;

    private ClueBonusGameModel _model;
    /// <summary>
    /// Index into the model's step list. Step 0 is the initial step, so the first accepted pick
    /// shows _steps[1].
    /// </summary>
    private int _currentStep;

    private List<ProgressivePickChest> _chests = new List<ProgressivePickChest>();
    private List<ProgressivePickPrize> _prizeViews = new List<ProgressivePickPrize>();
    private List<ClueBonusGamePanel> _panels = new List<ClueBonusGamePanel>();

    private MiniGameTopBar _topBar;
    private TextBoxProxy _hintLabel;

    private State _state;
    /// <summary>
    /// Seconds left before another pick is accepted; Update counts it down.
    /// </summary>
    private float _pickChestDelay;

    /// <summary>
    /// Seconds until the next random chest highlight.
    /// </summary>
    private float _highLightTime;

    protected override void Awake()
    {
        if (!Application.isPlaying)
            return;

        // The model must exist before InitUI, which reads its prize list and first step.
        _model = new ClueBonusGameModel(_configWeights.text);
        _totalWinnings = (ObscuredDouble)_model._totalWinnings;
        base.Awake();
        InitUI();
    }

    protected override void Start()
    {
        if (!Application.isPlaying)
            return;

        base.Start();
        StartNewRound();

        // Example: with four prize slots and two good-pick sounds the array becomes sound 0, sound
        // 1, sound 1, sound 1. With no sounds every entry stays null.
        _bumpSVX = new FCSoundClip[_model.INITIAL_PRIZES.Count];
        var bumps = AudioPlayer.instance._globalAudio._goodPickSounds;
        for (int i = 0; i < _model.INITIAL_PRIZES.Count; i++)
        {
            if (bumps.Length == 0)
                continue;

            _bumpSVX[i] = i < bumps.Length ? bumps[i] : bumps[bumps.Length - 1];
        }
    }

    private void Update()
    {
        if (_pickChestDelay > 0f)
            _pickChestDelay -= Time.deltaTime;

        // Runs only while Playing, so chests destroyed after the game ends are never read here.
        if (_state == State.Playing)
        {
            _highLightTime -= Time.deltaTime;
            if (_highLightTime <= 0)
            {
                // Random.Range with ints excludes the upper bound, so every chest index can come
                // up. A chest that was already picked is skipped for this round rather than
                // redrawn.
                var randIndex = Random.Range(0, _chests.Count);
                var chest = _chests[randIndex];
                if (!chest._clickedByUser)
                {
                    var vfx = Instantiate(_highlightFx);
                    vfx.transform.parent = _prizeViewsRoot;
                    vfx.transform.position = chest.transform.position + new Vector3(-30, 40f, 0f);
                }

                _highLightTime = Random.Range(2f, 4f);
            }
        }
    }

    private void StartNewRound()
    {
        InitChests();
        _state = State.Playing;
        if (OnStart != null)
            OnStart(this);
    }

    #region UI
    private void InitUI()
    {
        if (_topBarPrefab != null)
        {
            _topBar = Instantiate(_topBarPrefab);
            _topBar.transform.SetParent(_uiRoot, false);
            _totalCoinsCreditBalance = _topBar._creditBalance;
            _hintLabel = _topBar._hintText;
        }

        // One panel per initial prize, showing the current bet times that prize's starting
        // multiplier; for example, a bet of 100 and a multiplier of 40 gives 4000. _panelsSprite
        // and _panelsColors need an entry for each index, and Fill builds four slots to match the
        // count that completes a prize.
        for (int i = 0; i < _model.INITIAL_PRIZES.Count; i++)
        {
            var panel = Instantiate(_panelPrefab);
            panel.gameObject.SetActive(true);
            panel.transform.SetParent(_panelsRoot, false);
            panel.Fill(_panelsSprite[i], _panelsColors[i], 4);
            panel.SetPrizeAmount(SlotMachine.instance._model._lastBetAmount * _model._steps[0]._prizes[i], false);
            _panels.Add(panel);
        }
    }

    private void HideUI()
    {
    }
    #endregion

    #region Picks
    private void InitChests()
    {
        foreach (var button in _pickButtons)
        {
            var chest = Instantiate(_chestPrefab);
            // The button's click goes to the chest's OnClickEvent, and PickButtonOnClick is
            // subscribed to the chest's OnClick.
            chest._t.SetParent(button.transform, false);
            chest._uGUIButton = button._button;
            chest._uGUIButton.onClick.AddListener(chest.OnClickEvent);
            chest.OnClick += PickButtonOnClick;
            chest.Show();
            chest.SetForPicking();
            _chests.Add(chest);
        }
    }

    /// <summary>
    /// Returns false when a click is rejected: outside Playing, or within 0.2 seconds of the
    /// previous accepted pick.
    /// </summary>
    private bool PickButtonOnClick(ProgressivePickChest chest)
    {
        if (_state != State.Playing)
            return false;

        if (_pickChestDelay > 0f)
            return false;

        _pickChestDelay = 0.2f;

        chest._clickedByUser = true;
        chest.Hide();

        // The step is chosen by pick order, not by which chest was clicked. step._prize decides
        // what this chest reveals.
        _currentStep++;
        var step = _model._steps[_currentStep];
        if (OnChestPick != null)
            OnChestPick(this, chest, step._prize);

        ShowPrize(step._prize, chest._uGUIButton.transform.position, false);

        switch (step._prize)
        {
            case ClueBonusGameModel.Prize.Wild:
                // A wild lights the next slot on every panel, with each trail taking one second.
                for (int i = 0; i < _panels.Count; i++)
                {
                    var panel = _panels[i];
                    PrizeReveal(i, chest, 1f, delay: 0f);
                }
                AudioPlayer.instance.PlaySoundEffect(_pickSVX[3], 0, 1, null, null, 0, 1, 0f, null, AudioPlayer.SoundGroup.Important);
                break;

            case ClueBonusGameModel.Prize.Bump:
                chest._clickFxPrefab = _pickVFX[0];
                AudioPlayer.instance.PlaySoundEffect(_pickSVX[3], 0, 1, null, null, 0, 1, 0f, null, AudioPlayer.SoundGroup.Important);

                // Jumps any bump sequence still running to its end before the sprite is reset
                // below the panels for a new one.
                DOTween.Complete("bump_seq");
                _bumpSprite.gameObject.SetActive(true);
                var bumpPos = _bumpSprite.position;
                bumpPos.y = -500;
                _bumpSprite.position = bumpPos;

                var bumpSeq = DOTween.Sequence()
                    .SetDelay(1f)
                    .SetId("bump_seq")
                    .OnComplete(() => {
                        _bumpSprite.gameObject.SetActive(false);
                    });

                // After a one-second delay the sprite visits the panels from last to first, 0.7
                // seconds each. A step always holds four prizes, so the tour lasts 3.8 seconds.
                for (int i = step._prizes.Count - 1; i >= 0; i--)
                {
                    // Copy of the loop variable for the callback, because a lambda capturing i
                    // directly would see its final value.
                    int index = i;
                    var panel = _panels[i];
                    var stepPrize = step._prizes[i];
                    var tween = _bumpSprite.DOMove(panel._bumpPos.position, 0.7f)
                        .SetEase(Ease.InOutElastic)
                        .OnComplete(() =>
                        {
                            // A bump step already holds multipliers raised by 1.5, so 40 becomes
                            // 60 and the panel counts up to 60 times the bet.
                            panel.SetPrizeAmount(stepPrize * SlotMachine.instance._model._lastBetAmount, true);
                            AudioPlayer.instance.PlaySoundEffect(_bumpSVX[index], 0, 1, null, null, 0, 1, 0f, null, AudioPlayer.SoundGroup.Important); ;
                        });
                    bumpSeq.Append(tween);
                }
                break;

            case ClueBonusGameModel.Prize.FirstPrize:
                // Prize names map to panel indices 0 to 3, and the reveal lights the next slot on
                // that panel.
                PrizeReveal(0, chest);
                AudioPlayer.instance.PlaySoundEffect(_pickSVX[0], 0, 1, null, null, 0, 1, 0f, null, AudioPlayer.SoundGroup.Important);
                break;

            case ClueBonusGameModel.Prize.SecondPrize:
                PrizeReveal(1, chest);
                AudioPlayer.instance.PlaySoundEffect(_pickSVX[1], 0, 1, null, null, 0, 1, 0f, null, AudioPlayer.SoundGroup.Important);
                break;

            case ClueBonusGameModel.Prize.ThirdPrize:
                PrizeReveal(2, chest);
                AudioPlayer.instance.PlaySoundEffect(_pickSVX[2], 0, 1, null, null, 0, 1, 0f, null, AudioPlayer.SoundGroup.Important);
                break;

            case ClueBonusGameModel.Prize.FourthPrize:
                PrizeReveal(3, chest);
                AudioPlayer.instance.PlaySoundEffect(_pickSVX[3], 0, 1, null, null, 0, 1, 0f, null, AudioPlayer.SoundGroup.Important);
                break;
        }

        CheckCompletion();
        return true;
    }

    /// <summary>
    /// Flies a trail effect from the chest to the panel's next slot. The slot's pop-in is delayed
    /// by animTime plus delay so it appears as the trail lands; the landing effect then spawns and
    /// the trail is destroyed.
    /// </summary>
    private void PrizeReveal(int index, ProgressivePickChest chest, float animTime = 0.7f, float delay = 0f)
    {
        var panel = _panels[index];
        var landPosition = panel.RevealNext(animTime + delay);
        // The chest's click effect is picked by the same panel index.
        chest._clickFxPrefab = _pickVFX[index];
        var trailVFX = Instantiate(_trailVFX[index]);
        var trailT = trailVFX.transform;
        trailT.position = chest._uGUIButton.transform.position;

        trailT
            .DOMove(landPosition, animTime)
            .SetDelay(delay)
            .OnComplete(() =>
            {
                var landVFX = Instantiate(_landVFX[index]);
                var landT = landVFX.transform;
                landT.position = landPosition;
                Destroy(trailT.gameObject);
            });
    }

    private void CheckCompletion()
    {
        if (_state != State.Playing)
            return;

        // The game ends once the last precomputed step has been shown; earlier picks fall through.
        if (_currentStep == _model._steps.Count - 1)
        {
            // Leaving Playing first blocks further picks and stops the highlight in Update.
            _state = State.Ending;
            AnimateWinPanel();
            AddCoins(_model._totalWinnings);
            // Timeline from here: leftover prizes appear after 0.7 s, EndGame is started with 3.5
            // s, and chests, prize views and panels are destroyed after 4.6 s. The win panel
            // itself waits 1.5 s before its effects start.
            StartCoroutine(ShowAllPrizesCor(0.7f));
            StartCoroutine(EndGame(3.5f));
            HideAllChestsAndPrizes(4.6f);
            HideUI();
            UnsetChestsForPicking();
        }
    }

    private IEnumerator ShowAllPrizesCor(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Unpicked chests, in list order, take successive draws the model made after completion,
        // shown grayed.
        int unrevealedIndex = 0;
        foreach (var chest in _chests)
        {
            if (!chest._clickedByUser)
            {
                ShowPrize(_model._unrevealedPrizes[unrevealedIndex], chest._uGUIButton.transform.position, true);
                chest.Hide();
                unrevealedIndex++;
            }
        }
    }

    private void AnimateWinPanel()
    {
        var step = _model._steps[_model._steps.Count - 1];
        // WinIndex returns the first panel whose count reached the completion count.
        var winIndex = _model.WinIndex(step);
        _panels[winIndex].AnimateWin(_winVFX[winIndex]);
    }

    private void HideAllPrizes()
    {
        foreach (var prize in _prizeViews)
        {
            Destroy(prize.gameObject);
        }

        _prizeViews.Clear();
    }

    private void HidePanelsUI()
    {
        if (_panelsRoot != null)
            _panelsRoot.gameObject.SetActive(false);
    }

    private void HideAllChestsAndPrizes(float delay)
    {
        StartCoroutine(HideAllChestsAndPrizesCor(delay));
    }

    private IEnumerator HideAllChestsAndPrizesCor(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Runs well after the 0.7 s reveal, so every prize view created by then is in _prizeViews
        // and gets destroyed.
        foreach (var chest in _chests)
        {
            Destroy(chest.gameObject);
        }

        HideAllPrizes();

        HidePanelsUI();
    }

    /// <summary>
    /// Spawns a prize view at a world position and keeps it for cleanup. Nothing is shown when no
    /// prefab is assigned.
    /// </summary>
    private void ShowPrize(ClueBonusGameModel.Prize prize, Vector3 position, bool grayed)
    {
        if (_prizePrefab == null)
            return;

        var view = Instantiate(_prizePrefab);
        view.transform.parent = _prizeViewsRoot;
        view.transform.position = position;
        // Selects the view's entry whose tag matches the prize name, ignoring case; for example,
        // "bump" matches Prize.Bump.
        view.Show(0, 1, grayed, p => p._tag.ToLower() == prize.ToString().ToLower());

        _prizeViews.Add(view);
    }

    private void UnsetChestsForPicking()
    {
        foreach (var chest in _chests)
        {
            chest.UnsetForPicking();
        }
    }
    #endregion

    private void AddCoins(double coins)
    {
        var creditBalance = _totalCoinsCreditBalance;
        // The sprite tag is passed only when the tournament check passes; otherwise an empty
        // suffix is passed.
        var coinSprite = TournamentDataManager.instance.GuamStyleTournamentPoints() ? "<sprite=0>" : string.Empty;
        creditBalance.AddCredits(coins, true, false, CreditBalanceModel.Giver.SlotMachineWin, coinSprite);
    }

    public void SetHintText(string text)
    {
        // Without a top bar there is no label, so hints are dropped.
        if (_hintLabel == null)
            return;

        _hintLabel.text = text;
    }

    public void ShowMiddleText(string text)
    {
    }

}
