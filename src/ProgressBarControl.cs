/*
 * Shows an integer value against a range as an Image fill and a "value/max" label. SetValueRange
 * only stores the bounds, so nothing redraws until the next SetValue.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// A bar that fills from its minimum to its maximum value, eased over _easeTime or at once.
/// </summary>
public class ProgressBarControl : MonoBehaviour
{
    public Image _fill;
    public TextBoxProxy _text;
    public float _easeTime = 0.5f;

    private int _min;
    private int _max = 1;
    private int _value;
    private Tween _tween;

    public void SetValueRange(int min, int max)
    {
        _min = min;
        _max = max;
    }

    public void SetValue(int value, bool immediate)
    {
        _value = value;
        if (_text != null)
        {
            _text.text = string.Format("{0:N0}/{1:N0}", value, _max);
        }

        // The fill is the value's share of the range, clamped to 0..1: min 100, max 300 and value
        // 150 give 0.25. An empty or inverted range shows full.
        float fill = _max > _min ? Mathf.Clamp01((float)(value - _min) / (_max - _min)) : 1f;
        // A running ease is killed first so it cannot overwrite the new fill.
        if (_tween != null)
        {
            _tween.Kill();
            _tween = null;
        }

        if (immediate || _easeTime <= 0f)
        {
            _fill.fillAmount = fill;
        }
        else
        {
            _tween = DOTween.To(() => _fill.fillAmount, x => _fill.fillAmount = x, fill, _easeTime).SetEase(Ease.OutCubic);
        }
    }
}
