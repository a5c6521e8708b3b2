// Stand-in for the Anti-Cheat Toolkit's ObscuredFloat (CodeStage.AntiCheat.ObscuredTypes): a float
// kept in memory only as its bits XOR-ed with the crypto key current when it was made; it converts
// to and from float.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>, IComparable<ObscuredFloat>, IFormattable
    {
        static uint _cryptoKey = (uint)ObscuredCrypto.Mix(4UL);

        readonly uint _key;
        readonly uint _hidden;

        ObscuredFloat(float value)
        {
            _key = _cryptoKey;
            _hidden = (uint)BitConverter.SingleToInt32Bits(value) ^ _key;
        }

        /// <summary>Values made from now on use this key; those already made keep theirs.</summary>
        public static void SetNewCryptoKey(int newKey)
        {
            _cryptoKey = (uint)ObscuredCrypto.Mix((ulong)newKey);
        }

        public float GetDecrypted()
        {
            uint bits = _hidden ^ _key;
            return BitConverter.Int32BitsToSingle((int)bits);
        }

        public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
        public static implicit operator float(ObscuredFloat value) { return value.GetDecrypted(); }
        public static ObscuredFloat operator ++(ObscuredFloat value) { return value.GetDecrypted() + 1; }
        public static ObscuredFloat operator --(ObscuredFloat value) { return value.GetDecrypted() - 1; }

        public override bool Equals(object obj) { return obj is ObscuredFloat other && Equals(other); }
        public bool Equals(ObscuredFloat other) { return GetDecrypted().Equals(other.GetDecrypted()); }
        public int CompareTo(ObscuredFloat other) { return GetDecrypted().CompareTo(other.GetDecrypted()); }
        public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
        public override string ToString() { return GetDecrypted().ToString(); }
        public string ToString(string format) { return GetDecrypted().ToString(format); }
        public string ToString(string format, IFormatProvider provider) { return GetDecrypted().ToString(format, provider); }
    }
}
