using UnityEngine;

/// <summary>
/// The lobby's map view (when the game has one): it shows with the lobby and hides in a machine.
/// </summary>
public class UILobbyMap : MonoBehaviour
{
    private static UILobbyMap _instance;

    private void Awake()
    {
        _instance = this;
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public static void Show()
    {
        if (_instance != null)
        {
            _instance.gameObject.SetActive(true);
        }
    }

    public static void Hide()
    {
        if (_instance != null)
        {
            _instance.gameObject.SetActive(false);
        }
    }
}
