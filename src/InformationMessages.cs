using UnityEngine;

/// <summary>
/// The slot machine's message line, added to the machine when the game uses information
/// messages.
/// </summary>
public class InformationMessages : MonoBehaviour
{
    public static InformationMessages instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void ShowOutOfCoins()
    {
        UiManager.instance.ShowOutOfCoins();
    }
}
