/*
 * A network endpoint view model holding a username, a display name, selection and zone-sync flags,
 * and a type that is either Endpoint or Zone. Building one with a username registers it with the
 * default MvvmLight Messenger for string messages whose token is that username. Each such message
 * is run on the UI thread and becomes the new DisplayName, which raises change notification.
 * Cleanup removes that registration. Equality compares usernames, and ordering parses usernames as
 * integers.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PAConfigData;
using PAConfigData.Actions;
using PAConfigData.Component;
using PAConfigModel.Interfaces;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A "speaking" endpoint on the network. Ex. An amplifier or a user
    /// terminal, etc. Used to populate the user tree view and present
    /// available endpoints in lists.
    /// </summary>
    public class Endpoint : ViewModelBase, IEndpoint, IEquatable<Endpoint>, IComparable<Endpoint>
    {
        /// <summary>
        /// Holds Endpoint unless a typed constructor replaces it; because it is readonly, only
        /// constructors can set it.
        /// </summary>
        readonly Type _endpointType = typeof(Endpoint);
        string _displayName;
        string _username;
        bool _selected;
        bool _syncZones;

        /// <summary>
        /// Registers with no messages, so DisplayName changes only through its setter.
        /// </summary>
        public Endpoint()
        { }

        public Endpoint(string username) : this()
        {
            _username = username;
            // Any sender that sends a string with this username as the token renames the endpoint.
            // CheckBeginInvokeOnUI runs the update at once on the UI thread and queues it
            // otherwise, so DispatcherHelper must already be initialised.
            Messenger.Default.Register<string>(this, username, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDisplayName(action)));
        }

        public Endpoint(string username, Type endpointType) : this(username)
        {
             _endpointType = endpointType;
        }

        public Endpoint(string username, string endpointTypeString)
            : this(username)
        {
            // ToLower makes the match case-insensitive, so "Zone" and "ZONE" both give Zone, and
            // every other string gives Endpoint.
            if (endpointTypeString.ToLower() == "zone")
                _endpointType = typeof(Zone);
            else
                _endpointType = typeof(Endpoint);

        }

        public override void Cleanup()
        {
            Messenger.Default.Unregister<string>(this, _username);
            base.Cleanup();
        }

        public override string ToString()
        {
            return DisplayName;
        }

        #region Endpoint Members

        public Type EndpointType { get { return _endpointType; } }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                RaisePropertyChanged(() => Selected);
            }
        }

        public bool SyncZones
        {
            get { return _syncZones; }
            set
            {
                _syncZones = value;
                RaisePropertyChanged(() => SyncZones);
            }
        }

        public string SyncedLine { get; set; }

        public string PrimaryZone { get; set; }

        /// <summary>
        /// Used by ViewModel to create OutputActions
        /// </summary>
        public bool IsAvcNode { get; set; }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                // This resolves to the static object.Equals, so an unchanged value, including null
                // to null, raises no notification.
                if (Equals(value, _displayName)) return;
                _displayName = value;
                RaisePropertyChanged(() => DisplayName);
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                if (Equals(value, _username)) return;
                _username = value;
                // The notice uses the property name, so bindings to Username are refreshed.
                RaisePropertyChanged(() => Username);
            }
        }
        #endregion Endpoint Members

        #region IEquatable<Endpoint> Members

        public bool Equals(Endpoint other)
        {
            // Only the username counts, so two endpoints with different display names or types are
            // still equal.
            return Username.Equals(other.Username);
        }

       #endregion IEquatable<Endpoint> Members

        #region IComparable<Endpoint> Members

        /// <summary>
        /// Compares usernames as numbers, not text: "12" against "9" compares 12 with 9 and so is
        /// positive. A non-numeric own username returns 0. A non-numeric other username returns 1,
        /// so this one sorts after it.
        /// </summary>
        public int CompareTo(Endpoint other)
        {
            if (other == null) return 1;

            int thisUsernameNumber;
            if (!int.TryParse(Username, out thisUsernameNumber))
                return 0; // unable to compare if not numbers...

            int otherUsernameNumber;
            if (!int.TryParse(other.Username, out otherUsernameNumber))
                return 1;

            return thisUsernameNumber.CompareTo(otherUsernameNumber);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Reaches this method only through the Messenger registration, which has already moved it
        /// onto the UI thread.
        /// </summary>
        void OnReceiveDisplayName(string displayName)
        {
            DisplayName = displayName;
        }

        #endregion
    }
}
