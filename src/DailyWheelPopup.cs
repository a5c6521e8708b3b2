/*
 * Shows the daily wheel result popup: the panels slide in, then the coin text counts up from the
 * base amount through the VIP and returning multipliers to the final amount. Show starts the
 * DoShow coroutine and keeps it in _showCor, so CollectButtonOnClick can stop it and jump the text
 * to the final amount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DailyWheelPopup : MonoBehaviour
{
    private const string COIN_AMOUNT_PREFIX = "<sprite=0>";

    public Action _collectOnClick;

    public Button _collectButton;

    public Image _blackHaze;
    public Transform _popUp;
    public Transform _congratsTexts;
    public TextBoxProxy _coinAmountText;
    public TextBoxProxy _baseAmountText;
    public TextBoxProxy _vipMultplier;
    public TextBoxProxy _returnMultplier;

    public TextBoxProxy _vipMultplierTitle;
    public TextBoxProxy _returnMultplierTitle;

    public Canvas _inputCanvas;

    /// <summary>
    /// Final amount passed to Show; written directly when the count-up is cut short.
    /// </summary>
    double _targetCoins = 0;

    /// <summary>
    /// Running count-up coroutine; null before Show and after the count-up completes.
    /// </summary>
    System.Collections.IEnumerator _showCor;

    void Awake()
    {
        _congratsTexts.gameObject.SetActive(false);
        _popUp.gameObject.SetActive(false);

        if (_vipMultplier != null)
            _vipMultplier.gameObject.SetActive(false);

        if (_returnMultplier != null)
            _returnMultplier.gameObject.SetActive(false);
    }

    public void DisableInput()
    {
        _collectButton.interactable = false;
    }

    /// <summary>
    /// Calls the collect callback first, then completes any running count-up so the full amount is
    /// visible.
    /// </summary>
    public void CollectButtonOnClick()
    {
        if (_collectOnClick != null)
            _collectOnClick();

        if (_showCor != null)
        {
            StopCoroutine(_showCor);
            SetText(_targetCoins);
        }
    }

    public void Setup(Transform parent, Camera canvasCamera)
    {
       
        transform.parent = parent;
        transform.localPosition = Vector3.zero;
        _inputCanvas.worldCamera = canvasCamera;
    }

   public void Show(double coins, double vipMult, double returningMult)
    {
        _targetCoins = coins;

        _congratsTexts.gameObject.SetActive(true);
        // From() makes each panel start at y -1000 and move to its current position over 0.5
        // seconds; Hide sends them back to -1000.
        _congratsTexts.DOMoveY(-1000f, 0.5f).From();

        _popUp.gameObject.SetActive(true);
        _popUp.DOMoveY(-1000f, 0.5f).From();

       _showCor = DoShow(coins, vipMult, returningMult);   
       StartCoroutine(_showCor);
    }

    public void Hide(float animTime)
    {
      _congratsTexts.DOMoveY(-1000f, animTime);
      _popUp.DOMoveY(-1000f, animTime);
    }

    IEnumerator DoShow(double coins, double vipMult, double returningMult)
    {
        // Recovers the base from the final amount: 3000 coins with VIP 2 and returning 1.5 gives
        // 1000, then the text counts 0 to 1000, 1000 to 2000 and 2000 to 3000.
        float _baseAmt = (float)(coins / (vipMult * returningMult));
        if (_baseAmountText != null)
        {
            _baseAmountText.text = _baseAmt.ToString("N0");
        }
        yield return AnimateText(0, _baseAmt, 1f).WaitForCompletion();

        float _retAmt = (float)(_baseAmt * vipMult);
        if (vipMult > 1)
        {
            yield return new WaitForSeconds(0.3f);

            ShowMultiplier(_vipMultplier, vipMult, 0.2f);
            yield return AnimateText(_baseAmt, _retAmt, 1f).WaitForCompletion();
        }
        else
        {
            if (_vipMultplier != null)
            {

                // Without a VIP boost the label still appears, reading "+0x", with a zero-length
                // scale tween.
                ShowMultiplier(_vipMultplier, 0, 0f);
            }
               
        }

        if (returningMult > 1)
        {
            yield return new WaitForSeconds(0.3f);

            ShowMultiplier(_returnMultplier, returningMult, 0.2f);
            // When the VIP multiplier is 1 or less, _retAmt is the base times that multiplier, and
            // this step counts up from there.
            yield return AnimateText(_retAmt, (float)coins, 1f).WaitForCompletion();
        } else
        {
            if (_returnMultplier != null)
            {

                ShowMultiplier(_returnMultplier, 0, 0f);
            }
         }
        _showCor = null;
    }

    Tweener AnimateText(float startVal, float endVal, float duration)
    {

        Tweener tw = DOTween.To((float a) =>
        {

            SetText(a);
        }, startVal, endVal, duration);
        
        

        return tw;
    }

    void SetText(double coins)
    {
        // N0 adds group separators and drops decimals, so 12345.6 shows as 12,346 in an English
        // culture, after the sprite-tag prefix.
        _coinAmountText.text = COIN_AMOUNT_PREFIX + coins.ToString("N0");
    }

    void ShowMultiplier(TextBoxProxy txt,double mult, float time)
    {
        if (txt == null)
            return;

        txt.gameObject.SetActive(true);
        // The multiplier is also shown without decimals, so a value such as 1.5 appears as a whole
        // number.
        txt.text = string.Format("+{0}x",mult.ToString("N0"));
        txt.transform.DOScale(Vector3.zero, time).SetEase(Ease.OutBack).From();

    }
}
