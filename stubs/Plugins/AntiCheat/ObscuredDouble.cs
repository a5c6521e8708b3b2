// Stand-in for the Anti-Cheat Toolkit's ObscuredDouble (CodeStage.AntiCheat.ObscuredTypes): a double
// kept in memory only as its bits XOR-ed with the crypto key current when it was made; it converts
// to and from double.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredDouble : IEquatable<ObscuredDouble>, IComparable<ObscuredDouble>, IFormattable
    {
        static ulong _cryptoKey = (ulong)ObscuredCrypto.Mix(5UL);

        readonly ulong _key;
        readonly ulong _hidden;

        ObscuredDouble(double value)
        {
            _key = _cryptoKey;
            _hidden = (ulong)BitConverter.DoubleToInt64Bits(value) ^ _key;
        }

        /// <summary>Values made from now on use this key; those already made keep theirs.</summary>
        public static void SetNewCryptoKey(long newKey)
        {
            _cryptoKey = (ulong)ObscuredCrypto.Mix((ulong)newKey);
        }

        public double GetDecrypted()
        {
            ulong bits = _hidden ^ _key;
            return BitConverter.Int64BitsToDouble((long)bits);
        }

        public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
        public static implicit operator double(ObscuredDouble value) { return value.GetDecrypted(); }
        public static ObscuredDouble operator ++(ObscuredDouble value) { return value.GetDecrypted() + 1; }
        public static ObscuredDouble operator --(ObscuredDouble value) { return value.GetDecrypted() - 1; }

        public override bool Equals(object obj) { return obj is ObscuredDouble other && Equals(other); }
        public bool Equals(ObscuredDouble other) { return GetDecrypted().Equals(other.GetDecrypted()); }
        public int CompareTo(ObscuredDouble other) { return GetDecrypted().CompareTo(other.GetDecrypted()); }
        public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
        public override string ToString() { return GetDecrypted().ToString(); }
        public string ToString(string format) { return GetDecrypted().ToString(format); }
        public string ToString(string format, IFormatProvider provider) { return GetDecrypted().ToString(format, provider); }
    }
}
