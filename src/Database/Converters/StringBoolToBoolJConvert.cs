/*
 * Reads a boolean sent as a JSON bool or as a string, and always writes it back as the string "1"
 * or "0".
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Database.Converters
{
    /// <summary>
    /// Drupal returns booleans as the strings "1" and "0".
    /// </summary>
    class StringBoolToBoolJConvert : JsonConverter<bool>
    {
        public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return reader.TokenType switch
            {
                JsonTokenType.True => true,
                JsonTokenType.False => false,
                JsonTokenType.String => reader.GetString() is "1" or "true",
                _ => throw new Exception("Unable to deserialize StringBoolToBoolJConvert")
            };
        }

        public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value ? "1" : "0");
        }
    }
}
