using System;
using System.Collections.Generic;

/// <summary>
/// Bonus spins where each _symbol on the board pays _coinRewardForSymbol coins: the prize wheel of
/// the free-spin start screen sets the reward, and the spins pay it from when the wheel is done until
/// the free spins end.
/// </summary>
public sealed class CustomFreeSpinSymbolReward : CustomMechanics
{
    public SymbolValue _symbol = SymbolValue.Hi_Bonus;

    public double _coinRewardForSymbol;

    public event Action OnBonusSpinsDone;

    private bool _active;

    protected override void Init()
    {
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
    }

    public override void Unload()
    {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
    }

    /// <summary>
    /// The wheel has set the reward: the bonus spins start paying it.
    /// </summary>
    public void InvokeBonusSpinsDone()
    {
        _active = true;
        if (OnBonusSpinsDone != null)
        {
            OnBonusSpinsDone();
        }
    }

    private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
    {
        if (!_model._isFreeSpinningOrWonFreeSpins)
        {
            _active = false;
            return;
        }
        if (!_active || _coinRewardForSymbol <= 0)
        {
            return;
        }

        int count = SlotMachineSpinResolverModel.GetSymbolPositions(_symbol, board).Count;
        summary._totalPayout += count * _coinRewardForSymbol;
    }
}
