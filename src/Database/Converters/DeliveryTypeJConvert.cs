using Haulier.Database.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Database.Converters
{
    /// <summary>
    /// GraphQL returns a string, so we need to convert it to an integer.
    /// Drupal only uses strings as numbers, so no need to check in case
    /// Drupal returns an integer
    /// </summary>
    class DeliveryTypeJConvert : JsonConverter<DeliveryTypeOptions>
    {
        public override DeliveryTypeOptions Read(
                ref Utf8JsonReader reader,
                Type typeToConvert,
                JsonSerializerOptions options)

        {
            // A JSON null yields null, which hits the default arm and throws. Any token other than
            // a string or null throws inside GetString.
            string? value = reader.GetString();

            return value switch
            {
                "collection" => DeliveryTypeOptions.Collection,
                "delivery" => DeliveryTypeOptions.Delivery,
                _ => throw new Exception("unknown delivery type when reading from json")
            };
        }

        // Only writes for building GraphQL queries (when sending data to API)
        // case sensitive
        public override void Write(
            Utf8JsonWriter writer,
            DeliveryTypeOptions value,
            JsonSerializerOptions options)
        {
            // These strings must stay identical to the ones Read accepts, or a written value will
            // not read back.
            string status = value switch
            {
                DeliveryTypeOptions.Collection => "collection",
                DeliveryTypeOptions.Delivery => "delivery",
                _ => throw new Exception("unknown delivery type when creating json string")
            };

            writer.WriteStringValue(status);
        }
    }
}
