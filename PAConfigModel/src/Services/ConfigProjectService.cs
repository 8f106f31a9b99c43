/*
 * Keeps an in-memory list of configuration projects found as immediate subfolders of one root
 * folder. A subfolder counts as a project only when it holds both config.xml and config.data.zdb
 * and the file service can read the XML. SetConfigProjectPath clears the list, scans the root and
 * points a FileSystemWatcher at it; watcher events are passed to the UI thread, where they add,
 * remove or rename entries. Methods that write to disk turn the watcher off first so their own
 * writes are not rescanned, and most turn it back on afterwards. List changes raise
 * OnConfigProjectUpdated, and new projects are also sent through the MVVM Light messenger under
 * the "newProject" token.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using Ionic.Zip;
using PAConfigData.Interfaces;
using PAConfigData.Projects;
using PAConfigData.Providers;
using PAConfigModel.Helpers;
using PAConfigModel.Interfaces;
using PACommon;

namespace PAConfigModel.Services
{
    public class ConfigProjectService : IConfigProjectService
    {
        private const string ConfigXmlFile = "config.xml";
        private const string ConfigDataFile = "config.data.zdb";

        private IConfigProjectFileService _configProjectFileService;

        /// <summary>
        /// Watches only the top level of the root folder, for folder-name and last-write changes;
        /// it has no Path until ScanDirectory sets one.
        /// </summary>
        private FileSystemWatcher _configDirectoryWatcher { get; set; }

        private List<IProject> _configProjects = new List<IProject>();
        /// <summary>
        /// The getter rebuilds the list if it is null and returns a read-only wrapper over the live
        /// list, so callers see later additions and removals.
        /// </summary>
        public ReadOnlyCollection<IProject> ConfigProjects => _configProjects?.AsReadOnly() ?? (_configProjects = new List<IProject>()).AsReadOnly();

        public string ProjectPath { get; private set; }


        /// <summary>
        /// Raised through NotifyConfigProjectUpdated with the project name and whether it was
        /// added, deleted or renamed.
        /// </summary>
        public event EventHandler<ConfigProjectUpdatedEventArgs> OnConfigProjectUpdated;



        public ConfigProjectService(IConfigProjectFileService configProjectFileService)
        {
            _configProjectFileService = configProjectFileService;

            // Created without a Path, so several places check that Path is set before turning
            // events back on.
            _configDirectoryWatcher = new FileSystemWatcher
            {
                NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.LastWrite,
                IncludeSubdirectories = false
            };
            // Created, Changed and Deleted share one handler that switches on ChangeType; Renamed
            // has its own handler because it needs the old path.
            _configDirectoryWatcher.Created += ConfigDirectoryWatcherChanged;
            _configDirectoryWatcher.Changed += ConfigDirectoryWatcherChanged;
            _configDirectoryWatcher.Deleted += ConfigDirectoryWatcherChanged;
            _configDirectoryWatcher.Renamed += ConfigDirectoryWatcherRenamed;
        }

        /// <summary>
        /// Errors reach the caller through the callback rather than as thrown exceptions; on a bad
        /// path the callback receives the current, unchanged list together with the exception.
        /// </summary>
        public void SetConfigProjectPath(string path, Action<ReadOnlyCollection<IProject>, Exception> callback)
        {
            if (string.IsNullOrEmpty(path))
            {
                callback(ConfigProjects, new ArgumentNullException(nameof(path), "Path is null or empty"));
                return;
            }

            var di = new DirectoryInfo(path);
            if (!di.Exists)
            {
                callback(ConfigProjects, new ArgumentException("The path does not exist"));
                return;
            }

            // The list is cleared before scanning so projects from a previous root are not mixed
            // in; ProjectPath changes only after the path has been checked.
            _configProjects.Clear();
            ProjectPath = path;
            ScanDirectory(di);
            callback(ConfigProjects, null);
        }

        /// <summary>
        /// The watcher stays off during the scan and gets the new root only after the list is
        /// built, so it never reports changes from the old root against the new list.
        /// </summary>
        public void ScanDirectory(DirectoryInfo di)
        {
            _configDirectoryWatcher.EnableRaisingEvents = false;
            foreach (var directory in di.GetDirectories())
            {
                ScanProjectDirectory(directory);
            }
            _configDirectoryWatcher.Path = di.FullName;
            _configDirectoryWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Both files must exist before config.xml is read. GetFiles with an exact name gives at
        /// most that one file, and both breaks stop after the first result. An unreadable project
        /// (null) is skipped, and a readable one goes through AddConfigProject, which ignores
        /// duplicates.
        /// </summary>
        public void ScanProjectDirectory(DirectoryInfo di)
        {
            if (File.Exists(Path.Combine(di.FullName, ConfigXmlFile)) &&
                File.Exists(Path.Combine(di.FullName, ConfigDataFile)))
            {
                foreach (var fileInfo in di.GetFiles(ConfigXmlFile))
                {
                    var project = _configProjectFileService.ReadProjectFile(fileInfo);
                    if (project == null) break;
                    AddConfigProject(project);
                    break;
                }
            }
        }

        /// <summary>
        /// Same checks as the overload above, but the parsed project is only returned through the
        /// out parameter: it is not added to the list and no event is raised. It stays null when a
        /// file is missing or unreadable.
        /// </summary>
        public void ScanProjectDirectory(DirectoryInfo di, out IProject project)
        {
            project = null;
            if (File.Exists(Path.Combine(di.FullName, ConfigXmlFile)) &&
                File.Exists(Path.Combine(di.FullName, ConfigDataFile)))
            {
                foreach (var fileInfo in di.GetFiles(ConfigXmlFile))
                {
                    var p = _configProjectFileService.ReadProjectFile(fileInfo);
                    if (p == null) break;
                    project = p;
                    break;
                }
            }
        }

        /// <summary>
        /// Adds the project to memory only; nothing is written to disk here. Duplicate detection
        /// relies on Project's own equality through List.Contains.
        /// </summary>
        public void CreateConfigProject(string name, Action<IProject, Exception> callback)
        {
            var project = new Project(name, null);
            if (_configProjects.Contains(project))
            {
                callback(project, new InvalidOperationException("Project already exists"));
                return;
            }

            _configProjects.Add(project);
            // The check after Add decides between raising Added with a success callback and
            // reporting an error.
            if (_configProjects.Contains(project))
            {
                NotifyConfigProjectUpdated(project.ProjectName, ConfigProjectUpdateType.Added);
                callback(project, null);
            }
            else callback(project, new InvalidOperationException("Could not create project"));
        }

        /// <summary>
        /// Returns true only when the project was absent and is present after adding; a duplicate
        /// returns false and raises no event.
        /// </summary>
        public bool AddConfigProject(IProject project)
        {
            if (!_configProjects.Contains(project))
            {
                _configProjects.Add(project);
                if (_configProjects.Contains(project))
                {
                    NotifyConfigProjectUpdated(project.ProjectName, ConfigProjectUpdateType.Added);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The watcher is turned off so deleting the folder does not also reach the Deleted
        /// handler. The entry is removed only when the file service reports the disk delete
        /// succeeded; otherwise it stays, and the final check returns false without an event.
        /// </summary>
        public bool DeleteProject(IProject project)
        {
            if (_configProjects.Contains(project))
            {
                _configDirectoryWatcher.EnableRaisingEvents = false;
                if (_configProjectFileService.DeleteProjectFromDisk(project.Path))
                {
                    _configProjects.Remove(project);
                }

                if (!String.IsNullOrEmpty(_configDirectoryWatcher.Path))
                    _configDirectoryWatcher.EnableRaisingEvents = true;

                if (!_configProjects.Contains(project))
                {
                    NotifyConfigProjectUpdated(project.ProjectName, ConfigProjectUpdateType.Deleted);
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Fails when the project is not in the list or another project already has newName (exact,
        /// case-sensitive match). The name is written through the file service first, and the
        /// folder is moved only after that succeeds.
        /// </summary>
        public bool RenameProject(IProject project, string newName, bool moveProjectFiles = false)
        {
            if (_configProjects.Contains(project))
            {
                if (_configProjects.Exists(p => p.ProjectName == newName))
                {
                    return false;
                }

                if (_configProjectFileService.SetProjectName(newName, project.Path, true))
                {
                    if (moveProjectFiles)
                    {
                        var di = new DirectoryInfo(project.Path);
                        // The target is a sibling folder named newName; for example C:\Root\Alpha
                        // renamed to Beta moves to C:\Root\Beta.
                        var newTarget = Path.Combine(di.Parent.FullName, newName);
                        if (di.FullName != newTarget)
                        {
                            try
                            {
                                _configDirectoryWatcher.EnableRaisingEvents = false;
                                // Folder names do not seem to be case-sensitive on Windows, so 
                                // We need to temporarily make the change if its only a case difference
                                if (di.FullName.Equals(newTarget, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // For Alpha to alpha the folder goes Alpha, then alpha_tmp,
                                    // then alpha.
                                    var ntTemp = newTarget + "_tmp";
                                    Directory.Move(di.FullName, ntTemp);
                                    Directory.Move(ntTemp, newTarget);
                                }
                                else
                                {
                                    Directory.Move(di.FullName, newTarget);
                                }

                                project.Path = newTarget;
                            }
                            catch (Exception ex)
                            {
                                // A failed move returns false before the in-memory name is
                                // changed; the file service has already been asked to write the
                                // new name.
                                SiAuto.Main.LogException(ex);
                                return false;
                            }
                            finally
                            {
                                // Turns events back on whether the move succeeded or not.
                                _configDirectoryWatcher.EnableRaisingEvents = true;
                            }
                        }
                    }

                    // The list entry's name is updated and Renamed is raised with the new name,
                    // whether or not the folder moved.
                    var index = _configProjects.IndexOf(project);
                    _configProjects[index].ProjectName = newName;
                    NotifyConfigProjectUpdated(newName, ConfigProjectUpdateType.Renamed);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears memory only; no files are touched and no event is raised.
        /// </summary>
        public bool EmptyConfigProjects()
        {
            _configProjects.Clear();
            return _configProjects.Count == 0;
        }

        /// <summary>
        /// Matches by name using ProjectNameComparer over a temporary Project, then returns the
        /// first entry whose ProjectName equals name exactly.
        /// </summary>
        public bool ProjectNameExists(string name, out IProject existingProject)
        {
            existingProject = null;
            var comparer = new ProjectNameComparer();
            var proj = new Project(name, null);
            if (_configProjects.Contains(proj, comparer))
            {
                existingProject = _configProjects.Select(x => x).First(y => y.ProjectName == name);
                return true;
            }

            return false;
        }

        /// <summary>
        /// An existing target is refused unless overWrite is set. The private CopyFiles overload
        /// reports whether it created the target folder. The new name is written into the copied
        /// config.xml, then the target is scanned so it enters the list through AddConfigProject.
        /// </summary>
        public bool CopyProject(string sourcePath, string targetPath, string newProjectName, bool overWrite = false)
        {
            var source = new DirectoryInfo(sourcePath);
            var target = new DirectoryInfo(targetPath);
            if (!overWrite && target.Exists)
            {
                return false;
            }
            if (!CopyFiles(source, target, out var targetCreated))
            {
                return false;
            }
            _configProjectFileService.SetProjectName(newProjectName, target.FullName, false);
            // Only a newly created folder triggers the "newProject" message selecting the project.
            // The lookup by newProjectName may give null if the scan added nothing, and
            // SingleOrDefault throws if two entries share the name.
            if (targetCreated) // a new project was created
            {
                ScanProjectDirectory(target);
                var project = _configProjects.SingleOrDefault(x => x.ProjectName == newProjectName);
                var sm = new PropertyChangedMessage<IProject>(this, null, project, "SelectedProject");
                Messenger.Default.Send(sm, "newProject");
            }
            else
            {
                // When overwriting an existing folder, the rescan adds the project only if it is
                // not already listed.
                ScanProjectDirectory(target);
            }

            return true;
        }

        /// <summary>
        /// Copies only top-level files, so subfolders such as backup and bkp are left out. Copying
        /// a folder onto itself (case-insensitive path match) returns false. A file that fails to
        /// copy is logged and skipped, and the method still returns true.
        /// </summary>
        public bool CopyFiles(DirectoryInfo source, DirectoryInfo target)
        {
            if (source.FullName.Equals(target.FullName, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            if (!Directory.Exists(source.FullName))
            {
                SiAuto.Main.LogString(Level.Warning, "CopyFiles Source path does not exist", source.FullName);
                return false;
            }

            _configDirectoryWatcher.EnableRaisingEvents = false;
            if (!Directory.Exists(target.FullName))
            {
                try
                {
                    Directory.CreateDirectory(target.FullName);
                }
                catch (Exception ex)
                {
                    SiAuto.Main.LogException(ex);
                    return false;
                }
            }

            // For example config.xml, config.data.zdb and config.data.zdb.backup are copied, but a
            // .txt file is not; the suffix checks are case-sensitive.
            foreach (var fs in source.GetFiles("*.*", SearchOption.TopDirectoryOnly).Where(s => s.Name.EndsWith(".xml") || s.Name.EndsWith(".zdb") || s.Name.EndsWith(".zdb.backup")))
            {
                SiAuto.Main.LogVerbose("Copying {0}\\{1}", target.FullName, fs.Name);
                try
                {
                    fs.CopyTo(Path.Combine(target.ToString(), fs.Name), true);
                }
                catch (Exception ex)
                {
                    SiAuto.Main.LogException(ex);
                }
            }

            if (!String.IsNullOrEmpty(_configDirectoryWatcher.Path))
                _configDirectoryWatcher.EnableRaisingEvents = true;
            return true;
        }

        /// <summary>
        /// Builds a path from CommonApplicationData, a fixed folder name, the main version from
        /// CommonFunctions, "Autoload" and systemType; the folder is not checked for existence
        /// here.
        /// </summary>
        public DirectoryInfo GetAutoloadFiles(string systemType)
        {
            return new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Daltelix Syririx\Exigo", CommonFunctions.GetEMTMainVersion(), "Autoload", systemType));
        }

        /// <summary>
        /// Copies the template files for systemType into target, writes name, comment, version and
        /// dates into config.xml, sets the system elements, then runs the data step. The project is
        /// listed only if that data step succeeds. The CopyFiles result is not checked, and
        /// overwrite affects only the in-memory list.
        /// </summary>
        public void CreateNewProject(DirectoryInfo target, ProjectParameters parameters, string projectName, string projectComment, string systemType, bool overwrite = false)
        {
            _configDirectoryWatcher.EnableRaisingEvents = false;
            var autoFiles = GetAutoloadFiles(systemType);

            CopyFiles(autoFiles, target);

            var file = new FileInfo(Path.Combine(target.FullName, ConfigXmlFile));
            _configProjectFileService.SetProjectName(projectName, target.FullName, false);
            _configProjectFileService.SetProjectComment(projectComment, target.FullName);
            _configProjectFileService.SaveProjectElementName(file, "CreatedVersion", CommonFunctions.GetEMTVersion());
            _configProjectFileService.SaveProjectElementName(file, "CreatedDate", CommonFunctions.GetCurrentDateTimeString());
            _configProjectFileService.SaveProjectElementName(file, "LastModified", CommonFunctions.GetCurrentDateTimeString());
            // The non-short-circuit & still gives true only when all three MIB-2 values are null;
            // if SysName is "x" and the other two are null, the result is false.
            var useMib2Profile = parameters.Mib2SysName == null & parameters.Mib2SysLocation == null & parameters.Mib2SysContact == null;
            _configProjectFileService.SetConfigSystemElement("UseMib2Profile", useMib2Profile, target.FullName);
            _configProjectFileService.SetConfigSystemElement("SystemIdIndex", parameters.SystemAid, target.FullName);
            _configProjectFileService.SetConfigSystemElement("DirnoRangeIndex", parameters.DirnoRangeIndex, target.FullName);
            _configProjectFileService.SetConfigSystemElement("RackMissingReporting", parameters.RackMissingReporting, target.FullName);
            _configProjectFileService.SetConfigSystemElement("PanelsMissingReporting", parameters.PanelsMissingReporting, target.FullName);
            _configProjectFileService.SetConfigSystemElement("KitsMissingReporting", parameters.KitsMissingReporting, target.FullName);
            _configProjectFileService.SetConfigSystemElement("AudioDeviceMode", parameters.AudioDeviceMode, target.FullName);
            // Task.Run followed by Wait blocks the calling thread until the async data step ends,
            // so Result is read only after completion.
            using (var fileTask = Task.Run(() => _configProjectFileService.AddDataAsync(target.FullName, parameters)))
            {
                fileTask.Wait();
                if (fileTask.Result)
                {
                    if (overwrite)
                    {
                        // Removes existing entries with the same name first, without raising
                        // Deleted, so the newly read project is not treated as already present.
                        _configProjects.RemoveAll(x => x.ProjectName == projectName);
                    }

                    var p = _configProjectFileService.ReadProjectFile(file);
                    if (AddConfigProject(p))
                    {
                        var pcm = new PropertyChangedMessage<IProject>(this, null, p, "SelectedProject");
                        Messenger.Default.Send(pcm, "newProject");
                    }
                }
            }

            _configDirectoryWatcher.EnableRaisingEvents = true;

        }

        /// <summary>
        /// This and the following setters change the in-memory object first and then write the same
        /// value into the project's config.xml; none of them raises OnConfigProjectUpdated.
        /// </summary>
        public void SetProjectName(IProject project, string projectName)
        {
            project.ProjectName = projectName;
            _configProjectFileService.SetProjectName(projectName, project.Path, false);
        }

        public void SetProjectComment(IProject project, string projectComment)
        {
            project.ProjectComment = projectComment;
            _configProjectFileService.SetProjectComment(projectComment, project.Path);
        }

        public void SetCreatedVersion(IProject project, string version)
        {
            project.CreatedVersion = version;
            var file = new FileInfo(Path.Combine(project.Path, ConfigXmlFile));
            _configProjectFileService.SaveProjectElementName(file, "CreatedVersion", version);
        }

        public void SetCreatedDate(IProject project, string createdDate)
        {
            project.CreatedDate = createdDate;
            var file = new FileInfo(Path.Combine(project.Path, ConfigXmlFile));
            _configProjectFileService.SaveProjectElementName(file, "CreatedDate", createdDate);
        }

        public void SetModifiedDate(IProject project, string modifiedDate)
        {
            project.LastUpdated = modifiedDate;
            var file = new FileInfo(Path.Combine(project.Path, ConfigXmlFile));
            _configProjectFileService.SaveProjectElementName(file, "LastModified", modifiedDate);
        }

        /// <summary>
        /// Writes a zip of the project folder's top-level files into its backup subfolder, adding
        /// .zip when the name lacks it (case-insensitive check). With an existing file and no
        /// overWrite it returns false, and backupFile stays empty. Exceptions from building the
        /// archive propagate after the method-leave log.
        /// </summary>
        public bool BackupProject(IProject project, string backupFileName, out string backupFile, bool overWrite = false)
        {
            var backUpComplete = false;
            backupFile = string.Empty;
            SiAuto.Main.EnterMethod(Level.Debug, nameof(BackupProject));
            try
            {
                if (project == null)
                {
                    return false;
                }

                if (!backupFileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    backupFileName += ".zip";
                }

                // GetProjectBackupPath creates the backup folder if it is missing, so even a
                // refused backup leaves that folder behind.
                var fi = new FileInfo(Path.Combine(GetProjectBackupPath(project.Path), backupFileName ?? ""));
                if (!overWrite && fi.Exists)
                {
                    SiAuto.Main.LogDebug("Backup Exists, overWrite={0}", overWrite);
                    return false;
                }

                SiAuto.Main.LogDebug("{0} Backup File ({1})", fi.Exists ? "Overwriting" : "Creating", fi.FullName);
                backUpComplete = MakeBackupFile(project.Path, fi.FullName);
                backupFile = fi.FullName;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                SiAuto.Main.LeaveMethod(Level.Debug, nameof(BackupProject));
            }

            return backUpComplete;
        }

        /// <summary>
        /// A second backup form: plain copies of the project files in a bkp subfolder, paired with
        /// RestoreBackup(DirectoryInfo) and DeleteBackup.
        /// </summary>
        public bool BackupProject(DirectoryInfo projectPath)
        {
            var destDir = Path.Combine(projectPath.FullName, "bkp");
            SiAuto.Main.LogString(Level.Debug, "BackupProject Path", destDir);
            var path = new DirectoryInfo(destDir);
            return CopyFiles(projectPath, path);
        }

        /// <summary>
        /// The bkp folder is deleted only when the private CopyFiles overload succeeds; it stops
        /// and returns false at the first failed copy, and bkp is kept then.
        /// </summary>
        public void RestoreBackup(DirectoryInfo projectPath)
        {
            var srcDir = Path.Combine(projectPath.FullName, "bkp");
            SiAuto.Main.LogString(Level.Debug, "BackupProject Path", srcDir);
            var path = new DirectoryInfo(srcDir);
            if (CopyFiles(path, projectPath, out _))
            {
                DeleteBackup(projectPath.FullName);
            }
        }

        /// <summary>
        /// Checks only the zip form in the backup folder and returns true when it holds at least
        /// one .zip file.
        /// </summary>
        public bool ProjectBackupExists(IProject project)
        {
            if (project == null)
            {
                return false;
            }

            var di = new DirectoryInfo(Path.Combine(project.Path, "backup"));
            return di.Exists && di.EnumerateFiles("*.zip").Count() > 0;
        }

        /// <summary>
        /// Valid means the archive holds both config.data.zdb and config.xml; errors opening or
        /// reading the zip propagate to the caller.
        /// </summary>
        public bool IsValidBackup(string backupFile)
        {
            var valid = false;

            if (string.IsNullOrWhiteSpace(backupFile))
            {
                return false;
            }

            try
            {
                using (var archive = ZipFile.Read(backupFile))
                {
                    valid = IsValidArchive(archive);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return valid;
        }

        /// <summary>
        /// Extracts only config.data.zdb into destinationPath, overwriting without asking;
        /// config.xml is not restored. Returns true only when that entry is found under its exact,
        /// case-sensitive name at the archive root.
        /// </summary>
        public bool RestoreBackup(string destinationPath, string backupFile)
        {
            var validArchive = false;

            if (string.IsNullOrWhiteSpace(backupFile))
            {
                return false;
            }

            try
            {
                using (var archive = ZipFile.Read(backupFile))
                {
                    foreach (var entry in archive.Entries)
                    {
                        if (entry.FileName.Equals(ConfigDataFile))
                        {
                            SiAuto.Main.LogDebug("Extracting database file, {0}", entry.FileName);
                            entry.Extract(destinationPath, ExtractExistingFileAction.OverwriteSilently);
                            validArchive = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return validArchive;
        }

        /// <summary>
        /// Runs the file service's server import with both addresses and waits for it. On success
        /// it reads the project's config.xml and adds it. If it was added and overWrite is set, the
        /// project's bkp folder is deleted before "newProject" is sent.
        /// </summary>
        public void AddAndGetFromServer(string ipAddressA, string ipAddressB, string projectPath, string dataPath, bool overWrite)
        {
            _configDirectoryWatcher.EnableRaisingEvents = false;
            using (var fileTask = Task.Run(() => _configProjectFileService.AddAndGetDataAsync(ipAddressA, ipAddressB, projectPath, dataPath, overWrite)))
            {
                fileTask.Wait();
                if (fileTask.Result)
                {

                    var file = new FileInfo(Path.Combine(projectPath, ConfigXmlFile));
                    var p = _configProjectFileService.ReadProjectFile(file);
                    if (AddConfigProject(p))
                    {
                        if (overWrite)
                        {
                            DeleteBackup(p.Path);
                        }
                        var pcm = new PropertyChangedMessage<IProject>(this, null, p, "SelectedProject");
                        Messenger.Default.Send(pcm, "newProject");
                    }
                }
            }

            _configDirectoryWatcher.EnableRaisingEvents = true;
        }


        // Private
        private void NotifyConfigProjectUpdated(string name, ConfigProjectUpdateType configProjectUpdateType)
        {
            // The null-conditional call allows no subscribers; handlers run on the calling thread.
            OnConfigProjectUpdated?.Invoke(this, new ConfigProjectUpdatedEventArgs(name, configProjectUpdateType));
        }

        /// <summary>
        /// Watcher events arrive on worker threads; CheckBeginInvokeOnUI runs the body on the UI
        /// thread, so the list is changed only there. Only the first project whose Path equals the
        /// old path is updated, taking the folder name as its new name. This changes memory only;
        /// it does not touch config.xml or raise an event.
        /// </summary>
        private void ConfigDirectoryWatcherRenamed(object sender, RenamedEventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (e.ChangeType != WatcherChangeTypes.Renamed) return;
                var origPath = e.OldFullPath;
                foreach (var project in _configProjects.Where(project => project.Path == origPath))
                {
                    project.ProjectName = e.Name;
                    project.Path = e.FullPath;
                    break;
                }
            });
        }

        private void ConfigDirectoryWatcherChanged(object sender, FileSystemEventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Created and Changed both rescan the path; a project already listed is ignored by
                // AddConfigProject, and a path that is not a project folder fails the file checks
                // and changes nothing.
                var di = new DirectoryInfo(e.FullPath);
                switch (e.ChangeType)
                {
                    case WatcherChangeTypes.Created:
                        {
                            ScanProjectDirectory(di);
                        }
                        break;
                    case WatcherChangeTypes.Deleted:
                        {
                            // The break right after Remove is needed, because continuing to
                            // enumerate the list after changing it would throw
                            // InvalidOperationException.
                            foreach (var project in _configProjects.Where(p => p.Path == e.FullPath))
                            {
                                _configProjects.Remove(project);
                                NotifyConfigProjectUpdated(project.ProjectName, ConfigProjectUpdateType.Deleted);
                                break;
                            }
                        }
                        break;
                    case WatcherChangeTypes.Changed:
                        {
                            ScanProjectDirectory(di);
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// Like the public CopyFiles, but also reports whether it created the target folder, and it
        /// stops at the first failed copy. It turns the watcher back on before returning false.
        /// </summary>
        private bool CopyFiles(DirectoryInfo source, DirectoryInfo target, out bool targetCreated)
        {
            targetCreated = false;
            if (source.FullName.Equals(target.FullName, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (!Directory.Exists(source.FullName))
            {
                SiAuto.Main.LogString(Level.Warning, "CopyFiles Source path does not exist", source.FullName);
                return false;
            }

            _configDirectoryWatcher.EnableRaisingEvents = false;

            if (!Directory.Exists(target.FullName))
            {
                try
                {
                    Directory.CreateDirectory(target.FullName);
                    targetCreated = true;
                }
                catch (Exception ex)
                {
                    SiAuto.Main.LogException(ex);
                    return false;
                }
            }

            foreach (var fs in source.GetFiles("*.*", SearchOption.TopDirectoryOnly).Where(s => s.Name.EndsWith(".xml") || s.Name.EndsWith(".zdb") || s.Name.EndsWith(".zdb.backup")))
            {
                SiAuto.Main.LogVerbose("Copying {0}\\{1}", target.FullName, fs.Name);
                try
                {
                    fs.CopyTo(Path.Combine(target.ToString(), fs.Name), true);
                }
                catch (Exception ex)
                {
                    SiAuto.Main.LogException(ex);
                    if (!String.IsNullOrEmpty(_configDirectoryWatcher.Path))
                        _configDirectoryWatcher.EnableRaisingEvents = true;

                    return false;
                }
            }

            if (!String.IsNullOrEmpty(_configDirectoryWatcher.Path))
                _configDirectoryWatcher.EnableRaisingEvents = true;
            return true;
        }

        /// <summary>
        /// Creates the backup folder as a side effect when it is missing, then returns its path.
        /// </summary>
        private static string GetProjectBackupPath(string projectPath)
        {
            var destDir = Path.Combine(projectPath, "backup");
            var di = new DirectoryInfo(destDir);
            if (!di.Exists)
            {
                SiAuto.Main.LogDebug("Creating Backup directory");
                di.Create();
            }
            return destDir;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file of that name; exceptions are logged and
        /// rethrown to BackupProject.
        /// </summary>
        private static bool MakeBackupFile(string projectPath, string backupFilePath)
        {
            var backUpComplete = false;

            SiAuto.Main.EnterMethod(Level.Debug, nameof(MakeBackupFile));
            try
            {
                using (var fileStream = File.Open(backupFilePath, FileMode.Create))
                {
                    backUpComplete = CreateArchive(projectPath, fileStream);
                    SiAuto.Main.LogBool(Level.Debug, "Create Archive Success", backUpComplete);
                }
            }
            catch (Exception e)
            {
                SiAuto.Main.LogException("MakeBackupFile exception", e);
                throw;
            }
            finally
            {
                SiAuto.Main.LeaveMethod(Level.Debug, nameof(MakeBackupFile));
            }

            return backUpComplete;
        }

        private static bool CreateArchive(string projectPath, Stream stream)
        {
            var backUpComplete = false;
            // With leaveOpen false, disposing the zip stream also closes the file stream, after
            // writing the archive's closing directory.
            using (var archiveStream = new ZipOutputStream(stream, false))
            {
                backUpComplete = PackFilesIntoArchive(projectPath, archiveStream);
            }
            return backUpComplete;
        }

        /// <summary>
        /// Packs only the top-level files of the project folder. With &amp;=, one false result
        /// makes the whole result false, but the remaining files are still packed.
        /// </summary>
        private static bool PackFilesIntoArchive(string projectPath, ZipOutputStream archiveStream)
        {
            var isPacked = true;
            var di = new DirectoryInfo(projectPath);
            foreach (var file in di.GetFiles())
            {
                isPacked &= CreateArchiveEntry(archiveStream, file);
            }

            return isPacked;
        }

        private static bool CreateArchiveEntry(ZipOutputStream archiveStream, FileInfo file)
        {
            SiAuto.Main.LogDebug($"Backing up {file.Name}");
            // Each entry is named by the file name alone, so the archive is flat, which matches
            // the root-level name checks in IsValidArchive and RestoreBackup. Data written to the
            // stream goes into this entry until the next PutNextEntry.
            var archiveEntry = archiveStream.PutNextEntry(file.Name);
            var isPacked = PackFileToArchiveEntry(file, archiveStream);
            var info = archiveEntry.Info;
            return isPacked;
        }

        private static bool PackFileToArchiveEntry(FileInfo file, ZipOutputStream archiveStream)
        {
            var isPacked = false;

            using (var fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
            {
                fileStream.CopyTo(archiveStream);
                isPacked = true;
            }

            return isPacked;
        }

        /// <summary>
        /// Both names must match exactly and case-sensitively; extra entries do not matter.
        /// </summary>
        private static bool IsValidArchive(ZipFile archive)
        {
            var hasDbFile = false;
            var hasMainConfigFile = false;
            foreach (var entry in archive.Entries)
            {
                if (entry.FileName.Equals(ConfigDataFile))
                {
                    hasDbFile = true;
                }

                if (entry.FileName.Equals(ConfigXmlFile))
                {
                    hasMainConfigFile = true;
                }
            }
            return hasDbFile && hasMainConfigFile;
        }

        /// <summary>
        /// Deletes the bkp folder and everything in it; any failure, such as a missing folder, is
        /// only logged.
        /// </summary>
        private static void DeleteBackup(string projectPath)
        {
            var path = Path.Combine(projectPath, "bkp");
            try
            {
                Directory.Delete(path, true);
            }
            catch (Exception e)
            {
                SiAuto.Main.LogException(e);
            }
        }

    }
}
