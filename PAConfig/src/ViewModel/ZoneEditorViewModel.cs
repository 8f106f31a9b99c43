/*
 * Edits one zone's settings and its automatic volume control (AVC) settings, and tracks whether
 * anything differs from a saved baseline. On construction it copies the zone and queries
 * configuration values through the messenger's "RequestConfigData" channel. Each query resets a
 * scratch field, sends a path, and reads the scratch field once Send returns, so the value is only
 * seen if the callback runs during Send. Every property change except PendingChanges marks the
 * editor dirty. Finish sends the zone, algorithm, changed IP addresses and target receivers
 * through other messenger channels, then takes new snapshots. Cancel restores the snapshots, and
 * Cleanup cancels any pending edits before unsubscribing the handlers.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using PAConfigData.Enums;
using PAConfigModel.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.CommandWpf;

namespace PAConfig.ViewModel
{
    public class ZoneEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Case-insensitive check that allows letters, digits, Æ, Ø, Å, space, dot, hyphen and
        /// underscore. For example, "Hall 1-A" passes and "Hall/1" fails.
        /// </summary>
        private const string ZoneDisplayNameRegex = "^[A-Z0-9ÆØÅ \\.\\-_]+$";
        /// <summary>
        /// Two digits, one character from the class, then at least two more digits. For example,
        /// "12345" matches.
        /// </summary>
        private const string RegularEndpointUsernameRegex = "^\\d{2}[1,2,3,5]\\d{2,}$";
        private const string EndpointBasePath = "/config_endpoints/endpoints/endpoint";
        private const string DirectoryDisplayPath = "/domain/config/directory/dir";

        private Zone _zone;

        // This is a copy of the edited zone object before any changes has been made to the object, 
        // used for restoring the orginal settings if the either using of the Escape key or the Cancel command.
        private Zone _untouchedZone;

        // This is a copy of the Avc algorithm saved before any changes are made to the algorithm, 
        // used for resetoring the original settings if the either using of the Escape key or the Cancel command.
        private AvcAlgorithm _untouchedAvcAlgorithm;

        /// <summary>
        /// Maps a device username to the IP address typed since the last finish or cancel; only
        /// these entries are sent or rolled back.
        /// </summary>
        private Dictionary<string, string> _changedIpAddresses;
        private Dictionary<string, string> _untouchedIpAddresses;
        private KeyValuePair<string, AvcRemoteSelectionStrategy> _untouchedSelectedRemoteSelectionStrategy;
        private bool _untouchedUseAvc;

        /// <summary>
        /// restricts execution of the finish command when it is already executing.
        /// </summary>
        private bool executingFinish;

        /// <summary>
        /// These scratch slots are filled by messenger callbacks and read right after each request;
        /// every request overwrites the previous value.
        /// </summary>
        private string receivedIp;
        private string receivedName;
        private string receivedAvcData;
        /// <summary>
        /// True when the zone's AVC profile has a "/ref" value; this also decides whether the
        /// algorithm is read from configuration.
        /// </summary>
        private readonly bool _zoneHasAvcConfig;
        private bool _pendingChanges;
        private string _displayName;
        private bool _useAvc;
        private bool _avcConfigExpanded;
        private AvcAlgorithm _algorithm;
        private KeyValuePair<string, AvcRemoteSelectionStrategy> _selectedRemoteSelectionStrategy;
        private ObservableCollection<AvcDevice> _avcDevices;
        private RelayCommand _finishCommand;
        private RelayCommand _cancelCommand;

        /// <summary>
        /// The list of strategies must exist before GetReceivers, because GetSelectionStrategy
        /// searches it and replaces the first-entry default. PendingChanges is cleared at the end
        /// so the editor always opens clean.
        /// </summary>
        public ZoneEditorViewModel(Zone zone)
        {
            _zone = zone;
            _untouchedZone = (Zone)zone.Clone();

            _displayName = _zone.DisplayName;
            _zoneHasAvcConfig = GetAvcConfigLeaf(_zone.UserName, "/ref");
            _avcConfigExpanded = _zoneHasAvcConfig;
            _useAvc = GetAvcConfigLeaf(_zone.UserName, "/config/audio/avc/avc_target/local");
            _untouchedUseAvc = _useAvc;
            _changedIpAddresses = new Dictionary<string, string>();
            _untouchedIpAddresses = new Dictionary<string, string>();
            _untouchedSelectedRemoteSelectionStrategy = new KeyValuePair<string, AvcRemoteSelectionStrategy>();
            AvcRemoteSelectionStrategies = GetRemoteSelectionStrategies();
            _selectedRemoteSelectionStrategy = AvcRemoteSelectionStrategies[0];

            GetReceivers();
            GetAlgorithmConfig(_zoneHasAvcConfig);
            _pendingChanges = false;
        }

        /// <summary>
        /// Every change except PendingChanges itself marks the editor dirty. This includes changes
        /// forwarded from devices and from the algorithm. The exclusion keeps the flag from
        /// re-triggering itself.
        /// </summary>
        public override void RaisePropertyChanged(string propertyName = null)
        {
            if (propertyName != nameof(PendingChanges))
            {
                PendingChanges = true;
            }
            base.RaisePropertyChanged(propertyName);
        }

        public bool PendingChanges
        {
            get => _pendingChanges;
            set
            {
                // Setting the flag to false also releases the finish guard, which is how a
                // completed finish or cancel re-enables the commands.
                if (_pendingChanges == value) return;
                var old = _pendingChanges;
                _pendingChanges = value;
                if (_pendingChanges == false) executingFinish = false;
                RaisePropertyChanged(nameof(PendingChanges), old, _pendingChanges);
            }
        }

        /// <summary>
        /// Unique name of this zone.
        /// Read Only.
        /// </summary>
        public string UserName => _zone.UserName;

        /// <summary>
        /// Name shown on key pads and UPRs.
        /// Read/Write.
        /// </summary>
        /// <exception cref="ValidationException">If name is not valid.</exception>
        public string DisplayName
        {
            get => _displayName;
            set
            {
                if (_displayName == value) return;
                // The value is stored and announced before validation, so an invalid name stays in
                // the field after the exception; CanExecuteFinishCommand checks the pattern again
                // to block saving it.
                _displayName = value;
                RaisePropertyChanged(nameof(DisplayName));
                if (!Regex.IsMatch(_displayName, ZoneDisplayNameRegex, RegexOptions.IgnoreCase))
                {
                    throw new ValidationException("Illegal character");
                }
            }
        }

        /// <summary>
        /// A more detailed description of the zone.
        /// Read/Write.
        /// </summary>
        public string Description
        {
            get => _zone.Description;
            set
            {
                if (_zone.Description == value) return;
                _zone.Description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        public bool Enabled
        {
            get => _zone.Enabled;
            set
            {
                if (_zone.Enabled == value) return;
                _zone.Enabled = value;
                RaisePropertyChanged(nameof(Enabled));
            }
        }

        public bool IsBasicZone => _zone.IsBasicZone;

        public bool UseAvc
        {
            get => _useAvc;
            // There is no equality check, so assigning the current value still marks the editor
            // dirty.
            set
            {
                _useAvc = value;
                RaisePropertyChanged(nameof(UseAvc));
            }
        }

        public bool HasAvcConfig => _zoneHasAvcConfig;


        public bool AvcConfigExpanded
        {
            get { return _avcConfigExpanded; }
            set { _avcConfigExpanded = value; }
        }

        public AvcAlgorithm Algorithm
        {
            get { return _algorithm; }
            set { _algorithm = value; }
        }

        public List<KeyValuePair<String, AvcRemoteSelectionStrategy>> AvcRemoteSelectionStrategies { get; }

        public KeyValuePair<string, AvcRemoteSelectionStrategy> SelectedRemoteSelectionStrategy
        {
            get { return _selectedRemoteSelectionStrategy; }
            set
            {
                _selectedRemoteSelectionStrategy = value;
                RaisePropertyChanged(nameof(SelectedRemoteSelectionStrategy));
            }
        }

        public ObservableCollection<AvcDevice> AvcDevices
        {
            get { return _avcDevices; }
            set { _avcDevices = value; }
        }

        public bool DisablePlaybackDelay
        {
            get => _zone.DisablePlaybackDelay;
            set
            {
                if (value == _zone.DisablePlaybackDelay) return;
                _zone.DisablePlaybackDelay = value;
                RaisePropertyChanged(nameof(DisablePlaybackDelay));
            }
        }

        public bool EnableVolOverridePriority
        {
            get => _zone.EnableVolOverridePriority;
            set
            {
                if (value == _zone.EnableVolOverridePriority) return;
                _zone.EnableVolOverridePriority = value;
                // Turning the override on sets the priority to 1, and turning it off sets it to 0,
                // before this property's own change is raised.
                VolOverridePriority = (_zone.EnableVolOverridePriority == true) ? 1 : 0;
                RaisePropertyChanged(nameof(EnableVolOverridePriority));
            }
        }

        public int VolOverridePriority
        {
            get => _zone.VolOverridePriority;
            set
            {
                _zone.VolOverridePriority = value;
                RaisePropertyChanged(nameof(VolOverridePriority));
            }
        }

        /// <summary>
        /// Rolls back unsaved edits first, then detaches the device and algorithm handlers so later
        /// events from them no longer reach this view model.
        /// </summary>
        public override void Cleanup()
        {
            if (PendingChanges)
            {
                ExecuteCancelCommand();
            }

            foreach (var device in AvcDevices)
            {
                device.PropertyChanged -= Receiver_PropertyChanged;
            }

            Algorithm.PropertyChanged -= Algorithm_PropertyChanged;
            _zone.Cleanup();
            _untouchedZone = null;
            base.Cleanup();
        }

        public RelayCommand FinishCommand =>
            _finishCommand ?? (_finishCommand = new RelayCommand(ExecuteFinishCommand, CanExecuteFinishCommand));
        
        /// <summary>
        /// Finish is allowed only when it is not already running, the display name passes the
        /// pattern, and something has changed.
        /// </summary>
        private bool CanExecuteFinishCommand()
        {
            if (executingFinish) return false;
            if (!Regex.IsMatch(_displayName, ZoneDisplayNameRegex, RegexOptions.IgnoreCase)) return false;
            return PendingChanges;
        }

        /// <summary>
        /// The order matters. The edited name is copied into the zone before it is sent. The
        /// baselines are replaced only after all four sends, so a later cancel returns to what was
        /// saved. The final PendingChanges = false also clears executingFinish.
        /// </summary>
        private void ExecuteFinishCommand()
        {
            if (executingFinish) return;
            executingFinish = true;
            _zone.DisplayName = _displayName;
            SendZoneConfig();
            SendAvcAlgorithmConfig();
            SendChangedIpAddresses();
            SendAvcConfig();
            _untouchedZone = (Zone) _zone.Clone();
            _untouchedAvcAlgorithm = (AvcAlgorithm) Algorithm.Clone();
            _untouchedUseAvc = UseAvc;
            _untouchedSelectedRemoteSelectionStrategy = SelectedRemoteSelectionStrategy;
            _changedIpAddresses.Clear();
            PendingChanges = false;
        }

        public RelayCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand, CaneExecuteCancelCommand));

        private bool CaneExecuteCancelCommand()
        {
            if (executingFinish) return false;
            return PendingChanges;
        }

        /// <summary>
        /// Each assignment below goes through a property setter and marks the editor dirty again,
        /// so PendingChanges = false must stay last.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            Description = _untouchedZone.Description;
            DisplayName = _untouchedZone.DisplayName;
            Enabled = _untouchedZone.Enabled;
            DisablePlaybackDelay = _untouchedZone.DisablePlaybackDelay;
            EnableVolOverridePriority = _untouchedZone.EnableVolOverridePriority;
            // This runs after EnableVolOverridePriority, whose setter forces the priority to 1 or
            // 0; restoring the saved value here overwrites that.
            VolOverridePriority = _untouchedZone.VolOverridePriority;
            
            Algorithm.SelectedAdjustType = _untouchedAvcAlgorithm.SelectedAdjustType;
            Algorithm.Threshold = _untouchedAvcAlgorithm.Threshold;
            Algorithm.UpperThreshold = _untouchedAvcAlgorithm.UpperThreshold;
            Algorithm.AttackRate =  _untouchedAvcAlgorithm.AttackRate;
            Algorithm.DecayRate = _untouchedAvcAlgorithm.DecayRate;
            Algorithm.Hysteresis = _untouchedAvcAlgorithm.Hysteresis;
            Algorithm.FarEndLockoutTime = _untouchedAvcAlgorithm.FarEndLockoutTime;

            // Only devices listed in _changedIpAddresses are reset. Each reset raises IpAddress
            // again and re-adds the entry, which the Clear below removes.
            foreach (var device in AvcDevices)
            {
                if (_changedIpAddresses.ContainsKey(device.UserName))
                {
                    device.IpAddress = _untouchedIpAddresses[device.UserName];
                }
            }

            UseAvc = _untouchedUseAvc;
            SelectedRemoteSelectionStrategy = _untouchedSelectedRemoteSelectionStrategy;
            _changedIpAddresses.Clear();
            PendingChanges = false;
        }

        /// <summary>
        /// Builds a path under the zone's "_avc" profile plus the given leaf, for example "/ref".
        /// It reports whether any text came back, and leaves that text in receivedAvcData for
        /// callers that need the value itself.
        /// </summary>
        private bool GetAvcConfigLeaf(string username, string leaf)
        {
            receivedAvcData = string.Empty;
            var profileName = $"/config_endpoints/profile_set[creator='emt']/profile[ref='_avc{username}']{leaf}";
            NotificationMessageAction<string> message = new NotificationMessageAction<string>(profileName, RequestConfigCallback);
            Messenger.Default.Send(message, "RequestConfigData");
            return receivedAvcData.Length > 0;
        }

        /// <summary>
        /// Only endpoints whose username matches the pattern are used. The last digit is replaced
        /// with 0, so "12345" and "12346" both map to device "12340". That device is then looked up
        /// once per endpoint, and its node, display name and IP are read.
        /// </summary>
        private void GetReceivers()
        {
            _avcDevices = new ObservableCollection<AvcDevice>();

            foreach (Endpoint endpoint in _zone.Endpoints)
            {
                if (Regex.IsMatch(endpoint.Username, RegularEndpointUsernameRegex))
                {
                    // GetAvcNodeConfig must run before the AvcDevice is built, because AvcNode is
                    // taken from receivedAvcData, which later calls overwrite.
                    string username = Regex.Replace(endpoint.Username, "\\d$", "0");
                    GetAvcNodeConfig(_zone.UserName, username);
                    GetDeviceDisplayName(username);
                    GetDeviceIpAddress(username);

                    if (_untouchedIpAddresses.ContainsKey(username))
                    {
                        _untouchedIpAddresses[username] = receivedIp.Length > 0 ? receivedIp : "0.0.0.0";
                    }
                    else
                    {
                        _untouchedIpAddresses.Add(username, receivedIp.Length > 0 ? receivedIp : "0.0.0.0");
                    }

                    var avcDevice = new AvcDevice
                    {
                        Name = receivedName.Length > 0 ? receivedName : "",
                        UserName = username,
                        IpAddress = receivedIp.Length > 0 ? receivedIp : "0.0.0.0",
                        AvcNode = receivedAvcData.Length > 0
                    };

                    // IndexOf compares using AvcDevice's Equals. A device already in the list gets
                    // this endpoint's display name as an extra channel, and only newly added
                    // devices get the change handler.
                    var index = AvcDevices.IndexOf(avcDevice);
                    if (index < 0)
                    {
                        avcDevice.Channels.Add(endpoint.DisplayName);
                        avcDevice.PropertyChanged += Receiver_PropertyChanged;
                        AvcDevices.Add(avcDevice);
                    }
                    else
                    {
                        AvcDevices[index].Channels.Add(endpoint.DisplayName);
                    }
                }
            }
            GetSelectionStrategy(_zone.UserName);
        }

        /// <summary>
        /// Records IP edits by device username so finish can send them and cancel can undo them.
        /// Every device property name is then raised here, which marks the editor dirty.
        /// </summary>
        private void Receiver_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IpAddress"))
            {
                var avcDevice = sender as AvcDevice;
                if (_changedIpAddresses.ContainsKey(avcDevice.UserName))
                {
                    _changedIpAddresses[avcDevice.UserName] = avcDevice.IpAddress;
                }
                else
                {
                    _changedIpAddresses.Add(avcDevice.UserName, avcDevice.IpAddress);
                }
            }
            RaisePropertyChanged((e.PropertyName));
        }

        /// <summary>
        /// Reads the strategy from the profile "_avcPlayer" plus the zone username. If no enum name
        /// equals the received text, the default pair with a null key is selected, replacing the
        /// first entry chosen in the constructor.
        /// </summary>
        private void GetSelectionStrategy(string username)
        {
            var profileName = $"Player{username}";
            var strategyLeaf = $"/config/audio/avc/avc_player/remote_selection_strategy";
            GetAvcConfigLeaf(profileName, strategyLeaf);

            _selectedRemoteSelectionStrategy = AvcRemoteSelectionStrategies
                .FirstOrDefault(x => x.Value.ToString() == receivedAvcData);

            _untouchedSelectedRemoteSelectionStrategy = SelectedRemoteSelectionStrategy;
        }
        
        /// <summary>
        /// Each leaf is read in turn, and a value that fails to parse stays 0. The adjust mode is
        /// capitalised and must match an AdjustTypes key, because First throws when none does. The
        /// snapshot is cloned before the handler is attached.
        /// </summary>
        private void GetAlgorithmConfig(bool useAvc)
        {
            if (useAvc)
            {
                const string adjustModeLeaf = "/config/audio/avc/algorithm/adjust_mode";
                GetAvcConfigLeaf(_zone.UserName, adjustModeLeaf);
                string adjustMode = PACommon.CommonFunctions.FirstLetterToUpperCase(receivedAvcData);

                const string thresholdLeaf = "/config/audio/avc/algorithm/threshold";
                GetAvcConfigLeaf(_zone.UserName, thresholdLeaf);
                int.TryParse(receivedAvcData, out var threshold);

                const string upperThresholdLeaf = "/config/audio/avc/algorithm/upper_threshold";
                GetAvcConfigLeaf(_zone.UserName, upperThresholdLeaf);
                int.TryParse(receivedAvcData, out var upperThreshold);

                const string attackRateLeaf = "/config/audio/avc/algorithm/attack_rate";
                GetAvcConfigLeaf(_zone.UserName, attackRateLeaf);
                uint.TryParse(receivedAvcData, out var attackRate);

                const string decayRateLeaf = "/config/audio/avc/algorithm/decay_rate";
                GetAvcConfigLeaf(_zone.UserName, decayRateLeaf);
                uint.TryParse(receivedAvcData, out var decayRate);

                const string hysteresisLeaf = "/config/audio/avc/algorithm/hysteresis";
                GetAvcConfigLeaf(_zone.UserName, hysteresisLeaf);
                uint.TryParse(receivedAvcData, out var hysteresis);

                const string farEndLockoutTLeaf = "/config/audio/avc/algorithm/far_end_lockout_time";
                GetAvcConfigLeaf(_zone.UserName, farEndLockoutTLeaf);
                uint.TryParse(receivedAvcData, out var farEndLockoutTime);

                Algorithm = new AvcAlgorithm
                {
                    Threshold = threshold,
                    UpperThreshold = upperThreshold,
                    AttackRate = attackRate,
                    DecayRate = decayRate,
                    Hysteresis = hysteresis,
                    FarEndLockoutTime = farEndLockoutTime
                };
                Algorithm.SelectedAdjustType = Algorithm.AdjustTypes.First(kvp => kvp.Key.Equals(adjustMode));
            }
            else
            {
                Algorithm = new AvcAlgorithm();
            }

            _untouchedAvcAlgorithm = (AvcAlgorithm)Algorithm.Clone();
            Algorithm.PropertyChanged += Algorithm_PropertyChanged;
        }

        /// <summary>
        /// Resets receivedAvcData and requests one leaf under the endpoint's config; the caller
        /// reads the result from receivedAvcData.
        /// </summary>
        private void GetEndpointConfigLeaf(string username, string leafName)
        {
            receivedAvcData = string.Empty;
            var subtree = $"config_endpoints/endpoints/endpoint[username='{username}']/config/{leafName}";
            NotificationMessageAction<string> message = new NotificationMessageAction<string>(subtree, RequestConfigCallback);
            Messenger.Default.Send(message, "RequestConfigData");
        }

        private void RequestConfigCallback(string result)
        {
            receivedAvcData = result;
        }

        private static void SaveDeviceIpAddress(string username, string _newIpAddress)
        {
            var subtree = $"{EndpointBasePath}[username='{username}']/config/os_ip/interfaces/iface";

            const string ifaceName = "eth0";
            var iface = new Iface
            {
                IfaceName = ifaceName,
                IpAddress = _newIpAddress + "/24",
                UseDhcp = false
            };

            KeyValuePair<string, Iface> kvp = new KeyValuePair<string, Iface>(subtree, (Iface)iface.Clone());
            Messenger.Default.Send(kvp, "SetIfaceData");
        }

        private void SendZoneConfig()
        {
            Messenger.Default.Send(_zone, "SetZoneProperties");
        }

        private void SendChangedIpAddresses()
        {
            foreach (var kvp in _changedIpAddresses)
            {
                SaveDeviceIpAddress(kvp.Key, kvp.Value);
                // The saved address becomes the new baseline, so a later cancel does not roll it
                // back.
                _untouchedIpAddresses[kvp.Key] = kvp.Value;
            }
        }

        private void SendAvcAlgorithmConfig()
        {
            KeyValuePair<string, AvcAlgorithm> kvp = new KeyValuePair<string, AvcAlgorithm>(_zone.UserName, (AvcAlgorithm)Algorithm.Clone());
            Messenger.Default.Send(kvp, "SetAvcAlgorithm");
        }

        private void SendAvcConfig()
        {
            var targetReceivers = new Dictionary<string, string>();

            if (UseAvc)
            {
                var filteredDevices = from d in AvcDevices
                                      where d.AvcNode == false
                                      select d;

                foreach (var device in filteredDevices)
                {
                    if (!device.IpAddress.Equals("0.0.0.0") 
                        && !targetReceivers.ContainsKey(device.UserName))
                    {
                        targetReceivers.Add(device.UserName, device.IpAddress);
                    }
                }
                targetReceivers.Add("RemoteSelectionStrategy", SelectedRemoteSelectionStrategy.Value.ToString());
            }
            else
            {
                targetReceivers.Add("RemoteSelectionStrategy", SelectedRemoteSelectionStrategy.Value.ToString());
            }
            

            var kvp = new KeyValuePair<string, Dictionary<string, string>>(_zone.UserName, targetReceivers);
            Messenger.Default.Send(kvp, "SetAvcTargetReceivers");
        }

        private void GetDeviceDisplayName(string username)
        {
            receivedName = string.Empty;
            var subtree = DirectoryDisplayPath + "[username='" + username + "']/display";
            NotificationMessageAction<string> message = new NotificationMessageAction<string>(subtree, RequestDisplayNameCallBack);
            Messenger.Default.Send(message, "RequestConfigData");
        }

        private void RequestDisplayNameCallBack(string receivedData)
        {
            receivedName = receivedData;
        }

        private void GetDeviceIpAddress(string username)
        {
            receivedIp = string.Empty;
            var subtree = $"{EndpointBasePath}[username='{username}']/config/os_ip/interfaces/iface[name='eth0']/ipv4_cidr";
            NotificationMessageAction<string> message = new NotificationMessageAction<string>(subtree, RequestIpCallBack);
            Messenger.Default.Send(message, "RequestConfigData");
        }

        private void RequestIpCallBack(string receivedData)
        {
            if (receivedData.Length == 0) return;
            string[] ipParts = receivedData.Split('/');
            if (ipParts.Length == 2)
                receivedIp = ipParts[0];
        }

        private void GetAvcNodeConfig(string zoneUsername, string endpointUsername)
        {
            receivedAvcData = string.Empty;
            // Asks whether this endpoint is listed as a destination in the zone's AVC profile; a
            // non-empty answer marks the device as an AVC node.
            var treePath = $"/config_endpoints/profile_set[creator='emt']/profile[ref='_avc{zoneUsername}']/destination[.='{endpointUsername}']";
            NotificationMessageAction<string> message = new NotificationMessageAction<string>(treePath, RequestAvcConfigCallBack);
            Messenger.Default.Send(message, "RequestConfigData");
        }

        private void RequestAvcConfigCallBack(string receivedData)
        {
            receivedAvcData = receivedData;
        }

        /// <summary>
        /// Forwards algorithm edits through this view model, which also marks the editor dirty.
        /// </summary>
        private void Algorithm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Pairs a display label with each strategy; the first entry, "Highest", is the
        /// constructor's default.
        /// </summary>
        private static List<KeyValuePair<String, AvcRemoteSelectionStrategy>> GetRemoteSelectionStrategies()
        {
            return new List<KeyValuePair<string, AvcRemoteSelectionStrategy>>
            {
                new KeyValuePair<string, AvcRemoteSelectionStrategy>("Highest", AvcRemoteSelectionStrategy.highest),
                new KeyValuePair<string, AvcRemoteSelectionStrategy>("Average", AvcRemoteSelectionStrategy.average),
                new KeyValuePair<string, AvcRemoteSelectionStrategy>("Average Mid", AvcRemoteSelectionStrategy.average_mid),
            };
        }
    }
}
