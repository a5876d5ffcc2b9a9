/*
 * Holds one delivery or collection stop of a load, stored in the SQLite table delivery and filled
 * from server JSON. Most properties pair a JSON name with a column name, and their setters store
 * the backing field and then call OnPropertyChanged so bound views update. Converters on single
 * properties turn the server's string-typed values into ints, enums and lists. Properties marked
 * JsonIgnore hold local state only, such as display order and sync flags. Complete combines the
 * status, the sync flag, the photos and the signature to decide whether the stop is finished.
 */
using Haulier.Database.Converters;

using SQLite;

using SQLiteNetExtensions.Attributes;

using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace Haulier.Database.Models
{
    [Table("delivery")]
    public class Delivery
        : Node
        , IObject
    {
        /// <summary>
        /// The server may send this as a number or as a numeric string; StringToIntJConvert maps an
        /// empty string to 0 and throws on any other token type.
        /// </summary>
        [JsonPropertyName("delivery_id")]
        [Column("delivery_id")]
        [JsonConverter(typeof(StringToIntJConvert))]
        public int DeliveryID
        {
            get => _deliveryID;
            set
            {
                _deliveryID = value;

                OnPropertyChanged(nameof(DeliveryID));
            }
        }

        [JsonPropertyName("sequence")]
        [Column("sequence")]
        [JsonConverter(typeof(StringToIntJConvert))]
        public int Sequence
        {
            get => _sequence;
            set
            {
                _sequence = value;

                OnPropertyChanged(nameof(Sequence));
            }
        }

        /// <summary>
        /// Order in which deliveries are displayed to user (not in JSON so not from server).
        /// </summary>
        [JsonIgnore]
        [Column("sorted_index")]
        public int SortedIndex
        {
            get => _sortedIndex;
            set
            {
                _sortedIndex = value;

                OnPropertyChanged(nameof(SortedIndex));
            }
        }

        /// <summary>
        /// Exchanged in JSON as the strings collection or delivery; any other string throws when
        /// reading.
        /// </summary>
        [JsonPropertyName("delivery_type")]
        [Column("delivery_type")]
        [JsonConverter(typeof(DeliveryTypeJConvert))]
        public DeliveryTypeOptions Type
        {
            get => _type;
            set
            {
                _type = value;

                OnPropertyChanged(nameof(Type));
            }
        }

        [JsonPropertyName("collection_details")]
        [Column("collection_details")]
        public string CollectionDetails
        {
            get => _collectionDetails;
            set
            {
                _collectionDetails = value;

                OnPropertyChanged(nameof(CollectionDetails));
            }
        }

        /// <summary>
        /// Held as the enum but exchanged in JSON as strings: DeliveryMissed is read and written as
        /// failed, and the others as delivered, delivered_with_problem and awaiting_delivery; an
        /// unknown string throws.
        /// </summary>
        [JsonPropertyName("delivery_status")]
        [Column("delivery_status")]
        [JsonConverter(typeof(DeliveryStatusJConvert))]
        public DeliveryStatusOptions DeliveryStatus
        {
            get => _deliveryStatus;
            set
            {
                _deliveryStatus = value;

                OnPropertyChanged(nameof(DeliveryStatus));
            }
        }

        [JsonPropertyName("dispatch_notes")]
        [Column("dispatch_notes")]
        public string DispatchNotes
        {
            get => _dispatchNotes;
            set
            {
                _dispatchNotes = value;

                OnPropertyChanged(nameof(DispatchNotes));
            }
        }

        [JsonPropertyName("status_notes")]
        [Column("status_notes")]
        public string NoteMadeByDriver
        {
            get => _noteMadeByDriver;
            set
            {
                _noteMadeByDriver = value;

                OnPropertyChanged(nameof(NoteMadeByDriver));
            }
        }

        /// <summary>
        /// Arrives as a string that holds a JSON array of ints or of numeric strings. A non-string
        /// token or the string [] leaves this null rather than the empty list it starts with.
        /// Ignore keeps it out of the table.
        /// </summary>
        [JsonPropertyName("dispatch_photos")]
        [JsonConverter(typeof(StringToIntArrayCDJConvert))]
        [Ignore]
        public List<int> ExistingDispatchPhotos { get; set; } = [];

        [JsonPropertyName("driver_photos")]
        [JsonConverter(typeof(StringToIntArrayCDJConvert))]
        [Ignore]
        public List<int> ExistingDriverPhotos { get; set; } = [];

        /// <summary>
        /// Persisted column with no JSON mapping, so it is set only within the app.
        /// </summary>
        [JsonIgnore]
        [Column("multidrop")]
        public bool MultiDrop
        {
            get => _multiDrop;
            set
            {
                _multiDrop = value;

                OnPropertyChanged(nameof(MultiDrop));
            }
        }

        /// <summary>
        /// Local column only; the server neither sends nor receives it.
        /// </summary>
        [JsonIgnore]
        [Column("delivery_ids_list")]
        public string DeliveryIDsList
        {
            get => _deliveryIDsList;
            set
            {
                _deliveryIDsList = value;

                OnPropertyChanged(nameof(DeliveryIDsList));
            }
        }

        [JsonPropertyName("date_delivered")]
        [Column("date_delivered")]
        [JsonConverter(typeof(UnixToDateTimeJConvert))]
        public DateTime DateDelivered
        {
            get => _dateDelivered;
            set
            {
                _dateDelivered = value;

                OnPropertyChanged(nameof(DateDelivered));
            }
        }

        [JsonPropertyName("site_nid")]
        [Column("site_nid")]
        [JsonConverter(typeof(StringToIntJConvert))]
        public int SiteNid
        {
            get => _siteNid;
            set
            {
                _siteNid = value;

                OnPropertyChanged(nameof(SiteNid));
            }
        }

        [JsonPropertyName("site_address")]
        [Column("site_address")]
        public string SiteAddress
        {
            get => _siteAddress;
            set
            {
                _siteAddress = value;

                OnPropertyChanged(nameof(SiteAddress));
            }
        }

        [JsonPropertyName("site_postcode")]
        [Column("site_postcode")]
        public string SitePostCode
        {
            get => _sitePostcode;
            set
            {
                _sitePostcode = value;

                OnPropertyChanged(nameof(SitePostCode));
            }
        }

        [JsonPropertyName("recipient")]
        [Column("recipient")]
        public string Recipient
        {
            get => _recipient;
            set
            {
                _recipient = value;

                OnPropertyChanged(nameof(Recipient));
            }
        }

        [JsonPropertyName("instructions")]
        [Column("instructions")]
        public string Instructions
        {
            get => _instructions;
            set
            {
                _instructions = value;

                OnPropertyChanged(nameof(Instructions));
            }
        }

        [JsonPropertyName("attachments")]
        [JsonConverter(typeof(StringToAttachmentArrayJConvert))]
        [Column("attachments")]
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public ObservableCollection<Attachment> Attachments { get; set; } = [];

        /// <summary>
        /// Photos and site contacts are related rows with cascade on all operations, and they never
        /// come from JSON.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonIgnore]
        public ObservableCollection<Photo> Photos { get; set; } = [];

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonIgnore]
        public ObservableCollection<SiteContact> SiteContacts { get; set; } = [];

        /// <summary>
        /// SignatureConverterJConvert marks a deserialized signature Associated, which satisfies
        /// the signature check in Complete.
        /// </summary>
        [JsonPropertyName("signature")]
        [JsonConverter(typeof(SignatureConverterJConvert))]
        [OneToOne(CascadeOperations = CascadeOperation.All)]
        public Signature? Signature { get; set; }

        [JsonIgnore]
        private bool _syncing = false;

        /// <summary>
        /// Starts true, so a delivery just built from server JSON counts as synced until Synced is
        /// set to false.
        /// </summary>
        [JsonIgnore]
        private bool _synced = true;

        [JsonIgnore]
        private int _deliveryID;

        [JsonIgnore]
        private int _sequence;

        [JsonIgnore]
        private string _noteMadeByDriver = string.Empty;

        [JsonIgnore]
        private int _sortedIndex;

        [JsonIgnore]
        private DeliveryTypeOptions _type;

        [JsonIgnore]
        private string _collectionDetails;

        [JsonIgnore]
        private DeliveryStatusOptions _deliveryStatus;

        [JsonIgnore]
        private string _dispatchNotes;

        [JsonIgnore]
        private bool _multiDrop;

        [JsonIgnore]
        private string _deliveryIDsList;

        [JsonIgnore]
        private DateTime _dateDelivered;

        [JsonIgnore]
        private int _siteNid;

        [JsonIgnore]
        private string _siteAddress = string.Empty;

        [JsonIgnore]
        private string _sitePostcode = string.Empty;

        [JsonIgnore]
        private string _recipient = string.Empty;

        [JsonIgnore]
        private string _instructions = string.Empty;

        [PrimaryKey, AutoIncrement]
        [Column("id")]
        public int ID { get; set; }

        /// <summary>
        /// Computed on every read; it is neither stored nor serialized.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public bool Complete
        {
            get
            {

                // True when every photo has status Associated, which includes the case of no
                // photos at all.
                var notPhotos = Photos.Where(
                    photo => photo.Status != ImageStatus.Associated
                ).ToList().Count == 0;


                // Ends true when there is no signature or when the signature is Associated; only a
                // signature with another status makes it false.
                var noSignature = true;
                if (Signature != null)
                {
                    noSignature = Signature.Status == ImageStatus.Associated;
                }

                // Needs one of the three final statuses, the synced flag and both checks above.
                // Example: a Delivered, synced stop with one photo whose status is not Associated
                // is not complete, and once that photo is Associated it is.
                return (
                    new[] {
                        DeliveryStatusOptions.Delivered,
                        DeliveryStatusOptions.DeliveryMissed,
                        DeliveryStatusOptions.DeliveredWithProblem
                    }.Contains(DeliveryStatus) &&
                    _synced) && notPhotos && noSignature;
            }
        }

        /// <summary>
        /// Stored in the synced column; Complete reads the backing field directly.
        /// </summary>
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

        /// <summary>
        /// Stored next to Synced but plays no part in Complete.
        /// </summary>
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

        /// <summary>
        /// Foreign key column that links this row to its Load through the relationship below;
        /// neither LoadID nor Load appears in JSON.
        /// </summary>
        [ForeignKey(typeof(Load))]
        [JsonIgnore]
        [Column("loadid")]
        public int LoadID { get; set; }

        [ManyToOne]
        [JsonIgnore]
        public Load? Load { get; set; }
    }
}
