/*
 * Full-screen window that announces a newly unlocked slot theme. Set loads the theme's unlock
 * title image, uses a default text when none is given, and can ask for the theme's lobby card to
 * be loaded asynchronously. When the card arrives, it is placed under the card root together with
 * its border (skipped when _isSlotsVacation is set), and both are moved to the FSW sorting layer.
 * Play Now hides all windows and, after the last one hides, moves to the lobby with the theme
 * queued. Disabling unloads the sprite and destroys the card objects.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class NewGameUnlockedScreen : FullScreenWindow
{
  private const string DEFAULT_TEXT = "New Machine\nUnlocked!";

  public TextBoxProxy _text;
  public Image _image;
  public Transform _lobbyCardRoot;

  private Sprite _themeSprite;
  private string _unlockedTheme;

  private GameObjectLoadingRequest _lobbyCardRequest;
  private ThemeSelectorCard _lobbyCard;
  private Transform _lobbyCardBorder;

  static public bool _finished;

  public override void Start()
  {
    base.Start();

    DoneLoading();
  }

  public void PlayNowOnClick()
  {
    FullScreenWindow.AddLastWindowHidingCallback(LastWindowHidingCallback);
    FullScreenWindow.HideAllWindows();
  }

  public void CancelOnClick()
  {
    Hide();
  }

  public void CloseButtonOnClick()
  {
    Hide();
  }

  private void LastWindowHidingCallback()
  {
    if(UiManager.IsInLobby() == false)
    {
      UILobby.instance.SetNextThemeToPlay(_unlockedTheme);
      UiManager.instance._lastState = UiState.Lobby;
      UiManager.instance.ShowLobby(false, false);
    }
  }

  public void Set(string themeId, string mainText = "", bool showLobbyCard = false)
  {
    // An empty theme id leaves the screen unchanged.
    if(themeId == string.Empty)
      return;

    _unlockedTheme = themeId;

    if(_text != null)
      _text.text = (mainText == string.Empty) ? DEFAULT_TEXT : mainText;

    _themeSprite = ResourcesHelper.LoadUnlockTitle(_unlockedTheme);
    if(_themeSprite != null)
    {
      _image.sprite = _themeSprite;
      _image.color = Color.white;
      _image.SetNativeSize();
    }
    else
    {
      // With no title image, the image stays in place but becomes fully transparent.
      _image.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
    }

    if (showLobbyCard)
    {
      string cardName = GameSettings.instance._lobby.GetLobbyCardResourceName(_unlockedTheme);
      // A request that is still in flight is not repeated.
      if (_lobbyCardRequest == null)
      {
        _lobbyCardRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad(
          cardName,
          false,
          OnLobbyCardResourceLoaded,
          null,
          true
          );
      }
    }

    if(GameSettings.instance._isLights && ReelSpinManager.instance != null)
    {
      ReelSpinManager.instance._audio.PlayRandomExclamation(2.0f);
    }
  }

  void OnDisable()
  {
    Resources.UnloadAsset(_themeSprite);

    if(_lobbyCard != null)
    {
      Destroy(_lobbyCard.gameObject);
    }

    if(_lobbyCardBorder != null)
    {
      Destroy(_lobbyCardBorder.gameObject);
    }
  }

  void OnLobbyCardResourceLoaded(GameObject go)
  {
    ThemeSelectorCard card = go.GetComponent<ThemeSelectorCard>();

    if (!GameSettings.instance._isSlotsVacation)
    {
      Transform border = card._border;
      if (border != null)
      {
        _lobbyCardBorder = FCUtils.InstantiateAsChild(border.transform, _lobbyCardRoot);
        if (_lobbyCardBorder != null)
        {
          MakeStatic(_lobbyCardBorder.gameObject);
        }
      }
    }

    _lobbyCard = FCUtils.InstantiateAsChild(card.transform, _lobbyCardRoot).GetComponent<ThemeSelectorCard>();
    if (_lobbyCard != null)
    {
      MakeStatic(_lobbyCard.gameObject);
    }

    // Clearing the request lets a later Set with showLobbyCard ask for the card again.
    _lobbyCardRequest = null;
  }

  /// <summary>
  /// Includes inactive child renderers, so every one of them draws on the FSW layer at order 1.
  /// </summary>
  public void MakeStatic(GameObject go)
  {
    Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
    foreach (Renderer r in renderers)
    {
      if (r != null)
      {
        r.sortingLayerName = "FSW";
        r.sortingOrder = 1;
      }
    }
  }

  public override void Hide()
  {
    // The static flag stays set after hiding; nothing here resets it.
    _finished = true;

    base.Hide();
  }
}
