/// <summary>
/// Tracking milestones grouped by hundreds: spin counts from 0, levels at 100, bets at 200, bonus
/// games at 300, slot machines at 400, coin and purchase events at 500, bet levels at 600, social
/// and rewards at 700, and wins at 900. Level values do not follow level order; for example, Level3
/// is 103.
/// </summary>
public enum TrackingObjective
{
    Spin1,
    Spin10,
    Spin20,
    Spin50,
    Spin100,
    Spin200,
    Spin300,
    Level2 = 100,
    Level6 = 101,
    Level9 = 102,
    Level3 = 103,
    Level5 = 104,
    Level7 = 105,
    Level10 = 106,
    Level15 = 107,
    Level20 = 108,
    Bet1 = 200,
    Bet2 = 201,
    Bet3 = 202,
    Bet4 = 203,
    Bet5 = 204,
    BonusGame1 = 300,
    BonusGame3 = 301,
    BonusGame5 = 302,
    BonusGame10 = 303,
    SlotMachine1 = 400,
    SlotMachine2 = 401,
    SlotMachine3 = 402,
    SlotMachine4 = 403,
    SawOutOfMoneyMessage = 500,
    SawScreenCoins = 501,
    BoughtCoins = 502,
    BoughtPromo = 503,
    BetLevel1 = 600,
    BetLevel2 = 601,
    BetLevel3 = 602,
    BetLevel4 = 603,
    BetLevel5 = 604,
    FacebookConnected = 700,
    Survey = 701,
    GotIncentivizedPushReward = 702,
    Win1 = 900
}
