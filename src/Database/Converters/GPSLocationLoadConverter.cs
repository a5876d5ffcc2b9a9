/*
 * Serializes the Load inside a GPSLocation as a small summary object instead of the whole load.
 * Write copies the load's ID and registration into the private LoadProxy, tags it with the type
 * "load" and the current Unix time in seconds, and passes the proxy to the serializer with the
 * same options. Read only throws, so this converter is write-only.
 */
using Haulier.Database.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Database.Converters
{
    /// <summary>
    /// Converts a Load into
    /// {
    ///     "id: int,
    ///     "name": string,
    ///     "type": "load",
    ///     "updated": int
    /// } this is then used in the GPSLocation model
    ///  where load is serialized to the model
    /// }
    /// </summary>
    class GPSLocationLoadConverter : JsonConverter<Load>
    {
        private class LoadProxy {
            [JsonPropertyName("id")]
            public int ID { get; set; }
            [JsonPropertyName("name")]
            public string Name { get; set; }
            [JsonPropertyName("type")]
            public string Type { get; set; }
            [JsonPropertyName("Updated")]
            public int Update { get; set; }
        }

        public override Load Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            throw new Exception("Read in GPS Load Converter is not implemented as it is not used");
        }

        public override void Write(
            Utf8JsonWriter writer,
            Load value,
            JsonSerializerOptions options)
        {
            // Seconds since the Unix epoch, taken in UTC; the (int) cast below drops the fraction,
            // so 100.9 seconds becomes 100.
            var utcNow = DateTime.Now.ToUniversalTime();
            var epoch = (utcNow - DateTime.UnixEpoch).TotalSeconds;
           
            var proxy = new LoadProxy { ID = value.ID,
                Name = value.Registration,
                Type = "load",
                Update = (int)epoch
            };

            JsonSerializer.Serialize(writer, proxy, options);
        }
     }
}
