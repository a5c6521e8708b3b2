using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// A button of the admin debug pages, labelled and wired in code.
/// </summary>
public class DebugButton : MonoBehaviour
{
    public Button _button;
    public TextBoxProxy _text;

    public void Setup(string text, UnityAction onClick)
    {
        _text.text = text;
        _button.onClick.AddListener(onClick);
    }
}
