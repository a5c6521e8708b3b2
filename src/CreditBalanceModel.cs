/// <summary>
/// The player's coins: the saved balance (PersistedData.numCoins) that bets are taken from and wins
/// paid into. The total-credits meter registers itself as _view.
/// </summary>
public class CreditBalanceModel
{
    /// <summary>
    /// Who gives the coins; the meter times its count-up by it.
    /// </summary>
    public enum Giver
    {
        SlotMachineWin,
        Other
    }

    public CreditBalance _view;

    private bool _modelOnly;

    /// <summary>
    /// With modelOnly the meter is never told; callers show the coins themselves.
    /// </summary>
    public CreditBalanceModel(bool modelOnly)
    {
        _modelOnly = modelOnly;
    }

    /// <summary>
    /// Adds amount (negative to take a bet) to the saved balance. With immediately the meter shows it
    /// now: at once, or counting up in steps of countUpStep when that is set; otherwise the caller
    /// moves the meter when it shows the win (coin spew, win count-up).
    /// </summary>
    public void AddCredits(double amount, bool immediately = false, Giver giver = Giver.SlotMachineWin, double countUpStep = 0, bool playCoinSounds = false)
    {
        PersistedData data = DataPersister.instance._data;
        data.numCoins += amount;

        if (immediately && !_modelOnly && _view != null)
        {
            _view.AddCredits(amount, countUpStep <= 0, playCoinSounds, giver, string.Empty, countUpStep);
        }

        Brain.instance.SaveSoon();
    }
}
