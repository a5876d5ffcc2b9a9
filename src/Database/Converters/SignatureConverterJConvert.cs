/*
 * Deserializes a delivery's signature as usual and then marks it Associated, so a signature that
 * came from the server already passes the signature check in Delivery.Complete; a null signature
 * stays null.
 */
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
           var signature = JsonSerializer.Deserialize<Signature>(ref reader, options);
           if (signature != null)
           {
               signature.Status = ImageStatus.Associated;
           }
           return signature;
        }

        public override void Write(
            Utf8JsonWriter writer,
            Signature value,
            JsonSerializerOptions options)
        {

        }
    }
}
