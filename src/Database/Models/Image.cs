using Haulier.Database.Converters;

using SQLite;

using System.Text.Json.Serialization;

namespace Haulier.Database.Models
{
    /// <summary>
    /// A picture kept on the phone under the app's data folder and sent to the portal as a file.
    /// </summary>
    public abstract class Image
        : IObject
    {
        [PrimaryKey, AutoIncrement]
        [Column("id")]
        [JsonIgnore]
        public int ID { get; set; }

        [JsonIgnore]
        [Column("syncing")]
        public bool Syncing { get; set; }

        [JsonPropertyName("filename")]
        [Column("filename")]
        public string FileName { get; set; } = string.Empty;

        /// <summary>
        /// Local progress only; it starts Unsynced and is never sent.
        /// </summary>
        [JsonIgnore]
        [Column("status")]
        public ImageStatus Status { get; set; }

        /// <summary>
        /// The portal's file id once uploaded.
        /// </summary>
        [JsonPropertyName("fid")]
        [Column("fid")]
        [JsonConverter(typeof(StringToIntJConvert))]
        public int FileID { get; set; }

        /// <summary>
        /// Overridable, and PhotoPath follows any override.
        /// </summary>
        [JsonPropertyName("filepath")]
        [Ignore]
        public virtual string FilePath => FileName;

        /// <summary>
        /// Full local path under the app's data folder. It is not stored and is rebuilt on every
        /// read.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public string PhotoPath => Path.Combine(FileSystem.AppDataDirectory, FilePath);
    }
}
