using UnityEngine;

/// <summary>
/// Switches a lobby card between its normal and its tall view, as the card's settings say.
/// </summary>
public class ThemeSelectorCardViewSwitcher : MonoBehaviour
{
    public enum Style
    {
        Normal,
        Tall
    }

    /// <summary>
    /// One view per style, in the order of Style.
    /// </summary>
    public GameObject[] _views;

    public void InitFromSettings(LobbyCardSettings settings)
    {
        Style style = settings != null ? settings._style : Style.Normal;
        for (int i = 0; i < _views.Length; ++i)
        {
            _views[i].SetActive(i == (int)style);
        }
    }
}
