using System;
using System.Collections.ObjectModel;
using System.IO;
using PAConfigModel.Helpers;
using PAConfigData.Providers;
using PAConfigData.Interfaces;
using PAConfigModel.Models;

namespace PAConfigModel.Interfaces
{
    /// <summary>
    /// Interface for managing config project files.
    /// </summary>
    public interface IConfigProjectService
    {
        /// <summary>
        /// Event fired when config projects added, updated, or deleted.
        /// </summary>
        event EventHandler<ConfigProjectUpdatedEventArgs> OnConfigProjectUpdated;

        /// <summary>
        /// Set the path to be used to read config project files.
        /// </summary>
        /// <param name="path"></param>
        void SetConfigProjectPath(string path, Action<ReadOnlyCollection<IProject>, Exception> callback);

        /// <summary>
        /// Getter for the current project path
        /// </summary>
        string ProjectPath { get; }

        /// <summary>
        /// Getter for the loaded config projects
        /// </summary>
        ReadOnlyCollection<IProject> ConfigProjects { get; }

        /// <summary>
        /// Recursively look for project folders withing the passed directory
        /// </summary>
        /// <param name="di"></param>
        void ScanDirectory(DirectoryInfo di);

        /// <summary>
        /// Processes a project directory and extracts the .paconfigtool file, and adds it into the the project collection.
        /// </summary>
        /// <param name="di"></param>
        void ScanProjectDirectory(DirectoryInfo di);

        /// <summary>
        /// Same scan, but also hands back the project that was read.
        /// </summary>
        void ScanProjectDirectory(DirectoryInfo di, out IProject project);

        /// <summary>
        /// Creates a project by name. The callback receives either the new project or an exception.
        /// </summary>
        void CreateConfigProject(string name, Action<IProject, Exception> callback);

        /// <summary>
        /// Add a config project to the config project file collection.
        /// </summary>
        /// <param name="project"></param>
        bool AddConfigProject(IProject project);

        /// <summary>
        /// Delete a Config Project from the ProjectCollection and Disk.
        /// </summary>
        /// <param name="project"></param>
        bool DeleteProject(IProject project);

        /// <summary>
        /// Rename a Config Project and the underlying project file.
        /// </summary>
        /// <param name="project"></param>
        bool RenameProject(IProject project, string newName, bool moveProjectFiles = false);

        /// <summary>
        /// This function will empty the project path and anything under it.
        /// </summary>
        /// <returns></returns>
        bool EmptyConfigProjects();

        /// <summary>
        /// Checks to see if a project name exists in the project collection.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="existingProject"></param>
        /// <returns></returns>
        bool ProjectNameExists(string name, out IProject existingProject);

        /// <summary>
        /// Copy a project and all its files into a new directory.
        /// </summary>
        /// <param name="sourcePath"></param>
        bool CopyProject(string sourcePath, string targetPath, string newProjectName, bool overWrite = false);

        /// <summary>
        /// Copy non-recursively the files from the source to the target directory.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        bool CopyFiles(DirectoryInfo source, DirectoryInfo target);

        /// <summary>
        /// This function is used to initially pre-populate zones from the autoload folder.
        /// </summary>
        /// <param name="systemType"></param>
        /// <returns></returns>
        DirectoryInfo GetAutoloadFiles(string systemType);

        /// <summary>
        /// Create a new project.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="parameters"></param>
        /// <param name="projectName"></param>
        /// <param name="projectComment"></param>
        /// <param name="systemType"></param>
        /// <param name="overwrite"></param>
        void CreateNewProject(DirectoryInfo target, ProjectParameters parameters, string projectName, string projectComment, string systemType, bool overwrite = false);

        /// <summary>
        /// Sets the project name propert on the in-memory project object.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="projectName"></param>
        void SetProjectName(IProject project, string projectName);

        /// <summary>
        /// Set the project comment.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="projectComment"></param>
        void SetProjectComment(IProject project, string projectComment);

        /// <summary>
        /// Set the toolbox version property on the in-memory project object
        /// </summary>
        /// <param name="project"></param>
        /// <param name="version"></param>
        void SetCreatedVersion(IProject project, string version);

        /// <summary>
        /// Set the created date on the in-memory project object.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="createdDate"></param>
        void SetCreatedDate(IProject project, string createdDate);

        /// <summary>
        /// Set the last modified date on the in-memory project object.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="modifiedDate"></param>
        void SetModifiedDate(IProject project, string modifiedDate);

        /// <summary>
        /// Back up project (*.paconfigtool file and assoc Zones directory)
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        bool BackupProject(IProject project, string backupFileName, out string backupFile, bool overWrite = false);

        /// <summary>
        /// Backup project (*.paconfigtool file and assoc Zones directory)
        /// </summary>
        /// <param name="backupDirectory"></param>
        /// <returns></returns>
        bool BackupProject(DirectoryInfo backupDirectory);

        /// <summary>
        /// Called by Constructor to import a project from toolbox\Zones\projects into toolbox\Zones
        /// </summary>
        /// <param name="projectPath"></param>
        void RestoreBackup(DirectoryInfo projectPath);

        /// <summary>
        /// Called by BackupLogic to determine if a project has been backed up.
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        bool ProjectBackupExists(IProject project);

        /// <summary>
        /// Meant to be checked before RestoreBackup(string, string) is called with the same file.
        /// </summary>
        bool IsValidBackup(string backupFile);

        /// <summary>
        /// Unpacks backupFile into destinationPath and reports whether it succeeded.
        /// </summary>
        bool RestoreBackup(string destinationPath, string backupFile);

        /// <summary>
        /// Called by App.xaml.cs (startup) and File menu to create a project using API via Ip Address(es) retrieved from reading flash memory
        /// We divided it out of the constructor because Read may revert (if no server available)
        /// to using a file dialog to browse a FAP directory on local file system.
        /// </summary>
        /// <param name="ipAddressA"></param>
        /// <param name="ipAddressB"></param>
        /// <param name="projectPath"></param>
        /// <param name="dataPath"></param>
        /// <param name="overWrite"></param>
        void AddAndGetFromServer(string ipAddressA, string ipAddressB, string projectPath, string dataPath, bool overWrite);
    }
}
