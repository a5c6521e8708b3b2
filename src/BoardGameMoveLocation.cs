using UnityEngine;

/// <summary>
/// A location of a board mini-game; its move types name the feature a move that lands there plays.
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
}
