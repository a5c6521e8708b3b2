using System;
using UnityEngine;

/// <summary>
/// The start screen of a free spins round or a bonus game: a description page, then a start page,
/// each left by its button or after its time. Shown() holds until the start page is left.
/// </summary>
public class StaticFreeSpinStartScreen : MonoBehaviour, iWindow
{
    public event Action OnShowDescriptionPage;
    public event Action OnShowStartPage;

    public GameObject _descriptionPage;
    public GameObject _startPage;
    public float _pageTime = 4f;

    private bool _shown;
    private bool _onStartPage;
    private bool _destroyOnStart;
    private float _pageEndTime;
    private Action _onClose;

    /// <summary>
    /// Shows the description page. With destroyOnStart the screen goes away by itself once the
    /// start page is left; otherwise its owner hides it.
    /// </summary>
    public void Show(bool destroyOnStart)
    {
        _destroyOnStart = destroyOnStart;
        _shown = true;
        _onStartPage = false;
        gameObject.SetActive(true);
        _startPage.SetActive(false);
        _descriptionPage.SetActive(true);
        _pageEndTime = Time.time + _pageTime;

        if (OnShowDescriptionPage != null)
        {
            OnShowDescriptionPage();
        }
    }

    void Update()
    {
        if (_shown && Time.time >= _pageEndTime)
        {
            Advance();
        }
    }

    /// <summary>
    /// The button of the page on screen: from the description to the start page, or from the start
    /// page into the round.
    /// </summary>
    public void Advance()
    {
        if (!_shown)
        {
            return;
        }

        if (!_onStartPage)
        {
            _onStartPage = true;
            _descriptionPage.SetActive(false);
            _startPage.SetActive(true);
            _pageEndTime = Time.time + _pageTime;

            if (OnShowStartPage != null)
            {
                OnShowStartPage();
            }
            return;
        }

        _shown = false;
        if (_destroyOnStart)
        {
            Hide();
            Destroy(gameObject);
        }
    }

    public void SetBlackStatus(bool status)
    {
        UiManager.instance.SetBlackStatus(status, true, 1.0f, 0.0f, 0.8f);
    }

    public bool StillShowTopBar()
    {
        return false;
    }

    public void Hide()
    {
        _shown = false;
        _startPage.SetActive(false);
        _descriptionPage.SetActive(false);

        if (_onClose != null)
        {
            Action onClose = _onClose;
            _onClose = null;
            onClose();
        }
    }

    public void HideImmediately()
    {
        Hide();
    }

    public bool CanCloseFromBlackClick()
    {
        return false;
    }

    public bool Shown()
    {
        return _shown;
    }

    public void AddOnCloseCallback(Action cb)
    {
        _onClose += cb;
    }

    public bool IsBlackEnabled()
    {
        return true;
    }

    public void LostFocus()
    {
    }

    public void GainedFocus()
    {
    }

    public bool HasCustomPendingSkuMessage()
    {
        return false;
    }
}
