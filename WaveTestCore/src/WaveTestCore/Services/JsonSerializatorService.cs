/*
 * Serializes objects to and from indented JSON text, optionally embedding .NET type names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using WaveTestCore.Services.Interfaces;

namespace WaveTestCore.Services
{
    public class JsonSerializatorService : IJsonSerializatorService
    {
        private JsonSerializerSettings basicSettings;
        /// <summary>
        /// Auto writes a $type property only where an object's runtime type differs from its
        /// declared type. This lets interface-typed or base-class-typed members round-trip.
        /// </summary>
        private JsonSerializerSettings typeNameHandlingSettings;

        public JsonSerializatorService()
        {
            basicSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };

            typeNameHandlingSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                Formatting = Formatting.Indented
            };
        }

        /// <summary>
        /// Pass the same flag that was used when the text was written, so that embedded type names
        /// are honoured.
        /// </summary>
        public T Deserialize<T>(string json, bool withTypeNameHandling = false)
        {
            return JsonConvert.DeserializeObject<T>(json, withTypeNameHandling ? typeNameHandlingSettings : basicSettings);
        }

        public string Serialize<T>(T obj, bool withTypeNameHandling = false)
        {
            return JsonConvert.SerializeObject(obj, withTypeNameHandling ? typeNameHandlingSettings : basicSettings);
        }
    }
}
