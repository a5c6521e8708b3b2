using System;
using UnityEngine;

/// <summary>
/// Plays a symbol's landing animation on it as its reel stops, for the symbols that a
/// SymbolLandAnimationContainer of the machine has one for, unless a listener says no.
/// </summary>
public class SymbolLandAnimation : MonoBehaviour
{
    public static SymbolLandAnimation instance;

    /// <summary>
    /// Asked with the reel and the row; every listener must agree for the animation to play.
    /// </summary>
    public event Func<int, int, bool> ShouldPlayAnimationForSymbol;
    public event Action<SymbolLandAnimator, ReelSymbol> OnAnimationCreated;

    private SlotMachine _slotMachine;

    void Awake()
    {
        instance = this;
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnReelStop += OnReelStop;
    }

    void OnDestroy()
    {
        _slotMachine.OnReelStop -= OnReelStop;
    }

    private void OnReelStop(int reelId)
    {
        SymbolLandAnimationContainer[] containers = FindObjectsOfType<SymbolLandAnimationContainer>();
        if (containers.Length == 0)
        {
            return;
        }

        ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(reelId);
        for (int row = 0; row < symbols.Length; row++)
        {
            ReelSymbol symbol = symbols[row];
            SymbolLandAnimator prefab = null;
            for (int i = 0; i < containers.Length && prefab == null; i++)
            {
                prefab = containers[i].GetAnimation(symbol._SymbolValue);
            }

            if (prefab == null || !ShouldPlay(reelId, row))
            {
                continue;
            }

            SymbolLandAnimator anim = Instantiate(prefab);
            anim.transform.SetParent(symbol._SymbolRoot, false);
            anim.transform.localPosition = Vector3.zero;

            if (OnAnimationCreated != null)
            {
                OnAnimationCreated(anim, symbol);
            }
        }
    }

    private bool ShouldPlay(int reelId, int row)
    {
        if (ShouldPlayAnimationForSymbol == null)
        {
            return true;
        }

        foreach (Func<int, int, bool> should in ShouldPlayAnimationForSymbol.GetInvocationList())
        {
            if (!should(reelId, row))
            {
                return false;
            }
        }
        return true;
    }
}
