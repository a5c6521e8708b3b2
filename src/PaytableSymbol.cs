/*
 * Builds one paytable cell, either a single symbol or a symbol group. For a symbol it places one
 * or more copies of its art, and for a group it shows "ANY" plus the group name. It can fill a
 * text panel with payout lines and can move that panel below the symbol. LoadSymbol and LoadGroup
 * are the entry points. Both resolve payouts through the SetPayouts overloads, which hide the
 * panel and background when there is nothing to list. SetSymbolView instantiates and scales the
 * art, or falls back to showing the symbol's name.
 */
using UnityEngine;
using System.Text;
using UnityEngine.UI;
using DG.Tweening;

using System.Collections.Generic;

public class PaytableSymbol : MonoBehaviour
{
    public Transform _symbolPosition;   //The symbol will be placed in this object.

    public Image _background;
    public Transform _panelPayouts;

    public TextBoxProxy _payoutText;
    public TextBoxProxy _symbolNameText;

    /// <summary>
    /// Used for tall or expanding symbols: the X3 scale applies when the symbol height hint is 3,
    /// and the X2 scale applies for any other height.
    /// </summary>
    public Vector3 _tallSymbolScaleX3 = new Vector3(1f, 1f, 1f);
    public Vector3 _tallSymbolScaleX2 = new Vector3(1f, 1f, 1f);

    public Vector3 _symbolScaleX1 = new Vector3(1f, 1f, 1f);

    /// <summary>
    /// When the stacked hint is set, SetSymbolView runs once per stack index, so _stackedCount
    /// separate clones are created under _symbolPosition. The background's final enabled state is
    /// taken from showBackground, which is applied after the payout branch.
    /// </summary>
    public void LoadSymbol(Symbol symbol, bool showBackground = true, bool showExpandedView = false, bool showPayouts = true, bool ignoreScale = false, bool showPayoutsUnder = false, float[] customPayouts = null)
    {
        if (symbol._paytableHints._showStacked)
        {
            for (int i = 0; i < symbol._paytableHints._stackedCount; i++)
            {
                SetSymbolView(symbol, showExpandedView, ignoreScale, i);
            }
        }
        else
        {
            SetSymbolView(symbol, showExpandedView, ignoreScale);
        }

        if (showPayouts)
        {
            if (customPayouts != null)
            {
                // Caller-supplied payouts skip the symbol's hints, the payout table and the
                // scatter override.
                SetPayouts(customPayouts);
            }
            else
            {
                SetPayouts(symbol);
            }

            if (showPayoutsUnder)
            {
                // This runs only when payouts are shown, because it sizes and places the payout
                // panel.
                SetPayoutPosUnder(symbol);
            }
        }
        else
        {
            _panelPayouts.gameObject.SetActive(false);
            _background.enabled = false;
        }

        if (_background != null)
        {
            _background.enabled = showBackground;
        }
    }

    /// <summary>
    /// Unlike LoadSymbol, no symbol art is instantiated here; the name label is always shown, and
    /// payouts come straight from the table entry.
    /// </summary>
    public void LoadGroup(PayoutTable.Entry entry, bool showBackground = true, bool showExpandedView = false, bool showPayouts = true, bool ignoreScale = false, bool showPayoutsUnder = false, List<Symbol> symbols = null, string groupNameOverride = "")
    {
        if (_symbolNameText != null)
        {
            _symbolNameText.gameObject.SetActive(true);

            string groupName = entry._source._name;

            // An empty override keeps the entry's own source name.
            if (!string.IsNullOrEmpty(groupNameOverride))
            {
                groupName = groupNameOverride;
            }

            _symbolNameText.text = "ANY " + groupName;
        }

        if (showPayouts)
        {
            SetPayouts(entry._payouts);
        }
        else
        {
            _panelPayouts.gameObject.SetActive(false);
            _background.enabled = false;
        }

        if (_background != null)
        {
            _background.enabled = showBackground;
        }
    }

    /// <summary>
    /// Payout priority: a non-empty custom array in the symbol's hints, then the resolver's payout
    /// table for the symbol value, else null. Hi_Scatter ignores both and builds its array from the
    /// CustomScatterPayout multipliers.
    /// </summary>
    private void SetPayouts(Symbol symbol)
    {
        SlotMachine sm = SlotMachine.instance;
        SlotMachineSpinResolverModel resolver = sm._spinResolver;

        float[] payouts = null;

        if (symbol._paytableHints._customPayouts != null && symbol._paytableHints._customPayouts.Length > 0)
        {
            payouts = symbol._paytableHints._customPayouts;
        }

        if (payouts == null && resolver._payoutTable.ContainsPayout(symbol._value))
        {
            payouts = resolver._payoutTable.GetPayout(symbol._value)._payouts;
        }

        if (symbol._value == SymbolValue.Hi_Scatter)
        {
            CustomScatterPayout scatter = SlotMachine.instance._model.GetCustomMechanics<CustomScatterPayout>();

            // Index 0 is zero, so SetPayouts never prints a "1:" line. Index 1 holds the X2
            // multiplier and prints as "2: …", matching the count.
            payouts = new float[10]
                      {
                          0,
                          scatter._payoutMultiplierX2,
                          scatter._payoutMultiplierX3,
                          scatter._payoutMultiplierX4,
                          scatter._payoutMultiplierX5,
                          scatter._payoutMultiplierX6,
                          scatter._payoutMultiplierX7,
                          scatter._payoutMultiplierX8,
                          scatter._payoutMultiplierX9,
                          scatter._payoutMultiplierX10
                      };
        }

        SetPayouts(payouts);
    }

    /// <summary>
    /// Lines are written from the highest index down, each as "index+1: value", and non-positive
    /// entries are dropped. For example, {0,0,5,10,20} becomes "5: 20", "4: 10", "3: 5".
    /// </summary>
    private void SetPayouts(float[] payouts)
    {
        if (payouts == null)
        {
            HidePayouts();
        }
        else
        {
            StringBuilder builder = new StringBuilder();

            for (int i = payouts.Length - 1; i >= 0; i--)
            {
                if (payouts[i] > 0)
                    builder.AppendLine(string.Format("{0}: {1}", i + 1, payouts[i]));
            }

            _payoutText.text = builder.ToString();

            // An array whose values are all zero or negative produces empty text, and the panel is
            // hidden as if the array were null.
            if (string.IsNullOrEmpty(_payoutText.text))
            {
                HidePayouts();
            }
        }
    }

    private void HidePayouts()
    {
        _panelPayouts.gameObject.SetActive(false);
        _background.enabled = false;
    }

    /// <summary>
    /// The symbol and panel are stacked on one vertical axis around the shared anchor. Positive
    /// hint values replace the measured heights of the box and the symbol.
    /// </summary>
    private void SetPayoutPosUnder(Symbol symbol)
    {
        RectTransform panelPayoutRect = _panelPayouts.GetComponent<RectTransform>();
        RectTransform symbolPositionRect = _symbolPosition.GetComponent<RectTransform>();

        panelPayoutRect.anchorMin = symbolPositionRect.anchorMin;
        panelPayoutRect.anchorMax = symbolPositionRect.anchorMax;
        panelPayoutRect.pivot = symbolPositionRect.pivot;

        float customOffsetHeight = symbol._paytableHints._customPayoutOffestHeight;
        float customYPayoutBoxHeight = symbol._paytableHints._customPayoutBoxHeight;

        float yPayouts = customYPayoutBoxHeight > 0 ?
                         customYPayoutBoxHeight :
                         panelPayoutRect.sizeDelta.y;

        float ySymbolOffset = customOffsetHeight > 0 ?
                              customOffsetHeight :
                              symbolPositionRect.sizeDelta.y;

        float padding = 16;

        // With a centered pivot, for example a symbol of 200 and a payouts box of 100, yOffset is
        // 150 + 16 = 166. The symbol centre sits at 66 (bottom edge at -34) and the panel centre
        // at -116 (top edge at -66), leaving a gap of twice the padding.
        float yOffset = ((ySymbolOffset + yPayouts) * 0.5f) + padding;

        symbolPositionRect.anchoredPosition = new Vector2(symbolPositionRect.anchoredPosition.x, yOffset - (ySymbolOffset * 0.5f));
        panelPayoutRect.anchoredPosition = new Vector2(symbolPositionRect.anchoredPosition.x, -yOffset + (yPayouts * 0.5f));

        // The panel takes the symbol slot's width and the chosen payouts height.
        panelPayoutRect.sizeDelta = new Vector2(symbolPositionRect.sizeDelta.x, yPayouts);
    }

    private SymbolAnimation SetSymbolView(Symbol symbol, bool showExpandedView, bool ignoreScale, int stackIndex = 0)
    {
        // Static art is preferred over animated art; the expanding animation replaces both only
        // when an expanded view is requested.
        SymbolAnimation symbolAnimation = symbol._symbolStatic ?? symbol._symbolAnimation;

        if (showExpandedView && symbol._expandingSymbolAnimation != null)
        {
            symbolAnimation = symbol._expandingSymbolAnimation;
        }

        if (symbolAnimation != null)
        {
            if (_symbolNameText != null)
            {
                _symbolNameText.gameObject.SetActive(false);
            }
            SymbolAnimation sAnimation = (SymbolAnimation)Instantiate(symbolAnimation);
            if (sAnimation != null)
            {
                sAnimation.name = "paytable-animation";
                // The clone is moved to the UI layer, so the paytable camera renders it.
                HelperMethods.ChangeLayer(sAnimation.gameObject, Layers.uiLayerMask, true);

                // Passing false keeps local values, so the localPosition set next is relative to
                // _symbolPosition.
                sAnimation._t.SetParent(_symbolPosition, false);
                sAnimation._t.localPosition = new Vector3(0f, 0f, -30f);

                if (symbol._paytableHints._showStacked)
                {
                    float totalOffset = symbol._paytableHints._stackedCount * symbol._paytableHints._stackedOffset;
                    // y equals index × offset − count × offset / 2 + start offset, and z grows by
                    // the Z offset per index. For example, count 3 and offset 40 give y values of
                    // -60, -20 and 20 before the start offset.
                    sAnimation._t.localPosition += new Vector3(0, (stackIndex * symbol._paytableHints._stackedOffset) - (totalOffset / 2) + symbol._paytableHints._stackedStartOffset, symbol._paytableHints._stackedZOffset * stackIndex);
                }

                // A custom scale wins over everything, including ignoreScale.
                if (symbol._paytableHints._useCustomScale)
                {
                    sAnimation._t.localScale = symbol._paytableHints._customScale;
                }
                else if (!ignoreScale)
                {
                    sAnimation._t.localScale = (symbol._paytableHints._isTallSymbol || symbol._paytableHints._isExpandingSymbol) ?
                                             (symbol._paytableHints._symbolHeight == 3 ? _tallSymbolScaleX3 : _tallSymbolScaleX2) :
                                             _symbolScaleX1;
                }
                else
                {
                    sAnimation._t.localScale = new Vector3(1, 1, 1);
                }
            }

            return sAnimation;
        }
        else
        {
            // With no art to show, the symbol's name is displayed instead, and null is returned.
            if (_symbolNameText != null)
            {
                _symbolNameText.gameObject.SetActive(true);
                _symbolNameText.text = symbol._name;
            }
        }

        return null;
    }
}
