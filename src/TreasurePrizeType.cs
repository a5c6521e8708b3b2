/// <summary>
/// Prize kinds, with Error at -1, variable amounts from 1001 and the rest from 1050.
/// </summary>
public enum TreasurePrizeType
{
    Error = -1,
    None,
    CoinVariableAmount = 1001,
    ExperienceVariableAmount,
    TournamentPointsVariableAmount,
    VIPPoints = 1050,
    MaxBet,
    Key
}
