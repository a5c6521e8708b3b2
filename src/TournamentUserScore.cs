/// <summary>
/// One line of a tournament's standings as the server sends it: a player's name, points and rank,
/// and the coins that rank wins. The final line of a finished tournament comes with its prize gift.
/// </summary>
public class TournamentUserScore
{
    public string key;          // the tournament
    public string guid;         // the player
    public string name;
    public double score;
    public int rank;
    public double prize;
    public double bets;         // coins bet in it at the minimum bet or more (the jackpot's share)

    /// <summary>
    /// "2nd  Ann  12,500" for a row of a standings list.
    /// </summary>
    public string ToRowText()
    {
        return string.Format("{0}  {1}  {2}", HelperMethods.GetEndedRank(rank, false), name, score.ToString("N0"));
    }
}
