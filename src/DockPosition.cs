/// <summary>
/// Nine docking anchors in a three-by-three grid, listed row by row from the top.
/// </summary>
public enum DockPosition
{
    TopLeft,
    TopMiddle,
    TopRight,
    CenterLeft,
    Center,
    CenterRight,
    BottomLeft,
    BottomMiddle,
    BottomRight
}
