using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The tournaments: the list that the server runs (loaded from the lobby), the one the player plays
/// in on the current machine (_data) with its bet ante and point rules, the player's points in it and
/// the standings, both kept by the server, and the results and jackpots that the server hands out as
/// tournament gifts once a tournament is over.
/// </summary>
public class TournamentDataManager : MonoBehaviour
{
    private const float SCORE_POST_INTERVAL = 2f;
    private const float LOAD_RETRY_DELAY = 10f;

    public static TournamentDataManager instance = null;
    public static Tournament _data = null;
    public static bool _dataLoaded = false;
    public static bool _showingResults = false;

    public event Action<Tournament[]> TournamentsUpdated;

    private Tournament[] _tournaments = new Tournament[0];
    private double _points;
    private double _betScore;
    private List<TournamentUserScore> _standings = new List<TournamentUserScore>();
    private float _nextScorePostTime;
    private bool _loading;

    // tournament gifts not claimed yet: results by gift guid, jackpots in order
    private Dictionary<string, KeyValuePair<TournamentUserScore, FreeGifts>> _results = new Dictionary<string, KeyValuePair<TournamentUserScore, FreeGifts>>();
    private List<FreeGifts> _jackpots = new List<FreeGifts>();

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        if (_data != null && IsOver(_data))
        {
            EndTournament(true);
        }
    }

    #region Tournament list

    public void LoadTournaments(bool force)
    {
        if (_loading && !force)
        {
            return;
        }

        StartCoroutine(LoadTournamentsCor());
    }

    private IEnumerator LoadTournamentsCor()
    {
        _loading = true;
        WWW www = new WWW(Url("tournaments"));
        yield return www;
        _loading = false;

        Tournament[] tournaments = string.IsNullOrEmpty(www.error) ? HelperMethods.ParseJson<Tournament[]>(www.text) : null;
        if (tournaments == null)
        {
            FC.Debug.LogWarning("TournamentDataManager: loading the tournaments failed: " + www.error);
            // Machines cannot be entered before the first list arrives, so that one is retried.
            if (!_dataLoaded)
            {
                yield return new WaitForSeconds(LOAD_RETRY_DELAY);
                LoadTournaments(false);
            }
            yield break;
        }

        foreach (Tournament tournament in tournaments)
        {
            tournament.startTime = tournament.startTime.ToLocalTime();
            tournament.endTime = tournament.endTime.ToLocalTime();
        }

        _tournaments = tournaments;
        _dataLoaded = true;
        RememberJackpots();

        if (TournamentsUpdated != null)
        {
            TournamentsUpdated(_tournaments);
        }
    }

    /// <summary>
    /// Keeps each machine's jackpot key and amount in the log, so that the lobby still shows the
    /// jackpot when the list cannot be loaded.
    /// </summary>
    private void RememberJackpots()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        if (log == null)
        {
            return;
        }

        foreach (Tournament tournament in _tournaments)
        {
            if (!tournament.progressive || tournament.themes == null)
            {
                continue;
            }

            foreach (string themeId in tournament.themes)
            {
                log.jackpotThemeToKey[themeId] = tournament.key;
                log.jackpotAmounts[themeId] = tournament.prizePool;
            }
        }
    }

    public Tournament TryGetProgressiveTournament(string themeId)
    {
        return FindTournament(themeId, true);
    }

    public bool TournamentForThemeExists(string themeId)
    {
        return FindTournament(themeId, true) != null || FindTournament(themeId, false) != null;
    }

    /// <summary>
    /// The first running tournament of the list that the machine plays in (regular tournaments
    /// only, or progressive ones only), or null.
    /// </summary>
    public Tournament FindTournament(string themeId, bool progressive)
    {
        foreach (Tournament tournament in _tournaments)
        {
            if (tournament.progressive == progressive && tournament.RunsOn(themeId) && !IsOver(tournament) && Now() >= tournament.startTime)
            {
                return tournament;
            }
        }

        return null;
    }

    #endregion

    #region Playing in a tournament

    /// <summary>
    /// On a machine's load: enters the machine's tournament when the player came to play in one (a
    /// jackpot machine always does), taking up the points the server keeps for the player in it.
    /// </summary>
    public void PotentiallyStartTournament()
    {
        string themeId = SlotMachine.instance._themeId;
        Tournament tournament = null;
        if (UiManager.instance._enterTournament)
        {
            tournament = TryGetProgressiveTournament(themeId) ?? FindTournament(themeId, false);
        }

        if (_data != null && tournament != null && _data.key == tournament.key)
        {
            return;
        }

        EndTournament(false);
        if (tournament == null)
        {
            return;
        }

        _data = tournament;
        if (!CanPlayInTournament())
        {
            return;
        }

        PersistedDataLog log = PersistedDataLog.GetLog();
        log.playedTournament = true;
        string key = _data.key;
        LoadStandings(_data, standings => TakeStandings(key, standings));

        if (_data.betAnte > 0)
        {
            // The bet meter was set as the machine loaded, before the tournament: it shows the ante now.
            SlotMachine.instance.ChangeBetIndex(0);
            UiManager.instance.ShowTournamentBetDialog();
        }
        else if (!_data.progressive && !log.seenTournamentIdentity && DataPersister.instance._FacebookUserId.IsEmpty())
        {
            log.seenTournamentIdentity = true;
            log.lastTimeShownTornamentIdentity = DateTime.UtcNow;
            UiManager.instance.ShowTournamentFacebookIdentityScreen();
        }
    }

    /// <summary>
    /// Leaves the tournament being played (on going back to the lobby, or when its time is up),
    /// posting the player's last points. Results come later as a tournament gift.
    /// </summary>
    public void EndTournament(bool timeUp)
    {
        if (_data == null)
        {
            return;
        }

        if (_points > 0)
        {
            PostTournamentScore(false, false);
        }

        _data = null;
        _points = 0;
        _betScore = 0;
        _standings = new List<TournamentUserScore>();

        if (timeUp)
        {
            if (TournamentGameUiFCE.instance != null)
            {
                TournamentGameUiFCE.instance.HidePanels();
            }
            LoadTournaments(false);
        }
    }

    public bool TournamentActive(bool includeProgressive)
    {
        return _data != null && !IsOver(_data) && (includeProgressive || !_data.progressive);
    }

    public bool ProgressiveTournamentActive()
    {
        return TournamentActive(true) && _data.progressive;
    }

    public bool CanPlayInTournament(bool includeProgressive = true)
    {
        return TournamentActive(includeProgressive) && DataPersister.instance._data.xpLevel >= _data.GetLockLevel();
    }

    /// <summary>
    /// Whether the current bet earns points (or feeds the jackpot): the player plays in the
    /// tournament and bets its minimum bet or more.
    /// </summary>
    public bool IsBettingInTournament(bool includeProgressive = false)
    {
        return CanPlayInTournament(includeProgressive) && SlotMachine.instance != null && SlotMachine.instance._model.GetBetAmount() >= GetMinBetAmount();
    }

    public bool IsTournamentKeyStillValid(string key)
    {
        return TournamentActive(true) && _data.key == key;
    }

    public double GetMinBetAmount()
    {
        return _data.minBetAmount;
    }

    /// <summary>
    /// The ante added to a bet while the player plays in a tournament that has one. A spin is
    /// charged none during free spins; the bet shown (forDisplay) keeps showing it.
    /// </summary>
    public double GetBetAnteAmount(double betAmount, bool forDisplay = false)
    {
        if (!CanPlayInTournament() || _data.betAnte <= 0)
        {
            return 0;
        }

        if (!forDisplay && SlotMachine.instance != null && SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins)
        {
            return 0;
        }

        // The ante is a float: taken at its decimal value and rounded first, so 10% of 100 is 10 and
        // not 11, and of 100,000 is 10,000 and not 10,001.
        return Math.Ceiling(Math.Round(betAmount * (double)(decimal)_data.betAnte, 4));
    }

    public string GetProggressiveDescription()
    {
        return _data.description;
    }

    #endregion

    #region Points

    /// <summary>
    /// Points for bets instead of wins: set by a tournament that gives big win points. Wins in its
    /// free spins and bonus games are then points, not coins.
    /// </summary>
    public bool GuamStyleTournamentPoints()
    {
        return IsBettingInTournament() && _data.bigWinPoints > 0;
    }

    public double GetTournamentPointRatio()
    {
        return _data.pointRatio;
    }

    public double GetTournamentPointsRatioGuam()
    {
        return _data.pointRatio;
    }

    /// <summary>
    /// A payout in coins: free spin wins that are points (Guam style) are turned back into the
    /// coins they were won as, so big wins and win sounds are judged alike.
    /// </summary>
    public double CheckPointsToCoinsGuam(double payout)
    {
        if (GuamStyleTournamentPoints() && SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins)
        {
            return payout / GetTournamentPointsRatioGuam();
        }

        return payout;
    }

    /// <summary>
    /// The spin's own points come in with updateView false: the machine's panel shows them when
    /// the reels have stopped.
    /// </summary>
    public void AddPointsToModel(double points, bool updateView = true)
    {
        if (_data == null)
        {
            return;
        }

        _points += points;
        if (updateView && TournamentGameUiFCE.instance != null)
        {
            TournamentGameUiFCE.instance.UpdateTexts(true);
        }
        PostTournamentScore(true, true);
    }

    public void AddBetScore(double betAmount)
    {
        _betScore += betAmount;
    }

    public double GetTournamentPointsModel()
    {
        return _points;
    }

    /// <summary>
    /// 1 + the players of the last standings that have more points than the player has now.
    /// </summary>
    public int GetCurrentPlayerRank()
    {
        string guid = PlayerGuid();
        int rank = 1;
        foreach (TournamentUserScore score in _standings)
        {
            if (score.guid != guid && score.score > _points)
            {
                rank++;
            }
        }

        return rank;
    }

    /// <summary>
    /// The coins the player's rank would win if the tournament ended now.
    /// </summary>
    public double GetCurrentWinnings()
    {
        if (!TournamentActive(false) || _points <= 0 || _data.prizes == null)
        {
            return 0;
        }

        int rank = GetCurrentPlayerRank();
        return rank <= _data.prizes.Length ? _data.prizes[rank - 1] : 0;
    }

    public List<TournamentUserScore> GetStandings()
    {
        return _standings;
    }

    /// <summary>
    /// Sends the player's points (and valid bets) to the server, which keeps them; with
    /// updateStandings the standings it answers replace ours. throttle skips a post made within
    /// SCORE_POST_INTERVAL seconds of the last one.
    /// </summary>
    public void PostTournamentScore(bool updateStandings, bool throttle)
    {
        if (_data == null || (throttle && Time.time < _nextScorePostTime))
        {
            return;
        }

        _nextScorePostTime = Time.time + SCORE_POST_INTERVAL;
        TournamentUserScore score = new TournamentUserScore()
        {
            key = _data.key,
            guid = PlayerGuid(),
            name = DataPersister.instance._FirstName.IsNotEmpty() ? DataPersister.instance._FirstName : "Guest",
            score = _points,
            bets = _betScore,
        };
        StartCoroutine(RequestStandings(_data, Encoding.UTF8.GetBytes(HelperMethods.WriteJson(score)), standings =>
        {
            if (updateStandings)
            {
                TakeStandings(score.key, standings);
            }
        }));
    }

    /// <summary>
    /// The standings of the tournament being played; the player's own line there holds the points
    /// of earlier sessions in it.
    /// </summary>
    private void TakeStandings(string key, List<TournamentUserScore> standings)
    {
        if (_data == null || _data.key != key)
        {
            return;
        }

        _standings = standings;
        TournamentUserScore mine = standings.Find(s => s.guid == PlayerGuid());
        if (mine != null)
        {
            _points = Math.Max(_points, mine.score);
            _betScore = Math.Max(_betScore, mine.bets);
        }

        if (TournamentGameUiFCE.instance != null)
        {
            TournamentGameUiFCE.instance.UpdateTexts(false);
        }
    }

    /// <summary>
    /// The standings of a tournament the player does not play in now (the lobby's side bar).
    /// </summary>
    public void LoadStandings(Tournament tournament, Action<List<TournamentUserScore>> onLoaded)
    {
        StartCoroutine(RequestStandings(tournament, null, onLoaded));
    }

    private IEnumerator RequestStandings(Tournament tournament, byte[] postScore, Action<List<TournamentUserScore>> onLoaded)
    {
        string url = Url("tournament?key=" + Uri.EscapeDataString(tournament.key) + "&guid=" + PlayerGuid());
        WWW www = postScore != null ? new WWW(url, postScore) : new WWW(url);
        yield return www;

        List<TournamentUserScore> standings = string.IsNullOrEmpty(www.error) ? HelperMethods.ParseJson<List<TournamentUserScore>>(www.text) : null;
        if (standings == null)
        {
            FC.Debug.LogWarning("TournamentDataManager: no standings for " + tournament.key + ": " + www.error);
            yield break;
        }

        onLoaded(standings);
    }

    #endregion

    #region Results and jackpots

    /// <summary>
    /// The tournament gifts of the player's free gifts (FreeGiftManager): a finished tournament's
    /// prize, with the player's final line in the response's scores (by gift guid), or a jackpot won.
    /// </summary>
    public void TournamentGiftsReceived(FreeGiftResponse response)
    {
        Dictionary<string, TournamentUserScore> scores = response.ParseTournamentUserScore();
        foreach (FreeGifts gift in response.freeGifts)
        {
            if (!gift.isTournament || gift.claimed || _results.ContainsKey(gift.giftGuid) || _jackpots.Exists(g => g.giftGuid == gift.giftGuid))
            {
                continue;
            }

            TournamentUserScore score;
            if (gift.isProgressive)
            {
                _jackpots.Add(gift);
            }
            else if (scores != null && scores.TryGetValue(gift.giftGuid, out score))
            {
                _results[gift.giftGuid] = new KeyValuePair<TournamentUserScore, FreeGifts>(score, gift);
            }
        }
    }

    /// <summary>
    /// Shows the results of a finished tournament whose prize is waiting; false when there are none
    /// or they cannot be shown now.
    /// </summary>
    public bool TryShowTournamentResults()
    {
        if (_showingResults)
        {
            return false;
        }

        foreach (KeyValuePair<TournamentUserScore, FreeGifts> result in _results.Values)
        {
            return UiManager.instance.ShowTournamentResultsScreen(result.Key, TrackingEventSub5.tournament);
        }

        return false;
    }

    /// <summary>
    /// Gives the coins of shown results (FreeGiftManager pays and claims the gift), counted up on the
    /// credits meter.
    /// </summary>
    public void ClaimResults(TournamentUserScore score)
    {
        foreach (KeyValuePair<string, KeyValuePair<TournamentUserScore, FreeGifts>> result in _results)
        {
            if (result.Value.Key != score)
            {
                continue;
            }

            _results.Remove(result.Key);
            FreeGifts gift = result.Value.Value;
            FreeGiftManager.instance.GiveGiftOntoMeter(gift);
            return;
        }
    }

    /// <summary>
    /// A jackpot gift is waiting and the player is at a jackpot machine.
    /// </summary>
    public bool IsProgressiveWinner()
    {
        return _jackpots.Count > 0 && ProgressiveTournamentActive();
    }

    /// <summary>
    /// Gives the first jackpot gift into the balance and answers its coins, or 0; the winner's
    /// window shows them on the meter.
    /// </summary>
    public double TryClaimProgressiveGift()
    {
        if (!IsProgressiveWinner())
        {
            return 0;
        }

        FreeGifts gift = _jackpots[0];
        _jackpots.RemoveAt(0);
        return FreeGiftManager.instance.GiveGift(gift) ? (double)gift.quantity : 0;
    }

    #endregion

    private bool IsOver(Tournament tournament)
    {
        return Now() >= tournament.endTime;
    }

    private static DateTime Now()
    {
        return ServerTimeManager.instance.GetServerTimeUtcNow().ToLocalTime();
    }

    private static string PlayerGuid()
    {
        return DataPersister.instance._data.guid;
    }

    private static string Url(string route)
    {
        return RemoteSaves.SAVE_HOST.TrimEnd('/') + "/" + route;
    }
}
