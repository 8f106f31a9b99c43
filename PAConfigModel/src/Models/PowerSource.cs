/*
 * Holds one power source of a device as an editable row. The four stored values share one struct,
 * so the Backup and Restore overrides of EditableEntry each copy a snapshot with a single
 * assignment. Equality and hashing use only the id, so entries match in sets and lookups whatever
 * their other values.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A power source of a device (kid ac_power, dc_power ...) and whether it is monitored.
    /// FromProfile marks a setting that comes from the system profile. Two sources are the same
    /// source when their ids match. EndEdit reports "PowerSource" so the editor stores it.
    /// </summary>
    public class PowerSource : EditableEntry, IEquatable<PowerSource>
    {
        /// <summary>
        /// A value type, so assigning it copies all four fields at once; the strings in it are
        /// immutable, so a copy cannot change through the original.
        /// </summary>
        struct PowerSourceData
        {
            internal string powerSourceId;
            internal string description;
            internal bool monitored;
            internal bool fromProfile;
        }
        private PowerSourceData powerSourceData;
        private PowerSourceData backupData;
        /// <summary>
        /// Kept outside the struct, so restoring a backup does not roll it back; a new entry starts
        /// editable.
        /// </summary>
        private bool isEditable = true;

        public PowerSource() : base("PowerSource")
        {
        }

        [Browsable(false)]
        public string PowerSourceID
        {
            get => powerSourceData.powerSourceId;
            set
            {
                powerSourceData.powerSourceId = value;
                OnPropertyChanged(nameof(PowerSourceID));
            }
        }

        [Display(Name = "Power Source"), ReadOnly(true)]
        public string PowerSourceDescription
        {
            get => powerSourceData.description;
            set
            {
                powerSourceData.description = value;
                OnPropertyChanged(nameof(PowerSourceDescription));
            }
        }

        [Display(Name = "Monitored")]
        public bool Monitored
        {
            get => powerSourceData.monitored;
            set
            {
                powerSourceData.monitored = value;
                OnPropertyChanged(nameof(Monitored));
            }
        }

        [Display(Name = "Use System Setting")]
        public bool FromProfile
        {
            get => powerSourceData.fromProfile;
            set
            {
                powerSourceData.fromProfile = value;
                OnPropertyChanged(nameof(FromProfile));
            }
        }

        [Browsable(false)]
        public bool IsEditable
        {
            get => isEditable;
            set
            {
                isEditable = value;
                OnPropertyChanged(nameof(IsEditable));
            }
        }

        protected override void Backup() => backupData = powerSourceData;

        protected override void Restore()
        {
            // The struct assignment alone restores the values; setting each property again writes
            // the same value back only to raise one change notification per property for bound
            // views.
            powerSourceData = backupData;
            PowerSourceID = powerSourceData.powerSourceId;
            PowerSourceDescription = powerSourceData.description;
            Monitored = powerSourceData.monitored;
            FromProfile = powerSourceData.fromProfile;
        }

        /// <summary>
        /// Resets to the default struct: null id and description, both flags false.
        /// </summary>
        protected override void DropBackup() => backupData = new PowerSourceData();

        public bool Equals(PowerSource other)
        {
            // Only the id counts: entries with the same id but different Monitored values are
            // equal, and so are two entries whose ids are both null.
            return other != null && PowerSourceID == other.PowerSourceID;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PowerSource);
        }

        public override int GetHashCode()
        {
            // A null id hashes to 0, which agrees with Equals treating two null ids as equal.
            return PowerSourceID?.GetHashCode() ?? 0;
        }
    }
}
