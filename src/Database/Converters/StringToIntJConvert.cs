using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Database.Converters
{
    /// <summary>
    /// GraphQL returns a string, so we need to convert it to an integer
    /// </summary>
    class StringToIntJConvert : JsonConverter<int>
    {
        public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Rather ridiculously we can't be sure that a number is being provided to the parser.
            // If the number is number then we need need to convert to an int if it is a string
            // then we need to parse the string into an int.

            if (reader.TokenType == JsonTokenType.String)
            {
                string? value = reader.GetString();
                // An empty string maps to 0. Non-numeric text throws FormatException, and text
                // beyond the int range throws OverflowException.
                return (value == string.Empty) ? 0 : int.Parse(value!);
            }
            else if (reader.TokenType == JsonTokenType.Number)
            {
                // Decimals or values outside the Int32 range throw here.
                return reader.GetInt32();
            }

            // JSON null and any other token type end up here.
            throw new Exception("Unable to deserialize StringToIntJConvert");
        }

        /// <summary>
        /// Not implemented (only read query)
        /// </summary>
        public override void Write(Utf8JsonWriter writer, int value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
