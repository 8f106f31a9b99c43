using System.ComponentModel;

namespace PAConfigModel.Models
{
    /// <summary>
    /// The edit plumbing of the list entries that the editors' data forms edit: property change
    /// notices and the edit transaction. BeginEdit keeps a copy of the entry's data (Backup),
    /// CancelEdit puts it back (Restore), and EndEdit drops the copy (DropBackup) and reports the
    /// entry's name, so the editor stores the entry.
    /// </summary>
    public abstract class EditableEntry : INotifyPropertyChanged, IEditableObject
    {
        private readonly string reportedName;
        private bool inTxn;

        protected EditableEntry(string reportedName)
        {
            this.reportedName = reportedName;
        }

        /// <summary>
        /// True between BeginEdit and EndEdit or CancelEdit.
        /// </summary>
        protected bool InTxn => inTxn;

        protected abstract void Backup();

        /// <summary>
        /// Puts the copy back and sets each property again, so each reports its change.
        /// </summary>
        protected abstract void Restore();

        protected abstract void DropBackup();

        /// <summary>
        /// A member-wise copy that nobody listens to.
        /// </summary>
        protected object CloneUnheard()
        {
            var clone = (EditableEntry)MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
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
                Backup();
                inTxn = true;
            }
        }

        public void CancelEdit()
        {
            if (inTxn)
            {
                Restore();
                inTxn = false;
            }
        }

        public void EndEdit()
        {
            if (inTxn)
            {
                DropBackup();
                inTxn = false;
                OnPropertyChanged(reportedName);
            }
        }
    }
}
