/*
 * Represents one vehicle load, held in the SQLite table load with its deliveries, GPS locations
 * and photos as related rows, and exchanged with the server as JSON. Each settable property stores
 * its backing field and then calls OnPropertyChanged. Properties with a JSON name go through
 * converters where the server uses strings. The JsonIgnore properties, such as the sync flags and
 * the checked flags, are local state. AppVersion and the photo and app_information entries exist
 * only in JSON and are not stored.
 */
using Haulier.Database.Converters;

using SQLite;

using SQLiteNetExtensions.Attributes;

using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace Haulier.Database.Models
{
    [Table("load")]
    public class Load
        : Node
        , IObject
    {
        [JsonIgnore]
        private bool _syncing = false;

        /// <summary>
        /// Both sync flags start true, so a newly built load counts as synced until something sets
        /// them otherwise.
        /// </summary>
        [JsonIgnore]
        private bool _synced = true;

        [JsonIgnore]
        private bool _photosSynced = true;

        [JsonIgnore]
        private string _mobile;

        [JsonIgnore]
        private DateTime _dateDeliveryDay;

        [JsonIgnore]
        private string _driver;

        [JsonIgnore]
        private string _registration;

        [JsonIgnore]
        private bool _transfer;

        [JsonIgnore]
        private bool _driverDetailsChecked;

        [JsonIgnore]
        private bool _melnoniaDetailsChecked;

        [JsonIgnore]
        private ObservableCollection<Delivery> _deliveries = [];

        [JsonIgnore]
        private ObservableCollection<GPSLocation> _locations = [];

        [JsonIgnore]
        private ObservableCollection<Photo> _photos = [];

        [PrimaryKey, AutoIncrement]
        [Column("id")]
        public int ID { get; set; }

        /// <summary>
        /// Read from the settings service each time the getter runs, so the JSON reports the
        /// running app's version; Ignore keeps it out of the table.
        /// </summary>
        [JsonPropertyName("haulier_version")]
        [Ignore]
        public string AppVersion {
            get => App.GetService<Services.Interface.ISettingsService>().VersionNumber;
        }

        [JsonIgnore]
        [Column("syncing")]
        public bool Syncing
        {
            get => _syncing;
            set
            {
                _syncing = value;
                OnPropertyChanged(
                    nameof(Syncing));
            }
        }

        [JsonIgnore]
        [Column("synced")]
        public bool Synced
        {
            get => _synced;
            set
            {
                _synced = value;
                OnPropertyChanged(
                    nameof(Synced));
            }
        }

        [JsonIgnore]
        [Column("photos_synced")]
        public bool PhotosSynced
        {
            get => _photosSynced;
            set
            {
                _photosSynced = value;
                OnPropertyChanged(
                    nameof(PhotosSynced));
            }
        }

        [JsonPropertyName("mobile")]
        [Column("mobile")]
        public string Mobile
        {
            get => _mobile;
            set
            {
                _mobile = value;
                OnPropertyChanged(nameof(Mobile));
            }
        }

        /// <summary>
        /// Comes from the server as a 14-character day, month, year, hour, minute, second string,
        /// parsed by StringTimestampToDateTimeJConvert.
        /// </summary>
        [JsonPropertyName("date_delivery_day")]
        [Column("date_delivery_day")]
        [JsonConverter(typeof(StringTimestampToDateTimeJConvert))]
        public DateTime DateDeliveryDay
        {
            get => _dateDeliveryDay;
            set
            {
                _dateDeliveryDay = value;
                OnPropertyChanged(nameof(DateDeliveryDay));
            }
        }

        [JsonPropertyName("driver")]
        [Column("driver")]
        public string Driver
        {
            get => _driver;
            set
            {
                _driver = value;
                OnPropertyChanged(nameof(Driver));
            }
        }

        [JsonPropertyName("registration")]
        [Column("registration")]
        public string Registration
        {
            get => _registration;
            set
            {
                _registration = value;
                OnPropertyChanged(nameof(Registration));
            }
        }

        [JsonPropertyName("transfer")]
        [Column("transfer")]
        [JsonConverter(typeof(StringBoolToBoolJConvert))]
        public bool Transfer
        {
            get => _transfer;
            set
            {
                _transfer = value;
                OnPropertyChanged(nameof(Transfer));
            }
        }

        /// <summary>
        /// TransferLoad checks this whenever it appears and opens CheckDriver modally while it is
        /// false.
        /// </summary>
        [JsonIgnore]
        [Column("driver_details_checked")]
        public bool DriverDetailsChecked { get => _driverDetailsChecked; set {
                _driverDetailsChecked = value;
                OnPropertyChanged(nameof(DriverDetailsChecked));
            } }


        [JsonIgnore]
        [Column("melnonia_details_checked")]
        public bool MelnoniaDetailsChecked { get => _melnoniaDetailsChecked; set {
                _melnoniaDetailsChecked = value;
                OnPropertyChanged(nameof(MelnoniaDetailsChecked));
            }
        }

        /// <summary>
        /// Deliveries cascade on all operations, while Locations and Photos below declare no
        /// cascade operations.
        /// </summary>
        [JsonIgnore]
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public ObservableCollection<Delivery> Deliveries
        {
            get => _deliveries;
            set
            {
                _deliveries = value;
                OnPropertyChanged(nameof(Deliveries));
            }
        }

        [JsonIgnore]
        [OneToMany]
        public ObservableCollection<GPSLocation> Locations
        {
            get => _locations;
            set
            {
                _locations = value;
                OnPropertyChanged(nameof(Locations));
            }
        }

        [JsonIgnore]
        [OneToMany]
        public ObservableCollection<Photo> Photos
        {
            get => _photos;
            set
            {
                _photos = value;
                OnPropertyChanged(nameof(Photos));
            }
        }

        /// <summary>
        /// ResourceListToIDList skips whatever the server sends and yields an empty list. When
        /// writing, it emits the string load in place of the list's contents.
        /// </summary>
        [JsonPropertyName("photo")]
        [Ignore]
        [JsonConverter(typeof(ResourceListToIDList))]
        public List<int> ExistingPhotos { get; set; } = [];

        /// <summary>
        /// Sent under app_information and starts empty; it is not stored.
        /// </summary>
        [JsonPropertyName("app_information")]
        [Ignore]

        public List<object> AppInformation { get; set; } = [];
    }
}
