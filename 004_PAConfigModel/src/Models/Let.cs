using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PAConfigModel.Models
{
    /// <summary>
    /// One line end test (LET) entry of an amplifier: its id, whether it is enabled, how many
    /// failed tests raise a fault, and its description. Edited in a data form; EndEdit reports
    /// "Let" so the editor stores the entry.
    /// </summary>
    public class Let : INotifyPropertyChanged, IEditableObject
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
        private bool inTxn;

        public Let()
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

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void BeginEdit()
        {
            if (!inTxn)
            {
                backupData = letData;
                inTxn = true;
            }
        }

        public void CancelEdit()
        {
            if (inTxn)
            {
                letData = backupData;
                Kid = letData.kid;
                Enabled = letData.enabled;
                FailedCounter = letData.failedCounter;
                Description = letData.description;
                inTxn = false;
            }
        }

        public void EndEdit()
        {
            if (inTxn)
            {
                backupData = new LetData();
                inTxn = false;
                OnPropertyChanged("Let");
            }
        }
    }
}
