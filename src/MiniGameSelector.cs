/*
 * Offers several games as buttons inside a MiniGameBase window. Start subscribes OnGameSelect to
 * every button, and a click whose _gameName matches a MinigameEntry instantiates that entry's
 * prefab and hides _mainPanel. Update then watches the spawned object, and once it has been
 * destroyed, EndGame runs with a 0.5 s delay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;

public class MiniGameSelector : MiniGameBase  {

    #region members
    public List<MinigameEntry> _minigames;
    public List<MiniGameSelectorButton> _buttons;
    public GameObject _mainPanel;
    
    private GameObject _currentGame = null;
    private bool _isGameStarted;
    #endregion // members
    #region structs
    [Serializable]
    public struct MinigameEntry {
        public string _name;
        public GameObject _game;
    }
    #endregion
    #region built_in_methods
    protected override void Awake() {
        // Outside play mode, base setup is skipped.
        if (!Application.isPlaying) {
            return;
        }
        base.Awake();
    }

    protected override void Start () {
        if (!Application.isPlaying) {
            return;
        }
        base.Start();
        foreach(MiniGameSelectorButton button in _buttons) {
            button.OnClick += OnGameSelect;
        }
    }

    void Update() {
        // Unity's null check is true once the spawned game object is destroyed; _endingGame makes
        // this fire a single EndGame.
        if(_isGameStarted && !_endingGame && _currentGame == null) {
            StartCoroutine(EndGame(0.5f));
        }
    }
    #endregion
    #region private_methods
    private void OnGameSelect(MiniGameSelectorButton button) {
        // Clicks are ignored while a game is running; otherwise every entry with a matching name
        // is started.
        if(_currentGame != null) { return; }
        FC.Debug.LogError("Game selected: " + button._gameName);
        foreach(MinigameEntry entry in _minigames) {
            if(entry._name == button._gameName) {
                StartGame(entry._game);
            }
        }
    }
    private void StartGame(GameObject game) {
        _currentGame = Instantiate(game) as GameObject;
        _isGameStarted = true;
        _mainPanel.SetActive(false);
    }
    #endregion
}
