/*
 * Unwraps the attachment list from a string field that holds JSON. It gives an empty collection
 * rather than null whenever there is nothing to read; writing is not supported.
 */
using Haulier.Database.Models;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Database.Converters
{
    /// <summary>
    /// GraphQL returns the attachments as a string containing a JSON array.
    /// </summary>
    class StringToAttachmentArrayJConvert : JsonConverter<ObservableCollection<Attachment>>
    {
        public override ObservableCollection<Attachment>? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.String)
            {
                // Skip moves the reader past a null, array or object token so the surrounding
                // parse can continue. That token's content is discarded.
                reader.Skip();
                return [];
            }

            string? value = reader.GetString();
            if (string.IsNullOrEmpty(value)) return [];

            // The inner string is parsed with default options, so Attachment's own
            // JsonPropertyName attributes apply. Options given to the outer call are not used, and
            // a literal null gives an empty list.
            return JsonSerializer.Deserialize<ObservableCollection<Attachment>>(value) ?? [];
        }

        /// <summary>
        /// Not implemented (only read)
        /// </summary>
        public override void Write(Utf8JsonWriter writer, ObservableCollection<Attachment> value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
