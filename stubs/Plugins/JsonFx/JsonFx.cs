// Stand-in for the JsonFx JSON library (JsonFx.Json: JsonReader, JsonWriter, JsonIgnore), handing the
// work on to Newtonsoft.Json under JsonFx's member rules: public instance fields (not [NonSerialized])
// and public read/write properties are written and read back by name, [JsonIgnore] members are left
// out, enums go out as their names, dictionaries as objects, dates as ISO 8601 with their kind (UTC,
// local with its offset, or none) and read back as that kind. A failed parse throws.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonIgnoreAttribute : Attribute
    {
    }

    public static class JsonReader
    {
        public static T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, JsonFxRules.Settings);
        }
    }

    public static class JsonWriter
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, JsonFxRules.Settings);
        }
    }

    internal class JsonFxRules : DefaultContractResolver
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new JsonFxRules(),
            Converters = { new StringEnumConverter() },
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            DateParseHandling = DateParseHandling.None,
            // A member read from JSON gets a new value, as JsonFx does, rather than filling the
            // list or dictionary that the constructor made.
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            // A member hidden by one of the same name in a derived class is left out.
            var members = new List<MemberInfo>();
            var names = new HashSet<string>();
            foreach (FieldInfo f in objectType.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsDefined(typeof(JsonIgnoreAttribute), true) && names.Add(f.Name))
                    members.Add(f);
            }
            foreach (PropertyInfo p in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null
                    && !p.IsDefined(typeof(JsonIgnoreAttribute), true) && names.Add(p.Name))
                    members.Add(p);
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Ignored = false;
            property.Readable = true;
            property.Writable = true;
            return property;
        }
    }
}
