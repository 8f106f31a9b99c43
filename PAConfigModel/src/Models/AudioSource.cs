using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    /// <summary>
    /// represents a room, source and sink combination
    /// </summary>
    public class AudioSource : INotifyPropertyChanged, IEditableObject, System.IEquatable<AudioSource>
    {
        /// <summary>
        /// the external part of PaSource, sans "Feature[x]" and "HDMI[x]".
        /// Not to be confused with the Room.Path
        /// </summary>
        [ReadOnly(true)][Display(Name = "Feature")]
        public string UserName { get; set;}

        [Browsable(false)]
        public PaSource Source { get; set; }

        /// <summary>
        /// Editable state is kept in a struct so one assignment copies all of it for backup and
        /// restore.
        /// </summary>
        private struct AudioSourceData
        {
            internal string name;
        }
        private AudioSourceData audioSourceData;
        private AudioSourceData backupData;
        private bool inTxn;

        #region constructor

        public AudioSource()
        {
            audioSourceData = new AudioSourceData { name = "" };
        }

        #endregion

        #region end user properties

        [Display(Name = "Name")]
        public string DisplayName
        {
            get => audioSourceData.name;
            set
            {
                audioSourceData.name = value;
                OnPropertyChanged("DisplayName");
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region IEditableObject Members

        /// <summary>
        /// Begins an edit on an object.
        /// </summary>
        public void BeginEdit()
        {
            // A repeated BeginEdit is ignored, so the backup keeps the state from the first call.
            if (!inTxn)
            {
                // Struct assignment copies the value, so later edits to audioSourceData leave the
                // backup unchanged.
                backupData = audioSourceData;
                inTxn = true;
            }
        }

        /// <summary>
        /// Discards changes since the last <see cref="M:System.ComponentModel.IEditableObject.BeginEdit"></see> call.
        /// 
        /// </summary>
        public void CancelEdit()
        {
            if (inTxn)
            {
                audioSourceData = backupData;
                // Assigns the restored name back through the property so PropertyChanged fires and
                // bound views refresh.
                DisplayName = audioSourceData.name;
                inTxn = false;
            }
        }

        /// <summary>
        /// Pushes changes since the last <see cref="M:System.ComponentModel.IEditableObject.BeginEdit"></see> or <see cref="M:System.ComponentModel.IBindingList.AddNew"></see> call into the underlying object.
        /// 
        /// </summary>
        public void EndEdit()
        {
            if (inTxn)
            {
                backupData = new AudioSourceData();
                inTxn = false;
                // Raised under "AudioSource", not a property name, so listeners filtering on
                // "DisplayName" never see it.
                OnPropertyChanged("AudioSource");
            }
        }

        #endregion

        public bool Equals(AudioSource other)
        {
            // Equality uses UserName only; DisplayName and Source are ignored, and two null
            // UserNames compare equal.
            return other != null && UserName == other.UserName;
        }
    }
}
