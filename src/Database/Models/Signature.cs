/*
 * Stores a delivery's signature image in its own table, with each row linked to one delivery.
 */
using System.Text.Json.Serialization;

using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Haulier.Database.Models
{
    [Table("signature")]
    public class Signature
        : Image
    {
        /// <summary>
        /// Puts signatures under a signature/ subfolder, so both PhotoPath on the phone and the
        /// uploaded filepath gain that prefix.
        /// </summary>
        [JsonPropertyName("filepath")]
        [Ignore]
        public override string FilePath => $"signature/{FileName}";

        [ForeignKey(typeof(Delivery))]
        [Column("deliveryid")]
        [JsonIgnore]
        public int DeliveryID { get; set; }
    }
}
