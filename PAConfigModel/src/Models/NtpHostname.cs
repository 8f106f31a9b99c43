using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PAConfigModel.Models
{
    /// <summary>
    /// One NTP server host name. The host name is the entry's key in the configuration, so the
    /// name it had before an edit is kept (GetOldHostname) to find the stored entry to replace.
    /// </summary>
    public class NtpHostname : INotifyPropertyChanged, IEditableObject
    {
        private string hostname = "";
        private string oldHostname;
        private bool inTxn;

        [Display(Name = "Hostname"), Required]
        public string Hostname
        {
            get => hostname;
            set
            {
                // The first value given is the stored one, until an edit begins.
                if (oldHostname == null && !inTxn)
                {
                    oldHostname = value;
                }
                hostname = value;
                OnPropertyChanged(nameof(Hostname));
            }
        }

        [Browsable(false)]
        public bool PendingChanges => inTxn && hostname != oldHostname;

        /// <summary>
        /// The host name before the current edit; empty for a new entry.
        /// </summary>
        public string GetOldHostname()
        {
            return oldHostname;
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
                oldHostname = hostname;
                inTxn = true;
            }
        }

        public void CancelEdit()
        {
            if (inTxn)
            {
                inTxn = false;
                Hostname = oldHostname;
            }
        }

        public void EndEdit()
        {
            // The old name stays until the next BeginEdit, so the edit can still be stored under it.
            inTxn = false;
        }
    }
}
