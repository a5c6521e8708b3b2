/*
 * Plays the to-bonus sound at half volume when a spin's summary has minigame plays. It answers the
 * slot machine's bonus-accent query with false.
 */
using UnityEngine;

public class CustomBonusSounds : MonoBehaviour
{
    public FCSoundClip _toBonusGame = null;
    
    private SlotMachine _slotMachine;

    void Awake()
    {
        _slotMachine = SlotMachine.instance;

        _slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
        _slotMachine.ShouldPlayBonusGameWinAccent += ShouldPlayBonusGameWinAccent;
    }

    void OnDestroy()
    {
        _slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
        _slotMachine.ShouldPlayBonusGameWinAccent -= ShouldPlayBonusGameWinAccent;
    }

    /// <summary>
    /// This returns false for every query.
    /// </summary>
    private bool ShouldPlayBonusGameWinAccent()
    {
        return false;
    }

    private void OnAfterSpinResultCalculation(System.Collections.Generic.List<PaylineResult> results, SpinResultSummary summary)
    {
        // Any non-zero value triggers the sound, negative values included.
        if (summary._minigamePlays != 0)
        {
            AudioPlayer.instance.PlaySoundEffect(_toBonusGame, 0.5f);
        }
    }
}
