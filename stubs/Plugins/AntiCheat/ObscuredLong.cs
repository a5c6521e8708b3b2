// Stand-in for the Anti-Cheat Toolkit's ObscuredLong (CodeStage.AntiCheat.ObscuredTypes): a long
// kept in memory only as its bits XOR-ed with the crypto key current when it was made; it converts
// to and from long.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredLong : IEquatable<ObscuredLong>, IComparable<ObscuredLong>, IFormattable
    {
        static ulong _cryptoKey = (ulong)ObscuredCrypto.Mix(2UL);

        readonly ulong _key;
        readonly ulong _hidden;

        ObscuredLong(long value)
        {
            _key = _cryptoKey;
            _hidden = (ulong)value ^ _key;
        }

        /// <summary>Values made from now on use this key; those already made keep theirs.</summary>
        public static void SetNewCryptoKey(long newKey)
        {
            _cryptoKey = (ulong)ObscuredCrypto.Mix((ulong)newKey);
        }

        public long GetDecrypted()
        {
            ulong bits = _hidden ^ _key;
            return (long)bits;
        }

        public static implicit operator ObscuredLong(long value) { return new ObscuredLong(value); }
        public static implicit operator long(ObscuredLong value) { return value.GetDecrypted(); }
        public static ObscuredLong operator ++(ObscuredLong value) { return value.GetDecrypted() + 1; }
        public static ObscuredLong operator --(ObscuredLong value) { return value.GetDecrypted() - 1; }

        public override bool Equals(object obj) { return obj is ObscuredLong other && Equals(other); }
        public bool Equals(ObscuredLong other) { return GetDecrypted().Equals(other.GetDecrypted()); }
        public int CompareTo(ObscuredLong other) { return GetDecrypted().CompareTo(other.GetDecrypted()); }
        public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
        public override string ToString() { return GetDecrypted().ToString(); }
        public string ToString(string format) { return GetDecrypted().ToString(format); }
        public string ToString(string format, IFormatProvider provider) { return GetDecrypted().ToString(format, provider); }
    }
}
