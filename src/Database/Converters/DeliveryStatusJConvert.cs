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
    class DeliveryStatusJConvert : JsonConverter<DeliveryStatusOptions>
    {
        /// <summary>
        /// Only the four lowercase API strings are accepted, and matching is case sensitive. A JSON
        /// null gives a null string, which falls to the default arm and throws.
        /// </summary>
        public override DeliveryStatusOptions Read(
                ref Utf8JsonReader reader,
                Type typeToConvert,
                JsonSerializerOptions options)

        {
            // GetString throws for number or bool tokens, so a numeric status fails here before
            // the switch.
            string? value = reader.GetString();

            // It is only possible to set statuses using the front-end site missed and delivered.
            // Delivered with problem and awaiting delivery are default js
            return value switch
            {
                "delivered" => DeliveryStatusOptions.Delivered,
                "failed" => DeliveryStatusOptions.DeliveryMissed,
                "delivered_with_problem" => DeliveryStatusOptions.DeliveredWithProblem,
                "awaiting_delivery" => DeliveryStatusOptions.AwaitingDelivery,
                _ => throw new Exception("unknown delivery status when reading from json")
            };
        }

        public override void Write(
            Utf8JsonWriter writer,
            DeliveryStatusOptions value,
            JsonSerializerOptions options)
        {
            // Keep this the exact inverse of Read so a status round-trips; DeliveryMissed is sent
            // as "failed", not "missed".
            string status = value switch
            {
                DeliveryStatusOptions.Delivered => "delivered",
                DeliveryStatusOptions.DeliveryMissed => "failed",
                DeliveryStatusOptions.DeliveredWithProblem => "delivered_with_problem",
                DeliveryStatusOptions.AwaitingDelivery => "awaiting_delivery",
                _ => throw new Exception("unknown delivery status when creating json string")
            };

            writer.WriteStringValue(status);
        }
    }
}
