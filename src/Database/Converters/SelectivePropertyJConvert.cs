using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Database.Converters
{
    /// <summary>
    /// Writes only the named properties of a node, each under its own JSON name and with its own converter,
    /// so that a partial update can be sent to the API.
    /// </summary>
    class SelectivePropertyJConvert<T> : JsonConverter<T>
    {
        /// <summary>
        /// C# property names, written out in this order.
        /// </summary>
        private readonly List<string> _properties;

        public SelectivePropertyJConvert(List<string> properties)
        {
            _properties = properties;
        }

        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            throw new NotSupportedException("Only used to write");
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            foreach (var name in _properties)
            {
                // Lookup is by exact, case-sensitive C# name over public instance properties. An
                // unknown name throws rather than being skipped.
                var property = typeof(T).GetProperty(name)
                    ?? throw new ArgumentException($"{typeof(T).Name} has no property {name}");

                writer.WritePropertyName(property.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? property.Name);

                // Fresh options for each property: the caller's options, converters and naming
                // policy are not used, only the converter named on the property, which needs a
                // parameterless constructor.
                var propertyOptions = new JsonSerializerOptions();
                if (property.GetCustomAttribute<JsonConverterAttribute>()?.ConverterType is Type converter)
                {
                    propertyOptions.Converters.Add((JsonConverter)Activator.CreateInstance(converter)!);
                }

                JsonSerializer.Serialize(writer, property.GetValue(value), property.PropertyType, propertyOptions);
            }

            writer.WriteEndObject();
        }
    }
}
