// Stand-in for the UnityRandom asset's generator (namespace URandom): MT19937, the 32-bit Mersenne
// Twister, behind the System.Random calls that its callers make.
using System;

namespace URandom
{
    public class MersenneTwister : Random
    {
        const int N = 624;
        const int M = 397;

        readonly uint[] _mt = new uint[N];
        int _index;

        public MersenneTwister(int seed)
        {
            _mt[0] = (uint)seed;
            for (int i = 1; i < N; i++)
                _mt[i] = 1812433253u * (_mt[i - 1] ^ (_mt[i - 1] >> 30)) + (uint)i;
            _index = N;
        }

        uint NextUInt()
        {
            if (_index >= N)
            {
                for (int k = 0; k < N; k++)
                {
                    uint y = (_mt[k] & 0x80000000u) | (_mt[(k + 1) % N] & 0x7fffffffu);
                    _mt[k] = _mt[(k + M) % N] ^ (y >> 1) ^ ((y & 1u) != 0 ? 0x9908b0dfu : 0u);
                }
                _index = 0;
            }
            uint x = _mt[_index++];
            x ^= x >> 11;
            x ^= (x << 7) & 0x9d2c5680u;
            x ^= (x << 15) & 0xefc60000u;
            return x ^ (x >> 18);
        }

        /// <summary>0 up to but not including int.MaxValue.</summary>
        public override int Next()
        {
            int n;
            do
            {
                n = (int)(NextUInt() >> 1);
            }
            while (n == int.MaxValue);
            return n;
        }

        public override int Next(int maxValue)
        {
            return Next(0, maxValue);
        }

        /// <summary>minValue up to but not including maxValue; minValue when the range is empty.</summary>
        public override int Next(int minValue, int maxValue)
        {
            long range = (long)maxValue - minValue;
            return range <= 0 ? minValue : (int)(minValue + (long)(NextDouble() * range));
        }

        /// <summary>53 random bits: 0 up to but not including 1.</summary>
        public override double NextDouble()
        {
            ulong a = NextUInt() >> 5, b = NextUInt() >> 6;
            return (a * 67108864.0 + b) / 9007199254740992.0;
        }

        protected override double Sample()
        {
            return NextDouble();
        }
    }
}
