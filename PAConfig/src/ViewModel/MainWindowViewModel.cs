using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CommonServiceLocator;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PACommon;
using PAConfig.Properties;
using PAConfig.Views;
using PAConfigData.Interfaces;
using Telerik.Windows.Controls;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// The main window's view model: which screen (ContentType) is shown, the busy state the other
    /// view models announce, messages meant for the main window, and the window's commands, each
    /// handed to the view model that does the job. At start it opens the last (or the
    /// command line's) project, and once that project is loaded it runs the automatic transfer
    /// the command line asked for.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private readonly ConfigProjectsViewModel _configProjects;
        private readonly TransferControlViewModel _transferControl;
        private ContentType _selectedContent = ContentType.Configuration;
        private bool _isBusy;
        private string _busyMessage;
        private bool _isProjectLoaded;
        private bool _started;
        private IProject _dashboardProject;
        private Window _newProjectWindow;

        /// <summary>
        /// The configuration and zone view models are asked for here so that they listen for the
        /// selected project before the projects list selects one.
        /// </summary>
        public MainWindowViewModel(ConfigProjectsViewModel configProjects, ConfigurationViewModel configuration,
            TransferControlViewModel transferControl)
        {
            _configProjects = configProjects;
            _transferControl = transferControl;

            Messenger.Default.Register<ViewModelMessage>(this, action =>
                DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveViewModelMessage(action)));
            Messenger.Default.Register<KeyValuePair<ViewModelMessage, string>>(this, action =>
                DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAnnotatedViewModelMessage(action)));

            if (!IsInDesignMode)
            {
                _configProjects.ProjectListLoadedCommand.Execute(null);
            }
        }

        public override void Cleanup()
        {
            Messenger.Default.Unregister<ViewModelMessage>(this);
            Messenger.Default.Unregister<KeyValuePair<ViewModelMessage, string>>(this);
            base.Cleanup();
        }

        /// <summary>
        /// The screen shown. The dashboard is made the first time it is shown; the operation screen's
        /// device configuration asks for the project's devices each time it is shown.
        /// </summary>
        public ContentType SelectedContent
        {
            get { return _selectedContent; }
            set
            {
                if (_selectedContent == value) return;
                _selectedContent = value;
                RaisePropertyChanged(() => SelectedContent);
                RaisePropertyChanged(() => Dashboard);
                if (value == ContentType.Operation) DeviceConfigurationViewModel.RequestEndpointsList();
            }
        }

        /// <summary>
        /// The dashboard reads its project when it is made, so it is made when first shown and
        /// made anew for each other project loaded after that.
        /// </summary>
        public DashboardViewModel Dashboard =>
            SimpleIoc.Default.ContainsCreated<DashboardViewModel>() || SelectedContent == ContentType.Dashboard
                ? ServiceLocator.Current.GetInstance<DashboardViewModel>()
                : null;

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public string BusyMessage
        {
            get { return _busyMessage; }
            private set
            {
                _busyMessage = value;
                RaisePropertyChanged(() => BusyMessage);
            }
        }

        #region Commands

        private RelayCommand _createNewProjectCommand;
        private RelayCommand _connectCommand;
        private RelayCommand _disconnectCommand;
        private RelayCommand<ContentType> _showContentCommand;

        /// <summary>Opens the new-project wizard (one window, shown again on each use).</summary>
        public RelayCommand CreateNewProjectCommand =>
            _createNewProjectCommand ?? (_createNewProjectCommand = new RelayCommand(ExecuteCreateNewProject));

        /// <summary>Sends the configuration; the transfer bar confirms and picks A, B or both.</summary>
        public RelayCommand SendCommand => _transferControl.StartSend;

        /// <summary>Gets the configuration back from the controller.</summary>
        public RelayCommand GetCommand => _transferControl.StartGet;

        /// <summary>Shows the dashboard and starts monitoring the loaded project's controllers.</summary>
        public RelayCommand ConnectCommand =>
            _connectCommand ?? (_connectCommand = new RelayCommand(() =>
            {
                SelectedContent = ContentType.Dashboard;
                Dashboard.ConnectCommand.Execute(true);
            }, () => _isProjectLoaded));

        public RelayCommand DisconnectCommand =>
            _disconnectCommand ?? (_disconnectCommand = new RelayCommand(
                () => Dashboard?.ConnectCommand.Execute(false), () => Dashboard?.ConnectedStatus == true));

        /// <summary>Shows a screen: dashboard, configuration, operation, options or help.</summary>
        public RelayCommand<ContentType> ShowContentCommand =>
            _showContentCommand ?? (_showContentCommand = new RelayCommand<ContentType>(content => SelectedContent = content));

        private void ExecuteCreateNewProject()
        {
            _newProjectWindow = _newProjectWindow ?? new NewProjectView();
            _newProjectWindow.Owner = Application.Current.MainWindow;
            _newProjectWindow.Show();
        }

        #endregion

        private void OnReceiveViewModelMessage(ViewModelMessage message)
        {
            switch (message)
            {
                case ViewModelMessage.ApplicationBusy:
                case ViewModelMessage.SetApplicationBusy:
                case ViewModelMessage.ShowBusyIndicator:
                case ViewModelMessage.BusyIndicatorShow:
                case ViewModelMessage.ShowWaitCursor:
                    IsBusy = true;
                    break;

                case ViewModelMessage.ApplicationNotBusy:
                case ViewModelMessage.SetApplicationIdle:
                case ViewModelMessage.HideBusyIndicator:
                case ViewModelMessage.BusyIndicatorHide:
                case ViewModelMessage.SpinnerUp:
                case ViewModelMessage.UpdateTreeView:
                    IsBusy = false;
                    BusyMessage = string.Empty;
                    break;

                case ViewModelMessage.ProjectLoaded:
                    IsBusy = false;
                    BusyMessage = string.Empty;
                    OnProjectLoaded();
                    break;

                case ViewModelMessage.NoActiveProject:
                    _isProjectLoaded = false;
                    break;

                case ViewModelMessage.ActivateDashboard:
                case ViewModelMessage.RequestMemoryDebugData:
                    SelectedContent = ContentType.Dashboard;
                    break;

                case ViewModelMessage.EnableMainWindow:
                    Application.Current.MainWindow?.Activate();
                    break;

                case ViewModelMessage.NewProjectFormClose:
                    foreach (var window in Application.Current.Windows.OfType<Window>()
                                 .Where(w => w.DataContext is NewProjectViewModel))
                    {
                        window.Hide();
                    }
                    break;
            }
        }

        private void OnReceiveAnnotatedViewModelMessage(KeyValuePair<ViewModelMessage, string> message)
        {
            switch (message.Key)
            {
                case ViewModelMessage.LoadProjectStep:
                    IsBusy = true;
                    BusyMessage = message.Value;
                    break;

                case ViewModelMessage.BusyIndicatorMessageUpdate:
                    BusyMessage = message.Value;
                    break;

                case ViewModelMessage.SendMessageToMainView:
                case ViewModelMessage.InformationalMessage:
                    RadWindow.Alert(new DialogParameters
                    {
                        Owner = Application.Current.MainWindow,
                        Content = message.Value
                    });
                    break;
            }
        }

        /// <summary>
        /// A project is loaded: a dashboard made for another project is made anew for this one (a
        /// reload of the same project keeps it and its connection). After the first load, once
        /// the main window is up (its dialogs are owned by it), the automatic transfer the command
        /// line gave runs, and the configuration view model
        /// gets PinCodeItemChange, on which it ends the option (and starts monitoring when the
        /// settings ask for it). A failed transfer sets LastTransferOptionFailed
        /// (TransferControlViewModel), and with AutomaticShutdown the program ends after it.
        /// </summary>
        private void OnProjectLoaded()
        {
            _isProjectLoaded = true;

            if (SimpleIoc.Default.ContainsCreated<DashboardViewModel>() && _dashboardProject != _configProjects.SelectedProject)
            {
                ServiceLocator.Current.GetInstance<DashboardViewModel>().Cleanup();
                SimpleIoc.Default.Unregister<DashboardViewModel>();
                SimpleIoc.Default.Register<DashboardViewModel>();
                RaisePropertyChanged(() => Dashboard);
            }
            _dashboardProject = _configProjects.SelectedProject;

            if (_started) return;
            _started = true;
            DispatcherHelper.UIDispatcher.InvokeAsync(StartAutomaticTransfer, DispatcherPriority.ApplicationIdle);
        }

        private void StartAutomaticTransfer()
        {
            switch (Settings.Default.AutomaticTransferOption)
            {
                case AutomaticTransferOption.Send:
                    SiAuto.Main.LogMessage("Automatic transfer: send");
                    Messenger.Default.Send(ViewModelMessage.SendDataToServer);
                    break;
                case AutomaticTransferOption.Get:
                    SiAuto.Main.LogMessage("Automatic transfer: get");
                    Messenger.Default.Send(ViewModelMessage.GetDataFromServer);
                    break;
            }

            Messenger.Default.Send(ViewModelMessage.PinCodeItemChange);
        }
    }
}
