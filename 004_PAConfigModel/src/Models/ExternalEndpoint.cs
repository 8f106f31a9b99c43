using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using PAConfigModel.Interfaces;

namespace PAConfigModel.Models
{
    /// <summary>
    /// An external device (external fault source) of the system directory: its directory number and name.
    /// EndEdit reports "ExternalEndpoint" so the editor stores the entry.
    /// </summary>
    public class ExternalEndpoint : INotifyPropertyChanged, IEditableObject, IEndpointEMT
    {
        struct EndpointData
        {
            internal string username;
            internal string displayName;
        }
        private EndpointData endpointData;
        private EndpointData backupData;
        private bool inTxn;

        public ExternalEndpoint()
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
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void BeginEdit()
        {
            if (!inTxn)
            {
                backupData = endpointData;
                inTxn = true;
            }
        }

        public void CancelEdit()
        {
            if (inTxn)
            {
                endpointData = backupData;
                Username = endpointData.username;
                DisplayName = endpointData.displayName;
                inTxn = false;
            }
        }

        public void EndEdit()
        {
            if (inTxn)
            {
                backupData = new EndpointData();
                inTxn = false;
                OnPropertyChanged("ExternalEndpoint");
            }
        }
    }
}
