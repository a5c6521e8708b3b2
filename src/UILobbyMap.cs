using UnityEngine;

/// <summary>
/// The lobby's map view, which shows with the lobby and hides in a machine. This game's lobby is
/// the tile grid and has no map, so no view holds one and these do nothing.
/// </summary>
public class UILobbyMap : MonoBehaviour
{
    public static void Show()
    {
    }

    public static void Hide()
    {
    }
}
