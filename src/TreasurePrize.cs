using UnityEngine;

/// <summary>
/// A prize of some type and quantity (coins, experience, tournament points, VIP points, max bets or
/// keys) that a bonus game or gift gives out from where it sits on screen.
/// </summary>
public class TreasurePrize : MonoBehaviour
{
    public TreasurePrizeType _type = TreasurePrizeType.CoinVariableAmount;
    public double _quantity;

    private bool _addToBank = true;

    /// <summary>
    /// Sets the quantity; without addToBank coins are shown but not added to the player's coins.
    /// </summary>
    public void SetQuantity(double quantity, bool addToBank)
    {
        _quantity = quantity;
        _addToBank = addToBank;
    }

    /// <summary>
    /// Gives the prize: into the player's data when syncType has Model, onto the meters when it has
    /// View (the credits, or in free spins their meter, count up, or at once with immediately).
    /// </summary>
    public void GivePrize(Transform from, SyncType syncType, CreditBalanceModel.Giver giver, bool immediately, bool playSounds)
    {
        Brain brain = Brain.instance;
        bool model = (syncType & SyncType.Model) != 0;
        bool view = (syncType & SyncType.View) != 0;
        double coins = _type == TreasurePrizeType.CoinVariableAmount ? _quantity
            : _type == TreasurePrizeType.MaxBet ? _quantity * brain._slotMachineModel._maxBetAmount : 0;

        if (coins > 0)
        {
            if (model && _addToBank)
            {
                brain._credits.AddCredits(coins, false, giver);
            }
            if (view && CreditBalance.instanceTotalCredits != null)
            {
                // In free spins the coins join their meter, whose total the credits take when they end.
                CreditBalance meter = brain._slotMachineModel._isFreeSpinningOrWonFreeSpins ? CreditBalance.instanceFreeSpin : CreditBalance.instanceTotalCredits;
                meter.AddCredits(coins, immediately, playSounds, giver);
            }
        }
        else if (_type == TreasurePrizeType.ExperienceVariableAmount && model)
        {
            brain._xp.AddExperienceRaw(_quantity, view);
        }
        else if (_type == TreasurePrizeType.TournamentPointsVariableAmount && model)
        {
            TournamentDataManager.instance.AddPointsToModel(_quantity);
        }
        else if (_type == TreasurePrizeType.VIPPoints && model)
        {
            brain._vipManagerModel.AddPointsNoMult((float)_quantity, TrackingEventSub2.none, brain._vipManagerModel._now);
        }
        else if (_type == TreasurePrizeType.Key && model)
        {
            brain._keyManager.AddKeys((int)_quantity, true);
        }
    }
}
