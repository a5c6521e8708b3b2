using UnityEngine;

/// <summary>
/// Inspector hint: a line of the given colour and thickness (in pixels) drawn above the field, to
/// split a long list of fields into groups.
/// </summary>
public class DividerAttribute : PropertyAttribute
{
    public readonly string _color;
    public readonly int _thickness;

    public DividerAttribute(string color, int thickness)
    {
        _color = color;
        _thickness = thickness;
    }
}
