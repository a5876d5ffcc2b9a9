/*
 * Stores one GPS fix for a load in the gpslocation table. For upload it is serialized as an object
 * of type gps with string coordinates, a created time and a summary of its load.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

using System.Text.Json.Serialization;

using Haulier.Database.Converters;

namespace Haulier.Database.Models;
[Table("gpslocation")]
public class GPSLocation 
    : IObject
{

    [PrimaryKey, AutoIncrement]
    [Column("id")]
    [JsonIgnore]
    public int ID { get; set; }

    [JsonIgnore]
    [Column("syncing")]
    public bool Syncing { get; set; }

    /// <summary>
    /// Constant in the JSON output and not stored as a column.
    /// </summary>
    [JsonPropertyName("type")]
    [Ignore]
    public string Type => "gps";

    [JsonPropertyName("latitude")]
    [Column("latitude")]
    public string Latitude { get; set; }
    
    [JsonPropertyName("longitude")]
    [Column("longitude")]
    public string Longitude { get; set; }
    
    [JsonPropertyName("created")]
    [Column("created")]
    [JsonConverter(typeof(UnixToDateTimeJConvert))]
    public DateTime Created { get; set;}

    /// <summary>
    /// GPSLocationLoadConverter writes only the load's id, its registration, the type load and the
    /// current time.
    /// </summary>
    [JsonPropertyName("load")]
    [ManyToOne]
    [JsonConverter(typeof(GPSLocationLoadConverter))]
    public Load Load { get; set; }

    [ForeignKey(typeof(Load))]
    [Column("loadid")]
    [JsonIgnore]
    public int LoadID { get; set; }
}
