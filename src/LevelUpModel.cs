/// <summary>
/// What a level-up brings. Made at start by the brain, with the experience model and the key
/// manager it works with: on each new level it pays the level's prize (coins and keys), grants the
/// VIP points of GameConsts.VIP_POINT_GRANT_LEVEL once, unlocks the machines the level opens and
/// gives the machine the bets of the new level.
/// </summary>
public class LevelUpModel
{
    private Brain _brain;

    public LevelUpModel(Brain brain)
    {
        _brain = brain;
        _brain._levelUpModel = this;
        new ExpManagerModel(brain);
        new KeyManager(brain);
        _brain._xp._onLevelIncreased += OnLevelIncreased;
    }

    private void OnLevelIncreased(int level)
    {
        TreasurePrizeDefinitions prizes = GameLoadingManager.instance != null ? GameLoadingManager.instance._prizeDef : null;
        if (!GameSettings.instance._noPrizesOnLevelUp && prizes != null)
        {
            TreasurePrizeDefinitions.LevelUpPrize prize = prizes.GetLevelUpPrize(level);
            if (prize != null)
            {
                if (prize._coins > 0)
                {
                    _brain._credits.AddCredits(prize._coins, true, CreditBalanceModel.Giver.Other);
                }
                if (prize._keys > 0)
                {
                    _brain._keyManager.AddKeys(prize._keys, false);
                }
            }
        }

        GenericKeyValueCollection values = _brain.GetGenericKeyValueCollection();
        if (level >= _brain._gameConsts.VIP_POINT_GRANT_LEVEL && !values.ContainsKey(PersistedDataChangeInfoVip.VIP_POINT_GRANT_CLAIMED_KEY))
        {
            values.Set(PersistedDataChangeInfoVip.VIP_POINT_GRANT_CLAIMED_KEY, true);
            _brain._vipManagerModel.AddPointsNoMult(_brain._gameConsts.VIP_POINT_GRANT_AMOUNT, TrackingEventSub2.level_up, _brain._vipManagerModel._now);
        }

        _brain._keyManager.UnlockThemesOnLevelUp();

        SlotMachineModel machine = _brain._slotMachineModel;
        if (machine != null && machine._themeConfig != null)
        {
            machine.UpdateBetAmounts();
        }
    }
}
