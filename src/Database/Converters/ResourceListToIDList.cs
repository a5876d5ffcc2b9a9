using Haulier.Database.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Database.Converters
{
    /// <summary>
    /// Register the loads id with the server to prevent unecessary duplication
    /// of load
    /// </summary>
    class ResourceListToIDList : JsonConverter<List<int>>
    {
        public override List<int>? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The server's list is skipped whole, so the list read back is always empty whatever
            // was sent.
            reader.Skip();
            return [];
        }

        public override void Write(Utf8JsonWriter writer, List<int> value, JsonSerializerOptions options)
        {
            // Writes the string "load" in place of the ids.
            JsonSerializer.Serialize(writer, "load", options);
        }
    }
}
