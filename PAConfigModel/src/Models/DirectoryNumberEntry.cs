/*
 * Keeps the directory number and display name together in one struct, so the edit transaction run
 * by EditableEntry can save, restore and clear both with a single struct assignment. Each property
 * setter raises PropertyChanged; Backup copies the struct and Restore copies it back.
 */
using System.ComponentModel.DataAnnotations;

namespace PAConfigModel.Models
{
    /// <summary>
    /// An entry of the system directory that is edited by its directory number and name alone
    /// (external devices and external sources); EndEdit reports the name the entry passes.
    /// </summary>
    public abstract class DirectoryNumberEntry : EditableEntry
    {
        struct EndpointData
        {
            internal string username;
            internal string displayName;
        }
        private EndpointData endpointData;
        private EndpointData backupData;

        /// <summary>
        /// Both fields start as empty strings rather than null.
        /// </summary>
        protected DirectoryNumberEntry(string reportedName) : base(reportedName)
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

        /// <summary>
        /// Assigning the struct copies both fields, so later setter calls change endpointData
        /// without touching the backup.
        /// </summary>
        protected override void Backup() => backupData = endpointData;

        protected override void Restore()
        {
            endpointData = backupData;
            Username = endpointData.username;
            DisplayName = endpointData.displayName;
        }

        /// <summary>
        /// Resets the backup to a default struct, whose fields are null.
        /// </summary>
        protected override void DropBackup() => backupData = new EndpointData();
    }
}
