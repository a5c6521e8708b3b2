using UnityEngine;
using TMPro;

/// <summary>
/// The daily (or hourly) bonus window: the amount split into base, VIP bonus and returning bonus,
/// and a collect button that has the gift's controller pay it out. The same view carries the daily
/// wheel (DailyWheelWindow), which uses this as its window.
/// </summary>
public class DailyHourlyWindow : FullScreenWindow
{
    public static DailyHourlyWindow instance;

    public GameObject _bonusPanel;
    public TextMeshProUGUI _titleText;
    public TextMeshProUGUI _baseAmountText;
    public TextMeshProUGUI _vipBonusText;
    public TextMeshProUGUI _returnBonusText;
    public TextMeshProUGUI _totalText;
    public Transform _coinSource;
    // Set by SetValues, or by the view of a window that opens with no caller to set it (the
    // hourly bonus popup).
    public bool _isHourly;
    private bool _collecting;

    public override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public void SetValues(float baseAmount, float bonusAmount, float returnAmount, bool isHourly)
    {
        _isHourly = isHourly;
        _bonusPanel.SetActive(true);
        _titleText.text = isHourly ? "HOURLY BONUS" : "DAILY BONUS";
        _baseAmountText.text = baseAmount.ToString("N0");
        _vipBonusText.text = "+" + bonusAmount.ToString("N0");
        _returnBonusText.text = "+" + returnAmount.ToString("N0");
        _totalText.GetComponent<BonusAmountCounter>().StartCounting(baseAmount + bonusAmount + returnAmount, 0f, GameSettings.instance._isClassic);
        DoneLoading();
    }

    /// <summary>
    /// The controller pays (once, and only when the gift is due); the window closes when its coins
    /// have landed, or at once when there was nothing to pay.
    /// </summary>
    public void CollectButtonOnClick()
    {
        if (_collecting)
        {
            return;
        }

        if (_isHourly ? Bonus.instance.GetBonus(_coinSource, CoinSpewType.Normal, OnCollected) : DailyGiftController.instance.GetGift(_coinSource, CoinSpewType.NormalReversed, OnCollected))
        {
            _collecting = true;
            SetButtonStatus(false);
        }
        else
        {
            Hide();
        }
    }

    void OnCollected()
    {
        if (this != null)
        {
            Hide(true);
        }
    }

    protected override bool Advance()
    {
        return _collecting;
    }
}
