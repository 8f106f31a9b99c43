using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A program sequence: the ordered audio programs that a source step action steps through.
    /// It is kept as the group sequence_&lt;number&gt; whose lines are the programs. Edits of the
    /// name and of the program list can be cancelled together; EndEdit reports "ProgramSequence"
    /// so the editor stores the sequence.
    /// </summary>
    public class ProgramSequence : INotifyPropertyChanged, IEditableObject, ICloneable
    {
        private string displayName = "";
        private uint sequenceNumber;
        private ObservableCollection<AudioSource> audioPrograms = new ObservableCollection<AudioSource>();
        private string backupName;
        private AudioSource[] backupPrograms;
        private bool inTxn;

        public ProgramSequence()
        {
        }

        public ProgramSequence(string displayName, uint sequenceNumber)
        {
            this.displayName = displayName;
            this.sequenceNumber = sequenceNumber;
        }

        [Display(Name = "Name"), Required]
        public string DisplayName
        {
            get => displayName;
            set
            {
                displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        [Browsable(false)]
        public uint SequenceNumber
        {
            get => sequenceNumber;
            set
            {
                sequenceNumber = value;
                OnPropertyChanged(nameof(SequenceNumber));
            }
        }

        /// <summary>
        /// The username of the sequence's group.
        /// </summary>
        [Browsable(false)]
        public string SequenceUserName => $"sequence_{SequenceNumber}";

        [Browsable(false)]
        public ObservableCollection<AudioSource> AudioPrograms
        {
            get => audioPrograms;
            set
            {
                audioPrograms = value;
                OnPropertyChanged(nameof(AudioPrograms));
            }
        }

        /// <summary>
        /// Handler for the program list's changes (the editor attaches it): reports them as a
        /// change of AudioPrograms.
        /// </summary>
        public void AudioPrograms_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(AudioPrograms));
        }

        public object Clone()
        {
            var clone = (ProgramSequence)MemberwiseClone();
            clone.PropertyChanged = null;
            clone.audioPrograms = new ObservableCollection<AudioSource>(audioPrograms);
            return clone;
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
                backupName = displayName;
                backupPrograms = audioPrograms.ToArray();
                inTxn = true;
            }
        }

        public void CancelEdit()
        {
            if (inTxn)
            {
                inTxn = false;
                if (displayName != backupName)
                {
                    DisplayName = backupName;
                }
                // The same collection is refilled, so handlers attached to it stay attached.
                if (!audioPrograms.SequenceEqual(backupPrograms))
                {
                    audioPrograms.Clear();
                    foreach (var program in backupPrograms)
                    {
                        audioPrograms.Add(program);
                    }
                }
            }
        }

        public void EndEdit()
        {
            if (inTxn)
            {
                inTxn = false;
                backupPrograms = null;
                OnPropertyChanged("ProgramSequence");
            }
        }
    }
}
