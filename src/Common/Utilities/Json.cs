using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities
{
    /// <summary>
    /// JSON text of objects and back. Reading is lenient: members may be missing.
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
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Required = Required.Default;
                return property;
            }
        }
    }
}
