using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities
{
    /// <summary>
    /// JSON text of objects and back. Reading is lenient: members may be missing, and an object
    /// member may arrive as a string that holds its JSON text.
    /// </summary>
    public static class Json
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new LenientContractResolver() };

        public static string StringifyAsJson(object value) => JsonConvert.SerializeObject(value, Settings);

        public static string StringifyAsJsonData(this object value) => StringifyAsJson(value);

        public static T DeJsonize<T>(this string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        /// <summary>
        /// Reads a T from the JSON file; the instance it is called on is not used.
        /// </summary>
        public static T DeJsonizeFromFile<T>(this T instance, string filename) => File.ReadAllText(filename).DeJsonize<T>();

        private sealed class LenientContractResolver : DefaultContractResolver
        {
            private readonly JsonConverter embeddedJsonConverter = new EmbeddedJsonConverter();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Required = Required.Default;
                if (property.Converter == null && property.PropertyType.IsClass && property.PropertyType != typeof(string))
                {
                    property.Converter = this.embeddedJsonConverter;
                }

                return property;
            }
        }

        private sealed class EmbeddedJsonConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => true;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                reader.TokenType == JsonToken.String
                    ? JsonConvert.DeserializeObject((string)reader.Value, objectType, Settings)
                    : serializer.Deserialize(reader, objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }
    }
}
