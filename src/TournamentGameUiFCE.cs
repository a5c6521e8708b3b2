using System;
using UnityEngine;

/// <summary>
/// The tournament panels of the machine screen: the tournament panel with the player's points, rank
/// and the time left, and the progressive jackpot panel. The machine turns the one of its tournament
/// on when it loads and moves its reels aside for it.
/// </summary>
public class TournamentGameUiFCE : MonoBehaviour
{
    private const float UPDATE_INTERVAL = 0.5f;

    public static TournamentGameUiFCE instance = null;

    public GameObject _progressivePanel;
    public RectTransform _tournamentParent;
    public TextBoxProxy _nameText;
    public TextBoxProxy _pointsText;
    public TextBoxProxy _rankText;
    public TextBoxProxy _timeText;
    public Vector3 _reelsOffset;

    private Transform _offsetReels;
    private float _nextUpdateTime;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        if (Time.time >= _nextUpdateTime && _tournamentParent.gameObject.activeInHierarchy)
        {
            UpdateTexts(false);
        }
    }

    /// <summary>
    /// While the reels spin the points stay as they were, so the spin's points show when they stop;
    /// force shows them at once.
    /// </summary>
    public void UpdateTexts(bool force)
    {
        _nextUpdateTime = Time.time + UPDATE_INTERVAL;
        TournamentDataManager manager = TournamentDataManager.instance;
        if (!manager.TournamentActive(false))
        {
            return;
        }

        Tournament tournament = TournamentDataManager._data;
        _nameText.text = tournament.displayName;
        TimeSpan left = tournament.endTime - ServerTimeManager.instance.GetServerTimeUtcNow().ToLocalTime();
        _timeText.text = string.Format("{0}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);

        if (force || SlotMachine.instance == null || !SlotMachine.instance.IsSpinningOrEndOfSpin)
        {
            _pointsText.text = manager.GetTournamentPointsModel().ToString("N0");
            _rankText.text = HelperMethods.GetEndedRank(manager.GetCurrentPlayerRank(), false);
        }
    }

    /// <summary>
    /// Moves the machine's reels by _reelsOffset, once per machine, to make room for a panel.
    /// </summary>
    public void OffsetReels()
    {
        Transform reels = SlotMachine.instance._reelsHolder;
        if (reels == _offsetReels)
        {
            return;
        }

        _offsetReels = reels;
        reels.localPosition += _reelsOffset;
    }

    /// <summary>
    /// The tournament is over: its panels go.
    /// </summary>
    public void HidePanels()
    {
        _tournamentParent.gameObject.SetActive(false);
        if (_progressivePanel != null)
        {
            _progressivePanel.SetActive(false);
        }
    }

    public void RankingButtonOnClick()
    {
        UiManager.instance.ShowTournamentRankingScreen();
    }
}
