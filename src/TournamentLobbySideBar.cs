using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The lobby's tournament side bar: collapsed it shows the running tournament and its time left;
/// expanded (its tab) the standings. The lobby shows it collapsed and hides it when a machine opens.
/// </summary>
public class TournamentLobbySideBar : MonoBehaviour
{
    private const float MOVE_TIME = 0.3f;

    public static TournamentLobbySideBar instance = null;

    public RectTransform _panel;
    public Vector2 _hiddenPosition;
    public Vector2 _collapsedPosition;
    public Vector2 _expandedPosition;
    public TextBoxProxy _titleText;
    public TextBoxProxy _timeText;
    public Transform _rowsRoot;
    public TextBoxProxy _rowPrefab;

    private Tournament _tournament;
    private bool _shown;
    private bool _expanded;
    private List<TextBoxProxy> _rows = new List<TextBoxProxy>();

    void Awake()
    {
        instance = this;
        _panel.anchoredPosition = _hiddenPosition;
    }

    void Start()
    {
        TournamentDataManager.instance.TournamentsUpdated += OnTournamentsUpdated;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
        if (TournamentDataManager.instance != null)
        {
            TournamentDataManager.instance.TournamentsUpdated -= OnTournamentsUpdated;
        }
    }

    void Update()
    {
        if (_tournament != null)
        {
            TimeSpan left = _tournament.endTime - ServerTimeManager.instance.GetServerTimeUtcNow().ToLocalTime();
            _timeText.text = left.Ticks > 0 ? string.Format("{0}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds) : "Ended";
        }
    }

    /// <summary>
    /// The list has come: the lobby shows the bar (the first lobby is shown before the list comes).
    /// </summary>
    private void OnTournamentsUpdated(Tournament[] tournaments)
    {
        if (_shown || UiManager.instance._state == UiState.Lobby)
        {
            _shown = true;
            Reset();
            Place(true);
        }
    }

    /// <summary>
    /// Fills the bar with the first running tournament of any machine and loads its standings.
    /// </summary>
    public void Reset()
    {
        Clear();
        foreach (SlotMachineLobbyConfig theme in GameSettings.instance._themes)
        {
            _tournament = TournamentDataManager.instance.FindTournament(theme._id, false);
            if (_tournament != null)
            {
                break;
            }
        }

        if (_tournament == null)
        {
            return;
        }

        _titleText.text = _tournament.displayName;
        Tournament tournament = _tournament;
        TournamentDataManager.instance.LoadStandings(tournament, standings =>
        {
            if (tournament != _tournament)
            {
                return;
            }

            foreach (TournamentUserScore score in standings)
            {
                TextBoxProxy row = Instantiate(_rowPrefab);
                row.transform.SetParent(_rowsRoot, false);
                row.text = score.ToRowText();
                _rows.Add(row);
            }
        });
    }

    public void Clear()
    {
        foreach (TextBoxProxy row in _rows)
        {
            Destroy(row.gameObject);
        }

        _rows.Clear();
        _tournament = null;
        _titleText.text = string.Empty;
        _timeText.text = string.Empty;
    }

    /// <summary>
    /// Shows the bar collapsed when there is a tournament to show.
    /// </summary>
    public void ShowCollapsed()
    {
        _shown = true;
        _expanded = false;
        Place(true);
    }

    public void TabOnClick()
    {
        if (_shown && _tournament != null)
        {
            _expanded = !_expanded;
            Place(true);
        }
    }

    public void Hide(bool animated)
    {
        _shown = false;
        _expanded = false;
        Place(animated);
    }

    public void HideImmediate()
    {
        Hide(false);
    }

    /// <summary>
    /// Hidden, collapsed or expanded, as the bar's state says; hidden when it has no tournament.
    /// </summary>
    private void Place(bool animated)
    {
        Vector2 position = !_shown || _tournament == null ? _hiddenPosition : _expanded ? _expandedPosition : _collapsedPosition;
        DOTween.Kill(_panel);
        if (animated)
        {
            _panel.DOAnchorPos(position, MOVE_TIME).SetEase(Ease.OutCubic);
        }
        else
        {
            _panel.anchoredPosition = position;
        }
    }
}
