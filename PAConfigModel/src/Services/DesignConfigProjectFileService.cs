using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using PAConfigData;
using PAConfigData.Interfaces;
using PAConfigData.Providers;
using PAConfigModel.Interfaces;

namespace PAConfigModel.Services
{
    /// <seealso cref="PAConfigModel.Interfaces.IConfigProjectFileService" />
    public class DesignConfigProjectFileService : IConfigProjectFileService
    {
        /// <summary>
        /// Backups the project.
        /// </summary>
        /// <param name="projectPath">The project path.</param>
        public void BackupProject(DirectoryInfo projectPath) { }

        /// <summary>
        /// Adds and gets data as an asynchronous operation.
        /// </summary>
        /// <param name="ipAddressA">The ip address a.</param>
        /// <param name="ipAddressB">The ip address b.</param>
        /// <param name="path">The path.</param>
        /// <param name="dataPath">The data path.</param>
        /// <param name="overWrite">if set to <c>true</c> [over write].</param>
        public Task<bool> AddAndGetDataAsync(string ipAddressA, string ipAddressB, string path, string dataPath, bool overWrite)
        {
            // Design-time stub that does no I/O and always reports success, so views can bind to a
            // completed task.
            return Task.Run(() => true);
        }

        /// <summary>
        /// Adds the data to a new config database file.
        /// </summary>
        /// <param name="databasePath">The database path.</param>
        public Task<bool> AddDataAsync(string databasePath, ProjectParameters parameters)
        {
            // Always reports success without creating a database file; the parameters are ignored.
            return Task.Run(() => true);
        }

        /// <summary>
        /// Deletes the project files from the disk.
        /// </summary>
        /// <param name="projectPath">The project path.</param>
        public bool DeleteProjectFromDisk(string projectPath)
        {
            // Nothing is deleted; true is returned so design-time callers take the success path.
            return true;
        }

        /// <summary>
        /// Reads a Project file from the DesignConfigProject class.
        /// </summary>
        /// <param name="projectFile">The project file.</param>
        public IProject ReadProjectFile(FileInfo projectFile)
        {
            // Returns fixed sample data regardless of the file passed in, so the designer always
            // has one populated project to show.
            return new PAConfigData.Projects.Project("New Project", "Project Path")
            {
                ProjectComment = "Project Comment",
                AudioDeviceMode = "Voice",
                ConfigFileName = "config.data.zdb",
                CreatedVersion = "1.5.2.99",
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
            };
        }

        /// <summary>
        /// Restores the backup.
        /// </summary>
        /// <param name="projectPath">The project path.</param>
        public void RestoreBackup(DirectoryInfo projectPath) { }

        /// <summary>
        /// Saves the name of the project element.
        /// </summary>
        /// <param name="projectFile">The project file.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="setValue">The set value.</param>
        public void SaveProjectElementName(FileInfo projectFile, string elementName, object setValue) { }

        /// <summary>
        /// Sets the config system element.
        /// </summary>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="setValue">The set value.</param>
        public void SetConfigSystemElement(string elementName, object setValue, string path) { }

        /// <summary>
        /// Sets the project comment.
        /// </summary>
        /// <param name="text">The text.</param>
        public void SetProjectComment(string text, string path) { }

        /// <summary>
        /// Sets the name of the project.
        /// </summary>
        /// <param name="newProjectName">New name of the project.</param>
        public bool SetProjectName(string newProjectName, string path, bool verifyProjectName = true)
        {
            // Always accepts the new name; no file is touched and verifyProjectName has no effect
            // here.
            return true;
        }

        /// <summary>
        /// Sets the system comment.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="systemName">Name of the system.</param>
        public void SetSystemComment(string text, string systemName, string path)
        {
        }
    }
}
