using UnityEngine;

/// <summary>
/// The board of the pirate theme's board mini-game. The admin panel forces what the next move lands
/// on (_dbgForceType: the kind of location) or a test jackpot round (_testJackpotGame) on the board
/// that is loaded, then forces the bonus that makes the move.
/// </summary>
public class PeterPanMiniGame : MonoBehaviour
{
    public static PeterPanMiniGame instance = null;

    public BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES? _dbgForceType;
    public bool _testJackpotGame;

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
}
