/*
 * Holds the server's ids for a load: its own id and the ids of its deliveries and call-offs, all
 * sent as strings.
 */
using Haulier.Database.Converters;
using System.Text.Json.Serialization;

namespace Haulier.Database.Models
{
    class LoadInfo
    {
        [JsonPropertyName("load_nid")]
        [JsonConverter(typeof(StringToIntJConvert))]
        public int LoadNid { get; set; }

        /// <summary>
        /// Required, so a missing key fails deserialization, yet a value of [] still sets it to
        /// null.
        /// </summary>
        [JsonPropertyName("delivery_nids")]
        [JsonConverter(typeof(StringToIntArrayCDJConvert))]
        public required List<int> Deliveries { get; set; }

        [JsonPropertyName("calloff_nids")]
        [JsonConverter(typeof(StringToIntArrayCDJConvert))]
        public required List<int> CallOffs { get; set; }
    }
}
