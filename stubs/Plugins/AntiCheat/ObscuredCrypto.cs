// Stand-in for the Anti-Cheat Toolkit's obscured types (CodeStage.AntiCheat.ObscuredTypes): the key
// mixing that they share, and the Newtonsoft.Json converter that reads and writes them as their plain
// values, so saved data and messages hold plain numbers and strings.
using System;
using System.Reflection;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    internal static class ObscuredCrypto
    {
        /// <summary>
        /// Spreads a crypto key over 64 bits; never zero, so even a key of 0 hides the value. A value
        /// made with no key at all (the struct's default) decrypts to zero.
        /// </summary>
        internal static ulong Mix(ulong key)
        {
            ulong z = key + 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return (z ^ (z >> 31)) | 1UL;
        }
    }

    /// <summary>
    /// Writes an obscured value as its plain value (GetDecrypted) and reads it back through the
    /// type's implicit conversion from that plain type.
    /// </summary>
    internal class ObscuredJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.GetMethod("GetDecrypted") != null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value.GetType().GetMethod("GetDecrypted").Invoke(value, null));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Type plain = objectType.GetMethod("GetDecrypted").ReturnType;
            object value = serializer.Deserialize(reader, plain);
            MethodInfo convert = objectType.GetMethod("op_Implicit", BindingFlags.Public | BindingFlags.Static, null, new[] { plain }, null);
            return convert.Invoke(null, new[] { value });
        }
    }
}
