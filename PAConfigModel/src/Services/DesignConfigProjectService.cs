using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using PAConfigData.Interfaces;
using PAConfigData.Providers;
using PAConfigModel.Helpers;
using PAConfigModel.Interfaces;

namespace PAConfigModel.Services
{

    /// <seealso cref="PAConfigModel.Interfaces.IConfigProjectService" />
    public class DesignConfigProjectService : IConfigProjectService
    {

        #region Properties

        /// <summary>
        /// The _config projects.
        /// </summary>
        private readonly List<IProject> _configProjects = new List<IProject>();
        /// <summary>
        /// Kept only to satisfy the constructor signature used by the IoC container; no method in
        /// this class calls it.
        /// </summary>
        private readonly IConfigProjectFileService _configProjectFileService;

        /// <summary>
        /// The event on config project updated.
        /// </summary>
        public event EventHandler<ConfigProjectUpdatedEventArgs> OnConfigProjectUpdated;

        /// <summary>
        /// Gets the path for the project folder/directory.
        /// </summary>
        /// <value>The project path.</value>
        public string ProjectPath
        {
            // Empty path because the design-time projects are never read from disk.
            get { return ""; }
        }


        /// <summary>
        /// Gets the config projects.
        /// </summary>
        /// <value>The config projects.</value>
        public ReadOnlyCollection<IProject> ConfigProjects
        {
            // The list is readonly and always initialized, so the fallback branch only guards
            // against a null field.
            get { return _configProjects?.AsReadOnly() ?? new List<IProject>().AsReadOnly(); }
        }

        /// <summary>
        /// Initializes a new instance of the configuration project service. To be used by the IoC infracstructure.
        /// </summary>
        /// <param name="configProjectFileService">The configuration project file service.</param>
        public DesignConfigProjectService(IConfigProjectFileService configProjectFileService)
        {
            // Stored without a null check.
            this._configProjectFileService = configProjectFileService;
        }

        #endregion


        /// <summary>
        /// Sets the path and reads config projects contained in the folder.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="callback">The callback.</param>
        public void SetConfigProjectPath(string path, Action<ReadOnlyCollection<IProject>, Exception> callback)
        {
            // Cleared first so repeated calls keep exactly the three sample projects instead of
            // appending duplicates.
            _configProjects.Clear();
            // The sample paths need not exist; nothing in this class reads them.
            _configProjects.Add(new PAConfigData.Projects.Project("01Project 1", @"c:\Users\jdoe\OneDrive - Example Company\Dokumenter\Exigo\1.4\Projects\20191225_Sample Ship_1219")
            {
                ProjectComment = "Project Comment",
                AudioDeviceMode = "Voice",
                ConfigFileName = "config.data.zdb",
                CreatedVersion = "1.5.1.99",
                CreatedDate = "04.02.2020",
                LastUpdated = "04.02.2020",
                UseGroupByType = false,
                SystemIdIndex = 1,
                DirnoRangeIndex = 0,
                RackMissingReporting = "in_primary",
                PanelsMissingReporting = "in_primary",
                KitsMissingReporting = "in_primary",
                RequestControllerReboot = false,
                DelayMissingReport = false,
                UseMib2Profile = true,
                VolOverridePriority = 80,
                ConfigSystems = new ObservableCollection<System.ComponentModel.INotifyPropertyChanged>()
            });
            // The created version differs from the other samples so version display and ordering
            // can be seen in the designer.
            _configProjects.Add(new PAConfigData.Projects.Project("01Project 2", @"c:\Users\jdoe\OneDrive - Example Company\Dokumenter\Exigo\1.4\Projects\AVC1")
            {
                ProjectComment = "Project Comment",
                AudioDeviceMode = "Voice",
                ConfigFileName = "config.data.zdb",
                CreatedVersion= "10.5.3.99",
                CreatedDate = "04.02.2020",
                LastUpdated = "04.02.2020",
                UseGroupByType = false,
                SystemIdIndex = 1,
                DirnoRangeIndex = 0,
                RackMissingReporting = "in_primary",
                PanelsMissingReporting = "in_primary",
                KitsMissingReporting = "in_primary",
                RequestControllerReboot = false,
                DelayMissingReport = false,
                UseMib2Profile = true,
                VolOverridePriority = 80,
                ConfigSystems = new ObservableCollection<System.ComponentModel.INotifyPropertyChanged>()
            });
            // The "00" prefix and the empty comment give the designer a project that sorts
            // differently and one with no comment to render.
            _configProjects.Add(new PAConfigData.Projects.Project("00Project 3", @"c:\Users\jdoe\OneDrive - Example Company\Dokumenter\Exigo\1.4\Projects\SamplePlatform")
            {
                ProjectComment = "",
                AudioDeviceMode = "Voice",
                ConfigFileName = "config.data.zdb",
                CreatedVersion = "1.5.3.99",
                CreatedDate = "04.02.2020 12:00:23",
                LastUpdated = "04.02.2020 13:00:55",
                UseGroupByType = false,
                SystemIdIndex = 1,
                DirnoRangeIndex = 0,
                RackMissingReporting = "in_primary",
                PanelsMissingReporting = "in_primary",
                KitsMissingReporting = "in_primary",
                RequestControllerReboot = false,
                DelayMissingReport = false,
                UseMib2Profile = true,
                VolOverridePriority = 80,
                ConfigSystems = new ObservableCollection<System.ComponentModel.INotifyPropertyChanged>()
            });
            // Invoked synchronously with a null exception, so callers see success before this
            // method returns.
            callback(ConfigProjects, null);
        }


        /// <summary>
        /// Scans a directory for config project file (*.apc) and sets up their paths.
        /// </summary>
        /// <param name="di">The di.</param>
        public void ScanDirectory(DirectoryInfo di) { }

        /// <summary>
        /// Scans the project directory.
        /// </summary>
        /// <param name="di">The di.</param>
        public void ScanProjectDirectory(DirectoryInfo di) { }

        /// <summary>
        /// Adds the config project.
        /// </summary>
        /// <param name="project">The project.</param>
        public bool AddConfigProject(IProject project)
        {
            // Nothing is stored; the project is not added to the sample list.
            return true;
        }

        /// <summary>
        /// Copies the files.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        public bool CopyFiles(DirectoryInfo source, DirectoryInfo target)
        {
            return true;
        }

        /// <summary>
        /// Copies the project.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="newProjectName">New name of the project.</param>
        /// <param name="overWrite">if set to <c>true</c> [over write].</param>
        public bool CopyProject(string sourcePath, string targetPath, string newProjectName, bool overWrite = false)
        {
            return true;
        }

        /// <summary>
        /// Creates the config project.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="callback">The callback.</param>
        public void CreateConfigProject(string name, Action<IProject, Exception> callback) { }

        /// <summary>
        /// Deletes the project.
        /// </summary>
        /// <param name="project">The project.</param>
        public bool DeleteProject(IProject project)
        {
            return true;
        }

        /// <summary>
        /// Empties the config projects.
        /// </summary>
        public bool EmptyConfigProjects()
        {
            return true;
        }

        /// <summary>
        /// Gets the autoload files.
        /// </summary>
        /// <param name="systemType">Name of file in product directory</param>
        public DirectoryInfo GetAutoloadFiles(string systemType)
        {
            // Resolves relative to the grandparent of the parent of the working directory, so the
            // result depends on where the process starts; from a\b\c\d it gives
            // a\ProgramData\Autoload\systemType.
            return new DirectoryInfo(Path.Combine(Directory.GetParent(Environment.CurrentDirectory).Parent.Parent.FullName, @"ProgramData\Autoload", systemType));
        }

        /// <summary>
        /// Renames the project.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="newName">The new name.</param>
        /// <param name="moveProjectFiles">if set to <c>true</c> [move project files].</param>
        public bool RenameProject(IProject project, string newName, bool moveProjectFiles = false)
        {
            return true;
        }

        /// <summary>
        /// Creates the new project.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="parameters">Parameter holder for new project creation</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="projectComment">The project comment.</param>
        /// <param name="systemType">Type of the system.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        public void CreateNewProject(DirectoryInfo target, ProjectParameters parameters, string projectName, string projectComment, string systemType, bool overwrite = false) { }


        /// <summary>
        /// Project name already exists
        /// </summary>
        public bool ProjectNameExists(string name, out IProject existingProject)
        {
            existingProject = null;
            // Never reports a clash, so design-time name validation always passes.
            return false;
        }

        /// <summary>
        /// Sets the project comment.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="projectComment">The project comment.</param>
        public void SetProjectComment(IProject project, string projectComment) { }

        /// <summary>
        /// Creates a backup of the project
        /// </summary>
        public bool BackupProject(IProject project, string backupFileName, out string backupFile, bool overWrite = false)
        {
            // No backup is written; the out value is empty but the call still reports success.
            backupFile = "";
            return true;
        }

        /// <summary>
        /// Does the project backup exist
        /// </summary>
        public bool ProjectBackupExists(IProject project)
        {
            return true;
        }

        /// <summary>
        /// Is the given backupfile valid
        /// </summary>
        public bool IsValidBackup(string backupFile)
        {
            return true;
        }

        /// <summary>
        /// Restores the the files from the backupFile to destinationPath
        /// </summary>
        public bool RestoreBackup(string desinationPath, string backupFile)
        {
            return true;
        }

        public void ScanProjectDirectory(DirectoryInfo di, out IProject project) { project = null; }

        public void SetProjectName(IProject project, string projectName) { }

        public void SetCreatedVersion(IProject project, string version) { }

        public void SetCreatedDate(IProject project, string createdDate) { }

        public void SetModifiedDate(IProject project, string modifiedDate) { }

        public bool BackupProject(DirectoryInfo projectPath) { return true; }

        public void RestoreBackup(DirectoryInfo projectPath) { }

        public void AddAndGetFromServer(string ipAddressA, string ipAddressB, string projectPath, string dataPath, bool overWrite) { }
    }
}
