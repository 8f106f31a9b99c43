/*
 * Holds one user's PIN entry as an editable, bindable row. Each setter writes into a private
 * struct and raises PropertyChanged. BeginEdit copies that struct as a snapshot, CancelEdit
 * restores it, and EndEdit discards it. PendingChanges compares the live struct with the snapshot.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class PinCode : INotifyPropertyChanged, IEditableObject
    {
        /// <summary>
        /// A value-type struct, so a single assignment copies all four fields, which the snapshot
        /// and restore rely on.
        /// </summary>
        struct PinCodeData
        {
            internal ushort kid;
            internal string userName;
            internal string pinCode;
            internal AccessLevel accessLevel;
        }
        private PinCodeData pinCodeData;
        private PinCodeData backupData;
        private bool inTxn;

        public PinCode()
        {
            pinCodeData.kid = 0;
            pinCodeData.userName = "";
            pinCodeData.pinCode = "";
            pinCodeData.accessLevel = AccessLevel.Full;
        }

        [Browsable(false)]
        public ushort Kid
        {
            get => pinCodeData.kid;
            set
            {
                pinCodeData.kid = value;
                OnPropertyChanged(nameof(Kid));
            }
        }

        [Display(Name="User Name"), Required]
        public string UserName
        {
            get => pinCodeData.userName;
            set
            {
                pinCodeData.userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// RegularExpressionAttribute must match the whole value, so only exactly four digits pass.
        /// </summary>
        [Display(Name = "Pin Code"), Required, RegularExpression(@"\d{4}")]
        public string Pin
        {
            get => pinCodeData.pinCode;
            set
            {
                pinCodeData.pinCode = value;
                OnPropertyChanged(nameof(Pin));
            }
        }

        [Display(Name = "Access Level")]
        public AccessLevel PinCodeLevel
        {
            get => pinCodeData.accessLevel;
            set
            {
                pinCodeData.accessLevel = value;
                OnPropertyChanged(nameof(PinCodeLevel));
            }
        }
        /// <summary>
        /// Field-by-field struct equality. Outside an edit the snapshot is default (0 and null
        /// strings), so even a new object with "" strings reports true.
        /// </summary>
        [Browsable(false)]
        public bool PendingChanges => !pinCodeData.Equals(backupData);

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }

        public void BeginEdit()
        {
            // Repeated BeginEdit calls keep the first snapshot.
            if (!inTxn)
            {
                backupData = pinCodeData;
                inTxn = true;
            }

        }

        public void CancelEdit()
        {
            if (inTxn)
            {
                pinCodeData = backupData;
                // Re-assigns the restored values through the setters only so that each property
                // raises PropertyChanged and bound views refresh.
                Kid = pinCodeData.kid;
                UserName = pinCodeData.userName;
                Pin = pinCodeData.pinCode;
                PinCodeLevel = pinCodeData.accessLevel;
                inTxn = false;
            }

        }

        public void EndEdit()
        {
            if (inTxn)
            {
                // The snapshot is reset to default, not to the committed values.
                backupData = new PinCodeData();
                inTxn = false;
                // "PinCode" names no property here. Handlers receive that name as given.
                OnPropertyChanged("PinCode");
            }
        }
    }
}
