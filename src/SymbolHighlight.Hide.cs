/// <summary>
/// The highlight's hiding (the rest of the class is in SymbolHighlight.cs).
/// </summary>
public partial class SymbolHighlight
{
    public void Hide()
    {
        StopAllCoroutines();
        _go.SetActive(false);
        _visible = false;
        _animating = false;
    }
}
