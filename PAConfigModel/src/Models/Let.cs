/*
 * Keeps an LET entry's id, enabled state, failure count and description in one struct so that
 * Backup, Restore and DropBackup copy them as a whole. Backup makes a field-by-field copy, Restore
 * copies it back and reassigns each property to raise PropertyChanged, and DropBackup resets the
 * copy to the default.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PAConfigModel.Models
{
    /// <summary>
    /// One line end test (LET) entry of an amplifier: its id, whether it is enabled, how many
    /// failed tests raise a fault, and its description. Edited in a data form; EndEdit reports
    /// "Let" so the editor stores the entry.
    /// </summary>
    public class Let : EditableEntry
    {
        struct LetData
        {
            internal ushort kid;
            internal bool enabled;
            internal ushort failedCounter;
            internal string description;
        }
        private LetData letData;
        private LetData backupData;

        /// <summary>
        /// Only the description needs a start value; kid and failed counter start at 0 and Enabled
        /// starts at false.
        /// </summary>
        public Let() : base("Let")
        {
            letData.description = "";
        }

        [Display(Name = "LET"), ReadOnly(true)]
        public ushort Kid
        {
            get => letData.kid;
            set
            {
                letData.kid = value;
                OnPropertyChanged(nameof(Kid));
            }
        }

        [Display(Name = "Enabled")]
        public bool Enabled
        {
            get => letData.enabled;
            set
            {
                letData.enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }

        /// <summary>
        /// As a ushort the count holds 0 to 65535, so negative numbers cannot be stored.
        /// </summary>
        [Display(Name = "Failed Counter")]
        public ushort FailedCounter
        {
            get => letData.failedCounter;
            set
            {
                letData.failedCounter = value;
                OnPropertyChanged(nameof(FailedCounter));
            }
        }

        [Display(Name = "Description")]
        public string Description
        {
            get => letData.description;
            set
            {
                letData.description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        protected override void Backup() => backupData = letData;

        /// <summary>
        /// Reassigning each property after the copy makes the data form refresh every field, not
        /// just the struct.
        /// </summary>
        protected override void Restore()
        {
            letData = backupData;
            Kid = letData.kid;
            Enabled = letData.enabled;
            FailedCounter = letData.failedCounter;
            Description = letData.description;
        }

        protected override void DropBackup() => backupData = new LetData();
    }
}
