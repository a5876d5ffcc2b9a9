/*
 * Maps an attachment from the API's filename and url fields and stores it as a row of the local
 * attachment table.
 */
using System.Text.Json.Serialization;

using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Haulier.Database.Models
{
    /// <summary>
    /// A file the office attached to a delivery (drop instructions).
    /// </summary>
    [Table("attachment")]
    public class Attachment
    {
        /// <summary>
        /// The local key is assigned by SQLite on insert and is never read from or written to JSON.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("id")]
        [JsonIgnore]
        public int ID { get; set; }

        [JsonPropertyName("filename")]
        [Column("filename")]
        public string FileName { get; set; } = string.Empty;

        [JsonPropertyName("url")]
        [Column("url")]
        public string Url { get; set; } = string.Empty;

        /// <summary>
        /// Links the row to its Delivery for SQLiteNetExtensions. It is local only and ignored by
        /// JSON.
        /// </summary>
        [ForeignKey(typeof(Delivery))]
        [Column("deliveryid")]
        [JsonIgnore]
        public int DeliveryID { get; set; }
    }
}
