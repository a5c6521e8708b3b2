/*
 * Fills in one purchasable coin package card in the store UI and handles its buy tap and highlight
 * tags. SetPackageData takes an IAPPackageData, its list index and the current sale type. It reads
 * the VIP model and game settings, writes the credit, bonus, VIP point and price texts, then sets
 * the card's minimum width for sales and list position. BuyButtonClicked hands this card to the
 * IAP screen. ToggleHotTag and ToggleBestBuyTag show or animate their tag and both swap the same
 * highlight sprites, so whichever is called last decides them.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

// Defines the properties of a scrollable IAP package
public class IAPPackage : MonoBehaviour
{
    /// <summary>
    /// Placeholder that must be present in the total credits label's text; SetPackageData swaps it
    /// for the computed coin amount.
    /// </summary>
    private const string coinTotalReplaceText = "COIN_TOTAL";
    
    public IAPPackageData _data;
    public Transform _animationRoot;
    public Transform _buyButton;

    public TextMeshProUGUI _baseCreditAmount;
    public TextMeshProUGUI _symbol;
    public TextMeshProUGUI _percentBonus;
    public TextMeshProUGUI _totalCredits;
    public TextMeshProUGUI _beforeDollarPrice;
    public TextMeshProUGUI _dollarPrice;
    public TextMeshProUGUI _vipPoints;

    /// <summary>
    /// Filled in Awake rather than through the inspector.
    /// </summary>
    [HideInInspector] public Transform _t;

    public LayoutElement _layoutElement;
    /// <summary>
    /// Extra minimum width added per list index, so the card at index 3 gets three times this on
    /// top of its base width.
    /// </summary>
    public float _widthDiff;
    public float _saleMinWidth;

    public ContentSizeFitter _percentBoxContentSizeFitter;
    /// <summary>
    /// Used only for value add sales with a nonzero sale bonus, where the label shows two
    /// percentages at once.
    /// </summary>
    public float _percentTextMaxSizeSale;
    public float _totalCreditsBoxSaleWidth;
    public RectTransform _totalCreditsBox;

    public bool _animateTagsOnShow;
    public RectTransform _hotTag;
    public RectTransform _bestBuyTag;
    public bool _colorizeVIPLevel = true;
    
    public HighlightImage[] _highlightImages;

    public string _bonusPercentPreText;

    public RectTransform _spinnerPosition;

    /// <summary>
    /// Pairs an image with two sprites so that highlighting a card is just a sprite swap.
    /// </summary>
    [Serializable]
    public struct HighlightImage
    {
        public Image _elementImage;
        public Sprite _normal;
        public Sprite _highlight;

        public void Highlight()
        {
            _elementImage.sprite = _highlight;
        }

        public void UnHighlight()
        {
            _elementImage.sprite = _normal;
        }
    }

    void Awake()
    {
        _t = transform;
    }

    public void BuyButtonClicked()
    {
        // Passes this card, and so its _data, to the store screen; _data must already have been
        // set by SetPackageData.
        IAPScreen.instance.SelectPackageAndPurchase(this);
        AnimateBuyButton();
    }

    public void SetPackageData(IAPPackageData data, int index, PromoInfo.SaleType storeType)
    {
        VipManagerModel vipModel = Brain.instance._vipManagerModel;

        _data = data;

        // Downloaded credit amount
        if (_baseCreditAmount != null)
        {
            // The "##,#" format groups thousands, so 25000 becomes "25,000" in an en-US culture,
            // and zero prints as an empty string.
            _baseCreditAmount.text = data.baseCreditAmount.ToString("##,#");
        }

        // Symbol between base credit amount and percentBonus
        if (_symbol != null)
        {
            if (GameSettings.instance._isSlotsVacation)
            {
                _symbol.text = "X";
            }
            else
            {
                _symbol.text = "+";
            }
        }

        // Total Bonus percent amount
        if (_percentBonus != null)
        {
            // The "#0%" format multiplies by 100, so a value of 0.8 is shown as "80%".
            double bonusPercent = 0;

            if (data.noMultiplier)
            {
                bonusPercent = data.percentBonus;
            }
            else
            {
                if (GameSettings.instance._isSlotsVacation)
                {
                    // The vacation layout shows the full multiplier: percentBonus 1.5 with a 0.2
                    // VIP multiplier gives 1.5 × 1.2 = 1.8, shown as "180%".
                    bonusPercent = data.percentBonus * (1 + vipModel.GetCurrentCoinPackageMultiplier());
                }
                else
                {
                    // Here one is subtracted to show only the extra, so the same numbers give 1.5
                    // × 1.2 − 1 = 0.8, shown as "80%".
                    bonusPercent = (data.percentBonus * (1 + vipModel.GetCurrentCoinPackageMultiplier())) - 1;
                }
            }
            
            string color = "FFFFFF";

            if (VipManagerView.instance != null)
            {
                color = VipManagerView.instance.GetTextColorHexForLevel(vipModel.GetCurrentLevel());
            }

            if (_colorizeVIPLevel)
            {
                // Wraps the text in a TextMeshPro color tag using the VIP level's hex color, or
                // white when no VipManagerView exists.
                _percentBonus.text = string.Format("<#{0}>{1}</color>", 
                    color, 
                    _bonusPercentPreText + bonusPercent.ToString("#0%"));
            }
            else
            {
                _percentBonus.text = string.Format("{0}",       
                    _bonusPercentPreText + bonusPercent.ToString("#0%"));
            }

            // Value add sales overwrite the text set above with the bonus and sale bonus side by
            // side, drop _bonusPercentPreText, and widen the total credits box to the sale width.
            if (storeType == PromoInfo.SaleType.ValueAddSale && data.percentSaleBonus > 0)
            {
                _percentBonus.fontSizeMax = _percentTextMaxSizeSale;
                _percentBoxContentSizeFitter.enabled = true;

                if (_colorizeVIPLevel)
                {
                    _percentBonus.text = string.Format("<#{0}>{1} + {2}</color>",
                        color,
                        bonusPercent.ToString("#0%"),
                        data.percentSaleBonus.ToString("#0%"));
                }
                else
                {
                    _percentBonus.text = string.Format("{0} + {1}",
                                           bonusPercent.ToString("#0%"),
                                           data.percentSaleBonus.ToString("#0%"));
                }

                _totalCreditsBox.sizeDelta = new Vector2(_totalCreditsBoxSaleWidth, _totalCreditsBox.sizeDelta.y);
            }
        }

        // Total vip point amount
        if (_vipPoints != null)
        {
            string vipPointText = "+{0} VIP POINTS";

            if (GameSettings.instance._isSlotsVacation)
            {
                vipPointText = "{0}";
            }

            _vipPoints.text = string.Format(vipPointText,
                                            data.GetFinalVIPPointsAmount().ToString("N0"));
        }

        // Total coin amount
        if (_totalCredits != null)
        {
            // Replace only acts while the placeholder is still in the label, so calling this again
            // on the same card leaves the first amount in place.
            _totalCredits.text = _totalCredits.text.Replace(coinTotalReplaceText, data.FinalCoinAmount(Brain.instance._vipManagerModel).ToString("##,#"));
        }

        // Set the actual price
        if (data == null || string.IsNullOrEmpty(data.sku))
        {
            _dollarPrice.text = "??";
        }
        else if (IAPManager.instance != null &&
            IAPManager.instance._skuPrices != null &&
            IAPManager.instance._skuPrices.ContainsKey(data.sku))
        {
            // A store-fetched price string for the sku takes precedence; the data's own
            // dollarPrice, formatted with the current culture's currency format, is only the
            // fallback.
            _dollarPrice.text = IAPManager.instance._skuPrices[data.sku];
        }
        else if (_dollarPrice != null)
        {
            _dollarPrice.text = string.Format("{0:C}", data.dollarPrice);
        }

        // Set old price amount
        if (storeType == PromoInfo.SaleType.DiscountSale && data.oldDollarPrice > 0)
        {
            // The struck-through old price is shown only for discount sales that carry a positive
            // old price.
            _beforeDollarPrice.gameObject.SetActive(true);
            _beforeDollarPrice.text = string.Format("{0:C}", data.oldDollarPrice);
        }

        // Set the minimum width for this package
        if (_layoutElement != null)
        {
            // Sale cards reset minWidth to _saleMinWidth; other cards keep the width they already
            // have.
            if (storeType == PromoInfo.SaleType.ValueAddSale || storeType == PromoInfo.SaleType.DiscountSale)
            {
                _layoutElement.minWidth = _saleMinWidth;
            }

            // The offset adds to whatever minWidth holds: with _saleMinWidth 300, _widthDiff 10
            // and index 2, a sale card ends at 320.
            _layoutElement.minWidth += _widthDiff * index;
        }
    }

    public void ToggleHotTag(bool highlight)
    {
        if (_hotTag != null)
        {
            // When animating, the tag is not activated here; AnimateTag's OnStart turns it on once
            // the delayed tween begins.
            if (_animateTagsOnShow && highlight)
            {
                AnimateTag(_hotTag);
            }
            else
            {
                _hotTag.gameObject.SetActive(highlight);
            }
        }

        // Toggle highlight image
        for (int i = 0; i < _highlightImages.Length; i++)
        {
            if (highlight)
            {
                _highlightImages[i].Highlight();
            }
            else
            {
                _highlightImages[i].UnHighlight();
            }
        }
    }

    public void ToggleBestBuyTag(bool highlight)
    {
        if (_bestBuyTag != null)
        {
            // Same rule as the hot tag: an animated tag is activated by the tween's OnStart,
            // otherwise its active state follows highlight directly.
            if (_animateTagsOnShow && highlight)
            {
                AnimateTag(_bestBuyTag);
            }
            else
            {
                _bestBuyTag.gameObject.SetActive(highlight);
            }
        }

        // Toggle highlight image
        for (int i = 0; i < _highlightImages.Length; i++)
        {
            if (highlight)
            {
                _highlightImages[i].Highlight();
            }
            else
            {
                _highlightImages[i].UnHighlight();
            }
        }
    }

    void AnimateTag(Transform tagT)
    {
        // From() starts the tag at scale 2 and shrinks it to its current scale over 0.2 s after a
        // 1.2 s delay, with an OutBack overshoot.
        tagT.DOScale(2, .2f).From().SetDelay(1.2f).SetEase(Ease.OutBack).OnStart(() =>
            {
                tagT.gameObject.SetActive(true);
            });
        // This delay is the scale delay plus the scale duration, so the tilt from −15° back to the
        // current angle starts just as the scale-in ends.
        tagT.DORotate(new Vector3(0, 0, -15), .1f).From().
            SetDelay(1.2f + .2f).SetEase(Ease.OutBack);
    }

    private void AnimateBuyButton()
    {
        if (!GameSettings.instance._isLights)
        {
            return;
        }

        if (_buyButton == null)
        {
            return;
        }
    }
}
