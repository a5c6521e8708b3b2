using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A closed chest of a pick bonus game. The game hands it a button and an OnClick handler; a click
/// that the handler accepts opens the chest once and plays the click effect the handler chose.
/// </summary>
public class ProgressivePickChest : MonoBehaviour
{
    public Transform _t;
    public Button _uGUIButton;
    public ParticleSystem _clickFxPrefab;
    public bool _clickedByUser;

    public event Func<ProgressivePickChest, bool> OnClick;

    private Vector3 _scale;

    void Awake()
    {
        _t = transform;
        _scale = _t.localScale;
    }

    /// <summary>
    /// Listener of the pick button. The handler returns false for a click it ignores (cooldown,
    /// game not playing); an opened chest takes no further clicks.
    /// </summary>
    public void OnClickEvent()
    {
        if (_clickedByUser || OnClick == null || !OnClick(this))
        {
            return;
        }

        // The handler sets the effect for the revealed prize, so it is read only after it ran.
        if (_clickFxPrefab != null)
        {
            ParticleSystem fx = Instantiate(_clickFxPrefab);
            fx.transform.position = _t.position;
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        _t.localScale = Vector3.zero;
        _t.DOScale(_scale, 0.3f).SetEase(Ease.OutBack);
    }

    public void Hide()
    {
        _t.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InBack).OnComplete(() => gameObject.SetActive(false));
    }

    public void SetForPicking()
    {
        _uGUIButton.interactable = true;
    }

    public void UnsetForPicking()
    {
        _uGUIButton.interactable = false;
    }
}
