using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pick spot of a pick bonus game: the game places a chest on it and listens to its button for the
/// player's pick.
/// </summary>
public class PickGameButton : MonoBehaviour
{
    public Button _button;
}
