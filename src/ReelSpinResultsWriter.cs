using UnityEngine;

/// <summary>
/// Logs the results of every spin while it lives (ReelSpinManager makes one when results logging is
/// on): the wins added while the spin is shown, and the total. Nothing in this game feeds it (the
/// README says why).
/// </summary>
public class ReelSpinResultsWriter : MonoBehaviour
{
    public class ReelSpinResults
    {
        public double _win;
        public double _featureWin;
    }

    public static ReelSpinResultsWriter instance { get; set; }

    private ReelSpinResults _current = new ReelSpinResults();

    private void Awake()
    {
        instance = this;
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
        _current = new ReelSpinResults();
    }

    /// <summary>
    /// Closes the shown spin: logs it (with extraWin more won) and starts the next.
    /// </summary>
    public void CalculateSpinInfo(double extraWin)
    {
        FC.Debug.LogFormat("ReelSpinResultsWriter: {0} win {1:N0} feature {2:N0}",
            SlotMachine.instance._themeId, _current._win + extraWin, _current._featureWin);
        ResetWin();
    }
}
