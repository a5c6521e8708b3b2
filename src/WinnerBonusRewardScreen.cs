using System;
using UnityEngine;
using TMPro;

/// <summary>
/// The reward window of the winner bonus, and of the machine's persistent jackpot, which fills it
/// from its OnShow handler. Collect pays the amount shown (once; the window cannot close unpaid).
/// Opened for the winner bonus, it shows WinnerBonusModel's reward and clears WinnerBonusView's
/// reward flag when it closes.
/// </summary>
public class WinnerBonusRewardScreen : FullScreenWindow
{
    public event Action<WinnerBonusRewardScreen> OnShow;
    public event Action<WinnerBonusRewardScreen> OnHide;

    public TextMeshProUGUI _amountText;
    public Transform _coinSource;

    private double _amount;
    private bool _filled;
    private bool _paid;
    private bool _forWinnerBonus;

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    public void Fill(double amount)
    {
        _filled = true;
        _amount = amount;
        _amountText.text = amount.ToString("N0");
    }

    protected override void BeforeShow()
    {
        if (OnShow != null)
        {
            OnShow(this);
        }

        if (!_filled)
        {
            _forWinnerBonus = true;
            Fill(WinnerBonusModel.GetReward());
        }
    }

    public void CollectButtonOnClick()
    {
        // Until the window is fully open it cannot close, so a tap then neither pays nor closes.
        if (_paid || !_shown || _inStateTransition)
        {
            return;
        }
        _paid = true;

        Brain.instance._credits.AddCredits(_amount, false, CreditBalanceModel.Giver.SlotMachineWin, 0d, false);
        SpewManager.instance.SpewCoinsLoop(2f, _coinSource, Vector3.zero, CreditBalance.instanceTotalCredits, default(Vector3), _amount);
        if (_forWinnerBonus)
        {
            WinnerBonusModel.RewardCollected();
        }
        DataPersister.instance.SaveData(true);
        Hide();
    }

    protected override bool Advance()
    {
        return !_paid;
    }

    protected override void BeforeClose()
    {
        if (_forWinnerBonus)
        {
            WinnerBonusView._gotReward = false;
        }

        if (OnHide != null)
        {
            OnHide(this);
        }
    }
}
