/*
 * Shows an unlock prompt in _window and reports itself to FullScreenWindow as showing and then
 * hidden. _shown is the only guard: a ShowWindow call while the prompt is open is ignored, and
 * Close does its work only once. The unlock button spends keys through KeyManager and, on success,
 * closes, resets the lobby tags and tells the tile.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby's unlock window for a locked machine: it tells how many keys the machine costs and,
/// when the player has them, unlocks it with them and enters it.
/// </summary>
public class KeyManagerUI : MonoBehaviour, iWindow
{
    public static KeyManagerUI instance;

    public GameObject _window;
    public TextBoxProxy _message;
    public GameObject _unlockButton;

    private string _themeId;
    private UITileNew _tile;
    private bool _shown;
    private Action _onClose;

    private void Awake()
    {
        instance = this;
        _window.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }

        // Close does not run here, so a prompt destroyed while open reports itself hidden on its
        // own.
        if (_shown)
        {
            _shown = false;
            FullScreenWindow.WindowIsHidden(this);
        }
    }

    public void ShowWindow(string themeId, int cost, bool showUnlockBtn, UITileNew tile)
    {
        if (_shown)
        {
            return;
        }

        _themeId = themeId;
        _tile = tile;

        // The key count appears only in the message without the button. A cost of 1 reads "1 key"
        // and a cost of 2 reads "2 keys".
        int keys = Brain.instance._keyManager._keys;
        _message.text = showUnlockBtn
            ? string.Format("Unlock this machine for {0} key{1}?", cost, cost == 1 ? "" : "s")
            : string.Format("This machine needs {0} key{1}. You have {2}.", cost, cost == 1 ? "" : "s", keys);
        _unlockButton.SetActive(showUnlockBtn);

        _shown = true;
        _window.SetActive(true);
        FullScreenWindow.WindowIsShowing(this, true);
    }

    public void UnlockButtonClicked()
    {
        // When the player has too few keys, nothing is spent and the prompt stays open.
        if (!_shown || !Brain.instance._keyManager.UnlockMachineWithKeys(_themeId))
        {
            return;
        }

        // The tile is kept in a local first because Close sets _tile to null.
        UITileNew tile = _tile;
        Close();

        UILobby.instance.ResetTags();
        if (tile != null)
        {
            tile.OnUnlock();
        }
    }

    public void CloseButtonClicked()
    {
        Close();
    }

    private void Close()
    {
        if (!_shown)
        {
            return;
        }

        _shown = false;
        _tile = null;
        FullScreenWindow.WindowIsHiding(this);
        _window.SetActive(false);
        FullScreenWindow.WindowIsHidden(this);

        // The callbacks are taken and cleared before they run, so each added callback fires only
        // on the next close.
        Action onClose = _onClose;
        _onClose = null;
        if (onClose != null)
        {
            onClose();
        }
    }

    public void SetBlackStatus(bool status)
    {
        UiManager.instance.SetBlackStatus(status, true, 0.3f);
    }

    public bool StillShowTopBar()
    {
        return false;
    }

    public void Hide()
    {
        Close();
    }

    public void HideImmediately()
    {
        Close();
    }

    public bool CanCloseFromBlackClick()
    {
        return _shown;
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
        SetButtons(false);
    }

    public void GainedFocus()
    {
        SetButtons(true);
    }

    public bool HasCustomPendingSkuMessage()
    {
        return false;
    }

    private void SetButtons(bool status)
    {
        // The true argument includes inactive children, so hidden buttons change too.
        foreach (Selectable button in _window.GetComponentsInChildren<Selectable>(true))
        {
            button.interactable = status;
        }
    }
}
