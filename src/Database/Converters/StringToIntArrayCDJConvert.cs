using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Database.Converters
{
    /// <summary>
    /// GraphQL returns a string containing a JSON array as a string and not a JSON array.
    /// This implements a reader to convert from a string to an array of integers.
    /// </summary>
    class StringToIntArrayCDJConvert : JsonConverter<List<int>>
    {
        public override List<int>? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Handle both strings and a null value due to query containing
            // these fields but resource not containing.
            if (reader.TokenType != JsonTokenType.String) return null;

            // Check if string represents an empty json array
            string? value = reader.GetString();
            // An empty array or null becomes null rather than an empty list, so callers must
            // handle null.
            if (value == "[]" || value is null) return null;

            // Invalid JSON makes Parse throw. Indexing [0] throws if the root is not an array.
            using var doc = JsonDocument.Parse(value);
            // can be int or string (most likely int on first request)
            var num = doc.RootElement[0];

            // Only the first element's kind is checked, so a mixed array fails. For example,
            // "[\"3\",\"7\"]" becomes [3, 7].
            if (num.ValueKind == JsonValueKind.String)
            {
                return doc.RootElement
                          .Deserialize<string[]>()?
                          .Select(int.Parse)
                          .ToList();
            }

            return doc.RootElement
                          .Deserialize<List<int>>();
        }

        /// <summary>
        /// Not implemented (only read)
        /// </summary>
        public override void Write(Utf8JsonWriter writer, List<int> value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
