/*
 * Converts between unix seconds and DateTime. default(DateTime) stands for an unset date in both
 * directions, which lets an empty value round-trip.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Database.Converters
{
    /// <summary>
    /// Drupal keeps dates as unix timestamps, sent as a number or a string (an empty string when unset).
    /// </summary>
    class UnixToDateTimeJConvert : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            long seconds;
            if (reader.TokenType == JsonTokenType.Number)
            {
                seconds = reader.GetInt64();
            }
            else
            {
                string? value = reader.GetString();
                // A null or empty string gives default(DateTime). A string that is not a whole
                // number makes long.Parse throw.
                if (string.IsNullOrEmpty(value)) return default;
                seconds = long.Parse(value);
            }

            // The result always has Kind Utc, whatever the sender's time zone.
            return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            if (value == default)
            {
                writer.WriteStringValue(string.Empty);
                return;
            }

            // ToUniversalTime treats an Unspecified or Local value as local time before the
            // seconds are taken. Fractions of a second are dropped, and the date is written as a
            // number even though it may be read from a string.
            writer.WriteNumberValue(new DateTimeOffset(value.ToUniversalTime()).ToUnixTimeSeconds());
        }
    }
}
