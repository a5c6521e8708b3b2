// Stand-in for the Anti-Cheat Toolkit's ObscuredString (CodeStage.AntiCheat.ObscuredTypes): a string
// kept in memory only as its characters XOR-ed with the crypto key current when it was made; it
// converts to and from string (null stays null).
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter))]
    public sealed class ObscuredString : IEquatable<ObscuredString>, IComparable<ObscuredString>
    {
        static string _cryptoKey = "4441";

        readonly string _key;
        readonly char[] _hidden;

        ObscuredString(string value)
        {
            _key = _cryptoKey;
            _hidden = Xor(value.ToCharArray(), _key);
        }

        /// <summary>Values made from now on use this key; those already made keep theirs.</summary>
        public static void SetNewCryptoKey(string newKey)
        {
            _cryptoKey = string.IsNullOrEmpty(newKey) ? "4441" : newKey;
        }

        public string GetDecrypted()
        {
            return new string(Xor((char[])_hidden.Clone(), _key));
        }

        static char[] Xor(char[] chars, string key)
        {
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(chars[i] ^ key[i % key.Length]);
            return chars;
        }

        public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
        public static implicit operator string(ObscuredString value) { return value == null ? null : value.GetDecrypted(); }

        public override bool Equals(object obj) { return obj is ObscuredString other && Equals(other); }
        public bool Equals(ObscuredString other) { return other != null && GetDecrypted() == other.GetDecrypted(); }
        public int CompareTo(ObscuredString other) { return string.CompareOrdinal(GetDecrypted(), other); }
        public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
        public override string ToString() { return GetDecrypted(); }
    }
}
