/*
 * Stores a photo as a row in the photo table, linked by foreign keys to both a load and a
 * delivery. FilePath is derived from FileName under the photo folder, sent as filepath and not
 * stored.
 */
using System.Text.Json.Serialization;

using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Haulier.Database.Models
{
    [Table("photo")]
    public class Photo
        : Image
    {
        [JsonPropertyName("filepath")]
        [Ignore]

        public override string FilePath => $"photo/{FileName}";

        [ForeignKey(typeof(Load))]
        [Column("loadid")]
        [JsonIgnore]
        public int LoadID { get; set; }

        [ManyToOne]
        [JsonIgnore]
        public Load? Load { get; set; }

        [ForeignKey(typeof(Delivery))]
        [Column("deliveryid")]
        [JsonIgnore]
        public int DeliveryID { get; set; }

        [ManyToOne]
        [JsonIgnore]
        public Delivery? Delivery { get; set; }

    }
}
