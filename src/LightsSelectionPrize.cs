using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One prize box of the lights bonus wheel: it fades in with its amount, settles to its normal
/// colour, glows while the selection light is on it, and sends rays of its colour.
/// </summary>
public class LightsSelectionPrize : MonoBehaviour
{
    [HideInInspector]
    public double _prize;

    public TextMeshProUGUI _prizeText;
    public Image _box;
    public Image _selectedGlow;
    public GameObject _vfxBehindText;
    public CanvasGroup _canvasGroup;
    public Color _introColor = Color.white;
    public Color _normalColor = Color.white;
    public Color _primaryRayColor = Color.white;

    /// <summary>
    /// Fades the box in from nothing, showing its prize in the intro colour.
    /// </summary>
    public Tween TweenAlpha(float time)
    {
        ShowPrize();
        _box.color = _introColor;
        _canvasGroup.alpha = 0f;
        return DOTween.To(() => _canvasGroup.alpha, a => _canvasGroup.alpha = a, 1f, time);
    }

    public Tween FadeToNormalColor(float time)
    {
        return DOTween.To(() => _box.color, c => _box.color = c, _normalColor, time);
    }

    /// <summary>
    /// Shown at once in its normal state, ready for the selection light.
    /// </summary>
    public void SetPrizeForSpin()
    {
        ShowPrize();
        _canvasGroup.alpha = 1f;
        _box.color = _normalColor;
        _selectedGlow.gameObject.SetActive(false);
        _vfxBehindText.SetActive(false);
    }

    private void ShowPrize()
    {
        _prizeText.text = _prize.ToString("N0");
    }
}
