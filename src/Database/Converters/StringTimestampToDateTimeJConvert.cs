/*
 * Turns a 14-character timestamp string into a DateTime, parsed with the invariant culture: day,
 * month, four-digit year, then 24-hour hours, minutes and seconds, with no separators. Writing
 * throws.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Database.Converters
{
    class StringTimestampToDateTimeJConvert : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            string? value = reader.GetString();
            if (value != null)
            {
                // ParseExact throws FormatException for any other length or layout, including an
                // empty string.
                return DateTime.ParseExact(value, "ddMMyyyyHHmmss",
                CultureInfo.InvariantCulture);

            }

            // Reached when the token yields a null string, in which case the current local time is
            // used.
            return DateTime.Now;
        }

        /// <summary>
        /// Not Implemented, loads are only read
        /// </summary>
        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
