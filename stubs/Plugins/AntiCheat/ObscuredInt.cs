// Stand-in for the Anti-Cheat Toolkit's ObscuredInt (CodeStage.AntiCheat.ObscuredTypes): a int
// kept in memory only as its bits XOR-ed with the crypto key current when it was made; it converts
// to and from int.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>, IFormattable
    {
        static uint _cryptoKey = (uint)ObscuredCrypto.Mix(1UL);

        readonly uint _key;
        readonly uint _hidden;

        ObscuredInt(int value)
        {
            _key = _cryptoKey;
            _hidden = (uint)value ^ _key;
        }

        /// <summary>Values made from now on use this key; those already made keep theirs.</summary>
        public static void SetNewCryptoKey(int newKey)
        {
            _cryptoKey = (uint)ObscuredCrypto.Mix((ulong)newKey);
        }

        public int GetDecrypted()
        {
            uint bits = _hidden ^ _key;
            return (int)bits;
        }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.GetDecrypted(); }
        public static ObscuredInt operator ++(ObscuredInt value) { return value.GetDecrypted() + 1; }
        public static ObscuredInt operator --(ObscuredInt value) { return value.GetDecrypted() - 1; }

        public override bool Equals(object obj) { return obj is ObscuredInt other && Equals(other); }
        public bool Equals(ObscuredInt other) { return GetDecrypted().Equals(other.GetDecrypted()); }
        public int CompareTo(ObscuredInt other) { return GetDecrypted().CompareTo(other.GetDecrypted()); }
        public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
        public override string ToString() { return GetDecrypted().ToString(); }
        public string ToString(string format) { return GetDecrypted().ToString(format); }
        public string ToString(string format, IFormatProvider provider) { return GetDecrypted().ToString(format, provider); }
    }
}
