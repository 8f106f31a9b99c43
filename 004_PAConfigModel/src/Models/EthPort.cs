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
    public class EthPort : INotifyPropertyChanged, IEditableObject, IEquatable<EthPort>
    {
        struct EthPortData
        {
            internal string portId;
            internal bool monitored;
            internal bool fromProfile;
        }
        private EthPortData ethPortData;
        private EthPortData backupData;
        private bool inTxn;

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

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void BeginEdit()
        {
            if (!inTxn)
            {
                backupData = ethPortData;
                inTxn = true;
            }
        }

        public void CancelEdit()
        {
            if (inTxn)
            {
                ethPortData = backupData;
                PortId = ethPortData.portId;
                Monitored = ethPortData.monitored;
                FromProfile = ethPortData.fromProfile;
                inTxn = false;
            }
        }

        public void EndEdit()
        {
            if (inTxn)
            {
                backupData = new EthPortData();
                inTxn = false;
                OnPropertyChanged("EthPort");
            }
        }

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
