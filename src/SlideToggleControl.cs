using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// An on/off switch whose knob slides to its side; a press flips it and tells _onToggle.
/// </summary>
public class SlideToggleControl : MonoBehaviour
{
    public RectTransform _knob;
    public Vector2 _offPosition;
    public Vector2 _onPosition;
    public GameObject _onLabel;
    public GameObject _offLabel;
    public float _slideTime = 0.2f;

    public bool _state;

    public event Action<bool> _onToggle;

    /// <summary>
    /// Shows the state without telling _onToggle.
    /// </summary>
    public void SetState(bool state, bool immediate)
    {
        _state = state;
        _onLabel.SetActive(state);
        _offLabel.SetActive(!state);

        Vector2 position = state ? _onPosition : _offPosition;
        DOTween.Kill(_knob);
        if (immediate)
        {
            _knob.anchoredPosition = position;
        }
        else
        {
            _knob.DOAnchorPos(position, _slideTime).SetEase(Ease.OutCubic);
        }
    }

    public void Toggle()
    {
        SetState(!_state, false);
        if (_onToggle != null)
        {
            _onToggle(_state);
        }
    }
}
