using Haulier.Database.Converters;

using SQLite;

using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Haulier.Database.Models
{
    /// <summary>
    /// A node of the portal: its id there and its title (a load's title is its load number).
    /// </summary>
    public abstract class Node
        : INotifyPropertyChanged
    {
        /// <summary>
        /// The backing field is set through Title so that every write raises PropertyChanged.
        /// </summary>
        [JsonIgnore]
        private string _title = string.Empty;

        /// <summary>
        /// nid and title are used both as the JSON field names and as the SQLite column names.
        /// </summary>
        [JsonPropertyName("nid")]
        [Column("nid")]
        [JsonConverter(typeof(StringToIntJConvert))]
        public int Nid { get; set; }

        [JsonPropertyName("title")]
        [Column("title")]
        public string Title
        {
            get => _title;
            // PropertyChanged is raised on every assignment, even when the value is unchanged, so
            // bound views refresh each time.
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
