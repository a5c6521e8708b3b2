// Stand-in for the Anti-Cheat Toolkit's ObscuredULong (CodeStage.AntiCheat.ObscuredTypes): a ulong
// kept in memory only as its bits XOR-ed with the crypto key current when it was made; it converts
// to and from ulong.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredULong : IEquatable<ObscuredULong>, IComparable<ObscuredULong>, IFormattable
    {
        static ulong _cryptoKey = (ulong)ObscuredCrypto.Mix(3UL);

        readonly ulong _key;
        readonly ulong _hidden;

        ObscuredULong(ulong value)
        {
            _key = _cryptoKey;
            _hidden = value ^ _key;
        }

        /// <summary>Values made from now on use this key; those already made keep theirs.</summary>
        public static void SetNewCryptoKey(ulong newKey)
        {
            _cryptoKey = (ulong)ObscuredCrypto.Mix((ulong)newKey);
        }

        public ulong GetDecrypted()
        {
            ulong bits = _hidden ^ _key;
            return bits;
        }

        public static implicit operator ObscuredULong(ulong value) { return new ObscuredULong(value); }
        public static implicit operator ulong(ObscuredULong value) { return value.GetDecrypted(); }
        public static ObscuredULong operator ++(ObscuredULong value) { return value.GetDecrypted() + 1; }
        public static ObscuredULong operator --(ObscuredULong value) { return value.GetDecrypted() - 1; }

        public override bool Equals(object obj) { return obj is ObscuredULong other && Equals(other); }
        public bool Equals(ObscuredULong other) { return GetDecrypted().Equals(other.GetDecrypted()); }
        public int CompareTo(ObscuredULong other) { return GetDecrypted().CompareTo(other.GetDecrypted()); }
        public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
        public override string ToString() { return GetDecrypted().ToString(); }
        public string ToString(string format) { return GetDecrypted().ToString(format); }
        public string ToString(string format, IFormatProvider provider) { return GetDecrypted().ToString(format, provider); }
    }
}
