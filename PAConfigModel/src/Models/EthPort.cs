using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PAConfigModel.Models
{
    /// <summary>
    /// An Ethernet switch port of a device and whether its link is monitored. FromProfile marks a
    /// setting that comes from the system profile rather than the device itself. Two ports are
    /// the same port when their ids match. EndEdit reports "EthPort" so the editor stores it.
    /// </summary>
    public class EthPort : EditableEntry, IEquatable<EthPort>
    {
        struct EthPortData
        {
            internal string portId;
            internal bool monitored;
            internal bool fromProfile;
        }
        private EthPortData ethPortData;
        private EthPortData backupData;

        public EthPort() : base("EthPort")
        {
        }

        [Display(Name = "Port"), ReadOnly(true)]
        public string PortId
        {
            get => ethPortData.portId;
            set
            {
                ethPortData.portId = value;
                OnPropertyChanged(nameof(PortId));
            }
        }

        [Display(Name = "Monitored")]
        public bool Monitored
        {
            get => ethPortData.monitored;
            set
            {
                ethPortData.monitored = value;
                OnPropertyChanged(nameof(Monitored));
            }
        }

        [Display(Name = "Use System Setting")]
        public bool FromProfile
        {
            get => ethPortData.fromProfile;
            set
            {
                ethPortData.fromProfile = value;
                OnPropertyChanged(nameof(FromProfile));
            }
        }

        protected override void Backup() => backupData = ethPortData;

        protected override void Restore()
        {
            ethPortData = backupData;
            PortId = ethPortData.portId;
            Monitored = ethPortData.monitored;
            FromProfile = ethPortData.fromProfile;
        }

        protected override void DropBackup() => backupData = new EthPortData();

        public bool Equals(EthPort other)
        {
            return other != null && PortId == other.PortId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EthPort);
        }

        public override int GetHashCode()
        {
            return PortId?.GetHashCode() ?? 0;
        }
    }
}
