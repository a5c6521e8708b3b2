/// <summary>
/// One cell of the board: the reel (column) and the row on it, 0 being the top visible row.
/// </summary>
public class SymbolPosition
{
    public int _reel;
    public int _position;

    public SymbolPosition(int reel, int position)
    {
        _reel = reel;
        _position = position;
    }
}
