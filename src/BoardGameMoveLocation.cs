using UnityEngine;

/// <summary>
/// A location of a board mini-game; where a move lands decides the feature that is played.
/// </summary>
public class BoardGameMoveLocation : MonoBehaviour
{
    public enum BOARD_GAME_MOVE_TYPES
    {
        TREASURE_BONUS,
        EXTRA_MOVE,
        COLLECT_CANNON_BALLS,
        FREE_SPINS,
    }

    public BOARD_GAME_MOVE_TYPES _moveType;
}
