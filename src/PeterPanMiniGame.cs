using UnityEngine;

/// <summary>
/// The board of a board mini-game. The admin panel forces what the next move lands
/// on (_dbgForceType: the kind of location) or a test jackpot round (_testJackpotGame) on the board
/// that is loaded. No machine of this game has the board (see README), so instance stays null.
/// </summary>
public class PeterPanMiniGame : MonoBehaviour
{
    public static PeterPanMiniGame instance = null;

    public BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES? _dbgForceType;
    public bool _testJackpotGame;
}
