using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// A button of the admin debug pages (the Button on its object), labelled and wired in code.
/// </summary>
public class DebugButton : MonoBehaviour
{
    public TextBoxProxy _text;

    public void Setup(string text, UnityAction onClick)
    {
        _text.text = text;
        // named after its label, so that each button of a page can be told apart
        name = text.Replace('\n', ' ');
        GetComponent<Button>().onClick.AddListener(onClick);
    }
}
