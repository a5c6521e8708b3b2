using UnityEngine;
using DG.Tweening;
using TMPro;

/// <summary>
/// The daily wheel, shown in the daily bonus window once DailyGiftController has drawn and paid the
/// prize: the spin button turns the wheel onto the drawn slice, the popup counts the prize up with
/// its VIP and returning multipliers, and collect sends its coins to the meter and closes the window.
/// Slice i sits i * 360 / slices degrees clockwise from the pointer.
/// </summary>
[RequireComponent(typeof(DailyHourlyWindow))]
public class DailyWheelWindow : MonoBehaviour
{
    public GameObject _wheelPanel;
    public Transform _wheel;
    public TextMeshProUGUI[] _sliceTexts;
    public DailyWheelPopup _popup;
    public float _spinTime = 4f;
    public int _spinTurns = 4;

    private DailyHourlyWindow _window;
    private bool _spun;
    private bool _collected;

    public void Init()
    {
        _window = GetComponent<DailyHourlyWindow>();

        var prizes = DailyGiftController.instance._prizes;
        for (int i = 0; i < _sliceTexts.Length; i++)
        {
            _sliceTexts[i].text = i < prizes.Count ? HelperMethods.ConvertToShortNumberNotation(prizes[i]) : string.Empty;
        }

        _wheelPanel.SetActive(true);
        _popup._collectOnClick = Collect;
        // Closed by Back before its collect, the window still shows the drawn prize on the meter.
        _window.AddOnCloseCallback(delegate
        {
            if (!_collected)
            {
                CreditBalance.instanceTotalCredits.AddCredits(DailyGiftController.instance._totalBonus, true);
            }
        });
        _window.DoneLoading();
    }

    public void SpinButtonOnClick()
    {
        if (_spun)
        {
            return;
        }
        _spun = true;

        DailyGiftController gift = DailyGiftController.instance;
        float target = 360f * _spinTurns + gift._winningIndex * 360f / Mathf.Max(gift._prizes.Count, 1);
        float angle = 0f;
        DOTween.To(() => angle, a =>
        {
            angle = a;
            _wheel.localEulerAngles = new Vector3(0f, 0f, a);
        }, target, _spinTime).SetEase(Ease.OutCubic).OnComplete(ShowPrize);
    }

    void ShowPrize()
    {
        DailyGiftController gift = DailyGiftController.instance;
        double returning = gift._gotReturnBonus ? TuningDataManager._data.dailyReturningMultiplier : 1d;
        _popup.Show(gift._totalBonus, Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier(), returning);
    }

    void Collect()
    {
        if (_collected)
        {
            return;
        }
        _collected = true;

        // The prize went to the balance when it was drawn; its coins fly to the meter now.
        SpewManager.instance.SpewCoinsLoop(2f, _popup._collectButton.transform, Vector3.zero, CreditBalance.instanceTotalCredits, default(Vector3), DailyGiftController.instance._totalBonus, true, true);
        _popup.Hide(0.3f);
        _window.Hide(true);
    }
}
