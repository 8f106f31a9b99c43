/*
 * Drives the project list in the configuration tool. It wraps the project collection from an
 * IConfigProjectService in a filtered, name-sorted CollectionViewSource and tracks the selected
 * project. Opening, deleting, renaming, copying, backing up and restoring projects each go through
 * a RadWindow dialog before calling the service. Settings.Default supplies the database folder and
 * last project at start, and is rewritten when either changes. Other view models are reached
 * through MvvmLight Messenger messages, and incoming messages are marshalled onto the UI thread
 * before they are handled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PAConfig.Controls;
using PAConfig.Properties;
using PAConfigData.Interfaces;
using PAConfigModel.Helpers;
using PAConfigModel.Interfaces;
using PACommon;
using Telerik.Windows.Controls;
using static Gurock.SmartInspect.SiAuto;
using Path = System.IO.Path;
using SelectionChangedEventArgs = Telerik.Windows.Controls.SelectionChangedEventArgs;

namespace PAConfig.ViewModel
{
	/// <summary>
	/// Exposes the project list and selection to the projects view, and turns dialog results into
	/// service calls and Messenger broadcasts.
	/// </summary>
	public class ConfigProjectsViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		#region Data Members

		/// <summary>
		/// Owns the project collection and every file operation, and raises OnConfigProjectUpdated
		/// when the collection changes.
		/// </summary>
		private readonly IConfigProjectService _configProjectService;

		/// <summary>
		/// Set to false before each ProjectExistDialog opens; the dialog gets this view model, and
		/// OnConflictDialogClosed reads the flag afterwards.
		/// </summary>
		private bool _overWriteExistingProject;

		#endregion

		#region Constructors

		/// <summary>
		///     Initializes a new instance of the ConfigProjectsViewModel class.
		/// </summary>
		public ConfigProjectsViewModel(IConfigProjectService configProjectService)
		{
			_configProjectService = configProjectService;

			// In the designer the list loads from the saved path at once and the first project is
			// selected, so the view shows sample data.
			if (IsInDesignMode) {
				_configProjectService.SetConfigProjectPath(
					Properties.Settings.Default.SelectedDatabasePath, (projects, error) => {
						ConfigProjects = new CollectionViewSource { Source = projects };
						ConfigProjects.Filter += ProjectsFilter;

						ConfigProjects.SortDescriptions.Add(
							new System.ComponentModel.SortDescription(
								"ProjectName",
								System.ComponentModel.ListSortDirection.Ascending));

						SelectedProject = projects[0];
					});
			}
			else {
				// At run time projects load only when a database folder has been saved; an empty
				// path leaves ConfigProjects null until a DataBaseFolder message arrives.
				if (Properties.Settings.Default.SelectedDatabasePath.Length > 0) {
					SetConfigProjectPath();
				}

				// Each registration wraps its handler in CheckBeginInvokeOnUI, because messages
				// may come from other threads while the handlers touch bindings and open dialogs.
				Messenger.Default.Register<PropertyChangedMessage<IProject>>(
					this,
					"newProject",
					action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnIProjectPropertyChanged(
						                                                action.Sender,
						                                                action.PropertyName,
						                                                action.NewValue)));

				Messenger.Default.Register<ViewModelMessage>(
					this,
					MessengerTokens.DatabaseActionToken,
					action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveViewModelMessage(action)));

				Messenger.Default.Register<KeyValuePair<ViewModelMessage, string>>(
					this,
					action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAnnotatedViewModelMessage(action)));

				Messenger.Default.Register<PropertyChangedMessage<string>>(
					this,
					action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnStringPropertyChanged(action.PropertyName, action.NewValue)));
			}

			// Subscribed in both designer and run-time mode so the view refreshes whenever the
			// service reports a change.
			_configProjectService.OnConfigProjectUpdated += ConfigProjectServiceOnConfigProjectUpdated;
		}

		public override void Cleanup()
		{
			Messenger.Default.Unregister<PropertyChangedMessage<IProject>>(this, "newProject");
			_configProjectService.OnConfigProjectUpdated -= ConfigProjectServiceOnConfigProjectUpdated;
			base.Cleanup();
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Replaced with a new instance on every reload, so SetConfigProjectPath raises a change
		/// for it to rebind the view.
		/// </summary>
		public CollectionViewSource ConfigProjects { get; set; }

		private IProject _selectedProject;

		public IProject SelectedProject
		{
			get { return _selectedProject; }
			set
			{
				// Returns early for the same instance so the PropertyChanged handler is not
				// attached twice and no duplicate messages are sent.
				if (_selectedProject == value)
					return;

				// Detaches from the outgoing project; SetSelectedProject attaches to the incoming
				// one.
				if (_selectedProject != null)
					_selectedProject.PropertyChanged -= SelectedProjectPropertyChanged;  

				var emtVersion = CommonFunctions.GetEMTVersion();

				// The comparison is false only when CreatedVersion is set and differs from the
				// running version. A null value or a null CreatedVersion gives null and skips the
				// backup. A project created in another version is backed up under
				// "<name>_<createdVersion>" before it is selected.
				if (value?.CreatedVersion?.Equals(emtVersion) == false)
				{
					_configProjectService.BackupProject(
						value,
						$"{value.ProjectName}_{value.CreatedVersion}",
						out string backupFile,
						true);
				}

				_selectedProject = value;
				SetSelectedProject();
			}
		}

		public string FilterText
		{
			get { return _filterText; }
			set
			{
				if (_filterText == value) return;
				_filterText = value;
				RaisePropertyChanged("FilterText");
				// Refreshing the view re-runs ProjectsFilter on every item with the new text.
				ConfigProjects?.View.Refresh();
			}
		}

		public bool OverWriteExistingProject
		{
			get { return _overWriteExistingProject; }
			set
			{
				// Raises a change on every set, even when the value is unchanged, so the dialog's
				// binding always resyncs.
				_overWriteExistingProject = value;
				RaisePropertyChanged("OverWriteExistingProject");
			}
		}

		#endregion

		#region Commands

		private RelayCommand _openProjectLocation;

		/// <summary>
		/// Hands the folder path of the selected project to Process.Start; the command is disabled
		/// while nothing is selected.
		/// </summary>
		public RelayCommand OpenProjectLocation => _openProjectLocation ?? (_openProjectLocation = new RelayCommand(
			                                           () => { Process.Start(SelectedProject.Path); },
			                                           () => SelectedProject != null));

		private RelayCommand _projectListLoadedCommand;

		public RelayCommand ProjectListLoadedCommand => _projectListLoadedCommand ??
		                                                (_projectListLoadedCommand = new RelayCommand(
			                                                 ExecuteProjectListLoadedCommand));

		/// <summary>
		/// Runs when the project list has loaded and reopens the last project if the
		/// OpenLastProject setting allows it.
		/// </summary>
		private void ExecuteProjectListLoadedCommand()
		{
			if (!Settings.Default.OpenLastProject) return;

			if (Settings.Default.CurrentProject == null) return;

			// Looks up the saved project in the service's collection, so the selection is the live
			// instance rather than the settings object.
			var projectIndex =
				_configProjectService.ConfigProjects.IndexOf((IProject)Settings.Default.CurrentProject);

			SelectedProject = projectIndex >= 0
				                  ? _configProjectService.ConfigProjects[projectIndex]
				                  : null;

			// If the remembered project is gone, the selection is null and the automatic transfer
			// option is reset to None and saved.
			if (SelectedProject != null) return;

			Settings.Default.AutomaticTransferOption = AutomaticTransferOption.None;
			Settings.Default.Save();
		}

		private RelayCommand _deleteProject;

		public RelayCommand DeleteProject => _deleteProject ?? (_deleteProject = new RelayCommand(
			                                     () => { RadWindow.Confirm(Strings.ProjectsViewModel_ConfirmDeleteProject, OnConfirmClosed); },
			                                     () => SelectedProject != null));

		private RelayCommand _renameProject;

		public RelayCommand RenameProject => _renameProject ?? (_renameProject = new RelayCommand(
			                                     DoRenameProject,
			                                     CanRenameProject));

		private RelayCommand _copyProject;

		public RelayCommand CopyProject => _copyProject ?? (_copyProject = new RelayCommand(
			                                   DoCopyProject,
			                                   CanCopyProject));

		private RelayCommand _backupProject;

		public RelayCommand BackupProject => _backupProject ?? (_backupProject = new RelayCommand(DoBackupProject, CanBackupProject));

		private RelayCommand _restoreBackup;

		public RelayCommand RestoreBackup => _restoreBackup ?? (_restoreBackup = new RelayCommand(
			                                     ExecuteRestoreBackup,
			                                     CanExecuteRestoreBackup));

		private void OnReceiveViewModelMessage(ViewModelMessage action)
		{
			switch (action)
			{
				// ReloadDatabase is only logged here; CreateBackupBeforeImport is accepted but
				// needs no action.
				case ViewModelMessage.ReloadDatabase:
					Main.LogDebug("Reload Database");
					break;

				case ViewModelMessage.CreateBackupBeforeImport:
					break;
			}
		}

		private void OnReceiveAnnotatedViewModelMessage(
			KeyValuePair<ViewModelMessage, string> message)
		{
			var action = message.Key;
			var path = message.Value;

			switch (action)
			{
				// Deletes only the first project whose Path matches the message path. Other view
				// models are told to reload only while a project is still selected.
				case ViewModelMessage.DeleteProject:
					var deletedPath = path;

					foreach (var project in _configProjectService.ConfigProjects)
					{
						if (project.Path != deletedPath)
							continue;

						_configProjectService.DeleteProject(project);
						break;
					}

					if (SelectedProject != null)
					{
						Messenger.Default.Send(ViewModelMessage.ReloadDatabase);
					}

					return;

				case ViewModelMessage.RestoreBackupProject:
					// The message value is treated as a backup directory and passed to the
					// service's directory-based RestoreBackup overload.
					var backupDir = new System.IO.DirectoryInfo(path);
					_configProjectService.RestoreBackup(backupDir);

					if (SelectedProject != null)
					{
						Messenger.Default.Send(ViewModelMessage.ReloadDatabase);
					}

					return;
			}
		}

		private bool CanRenameProject()
		{
			return (SelectedProject != null);
		}

		private void DoRenameProject()
		{
			RadWindow.Prompt(new DialogParameters
			{
				Content = Strings.ProjectsView_RenamePromptText,
				ContentStyle = Application.Current.Resources["CustomRadPromptStyle"] as Style,
				Header = Strings.ProjectsView_RenamePromptHeader,
				Owner = Application.Current.MainWindow,
				Closed = OnRenamePromptClosed
			});
		}

		/// <summary>
		/// A null DialogResult means the prompt closed without a button; false means it was
		/// cancelled.
		/// </summary>
		private void OnRenamePromptClosed(object sender, WindowClosedEventArgs e)
		{
			if (e.DialogResult == null)
				return;

			if (!e.DialogResult.Value || _selectedProject == null)
				return;

			// An empty name, or one equal to the current name under current-culture comparison,
			// leaves the project unchanged.
			if (string.IsNullOrEmpty(e.PromptResult) ||
			    e.PromptResult.Equals(SelectedProject.ProjectName, StringComparison.CurrentCulture))
				return;

			//if proposed name exists, try again
			if (!_configProjectService.RenameProject(SelectedProject, e.PromptResult, /* allowOverWrites*/ true))
			{
				// When the service refuses the name, the prompt reopens with the rejected name
				// prefilled and this same handler attached. The loop ends on success or cancel.
				RadWindow.Prompt(new DialogParameters
				{
					Content = Strings.ProjectsView_ProjectExistsPromptText,
					DefaultPromptResultValue = e.PromptResult,
					ContentStyle = Application.Current.Resources["CustomRadPromptStyle"] as Style,
					Header = Strings.ProjectsView_RenamePromptHeader,
					Owner = Application.Current.MainWindow,
					Closed = OnRenamePromptClosed
				});

				return;
			}

			// The rename-in-progress flag brackets the broadcast SelectedProject change so
			// listeners can tell a rename from a switch of project.
			_selectedProject.ProjectName = e.PromptResult;
			Messenger.Default.Send(true, MessengerTokens.SetRenameInProgress);
			RaisePropertyChanged("SelectedProject", null, _selectedProject, true);
			Messenger.Default.Send(false, MessengerTokens.SetRenameInProgress);
		}

		private bool CanCopyProject()
		{
			return (SelectedProject != null);
		}

		private void DoCopyProject()
		{
			RadWindow.Prompt(new DialogParameters
			{
				Content = Strings.ProjectsView_RenamePromptText,
				ContentStyle = Application.Current.Resources["CustomRadPromptStyle"] as Style,
				Header = Strings.ProjectsView_CopyPromptHeader,
				Owner = Application.Current.MainWindow,
				Closed = OnCopyPromptClosed
			});
		}

		private void OnCopyPromptClosed(object sender, WindowClosedEventArgs e)
		{
			if (e.DialogResult == null)
				return;

			if (!e.DialogResult.Value || _selectedProject == null)
				return;

			if (string.IsNullOrEmpty(e.PromptResult))
				return;

			// The copy target is a folder with the entered name under the service's ProjectPath.
			var projectPath = new System.IO.DirectoryInfo(Path.Combine(_configProjectService.ProjectPath, e.PromptResult));

			// A copy onto the source folder or under the source name is refused with an alert.
			if (projectPath.FullName.Equals(_selectedProject.Path) ||
			    e.PromptResult.Equals(_selectedProject.ProjectName))
			{
				RadWindow.Alert(new DialogParameters
				{
					Header = Strings.CopyProject_IllegalNameHeader,
					Content = Strings.CopyProjectIllegalNameMessage
				});
				return;
			}

			//proposed name exists, ask overwrite?
			if (_configProjectService.ProjectNameExists(
				    e.PromptResult,
				    out IProject existingProject) || projectPath.Exists)
			{
				// A name that the service already knows, or a folder that already exists, opens
				// the conflict dialog instead of copying. Its result is handled in
				// OnConflictDialogClosed.
				OverWriteExistingProject = false;

				var dialog = new ProjectExistDialog(this, e.PromptResult, existingProject?.Path ?? projectPath.FullName);
				dialog.Closed += OnConflictDialogClosed;
				dialog.ShowDialog();
				return;
			}

			// The final false asks for a copy without overwrite, since no conflict was found.
			_configProjectService.CopyProject(
				_selectedProject.Path,
				projectPath.FullName,
				e.PromptResult,
				false);
		}

		private void OnConflictDialogClosed(object sender, WindowClosedEventArgs e)
		{
			// Sent for every close, including cancel, so the main window is enabled again.
			Messenger.Default.Send(
				ViewModelMessage.EnableMainWindow);

			if (e.DialogResult == true)
			{
				Main.LogMessage("Dialog Closed with OK button");
				Main.LogString(Level.Debug, "Project Name", e.PromptResult);
				Main.LogBool(Level.Debug, "Overwrite existing project", OverWriteExistingProject);

				if (OverWriteExistingProject)
				{
					// With overwrite chosen, PromptResult is expected to hold a name and a path
					// separated by ';'. args[0] is used as the name and args[1] as the target
					// folder.
					var args = e.PromptResult.Split(';');
					var projectPath = new System.IO.DirectoryInfo(args[1]);

					if (projectPath.FullName.Equals(_selectedProject.Path) ||
					    args[0].Equals(_selectedProject.ProjectName))
					{
						RadWindow.Alert(
							new DialogParameters
							{
								Header = Strings.CopyProject_IllegalNameHeader,
								Content = Strings.CopyProjectIllegalNameMessage
							});
						return;
					}

					_configProjectService.CopyProject(
						_selectedProject.Path,
						projectPath.FullName,
						args[0],
						true);
				}
				else
				{
					// Without overwrite, PromptResult is taken as a new name. It goes through the
					// same checks as OnCopyPromptClosed, so a new conflict reopens the dialog with
					// this handler again.
					var proposedPath = Path.Combine(_configProjectService.ProjectPath, e.PromptResult);
					var projectPath = new System.IO.DirectoryInfo(proposedPath);

					if (projectPath.FullName.Equals(_selectedProject.Path) ||
					    e.PromptResult.Equals(_selectedProject.ProjectName))
					{
						RadWindow.Alert(
							new DialogParameters
							{
								Header = Strings.CopyProject_IllegalNameHeader,
								Content = Strings.CopyProjectIllegalNameMessage
							});
						return;
					}

					//proposed name exists, ask overwrite?
					if (_configProjectService.ProjectNameExists(e.PromptResult, out IProject existingProject) ||
					    projectPath.Exists)
					{
						OverWriteExistingProject = false;

						var dialog = new ProjectExistDialog(
							this,
							e.PromptResult,
							existingProject?.Path ?? projectPath.FullName);

						dialog.Closed += OnConflictDialogClosed;
						dialog.ShowDialog();
						return;
					}

					_configProjectService.CopyProject(
						_selectedProject.Path,
						projectPath.FullName,
						e.PromptResult,
						false);
				}


			}
		}

		private bool CanBackupProject()
		{
			return (SelectedProject != null);
		}

		private void DoBackupProject()
		{
			Main.EnterMethod(this, "DoBackupProject");

			try
			{
				// Dots separate the time parts because ':' is not allowed in Windows file names.
				// For example, project "Plant" gives "Plant_" followed by the date and time stamp.
				var dateString = $"{DateTime.Now:yyyy-MM-dd_HH.mm.ss}";

				var backupFile = $"{SelectedProject.ProjectName}_{dateString}";

				// The service reports success through its return value and gives the archive name
				// through the out parameter; the name is shown in the success alert.
				if (_configProjectService.BackupProject(
					SelectedProject,
					backupFile,
					out string archiveName,
					false))
				{

					var message = new EditErrorMessage(
						Strings.BackupProject_ProjectBackupSuccessMessage,
						archiveName);

					RadWindow.Alert(new DialogParameters
					{
						Owner = Application.Current.MainWindow,
						Content = message,
						IconTemplate = Application.Current.Resources["CheckIconTemplate"] as DataTemplate,
						Header = Strings.BackupProject_ProjectBackupHeader,
						ContentStyle = Application.Current.Resources["CustomRadAlertStyle200x600"] as Style
					});

				}
				else
				{
					AlertBackupError("Could not create backup file");
				}
			}
			catch (Exception e)
			{
				// Exceptions from the service are caught and shown in the same alert used for a
				// false return, so the command does not throw into WPF.
				AlertBackupError(e.Message);
			}
			finally
			{
				Main.LeaveMethod(this, "DoBackupProject");
			}

		}

		private static void AlertBackupError(string message)
		{
			RadWindow.Alert(
				new DialogParameters
				{
					Header = "Failed creating backup",
					Content = message,
					Owner = Application.Current.MainWindow,
					ContentStyle = Application.Current.Resources["CustomRadAlertStyle200x600"] as Style
				});
		}

		/// <summary>
		/// Set by OnBackupRestoreConfirmClosed and read in the same Closed callback straight
		/// afterwards; it is reset before each confirmation.
		/// </summary>
		private bool _restoreConfirmed;

		private bool CanExecuteRestoreBackup()
		{
			// The Restore command is enabled only when the service reports a backup for the
			// current selection.
			return _configProjectService.ProjectBackupExists(SelectedProject);
		}

		private void ExecuteRestoreBackup()
		{
			// The file picker starts in the project's "backup" subfolder.
			var backupPath = System.IO.Path.Combine(SelectedProject.Path, "backup");
			var backupFile = GetBackupFile(backupPath);

			Main.LogString(Level.Debug, "Selected Backup File", backupFile);

			if (!_configProjectService.IsValidBackup(backupFile))
				return;

			_restoreConfirmed = false;
			// The path is captured before the dialog opens, so the restore targets the project
			// that was selected when the command ran.
			var projectPath = SelectedProject.Path;

			RadWindow.Confirm(new DialogParameters
			{
				Header = Strings.ProjectsViewModel_RestoreConfirmHeader,
				Content = Strings.ProjectsViewModel_RestoreConfirmText,
				Owner = Application.Current.MainWindow,
				Closed = (sender, e) =>
				{
					// Records the dialog result first; the restore runs only when it was confirmed
					// and the service reports success.
					OnBackupRestoreConfirmClosed(sender, e);

					if (!_restoreConfirmed)
						return;

					if (!_configProjectService.RestoreBackup(
						projectPath,
						backupFile))
						return;
					Main.LogMessage("Database file restored from archive. Reloading project");
					Messenger.Default.Send(ViewModelMessage.ReloadDatabase);
				}
			});
		}

		/// <summary>
		/// Returns the chosen file path, or an empty string when the picker is cancelled.
		/// </summary>
		private static string GetBackupFile(string backupPath)
		{
			string fileName = "";

			using (var openFileDialog = new System.Windows.Forms.OpenFileDialog
			{
				InitialDirectory = backupPath,
				Title = "Select Archive to Restore",
				Filter = "Backup files (*.zip)|*.zip|All files (*.*)|*.*",
				FilterIndex = 1
			})
			{
				if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					fileName = openFileDialog.FileName;
			}

			return fileName;
		}

		private void OnBackupRestoreConfirmClosed(object sender, WindowClosedEventArgs e)
		{
			// A null result, from closing without a button, counts as not confirmed.
			_restoreConfirmed = e.DialogResult.GetValueOrDefault();
		}

		#endregion

		#region Private functions

		/// <summary>
		/// Announces the new selection: preview-related features are switched on or off,
		/// ProjectChanged is sent, and the project is saved as the startup project. A null
		/// selection sends only NoActiveProject.
		/// </summary>
		private void SetSelectedProject()
		{
			if (_selectedProject != null)
			{
				_selectedProject.PropertyChanged += SelectedProjectPropertyChanged;

				if (!IsInDesignMode)
				{
					// Assumes every selected project is a PAConfigData.Projects.Project, since
					// TempFileExist is read through this cast.
					if ((_selectedProject as PAConfigData.Projects.Project).TempFileExist)
						Messenger.Default.Send(ViewModelMessage.EnablePreviewRelated);
					else
						Messenger.Default.Send(ViewModelMessage.DisablePreviewRelated);

					Messenger.Default.Send(ViewModelMessage.ProjectChanged);

					// Remembered as App.SetStartupProject does, so the next start opens it again.
					Settings.Default.CurrentProject.ProjectName = _selectedProject.ProjectName;
					Settings.Default.CurrentProject.Path = _selectedProject.Path;
					Settings.Default.Save();
				}

				Main.LogObject(
						   Level.Debug, 
						   "_selectedProject", 
						   _selectedProject);

				// Broadcast through Messenger, so other view models get a PropertyChangedMessage
				// with the new project.
				RaisePropertyChanged("SelectedProject", null, _selectedProject, true);
			}
			else
			{
				Messenger.Default.Send(ViewModelMessage.NoActiveProject);
			}
		}

		private void SelectedProjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only comment edits are saved through the service and broadcast again; other property
			// changes on the project are ignored here.
			if (e.PropertyName == "ProjectComment")
			{
				_configProjectService.SetProjectComment(
					(IProject)sender,
					((IProject)sender).ProjectComment);

				RaisePropertyChanged(e.PropertyName, null, ((IProject)sender).ProjectComment, true);
			}
		}

		private void SetConfigProjectPath()
		{
			// The service calls back with the loaded projects, and the callback rebuilds the view
			// with the name filter and an ascending sort on ProjectName.
			_configProjectService.SetConfigProjectPath(
				Properties.Settings.Default.SelectedDatabasePath,
				(projects, error) => {
					ConfigProjects = new CollectionViewSource { Source = projects };
					ConfigProjects.Filter += ProjectsFilter;

					ConfigProjects.SortDescriptions.Add(
						new System.ComponentModel.SortDescription(
							"ProjectName",
							System.ComponentModel.ListSortDirection.Ascending));
					RaisePropertyChanged("ConfigProjects");
				});
		}

		/// <summary>
		/// Only a DataBaseFolder change acts: the new folder is saved to settings, then the project
		/// list is reloaded from it.
		/// </summary>
		private void OnStringPropertyChanged(string propertyName, string newValue)
		{
			if (propertyName != "DataBaseFolder")
				return;

			Settings.Default.SelectedDatabasePath = newValue;
			Settings.Default.Save();
			SetConfigProjectPath();
		}

		/// <summary>
		/// Lets other view models set the selection by broadcasting a SelectedProject change on the
		/// "newProject" token.
		/// </summary>
		private void OnIProjectPropertyChanged(object sender, string propertyName, IProject newValue)
		{
			if (propertyName == "SelectedProject")
				SelectedProject = newValue;
		}

		private void ProjectsFilter(object sender, FilterEventArgs e)
		{
			e.Accepted = ProjectsFilter(e.Item);
		}

		//separates the actual search filter query into another function
		private bool ProjectsFilter(object item)
		{
			// Matches case-insensitively anywhere in the name. For example, "pump" accepts "Main
			// Pump". The empty default text accepts every project, and items that are not IProject
			// are rejected.
			return (item as IProject)?.ProjectName.ToLower().Contains(FilterText.ToLower()) ?? false;
		}

		private void ConfigProjectServiceOnConfigProjectUpdated(
			object sender, ConfigProjectUpdatedEventArgs e)
		{
			// A null check is needed because the service may raise the event before any list has
			// loaded.
			ConfigProjects?.View.Refresh();

			// Only imports ask other view models to reload; other update types just refresh the
			// filtered view.
			if (e.ConfigProjectUpdateType == ConfigProjectUpdateType.Imported)
				Messenger.Default.Send(ViewModelMessage.ReloadDatabase);
		}

		private string _filterText = string.Empty;

		private void OnConfirmClosed(object sender, WindowClosedEventArgs e)
		{
			Main.EnterMethod(Level.Debug, this, "OnConfirmClosed");

			if (e.DialogResult == null)
				return;

			// Deletion goes ahead only when Yes was chosen and a project is still selected.
			if (!(e.DialogResult ?? false) || _selectedProject == null)
				return;

			try
			{
                Main.LogObject(Level.Verbose, "DeleteProject", _selectedProject);
				// The selection is cleared only when the service reports the delete succeeded, but
				// NoActiveProject is sent either way.
				if (_configProjectService.DeleteProject(_selectedProject))
					SelectedProject = null;

				Messenger.Default.Send(ViewModelMessage.NoActiveProject);
			}
			catch (Exception ex)
			{
				// Errors from the service are logged and shown to the user instead of being thrown
				// out of the dialog callback.
				Main.LogException("DeleteProject", ex);
				RadWindow.Alert(new DialogParameters
				{
					Owner = Application.Current.MainWindow, Content = ex.Message
				});
			}
			finally
			{
				Main.LeaveMethod(Level.Debug, this, "OnConfirmClosed");
			}
		}

		#endregion
	}
}
