using System;

/// <summary>
/// The point rules of a tournament that gives points for bets (TournamentDataManager's Guam style):
/// every paid spin earns its bet times the point ratio, and a big win adds the tournament's big win
/// points, scaled by how many minimum bets the bet is.
/// </summary>
public static class TournamentDataManagerModel
{
    public static double GetNormalPointsForBet(double betAmount)
    {
        return Math.Round(betAmount * TournamentDataManager._data.pointRatio);
    }

    public static double GetBigWinPointsForBet(double betAmount)
    {
        Tournament tournament = TournamentDataManager._data;
        return Math.Round(tournament.bigWinPoints * betAmount / tournament.minBetAmount);
    }
}
