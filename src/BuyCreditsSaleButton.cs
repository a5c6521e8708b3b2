/*
 * Shows a live countdown to a promotion's end, recomputed every frame against server time. It also
 * shows a tag with the sale percent, followed by OFF for a discount sale and MORE otherwise.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuyCreditsSaleButton : MonoBehaviour
{
    public TextMeshProUGUI _saleTimerText;
    public TextMeshProUGUI _saleTagText;
    public bool _addSaleText;

    DateTime _saleEndTime;

    // Update is called once per frame
    void Update()
    {
        SetSaleTimerText();
    }

    public void SetSaleInfo(PromoInfo promo)
    {
        _saleEndTime = promo._endDateUTC;
        SetSaleTimerText();

        if (_saleTagText != null)
        {
            // The #0% format multiplies by 100, so a _salePercent of 0.25 shows as 25%, followed
            // by a line break.
            _saleTagText.text = promo._salePercent.ToString("#0%") + "\n";
            _saleTagText.text += promo._saleType == PromoInfo.SaleType.DiscountSale ? "OFF" : "MORE";
        }
    }

    private void SetSaleTimerText()
    {
        // Hours come from TotalHours, so an end 26 hours and 5 minutes away shows 26:05 rather
        // than wrapping past a day. Once the end time has passed, both values go negative.
        var timeRemaining = _saleEndTime - ServerTimeManager.instance.GetServerTimeUtcNow(false);
        if (_addSaleText)
        {
            _saleTimerText.text = String.Format("SALE! {0}:{1}", ((int)timeRemaining.TotalHours).ToString("00"), timeRemaining.Minutes.ToString("00"));
        }
        else
        {
            _saleTimerText.text = String.Format("{0}:{1}", ((int)timeRemaining.TotalHours).ToString("00"), timeRemaining.Minutes.ToString("00"));
        }
    }
}
