/*
 * Models an alarm component whose editable values (name, feature, amplitude, repeats and sequence)
 * are held in one struct, so they can be snapshotted and restored as a unit. Setters raise
 * PropertyChanged for bound views. BeginEdit copies the struct into a backup, CancelEdit writes
 * the backup back through the setters, and EndEdit only closes the transaction. The
 * VerifySequenceDialogCanceled and CancelRequested flags let callers keep an earlier backup across
 * a canceled sequence check and learn that an edit was rolled back. Equality depends only on
 * Feature.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using PAConfigData.Component;
using PAConfigData.Enums;

namespace PAConfigData.Alarms
{
    [Serializable, XmlRoot("alarm")]
    public class PaAlarm : PaComponent, INotifyPropertyChanged, IEditableObject, IEquatable<PaAlarm>
    {
        [NonSerialized]
        private PaAlarmData alarmData;
        [NonSerialized]
        private PaAlarmData backupData;
        private bool inTxn;
        /// <summary>
        /// Because every editable value sits in one struct, the assignment in BeginEdit copies all
        /// of them at once. The strings are immutable, so later setter calls cannot change the
        /// snapshot.
        /// </summary>
        struct PaAlarmData
        {
            internal string name;
            internal string feature;
            internal int amplitude;
            internal int repeats;
            internal string sequence;
        }
        [NonSerialized]
        private ComponentCategory _category;
        /// <summary>
        /// These bounds are set only in the constructor and exposed read-only; the setters below do
        /// not check values against them.
        /// </summary>
        private int _minAmplitude;
        private int _maxAmplitude;
        private int _minRepeats;
        private int _maxRepeats;

        [XmlIgnore, Browsable(false)]
        private bool _sequenceVerificationFailed;
        [XmlIgnore, Browsable(false)]
        private bool _verifySequenceDialogCanceled;
        [XmlIgnore, Browsable(false)]
        private bool _cancelRequested;

        public PaAlarm()
        {
            _category = ComponentCategory.Alarm;
            alarmData = new PaAlarmData {name = "", feature = "", amplitude = 100, repeats = 0, sequence = ""};
            _minAmplitude = 1;
            _maxAmplitude = 100;
            _minRepeats = 1;
            _maxRepeats = 100;
        }

        [XmlIgnore]
        public override string Name
        {
            get { return alarmData.name; }
            set
            {
                alarmData.name = value;
                OnPropertyChanged("Name");
            }
        }
        [Browsable(false)]
        public override ComponentCategory Category
        {
            get { return _category; }
            set { _category = value; }
        }
        [XmlIgnore, Browsable(false)]
        public override string Description
        {
            get { return base.Description; }
            set { base.Description = value; }
        }

        [XmlElement("alarm_id"), Browsable(false)]
        public string AlarmId { get; set; }

        [XmlElement("feature"), ReadOnly(true)]
        public string Feature
        {
            get { return alarmData.feature; }
            set
            {
                alarmData.feature = value;
                OnPropertyChanged("Feature");
            }
        }

        [XmlElement("amplitude")]
        public int Amplitude
        {
            get { return alarmData.amplitude; }
            set
            {
                // Skipping an equal value avoids a redundant change notification, for example when
                // CancelEdit restores an amplitude that was never changed.
                if (value == alarmData.amplitude) return;
                alarmData.amplitude = value;
                OnPropertyChanged("Amplitude");
            }
        }

        [XmlIgnore]
        public int MinAmplitude { get { return _minAmplitude; } }
        [XmlIgnore]
        public int MaxAmplitude { get { return _maxAmplitude; } }

        [XmlElement("repeats")]
        public int Repeats
        {
            get { return alarmData.repeats; }
            set
            {
                alarmData.repeats = value;
                OnPropertyChanged("Repeats");
            }
        }

        [XmlIgnore]
        public int MinRepeats { get { return _minRepeats; } }
        [XmlIgnore]
        public int MaxRepeats { get { return _maxRepeats; } }

        [XmlElement("sequence")]
        public string Sequence
        {
            get { return alarmData.sequence; }
            set
            {
                alarmData.sequence = value;
                OnPropertyChanged("Sequence");
            }
        }

        public bool SequenceVerificationFailed
        {
            get { return _sequenceVerificationFailed; }
            set { _sequenceVerificationFailed = value; }
        }

        public bool VerifySequenceDialogCanceled
        {
            get { return _verifySequenceDialogCanceled; }
            set => _verifySequenceDialogCanceled = value;
        }

        public bool CancelRequested
        {
            get => _cancelRequested;
            set => _cancelRequested = value;
        }

        public override string ToString()
        {
            return $"{AlarmId}: {Name}";
        }
        /// <summary>
        /// Repeated calls while a transaction is open do nothing. When VerifySequenceDialogCanceled
        /// is set, the existing backup is kept rather than overwritten, so a later CancelEdit
        /// returns to the values from before the canceled check instead of the current ones.
        /// </summary>
        public void BeginEdit()
        {
            if (!inTxn)
            {
                CancelRequested = false;
                if (!VerifySequenceDialogCanceled)
                    backupData = alarmData;
                inTxn = true;
            }
        }

        /// <summary>
        /// Restores the backup through the property setters so each field raises its own
        /// PropertyChanged. It then clears the dialog flag, closes the transaction, sets
        /// CancelRequested for callers to inspect, and raises a whole-object "PaAlarm"
        /// notification.
        /// </summary>
        public void CancelEdit()
        {
            if (inTxn)
            {
                VerifySequenceDialogCanceled = false;
                Name = backupData.name;
                Feature = backupData.feature;
                Amplitude = backupData.amplitude;
                Repeats = backupData.repeats;
                Sequence = backupData.sequence;
                inTxn = false;
                CancelRequested = true;
                OnPropertyChanged("PaAlarm");
            }
        }

        /// <summary>
        /// Commits by closing the transaction only. The backup stays in place until the next
        /// BeginEdit overwrites it or ResetBackupData clears it.
        /// </summary>
        public void EndEdit()
        {
            if (inTxn)
            {
                inTxn = false;
                OnPropertyChanged("PaAlarm");
            }
        }
        /// <summary>
        /// Clears the dialog flag so the next BeginEdit takes a fresh snapshot. It also resets the
        /// backup to default, which leaves null strings and zero numbers.
        /// </summary>
        public void ResetBackupData()
        {
            VerifySequenceDialogCanceled = false;
            backupData = default(PaAlarmData);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Implementation of IEquatable<PaAlarm>

        /// <summary>
        /// Two alarms with the same Feature count as equal even if their name, amplitude, repeats
        /// or sequence differ.
        /// </summary>
        public bool Equals(PaAlarm other)
        {
            return Feature == other.Feature;
        }
        #endregion
    }
}
