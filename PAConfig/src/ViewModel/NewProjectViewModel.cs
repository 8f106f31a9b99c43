using System.Collections.Generic;
using System.IO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Gurock.SmartInspect;
using PACommon;
using PAConfig.Properties;
using PAConfigData.Providers;
using PAConfigModel.Interfaces;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// The new-project wizard (NewProjectView and its pages). The project page names the project
    /// and picks how it is made (ProjectType); a new project then goes through system type,
    /// system setup, defaults, features and summary, a project read from a controller through
    /// system type and the controller addresses, and an imported one through the import page.
    /// Finish makes the project in the projects folder: from the templates
    /// (IConfigProjectService.CreateNewProject), from a controller (AddAndGetFromServer) or as a
    /// copy of the imported project. The projects list then selects it.
    /// </summary>
    public class NewProjectViewModel : ViewModelBase
    {
        private readonly IConfigProjectService _configProjectService;
        private readonly IConfigProjectFileService _configProjectFileService;
        private readonly Stack<ProjectWizardState> _previousStates = new Stack<ProjectWizardState>();

        private ProjectWizardState _state;
        private ProjectType _projectType;
        private PaSystemType _systemType;
        private string _projectName = string.Empty;
        private string _projectComment = string.Empty;
        private string _sourcePath;
        private string _importError = string.Empty;
        private bool _overwriteExisting;
        private ProjectParameters _parameters;

        public NewProjectViewModel(IConfigProjectService configProjectService, IConfigProjectFileService configProjectFileService)
        {
            _configProjectService = configProjectService;
            _configProjectFileService = configProjectFileService;
            Reset();

            // The form closes when it is cancelled, finished, or when the new project's data is
            // being written; the next use starts on the first page. That last message comes from a
            // worker thread while Finish waits for it, and the wizard's state is only read on the
            // UI thread after that, so the state is reset where the message arrives.
            Messenger.Default.Register<ViewModelMessage>(this, action =>
            {
                if (action == ViewModelMessage.NewProjectFormClose) Reset();
            });
        }

        public override void Cleanup()
        {
            Messenger.Default.Unregister<ViewModelMessage>(this);
            base.Cleanup();
        }

        #region Properties

        public ProjectWizardState State
        {
            get { return _state; }
            private set { Set(() => State, ref _state, value); }
        }

        public ProjectType ProjectType
        {
            get { return _projectType; }
            set { Set(() => ProjectType, ref _projectType, value); }
        }

        public PaSystemType SystemType
        {
            get { return _systemType; }
            set { Set(() => SystemType, ref _systemType, value); }
        }

        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                if (Set(() => ProjectName, ref _projectName, value?.Trim() ?? string.Empty))
                    RaisePropertyChanged(() => ProjectExists);
            }
        }

        public string ProjectComment
        {
            get { return _projectComment; }
            set { Set(() => ProjectComment, ref _projectComment, value); }
        }

        /// <summary>The folder of the project being imported.</summary>
        public string SourcePath
        {
            get { return _sourcePath; }
            private set { Set(() => SourcePath, ref _sourcePath, value); }
        }

        /// <summary>Why the import cannot go on; empty when it can.</summary>
        public string ImportError
        {
            get { return _importError; }
            set { Set(() => ImportError, ref _importError, value); }
        }

        /// <summary>A project of this name (or its folder) exists already.</summary>
        public bool ProjectExists =>
            !string.IsNullOrEmpty(ProjectName) &&
            (_configProjectService.ProjectNameExists(ProjectName, out _) || Directory.Exists(TargetPath));

        /// <summary>Asked for when the project exists: the new one replaces it.</summary>
        public bool OverwriteExisting
        {
            get { return _overwriteExisting; }
            set { Set(() => OverwriteExisting, ref _overwriteExisting, value); }
        }

        /// <summary>The addresses, system ids, defaults and features the new project is made with.</summary>
        public ProjectParameters Parameters
        {
            get { return _parameters; }
            private set { Set(() => Parameters, ref _parameters, value); }
        }

        public IEnumerable<string> NtpRegions => CommonFunctions.GetNtpRegions();

        private string TargetPath => Path.Combine(_configProjectService.ProjectPath ?? Settings.Default.SelectedDatabasePath, ProjectName);

        /// <summary>The template folder name (Autoload) of the chosen system type.</summary>
        private string SystemTypeName => (SystemType == PaSystemType.DualSystem ? PACommon.SystemType.ABSystem : PACommon.SystemType.StandAlone).ToString();

        #endregion

        #region Commands

        private RelayCommand _nextCommand;
        private RelayCommand _backCommand;
        private RelayCommand _finishCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand<string> _setProjectNameSetCommand;
        private RelayCommand<string> _setSourcePathCommand;
        private RelayCommand<string> _checkIfDbFileExistsCommand;

        public RelayCommand NextCommand => _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNext, CanExecuteNext));

        public RelayCommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(
            () => State = _previousStates.Pop(), () => _previousStates.Count > 0));

        public RelayCommand FinishCommand => _finishCommand ?? (_finishCommand = new RelayCommand(ExecuteFinish, CanExecuteFinish));

        public RelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(
            () => Messenger.Default.Send(ViewModelMessage.NewProjectFormClose)));

        /// <summary>The import page hands on the name read from the imported project file.</summary>
        public RelayCommand<string> SetProjectNameSetCommand => _setProjectNameSetCommand ??
            (_setProjectNameSetCommand = new RelayCommand<string>(name => ProjectName = name));

        /// <summary>The import page hands on the imported project's folder.</summary>
        public RelayCommand<string> SetSourcePathCommand => _setSourcePathCommand ??
            (_setSourcePathCommand = new RelayCommand<string>(path => SourcePath = path));

        /// <summary>Each database file the imported project names must be in its folder.</summary>
        public RelayCommand<string> CheckIfDbFileExistsCommand => _checkIfDbFileExistsCommand ??
            (_checkIfDbFileExistsCommand = new RelayCommand<string>(ExecuteCheckIfDbFileExists));

        #endregion

        private void Reset()
        {
            _previousStates.Clear();
            State = ProjectWizardState.ProjectDatabaseState;
            ProjectType = ProjectType.NewFromScratch;
            SystemType = PaSystemType.SingleSystem;
            ProjectName = string.Empty;
            ProjectComment = string.Empty;
            SourcePath = null;
            ImportError = string.Empty;
            OverwriteExisting = false;
            Parameters = new ProjectParameters { SystemAid = 1, SystemBid = 2 };
        }

        private bool NameAccepted => !string.IsNullOrEmpty(ProjectName) &&
                                     ProjectName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
                                     (OverwriteExisting || !ProjectExists);

        private bool CanExecuteNext()
        {
            switch (State)
            {
                case ProjectWizardState.ProjectDatabaseState:
                    return NameAccepted || ProjectType == ProjectType.ImportExisting;
                case ProjectWizardState.ProjectSystemTypeState:
                case ProjectWizardState.ProjectSystemSetupState:
                case ProjectWizardState.ProjectDefaultsState:
                case ProjectWizardState.ProjectFeaturesState:
                    return true;
                default:
                    return false;
            }
        }

        private void ExecuteNext()
        {
            _previousStates.Push(State);
            switch (State)
            {
                case ProjectWizardState.ProjectDatabaseState:
                    State = ProjectType == ProjectType.ImportExisting
                        ? ProjectWizardState.ProjectImportDatabaseState
                        : ProjectWizardState.ProjectSystemTypeState;
                    break;
                case ProjectWizardState.ProjectSystemTypeState:
                    State = ProjectType == ProjectType.ConnectAndGet
                        ? ProjectWizardState.ProjectConnectAndGetState
                        : ProjectWizardState.ProjectSystemSetupState;
                    break;
                default:
                    State = State + 1;
                    break;
            }
        }

        private bool CanExecuteFinish()
        {
            switch (State)
            {
                case ProjectWizardState.ProjectSummaryState:
                    return NameAccepted;
                case ProjectWizardState.ProjectConnectAndGetState:
                    return NameAccepted && !string.IsNullOrEmpty(Parameters.IpAddressA);
                case ProjectWizardState.ProjectImportDatabaseState:
                    return NameAccepted && !string.IsNullOrEmpty(SourcePath) && string.IsNullOrEmpty(ImportError);
                default:
                    return false;
            }
        }

        private void ExecuteFinish()
        {
            var target = new DirectoryInfo(TargetPath);
            SiAuto.Main.LogString(Level.Message, "New project", target.FullName);

            switch (ProjectType)
            {
                case ProjectType.NewFromScratch:
                    _configProjectService.CreateNewProject(target, Parameters, ProjectName, ProjectComment, SystemTypeName, OverwriteExisting);
                    break;

                case ProjectType.ConnectAndGet:
                    // The controller's configuration is read into a copy of the system type's
                    // template project.
                    _configProjectService.CopyFiles(_configProjectService.GetAutoloadFiles(SystemTypeName), target);
                    _configProjectFileService.SetProjectName(ProjectName, target.FullName, false);
                    _configProjectFileService.SetProjectComment(ProjectComment, target.FullName);
                    _configProjectService.AddAndGetFromServer(Parameters.IpAddressA, Parameters.IpAddressB, target.FullName, target.FullName, OverwriteExisting);
                    break;

                case ProjectType.ImportExisting:
                    _configProjectService.CopyProject(SourcePath, target.FullName, ProjectName, OverwriteExisting);
                    break;
            }

            Messenger.Default.Send(ViewModelMessage.NewProjectFormClose);
        }

        private void ExecuteCheckIfDbFileExists(string dataBaseFile)
        {
            if (string.IsNullOrEmpty(SourcePath) || !File.Exists(Path.Combine(SourcePath, dataBaseFile ?? string.Empty)))
            {
                ImportError = string.Format("{0}: {1}", Strings.NewProjectsView_ImportDatabaseHeader, dataBaseFile);
            }
        }
    }
}
