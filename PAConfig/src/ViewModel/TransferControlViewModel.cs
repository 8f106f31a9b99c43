/*
 * Drives the send and get transfer controls of a WPF view through MvvmLight messages. The Send and
 * Get commands first reset the display and ask for confirmation. A confirmed run sets status to
 * Transferring and broadcasts a ViewModelMessage, and the progress and outcome come back as
 * messages handled on the UI thread. SetCompleted ends a run: it sets progress to 100 and resets
 * the send target. A timer returns a completed run to idle after 45 seconds, and a setting can
 * close the application. A static project flag plus settings gate the commands, and an AB-project
 * flag plus a setting expose the send-target choice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PACommon;
using PAConfig.Controls;
using PAConfig.Properties;
using Telerik.Windows.Controls;

namespace PAConfig.ViewModel
{
    public class TransferControlViewModel : ViewModelBase
    {
        private const double MinValue = 0;
        private const double MaxValue = 100;

        private readonly DispatcherTimer _completedTimer;
        /// <summary>
        /// Static, so every instance shares one project-selected state; it is written only by
        /// SetCanExecute and read by the static CanExecuteSendGet.
        /// </summary>
        private static bool isProjectSelected;

        // Support variables for SendTo features (AB Version)
        private bool _abProjectLoaded;

        /// <summary>
        /// Holds the three fixed entries from GetSendToOptions: index 0 is SendToAB, then A, then
        /// B. Every reset falls back to index 0.
        /// </summary>
        private readonly List<SendToOptions> _sendToOptions;

        /// <summary>
        /// The target the send flow acts on. SetSendOptions refreshes it from the IsSelected flags
        /// just before the confirmation dialog, so a selection made in the UI only takes effect at
        /// that point.
        /// </summary>
        private SendToOptions _selectedSendOption;

        /// <summary>
        /// As used here: Idle before a run, Transferring once the user confirms, Completed or
        /// Failed from incoming messages, and back to Idle through the completion timer or a
        /// project change.
        /// </summary>
        public enum TransferStatus
        {
            Unknown,
            Idle,
            Transferring,
            Completed,
            Failed
        }

        /// <summary>
        /// Starts as NotConnected and is updated only by the Connecting, ConnectionEstablished and
        /// Disconnected messages.
        /// </summary>
        public enum ConnectionStatus
        {
            Unknown,
            NotConnected,
            Connecting,
            Connected
        }

        public TransferControlViewModel()
        {
            _sendToOptions = GetSendToOptions();
            // Matches the IsSelected = true that GetSendToOptions gives its first entry.
            _selectedSendOption = _sendToOptions[0];

            // Clears a finished run 45 seconds after it ends. SetCompleted(false) starts it only
            // when the status is Completed.
            _completedTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(45)};
            _completedTimer.Tick += CompletedTimerTick;

            /*Do not update any UI directly from the Messenger's Notification Callback. The Notification Callback is not called on the UI 
              thread and any attempt to update any UI elements bound to properties on this object will result in a 
              InvalidOperationException being thrown. To properly update UI elements you'll need to use DispatcherHelper.
            */

            Messenger.Default.Register<ViewModelMessage>(this, action =>
                DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveViewModelMessage(action)));

            // Annotated messages carry a detail string in Value, which
            // OnReceiveAnnotatedViewModelMessage uses.
            Messenger.Default.Register<KeyValuePair<ViewModelMessage, string>>(this, action =>
                DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAnnotatedViewModelMessage(action)));

            // Only changes to AllowSettingSendToOption are acted on; all other boolean property
            // changes are ignored.
            Messenger.Default.Register<PropertyChangedMessage<bool>>(this,
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        OnBoolPropertyChanged(action.PropertyName, action.NewValue)));

            // Assigned on the backing field, so no PropertyChanged is raised here.
            _operationStatus = TransferStatus.Idle;
        }

        /// <summary>
        /// Collects the lines received as TransferOutput messages. It is cleared when a send or get
        /// starts and when the completion timer fires.
        /// </summary>
        private readonly ObservableCollection<string> _transferLog = new ObservableCollection<string>();

        /// <summary>
        /// Removes the three registrations made in the constructor, so messages stop reaching this
        /// instance.
        /// </summary>
        public override void Cleanup()
        {
            Messenger.Default.Unregister<ViewModelMessage>(this);
            Messenger.Default.Unregister<KeyValuePair<ViewModelMessage, string>>(this);
            Messenger.Default.Unregister<PropertyChangedMessage<bool>>(this);

            base.Cleanup();
        }

        private int _progressValue;

        /// <summary>
        /// This class only assigns 0 or 100: 0 when a run starts or resets, 100 when a run ends
        /// through SetCompleted(false).
        /// </summary>
        public int ProgressValue
        {
            get { return _progressValue; }
            private set
            {
                _progressValue = value;
                RaisePropertyChanged(() => ProgressValue);
            }
        }

        private string _loadingLabel;

        public string LoadingLabel
        {
            get { return _loadingLabel; }
            private set
            {
                _loadingLabel = value;
                RaisePropertyChanged(() => LoadingLabel);
            }
        }

        private string _percentageLabel;

        /// <summary>
        /// Only ever set to empty, in SetCompleted.
        /// </summary>
        public string PercentageLabel
        {
            get { return _percentageLabel; }
            private set
            {
                _percentageLabel = value;
                RaisePropertyChanged(() => PercentageLabel);
            }
        }

        private TransferStatus _operationStatus;

        public TransferStatus OperationStatus
        {
            get { return _operationStatus; }
            private set
            {
                _operationStatus = value;
                RaisePropertyChanged(() => OperationStatus);
            }
        }

        private ConnectionStatus _connectedState = ConnectionStatus.NotConnected;

        public ConnectionStatus ConnectedState
        {
            get { return _connectedState; }
            private set
            {
                _connectedState = value;
                RaisePropertyChanged(() => ConnectedState);
            }
        }

        private bool _hasUnsavedChanges;

        /// <summary>
        /// Follows the HasUnsavedChanges and HasNoUnsavedChanges messages.
        /// </summary>
        public bool HasUnsavedChanges
        {
            get { return _hasUnsavedChanges; }
            private set
            {
                _hasUnsavedChanges = value;
                RaisePropertyChanged(() => HasUnsavedChanges);
            }
        }

        /// <summary>
        /// Exposes the live collection, so a bound list updates as TransferOutput lines arrive.
        /// </summary>
        public ObservableCollection<string> TransferLog
        {
            get { return _transferLog; }
        }



        #region SendTo Properties

        /// <summary>
        /// True only when an AB project is loaded and the setting allows the choice. Because the
        /// value is computed, its change notice is raised by hand on ABProjectLoaded,
        /// SingleProjectLoaded and changes to the setting.
        /// </summary>
        public bool AllowSendToOptions
        {
            get { return _abProjectLoaded && Settings.Default.AllowSettingSendToOption; }
        }

        /// <summary>
        /// Returns the same list instance, so views that toggle IsSelected on its items change what
        /// SetSendOptions picks up.
        /// </summary>
        public List<SendToOptions> SendOptions
        {
            get { return _sendToOptions; }
        }

        #endregion

        #region Commands

        private RelayCommand _startSend;

        public RelayCommand StartSend
        {
            get
            {
                // Created once on first access. WPF re-evaluates the can-execute lambda when
                // commands are requeried, which SetCanExecute triggers.
                return _startSend ??
                       (_startSend = new RelayCommand(ExecuteStartSend, () => CanExecuteSendGet()));
            }
        }

        private RelayCommand _startGet;

        public RelayCommand StartGet
        {
            get
            {
                // Uses the same gate as StartSend: a selected project and the AllowSendGet
                // setting.
                return _startGet ??
                       (_startGet = new RelayCommand(ExecuteStartGet, () => CanExecuteSendGet()));
            }
        }

        private RelayCommand _showTransferLog;

        public RelayCommand ShowTransferLog
        {
            get
            {
                return _showTransferLog ??
                       (_showTransferLog = new RelayCommand(ExecuteShowTransferLog));
            }
        }

        #endregion

        #region Method Implementation

        /// <summary>
        /// Adds a line break after each log line; an empty log gives an empty string.
        /// </summary>
        private string GetTransferLog()
        {
            var builder = new StringBuilder();

            foreach (var message in _transferLog)
            {
                builder.AppendLine(message);
            }

            return builder.ToString();
        }

        private bool CanExecuteTransfer()
        {
            return ConnectedState == ConnectionStatus.Connected;
        }

        /// <summary>
        /// Static because it reads only static state: the shared project flag and the AllowSendGet
        /// setting.
        /// </summary>
        private static bool CanExecuteSendGet()
        {
            return isProjectSelected && PAConfig.Properties.Settings.Default.AllowSendGet;
        }

        /// <summary>
        /// Runs once: the timer stops itself first, then the view returns to idle and the finished
        /// run's log is dropped.
        /// </summary>
        private void CompletedTimerTick(object sender, EventArgs e)
        {
            _completedTimer.Stop();
            LoadingLabel = string.Empty;
            ProgressValue = 0;
            TransferLog.Clear();
            OperationStatus = TransferStatus.Idle;
        }

        /// <summary>
        /// Clears the previous run's display, works out the target and asks for confirmation. The
        /// send itself happens in OnStartSendConfirmClosed.
        /// </summary>
        private void ExecuteStartSend()
        {
            LoadingLabel = string.Empty;
            ProgressValue = 0;
            TransferLog.Clear();
            OperationStatus = TransferStatus.Idle;

            // Example: with a single project, SetSendOptions(true) forces SendToAB, so the default
            // branch uses the plain SendTo header. With an AB project, the option the user checked
            // is kept.
            var header = string.Empty;
            string confirmationMessage;

            // Resets the send to options unless an AB project is loaded
            SetSendOptions(!_abProjectLoaded);

            // AB Version
            switch (_selectedSendOption.Option)
            {
                // The A and B targets add a target-specific note on a new line under the standard
                // confirmation text.
                case SendToOption.SendToA:
                    header = Strings.TransferControlViewModel_SendToAheader;
                    confirmationMessage = Strings.TransferControlViewModel_ConfirmSend + "\n" +
                                          Strings.TransferControlViewModel_NoteSendToA;
                    break;
                case SendToOption.SendToB:
                    header = Strings.TransferControlViewModel_SendToBheader;
                    confirmationMessage = Strings.TransferControlViewModel_ConfirmSend + "\n" +
                                          Strings.TransferControlViewModel_NoteSendToB;
                    break;
                default:
                    // SendToAB lands here. The header names both targets only when an AB project
                    // is loaded.
                    header = _abProjectLoaded
                        ? Strings.TransferControlViewModel_SendToBothHeader
                        : Strings.TransferControlViewModel_SendToHeader;
                    confirmationMessage = Strings.TransferControlViewModel_ConfirmSend;
                    break;
            }

            // The user's answer is handled in the Closed callback, not through a return value.
            RadWindow.Confirm(new DialogParameters()
            {
                Owner = Application.Current.MainWindow,
                Header = header,
                Content = confirmationMessage,
                Closed = OnStartSendConfirmClosed
            });
        }

        /// <summary>
        /// With reset, every flag is cleared and index 0 (SendToAB) is selected again. Otherwise
        /// the first item with IsSelected true is adopted, and the current choice stays when no
        /// item is selected.
        /// </summary>
        private void SetSendOptions(bool reset = false)
        {
            if (reset)
            {
                SendOptions.ForEach(x => { x.IsSelected = false; });

                SendOptions[0].IsSelected = true;
                _selectedSendOption = SendOptions[0];
            }
            else
            {
                foreach (var so in SendOptions)
                {
                    if (so.IsSelected)
                    {
                        _selectedSendOption = so;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// DialogResult is nullable, and only an explicit true starts the send; closing the dialog
        /// any other way does nothing.
        /// </summary>
        private void OnStartSendConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                ProgressValue = 0;
                OperationStatus = TransferStatus.Transferring;
                LoadingLabel = @"Sending... ";

                // AB Version
                switch (_selectedSendOption.Option)
                {
                    // Each single target has its own message. SendToAB, and any other value, sends
                    // the generic SendDataToServer.
                    case SendToOption.SendToA:
                        Messenger.Default.Send(ViewModelMessage.SendDataToServerA);
                        break;
                    case SendToOption.SendToB:
                        Messenger.Default.Send(ViewModelMessage.SendDataToServerB);
                        break;
                    default:
                        Messenger.Default.Send(ViewModelMessage.SendDataToServer);
                        break;
                }
            }
        }

        /// <summary>
        /// Does the same reset as a send but offers no target choice; the fetch starts in
        /// OnStartGetConfirmClosed.
        /// </summary>
        private void ExecuteStartGet()
        {
            LoadingLabel = string.Empty;
            ProgressValue = 0;
            TransferLog.Clear();
            OperationStatus = TransferStatus.Idle;

            RadWindow.Confirm(new DialogParameters()
            {
                Owner = Application.Current.MainWindow,
                Content = Strings.TransferControlViewModel_ConfirmGet,
                Closed = OnStartGetConfirmClosed
            });
        }

        /// <summary>
        /// Only an explicit true result broadcasts GetDataFromServer and marks the run as
        /// Transferring.
        /// </summary>
        private void OnStartGetConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                ProgressValue = 0;
                OperationStatus = TransferStatus.Transferring;
                LoadingLabel = @"Getting...";
                Messenger.Default.Send(ViewModelMessage.GetDataFromServer);
            }
        }

        /// <summary>
        /// Shows the collected log in a dialog. If the style key is missing or does not hold a
        /// Style, the as cast yields null.
        /// </summary>
        private void ExecuteShowTransferLog()
        {
            var editErrorMessage = new EditErrorMessage(@"Transfer Log", GetTransferLog());

            RadWindow.Alert(new DialogParameters()
            {
                Owner = Application.Current.MainWindow,
                Content = editErrorMessage,
                Header = @" ",
                ContentStyle = Application.Current.Resources["CustomRadAlertStyle300x600"] as Style
            });
        }

        /// <summary>
        /// Handles messages whose string payload carries details. TransferFailed and
        /// UnableToConnect also have plain-message cases in OnReceiveViewModelMessage.
        /// </summary>
        private void OnReceiveAnnotatedViewModelMessage(KeyValuePair<ViewModelMessage, string> action)
        {
            var vmMessage = action.Key;
            var message = action.Value;

            switch (vmMessage)
            {
                // Matches the plain TransferFailed case, except that the label includes the
                // reason. The failure flag is saved to settings at once.
                case ViewModelMessage.TransferFailed:
                    SiAuto.Main.LogVerbose("Transfer Failed: {0}", message);
                    LoadingLabel = string.Format(Strings.TransferControlViewModel_TransferFailed, message);
                    OperationStatus = TransferStatus.Failed;
                    SetCompleted();
                    Settings.Default.LastTransferOptionFailed = true;
                    Settings.Default.Save();
                    break;

                case ViewModelMessage.GetErrorFromServer:
                    // The payload is read as header:content. For example, "Error:Timeout" shows
                    // the header Error and the text Timeout; any text after a second colon is
                    // dropped.
                    var kv = message.Split(':');
                    RadWindow.Alert(new DialogParameters()
                    {
                        Owner = Application.Current.MainWindow,
                        Content = kv[1],
                        Header = kv[0]
                    });
                    break;

                // Adds one line to the log that ShowTransferLog displays.
                case ViewModelMessage.TransferOutput:
                    TransferLog.Add(message);
                    break;

                case ViewModelMessage.UnableToConnect:

                    SiAuto.Main.LogVerbose(@"UnableToConnect: {0}", message);

                    // The payload is read as three ';'-separated parts: [0] is forwarded to the
                    // next dialog, [1] goes into the alert text, and [2] is a bool string. For
                    // example, "a;b;true" shows the alert with b and then sends
                    // DisplaySwitchNetworkSetup with a.
                    var alert = message.Split(';');

                    string unableToConnectMessage;

                    /*false == Setup needed
                      true == Network error*/
                    unableToConnectMessage = string.Format(Strings.TransferControlViewModel_CouldNotConnect, alert[1]);

                    RadWindow.Alert(new DialogParameters()
                    {
                        Content = unableToConnectMessage,
                        Owner = Application.Current.MainWindow
                    });

                    // bool.Parse accepts only True or False, ignoring case and surrounding spaces;
                    // any other text throws.
                    if (!bool.Parse(alert[2]))
                    {
                        var setupMessage =
                            new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.DisplayConnectionSetup,
                                alert[0]);
                        Messenger.Default.Send(setupMessage);
                    }
                    else
                    {
                        var switchNetworkMessage =
                            new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.DisplaySwitchNetworkSetup,
                                alert[0]);

                        Messenger.Default.Send(switchNetworkMessage);
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps each plain message to updates of the label, status and connection; messages not
        /// listed are ignored.
        /// </summary>
        private void OnReceiveViewModelMessage(ViewModelMessage action)
        {
            switch (action)
            {
                case ViewModelMessage.Transferring:
                    SiAuto.Main.LogVerbose(@"Transferring");
                    LoadingLabel = @"Transferring ";
                    break;

                case ViewModelMessage.TransferCompleted:
                    SiAuto.Main.LogVerbose(@"Transfer Completed");
                    LoadingLabel = @"Transfer Completed";
                    // The status must be Completed before SetCompleted runs, so the 45-second
                    // reset timer starts. A failed run stays on screen until the next send, get or
                    // project change.
                    OperationStatus = TransferStatus.Completed;
                    SetCompleted();
                    break;

                case ViewModelMessage.TransferFailed:
                    SiAuto.Main.LogVerbose(@"Transfer Failed");
                    LoadingLabel = @"Operation Failed! ";
                    OperationStatus = TransferStatus.Failed;
                    SetCompleted();
                    Settings.Default.LastTransferOptionFailed = true;
                    Settings.Default.Save();
                    break;

                case ViewModelMessage.Connecting:
                    SiAuto.Main.LogVerbose(@"Connecting");
                    LoadingLabel = @"Connecting... ";
                    ConnectedState = ConnectionStatus.Connecting;
                    break;

                case ViewModelMessage.ConnectionEstablished:
                    SiAuto.Main.LogVerbose(@"Connected");
                    LoadingLabel = "Connected ";
                    ConnectedState = ConnectionStatus.Connected;
                    break;

                case ViewModelMessage.Disconnected:
                    SiAuto.Main.LogVerbose(@"Disconnected");
                    // Keeps the final Completed or Failed label visible when the connection drops
                    // after a run.
                    if (OperationStatus != TransferStatus.Completed &&
                        OperationStatus != TransferStatus.Failed)
                    {
                        LoadingLabel = @"Disconnected ";
                    }
                    ConnectedState = ConnectionStatus.NotConnected;
                    break;

                case ViewModelMessage.HasUnsavedChanges:
                    HasUnsavedChanges = true;
                    break;

                case ViewModelMessage.HasNoUnsavedChanges:
                    HasUnsavedChanges = false;
                    break;

                case ViewModelMessage.UnableToConnect:
                    SiAuto.Main.LogVerbose(@"UnableToConnect");
                    LoadingLabel = @"Could not connect!";
                    OperationStatus = TransferStatus.Failed;
                    SetCompleted();
                    break;

                // Disables Send and Get until a project is selected again.
                case ViewModelMessage.NoActiveProject:
                    SiAuto.Main.LogVerbose(@"NoActiveProject");
                    SetCanExecute(false);
                    break;

                // Re-enables the commands and clears the previous run at once with
                // SetCompleted(true), which skips the auto-shutdown in the parameterless overload.
                case ViewModelMessage.ProjectChanged:
                    SiAuto.Main.LogVerbose(@"ProjectChanged");
                    SetCanExecute(true);
                    OperationStatus = TransferStatus.Idle;
                    SetCompleted(true);
                    break;

                // Stops the timer, resets the send target and sets progress to 100 without
                // changing the status. If the status is already Completed, the reset timer starts
                // again.
                case ViewModelMessage.ProjectLoaded:
                    SiAuto.Main.LogVerbose(@"ProjectLoaded");
                    SetCompleted(false);
                    break;

                // Single and AB loads only switch the flag behind AllowSendToOptions and raise its
                // change notice.
                case ViewModelMessage.SingleProjectLoaded:
                    SiAuto.Main.LogVerbose(@"SingleProjectLoaded");
                    _abProjectLoaded = false;
                    RaisePropertyChanged(() => AllowSendToOptions);
                    break;

                case ViewModelMessage.ABProjectLoaded:
                    SiAuto.Main.LogVerbose(@"ABProjectLoaded");
                    _abProjectLoaded = true;
                    RaisePropertyChanged(() => AllowSendToOptions);
                    break;
            }
        }

        /// <summary>
        /// InvalidateRequerySuggested makes WPF ask every command's CanExecute again, so the Send
        /// and Get buttons refresh.
        /// </summary>
        private static void SetCanExecute(bool canExecute)
        {
            isProjectSelected = canExecute;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Ends or clears a run. Both paths stop the timer and reset the send target to SendToAB.
        /// With now true, everything returns to idle at once. With false, progress shows 100 and
        /// the timer starts only for a Completed status, so a Failed status stays.
        /// </summary>
        private void SetCompleted(bool now)
        {
            PercentageLabel = string.Empty;
            _completedTimer.Stop();

            SetSendOptions(true);

            if (now)
            {
                LoadingLabel = string.Empty;
                ProgressValue = 0;
                OperationStatus = TransferStatus.Idle;
                return;
            }

            ProgressValue = 100;

            if (OperationStatus == TransferStatus.Completed)
            {
                _completedTimer.Start();
            }
        }

        /// <summary>
        /// Used for run outcomes: completed, failed and unable to connect. After the normal end
        /// handling, it closes the application when the AutomaticShutdown setting is on.
        /// </summary>
        private void SetCompleted()
        {
            SetCompleted(false);

            if (PAConfig.Properties.Settings.Default.AutomaticShutdown)
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// A change of the send-to setting resets the selection to SendToAB and makes bound views
        /// read AllowSendToOptions again.
        /// </summary>
        private void OnBoolPropertyChanged(string propertyName, bool newValue)
        {
            if (propertyName == nameof(Settings.Default.AllowSettingSendToOption))
            {
                SetSendOptions(true);

                RaisePropertyChanged(() => AllowSendToOptions);
            }
        }

        /// <summary>
        /// Order matters: index 0, SendToAB and preselected, is what every reset returns to.
        /// </summary>
        private static List<SendToOptions> GetSendToOptions()
        {
            return new List<SendToOptions>
            {
                new SendToOptions
                {
                    Title = Strings.TransferControlViewModel_SendToOptionBoth,
                    Option = SendToOption.SendToAB,
                    IsSelected = true
                },
                new SendToOptions
                {
                    Title = Strings.TransferControlViewModel_SendToOptionA,
                    Option = SendToOption.SendToA
                },
                new SendToOptions
                {
                    Title = Strings.TransferControlViewModel_SendToOptionB,
                    Option = SendToOption.SendToB
                }
            };
        }

        #endregion
    }
}
