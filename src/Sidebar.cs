/*
 * Full-screen side panel with a back button, an admin-only debug area and a set of pages driven by
 * toggles, of which only the page for the toggle just turned on stays visible. Setup hides the
 * back button in the lobby and shows it elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;

public class Sidebar : FullScreenWindow
{
    public Button _backButton;
    public Page[] _pages;
    /// <summary>
    /// _debugButtons is the container shown only for admins; the prefab is instantiated into it.
    /// </summary>
    public GameObject _debugButtons, _debugButtonsPrefab;

    void Awake()
    {
        // The base Awake runs first, before the button listener and debug area are set up.
        base.Awake();

        if(_backButton != null)
        {
            _backButton.onClick.AddListener(LobbyButtonPressed);
        }

        if(_debugButtons != null)
        {
            _debugButtons.SetActive(DataPersister.IsAdmin);
            if(DataPersister.IsAdmin && _debugButtonsPrefab != null)
            {
                GameObject go = GameObject.Instantiate(_debugButtonsPrefab);
                // Passing false keeps the prefab's local layout under the new parent instead of
                // its world position.
                go.transform.SetParent(_debugButtons.transform, false);
            }
        }

    }

    public void Setup(bool lobby)
    {
        if(lobby)
        {
            if(_backButton != null)
                _backButton.gameObject.SetActive(false);
        }
        else
        {
            if(_backButton != null)
               _backButton.gameObject.SetActive(true);
        }
    }

    protected override void BeforeShow()
    {
        base.BeforeShow();        
    }

    protected override void AfterShow()
    {
        base.AfterShow();
    }

    protected override void BeforeClose()
    {
        base.BeforeClose();
    }

    private void LobbyButtonPressed()
    {
        UiManager.instance.GoBack(true);
    }

    public void SettingsButtonPressed()
    {
        UiManager.instance.OptionsButtonPressed();
        // The sidebar hides itself once the options request has been made.
        Hide();
    }

    public void OnPageChange(Toggle sender)
    {
        // Turning the other toggles off below raises this handler again for each of them; this
        // check makes those calls return at once.
        if(sender.isOn == false)
            return;

        // The sender's page is shown; every other toggle is cleared and its page hidden.
        foreach(Page p in _pages)
        {
            if(p._toggle == sender)
            {
                p._root.SetActive(true);
            }
            else
            {
                p._toggle.isOn = false;
                p._root.SetActive(false);
            }
        }
    }

    [System.Serializable]
    public class Page
    {
        public GameObject _root;
        public Toggle _toggle;
    }

}
