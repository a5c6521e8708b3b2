using System;

/// <summary>
/// A tournament as the server sends it (JSON, public fields): the machines it runs on, when it runs,
/// the prizes by rank, and its rules for bets and points. A progressive one is a jackpot that grows
/// with the ante of every valid bet instead of a ranking.
/// </summary>
public class Tournament
{
    public string key;                  // one run of a tournament; scores and gifts are kept by it
    public string displayName;
    public string description;          // shown by a progressive jackpot's overlay
    public string[] themes;             // machine ids it runs on; none for every machine
    public DateTime startTime;
    public DateTime endTime;
    public double prizePool;
    public double[] prizes;             // coins won by rank 1, 2, …
    public double minBetAmount;         // smaller bets earn no points and do not feed the jackpot
    public float betAnte;               // fraction of each bet added on top of it while playing in it
    public double pointRatio;           // points per coin won, or per coin bet when bigWinPoints is set
    public double bigWinPoints;         // points for a big win at the minimum bet; 0 for points from wins
    public int lockLevel;               // player level needed to play in it; 0 for the game's default
    public bool progressive;

    public double durationMinutes
    {
        get { return (endTime - startTime).TotalMinutes; }
    }

    public bool IsProgressiveTournament()
    {
        return progressive;
    }

    public int GetLockLevel()
    {
        if (lockLevel > 0)
        {
            return lockLevel;
        }

        return PersistedDataLog.GetLog().defaultTournamentLevel;
    }

    public bool RunsOn(string themeId)
    {
        return themes == null || themes.Length == 0 || Array.IndexOf(themes, themeId) >= 0;
    }
}
