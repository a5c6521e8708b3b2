/// <summary>
/// One forced-win rule from the tuning data's forceResults triples "type, objectiveCount, maxSpins":
/// while the player has fewer than objectiveCount wins of that type, a win of the type is forced
/// after maxSpins spins without one.
/// </summary>
public class ForcedWin
{
    public ForcedWinType _type;
    public int _objectiveCount;
    public int _maxSpins;
    public int _spinsSinceWin;

    public ForcedWin(int type, int objectiveCount, int maxSpins)
    {
        _type = (ForcedWinType)type;
        _objectiveCount = objectiveCount;
        _maxSpins = maxSpins;
    }

    /// <summary>
    /// Still wanted while the player's count of this win type is below the objective.
    /// </summary>
    public bool IsActiveForObjectiveCount(int count)
    {
        return count < _objectiveCount;
    }

    /// <summary>
    /// Counts a spin without the win; true (and the counter restarts) when the spin limit is reached.
    /// </summary>
    public bool AddSpin()
    {
        _spinsSinceWin++;
        if (_spinsSinceWin >= _maxSpins)
        {
            _spinsSinceWin = 0;
            return true;
        }
        return false;
    }
}
