// Stand-in for the UnityRandom asset's UnityRandom class: a seeded generator whose draws all follow
// from its seed; _rand is the Mersenne Twister behind it, which the shuffle bags draw from.
using URandom;

public class UnityRandom
{
    public MersenneTwister _rand;

    public UnityRandom(int seed)
    {
        _rand = new MersenneTwister(seed);
    }

    /// <summary>A float from 0 to 1.</summary>
    public float Value()
    {
        return (float)_rand.NextDouble();
    }

    /// <summary>A whole number from min up to but not including max, as a float.</summary>
    public float Range(int min, int max)
    {
        return _rand.Next(min, max);
    }
}
