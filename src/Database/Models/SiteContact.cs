/*
 * Holds a contact for a delivery's site, read from the API's name, telephone and mobile fields and
 * stored in the local sitecontact table.
 */
using System.Text.Json.Serialization;

using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Haulier.Database.Models
{
    [Table("sitecontact")]
    public class SiteContact
    {
        /// <summary>
        /// Assigned by SQLite on insert and not part of the JSON.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("id")]
        [JsonIgnore]
        public int ID { get; set; }

        [JsonPropertyName("name")]
        [Column("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("telephone")]
        [Column("telephone")]
        public string Telephone { get; set; } = string.Empty;

        [JsonPropertyName("mobile")]
        [Column("mobile")]
        public string Mobile { get; set; } = string.Empty;

        /// <summary>
        /// The key points to a delivery, not a site, and DownloadLoad fetches contacts separately
        /// for each delivery.
        /// </summary>
        [ForeignKey(typeof(Delivery))]
        [Column("deliveryid")]
        [JsonIgnore]
        public int DeliveryID { get; set; }
    }
}
