/*
 * Plays the landing and pulse effects for the symbol-count free spin mechanic, then restores the
 * symbols afterwards. Awake finds the mechanic on the machine's model and hooks three machine
 * events, but it returns before subscribing if the mechanic is missing. When a reel stops, a land
 * sound plays if that reel holds recorded matches. When all reels have stopped, the blocking
 * coroutine moves each matching symbol to the overlay layer, shifts it on z and scales it up and
 * back, one row at a time. OnPayout later puts each moved symbol back on the symbol layer at its
 * saved position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class CustomSymbolFreeSpinsPulse : MonoBehaviour
{
    public FCSoundClip _landSound;
    public FCSoundClip _pulseSound;

    private CustomSymbolFreeSpins _symbolFreeSpins;
    private SlotMachine _slotMachine;

    private SymbolValue _symbol;
    /// <summary>
    /// Seconds for each half of the pulse and for the wait between rows; one full pulse takes twice
    /// this.
    /// </summary>
    private float _animationLength = 0.15f;

    List<int> _winningReels = new List<int>();
    /// <summary>
    /// Pairs each moved symbol with its local position from before the move, so OnPayout can undo
    /// the move.
    /// </summary>
    List<KeyValuePair<ReelSymbol, Vector3>> _animatedSymbols = new List<KeyValuePair<ReelSymbol, Vector3>>();

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _symbolFreeSpins = _slotMachine._model.GetCustomMechanics<CustomSymbolFreeSpins>();

        if (_symbolFreeSpins == null)
        {
            FC.Debug.LogError("Custom symbol free spin mechanic not found.");
            return;
        }

        _symbol = _symbolFreeSpins._symbol;
        _slotMachine.OnReelStop += OnReelStop;
        _slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
        _slotMachine.OnPayout += OnPayout;
    }

    void OnReelStop(int reelId)
    {
        // Reads the lists filled by the mechanic's post-process step; a reel id repeats once per
        // match, but Contains needs only one.
        if (_symbolFreeSpins._reelPositions.Contains(reelId) && _landSound._audioClip != null)
            AudioPlayer.instance.PlaySoundEffect(_landSound);
    }

    IEnumerator OnReelsStopBlocking()
    {
        _winningReels.Clear();

        if (_symbolFreeSpins._triggered)
        {
            // Builds a distinct list of reels from the per-symbol positions, so [1,1,3] becomes
            // [1,3].
            for (int i = 0; i < _symbolFreeSpins._reelPositions.Count; i++)
            {
                if (!_winningReels.Contains(_symbolFreeSpins._reelPositions[i]))
                    _winningReels.Add(_symbolFreeSpins._reelPositions[i]);
            }

            if (_pulseSound._audioClip != null)
                AudioPlayer.instance.PlaySoundEffect(_pulseSound);

            for (int i = 0; i < _winningReels.Count; i++)
            {
                int reelId = _winningReels[i];
                // The row count comes from the reel config rather than the board, and every
                // visible row is visited.
                int numSymbolsPerReel = _slotMachine._model._reelsConfig._Reels[reelId]._NumSymbolsVisible;

                for (int row = 0; row < numSymbolsPerReel; row++)
                {
                    ReelSymbol symbol = ReelManagerView.instance.GetSymbols(reelId)[row];

                    if (symbol._SymbolValue == _symbol)
                    {
                        HelperMethods.ChangeLayer(symbol.gameObject, Layers.reelsOverlay);
                        Vector3 originalPos = symbol._SymbolRoot.localPosition;
                        // The position is saved before this shift so that ResetSymbol can return
                        // the symbol exactly.
                        symbol._SymbolRoot.Translate(0, 0, -170);
                        HOTween.To(symbol._SymbolRoot, _animationLength, new TweenParms().Prop("localScale", new Vector3(1.5f, 1.5f, 1.5f)).Ease(EaseType.EaseOutQuint));
                        // The delay makes this tween start when the first one ends, which gives a
                        // grow-then-shrink pulse lasting twice _animationLength.
                        HOTween.To(symbol._SymbolRoot, _animationLength, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseInQuint).Delay(_animationLength));
                        _animatedSymbols.Add(new KeyValuePair<ReelSymbol, Vector3>(symbol, originalPos));
                    }

                    // The wait runs for every visible row, including rows without the symbol, so a
                    // three-row reel always takes three steps.
                    yield return new WaitForSeconds(_animationLength);
                }
            }
        }
    }

    void ResetSymbol(ReelSymbol symbol, Vector3 originalPosition)
    {
        HelperMethods.ChangeLayer(symbol.gameObject, Layers.symbols);
        symbol._SymbolRoot.localPosition = originalPosition;
    }

    void OnPayout()
    {
        if (_animatedSymbols.Count > 0)
        {
            for (int i = 0; i < _animatedSymbols.Count; i++)
                ResetSymbol(_animatedSymbols[i].Key, _animatedSymbols[i].Value);

            _animatedSymbols.Clear();
        }
    }

    void OnDestroy()
    {
        _slotMachine.OnReelStop -= OnReelStop;
        _slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
        _slotMachine.OnPayout -= OnPayout;
    }
}
