using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Logs the results of every spin while it lives (ReelSpinManager makes one when results logging is
/// on): the board's strip positions, the wins added while the spin is shown, and the total.
/// </summary>
public class ReelSpinResultsWriter : MonoBehaviour
{
    public class ReelSpinResults
    {
        public int _spin;
        public string _theme;
        public List<int> _reelPositions = new List<int>();
        public double _bet;
        public double _win;
        public double _featureWin;
    }

    public static ReelSpinResultsWriter instance { get; set; }

    private ReelSpinResults _current = new ReelSpinResults();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void AddWinInfo(double winAmount, bool featureWin)
    {
        if (featureWin)
        {
            _current._featureWin += winAmount;
        }
        else
        {
            _current._win += winAmount;
        }
    }

    public void ResetWin()
    {
        _current._win = 0;
        _current._featureWin = 0;
    }

    /// <summary>
    /// Closes the shown spin: logs it with the machine's strip positions and bet (and extraWin more
    /// won), and starts the next.
    /// </summary>
    public void CalculateSpinInfo(double extraWin)
    {
        SlotMachineModel model = SlotMachine.instance._model;
        _current._spin = model._numSpins;
        _current._theme = model._themeConfig._id;
        _current._reelPositions.AddRange(model._symbolCollectionManagerModel._lastFinalBoardPositions);
        _current._bet = model._lastBetAmount;
        _current._win += extraWin;
        FC.Debug.LogFormat("ReelSpinResultsWriter: spin {0} {1} bet {2:N0} positions [{3}] win {4:N0} feature {5:N0}",
            _current._spin, _current._theme, _current._bet, string.Join(",", _current._reelPositions), _current._win, _current._featureWin);
        _current = new ReelSpinResults();
    }
}
