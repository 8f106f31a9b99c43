using System;
using System.Collections.Generic;
using System.ComponentModel;
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A fault or warning that a controller (system A or B) reports, as the dashboard lists it.
    /// A fault is identified by its system and fault id, so an update from the controller finds
    /// the listed entry by equality.
    /// </summary>
    public class ErrorMessage : INotifyPropertyChanged, IEquatable<ErrorMessage>
    {
        private string _faultId;
        private string _message;
        private string _sourceEndpoint;
        private string _sourceState;
        private string _level;
        private string _customText;
        private string _ackState;
        private DateTime? _timeStamp;
        private DateTime? _ackTimeStamp;
        private List<string> _affected = new List<string>();

        public ErrorMessage(string systemId)
        {
            SystemId = systemId;
        }

        public string SystemId { get; set; }

        public ErrorType ErrorMessageType { get; set; }

        public string FaultId
        {
            get => _faultId;
            set { _faultId = value; OnPropertyChanged(nameof(FaultId)); }
        }

        public string Message
        {
            get => _message;
            set { _message = value; OnPropertyChanged(nameof(Message)); }
        }

        public string SourceEndpoint
        {
            get => _sourceEndpoint;
            set { _sourceEndpoint = value; OnPropertyChanged(nameof(SourceEndpoint)); }
        }

        public string SourceState
        {
            get => _sourceState;
            set { _sourceState = value; OnPropertyChanged(nameof(SourceState)); }
        }

        public string Level
        {
            get => _level;
            set { _level = value; OnPropertyChanged(nameof(Level)); }
        }

        public string CustomText
        {
            get => _customText;
            set { _customText = value; OnPropertyChanged(nameof(CustomText)); }
        }

        public string AckState
        {
            get => _ackState;
            set { _ackState = value; OnPropertyChanged(nameof(AckState)); }
        }

        public DateTime? TimeStamp
        {
            get => _timeStamp;
            set { _timeStamp = value; OnPropertyChanged(nameof(TimeStamp)); }
        }

        public DateTime? AckTimeStamp
        {
            get => _ackTimeStamp;
            set { _ackTimeStamp = value; OnPropertyChanged(nameof(AckTimeStamp)); }
        }

        /// <summary>
        /// The display names of the zones the fault affects.
        /// </summary>
        public List<string> Affected
        {
            get => _affected;
            set { _affected = value ?? new List<string>(); OnPropertyChanged(nameof(Affected)); OnPropertyChanged(nameof(AffectedList)); }
        }

        /// <summary>
        /// The affected zones as one comma separated text, as the fault log keeps them.
        /// </summary>
        public string AffectedList => string.Join(",", _affected);

        /// <summary>
        /// The desktop alert shown for the fault, if any (a view object).
        /// </summary>
        public object DeskTopAlert { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool Equals(ErrorMessage other)
        {
            return other != null && SystemId == other.SystemId && FaultId == other.FaultId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ErrorMessage);
        }

        public override int GetHashCode()
        {
            return (SystemId + "/" + FaultId).GetHashCode();
        }
    }
}
