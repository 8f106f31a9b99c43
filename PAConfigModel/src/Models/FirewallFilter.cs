/*
 * Keeps a firewall filter's editable fields in one struct so that an edit can be saved and rolled
 * back as a unit. Backup copies the whole struct, Restore copies it back and reassigns every
 * property, and DropBackup clears the copy. Each setter writes into filterData and raises
 * PropertyChanged, and IsChanged compares the live struct with the saved copy. Equality and
 * hashing look at Name alone.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A firewall filter entry: name, port, protocol, filter chain and interface. The name is the
    /// entry's key, so two filters with the same name are the same filter. FromProfile marks an
    /// entry that comes from the device profile. EndEdit reports "FirewallFilter" so the editor
    /// stores it.
    /// </summary>
    public class FirewallFilter : EditableEntry, IEquatable<FirewallFilter>
    {
        /// <summary>
        /// With all fields in one struct, one assignment copies them for backup and the default
        /// field-by-field struct Equals spots any change. A new field here is backed up and
        /// compared without further code, but Restore must also reassign it so the view is
        /// notified.
        /// </summary>
        struct FirewallFilterData
        {
            internal string name;
            internal string port;
            internal IPProtocol protocol;
            internal string filterChain;
            internal FirewallInterface iface;
            internal bool fromProfile;
        }
        private FirewallFilterData filterData;
        private FirewallFilterData backupData;

        /// <summary>
        /// The text fields start empty, so bound editors never see null; protocol, interface and
        /// FromProfile start at their zero defaults.
        /// </summary>
        public FirewallFilter() : base("FirewallFilter")
        {
            filterData.name = "";
            filterData.port = "";
            filterData.filterChain = "";
        }

        [Display(Name = "Name"), Required]
        public string Name
        {
            get => filterData.name;
            set
            {
                filterData.name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        [Display(Name = "Port"), Required]
        public string Port
        {
            get => filterData.port;
            set
            {
                filterData.port = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        [Display(Name = "Protocol")]
        public IPProtocol Protocol
        {
            get => filterData.protocol;
            set
            {
                filterData.protocol = value;
                OnPropertyChanged(nameof(Protocol));
            }
        }

        [Display(Name = "Filter Chain"), Required]
        public string FilterChain
        {
            get => filterData.filterChain;
            set
            {
                filterData.filterChain = value;
                OnPropertyChanged(nameof(FilterChain));
            }
        }

        [Display(Name = "Interface")]
        public FirewallInterface Iface
        {
            get => filterData.iface;
            set
            {
                filterData.iface = value;
                OnPropertyChanged(nameof(Iface));
            }
        }

        [Display(Name = "Use System Setting")]
        public bool FromProfile
        {
            get => filterData.fromProfile;
            set
            {
                filterData.fromProfile = value;
                OnPropertyChanged(nameof(FromProfile));
            }
        }

        /// <summary>
        /// True while an edit holds changes that are not yet committed.
        /// </summary>
        [Browsable(false)]
        public bool IsChanged => InTxn && !filterData.Equals(backupData);

        /// <summary>
        /// Assigning a struct copies it, so later edits to filterData leave the saved copy
        /// untouched.
        /// </summary>
        protected override void Backup() => backupData = filterData;

        /// <summary>
        /// The struct is copied back first, then each property is set from it so PropertyChanged
        /// fires for every field and a bound view shows the restored values.
        /// </summary>
        protected override void Restore()
        {
            filterData = backupData;
            Name = filterData.name;
            Port = filterData.port;
            Protocol = filterData.protocol;
            FilterChain = filterData.filterChain;
            Iface = filterData.iface;
            FromProfile = filterData.fromProfile;
        }

        protected override void DropBackup() => backupData = new FirewallFilterData();

        /// <summary>
        /// Only Name counts, so "web" with port 80 equals "web" with port 443; two filters whose
        /// names are both null are also equal.
        /// </summary>
        public bool Equals(FirewallFilter other)
        {
            return other != null && Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FirewallFilter);
        }

        /// <summary>
        /// Hashes the same field that Equals compares, so equal filters share a hash; a null name
        /// hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }
    }
}
