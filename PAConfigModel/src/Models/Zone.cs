using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Gurock.SmartInspect;

namespace PAConfigModel.Models
{
    /// <summary>
    /// Represents a Music Zone.
    /// </summary>
    public class Zone : ViewModelBase, IEquatable<Zone>, ICloneable
    {
        private string _userName;
        private string _displayName;
        private string _description;
        private bool _enabled;
        private bool _selected;
        private bool _disablePlaybackDelay;

        private bool _enableVolOverridePriority;
        private int _volOverridePriority;

        /// <summary>
        /// Endpoints always starts as an empty collection, so lookups on a new zone never meet
        /// null.
        /// </summary>
        public Zone()
        {
            Endpoints = new EndpointCollection();
        }

        public Zone(string username) : this()
        {
            _userName = username;
        }

        public Zone(string username, string displayname) : this(username)
        {
            _displayName = displayname;
        }

        /// <summary>
        /// Clean up the model
        /// </summary>
        public override void Cleanup()
        {
            // Unhooks the handler before dropping the collection so the zone stops sending
            // messages for it.
            if (Endpoints != null)
            {
                Endpoints.CollectionChanged -= EndpointsCollectionChanged;
                Endpoints = null;
            }

            base.Cleanup();
        }

        /// <summary>
        /// Directory Number for the zone
        /// </summary>
        [ReadOnly(true), DisplayName("Directory Number"), Description("The unique identifier (Directory Number) of the Zone")]
        public string UserName
        {
            get => _userName;
            // Setting the same value raises no change notification.
            set
            {
                if (value == _userName) return;
                _userName = value;
                RaisePropertyChanged("UserName");
            }
        }

        /// <summary>
        /// A group named sequence_&lt;number&gt; holds a program sequence (a source group);
        /// the others are zones.
        /// </summary>
        public PAConfigData.Enums.GroupType GroupType =>
            _userName != null && _userName.StartsWith("sequence_") ? PAConfigData.Enums.GroupType.Source : PAConfigData.Enums.GroupType.Zone;

        /// <summary>
        /// Display name for the zone
        /// </summary>
        [DisplayName("Display Name")]
        public string DisplayName
        {
            get => _displayName;
            set
            {
                if (value == _displayName) return;
                _displayName = value;
                RaisePropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Zone description
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                if (value == _description) return;
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Zone enabled flag
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            // Always raises a notification, even when the value is unchanged.
            set
            {
                _enabled = value;
                RaisePropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Determines whether the application is running in design mode.
        /// </summary>
        [Browsable(false)]
        public new bool IsInDesignMode => base.IsInDesignMode;

        /// <summary>
        /// Determines whether the Zone is selected
        /// </summary>
        [Browsable(false)]
        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                RaisePropertyChanged("Selected");
            }
        }

        /// <summary>
        /// Flag to determine if this zone is for basic Profiles.
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("Is Basic PA Zone")]
        public bool IsBasicZone { get; set; }

        /// <summary>
        /// The lines belonging to this zone.
        /// </summary>
        [Browsable(false)]
        public EndpointCollection Endpoints { get; set; }

        /// <summary>
        /// Flag to determine if endpoints have been loaded.
        /// </summary>
        [Browsable(false)]
        public bool EndpointsLoaded
        {
            // Write-only switch: true subscribes to endpoint changes and false unsubscribes.
            // Setting true twice subscribes twice and doubles every message. Endpoints must not be
            // null, so this cannot be used after Cleanup.
            set
            {
                if (value)
                {
                    Endpoints.CollectionChanged += EndpointsCollectionChanged;
                }
                else
                {
                    Endpoints.CollectionChanged -= EndpointsCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Flag to determine if playback delay should be disabled.
        /// </summary>
        [Browsable(false)]
        public bool DisablePlaybackDelay
        {
            get => _disablePlaybackDelay;
            set
            {
                _disablePlaybackDelay = value;
                RaisePropertyChanged("DisablePlaybackDelay");
            }
        }

        /// <summary>
        /// Flag to determine if the volume override priority should be enabled.
        /// </summary>
        [Browsable(false)]
        public bool EnableVolOverridePriority
        {
            get => _enableVolOverridePriority;
            set
            {
                _enableVolOverridePriority = value;
                RaisePropertyChanged("EnableVolOverridePriority");
            }
        }

        /// <summary>
        /// The volume override priority
        /// </summary>
        [Browsable(false)]
        public int VolOverridePriority
        {
            get => _volOverridePriority;
            set
            {
                _volOverridePriority = value;
                RaisePropertyChanged("VolOverridePriority");
            }
        }

        /// <summary>
        /// toString method for the Zone object.
        /// </summary>
        /// <returns>Returns the Zone Display Name</returns>
        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Hides object.GetType, so the reported type is Zone only when the call is made through a
        /// Zone reference.
        /// </summary>
        public new Type GetType()
        {
            return typeof(Zone);
        }

        /// <summary>
        /// Is the specified line assigned to the zone.
        /// <param name="lineUsername"></param>
        /// </summary>
        /// <returns>Returns true if the specified line is assigned to this zone.</returns>
        public bool IsLineAssignedToZone(string lineUsername)
        {
            // Null or empty never matches any line.
            if (string.IsNullOrEmpty(lineUsername))
            {
                return false;
            }

            // Matching is exact and case-sensitive. An endpoint whose Username is null throws
            // here.
            return Endpoints.Where(x => x.Username.Equals(lineUsername)).Count() > 0;
        }

        /// <summary>
        /// Zones are equal by directory number alone. A null argument or a null UserName throws.
        /// </summary>
        public bool Equals(Zone other)
        {
            return UserName.Equals(other.UserName);
        }

        #region Event Handlers

        /// <summary>
        /// Function to handle the Endpoints collection CollectionChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="notifyCollectionChangedEventArgs"></param>
        private void EndpointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Each change is forwarded as Messenger messages keyed by this zone's UserName. Move
            // actions are ignored.
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    SiAuto.Main.LogDebug("Endpoints Collection Reset");
                    ResetEndpoints();
                    break;
                case NotifyCollectionChangedAction.Add:
                    ItemsAdded(notifyCollectionChangedEventArgs.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    ItemsRemoved(notifyCollectionChangedEventArgs.OldItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // A replace is sent as a removal followed by an addition, in that order.
                    ItemsRemoved(notifyCollectionChangedEventArgs.OldItems);
                    ItemsAdded(notifyCollectionChangedEventArgs.NewItems);
                    break;
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Resets the endpoints node in the config project root
        /// </summary>
        private void ResetEndpoints()
        {
            // A reset carries no item list, so the whole zone is sent for the receiver to rebuild.
            Messenger.Default.Send(this, "resetZone");
        }

        /// <summary>
        /// Remove endpoints from endpoints node.
        /// </summary>
        /// <param name="oldItems"></param>
        private void ItemsRemoved(IEnumerable oldItems)
        {
            // Each item is cast to Endpoint, so a foreign item in the list throws here.
            foreach (Endpoint oldItem in oldItems)
            {
                SiAuto.Main.LogObject(Level.Debug, "Removed Endpoint", oldItem);
                var message =
                    new System.Collections.Generic.KeyValuePair<string, object>(UserName, oldItem);
                Messenger.Default.Send(message, "removeFromZone");
            }
        }

        /// <summary>
        /// Add endpoint to endpoints node.
        /// </summary>
        /// <param name="newItems"></param>
        private void ItemsAdded(IEnumerable newItems)
        {
            foreach (var newItem in newItems)
            {
                SiAuto.Main.LogObject(Level.Debug, "Added Endpoint", newItem);
                var message =
                    new System.Collections.Generic.KeyValuePair<string, object>(UserName, newItem);
                Messenger.Default.Send(message, "addToZone");
            }
        }

        #endregion

        /// <summary>
        /// Shallow copy: the clone shares the same Endpoints collection and its event
        /// subscriptions.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
