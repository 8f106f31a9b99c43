using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using PAConfigModel.Interfaces;

namespace PAConfigModel.Models
{
    /// <summary>
    /// An external audio source of the system directory: its directory number and name.
    /// EndEdit reports "ExternalSource" so the editor stores the entry.
    /// </summary>
    public class ExternalSource : EditableEntry
    {
        struct EndpointData
        {
            internal string username;
            internal string displayName;
        }
        private EndpointData endpointData;
        private EndpointData backupData;

        public ExternalSource() : base("ExternalSource")
        {
            endpointData = new EndpointData { username = "", displayName = "" };
        }

        [Display(Name = "Dirno"), Required]
        public string Username
        {
            get => endpointData.username;
            set
            {
                endpointData.username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        [Display(Name = "Name"), Required]
        public string DisplayName
        {
            get => endpointData.displayName;
            set
            {
                endpointData.displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }
        protected override void Backup() => backupData = endpointData;

        protected override void Restore()
        {
            endpointData = backupData;
            Username = endpointData.username;
            DisplayName = endpointData.displayName;
        }

        protected override void DropBackup() => backupData = new EndpointData();
    }
}
