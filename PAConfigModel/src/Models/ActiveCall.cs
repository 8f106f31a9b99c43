/*
 * Holds one in-progress call as a bindable object: the initiator, source, type, state, message,
 * priority and start time, plus a list of destinations. Each settable public property except
 * SystemId stores its value and then raises PropertyChanged with its own name. Any change to the
 * Destinations collection raises a change for DestinationList instead, because that text is
 * rebuilt from the collection on every read. Browsable and DisplayName attributes control which
 * properties a property grid shows and what captions it uses.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace PAConfigModel.Models
{
    public class ActiveCall : INotifyPropertyChanged, IEquatable<ActiveCall>
    {
        /// <summary>
        /// The collection is created and subscribed to before any item can be added, so each later
        /// add, remove or clear re-announces DestinationList.
        /// </summary>
        public ActiveCall(string systemId)
        {
            _systemId = systemId;
            Destinations = new ObservableCollection<string>();
            Destinations.CollectionChanged += Destinations_CollectionChanged;
        }
        /// <summary>
        /// DestinationList has no setter of its own, so this handler is the only thing that tells
        /// bound views its derived text has changed.
        /// </summary>
        private void Destinations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("DestinationList");
        }

        private string _systemId;
        /// <summary>
        /// Browsable(false) keeps the identifiers, the message and the raw collection out of a
        /// property grid, while the joined DestinationList is shown under the caption
        /// "Destinations".
        /// </summary>
        [Browsable(false)]
        public string SystemId
        {
            get
            {
                return _systemId;
            }
            private set
            {
                _systemId = value;
            }
        }

        private string _callId;
        [Browsable(false)]
        public string CallId
        {
            get
            {
                return _callId;
            }
            set
            {
                _callId = value;
                OnPropertyChanged("CallId");
            }
        }

        private string _initiator;
        public string Initiator
        {
            get
            {
                return _initiator;
            }
            set
            {
                _initiator = value;
                OnPropertyChanged("Initiator");
            }
        }

        private string _source;
        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
                OnPropertyChanged("Source");
            }
        }

        private int _priority;
        public int Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                _priority = value;
                OnPropertyChanged("Priority");
            }
        }

        private string _callType;
        [DisplayName("Call Type")]
        public string CallType
        {
            get
            {
                return _callType;
            }
            set
            {
                _callType = value;
                OnPropertyChanged("CallType");
            }
        }

        private string _callState;
        [DisplayName("Call State")]
        public string CallState
        {
            get
            {
                return _callState;
            }
            set
            {
                _callState = value;
                OnPropertyChanged("CallState");
            }
        }

        private string _message;
        [Browsable(false)]
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        private DateTime? _startTime;
        [DisplayName("Start Time")]
        public DateTime? StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
                OnPropertyChanged("StartTime");
            }
        }

        [Browsable(false)]
        public ObservableCollection<string> Destinations { get; set; }

        [DisplayName("Destinations")]
        public string DestinationList
        {
            get
            {
                return BuildDestinationList();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This is public, so outside code can also raise notifications by name. With no
        /// subscribers, it does nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only Initiator, Source, CallType, Priority and StartTime are compared, so calls that
        /// differ in SystemId, CallId, CallState, Message or Destinations still count as equal.
        /// Strings are compared ordinally, and two null StartTime values count as equal.
        /// </summary>
        public bool Equals(ActiveCall other)
        {
            if (other == null)
            {
                return false;
            }
            return string.Equals(Initiator, other.Initiator) &&
                string.Equals(Source, other.Source) &&
                string.Equals(CallType, other.CallType) &&
                Priority.Equals(other.Priority) &&
                StartTime.Equals(other.StartTime);
        }

        /// <summary>
        /// The separator is added before every item except the first, so there is no trailing
        /// comma. For example, ["Lobby", "Hall"] gives "Lobby, Hall", one item gives just that
        /// item, and an empty collection gives "".
        /// </summary>
        private string BuildDestinationList()
        {
            StringBuilder sb = new StringBuilder();

            foreach (string dest in Destinations)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(dest);
            }

            return sb.ToString();
        }
    }
}
