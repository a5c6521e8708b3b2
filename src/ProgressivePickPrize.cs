using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The prize shown where a chest was opened. The view holds one variant per kind of prize (its tag
/// names the prize); Show turns on the variant that the caller selects, with its amount, and grays
/// it out for prizes that were not picked.
/// </summary>
public class ProgressivePickPrize : MonoBehaviour
{
    [Serializable]
    public class Variant
    {
        public string _tag;
        public GameObject _root;
        public TextBoxProxy _amountText;
    }

    public Variant[] _variants;
    public Color _grayedColor = new Color(0.4f, 0.4f, 0.4f, 1f);

    /// <summary>
    /// amount times multiplier is written on the variant's text; an amount of 0 leaves it empty
    /// (prizes that are not coins).
    /// </summary>
    public void Show(int amount, int multiplier, bool grayed, Func<Variant, bool> select)
    {
        foreach (Variant variant in _variants)
        {
            bool selected = select(variant);
            variant._root.SetActive(selected);
            if (!selected)
            {
                continue;
            }

            if (variant._amountText != null)
            {
                variant._amountText.text = amount > 0 ? ((long)amount * multiplier).ToString("N0") : string.Empty;
                if (grayed)
                {
                    variant._amountText.color = _grayedColor;
                }
            }

            if (grayed)
            {
                foreach (SpriteRenderer sprite in variant._root.GetComponentsInChildren<SpriteRenderer>(true))
                {
                    sprite.color = _grayedColor;
                }
            }
        }

        Transform t = transform;
        Vector3 scale = t.localScale;
        t.localScale = Vector3.zero;
        t.DOScale(scale, 0.3f).SetEase(Ease.OutBack);
    }
}
