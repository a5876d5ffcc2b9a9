using Haulier.Database.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Database.Converters
{
    class SignatureConverterJConvert
        : JsonConverter<Signature?>
    {
        public override Signature? Read(
                ref Utf8JsonReader reader,
                Type typeToConvert,
                JsonSerializerOptions options)

        {
           return JsonSerializer.Deserialize<Signature>(ref reader, options);
        }

        public override void Write(
            Utf8JsonWriter writer,
            Signature value,
            JsonSerializerOptions options)
        {

        }
    }
}
