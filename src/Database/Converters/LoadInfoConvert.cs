/*
 * Reads a LoadInfo by handing the reader back to JsonSerializer with the caller's options, and
 * turns a null result into an exception instead of returning null; writing is refused with
 * NotSupportedException.
 */
using Haulier.Database.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Database.Converters
{
    class LoadInfoConvert
        : JsonConverter<LoadInfo>
    {
        public override LoadInfo Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            return JsonSerializer.Deserialize<LoadInfo>(ref reader, options)
                    ?? throw new Exception("Unable to deserialize Load Info");
        }

        public override void Write(Utf8JsonWriter writer, LoadInfo value, JsonSerializerOptions options)
        {
            throw new NotSupportedException("Load Info is only read");
        }
    }
}
