using UnityEngine;
using DG.Tweening;

/// <summary>
/// The game's wrapper over a 2D Toolkit button: Enabled turns the whole button on or off (the UI
/// does so while windows or transitions are up), Interactable greys it out, and Show scales it in
/// or out of view. It wraps the tk2d button on its own object.
/// </summary>
public class tk2dFcButtonWrapper : MonoBehaviour
{
    public tk2dBaseSprite[] _greyOut;
    public Color _greyColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    private tk2dButton _button;
    private bool _enabled = true;
    private bool _interactable = true;
    private Vector3 _shownScale = Vector3.one;
    private bool _scaleKept;

    public bool Enabled
    {
        get { return _enabled; }
        set
        {
            _enabled = value;
            enabled = value;
            Apply();
        }
    }

    public bool Interactable
    {
        get { return _interactable; }
        set
        {
            _interactable = value;
            Apply();
            foreach (tk2dBaseSprite sprite in _greyOut)
            {
                sprite.color = value ? Color.white : _greyColor;
            }
        }
    }

    private void Apply()
    {
        if (_button == null)
        {
            _button = GetComponent<tk2dButton>();
        }
        _button.enabled = _enabled && _interactable;
    }

    /// <summary>
    /// Scales the button in from nothing, or out to nothing and off, over time seconds.
    /// </summary>
    public void Show(bool show, float time)
    {
        Transform t = transform;
        if (!_scaleKept)
        {
            _scaleKept = true;
            _shownScale = t.localScale;
        }

        DOTween.Kill(t);
        if (show)
        {
            gameObject.SetActive(true);
        }

        Vector3 target = show ? _shownScale : Vector3.zero;
        if (time <= 0f)
        {
            t.localScale = target;
            gameObject.SetActive(show);
            return;
        }

        t.DOScale(target, time).SetEase(show ? Ease.OutBack : Ease.InBack).OnComplete(() =>
        {
            if (!show)
            {
                gameObject.SetActive(false);
            }
        });
    }
}
