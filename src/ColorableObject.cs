using UnityEngine;

/// <summary>
/// An effect that takes the colour set in _color, such as a payline's: its sprites get it.
/// </summary>
public class ColorableObject : MonoBehaviour
{
    public Color _color = Color.white;

    private Color _applied;
    private bool _hasApplied;

    void LateUpdate()
    {
        if (_hasApplied && _applied == _color)
        {
            return;
        }

        _applied = _color;
        _hasApplied = true;
        foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true))
        {
            r.color = _color;
        }
        foreach (UnityEngine.UI.Graphic g in GetComponentsInChildren<UnityEngine.UI.Graphic>(true))
        {
            g.color = _color;
        }
    }
}
