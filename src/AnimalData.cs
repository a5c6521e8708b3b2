/// <summary>
/// An animal captured in the runner's spins: which one, and what it is worth.
/// </summary>
public class AnimalData
{
    public int _index;
    public double _value;

    public AnimalData(int index, double value)
    {
        _index = index;
        _value = value;
    }
}
