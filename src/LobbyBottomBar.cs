using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// The bar at the bottom of the lobby (bonus, Facebook and other buttons, and anchors for
/// CustomUILayout); it slides away when a machine opens and back with the lobby.
/// </summary>
public class LobbyBottomBar : MonoBehaviour
{
    private const float SLIDE_TIME = 0.5f;

    public static LobbyBottomBar instance;

    public static event Action _onHideComplete;
    public static event Action _onShowComplete;

    public tk2dFcButtonWrapper[] _buttons;
    public Transform[] _uiSlots;

    /// <summary>
    /// Where the bar goes when hidden, from where it shows.
    /// </summary>
    public Vector3 _hiddenOffset = new Vector3(0f, -200f, 0f);

    private Vector3 _shownPosition;

    private void Awake()
    {
        instance = this;
        _shownPosition = transform.localPosition;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void Show()
    {
        DOTween.Kill(transform);
        transform.DOLocalMove(_shownPosition, SLIDE_TIME).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            if (_onShowComplete != null)
            {
                _onShowComplete();
            }
        });
    }

    public void Hide()
    {
        DOTween.Kill(transform);
        transform.DOLocalMove(_shownPosition + _hiddenOffset, SLIDE_TIME).SetEase(Ease.InCubic).OnComplete(() =>
        {
            if (_onHideComplete != null)
            {
                _onHideComplete();
            }
        });
    }

    public void ConnectToFB(string refer)
    {
        SocialNetworkFacebook.Login(refer);
    }
}
