/*
 * Shows one of two views in a single window, chosen by whether _score is set when Start runs: a
 * finished tournament's final line from SetData, or the live tournament's rank, points, winnings
 * and standings read from TournamentDataManager. SetData fills the texts at once, and Start builds
 * the live view only while _score is still null. On close, BeforeClose hands any stored line to
 * ClaimResults.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tournament results window: with a finished tournament's final line (SetData) it shows the
/// player's rank, points and prize, and pays the prize when it closes; without one (the ranking
/// button) it shows the standings of the tournament being played.
/// </summary>
public class TournamentResultsScreenFCE : FullScreenWindow
{
    public static TournamentResultsScreenFCE instance = null;

    public TextBoxProxy _titleText;
    public TextBoxProxy _rankText;
    public TextBoxProxy _pointsText;
    public TextBoxProxy _prizeText;
    public Transform _rowsRoot;
    public TextBoxProxy _rowPrefab;

    /// <summary>
    /// The finished tournament's line; it stays null in the live view, and closing pays nothing
    /// then.
    /// </summary>
    private TournamentUserScore _score;

    public override void Awake()
    {
        base.Awake();
        instance = this;
    }

    public override void Start()
    {
        base.Start();

        // The live view also needs a current tournament; without one the texts and rows stay as
        // the prefab has them.
        if (_score == null && TournamentDataManager._data != null)
        {
            TournamentDataManager manager = TournamentDataManager.instance;
            _titleText.text = TournamentDataManager._data.displayName;
            _rankText.text = HelperMethods.GetEndedRank(manager.GetCurrentPlayerRank(), false);
            _pointsText.text = manager.GetTournamentPointsModel().ToString("N0");
            _prizeText.text = manager.GetCurrentWinnings().ToString("N0");
            foreach (TournamentUserScore score in manager.GetStandings())
            {
                TextBoxProxy row = Instantiate(_rowPrefab);
                row.transform.SetParent(_rowsRoot, false);
                row.text = score.ToRowText();
            }
        }

        DoneLoading();
    }

    public void SetData(TournamentUserScore data)
    {
        _score = data;
        // A null line leaves the window in the live view.
        if (data == null)
        {
            return;
        }

        _titleText.text = "Tournament results";
        _rankText.text = HelperMethods.GetEndedRank(data.rank, false);
        _pointsText.text = data.score.ToString("N0");
        _prizeText.text = data.prize.ToString("N0");
    }

    protected override void BeforeClose()
    {
        base.BeforeClose();
        if (_score != null)
        {
            TournamentDataManager.instance.ClaimResults(_score);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Clears instance only if it still refers to this window, so a newer window's reference is
        // kept.
        if (instance == this)
        {
            instance = null;
        }
    }
}
