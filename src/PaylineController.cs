using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a spin's winning paylines: for a number of pulses every win is drawn and its symbols play
/// their win animation together, then the done-showing callbacks run; when asked to loop, the wins
/// go on one at a time until the next spin. The machine's message line tells the win on show (or how
/// many lines won, while all show together). Subclasses draw the lines.
/// </summary>
public class PaylineController : MonoBehaviour
{
    public enum PaylineAnimationPhase
    {
        Animate,
        Cycle
    }

    /// <summary>
    /// Where the showing is: the pulse of all the wins together (Animate), or one win at a time
    /// afterwards (Cycle).
    /// </summary>
    public class PaylineAnimationState
    {
        public int _pulseNumber;
        public PaylineAnimationPhase _phase;
    }

    [Serializable]
    public class PaylineColors
    {
        public Color[] _colors;
    }

    /// <summary>
    /// Set by the subclass that draws the lines.
    /// </summary>
    public static PaylineController instance;

    public int _NUM_PULSES = 2;
    public float _PAYLINE_WIDTH = UiManagerSlotMachine.PAYLINE_WIDTH;
    public PaylineColors _colorsPrefab;
    public List<SymbolHighlight> _symbolHighlights = new List<SymbolHighlight>();

    [HideInInspector]
    public Transform _t;
    [HideInInspector]
    public float _originalZ;
    [HideInInspector]
    public bool _arePaylinesShown;

    private readonly List<Action> _doneCallbacks = new List<Action>();
    private readonly List<Action> _doneOnceCallbacks = new List<Action>();
    private readonly List<ReelSymbol> _animatedSymbols = new List<ReelSymbol>();
    private List<PaylineSymbolPositions> _paylines = new List<PaylineSymbolPositions>();
    private IEnumerator _showCor;
    private bool _stopAfterNext;

    protected int _NUM_REELS
    {
        get { return SlotMachine.instance._model._reelsConfig._NumReels; }
    }

    protected virtual void Awake()
    {
        _t = transform;
        _originalZ = _t.localPosition.z;
    }

    /// <summary>
    /// Called when a showing of results has done its pulses (when it was asked to call back). A
    /// callback added once is removed after its call.
    /// </summary>
    public void AddDoneShowingResultsCallback(Action callback, bool once)
    {
        RemoveDoneShowingResultsCallback(callback);
        (once ? _doneOnceCallbacks : _doneCallbacks).Add(callback);
    }

    public void RemoveDoneShowingResultsCallback(Action callback)
    {
        _doneCallbacks.Remove(callback);
        _doneOnceCallbacks.Remove(callback);
    }

    /// <summary>
    /// Shows the wins, replacing those on screen unless addToShown. With loop they go on one at a
    /// time after the pulses until hidden; playWinLineSounds plays a whoosh as the lines appear;
    /// autoSpinOnDone calls the done-showing callbacks after the pulses (the machine spins again
    /// from one when it should).
    /// </summary>
    public void ShowPaylineResults(List<PaylineResult> results, bool addToShown, bool loop = false, bool playWinLineSounds = true, bool autoSpinOnDone = false)
    {
        if (!addToShown)
        {
            Hide();
        }
        else if (_showCor != null)
        {
            StopCoroutine(_showCor);
        }

        if (results != null)
        {
            for (int i = 0; i < results.Count; i++)
            {
                if (results[i]._symbolPositions.Length > 0)
                {
                    _paylines.Add(new PaylineSymbolPositions(results[i]));
                }
            }
        }

        _stopAfterNext = false;
        _showCor = ShowResultsCor(loop, playWinLineSounds, autoSpinOnDone);
        StartCoroutine(_showCor);
    }

    private IEnumerator ShowResultsCor(bool loop, bool playWinLineSounds, bool callDoneCallbacks)
    {
        PaylineAnimationState state = new PaylineAnimationState { _phase = PaylineAnimationPhase.Animate };

        if (_paylines.Count > 0)
        {
            if (playWinLineSounds && (SlotMachine.instance.ShouldPlayWinLineWhooshSound == null || SlotMachine.instance.ShouldPlayWinLineWhooshSound()))
            {
                AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._winLineWoosh);
            }

            for (int pulse = 0; pulse < _NUM_PULSES && !_stopAfterNext; pulse++)
            {
                state._pulseNumber = pulse;
                for (int i = 0; i < _paylines.Count; i++)
                {
                    ShowPaylineAndSymbols(_paylines[i], state, i);
                }

                yield return new WaitForSeconds(SlotMachine._paylineAnimTime);
                HidePayline();
            }
        }

        if (callDoneCallbacks)
        {
            CallDoneCallbacks();
        }

        state._phase = PaylineAnimationPhase.Cycle;
        state._pulseNumber = 0;
        while (loop && !_stopAfterNext && _paylines.Count > 0)
        {
            for (int i = 0; i < _paylines.Count && !_stopAfterNext; i++)
            {
                ShowPaylineAndSymbols(_paylines[i], state, i);
                yield return new WaitForSeconds(SlotMachine._paylineAnimTime);
                HidePayline();
            }
            state._pulseNumber++;
        }

        _showCor = null;
    }

    private void CallDoneCallbacks()
    {
        List<Action> callbacks = new List<Action>(_doneCallbacks);
        callbacks.AddRange(_doneOnceCallbacks);
        _doneOnceCallbacks.Clear();
        for (int i = 0; i < callbacks.Count; i++)
        {
            callbacks[i]();
        }
    }

    private void ShowPaylineAndSymbols(PaylineSymbolPositions payline, PaylineAnimationState state, int index)
    {
        PaylineResult result = payline._paylineResult;
        bool inARow = result._match == PaylineResultMatchType.InARow;

        if (inARow)
        {
            ShowInARowMatchPayline(payline, index == 0, index);
        }
        else
        {
            ShowScatterMatchPayline(payline);
        }

        int count = inARow ? Mathf.Min(result._count, payline._symbols.Length) : payline._symbols.Length;
        for (int i = 0; i < count; i++)
        {
            ReelSymbol symbol = payline.GetSymbolForIdx(i);
            symbol.PlaySymbolAnim(GetSymbolHighlight(symbol, result._reelPositions[i], payline._symbols[i]), state);
            if (!_animatedSymbols.Contains(symbol))
            {
                _animatedSymbols.Add(symbol);
            }
        }

        if (state._phase == PaylineAnimationPhase.Animate && _paylines.Count > 1)
        {
            if (index == 0)
            {
                double total = 0;
                for (int i = 0; i < _paylines.Count; i++)
                {
                    total += _paylines[i]._paylineResult._payOut * SlotMachine.instance._model._lastBetAmount;
                }
                UiManager.instance.ShowTextXPaylinesWinsY(_paylines.Count, total);
            }
        }
        else
        {
            UiManager.instance.ShowTextXPaysY(result._count, SymbolName(result._symbol), result._payOut * SlotMachine.instance._model._lastBetAmount, result._paylineId);
        }

        if (SlotMachine.instance.OnPaylineAnimate != null)
        {
            SlotMachine.instance.OnPaylineAnimate(payline, state, index);
        }
    }

    /// <summary>
    /// The machine's name for a symbol, as its paytable shows it.
    /// </summary>
    private static string SymbolName(SymbolValue value)
    {
        foreach (Symbol symbol in SlotMachine.instance._themeConfig._symbols)
        {
            if (symbol != null && symbol._value == value)
            {
                return symbol._name;
            }
        }
        return value.ToString();
    }

    /// <summary>
    /// The highlight over that cell of the board (reel by reel, rows top down), placed on the
    /// symbol; null when the view has none for it.
    /// </summary>
    private SymbolHighlight GetSymbolHighlight(ReelSymbol symbol, int reel, int row)
    {
        int rows = SlotMachine.instance._model._reelsConfig._Reels[reel]._NumSymbolsVisible;
        int index = reel * rows + row;
        if (index >= _symbolHighlights.Count || _symbolHighlights[index] == null)
        {
            return null;
        }

        SymbolHighlight highlight = _symbolHighlights[index];
        highlight.Setup(_t.InverseTransformPoint(symbol.GetPosition()), reel, row);
        highlight._go.SetActive(true);
        highlight._visible = true;
        return highlight;
    }

    /// <summary>
    /// Stops showing results: lines, symbol animations and highlights go.
    /// </summary>
    public void Hide()
    {
        if (_showCor != null)
        {
            StopCoroutine(_showCor);
            _showCor = null;
        }

        HidePayline();
        _paylines = new List<PaylineSymbolPositions>();

        UiManagerSlotMachine ui = UiManager.instance != null ? UiManager.instance._slotMachineUi : null;
        if (ui != null && ui._xPaysY != null && ui._youWonX != null)
        {
            ui._xPaysY.gameObject.SetActive(false);
            ui._youWonX.gameObject.SetActive(false);
        }

        for (int i = 0; i < _animatedSymbols.Count; i++)
        {
            if (_animatedSymbols[i] != null)
            {
                _animatedSymbols[i].StopAllCoroutines();
                _animatedSymbols[i].ShowSymbol();
            }
        }
        _animatedSymbols.Clear();

        for (int i = 0; i < _symbolHighlights.Count; i++)
        {
            if (_symbolHighlights[i] != null)
            {
                _symbolHighlights[i].Hide();
            }
        }
    }

    /// <summary>
    /// The wins on screen finish the pass they are in, and then no more are shown.
    /// </summary>
    public void StopAfterNextAnimFinishes()
    {
        _stopAfterNext = true;
    }

    /// <summary>
    /// Readies the view's symbol highlights for the machine: under this object and hidden.
    /// </summary>
    public void SetupSymbolHighlightSprites()
    {
        for (int i = 0; i < _symbolHighlights.Count; i++)
        {
            if (_symbolHighlights[i] != null)
            {
                _symbolHighlights[i]._t.SetParent(_t, false);
                _symbolHighlights[i].Hide();
            }
        }
    }

    /// <summary>
    /// Back to the depth the view gave, in front of the reels.
    /// </summary>
    public void SetZ()
    {
        Vector3 pos = _t.localPosition;
        _t.localPosition = new Vector3(pos.x, pos.y, _originalZ);
    }

    protected virtual void ShowPayline()
    {
        _arePaylinesShown = true;
    }

    protected virtual void HidePayline()
    {
        _arePaylinesShown = false;
    }

    protected virtual void ShowInARowMatchPayline(PaylineSymbolPositions payline, bool firstItem, int index)
    {
        ShowPayline();
    }

    protected virtual void ShowScatterMatchPayline(PaylineSymbolPositions payline)
    {
        ShowPayline();
    }
}
