/*
 * Wraps one EndpointItem as a bindable view model whose attributed properties feed a property
 * grid, grouped into Basic, AB system, logging and backup-amplifier sections. Several setters
 * write into the wrapped item and then push the change out through a Send helper or a Messenger
 * message, while getters read the item back or hide a field by returning null. On construction the
 * model uses the MvvmLight Messenger to ask for the amplifier and control-output lists and for
 * several config values, and each reply is marshalled to the UI thread before its handler runs.
 * The CO1–CO4 selections and priorities are copied into the item through UpdateActiveAmp under the
 * keys gpo1–gpo4.
 */
using Gurock.SmartInspect;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Data;
using System.Threading.Tasks;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using Telerik.Windows.Controls.ListBox;

using PAConfig.Properties;
using PACommon;
using PAConfigModel.Models;
using PAConfigModel.Helpers;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// </summary>
    public partial class EndpointItemViewModel : ViewModelBase
    {
        #region Fields

        #region Basic

        /// <summary>
        /// The wrapped endpoint, set once in the constructor. Most getters read it directly, so the
        /// view model keeps no second copy of those values.
        /// </summary>
        private readonly EndpointItem _endpointItem;
        /// <summary>
        /// The last value asked for through the SyncInputAudio setter, stored inverted from what
        /// the grid shows, and handed to SyncInputAudioNotifyUser.
        /// </summary>
        private bool _setSyncInputAudio;
        /// <summary>
        /// The last value asked for through the SyncInputCmd setter, stored inverted from what the
        /// grid shows, and handed to SyncInputCmdNotifyUser.
        /// </summary>
        private bool _setSyncInputCmd;

        #endregion

        /// <summary>
        /// Local copy of the amplifier master volume. MasterVolume compares against it, so setting
        /// an unchanged value sends no message. Like any int field it starts at 0.
        /// </summary>
        [Display(Name = "Master Volume", Description = "Device Master Volume", Order = 127, GroupName = "Basic")]
        private int _masterVolume;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the EndpointItemViewModel class.
        /// </summary>
        public EndpointItemViewModel(EndpointItem endpoint)
        {
            // This must be assigned first, because every branch below reads the item's flags,
            // device type, UserName or XPath.
            _endpointItem = endpoint;
            // Backup amplifiers subscribe to the amplifier list before asking for it, so the reply
            // sent in answer to GetAmplifiers has a handler waiting for it.
            if (_endpointItem.IsBackupAmplifier)
            {
                // The final false argument means only messages whose type is exactly
                // List<AmplifierEndpoint> reach this handler, not derived list types.
                Messenger.Default.Register<List<AmplifierEndpoint>>(this, MessengerTokens.AmplifierList, (list) =>
                {
                    // CheckBeginInvokeOnUI runs the handler at once when already on the UI thread
                    // and otherwise queues it to the dispatcher, so list handlers can touch bound
                    // collections.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        this.OnAmplifierListReceived(list);
                    }
                    );
                }, false);

                // Sent without a token, so only recipients registered for ViewModelMessage with no
                // token receive it.
                Messenger.Default.Send(ViewModelMessage.GetAmplifiers);
            }

            // Device types ENA2200-AC2 and ENA2400-AC2 register a second handler on the same
            // AmplifierList token, plus one for the control-output list. A device that is
            // also a backup amplifier then gets both handlers for each list.
            if (_endpointItem.DeviceType.Equals("ENA2200-AC2") || _endpointItem.DeviceType.Equals("ENA2400-AC2"))
            {
                Messenger.Default.Register<List<AmplifierEndpoint>>(this, MessengerTokens.AmplifierList, (list) =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        // This handler is separate from OnAmplifierListReceived but is fed by the
                        // same list reply.
                        this.OnLCAmplifierListReceived(list);
                    }
                    );
                }, false);

                // Control-output names arrive as plain strings on their own token.
                Messenger.Default.Register<List<String>>(this, MessengerTokens.CtrlOutputList, (coList) =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        this.OnLCCtrlOutputListReceived(coList);
                    }
                    );
                }, false);

                // A backup amplifier of one of these types sends GetAmplifiers twice, once from
                // each branch.
                Messenger.Default.Send(ViewModelMessage.GetAmplifiers);
                Messenger.Default.Send(ViewModelMessage.GetCtrlOutputs);
            }

            // Asks for the audio mode with an XPath that selects the endpoint element whose
            // username equals this item's UserName, with the name placed inside single quotes as
            // is. The reply goes to RequestAudioDeviceModeCallBack on the UI thread.
            var getAudioDeviceMode = new NotificationMessageAction<string>("/config_endpoints/endpoints/endpoint[username='" + _endpointItem.UserName + "']/config/audio/mode",
                                        (data) => DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                this.RequestAudioDeviceModeCallBack(data)));

            // The RequestConfigData token routes the request to whoever serves config lookups. The
            // answer comes back when that recipient invokes the action carried in the message.
            Messenger.Default.Send(getAudioDeviceMode, "RequestConfigData");

            // The variable is reused: this request reads do_missing_debounce, not the audio mode,
            // and its reply goes to RequestDelayMissingReportCallBack.
            getAudioDeviceMode = new NotificationMessageAction<string>("/config_endpoints/endpoints/endpoint[username='" + _endpointItem.UserName + "']/do_missing_debounce",
                                        (data) => DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                this.RequestDelayMissingReportCallBack(data)));
            Messenger.Default.Send(getAudioDeviceMode, "RequestConfigData");

            // Only the models listed in HasVolumeControl ask for the amplifier master volume.
            if (HasVolumeControl)
            {
                // Unlike the two requests above, this path starts from the item's XPath and picks
                // the line whose kid is amp. It is the same path that MasterVolume writes to.
                getAudioDeviceMode = new NotificationMessageAction<string>(_endpointItem.XPath + "/lines/line[kid='amp']/vol_master",
                        (data) => DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                this.RequestAmpMasterVolumeCallBack(data)));
                Messenger.Default.Send(getAudioDeviceMode, "RequestConfigData");
            }
        }

        #region Dispose

        /// <summary>
        /// Only the AmplifierList registration is removed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Passing this as the recipient removes only this instance's handlers for that token.
            // This happens before base disposal runs.
            Messenger.Default.Unregister<List<AmplifierEndpoint>>(this, MessengerTokens.AmplifierList);
            base.Dispose(disposing);
        }

        #endregion

        #endregion

        #region Display Properties

        #region Basic

        #region DisplayName

        /// <summary>
        /// The <see cref="DisplayName" /> property's name.
        /// </summary>
        public const string DisplayNamePropertyName = "DisplayName";

        /// <summary>
        /// Sets and gets the DisplayName property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        [Required(ErrorMessage = "Display Name is required")]
        [Display(Name = "Display Name", Description = "The Display Name of the Device", Prompt = "Enter Display Name", GroupName = "Basic")]
        public string DisplayName
        {
            get
            {
                return _endpointItem.Header;
            }

            set
            {
                // Null or empty input is dropped silently: the old name stays and no change is
                // raised, so this setter never stores an empty name.
                if (String.IsNullOrEmpty(value))
                {
                    return;
                }

                string currentName = _endpointItem.Header;

                // An unchanged name returns early, so neither the notification nor the
                // DeviceProperties write happens.
                if (currentName == value)
                {
                    return;
                }

                // Header is what the getter returns. The display entry in DeviceProperties is
                // written only after the notification, so a PropertyChanged listener still sees
                // the old display entry.
                _endpointItem.Header = value;
                OnPropertyChanged(DisplayNamePropertyName);
                _endpointItem.DeviceProperties.display = value;
            }
        }

        #endregion

        #region Description

        /// <summary>
        /// The <see cref="Description" /> property's name.
        /// </summary>
        public const string DescriptionPropertyName = "Description";

        /// <summary>
        /// Sets and gets the Description property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        [Display(Name = "Description", Description = "Device Type Description", Order = 10, GroupName = "Basic")]
        public string Description
        {
            get
            {
                // Read-only, so the grid can show the description but not edit it.
                return _endpointItem.DeviceDescription;
            }
        }
        #endregion

        #region UserName

        /// <summary>
        /// The <see cref="UserName" /> property's name.
        /// </summary>
        public const string UserNamePropertyName = "UserName";

        [Display(Name = "Directory Number", Description = "The unique identifier (Directory Number) of the Device", Order = 100, GroupName = "Basic")]
        public string UserName
        {
            get
            {
                // Read-only. The constructor builds its XPath requests from this same UserName.
                return _endpointItem.UserName;
            }
        }
        #endregion

        #region StInd

        [Display(Name = "StInd", Description = "Line StInd", Order = 101, GroupName = "Basic")]
        public string StInd
        {
            get
            {
                // Checks the key through the dictionary view before reading st_ind, so an endpoint
                // whose properties lack st_ind shows an empty string.
                return ((IDictionary<string, object>)_endpointItem.DeviceProperties).ContainsKey("st_ind") ? _endpointItem.DeviceProperties.st_ind : "";
            }

        }
        #endregion

        #region RootHeader

        /// <summary>
        /// Browsable(false) keeps this out of the property grid while it stays bindable.
        /// </summary>
        [Browsable(false)]
        public string RootHeader
        {
            get
            {
                return _endpointItem.RootHeader;
            }
        }
        #endregion

        #region SyncInputCmd

        [Display(Name = "Parallel Wired Control Inputs", Description = "The Control Inputs are parallel wired between A and B device", Order = 120, GroupName = "AB System Configuration")]
        public bool? SyncInputCmd
        {
            get
            {
                // With no AB system (null or empty) the field is hidden by returning null. An
                // unknown sync state does the same below.
                if (String.IsNullOrEmpty(_endpointItem.AbSystem))
                {
                    return null;
                }
                if (!_endpointItem.AbSyncInputCmd.HasValue)
                {
                    return null;
                }
                else
                {
                    // The shown value is the inverse of the stored flag: AbSyncInputCmd true shows
                    // as false, and false shows as true.
                    return !_endpointItem.AbSyncInputCmd;
                }
            }
            set
            {
                // Inverts the ticked value back: true gives false and false gives true. Null gives
                // false, because !null is null and null == true is false. This setter itself
                // neither writes the item nor raises PropertyChanged.
                _setSyncInputCmd = !value == true;
                SyncInputCmdNotifyUser(_setSyncInputCmd);

            }
        }

        #endregion

        #region SyncInputAudio

        [Display(Name = "Parallel Wired Audio Inputs", Description = "The Audio Inputs are parallel wired between A and B device", Order = 121, GroupName = "AB System Configuration")]
        public bool? SyncInputAudio
        {
            get
            {
                // Same hiding rule as SyncInputCmd: no AB system or an unknown audio sync state
                // returns null.
                if (String.IsNullOrEmpty(_endpointItem.AbSystem))
                {
                    return null;
                }
                if (!_endpointItem.AbSyncInputAudio.HasValue)
                {
                    return null;
                }
                else
                {
                    // Inverted like SyncInputCmd: AbSyncInputAudio false shows as true.
                    return !_endpointItem.AbSyncInputAudio;
                }
            }
            set
            {
                // Same mapping as SyncInputCmd: true becomes false, and both false and null become
                // true and false respectively, because !null == true is false.
                _setSyncInputAudio = !value == true;
                SyncInputAudioNotifyUser(_setSyncInputAudio);
            }
        }

        #endregion

        #region Missing Reporting
        [Display(Name = "Missing Reporting", Description = "Controls reporting 'missing device' fault.", Order = 130, GroupName = "AB System Configuration")]
        public string MissingReporting
        {
            get
            {
                // ESC1 devices always get null so the field is hidden, even when a value is
                // stored. DeviceModel must not be null here.
                if (_endpointItem.MissingReporting == null || _endpointItem.DeviceModel.Equals("ESC1"))
                {
                    return null;
                }
                return _endpointItem.MissingReporting;
            }
            set
            {
                // The order is store, then send through SendMissingReportingData, then notify, so
                // bindings refresh after the value has gone out.
                _endpointItem.MissingReporting = value;
                SendMissingReportingData();
                OnPropertyChanged(MissingReportingPropertyName);
            }
        }

        public const string MissingReportingPropertyName = "MissingReporting";

        #endregion

        #region Audio Device Mode
        [Display(Name = "Audio Device Mode", Description = "Main Audio device mode. Limitation in Voice functions might exist in HD-Audio mode, and in those cases Legacy mode needs to be used.", Order = 125, GroupName = "Basic")]
        public string AudioDeviceMode
        {
            get
            {
                return _endpointItem.AudioDeviceMode;
            }
            set
            {
                // Same order as MissingReporting: store in the item, send through
                // SendAudioDeviceModeData, then notify.
                _endpointItem.AudioDeviceMode = value;
                SendAudioDeviceModeData();
                OnPropertyChanged(AudioDeviceModePropertyName);
            }
        }

        public const string AudioDeviceModePropertyName = "AudioDeviceMode";

        #endregion

        #region DoMissingDebounce
        [Display(Name = "Delay 'Missing Device' Report", Description = "If set, suppress 'Missing Device' report for this device if the device is missing for less time than the limit set in the System Setting 'Missing Debounce Time'.", Order = 126, GroupName = "Basic")]
        public bool DoMissingDebounce
        {
            get
            {
                return _endpointItem.DoMissingDebounce;
            }
            set
            {
                // Stored, then sent with SendMissingDebounceData, then announced. The
                // constructor's do_missing_debounce request reads the same setting.
                _endpointItem.DoMissingDebounce = value;
                SendMissingDebounceData();
                OnPropertyChanged("DoMissingDebounce");
            }
        }

        #endregion

        #region HasVolumeControl
        [Browsable(false)]
        public bool HasVolumeControl
        {
            get
            {
                // These are exact, case-sensitive model matches. A model not in this list gets no
                // master-volume request in the constructor.
                return _endpointItem.DeviceModel.Equals("ECPIR-P") || _endpointItem.DeviceModel.Equals("ECPIR-3P") || _endpointItem.DeviceModel.Equals("EAPII-1") || _endpointItem.DeviceModel.Equals("EAPII-6") || _endpointItem.DeviceModel.Equals("EAPFX-1") || _endpointItem.DeviceModel.Equals("EAPFX-6") || _endpointItem.DeviceModel.Equals("EAPFX-1-V2") || _endpointItem.DeviceModel.Equals("EAPFX-6-V2");
            }
        }

        #endregion

        #region MasterVolume
        public int MasterVolume
        {
            get { return _masterVolume; }
            set
            {
                // Setting the same value again returns here, so no message is sent.
                if (value == _masterVolume)
                    return;
                _masterVolume = value;
                RaisePropertyChanged("MasterVolume");
                // This is the XPath the constructor reads from, so the write targets the same
                // value that was requested.
                string path = _endpointItem.XPath + "/lines/line[kid='amp']/vol_master";
                // The message carries the path/value pair, and its second constructor argument is
                // passed as null.
                PropertyChangeMessage msg = new PropertyChangeMessage(new KeyValuePair<string, object>(path, _masterVolume), null);
                
                // Sent on the item's ReportId token, so only recipients registered with that token
                // receive it.
                Messenger.Default.Send(msg, _endpointItem.ReportId);
            }
        }
        #endregion

        #region HasSyslogConfig
        [Browsable(false)]
        public bool HasSyslogConfig
        {
            get
            {
                // Every model except the three CRM-V variants listed here has syslog settings. The
                // match is exact, unlike the prefix test in DisplayAudioDeviceMode.
                return !_endpointItem.DeviceModel.Equals("CRM-V") && !_endpointItem.DeviceModel.Equals("CRM-V-48") && !_endpointItem.DeviceModel.Equals("CRM-V-96");
            }
        }
        #endregion

        #region Syslog Mode

        [Display(Name = "Local Application Logging", Description = "Local Device Application Logging\nMinimum:  No logging in main applications, minimun logging in kernel and other daemons\nDetailed: Full logging for main applications, kernel and other daemons.", Order = 140, GroupName = "Application Log Settings")]
        public string SyslogMode
        {
            get
            {
                return _endpointItem.SyslogMode;
            }
            set
            {
                _endpointItem.SyslogMode = value;
                // The notification is raised before the warning and before the send, so the grid
                // shows the new mode at once.
                OnPropertyChanged("SyslogMode");
                // The warning is shown before SendSyslogModeData; the data is sent once it is
                // closed.
                if (_endpointItem.SyslogMode == "detailed")
                {
                    RadWindow.Alert(new DialogParameters
                    {
                        Header = "Warning",
                        Content = PAConfig.Properties.Strings.EndpointPropertiesView_SyslogModeNotifyUser,
                        Owner = Application.Current.MainWindow
                    });
                }
                // Runs for every mode value, not only for detailed.
                SendSyslogModeData();
            }
        }

        #endregion

        #region Syslog Destination

        [Display(Name = "Log to Remote Destination", Description = "Log to Remote Destination IP Address, UDP port 514", Order = 141, GroupName = "Application Log Settings")]
        public string SyslogDestination
        {
            get
            {
                return _endpointItem.SyslogDestination;
            }
            set
            {
                // The destination string is stored and sent as is; this setter does not check the
                // address.
                _endpointItem.SyslogDestination = value;
                SendSyslogDestinationData();
                OnPropertyChanged("SyslogDestination");
            }
        }

        #endregion

        #region AvcReceiver
        [Display(Name = "AVC Receiver", Description = "Use device as AVC Receiver (device is IP Speaker)", Order = 128, GroupName = "Basic")]
        public bool? AvcReceiver
        {
            get
            {
                // Non-AVC devices return null, so the grid shows no value for them.
                return _endpointItem.IsAvcDevice ? (bool?)_endpointItem.AvcReceiver : null;
            }
            set
            {
                if (_endpointItem.IsAvcDevice)
                {
                    // A null from the grid becomes false, and non-AVC devices ignore the write. No
                    // PropertyChanged is raised.
                    _endpointItem.AvcReceiver = value.GetValueOrDefault();
                }
            }
        }
        #endregion

        #region repulse Fault Relay

        [Display(Name = "Pulse Fault Relay", Description = "Pulse the fault relay when a new fault arrives", Order = 129, GroupName = "Basic")]
        public bool RepulseFaultRelay
        {
            get { return _endpointItem.RepulseFaultRelay; }

            set
            {
                // Writes straight into the item with no send helper and no PropertyChanged, unlike
                // most settable properties here.
                _endpointItem.RepulseFaultRelay = value;
            }
        }
        #endregion

        #region DisplayABPairedConfig
        [Browsable(false)]
        public bool DisplayABPairedConfig
        {
            get
            {
                // Shown only for paired devices that are not IP speakers.
                return _endpointItem.IsPaired && !_endpointItem.IsIpSpeaker;
            }
        }
        #endregion

        #region DisplayABReportingConfig
        [Browsable(false)]
        public bool DisplayABReportingConfig
        {
            get
            {
                // Tests AbSystem only against null, so an empty AbSystem still shows the reporting
                // group, while SyncInputCmd and SyncInputAudio return null for it.
                return _endpointItem.AbSystem != null && _endpointItem.DeviceModel != "ESC1";
            }
        }
        #endregion

        #region IsEscEndpoint
        [Browsable(false)]
        public bool IsEscEndpoint
        {
            get
            {
                return _endpointItem.DeviceModel.Equals("ESC1");
            }
        }
        #endregion

        #region DisplayAudioDeviceMode
        [Browsable(false)]
        public bool DisplayAudioDeviceMode
        {
            get
            {
                // A prefix test, so any model beginning with CRM-V hides the audio mode, including
                // CRM-V-48 and CRM-V-96.
                return !_endpointItem.DeviceModel.StartsWith("CRM-V");
            }
        }
        #endregion

        #region Is Backup Amplifier
        [Browsable(false)]
        public bool IsBackupAmplifier
        {
            get
            {
                // Every read is logged at debug level, so bindings that read the property again
                // produce repeated log lines.
                SiAuto.Main.LogDebug("!!!! checking IsBackupAmplifier {0}", _endpointItem.IsBackupAmplifier);
                return _endpointItem.IsBackupAmplifier;
            }
        }
        #endregion

        #region Is Low cost amplifier
        [Browsable(false)]
        public bool IsLowCostEna
        {
            get
            {
                // Logs the device type next to one fixed type string, not the result of the
                // comparison below.
                SiAuto.Main.LogDebug("!!!! checking IsLowCostEna {0} {1}", _endpointItem.DeviceType, "ENA2200-AC2");
                return _endpointItem.DeviceType.Equals("ENA2200-AC2") || _endpointItem.DeviceType.Equals("ENA2400-AC2");
            }
        }
        #endregion

        #region CO1
        /// <summary>
        /// The amplifier chosen for control output 1; the setter treats null as no selection.
        /// </summary>
        private AmplifierEndpoint co1;

        [Display(Name = "Amplifier", Description = "Amplifier backed up by Control Output 1. Backup amplifier will trigger this control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.", Order = 152, GroupName = "Backup Amplifier Configuration for Control Output 1")]
        public AmplifierEndpoint CO1
        {
            get
            {
                return co1;
            }
            set
            {
                // The old value is kept so the first assignment can be told apart from later
                // changes.
                var backup = co1;
                co1 = value;
                // When nothing was selected before, the new value is already stored but everything
                // else is deferred. BackupCoNotifyUser runs on a thread-pool task with the output
                // name, the new value and the old null value. This setter then updates nothing
                // else and raises no CO1 notification.
                if (backup == null)
                {
                    System.Threading.Tasks.Task.Run(() => BackupCoNotifyUser("CO1", value, backup));
                    return;
                }
                // Clearing the selection resets the priority to 6, the lowest in the 1-6 range
                // where lower numbers win. Example: changing CO1 from an amplifier to null at
                // priority 2 makes CO1Priority call UpdateActiveAmp("gpo1", null, 6), and the line
                // below then calls it again with the same arguments. At priority 6 only the second
                // call happens.
                if (co1 == null)
                {
                    CO1Priority = 6;
                    OnPropertyChanged("CO1Priority");

                }
                // Control output 1 is keyed gpo1 in the item. TriggerFiltersOnAmplifierListsByCO
                // is then called with this output's list name, and CO1 is announced last.
                _endpointItem.UpdateActiveAmp("gpo1", value, CO1Priority);
                TriggerFiltersOnAmplifierListsByCO("AmplifierListCO1");
                OnPropertyChanged("CO1");
            }
        }

        [Display(Name = "Priority", Description = "Determines priority of which amplifier to take over in the event of multiple failures.\nRange 1-6, lower values have higher priority", Order = 153, GroupName = "Backup Amplifier Configuration for Control Output 1")]
        public int CO1Priority
        {
            get
            {
                return co1Priority;
            }
            set
            {
                // Equal values return early, so no UpdateActiveAmp call is made.
                if (co1Priority == value)
                {
                    return;
                }
                co1Priority = value;
                // Reads CO1 through the property, so the new priority is paired with the amplifier
                // currently stored. No PropertyChanged is raised here; after a reset the CO1
                // setter raises it itself.
                _endpointItem.UpdateActiveAmp("gpo1", CO1, value);
            }
        }

        /// <summary>
        /// The view source for the CO1 amplifier list.
        /// </summary>
        private CollectionViewSource amplifierListCO1;
        #endregion

        #region CO2
        private AmplifierEndpoint co2;

        [Display(Name = "Amplifier", Description = "Amplifier backed up by Control Output 2. Backup amplifier will trigger this control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.", Order = 154, GroupName = "Backup Amplifier Configuration for Control Output 2")]
        public AmplifierEndpoint CO2
        {
            get
            {
                return co2;
            }
            set
            {
                var backup = co2;
                co2 = value;
                // Same first-selection path as CO1: the rest is deferred to BackupCoNotifyUser on
                // a task, and nothing else is updated.
                if (backup == null)
                {
                    System.Threading.Tasks.Task.Run(() => BackupCoNotifyUser("CO2", value, backup));
                    return;
                }
                if (co2 == null)
                {
                    // Clearing CO2 resets its priority to 6, which itself calls UpdateActiveAmp
                    // when the priority was different.
                    CO2Priority = 6;
                    OnPropertyChanged("CO2Priority");
                }
                // Control output 2 is keyed gpo2 in the item.
                _endpointItem.UpdateActiveAmp("gpo2", value, CO2Priority);
                TriggerFiltersOnAmplifierListsByCO("AmplifierListCO2");
                OnPropertyChanged("CO2");
            }
        }

        [Display(Name = "Priority", Description = "Determines priority of which amplifier to take over in the event of multiple failures.\nRange 1-6, lower values have higher priority", Order = 155, GroupName = "Backup Amplifier Configuration for Control Output 2")]
        public int CO2Priority
        {
            get
            {
                return co2Priority;
            }
            set
            {
                // Equal values return early, so no UpdateActiveAmp call is made.
                if (co2Priority == value)
                {
                    return;
                }
                co2Priority = value;
                // Pairs the new priority with the current CO2 selection, which may be null.
                _endpointItem.UpdateActiveAmp("gpo2", CO2, value);
            }
        }

        private CollectionViewSource amplifierListCO2;
        #endregion

        #region CO3
        private AmplifierEndpoint co3;

        [Display(Name = "Amplifier", Description = "Amplifier backed up by Control Output 3. Backup amplifier will trigger this control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.", Order = 156, GroupName = "Backup Amplifier Configuration for Control Output 3")]
        public AmplifierEndpoint CO3
        {
            get
            {
                return co3;
            }
            set
            {
                var backup = co3;
                co3 = value;
                // Same first-selection path as CO1, passing CO3 as the output name.
                if (backup == null)
                {
                    System.Threading.Tasks.Task.Run(() => BackupCoNotifyUser("CO3", value, backup));
                    return;
                }
                if (co3 == null)
                {
                    CO3Priority = 6;
                    OnPropertyChanged("CO3Priority");
                }
                // Control output 3 is keyed gpo3 in the item.
                _endpointItem.UpdateActiveAmp("gpo3", value, CO3Priority);
                TriggerFiltersOnAmplifierListsByCO("AmplifierListCO3");
                OnPropertyChanged("CO3");
            }
        }

        [Display(Name = "Priority", Description = "Determines priority of which amplifier to take over in the event of multiple failures.\nRange 1-6, lower values have higher priority", Order = 157, GroupName = "Backup Amplifier Configuration for Control Output 3")]
        public int CO3Priority
        {
            get
            {
                return co3Priority;
            }
            set
            {
                if (co3Priority == value)
                {
                    return;
                }
                co3Priority = value;
                // Pairs the new priority with the current CO3 selection under gpo3.
                _endpointItem.UpdateActiveAmp("gpo3", CO3, value);
            }
        }

        private CollectionViewSource amplifierListCO3;
        #endregion

        #region CO4
        private AmplifierEndpoint co4;

        [Display(Name = "Amplifier", Description = "Amplifier backed up by Control Output 4. Backup amplifier will trigger this control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.", Order = 158, GroupName = "Backup Amplifier Configuration for Control Output 4")]
        public AmplifierEndpoint CO4
        {
            get
            {
                return co4;
            }
            set
            {
                var backup = co4;
                co4 = value;
                // Same first-selection path as CO1, passing CO4 as the output name.
                if (backup == null)
                {
                    System.Threading.Tasks.Task.Run(() => BackupCoNotifyUser("CO4", value, backup));
                    return;
                }
                if (co4 == null)
                {
                    // Resets through CO4Priority, as the other outputs do through their own
                    // priority properties.
                    CO4Priority = 6;
                    OnPropertyChanged("CO4Priority");

                }
                // Control output 4 is keyed gpo4 in the item.
                _endpointItem.UpdateActiveAmp("gpo4", value, CO4Priority);
                TriggerFiltersOnAmplifierListsByCO("AmplifierListCO4");
                OnPropertyChanged("CO4");
            }
        }

        private CollectionViewSource amplifierListCO4;

        /// <summary>
        /// Sixteen numbered amplifier slots, each starting empty.
        /// </summary>
        private AmplifierEndpoint pri1 = null;
        private AmplifierEndpoint pri2 = null;
        private AmplifierEndpoint pri3 = null;
        private AmplifierEndpoint pri4 = null;
        private AmplifierEndpoint pri5 = null;
        private AmplifierEndpoint pri6 = null;
        private AmplifierEndpoint pri7 = null;
        private AmplifierEndpoint pri8 = null;
        private AmplifierEndpoint pri9 = null;
        private AmplifierEndpoint pri10 = null;
        private AmplifierEndpoint pri11 = null;
        private AmplifierEndpoint pri12 = null;
        private AmplifierEndpoint pri13 = null;
        private AmplifierEndpoint pri14 = null;
        private AmplifierEndpoint pri15 = null;
        private AmplifierEndpoint pri16 = null;

        /// <summary>
        /// Each of the sixteen slots' control-output names starts as CO1.
        /// </summary>
        private string pri1CO = "CO1";
        private string pri2CO = "CO1";
        private string pri3CO = "CO1";
        private string pri4CO = "CO1";
        private string pri5CO = "CO1";
        private string pri6CO = "CO1";
        private string pri7CO = "CO1";
        private string pri8CO = "CO1";
        private string pri9CO = "CO1";
        private string pri10CO = "CO1";
        private string pri11CO = "CO1";
        private string pri12CO = "CO1";
        private string pri13CO = "CO1";
        private string pri14CO = "CO1";
        private string pri15CO = "CO1";
        private string pri16CO = "CO1";

        /// <summary>
        /// Sixteen view sources, one per numbered slot, for the control-output lists.
        /// </summary>
        private CollectionViewSource ctrlOutputListPRI1;
        private CollectionViewSource ctrlOutputListPRI2;
        private CollectionViewSource ctrlOutputListPRI3;
        private CollectionViewSource ctrlOutputListPRI4;
        private CollectionViewSource ctrlOutputListPRI5;
        private CollectionViewSource ctrlOutputListPRI6;
        private CollectionViewSource ctrlOutputListPRI7;
        private CollectionViewSource ctrlOutputListPRI8;
        private CollectionViewSource ctrlOutputListPRI9;
        private CollectionViewSource ctrlOutputListPRI10;
        private CollectionViewSource ctrlOutputListPRI11;
        private CollectionViewSource ctrlOutputListPRI12;
        private CollectionViewSource ctrlOutputListPRI13;
        private CollectionViewSource ctrlOutputListPRI14;
        private CollectionViewSource ctrlOutputListPRI15;
        private CollectionViewSource ctrlOutputListPRI16;

        /// <summary>
        /// Priorities for six outputs start at 6, the same value a cleared CO selection resets to,
        /// and the lowest in the 1-6 range.
        /// </summary>
        private int co1Priority = 6;
        private int co2Priority = 6;
        private int co3Priority = 6;
        private int co4Priority = 6;
        private int co5Priority = 6;
        private int co6Priority = 6;

        /// <summary>
        /// Sixteen view sources, one per numbered slot, for the amplifier lists.
        /// </summary>
        private CollectionViewSource amplifierListPRI1;
        private CollectionViewSource amplifierListPRI2;
        private CollectionViewSource amplifierListPRI3;
        private CollectionViewSource amplifierListPRI4;
        private CollectionViewSource amplifierListPRI5;
        private CollectionViewSource amplifierListPRI6;
        private CollectionViewSource amplifierListPRI7;
        private CollectionViewSource amplifierListPRI8;
        private CollectionViewSource amplifierListPRI9;
        private CollectionViewSource amplifierListPRI10;
        private CollectionViewSource amplifierListPRI11;
        private CollectionViewSource amplifierListPRI12;
        private CollectionViewSource amplifierListPRI13;
        private CollectionViewSource amplifierListPRI14;
        private CollectionViewSource amplifierListPRI15;
        private CollectionViewSource amplifierListPRI16;

        /// <summary>
        /// Selections for outputs 5 and 6 start empty, matching the null default of co1–co4.
        /// </summary>
        private AmplifierEndpoint co5 = null;
        private AmplifierEndpoint co6 = null;

        /// <summary>
        /// View sources for the output 5 and 6 amplifier lists, parallel to amplifierListCO1–CO4.
        /// </summary>
        private CollectionViewSource amplifierListCO5;
        private CollectionViewSource amplifierListCO6;

        #endregion

        #endregion

        #endregion
    }
}
