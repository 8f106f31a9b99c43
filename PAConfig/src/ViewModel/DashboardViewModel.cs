/*
 * Keeps the live view of one or two public-address controllers, labelled A and B: it opens a
 * ZapMonitoringClient per controller address, turns their XML notifications into ActiveCall and
 * ErrorMessage entries, and ends or clears entries by moving them into the Deleted lists, which
 * write each addition to the log database. Data arrives through the MVVM Light Messenger:
 * controller addresses, project path, zones and audio sources are requested in the constructor and
 * answered through callbacks or tokens. Notifications follow a fixed path: client event, static
 * forwarder, Messenger, UI thread, segment splitter, then routing by subscription ref to the call
 * or fault parser. Routing works only after NotifyRefs has stored the refs, and persistence only
 * after the project path has opened the repository. Desktop alerts, acknowledge and clear commands
 * and spreadsheet export work on these same collections.
 */
using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PAConfig.Controls;
using PAConfig.Helpers;
using PAConfig.Properties;
using PAConfigData;
using PAConfigData.Enums;
using PAConfigData.LogEntities;
using PAConfigModel.Models;
using PACommon;
using Gurock.SmartInspect;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Xml;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Animation;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using Telerik.Windows.Documents.Spreadsheet.Model;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// Instances register with the default Messenger in the constructor and must be released
    /// through Cleanup, which unregisters them, detaches the collection handlers and disposes the
    /// clients and the log repository.
    /// </summary>
    public class DashboardViewModel : ViewModelBase
    {

        private static readonly ManualResetEvent receiveDoneA = new ManualResetEvent(false);
        private static readonly ManualResetEvent receiveDoneB = new ManualResetEvent(false);

        /// <summary>
        /// Column positions for the call log sheet: column 0 holds the SystemId and these run from
        /// 1 to 8 in the order the headers are written.
        /// </summary>
        private static readonly int IndexColumnCallId = 1;
        private static readonly int IndexColumnInitiator = 2;
        private static readonly int IndexColumnSource = 3;
        private static readonly int IndexColumnPriority = 4;
        private static readonly int IndexColumnCallType = 5;
        private static readonly int IndexColumnCallState = 6;
        private static readonly int IndexColumnStartTime = 7;
        private static readonly int IndexColumnDestinationList = 8;
        /// <summary>
        /// Column positions for the fault log sheet, running from 1 to 10; they overlap the call
        /// columns in number but are only used on a separate workbook.
        /// </summary>
        private static readonly int IndexColumnFaultId = 1;
        private static readonly int IndexColumnErrorType = 2;
        private static readonly int IndexColumnAffects = 3;
        private static readonly int IndexColumnSourceEndpoint = 4;
        private static readonly int IndexColumnSourceState = 5;
        private static readonly int IndexColumnLevel = 6;
        private static readonly int IndexColumnCustomText = 7;
        private static readonly int IndexColumnAckState = 8;
        private static readonly int IndexColumnTimeStamp = 9;
        private static readonly int IndexColumnAckTimeStamp = 10;
        /// <summary>
        /// Header row; data rows start at IndexRowItemStart + 1, and the date formats cover rows
        /// IndexRowItemStart through IndexRowItemStart + item count.
        /// </summary>
        private static readonly int IndexRowItemStart = 0;

        /// <summary>
        /// One monitoring client per controller, created in Connect once its address is known and
        /// then kept; Cleanup disposes both.
        /// </summary>
        private ZapMonitoringClient _zapClientA;
        private ZapMonitoringClient _zapClientB; 

        private bool _connected;
        /// <summary>
        /// Set by a user-requested disconnect so ShowDisconnectedDialog opens no dialog;
        /// Connect(true) clears it again after its attempt.
        /// </summary>
        private bool _manualDisconnect;
        private string selectedExportFormat;
        private const int ReceiveThreadInterval = 10;
        /// <summary>
        /// Subscription refs reported through NotifyRefs for controller A's calls, faults and
        /// warnings; HandleNotification compares each notification's ref with these six fields to
        /// choose the parser and the controller letter.
        /// </summary>
        private string _activeCallRefA;
        private string _faultRefA;
        private string _warningRefA;
        private string _activeCallRefB;
        private string _faultRefB;
        private string _warningRefB;
        /// <summary>
        /// Scratch slot that GetZapRequestCallback fills and that the parsers read right after the
        /// Messenger send asking for a display name.
        /// </summary>
        private string _zapResponse;

        /// <summary>
        /// Zones received over the Messenger; ParseFault maps affected usernames through this list
        /// alone, while calls use the merged list from getMergedZoneList.
        /// </summary>
        private ZoneList _zoneList;     
        /// <summary>
        /// Used only as a holder: its Source is a Dictionary from extra usernames to display names,
        /// built in OnReceiveAudioSourcesList.
        /// </summary>
        private CollectionViewSource _alsoInclude; 
        /// <summary>
        /// Scratch slot that RequestModelCallBack fills with the model string of the endpoint last
        /// asked for.
        /// </summary>
        private string receivedFromRequest;
        private RadDesktopAlertManager _alertManager;
        private string _projectPath;
        /// <summary>
        /// Opened in SetupCallLogs once the project path arrives; both Deleted-list handlers and
        /// the clear-logs confirmation write through it.
        /// </summary>
        private LogDbRepository _logDbRepository;
        private bool _autoConnect;
        private string _ipAddressA;
        private string _ipAddressB;
        
        #region commands

        private RelayCommand<bool> _connectCmd;
        private RelayCommand _acknowledgeAllCommand;
        private RelayCommand<ErrorMessage> _faultActionCommand;
        private RelayCommand<string> _exportCommand;
        private RelayCommand _clearAllLogsCommand;
                

        #endregion


        /// <summary>
        /// Each Messenger handler is registered before the matching request is sent, so a recipient
        /// that answers during Send is already heard.
        /// </summary>
        public DashboardViewModel()
        {
            // Alerts stack from the top-left corner and fade in and out at double speed;
            // FaultList_CollectionChanged and ParseFault show and restyle alerts through this one
            // manager.
            _alertManager = new RadDesktopAlertManager(AlertScreenPosition.TopLeft, 5)
            {
                HideAnimation = new FadeAnimation {Direction = AnimationDirection.Out, SpeedRatio = 2},
                ShowAnimation = new FadeAnimation {Direction = AnimationDirection.In, SpeedRatio = 2},
                AlertsReorderAnimationDuration = 200
            };
           
            // Every subscription marshals onto the UI thread because its handler changes bound
            // collections or desktop alerts.
            Messenger.Default.Register<string>(this, "ReceivedZapNotify", (action => { DispatcherHelper.CheckBeginInvokeOnUI(() => { OnReceiveZapNotify(action); }); }));
            Messenger.Default.Register<ZoneList>(this, "zoneList", (action => { DispatcherHelper.CheckBeginInvokeOnUI(() => { OnReceiveZoneList(action); }); }));
            Messenger.Default.Register<List<AudioSource>>(this, "audioSourceList", (action => { DispatcherHelper.CheckBeginInvokeOnUI(() => { OnReceiveAudioSourcesList(action); }); }));
            // The call and fault handlers map usernames through these lists: ask for them (zones
            // first, the audio source handler reads them).
            Messenger.Default.Send(ViewModelMessage.GetZoneList);
            Messenger.Default.Send(ViewModelMessage.GetAudioSourceList);

            // The Deleted lists get no CollectionChanged handler here; SetupCallLogs attaches them
            // after loading history, so rows read from the database are not written back as new
            // rows.
            CallList = new ObservableCollection<ActiveCall>();
            CallList.CollectionChanged += CallList_CollectionChanged;
            DeletedCallList = new ObservableCollection<ActiveCall>();     
            
            FaultList = new ObservableCollection<ErrorMessage>();
            FaultList.CollectionChanged += FaultList_CollectionChanged;     // work for individual fault
            DeletedFaultList = new ObservableCollection<ErrorMessage>();

            // A null setting falls back to Xlsx; ExecuteExportCommand does nothing when FileHelper
            // returns no provider for the chosen name.
            SelectedExportFormat = Settings.Default.DefaultLogExportFormat ?? "Xlsx";
            // Only the field is set, not the AutoConnect property, so no connection starts until
            // GetControllerIPCallback has supplied the addresses.
            _autoConnect = Settings.Default.AutoConnectMonitoring;

            Messenger.Default.Register<Dictionary<string, string>>(this, "currentProjectInfo", (action) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    OnreceiveSystemInfo(action);
                });
            });

            // OnreceiveSystemInfo takes the answer once and opens the log database from it.
            Messenger.Default.Send(ViewModelMessage.GetProjectInfo);

            Messenger.Default.Register<string>(this, "SetNewDefaultSetting", (setting) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    OnReceiveNewDefaultSetting(setting);
                });
            });

            // GetControllerIPCallback stores the addresses and, when AutoConnect is on, starts the
            // connection through ConnectCommand.
            var action = new NotificationMessageAction<string>("RequestControllerIP", GetControllerIPCallback);
            //Log Here
            SiAuto.Main.LogDebug("Requesting Controller IP");
            Messenger.Default.Send(action);
        }
        

        /// <summary>
        /// Alerts are closed first, then Messenger tokens and collection handlers are released;
        /// NotifyReceived is detached before each DisconnectMonitoring so nothing raised during the
        /// disconnect is forwarded.
        /// </summary>
        public override void Cleanup()
        {
            _alertManager.CloseAllAlerts(true);
            
            Messenger.Default.Unregister<string>(this, "ReceivedZapNotify");
            Messenger.Default.Unregister<ZoneList>(this, "zoneList");
            Messenger.Default.Unregister<Dictionary<string, string>>(this, "currentProjectInfo");
            Messenger.Default.Unregister<string>(this, "SetNewDefaultSetting");

            CallList.CollectionChanged -= CallList_CollectionChanged;
            DeletedCallList.CollectionChanged -= DeletedCallList_CollectionChanged;
            DeletedFaultList.CollectionChanged -= DeletedFaultList_CollectionChanged;  
            FaultList.CollectionChanged -= FaultList_CollectionChanged;

            _logDbRepository?.Dispose();

            if (_zapClientA != null) _zapClientA.NotifyReceived -= _zapNotifyReceived;
            _zapClientA?.DisconnectMonitoring();
            _zapClientA?.Dispose();

            if (_zapClientB != null) _zapClientB.NotifyReceived -= _zapNotifyReceived;
            _zapClientB?.DisconnectMonitoring();
            _zapClientB?.Dispose();

            receiveDoneA.Dispose();
            receiveDoneB.Dispose();

            base.Cleanup();
        }

        
        #region public properties

        /// <summary>
        /// Changing the value connects or disconnects at once through Connect; assigning the value
        /// it already holds does nothing.
        /// </summary>
        public bool AutoConnect
        {
            get { return _autoConnect; }
            set
            {
                if (value == _autoConnect)
                    return;

                _autoConnect = value;
                Connect(_autoConnect);
                RaisePropertyChanged("AutoConnect");
            }
        }

        /// <summary> 
        /// Connected status = At least one controller is connected
        /// </summary>
        public bool ConnectedStatus
        {
            get { return _connected; }
            // Raises all three status names because A and B are read straight from the clients,
            // and tells the verifier through its token whether any controller is reachable; it
            // does this even when the value is unchanged.
            private set
            {
                _connected = value;
                RaisePropertyChanged(() => ConnectedStatus);
                RaisePropertyChanged(() => ConnectedStatusA);
                RaisePropertyChanged(() => ConnectedStatusB);

                if (_connected)
                {
                    Messenger.Default.Send(ViewModelMessage.ConnectedToController, MessengerTokens.Verifier);
                }
                else
                {
                    Messenger.Default.Send(ViewModelMessage.DisconnectedFromController, MessengerTokens.Verifier);
                }
            }
        }
        public string IpAddressA
        {
            get { return _ipAddressA; }
            private set
            {
                _ipAddressA = value;
                RaisePropertyChanged("IpAddressA");
            }
        }
        public string IpAddressB
        {
            get { return _ipAddressB; }
            private set
            {
                _ipAddressB = value;
                RaisePropertyChanged("IpAddressB");
            }
        }
        /// <summary>
        /// Read live from each client; the UI only sees a change when something raises these names,
        /// as the ConnectedStatus setter and the disconnect handlers do.
        /// </summary>
        public bool ConnectedStatusA { get { return _zapClientA?.IsMonitoringConnected ?? false; } }
        public bool ConnectedStatusB { get { return _zapClientB?.IsMonitoringConnected ?? false; } }
        public ObservableCollection<ActiveCall> CallList { get; set; }
        public ObservableCollection<ActiveCall> DeletedCallList { get; set; }
        /// <summary>
        /// CallList_CollectionChanged raises this name on every change of CallList.
        /// </summary>
        public int ActiveCallCount { get { return CallList.Count; } }
        public ObservableCollection<ErrorMessage> FaultList { get; set; }
        public ObservableCollection<ErrorMessage> DeletedFaultList { get; set; }
        /// <summary>
        /// Both counts rescan FaultList on each read; FaultList_CollectionChanged raises their
        /// names.
        /// </summary>
        public int FaultCount { get { return FaultList.Count(fault => fault.ErrorMessageType == ErrorType.Fault); } }
        public int WarningCount { get { return FaultList.Count(fault => fault.ErrorMessageType == ErrorType.Warning); } }
        public IEnumerable<string> ExportFormats => FileHelper.ExportFormats; 
        public string SelectedExportFormat
        {
            get { return selectedExportFormat; }
            set
            {
                if (selectedExportFormat != value)
                {
                    selectedExportFormat = value;
                    RaisePropertyChanged(() => SelectedExportFormat);
                }
            }
        }

        #endregion

        #region commands
        public RelayCommand<bool> ConnectCommand
        {
            get
            {
                // The bool parameter is the toggle state: true connects and subscribes, false
                // disconnects and clears the live lists.
                return _connectCmd ?? (_connectCmd = new RelayCommand<bool>(
                    action => Connect(action),
                    action => CanConnect(action)));
            }
        }
        /// <summary>
        /// The toggle is always enabled.
        /// </summary>
        private bool CanConnect(bool isChecked)
        {
            return true;
        }

        public RelayCommand AcknewledgeAllCommand
        {
            get
            {
                // Enabled state comes from CanExecuteAcknewledgeAllCommand, which needs a
                // connection and at least one unacknowledged entry.
                return _acknowledgeAllCommand ?? (_acknowledgeAllCommand = new RelayCommand(
                           ExecuteAcknewledgeAllCommand, CanExecuteAcknewledgeAllCommand));
            }
        }

        public RelayCommand<ErrorMessage> FaultActionCommand
        {
            get
            {
                // The parameter is the list entry whose action button was pressed; only faults
                // enable it.
                return _faultActionCommand ?? (_faultActionCommand = new RelayCommand<ErrorMessage>(
                           ExecuteFaultActionCommand, CanExecuteFaultActionCommand));
            }
        }

        /// <summary>
        /// The parameter selects the sheet: CallLog or FaultLog, as matched in CreateWorkbook.
        /// </summary>
        public RelayCommand<string> ExportCommand => _exportCommand ?? (_exportCommand = new RelayCommand<string>(ExecuteExportCommand));

        public RelayCommand ClearAllLogsCommand => _clearAllLogsCommand ?? (_clearAllLogsCommand = new RelayCommand(ExecuteClearAllLogsCommand));

        #endregion

        #region private methods

        /// <summary>
        /// Settings give the ping options as one tuple: PingFrequency is multiplied by 1000, so a
        /// setting of 5 becomes 5000, while timeout and retries pass through unchanged.
        /// </summary>
        private void Connect(bool isChecked)
        {
            // Get params from settings
            var pingInterval = Settings.Default.PingFrequency * 1000;
            var receiveInterval = ReceiveThreadInterval;
            var pingOptions = (pingInterval, Settings.Default.PingTimeout, Settings.Default.PingRetries);

            // create new instances with given ip address if they haven't been created yet
            if (!string.IsNullOrEmpty(IpAddressA) && _zapClientA == null)
            {
                _zapClientA = new ZapMonitoringClient(IpAddressA, 50004, pingOptions, receiveInterval);
            }
            if (!string.IsNullOrEmpty(IpAddressB) && _zapClientB == null)
            {
                _zapClientB = new ZapMonitoringClient(IpAddressB, 50004, pingOptions, receiveInterval);
            }

            // Handlers are attached before connecting so refs and notifications sent while the
            // connection opens are caught.
            if (isChecked)
            {
                Messenger.Default.Send(ViewModelMessage.ResetLoggingEvents);
                Messenger.Default.Send(ViewModelMessage.Verify);

                if (_zapClientA != null)
                {
                    _zapClientA.NotifyDisconnected += _zapClientA_NotifyDisconnected;
                    _zapClientA.NotifyRefs += HandleZapClientA_NotifyRefs;
                    _zapClientA.NotifyReceived += _zapNotifyReceived;
                }

                if (_zapClientB != null)
                {
                    _zapClientB.NotifyDisconnected += _zapClientB_NotifyDisconnected;
                    _zapClientB.NotifyRefs += HandleZapClientB_NotifyRefs;
                    _zapClientB.NotifyReceived += _zapNotifyReceived;
                }
                // B is tried even when A failed, so one controller refusing does not block the
                // other.
                var statusA = ConnectClient(_zapClientA);
                var statusB = ConnectClient(_zapClientB);    //else you cant connect to B if A send error (disabled subsystem via TRA)
                
                // Without a B client the status depends on A alone.
                if (_zapClientB != null)
                {
                    // With two controllers, the status is true if at least one connected.
                    ConnectedStatus = statusA || statusB;
                }
                else
                {
                    ConnectedStatus = statusA;
                }
                // Cleared after the attempt so a later unexpected drop opens the lost-connection
                // dialog.
                _manualDisconnect = false;
            }
            else
            {
                // Set before disconnecting so the disconnect events this causes do not open the
                // dialog.
                _manualDisconnect = true;
                if (_zapClientA != null) _zapClientA.NotifyReceived -= _zapNotifyReceived;
                _zapClientA?.DisconnectMonitoring();
                if (_zapClientB != null) _zapClientB.NotifyReceived -= _zapNotifyReceived;
                _zapClientB?.DisconnectMonitoring();

                ConnectedStatus = false;
                // Clear raises Reset: FaultList_CollectionChanged closes every alert, and nothing
                // moves to the Deleted lists, so nothing is logged.
                CallList.Clear();
                FaultList.Clear();
            }
        }

        private bool ConnectClient(ZapMonitoringClient client)
        {
            // if client is not set return false, if already connected return true
            if (client == null) return false;
            // Skipping a client that is already connected keeps a second Connect(true) from
            // reconnecting it.
            if (client.IsMonitoringConnected) return true;
            return client.ConnectMonitoring();
        }

        /// <summary>
        /// Stores A's three refs and detaches itself, so only the first report after subscribing
        /// counts; LostConnectionDialog_Closed reattaches it on reconnect, letting fresh refs
        /// replace the old ones.
        /// </summary>
        private void HandleZapClientA_NotifyRefs(object sender, (string activeCallRef, string faultRef, string warningRef) e)
        {
            _activeCallRefA = e.activeCallRef;
            _faultRefA = e.faultRef;
            _warningRefA = e.warningRef;
            _zapClientA.NotifyRefs -= HandleZapClientA_NotifyRefs;
        }

        /// <summary>
        /// Same as the A handler, for controller B's refs.
        /// </summary>
        private void HandleZapClientB_NotifyRefs(object sender, (string activeCallRef, string faultRef, string warningRef) e)
        {
            _activeCallRefB = e.activeCallRef;
            _faultRefB = e.faultRef;
            _warningRefB = e.warningRef;
            _zapClientB.NotifyRefs -= HandleZapClientB_NotifyRefs;
        }

        /// <summary>
        /// Loads the stored history into the Deleted lists and then attaches their handlers, so
        /// from here on every new addition to them is written to the database.
        /// </summary>
        private void SetupCallLogs(string logFilePath)
        {
            _logDbRepository = new LogDbRepository(logFilePath);

            // populate call history list from db
            var callLogs = _logDbRepository.GetAllCallLogs();
            if (callLogs.Any())
            {
                // Detached while loading so history read from the database is not saved back as
                // new rows.
                DeletedCallList.CollectionChanged -= DeletedCallList_CollectionChanged;
                foreach (var callLog in callLogs)
                    DeletedCallList.Add(new ActiveCall(callLog.SystemId)
                    {
                        CallId = callLog.CallId,
                        Initiator = callLog.Initiator,
                        Source = callLog.Source,
                        Priority = callLog.Priority,
                        CallType = ParseCallType(callLog.CallType),
                        CallState = ParseCallState(callLog.CallState),
                        Message = callLog.Message,
                        StartTime = FromUnixEpoch(callLog.StartTime),
                        // assume db entry no longer in call so use all destinations as history
                        Destinations = new ObservableCollection<string>(callLog.DestinationList.Split(',').ToList())
                    });
            }
            // populate fault history list from db
            var faultLogs = _logDbRepository.GetAllFaultLogs();
            if (faultLogs.Any())
            {
                DeletedFaultList.CollectionChanged -= DeletedFaultList_CollectionChanged;
                foreach (var faultLog in faultLogs)
                    DeletedFaultList.Add(new ErrorMessage(faultLog.SystemId)
                    {
                        FaultId = faultLog.FaultId,
                        ErrorMessageType = (ErrorType)Enum.Parse(typeof(ErrorType), faultLog.ErrorType, true),
                        Affected = faultLog.AffectedList.Split(',').ToList(),
                        Message = faultLog.Message,
                        SourceEndpoint = faultLog.SourceEndpoint,
                        SourceState = CommonFunctions.FirstLetterToUpperCase(faultLog.SourceState),
                        Level = ParseFaultLevel(faultLog.Level),
                        CustomText = faultLog.CustomText,
                        AckState = CommonFunctions.FirstLetterToUpperCase(faultLog.AckState),
                        TimeStamp = FromUnixEpoch(faultLog.TimeStamp),
                        AckTimeStamp = FromUnixEpoch(faultLog.AckTimeStamp)
                    });
            }

            // restart collection changed handler
            DeletedCallList.CollectionChanged += DeletedCallList_CollectionChanged;
            DeletedFaultList.CollectionChanged += DeletedFaultList_CollectionChanged;
        }

        /// <summary>
        /// Maps protocol tokens to display text, for example live_speech becomes Live Speech; any
        /// other text, including text already mapped, is returned unchanged, which lets
        /// DeletedCallList_CollectionChanged run it over display values.
        /// </summary>
        private string ParseCallType(string callType)
        {
            switch (callType)
            {
                case "alarm":
                    return "Alarm";
                case "live_speech":
                    return "Live Speech";
                case "message":
                    return "Message";
                case "program":
                    return "Program";
                case "recall":
                    return "Recall";
                default:
                    return callType;
            }
        }

        /// <summary>
        /// Same pattern for call states: in_call becomes In Call and call_ended becomes Call Ended;
        /// unknown text passes through.
        /// </summary>
        private string ParseCallState(string callState)
        {
            switch (callState)
            {
                case "call_ended":
                    return "Call Ended";
                case "in_call":
                    return "In Call";
                case "queued":
                    return "Queued";
                default:
                    return callState;
            }
        }

        /// <summary>
        /// Level tokens to display text: crit becomes Critical and err becomes Error; any other
        /// level comes back as given.
        /// </summary>
        private string ParseFaultLevel(string level)
        {
            switch (level)
            {
                case "alert":
                    return "Alert";
                case "crit":
                    return "Critical";
                case "emerg":
                    return "Emergency";
                case "err":
                    return "Error";
                case "warning":
                    return "Warning";
                default:
                    return level;
            }
        }

        /// <summary>
        /// This method gets called when the disconnected event is thrown by the client.
        /// It'll remove the current handler and show the dialog responsible to reconnect asking to the user
        /// </summary>
        private void _zapClientA_NotifyDisconnected(object sender, EventArgs e)
        {
            // Refreshes A's status, detaches so one drop yields one dialog, and posts the dialog
            // to the UI thread; ConnectedStatus itself is left unchanged.
            RaisePropertyChanged(() => ConnectedStatusA);
            _zapClientA.NotifyDisconnected -= _zapClientA_NotifyDisconnected;
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ShowDisconnectedDialog(((ZapMonitoringClient)sender).IpAddress.ToString(), "A");
            });
        }
        private void _zapClientB_NotifyDisconnected(object sender, EventArgs e)
        {
            // Same as the A handler, for controller B.
            RaisePropertyChanged(() => ConnectedStatusB);
            _zapClientB.NotifyDisconnected -= _zapClientB_NotifyDisconnected;
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ShowDisconnectedDialog(((ZapMonitoringClient)sender).IpAddress.ToString(), "B");
            });
        }

        private void ShowDisconnectedDialog(string ipAddress, string controller)
        {
            // Log Here
            SiAuto.Main.LogWarning("Disconnected from Controller " + controller  + ": " + ipAddress);
            // Don't want to show boxes in cases where the disconnection is 'okay' or expected.
            // This gives a fallback case for things that were unexpected.
            if (!_manualDisconnect)
            {
                // ShowDialog blocks until the dialog closes; LostConnectionDialog_Closed reads the
                // answer from its prompt result.
                var lostConnectionDialog = new LostConnectionDialog(controller, ipAddress);
                lostConnectionDialog.Closed += LostConnectionDialog_Closed; 
                lostConnectionDialog.ShowDialog();
            }
        }

        private void LostConnectionDialog_Closed(object sender, WindowClosedEventArgs e)
        {
            // Expects the prompt result as a boolean, a bar and the controller letter, such as
            // True|A; a missing result stops here, while text without a bar or with a non-boolean
            // first part makes the indexing or bool.Parse throw.
            if (e?.DialogResult != true) return;
            if (string.IsNullOrEmpty(e.PromptResult)) return;

            var response = e.PromptResult.Split('|');
            if (bool.Parse(response[0]))
            {
                if (response[1] == "A")
                {
                    // Reattaches the handlers the drop removed; NotifyReceived is removed first so
                    // it ends up attached exactly once, since removing a handler that is not
                    // attached does nothing.
                    _zapClientA.NotifyDisconnected += _zapClientA_NotifyDisconnected;
                    _zapClientA.NotifyRefs += HandleZapClientA_NotifyRefs;
                    _zapClientA.NotifyReceived -= _zapNotifyReceived;
                    _zapClientA.NotifyReceived += _zapNotifyReceived;
                    // The connect result is not kept; ConnectedStatusA reads the client again when
                    // its name is raised.
                    ConnectClient(_zapClientA);
                    RaisePropertyChanged("ConnectedStatusA");
                }
                if (response[1] == "B")
                {
                    _zapClientB.NotifyDisconnected += _zapClientB_NotifyDisconnected;
                    _zapClientB.NotifyRefs += HandleZapClientB_NotifyRefs;
                    _zapClientB.NotifyReceived -= _zapNotifyReceived;
                    _zapClientB.NotifyReceived += _zapNotifyReceived;
                    ConnectClient(_zapClientB);
                    RaisePropertyChanged("ConnectedStatusB");
                }
            }
        }

        /// <summary>
        /// Forwards complete notifications received from a controller to the UI thread
        /// </summary>
        private static void _zapNotifyReceived(object sender, ZapNotify e)
        {
            // Static, so both clients share it; the Messenger token delivers the text to
            // OnReceiveZapNotify on the UI thread.
            var notify = e.MessageString;
            // Text that does not end with the form-feed and newline terminator is dropped, so only
            // batches of whole segments are forwarded.
            if (!notify.EndsWith("\f\n")) return;
            
            Messenger.Default.Send(notify, "ReceivedZapNotify");
        }
        /// <summary>
        /// Expects first|second for two controllers; any other number of parts sets only A from the
        /// first part, so a reply without a bar leaves B empty and no B client is made.
        /// </summary>
        private void GetControllerIPCallback(string response)
        {
            var line = response.Split('|');
            if (line.Length == 2)
            {
                IpAddressA = line[0];
                IpAddressB = line[1];
            }
            else
            {
                IpAddressA = line[0];
            }

            // Goes through the command so auto-connect follows the same path as the toggle.
            if (_autoConnect)
                ConnectCommand.Execute(_autoConnect);
        }

        private void ExecuteAcknewledgeAllCommand()
        {
            // An empty id is sent to each client that exists.
            _zapClientA?.SendAcknowledge("");
            _zapClientB?.SendAcknowledge("");
        }

        private bool CanExecuteAcknewledgeAllCommand()
        {
            // Warnings count too: any entry still New, with a live connection, enables the
            // command.
            var count = FaultList.Count(x => x.AckState == "New");
            return ConnectedStatus && count > 0;
        }

        /// <summary>
        /// AckState picks the step: New sends an acknowledge, Acknowledged sends a clear, and any
        /// other state does nothing; SystemId picks which client receives it.
        /// </summary>
        private void ExecuteFaultActionCommand(ErrorMessage errorMessage)
        {
            if (errorMessage == null)
                return;

            switch (errorMessage.AckState)
            {
                case "New":
                {
                    if (errorMessage.SystemId == "A")
                    {
                        _zapClientA.SendAcknowledge(errorMessage.FaultId);
                    }
                    if (errorMessage.SystemId == "B")
                    {
                        _zapClientB.SendAcknowledge(errorMessage.FaultId);
                    }
                }
                    break;
                case "Acknowledged":
                {
                    if (errorMessage.SystemId == "A")
                    {
                        _zapClientA.SendClear(errorMessage.FaultId);
                    }
                    if (errorMessage.SystemId == "B")
                    {
                        _zapClientB.SendClear(errorMessage.FaultId);
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Only faults get an action; warnings and a null entry disable it.
        /// </summary>
        private bool CanExecuteFaultActionCommand(ErrorMessage errorMessage)
        {
            if (errorMessage == null)
                return false;

            return errorMessage.ErrorMessageType == ErrorType.Fault;
        }

        private void ExecuteExportCommand(string parameter)
        {
            // No provider for the chosen format means no dialog and no file.
            var provider = FileHelper.GetFormatProvider(selectedExportFormat);
            if (provider == null)
                return;

            // For a provider whose first extension is .xlsx and the format Xlsx, the filter reads
            // Xlsx files|*.xlsx|All files (*.*)|*.*.
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter =
                    $"{selectedExportFormat} files|*{provider.SupportedExtensions.First()}|All files (*.*)|*.*"
            };
            var dialogResult = saveFileDialog.ShowDialog();
            if (dialogResult == true)
            {
                // The workbook is built only after a file is chosen and is written straight into
                // the opened stream, which the using block closes.
                using (var stream = saveFileDialog.OpenFile())
                {
                    var workbook = CreateWorkbook(parameter);
                    provider.Export(workbook, stream);
                }
            }
        }

        private void ExecuteClearAllLogsCommand()
        {
            // Only asks for confirmation; the deletion happens in OnClearLogsConfirmClosed.
            var parameters = new DialogParameters
            {
                Owner = Application.Current.MainWindow,
                Content = "This will delete all 'Audio Activity' and 'Fault and Warning' Logs.\nAre you sure?",
                Closed = OnClearLogsConfirmClosed
            };
            RadWindow.Confirm(parameters);
        }

        private void OnClearLogsConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // Each in-memory list is cleared only when the repository reports the same number of
            // removed rows as the list holds, so a mismatch leaves that list showing its entries;
            // Clear raises Reset, which the Deleted-list handlers ignore.
            if (e.DialogResult == true)
            {
                // clear call logs
                if (_logDbRepository.ClearCallLog() == DeletedCallList.Count)
                    DeletedCallList.Clear();

                // clear fault logs
                if (_logDbRepository.ClearFaultLog() == DeletedFaultList.Count)
                    DeletedFaultList.Clear();

                // One save follows both clears.
                _logDbRepository.SaveAll();
            }
        }

        /// <summary>
        /// Receiving the default change event from setting view model, single point of entry for default change
        /// </summary>
        private void OnReceiveNewDefaultSetting(string setting)
        {
            // Only the export-format setting is handled; other names are ignored.
            if (setting.Equals("DefaultLogExportFormat"))
            {
                SelectedExportFormat = Settings.Default.DefaultLogExportFormat;
            }
        }

        /// <summary>
        /// Any parameter other than CallLog or FaultLog returns the fresh Workbook made first.
        /// </summary>
        private Workbook CreateWorkbook(string parameter)
        {
            var workbook = new Workbook();

            if (parameter.Equals("CallLog"))
            {
                workbook = CreateCallLogWorkbook();
            }
            else if (parameter.Equals("FaultLog"))
            {
                workbook = CreateFaultLogWorkbook();
            }

            return workbook;
        }

        private Workbook CreateCallLogWorkbook()
        {
            var workbook = new Workbook();
            workbook.Sheets.Add(SheetType.Worksheet);

            var worksheet = workbook.ActiveWorksheet;

            // Sets the header row and the date format for the start-time column before the rows
            // are filled.
            PrepareCallLogDocument(worksheet, DeletedCallList.Count);

            var countItems = IndexRowItemStart + 1;
            // Reverse writes the list from its last entry to its first; endings during a session
            // are inserted at the front, so the earliest of those ends up nearest the header.
            foreach (var item in DeletedCallList.Reverse())
            {
                worksheet.Cells[countItems, 0].SetValue(item.SystemId);
                worksheet.Cells[countItems, IndexColumnCallId].SetValue(item.CallId);
                // Replace removes every double dash, so a -- placeholder exports as an empty cell.
                worksheet.Cells[countItems, IndexColumnInitiator].SetValue(item.Initiator.Replace("--", ""));
                worksheet.Cells[countItems, IndexColumnSource].SetValue(item.Source.Replace("--", ""));
                worksheet.Cells[countItems, IndexColumnPriority].SetValue(item.Priority);
                worksheet.Cells[countItems, IndexColumnCallType].SetValue(item.CallType.Replace("--", ""));
                worksheet.Cells[countItems, IndexColumnCallState].SetValue(item.CallState.Replace("--", ""));
                worksheet.Cells[countItems, IndexColumnStartTime].SetValue(item.StartTime.Value);
                worksheet.Cells[countItems, IndexColumnDestinationList].SetValue(item.DestinationList);

                countItems++;
            }

            // Column 0 gets a fixed width; every other column is widened to fit its values.
            worksheet.Columns[0].SetWidth(new ColumnWidth(100, true));
            worksheet.Columns[IndexColumnCallId].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnInitiator].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnSource].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnPriority].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnCallType].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnCallState].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnStartTime].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnDestinationList].ExpandToFitNumberValuesWidth();

            return workbook;
        }

        private void PrepareCallLogDocument(Worksheet worksheet, int itemsCount)
        {
            // With 3 items lastRowIndex is 3, so the format covers rows 0 to 3: the header and
            // three data rows.
            var lastRowIndex = IndexRowItemStart + itemsCount;
            worksheet.Cells[IndexRowItemStart, 0].SetValue("System Id");
            worksheet.Cells[IndexRowItemStart, IndexColumnCallId].SetValue("Call Id");
            worksheet.Cells[IndexRowItemStart, IndexColumnInitiator].SetValue("Initiator");
            worksheet.Cells[IndexRowItemStart, IndexColumnSource].SetValue("Source");
            worksheet.Cells[IndexRowItemStart, IndexColumnPriority].SetValue("Priority");
            worksheet.Cells[IndexRowItemStart, IndexColumnCallType].SetValue("Call Type");
            worksheet.Cells[IndexRowItemStart, IndexColumnCallState].SetValue("Call State");
            worksheet.Cells[IndexRowItemStart, IndexColumnStartTime].SetValue("Start Time");
            worksheet.Cells[IndexRowItemStart, IndexColumnDestinationList].SetValue("Destinations");

            worksheet.Cells[IndexRowItemStart, IndexColumnStartTime, lastRowIndex, IndexColumnStartTime].SetFormat(
                new CellValueFormat(CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern));
        }

        private Workbook CreateFaultLogWorkbook()
        {
            var workbook = new Workbook();
            workbook.Sheets.Add(SheetType.Worksheet);

            var worksheet = workbook.ActiveWorksheet;

            // Same layout steps as the call sheet, using the fault columns.
            PrepareFaultLogDocument(worksheet, DeletedFaultList.Count);

            var countItems = IndexRowItemStart + 1;
            foreach (var item in DeletedFaultList.Reverse())
            {
                worksheet.Cells[countItems, 0].SetValue(item.SystemId);
                worksheet.Cells[countItems, IndexColumnFaultId].SetValue(item.FaultId);
                worksheet.Cells[countItems, IndexColumnErrorType].SetValue(item.ErrorMessageType.ToString());
                worksheet.Cells[countItems, IndexColumnAffects].SetValue(item.AffectedList);
                worksheet.Cells[countItems, IndexColumnSourceEndpoint].SetValue(item.SourceEndpoint.Replace("--", ""));
                worksheet.Cells[countItems, IndexColumnSourceState].SetValue(item.SourceState.Replace("--", ""));
                worksheet.Cells[countItems, IndexColumnLevel].SetValue(item.Level.Replace("--", ""));
                worksheet.Cells[countItems, IndexColumnCustomText].SetValue(item.CustomText.Replace("--", ""));
                worksheet.Cells[countItems, IndexColumnAckState].SetValue(item.AckState.Replace("--", ""));
                // The Timestamp cell is left blank when there is none; Ack Timestamp is written as
                // text from ToString, or empty.
                if (item.TimeStamp.HasValue) worksheet.Cells[countItems, IndexColumnTimeStamp].SetValue(item.TimeStamp.Value);
                worksheet.Cells[countItems, IndexColumnAckTimeStamp].SetValue(item.AckTimeStamp?.ToString() ?? "");

                countItems++;
            }

            worksheet.Columns[0].SetWidth(new ColumnWidth(100, true));
            worksheet.Columns[IndexColumnFaultId].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnErrorType].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnAffects].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnSourceEndpoint].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnSourceState].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnLevel].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnCustomText].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnAckState].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnTimeStamp].ExpandToFitNumberValuesWidth();
            worksheet.Columns[IndexColumnAckTimeStamp].ExpandToFitNumberValuesWidth();

            return workbook;
        }

        private void PrepareFaultLogDocument(Worksheet worksheet, int itemsCount)
        {
            var lastRowIndex = IndexRowItemStart + itemsCount;
            worksheet.Cells[IndexRowItemStart, 0].SetValue("System Id");
            worksheet.Cells[IndexRowItemStart, IndexColumnFaultId].SetValue("Fault Id");
            worksheet.Cells[IndexRowItemStart, IndexColumnErrorType].SetValue("Fault Type");
            worksheet.Cells[IndexRowItemStart, IndexColumnAffects].SetValue("Affects");
            worksheet.Cells[IndexRowItemStart, IndexColumnSourceEndpoint].SetValue("Source Endpoint");
            worksheet.Cells[IndexRowItemStart, IndexColumnSourceState].SetValue("Source State");
            worksheet.Cells[IndexRowItemStart, IndexColumnLevel].SetValue("Error Level");
            worksheet.Cells[IndexRowItemStart, IndexColumnCustomText].SetValue("Custom Text");
            worksheet.Cells[IndexRowItemStart, IndexColumnAckState].SetValue("Ack State");
            worksheet.Cells[IndexRowItemStart, IndexColumnTimeStamp].SetValue("Timestamp");
            worksheet.Cells[IndexRowItemStart, IndexColumnAckTimeStamp].SetValue("Ack Timestamp");

            // The date format spans columns 9 and 10, both time columns, from the header down to
            // the last data row.
            worksheet.Cells[IndexRowItemStart, IndexColumnTimeStamp, lastRowIndex, IndexColumnAckTimeStamp].SetFormat(
                new CellValueFormat(CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern));
        }

        /// <summary>
        /// Message sent by the ZAP client when a alert or notification is received
        /// </summary>
        /// <param name="action"></param>
        private void OnReceiveZapNotify(string action)
        {
            // Each pass cuts the text before the first terminator and drops it plus the two
            // terminator characters. For P\f\nQ\f\n, pass one handles P and leaves Q\f\n with
            // offset 0; pass two handles Q and sets offset to 3 without trimming, so pass three
            // finds index 1 below offset and breaks. Text with no terminator gives -1, and
            // continue leads straight to the failing loop test.
            var offset = 0;
            var index = 0;
            while (index >= 0)
            {
                index = action.IndexOf("\f\n");
                if (index == -1) continue;
                if (index < offset) break; // segment error, do nothing
                // get main body (remove \f\n chars)
                var line = action.Substring(offset, index);
                // with offset and check if start with <notify> and end with </notify>
                offset = index + "\f\n".Length;
                // Singleline lets the dot cross newlines; the pattern is greedy, so within one
                // segment it matches from the first opening tag to the last closing tag as one
                // value, tags included.
                var matches = Regex.Matches(line, "<notify>(.+)</notify>", RegexOptions.Singleline);
                foreach (Match m in matches)
                {
                    HandleNotification(m.Value);
                }
                // remove segment being read
                if (offset < action.Length)
                {
                    action = action.Substring(offset);
                    offset = 0;
                }
            }
        }

        private void HandleNotification(string notify)
        {
            // The ref decides the handler: call refs are tested before fault refs and fault refs
            // before warning refs, A before B, and the first match wins; a ref matching none, or
            // any ref before NotifyRefs has filled the fields, is ignored.
            var refMatch = Regex.Match(notify, "<ref>(.+)</ref>");
            if (refMatch.Success)
            {
                var refValue = refMatch.Groups[1].Value;

                var xmlNotify = new XmlDocument();
                // The whole matched text must be well-formed XML or LoadXml throws.
                xmlNotify.LoadXml(notify);

                // The leading // starts the search at the document root, so every event element in
                // the notify is visited wherever it sits.
                var events = xmlNotify.FirstChild.SelectNodes("//event");
                foreach (XmlNode ev in events)
                {
                    if (refValue.Equals(_activeCallRefA))
                    {
                        // Each event's inner XML is parsed again by the handler, so it needs a
                        // single root element.
                        HandleActiveCall(ev.InnerXml, "A");
                    }
                    else if (refValue.Equals(_activeCallRefB))
                    {
                        HandleActiveCall(ev.InnerXml, "B");
                    }
                    else if (refValue.Equals(_faultRefA))
                    {
                        HandleFault(ev.InnerXml, ErrorType.Fault, "A");
                    }
                    else if (refValue.Equals(_faultRefB))
                    {
                        HandleFault(ev.InnerXml, ErrorType.Fault, "B");
                    }
                    else if (refValue.Equals(_warningRefA))
                    {
                        HandleFault(ev.InnerXml, ErrorType.Warning, "A");
                    }
                    else if (refValue.Equals(_warningRefB))
                    {
                        HandleFault(ev.InnerXml, ErrorType.Warning, "B");
                    }
                }
            }
        }

        /// <summary>
        /// Faults are read from alert elements and warnings from warning elements; with none
        /// present the whole event is taken as one item and searched with a // prefix, and with no
        /// op element nothing happens.
        /// </summary>
        private void HandleFault(string notify, ErrorType errorType, string systemId)
        {
            var xmlNotify = new XmlDocument();
            xmlNotify.LoadXml(notify);

            var notifyNode = xmlNotify.FirstChild;
            var eventXPath = errorType == ErrorType.Fault ? "//alert" : "//warning";

            var alerts = notifyNode.SelectNodes(eventXPath);
            var op = notifyNode.SelectSingleNode("//op");
            if (op != null)
            {
                // process multiple alerts
                if (alerts.Count > 0)
                {
                    foreach (XmlNode alert in alerts)
                    {
                        ParseFault(systemId, errorType, op, alert);
                    }
                }
                // process single alert
                else
                {
                    ParseFault(systemId, errorType, op, xmlNotify, "//");
                }
            }
        }

        /// <summary>
        /// xpathPrefix is empty for child lookups under one alert node, or // to search the whole
        /// event document; the same field names are read either way.
        /// </summary>
        private void ParseFault(string systemId, ErrorType errorType, XmlNode op, XmlNode alert, string xpathPrefix = "")
        {
            // get values to be regardless of op
            var sourceState = alert.SelectSingleNode(xpathPrefix + "src_state");
            var ackState = alert.SelectSingleNode(xpathPrefix + "ack_state");
            var level = alert.SelectSingleNode(xpathPrefix + "level");
            var sourceEndpoint = alert.SelectSingleNode(xpathPrefix + "src_endp");

            var sourceDisplay = alert.SelectSingleNode(xpathPrefix + "src_display");
            if (sourceEndpoint != null)
            {
                // An endpoint given as @ takes its name from src_display; any other endpoint asks
                // for its display name over the Messenger, which lands in _zapResponse only if the
                // recipient calls GetZapRequestCallback before Send returns, otherwise the name
                // stays empty.
                if (sourceEndpoint.InnerText == "@")
                {
                    _zapResponse = sourceDisplay != null ? sourceDisplay.InnerText : string.Empty;
                }
                else
                {
                    _zapResponse = string.Empty;
                    var action = new NotificationMessageAction<string>("GetDisplayName;" + sourceEndpoint.InnerText, GetZapRequestCallback);
                    Messenger.Default.Send(action);
                }
            }

            var text = alert.SelectSingleNode(xpathPrefix + "text");
            var timestampNode = alert.SelectSingleNode(xpathPrefix + "timestamp");
            // A missing timestamp becomes 0, which FromUnixTime turns into null; text that is not
            // a whole number makes long.Parse throw.
            var timestamp = timestampNode != null ? long.Parse(timestampNode.InnerText) : 0;
            var ackTimeStampNode = alert.SelectSingleNode(xpathPrefix + "ack_timestamp");
            var ackTimestamp = ackTimeStampNode != null ? long.Parse(ackTimeStampNode.InnerText) : 0;
            var affectedList = alert.SelectNodes(xpathPrefix + "affected");

            var innerXml = alert.InnerXml;
            // The id comes from aid, or from the aid inside rpath when both exist.
            var faultId = GetFaultId(alert, xpathPrefix);

            switch (op.InnerText)
            {
                case "create":
                {
                    // An entry without an id is dropped.
                    if (string.IsNullOrEmpty(faultId)) return;

                    var errorMessage = new ErrorMessage(systemId)
                    {
                        FaultId = faultId,
                        ErrorMessageType = errorType,
                        SourceEndpoint = sourceEndpoint != null ? _zapResponse : "--",
                        SourceState = sourceState != null ? CommonFunctions.FirstLetterToUpperCase(sourceState.InnerText) : "--",
                        Level = level != null ? ParseFaultLevel(level.InnerText) : "--",
                        AckState = ackState != null ? CommonFunctions.FirstLetterToUpperCase(ackState.InnerText) : "--",
                        TimeStamp = FromUnixTime(timestamp),
                        AckTimeStamp = FromUnixTime(ackTimestamp),
                        CustomText = text != null ? text.InnerText : "--",
                        Message = alert.InnerXml
                    };

                    // Affected zones map through _zoneList only; usernames with no matching zone
                    // are skipped.
                    if (affectedList != null)
                    {
                        foreach (XmlNode dest in affectedList)
                        {
                            var zone = _zoneList.FirstOrDefault(z => z.UserName == dest.InnerText);
                            if(zone != null)
                                errorMessage.Affected.Add(zone.DisplayName);
                        }
                    }

                    //Fault activity got repeated when you get disconnected with a fault on the screen
                    var oldError = FaultList.IndexOf(errorMessage);
                    // IndexOf finds a stored entry equal to the new one under ErrorMessage's own
                    // equality; on a match the stored entry keeps its TimeStamp, SourceEndpoint,
                    // Level, CustomText and Affected list, while states, ack time and message are
                    // refreshed.
                    if (oldError >= 0)
                    {
                        if (errorMessage.SourceState != "--")
                        {//This is a repeated item, if the same values are slightly different then update them, but keep the original timestamp, otherwise don't do anything
                            FaultList[oldError].SourceState = errorMessage.SourceState;
                        }

                        FaultList[oldError].AckState = errorMessage.AckState;

                        FaultList[oldError].AckTimeStamp = errorMessage.AckTimeStamp;

                        FaultList[oldError].Message = errorMessage.Message;

                        // An acknowledged repeat turns the red alert into one that shows a close
                        // button and closes itself after 5000 ms.
                        if (errorMessage.AckState == "Acknowledged")
                        {
                            if (FaultList[oldError].DeskTopAlert is RadDesktopAlert oldAlert)
                            {
                                oldAlert.Header = "ACKNOWLEDGED";
                                oldAlert.ShowCloseButton = true;
                                oldAlert.ToolTip = null;
                                oldAlert.CanAutoClose = true;
                                oldAlert.ShowDuration = 5000; // 5 sec;
                            }
                        }
                    }
                    else
                    {
                        // Adding raises FaultList_CollectionChanged, which may show a desktop
                        // alert.
                        FaultList.Add(errorMessage);
                    }
                }
                break;
                case "replace":
                {
                    if (string.IsNullOrEmpty(faultId)) return;

                    //modify existing fault or warning: create a new fault message with generic message so we can compare it with the stored fault messages
                    var faultMessage = new ErrorMessage(systemId) { FaultId = faultId, Message = innerXml };
                    // Only fields present in the message overwrite the stored ones; Message is
                    // always replaced.
                    var oldError = FaultList.IndexOf(faultMessage);
                    if (oldError >= 0)
                    {
                        if (sourceState != null)
                            FaultList[oldError].SourceState = CommonFunctions.FirstLetterToUpperCase(sourceState.InnerText);

                        if (level != null)
                            FaultList[oldError].Level = ParseFaultLevel(level.InnerText);

                        if (timestampNode != null)
                            FaultList[oldError].TimeStamp = FromUnixTime(timestamp);

                        if (ackState != null)
                            FaultList[oldError].AckState = CommonFunctions.FirstLetterToUpperCase(ackState.InnerText);

                        if (ackTimeStampNode != null)
                            FaultList[oldError].AckTimeStamp = FromUnixTime(ackTimestamp);

                        FaultList[oldError].Message = innerXml;

                        // update alert on window
                        if (FaultList[oldError].AckState == "Acknowledged")
                        {
                            // The stored state is checked after the update, so an ack carried by
                            // this replace restyles the alert the same way as a repeated create
                            // does.
                            if (FaultList[oldError].DeskTopAlert is RadDesktopAlert oldAlert)
                            {
                                oldAlert.Header = "ACKNOWLEDGED";
                                oldAlert.ShowCloseButton = true;
                                oldAlert.ToolTip = null;
                                oldAlert.CanAutoClose = true;
                                oldAlert.ShowDuration = 5000; // 5 sec;
                            }
                        }
                    }
                }
                break;
                case "delete":
                {
                    if (string.IsNullOrEmpty(faultId)) return;

                    // fault or warning has been cleared: move it to deleted collection                    
                    var faultMessage = new ErrorMessage(systemId) { FaultId = faultId, ErrorMessageType = errorType, Message = alert.InnerXml };
                    // Insert comes before RemoveAt: the insert persists the entry through
                    // DeletedFaultList_CollectionChanged and the removal closes its alert through
                    // FaultList_CollectionChanged; index 0 keeps the newest cleared entry first.
                    var index = FaultList.IndexOf(faultMessage);
                    if (index >= 0)
                    {
                        DeletedFaultList.Insert(0, FaultList[index]);
                        FaultList.RemoveAt(index);
                    }
                }
                break;
            }
        }

        private static string GetFaultId(XmlNode alert, string xpathPrefix)
        {
            // An rpath whose inner XML contains [aid='17'] yields 17, replacing any aid element
            // value; the capture is greedy, so with more quotes after it the value runs to the
            // last quote.
            var faultId = string.Empty;
            var aid = alert.SelectSingleNode(xpathPrefix + "aid");
            if (aid != null)
                faultId = aid.InnerText;

            var rpath = alert.SelectSingleNode(xpathPrefix + "rpath");
            if (rpath != null)
            {
                var callMatch = Regex.Match(rpath.InnerXml, "aid='(.+)'");
                if (callMatch.Success)
                {
                    faultId = callMatch.Groups[1].Value;
                }
            }
            return faultId;
        }

        /// <summary>
        /// Callback for the current display name of an endpoint, stored in _zapResponse
        /// </summary>
        /// <param name="response"></param>
        private void GetZapRequestCallback(string response)
        {
            // Holds the answer until the next request resets the slot to empty.
            _zapResponse = response;
        }

        private void HandleActiveCall(string notify, string systemId)
        {
            // Mirrors HandleFault for active_call elements: several are parsed one by one, none
            // means the whole event is one call read with a // prefix, and no op means nothing is
            // done.
            var xmlNotify = new XmlDocument();
            xmlNotify.LoadXml(notify);

            var notifyNode = xmlNotify.FirstChild;
            var activeCalls = notifyNode.SelectNodes("//active_call");
            var op = notifyNode.SelectSingleNode("//op");            
            if (op != null)
            {
                // process multiple calls
                if (activeCalls.Count > 0)
                {
                    foreach (XmlNode activeCall in activeCalls)
                    {
                        ParseActiveCall(systemId, op, activeCall);
                    }
                }
                // process single call
                else
                {
                    ParseActiveCall(systemId,  op, xmlNotify, "//");
                }
            }
        }

        private void ParseActiveCall(string systemId, XmlNode op, XmlNode receivedNotify, string xpathPrefix = "")
        {

            // Merged list: received zones plus the extra line sources from
            // OnReceiveAudioSourcesList.
            var zones = getMergedZoneList();
            
            var callState = receivedNotify.SelectSingleNode(xpathPrefix + "call_state");
            var callType = receivedNotify.SelectSingleNode(xpathPrefix + "type");
            var priority = receivedNotify.SelectSingleNode(xpathPrefix + "priority");
            
            // The // inside the path finds an initiator at any depth below event_info.
            var initiatorId = receivedNotify.SelectSingleNode(xpathPrefix + "event_info//initiator");
            var initiator = "--";
            if (initiatorId != null)
            {
                _zapResponse = string.Empty;
                var action = new NotificationMessageAction<string>("GetDisplayName;" + initiatorId.InnerText,
                    GetZapRequestCallback);
                Messenger.Default.Send(action);
                // Falls back to the raw id when no display name came back during Send; the source
                // below follows the same rule.
                initiator = string.IsNullOrEmpty(_zapResponse) ? initiatorId.InnerText : _zapResponse;
            }
            
            var sourceData = receivedNotify.SelectSingleNode(xpathPrefix + "source");
            var source = "--";
            if (sourceData != null)
            {
                _zapResponse = string.Empty;
                var action = new NotificationMessageAction<string>("GetDisplayName;" + sourceData.InnerText,
                    GetZapRequestCallback);
                Messenger.Default.Send(action);
                source = string.IsNullOrEmpty(_zapResponse) ? sourceData.InnerText : _zapResponse;
            }
            
            var starttimeData = receivedNotify.SelectSingleNode(xpathPrefix + "start_time");
            // A missing start time falls back to now; FromUnixTime turns the seconds back into
            // local time.
            var starttime = starttimeData != null ? long.Parse(starttimeData.InnerText) : ToUnixTime(DateTime.Now);
            var destinationList = receivedNotify.SelectNodes(xpathPrefix + "destination");
            
            // rpathDestination is set only when the rpath names one destination, which makes a
            // delete drop that zone instead of the whole call.
            var (callId, rpathDestination) = GetCallId(receivedNotify, xpathPrefix);
            
            switch (op.InnerText)
            {
                case "create":
                {
                    // A full create needs an id, source, state, type and priority; a create with
                    // only an id and destinations extends an already listed call instead.
                    if (!string.IsNullOrEmpty(callId) && sourceData != null && callState != null && callType != null && priority != null)
                    {
                        var receivedCall = new ActiveCall(systemId)
                        {
                            CallId = callId,
                            CallState = callState != null ? ParseCallState(callState.InnerText) : "--",
                            CallType = callType != null ? ParseCallType(callType.InnerText) : "--",
                            Priority = priority != null ? int.Parse(priority.InnerText) : 0,
                            Initiator = initiatorId != null ? initiator : "--",
                            Source = sourceData != null ? source : "--",
                            StartTime = FromUnixTime(starttime),
                            Message = receivedNotify.InnerXml,
                        };
                        
                        if (destinationList != null)
                        {
                            foreach (XmlNode dest in destinationList)
                            {
                                var zone = zones.FirstOrDefault(z => z.UserName == dest.InnerText);
                                if (zone != null)
                                    receivedCall.Destinations.Add(zone.DisplayName);
                            }
                        }

                        // A create for a CallId that is already listed is ignored, whichever
                        // controller sent it.
                        if (CallList.FirstOrDefault(a => a.CallId == receivedCall.CallId) == null)
                        {
                            CallList.Add(receivedCall);
                        }
                    }
                    else if (!string.IsNullOrEmpty(callId) && destinationList != null)
                    {
                        // Looked up by CallId alone; only zones not yet in Destinations are added,
                        // and a call not listed yet is not created here.
                        var call = CallList.FirstOrDefault(c => c.CallId == callId);
                        if (call != null)
                        {
                            foreach (XmlNode dest in destinationList)
                            {
                                var zone = zones.FirstOrDefault(z => z.UserName == dest.InnerText);
                                if (zone != null)
                                {
                                    if (!call.Destinations.Contains(zone.DisplayName))
                                    {
                                        call.Destinations.Add(zone.DisplayName);
                                    }
                                }
                            }
                        }
                    }
                }
                break;
                case "replace":
                {
                    if (string.IsNullOrEmpty(callId)) return;

                    // Replace matches controller and id; only state and priority change, and the
                    // XML is appended to Message after a semicolon.
                    var call = CallList.FirstOrDefault(x => x.SystemId == systemId && x.CallId == callId);
                    if (call != null)
                    {
                        if (callState != null) call.CallState = ParseCallState(callState.InnerText);
                        if (priority != null) call.Priority = int.Parse(priority.InnerText);
                        call.Message += ";" + receivedNotify.InnerXml;
                    }
                }
                break;
                case "delete":
                {
                    // Without a destination the whole call ends: inserting it at the front of
                    // DeletedCallList persists it, then it leaves CallList.
                    if (!string.IsNullOrEmpty(callId) && string.IsNullOrEmpty(rpathDestination))
                    {
                        var call = CallList.FirstOrDefault(x => x.SystemId == systemId && x.CallId == callId);
                        if (call != null)
                        {
                            DeletedCallList.Insert(0, call);
                            // The scan compares CallId only, so entries from the other controller
                            // with the same id are removed along with this one.
                            for (int i = 0; i < CallList.Count(); i++)
                            {
                                if (CallList[i].CallId == call.CallId)
                                {
                                    CallList.RemoveAt(i);
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(callId) && !string.IsNullOrEmpty(rpathDestination))
                    {
                        // With a destination only that zone's display name is removed; the call
                        // stays listed.
                        var call = CallList.FirstOrDefault(x => x.SystemId == systemId && x.CallId == callId);
                        if (call != null)
                        {
                            var zone = zones.FirstOrDefault(z => z.UserName == rpathDestination);
                            if (zone != null)
                            {
                                call.Destinations.Remove(zone.DisplayName);
                            }
                        }
                    }
                }
                break;
            }
            
        }

        private static (string callId, string destination) GetCallId(XmlNode activeCall, string xpathPrefix)
        {
            // An rpath containing active_call[call_id='12']/destination[.='7'] returns 12 and 7;
            // both patterns accept digits only, and an rpath id replaces a call_id element.
            var callId = string.Empty;
            var destination = string.Empty;

            var call_id = activeCall.SelectSingleNode(xpathPrefix + "call_id");
            if (call_id != null)
                callId = call_id.InnerText;

            var rpath = activeCall.SelectSingleNode(xpathPrefix + "rpath");
            if (rpath != null)
            {
                var callMatch = Regex.Match(rpath.InnerXml, @"\[call_id='(\d+)'\]");
                if (callMatch.Success)
                {
                    callId = callMatch.Groups[1].Value;
                }

                var destMatch = Regex.Match(rpath.InnerXml, @"destination\[\.='(\d+)'\]");
                if (destMatch.Success)
                {
                    destination = destMatch.Groups[1].Value;
                }
            }
            return (callId, destination);
        }

        /// <summary>
        /// Handler for when the collection has changed
        /// </summary>
        private void CallList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change, including Reset, refreshes the count shown.
            RaisePropertyChanged("ActiveCallCount");
        }

        // saves the events into the database file
        private void DeletedCallList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are persisted; removals and Clear leave the database alone, and each
            // batch is saved once after all its rows are added.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ActiveCall item in e.NewItems)
                {
                    
                    // CallType and CallState already hold display text, which the Parse methods
                    // return unchanged, so the database stores values such as Live Speech; single
                    // quotes in Message become double quotes.
                    var callLog = new CallLog()
                    {
                        SystemId = item.SystemId,
                        CallId = item.CallId,
                        Initiator = item.Initiator,
                        Source = item.Source,
                        Priority = item.Priority,
                        CallType = ParseCallType(item.CallType),
                        CallState = ParseCallState(item.CallState),
                        Message = item.Message.Replace('\'', '"'),
                        StartTime = ToUnixEpochTime(item.StartTime),
                        DestinationList = item.DestinationList
                    };
                    _logDbRepository.AddCallLog(callLog);
                }
                // The save result is only written to the log.
                var isSaveSuccess = _logDbRepository.SaveAll();
                Gurock.SmartInspect.SiAuto.Main.LogBool(Gurock.SmartInspect.Level.Verbose, "Save CallLog Success", isSaveSuccess );
            }
        }

        private void DeletedFaultList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Same rule for faults: only additions are written, with one save per batch.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ErrorMessage item in e.NewItems)
                {
                    var faultLog = new FaultLog()
                    {
                        SystemId = item.SystemId,
                        FaultId = item.FaultId,
                        ErrorType = item.ErrorMessageType.ToString(),
                        AffectedList = item.AffectedList,
                        Message = item.Message,
                        SourceEndpoint = item.SourceEndpoint,
                        SourceState = item.SourceState,
                        Level = item.Level,
                        CustomText = item.CustomText,
                        AckState = item.AckState,
                        TimeStamp = ToUnixEpochTime(item.TimeStamp),
                        AckTimeStamp = ToUnixEpochTime(item.AckTimeStamp)
                    };
                    _logDbRepository.AddFaultLog(faultLog);
                }
                var isSaveSuccess = _logDbRepository.SaveAll();
                Gurock.SmartInspect.SiAuto.Main.LogBool(Gurock.SmartInspect.Level.Verbose, "Save FaultLog Success", isSaveSuccess);
            }
        }

        private static long? ToUnixEpochTime(DateTime? time)
        {
            // Null stays null; a time one day after the epoch gives 86400, and Convert.ToInt64
            // rounds any fractional seconds to the nearest whole number.
            if (!time.HasValue) return null;

            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return Convert.ToInt64((time.Value - epoch).TotalSeconds);
        }

        private static DateTime? FromUnixEpoch(long? unixTime)
        {
            // Returns a UTC time, while FromUnixTime converts to local time; 86400 gives one day
            // after the epoch.
            if (!unixTime.HasValue) return null;

            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(unixTime.Value);
        }
        
        /// <summary>
        /// Handler for when the collection has changed
        /// </summary>
        private void FaultList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // With alerts switched off in settings, an Add returns before the FaultCount and
            // WarningCount names at the end are raised.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // work only for new fault message
                if (!Settings.Default.AlertFaultsAndWarnings)
                    return;

                foreach (ErrorMessage newItem in e.NewItems)
                {
                    if (newItem.ErrorMessageType == ErrorType.Fault)
                    {
                        // Already-acknowledged faults get no alert; inside the branch below
                        // isAcknowledged is false, so the alert is a red NEW FAULT with a tooltip
                        // and no close button that stays until code closes or restyles it.
                        var isAcknowledged = newItem.AckState == "Acknowledged";

                        if (!isAcknowledged)
                        {
                            // load individual control
                            var desktopAlertMessage = new DesktopAlertMessage();
                            desktopAlertMessage.SourceEndpoint.Text = newItem.SourceEndpoint;
                            desktopAlertMessage.TimeStamp.Text = newItem.TimeStamp.ToString();
                            desktopAlertMessage.CustomText.Text = newItem.CustomText;
                            desktopAlertMessage.AffectedList.Text = newItem.AffectedList;
                            // The lambda captures this entry's SystemId and FaultId, so a click
                            // acknowledges this fault on its own controller.
                            desktopAlertMessage.PreviewMouseLeftButtonUp += (x, y) => AlertContent_PreviewMouseLeftButtonUp(x, y, newItem.SystemId ,newItem.FaultId);

                            var desktopAlert = new RadDesktopAlert
                            {
                                Header = isAcknowledged ? "ACKNOWLEDGED" : "NEW FAULT",
                                Content = desktopAlertMessage,
                                ToolTip = isAcknowledged ? null : "Click to Acknowledge",
                                CanAutoClose = false,
                                ShowCloseButton = isAcknowledged,
                                Background = new SolidColorBrush(Color.FromRgb(255, 0, 0)),
                                Icon = new Image
                                {
                                    Source =
                                        new System.Windows
                                            .Media
                                            .Imaging.BitmapImage(new
                                                Uri(
                                                    "pack://application:,,,/Images/StatusAnnotations_Warning_32xLG_color.png")),
                                    Width = 32,
                                    Height = 32
                                },
                                IconColumnWidth = 75
                            };
                            // Kept on the entry so later updates can restyle the alert and removal
                            // can close it.
                            newItem.DeskTopAlert = desktopAlert;
                            _alertManager.ShowAlert(desktopAlert, true);
                        }
                    }
                    else if (newItem.ErrorMessageType == ErrorType.Warning)
                    {                       
                        // load individual control
                        var desktopAlertMessage = new DesktopAlertMessage();
                        desktopAlertMessage.SourceEndpoint.Text = newItem.SourceEndpoint;
                        desktopAlertMessage.TimeStamp.Text = newItem.TimeStamp.ToString();
                        desktopAlertMessage.CustomText.Text = newItem.CustomText;
                        desktopAlertMessage.AffectedList.Text = newItem.AffectedList;
                        var desktopAlert = new RadDesktopAlert
                        {
                            Header = "NEW WARNING",
                            Content = desktopAlertMessage,
                            ShowDuration = 5000, // 5sec
                            Icon = new Image
                            {
                                Source =
                                    new System.Windows
                                        .Media
                                        .Imaging.BitmapImage(new
                                            Uri(
                                                "pack://application:,,,/Images/StatusAnnotations_Warning_32xLG.png")),
                                Width = 32,
                                Height = 32
                            },
                            IconColumnWidth = 75
                        };
                        newItem.DeskTopAlert = desktopAlert;
                        _alertManager.ShowAlert(desktopAlert, true);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ErrorMessage oldItem in e.OldItems)
                {
                    // Removal closes the entry's alert when it still has one.
                    if (oldItem.DeskTopAlert is RadDesktopAlert desktopAlert)
                    {
                        _alertManager.CloseAlert(desktopAlert, true);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset comes from Clear, as in Connect(false); every alert closes.
                _alertManager.CloseAllAlerts(true);
            }
       
            RaisePropertyChanged("FaultCount");
            RaisePropertyChanged("WarningCount");
        }
        
        private void AlertContent_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e, string systemId, string faultId)
        {
            // Clicks whose source is a RadButton are left alone; any other click acknowledges the
            // fault on its controller and marks the event handled.
            if (!e.OriginalSource.GetType().Equals(typeof(RadButton)))
            {
                if (systemId == "A")
                    _zapClientA.SendAcknowledge(faultId);
                if (systemId == "B")
                    _zapClientB.SendAcknowledge(faultId);

                e.Handled = true;
            }
        }

        private void OnreceiveSystemInfo(Dictionary<string, string> projectInfo)
        {
            foreach (var item in projectInfo)
            {
                // Only the projectPath key matters; the database path is that folder plus \Log.
                // Without the key the registration stays and waits for a later message.
                if (item.Key == "projectPath")
                {
                    _projectPath = item.Value;

                    var logFilePath = _projectPath + "\\Log";
                    SetupCallLogs(logFilePath);

                    //just need one instance of this model, so unregister after received it once
                    Messenger.Default.Unregister<Dictionary<string, string>>(this, "currentProjectInfo");
                    return;
                }
            }            
        }

        private void OnReceiveZoneList(ZoneList list)
        {
            // Replaces the list wholesale; listed calls and faults keep the display names they
            // already took.
            _zoneList = list;
        }

        private void OnReceiveAudioSourcesList(List<AudioSource> list)
        {
            // Rebuilds the extra-zone set from scratch: line sources whose username ends in 0 are
            // asked for their model, and those whose model starts with one of the three prefixes
            // and that are not already zones are added; a repeated username would make
            // Dictionary.Add throw.
            _alsoInclude = new CollectionViewSource { Source = new Dictionary<string, string>() };
            foreach (var source in list.Where(s => s.Source == PaSource.source_line && s.UserName.EndsWith("0")))
            {
                // The model is read from the field right after the request, so it is only seen if
                // the recipient answers during Send.
                RequestDeviceModel(source.UserName, ref receivedFromRequest);
                if (!string.IsNullOrEmpty(receivedFromRequest))
                {
                    if (receivedFromRequest.StartsWith("ECPIR") ||
                        receivedFromRequest.StartsWith("EAPII") ||
                        receivedFromRequest.StartsWith("EAPFX")) //EAP-FX
                    {
                        if (_zoneList.FirstOrDefault(y => y.UserName == source.UserName) == null)
                        {
                            ((Dictionary<string, string>)_alsoInclude.Source).Add(source.UserName,
                                source.DisplayName);
                        }
                    }
                }
            }
        }

        private void RequestDeviceModel(string userName, ref string receivedFromRequest)
        {
            // The ref parameter is the field itself and is only reset here; the answer arrives
            // through RequestModelCallBack under the RequestConfigData token as an XPath lookup on
            // the endpoint's username.
            receivedFromRequest = string.Empty;
            var action = new NotificationMessageAction<string>(
                "/config_endpoints/endpoints/endpoint[username='" + userName + "']/config/model",
                RequestModelCallBack);
            Messenger.Default.Send(action, "RequestConfigData");
        }

        private void RequestModelCallBack(string receivedData)
        {
            receivedFromRequest = receivedData;
        }

        /// <summary>
        /// Fetching the mereged zone list
        /// </summary>
        /// <returns></returns>
        private ZoneList getMergedZoneList()
        {
            // A fresh list is built on each call so _zoneList itself is never extended; each extra
            // entry becomes a Zone made from its key and value.
            var zones = new ZoneList();
            foreach (var zone in _zoneList)
            {
                zones.Add(zone);
            }
            foreach (var also in (Dictionary<string, string>)_alsoInclude.Source)
            {
                zones.Add(new Zone(also.Key, also.Value));
            }
            return zones;
        }

        private static DateTime? FromUnixTime(long unixTime)
        {
            // 0 stands for absent and gives null; any other value is seconds after the epoch,
            // returned in local time.
            if (unixTime == 0L)
                return null;

            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(unixTime).ToLocalTime();
        }

        private static long ToUnixTime(DateTime date)
        {
            // Gives whole seconds since the epoch; ParseActiveCall uses it for the default start
            // time from DateTime.Now.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return Convert.ToInt64((date - epoch).TotalSeconds);
        }

        #endregion
    }
}
