/*
 * A tree node for a device endpoint that keeps its own fields in step with a dynamic
 * DeviceProperties bag. Only the parent-and-image constructor listens to that bag, copying
 * ab_system and the two double-send flags into properties, while the AbSystem setter writes back
 * into it. UserName is taken from the digits in the node's XPath, and DeviceId is cut from
 * UserName. Capability flags are derived from DeviceType, DeviceModel and EndpointType. The node
 * also finds GPO and expansion children under named group nodes and keeps ActiveAmpsList, where
 * each amplifier assignment or clearing locks or unlocks a GPO and is broadcast through Messenger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Messaging;
using PACommon;
using Gurock.SmartInspect;
using PAConfigData.Actions;
using PAConfigData.Component;
using PAConfigModel.Helpers;
using PAConfigData.Alarms;
using PAConfigModel.Models;

namespace PAConfigModel.Models
{
    public class EndpointItem : NodeItem
    {
        private string _endpointType;
        private string _endpointInfo;
        private string _abSystem;
        private string _inheritFrom;
        /// <summary>
        /// Null means the flag is not set yet; AbSyncInputs combines this field with the audio flag
        /// below.
        /// </summary>
        private bool? _abSyncInputCmd = null;
        private bool? _abSyncInputAudio = null;
        /// <summary>
        /// Starts true, so the children are loaded when the node is first expanded.
        /// </summary>
        private bool _isLoadOnDemand = true;
        private bool _avcReceiver = false;
        private bool _repulseFaultRelay = false;
        private bool _isLoading;
        private string _missingReporting = null;
        private string _audioDeviceMode = null;
        private bool _doMissingDebounce = false;
        private string _syslogMode = null;
        private string _syslogDestination = null;

        /// <summary>
        /// One entry per GPO kid; the update methods look an entry up with Single, so each kid must
        /// appear exactly once.
        /// </summary>
        public List<ActiveAmp>  ActiveAmpsList = new List<ActiveAmp>();

        /// <summary>
        /// Has no parent and does not subscribe to DeviceProperties changes.
        /// </summary>
        public EndpointItem(string imageUri)
        {
            ImageUri = imageUri;
        }

        /// <summary>
        /// This is the only constructor that subscribes to DeviceProperties, so only nodes built
        /// this way follow changes in the bag.
        /// </summary>
        public EndpointItem(NodeItem parent, string imageUri)
            : base(parent)
        {
            ImageUri = imageUri;
            ((INotifyPropertyChanged)DeviceProperties).PropertyChanged += HandlePropertyChanged;
        }

        public EndpointItem(NodeItem parent, string header, string imageUri) : base(parent, header) 
        {
            ImageUri = imageUri;
        }

        public EndpointItem(NodeItem parent, string header, string path, string imageUri)
            : base(parent, header, path)
        {
            ImageUri = imageUri;
        }

        /// <summary>
        /// Removing a handler that was never added does nothing, so this is harmless for nodes
        /// built by the other constructors.
        /// </summary>
        public override void Cleanup()
        {
            ((INotifyPropertyChanged)DeviceProperties).PropertyChanged -= HandlePropertyChanged;
            base.Cleanup();
        }

        /// <summary>
        /// The type of this endpoint indicating the type of device.
        /// </summary>
        public string EndpointType
        {
            get { return _endpointType; }

            set
            {
                _endpointType = value;
            }
        }


        /// <summary>
        /// Common device information, intended for human consumption.
        /// </summary>
        public string EndpointInfo
        {
            get { return _endpointInfo; }

            set
            {
                // A null or empty value leaves _endpointInfo, DeviceDescription and ImageUri
                // unchanged, and only resets FullDeviceName to the endpoint type.
                if(string.IsNullOrEmpty(value))
                {
                    FullDeviceName = _endpointType;
                    return;
                }

                _endpointInfo = value;
                // The value must be "name;description;image", so at least three parts are needed.
                // For example "A;B;C" gives FullDeviceName A, DeviceDescription B and ImageUri C,
                // and any parts after the third are ignored.
                var deviceTuple = _endpointInfo.Split(';');

                FullDeviceName = deviceTuple[0];
                DeviceDescription = deviceTuple[1];
                ImageUri = deviceTuple[2];
            }
        }

        public string FullDeviceName { get; private set; }

        public string DeviceDescription { get; private set; }

        public string ImageUri { get; set; }

        public string AbSystem
        {
            get { return _abSystem; }
            set
            {
                // Writing to DeviceProperties raises the bag's PropertyChanged, and
                // HandlePropertyChanged sets AbSystem again with the same value. This check ends
                // that round trip.
                if (value != _abSystem)
                {
                    _abSystem = value;
                    DeviceProperties.ab_system = value;
                    RaisePropertyChanged(()=>AbSystem);
                }
            }
        }

        public bool IsPaired { get; set; }

        public string InheritFrom
        {
            get
            {
                return _inheritFrom;
            }
            set
            {
                _inheritFrom = value;
                RaisePropertyChanged(() => InheritFrom);
            }
        }

        public bool? AbSyncInputs
        {
            get
            {
                // Lifted OR on nullable bools: the result is true if either flag is true, false if
                // both are false, and null otherwise (null with false gives null).
                return _abSyncInputCmd | _abSyncInputAudio;
            }
        }

        public bool? AbSyncInputCmd
        {
            get
            {
                return this._abSyncInputCmd;
            }
            set
            {
                this._abSyncInputCmd = value;
                // AbSyncInputs is derived from this flag, so it is notified as well.
                this.RaisePropertyChanged(() => AbSyncInputCmd);
                this.RaisePropertyChanged(() => AbSyncInputs);
                
            }
        }

        public bool? AbSyncInputAudio
        {
            get
            {
                return this._abSyncInputAudio;
            }
            set
            {
                // Same pattern as AbSyncInputCmd: AbSyncInputs is notified too because it depends
                // on this field.
                this._abSyncInputAudio = value;
                this.RaisePropertyChanged(() => AbSyncInputAudio);
                this.RaisePropertyChanged(() => AbSyncInputs);
            }
        }

        public bool? AbSyncZones { get; set; }

        public string UserName
        {
            get
            {
                return GetUserName();
            }
        }

        /// <summary>
        /// The endpoint's audio lines (the nodes under its "Audio Lines" node).
        /// </summary>
        public IEnumerable<NodeItem> Lines => Items.Where(x => x.Header == "Audio Lines").SelectMany(x => x.Items);

        public int DeviceId
        {
            get
            {
                return GetDeviceId();
            }
        }

        public bool SupportsExpansionModules
        {
            get
            {
                // Without both values no capability can be judged, so the answer is false.
                if (DeviceType == null || EndpointType == null) return false;

                // True only for ExigoTurbine endpoints whose device type does not start with any
                // of the four excluded prefixes.
                return 
                    !DeviceType.StartsWith("EAPFX") && 
                    !DeviceType.StartsWith("TKIS") && 
                    !DeviceType.StartsWith("IP-SPEAKER") && 
                    !DeviceType.StartsWith("AVC-NODE") && 
                    EndpointType.Equals("ExigoTurbine");
            }
        }

        public bool SupportsTA10Expansion
        {
            get
            {
                // Since && binds tighter than ||, this is true when SupportsExpansionModules is
                // true or when DeviceType is exactly TKIE-1 or TKIE-2.
                return this.SupportsExpansionModules || DeviceType != null && (DeviceType.Equals("TKIE-1") || DeviceType.Equals("TKIE-2"));
            }
        }

        public bool SupportsAgaBoardExpansion
        {
            get
            {
                // A null DeviceType gives false instead of throwing.
                return DeviceType?.Equals("ESC1") ?? false;
            }
        }

        public bool IsIpSpeaker
        {
            get
            {
                // Needs an exact match, while IsAvcDevice accepts any model that contains
                // AVC-NODE.
                return "IP-SPEAKER".Equals(DeviceModel);
            }
        }

        public bool IsAvcDevice
        {
            get
            {
                // DeviceModel returns an empty string rather than null when the bag has no model,
                // so these calls have a string to work on.
                return DeviceModel.Equals("TCIS-1") || DeviceModel.Contains("AVC-NODE");
            }
        }

        public bool AvcReceiver
        {
            get
            {
                return _avcReceiver;
            }
            set
            {
                // An unchanged value sends no message.
                if (value == _avcReceiver) return;

                _avcReceiver = value;

                // Turning the flag on sends a map from this username to 127.0.0.1. Turning it off
                // sends an empty map, so receivers of "SetAvcTargetReceivers" get this endpoint's
                // target list either set or cleared.
                var setValue = new Dictionary<string, string>();
                if (_avcReceiver)
                {
                    setValue.Add(this.UserName, "127.0.0.1");
                }

                var propertyMsg = new KeyValuePair<string, Dictionary<string, string>>(this.UserName, setValue);
                Messenger.Default.Send(propertyMsg, "SetAvcTargetReceivers");
                RaisePropertyChanged(() => AvcReceiver);
            }
        }

        public bool RepulseFaultRelay
        {
            get
            {
                return _repulseFaultRelay;
            }

            set
            {
                _repulseFaultRelay = value;
                var xpath = 
                    this.XPath + "/fault_relay/pulse_on_fault";

                // True is sent as true, but false is sent as null, so a cleared flag goes to
                // fault_relay/pulse_on_fault as no value. The message uses ReportId as its token.
                var msg = new PropertyChangeMessage(new KeyValuePair<string, object>(
                        xpath,
                        _repulseFaultRelay ? (bool?)_repulseFaultRelay : null), null);
                Messenger.Default.Send(msg, this.ReportId);
                RaisePropertyChanged(() => RepulseFaultRelay);
            }
        }

        public string DeviceModel
        {
            get
            {
                // The bag is checked as a dictionary first, so a missing model key is never read
                // through the dynamic member.
                if(((IDictionary<string, object>)DeviceProperties).ContainsKey("model"))
                {
                   return DeviceProperties.model;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The node property 'IsLoadOnDemand' indicates that the children of this node
        /// will be loaded when the node is expanded.
        /// </summary>
        public override bool IsLoadOnDemand
        {
            get
            {
                return _isLoadOnDemand;
            }
            set
            {
                _isLoadOnDemand = value;
                RaisePropertyChanged(() => IsLoadOnDemand);
            }
        }

        public bool IsLoading
        {
            get { 
                return _isLoading; 
            }
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        // LogicCore (missing reporting)
        public string MissingReporting
        {
            get
            {
                return _missingReporting;
            }
            set
            {
                _missingReporting = value;
                RaisePropertyChanged(() => MissingReporting);
            }
        }

        // LogicCore (audio mixing)
        public string AudioDeviceMode
        {
            get
            {
                return _audioDeviceMode;
            }
            set
            {
                _audioDeviceMode = value;
                RaisePropertyChanged(() => AudioDeviceMode);
            }
        }

        // LogicCore (missing reporting)
        public bool DoMissingDebounce
        {
            get
            {
                return _doMissingDebounce;
            }
            set
            {
                _doMissingDebounce = value;
                RaisePropertyChanged(() => DoMissingDebounce);
            }
        }

        // LogicCore (syslog)
        public string SyslogMode
        {
            get
            {
                return _syslogMode;
            }
            set
            {
                _syslogMode = value;
                RaisePropertyChanged(() => SyslogMode);
            }
        }

        // LogicCore (syslog)
        public string SyslogDestination
        {
            get
            {
                return _syslogDestination;
            }
            set
            {
                _syslogDestination = value;
                RaisePropertyChanged(() => SyslogDestination);
            }
        }

        public GpoItem GetGpoItem(string kid)
        {
            return FindGpoItem(kid);
        }

        string GetUserName()
        {
            // Needs an endpoint username of at least six digits in XPath. For example
            // endpoint[username='1234560'] gives "1234560", and anything else gives null.
            Match m = Regex.Match(this.XPath, @"endpoint\[username='(\d{6,})'\]");

            if (m.Success)
                return m.Groups[1].Value;

            return null;
        }

        int GetDeviceId()
        {
            if (this.UserName != null)
            { 
                //match operator number
                Match m = Regex.Match(this.UserName, @"^\d{3}(\d+)0$");

                if (m.Success)
                {
                    return Int32.Parse(m.Groups[1].Value);
                }
            }

            return 0;
        }

        void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            object val;
            // Names that are not keys in the bag are ignored.
            if(!((IDictionary<string, object>)DeviceProperties).TryGetValue(e.PropertyName, out val))
            {
                return;
            }

            // To keep this from feedbacking.
           switch(e.PropertyName)
           {
               case "ab_system":
                   AbSystem = val?.ToString();
                   break;

               case "ab_double_send_cmd":
                   // Convert.ToBoolean turns a null value into false, so the nullable flag becomes
                   // false here, never null.
                   this.AbSyncInputCmd = Convert.ToBoolean(val);
                   break;

               case "ab_double_send_audio":
                   this.AbSyncInputAudio = Convert.ToBoolean(val);
                   break;
           }
        }

        /// <summary>
        /// Replaces the GPO's actions with a single Backup Takeover action for the amplifier and
        /// locks the GPO against editing. An unknown kid changes nothing.
        /// </summary>
        void DisableCo(string kid, AmplifierEndpoint amplifier)
        {
            GpoItem item = FindGpoItem(kid);

            if (item == null) return;
            if (item.OutputActions.Count > 0) item.OutputActions.Clear();
            item.IsEditable = false;
            item.OutputActions.Add(ConstructBackupTakeoverAction(amplifier));
        }

        /// <summary>
        /// Acts only on a locked GPO. It sends the GPO under DeleteOutputAction so that a listener
        /// can remove the action, then unlocks it.
        /// </summary>
        void EnableCo(string kid)
        {
            GpoItem item = FindGpoItem(kid);

            if (item == null) return;
            if (item.IsEditable) return;
            Messenger.Default.Send(item, MessengerTokens.DeleteOutputAction);
            item.IsEditable = true;
        }

        GpoItem FindGpoItem(string kid)
        {
            try
            {
                // Searches only the children of "Control Outputs" nodes. Single throws if no
                // GpoItem or several GpoItems have the kid; the throw is logged and gives null.
                // The type test runs before the cast because && short-circuits.
                return this.Items.Where(b => b.Header != null && b.Header.Equals("Control Outputs")).SelectMany(c => c.Items).Single(d => d is GpoItem && ((GpoItem)d).Kid.Equals(kid)) as GpoItem;
            }
            catch (Exception e)
            {
                SiAuto.Main.LogException("FindGpoItem", e);
                return null;
            }
        }

        static OutputAction ConstructBackupTakeoverAction(AmplifierEndpoint amplifier)
        {
            // Every field is fixed except the amplifier's Username and DisplayName: the idle state
            // is normal_open and the delay is 0.
            var action = new OutputAction
                             {
                                 Name = "Backup Takeover",
                                 Username = amplifier.Username,
                                 Description = "GPO controls takeover of an amplifier",
                                 UserComment = String.Format("Backup for {0}", amplifier.DisplayName),
                                 IdleState = "normal_open",
                                 GpoDelay = 0
                             };

            return action;
        }

        public IEnumerable<NodeItem> GetExpansionModuleItems()
        {
            // Expansion key indentifiers look like "e1-p1".
            // "e" is the expansion device and "p" is the port.
            // The other part of this pattern is the relay and AGA board 
            // identifiers, simpler to discern visually.
            const string expansionKeyPattern = @"^e\d{1}-p\d{1}";
            // The pattern is anchored, so a header matches only if it starts with this text
            // followed by a digit.
            const string expansionRelayPattern = @"^Extension board relay \d{1}";
            // Unlike the two patterns above, this one is not anchored, so "AGA" anywhere in a
            // header matches.
            const string agaBoardPattern = "AGA";

            // Looks only at children of the Programmable Keys, Control Outputs and Audio Lines
            // groups, and skips any nodes without a header.
            return Items.Where(
                b => b.Header != null && (b.Header.Equals("Programmable Keys") || b.Header.Equals("Control Outputs") || b.Header.Equals("Audio Lines"))).SelectMany(
                c => c.Items).Where(d => d.Header != null && (Regex.IsMatch(d.Header, expansionKeyPattern) || Regex.IsMatch(d.Header, expansionRelayPattern) || Regex.IsMatch(d.Header, agaBoardPattern)));
        }

        public bool HasExpansionModules()
        {
            // True when at least one expansion item is found.
            return GetExpansionModuleItems().Count() > 0;
        }

        public void UpdateActiveAmp(string kid, AmplifierEndpoint newAmplifier, int priority)
        {
            try
            {
                // Single throws if the kid has no entry or several entries; the catch below logs
                // the throw and leaves everything unchanged.
                ActiveAmp currentAmp = ActiveAmpsList.Single(a => a.Kid.Equals(kid));

                if (currentAmp == null) return;

                // A given amplifier records it and locks the kid's GPO with a takeover action.
                // Null clears the entry, sets Priority to null and unlocks the GPO.
                if (newAmplifier != null)
                {
                    currentAmp.Username = newAmplifier.Username;
                    currentAmp.Display = newAmplifier.DisplayName;
                    currentAmp.Priority = priority;
                    DisableCo(kid, newAmplifier);
                }

                else
                {
                    currentAmp.Username = string.Empty;
                    currentAmp.Display = string.Empty;
                    currentAmp.Priority = null;
                    EnableCo(kid);
                }

                // The Clone result is sent, cast to ActiveAmp, rather than the list entry itself.
                Messenger.Default.Send((ActiveAmp)currentAmp.Clone(), MessengerTokens.UpdateActiveAmp);
            }

            catch (Exception e) { SiAuto.Main.LogException("UpdateActiveAmp", e); }
        }

        /// <summary>
        /// With support for LC2030
        /// </summary>
        public void UpdateActiveAmpLC(string kid, AmplifierEndpoint newAmplifier, int priority, EndpointItem backupAmp, string backupAmpGpo)
        {
            try
            {
                ActiveAmp currentAmp = ActiveAmpsList.Single(a => a.Kid.Equals(kid));

                if (currentAmp == null) return;

                if (newAmplifier != null)
                {
                    currentAmp.Username = newAmplifier.Username;
                    currentAmp.Display = newAmplifier.DisplayName;
                    currentAmp.Priority = priority;
                    currentAmp.BackupAmpUsername = backupAmp.UserName;
                    currentAmp.BackupAmpGpo = backupAmpGpo;
                    backupAmp.DisableCo(backupAmpGpo, newAmplifier);
                }

                else
                {
                    currentAmp.Username = string.Empty;
                    currentAmp.Display = string.Empty;
                    currentAmp.Priority = null;
                    currentAmp.BackupAmpUsername = string.Empty;
                    currentAmp.BackupAmpGpo = string.Empty;
                    backupAmp.EnableCo(backupAmpGpo);
                }

                Messenger.Default.Send((ActiveAmp)currentAmp.Clone(), MessengerTokens.UpdateActiveAmp);
            }

            catch (Exception e) { SiAuto.Main.LogException("UpdateActiveAmp", e); }
        }

        /// <summary>
        /// Unlike the AvcReceiver setter, this sets the field only, with no message and no change
        /// notification.
        /// </summary>
        public void SetAvcReceiver(bool value)
        {
            _avcReceiver = value;
        }

        /// <summary>
        /// Sets the field only, so unlike the RepulseFaultRelay setter, no PropertyChangeMessage or
        /// notification is sent.
        /// </summary>
        public void SetRepulseFaultRelay(bool value)
        {
            _repulseFaultRelay = value;
        }
    }
}
