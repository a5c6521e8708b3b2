using System;
using UnityEngine;

/// <summary>
/// A machine's lobby card: its art, the border drawn behind it, the mask and root of its
/// animation, and the jackpot counter it shows while the machine has a progressive jackpot.
/// </summary>
public class ThemeSelectorCard : MonoBehaviour
{
    public Transform _border;
    public CardMask _mask;
    public Transform _animationRoot;
    public JackpotCounter _counter;

    /// <summary>
    /// Shows the counter for the tournament's jackpot, or for a saved jackpot key and amount; with
    /// neither (and no override) it is hidden. onCounter gets the counter that shows.
    /// </summary>
    public void SetProgressive(UITileNew tile, Tournament tournament, bool showCounterOverride, Action<JackpotCounter> onCounter, string key, double amount = 0)
    {
        if (_counter == null)
        {
            return;
        }

        if (tournament != null)
        {
            key = tournament.key;
        }

        if (string.IsNullOrEmpty(key) && !showCounterOverride)
        {
            _counter.gameObject.SetActive(false);
            return;
        }

        _counter.gameObject.SetActive(true);
        if (!string.IsNullOrEmpty(key) && JackpotCounterManager.instance != null)
        {
            JackpotCounterManager.instance.SetCounter(key, _counter);
        }
        if (amount > 0)
        {
            _counter.SetAmount(amount, 0);
        }

        if (onCounter != null)
        {
            onCounter(_counter);
        }
    }
}
