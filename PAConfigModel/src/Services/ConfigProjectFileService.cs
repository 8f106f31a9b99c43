/*
 * Reads and edits a project folder's config.xml and builds or refreshes the system database next
 * to it through ZapRepository. ReadProjectFile turns the XML into an IProject and writes missing
 * creation and modification stamps back to disk. The Set* methods each run a full load, change and
 * save of config.xml. AddDataAsync seeds a new database on a worker thread: it substitutes system
 * ids into the file text, loads component templates from a per-version folder under common
 * application data, applies a fixed sequence of EditData calls and saves once. AddAndGetDataAsync
 * sets the controller address, syncs from the controller and stores the audio mode it reports in
 * config.xml.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;
using Gurock.SmartInspect;
using PACommon;
using System.Threading.Tasks;
using System.IO;
using System.ComponentModel;
using PAConfigData;
using PAConfigData.Interfaces;
using PAConfigData.Enums;
using PAConfigData.Projects;
using PAConfigModel.Interfaces;
using PAConfigData.Projects.Systems;
using System.Threading;
using System.Xml.Linq;
using PAConfigData.Providers;

namespace PAConfigModel.Services
{
    /// <summary>
    /// Holds only constants, so every call reopens the files it needs and calls don't depend on one
    /// another's order or share cached state.
    /// </summary>
    public class ConfigProjectFileService : IConfigProjectFileService
    {
        /// <summary>
        /// Name of the project descriptor inside a project folder; SetConfigSystemElement appends
        /// it only when the given path doesn't already end in .xml.
        /// </summary>
        private const string ConfigXmlFile = "config.xml";
        /// <summary>
        /// The data methods below don't use a fixed name: they search the folder for any *.zdb file
        /// and take the first match.
        /// </summary>
        private const string ConfigDataFile = "config.data.zdb";

        /// <summary>
        /// Formatted with a system id: {0:00} pads it to two digits, so id 1 selects username
        /// '013010' and id 12 selects '123010'.
        /// </summary>
        private const string sscAPath = "/config_endpoints/endpoints/endpoint[username='{0:00}3010']";
        /// <summary>
        /// The methods below format this path with either the A or the B id, so it addresses
        /// whichever controller endpoint the id selects.
        /// </summary>
        private const string sscBPath = "/config_endpoints/endpoints/endpoint[username='{0:00}3010']";

        /// <summary>
        /// Returns null for a null file, a missing folder, or any caught InvalidOperationException,
        /// XmlException or FormatException. That covers a missing or duplicated ProjectName, no
        /// DataFile under Systems, a system without Name, DataFile or Comment, malformed XML, and
        /// bad VolOverridePriority or DelayMissingReport text. A missing file inside an existing
        /// folder is not in the filter: the FileNotFoundException from XDocument.Load reaches the
        /// caller.
        /// </summary>
        public IProject ReadProjectFile(FileInfo projectFile)
        {
            // EnterMethod is paired with LeaveMethod in the finally block, so the log shows an
            // exit even after early returns or exceptions.
            SiAuto.Main.EnterMethod(MethodBase.GetCurrentMethod().Name);
            try
            {
                if (projectFile == null)
                {
                    return null;
                }
                var projectDirectory = projectFile.Directory;

                // Only the folder is checked here; the project file itself is first touched by
                // XDocument.Load.
                if (!projectDirectory.Exists)
                {
                    return null;
                }
                SiAuto.Main.LogString(Level.Verbose, @"ProjectDirectory", projectDirectory.FullName);

                var xdoc = XDocument.Load(projectFile.FullName);

                // Single throws InvalidOperationException when there are zero or several
                // ProjectName elements anywhere in the document. An empty value falls back to the
                // folder name, so folder 'Plant1' with <ProjectName/> gives a project named
                // 'Plant1'.
                var projectName = xdoc.Descendants("ProjectName").Single().Value;
                // Only a Comment directly under Project counts, so system comments are skipped.
                // DefaultIfEmpty yields a null element when none exists, and the string cast of a
                // null XElement gives null, so ProjectComment stays null.
                var comment = (string)xdoc.Descendants("Comment").Where(
                    element => element.Parent != null && element.Parent.Name == @"Project").DefaultIfEmpty().FirstOrDefault();

                var project = new Project(string.IsNullOrEmpty(projectName) ? projectDirectory.Name : projectName, projectDirectory.FullName)
                { ProjectComment = comment };

                // Takes the first DataFile below Systems in document order, which is the first
                // system's file; First throws when there is none.
                var configFile = (string)xdoc.Descendants("Systems").Descendants("DataFile").Select(
                    element => element).First();

                project.ConfigFileName = configFile;

                // CreatedVersion, CreatedDate and LastModified follow the same steps: read; if
                // missing or empty, write a default into the file, reload the whole document and
                // read again. The reload is needed because the in-memory xdoc doesn't see what
                // SaveProjectElementName wrote to disk, and later reads use xdoc.
                var createdVersion = (string)xdoc.Descendants("CreatedVersion").DefaultIfEmpty().FirstOrDefault();
                if (string.IsNullOrEmpty(createdVersion))
                {
                    // The value written is the version of the running program, obtained from
                    // GetEMTVersion, at the time of the first read that finds the element empty.
                    SaveProjectElementName(projectFile, "CreatedVersion", CommonFunctions.GetEMTVersion());
                    xdoc = XDocument.Load(projectFile.FullName);
                    createdVersion = (string)xdoc.Descendants("CreatedVersion").DefaultIfEmpty().FirstOrDefault();
                }
                project.CreatedVersion = createdVersion;

                var createdDate = (string)xdoc.Descendants("CreatedDate").DefaultIfEmpty().FirstOrDefault();
                if (string.IsNullOrEmpty(createdDate))
                {
                    // A missing CreatedDate gets the current time of this read, and from then on
                    // the stored value is kept.
                    SaveProjectElementName(projectFile, "CreatedDate", CommonFunctions.GetCurrentDateTimeString());
                    xdoc = XDocument.Load(projectFile.FullName);
                    createdDate = (string)xdoc.Descendants("CreatedDate").DefaultIfEmpty().FirstOrDefault();
                }
                project.CreatedDate = createdDate;

                var lastUdated = (string)xdoc.Descendants("LastModified").DefaultIfEmpty().FirstOrDefault();
                if (string.IsNullOrEmpty(lastUdated))
                {
                    // A missing LastModified is set to now in the same way; an existing value is
                    // passed through unchanged.
                    SaveProjectElementName(projectFile, "LastModified", CommonFunctions.GetCurrentDateTimeString());
                    xdoc = XDocument.Load(projectFile.FullName);
                    lastUdated = (string)xdoc.Descendants("LastModified").DefaultIfEmpty().FirstOrDefault();
                }
                project.LastUpdated = lastUdated;

                // Descendants finds System elements at any depth, and each one is processed in
                // document order.
                var systems = xdoc.Descendants("System").Select(el => el);

                foreach (var sys in systems)
                {
                    // First throws InvalidOperationException for a system lacking Name, DataFile
                    // or Comment, and the whole read then returns null. Because the search covers
                    // all descendants, a deeper element with the same tag is taken if it comes
                    // first.
                    var name = sys.Descendants("Name").First().Value;
                    var dataFile = sys.Descendants("DataFile").First().Value;
                    var sysComment = sys.Descendants("Comment").First().Value;

                    // These are lazy queries: each Count and First below re-evaluates them, and an
                    // absent element simply gives an empty sequence that the matching branch
                    // handles.
                    var useMib2Profile = sys.Descendants("UseMib2Profile");
                    var useGroupByType = sys.Descendants("UseGroupByType");
                    var dirnoRangeIndex = sys.Descendants("DirnoRangeIndex");
                    var systemIdIndex = sys.Descendants("SystemIdIndex");
                    var rackMissingReporting = sys.Descendants("RackMissingReporting");
                    var panelsMissingReporting = sys.Descendants("PanelsMissingReporting");
                    var kitsMissingReporting = sys.Descendants("KitsMissingReporting");
                    var audioDeviceMode = sys.Descendants("AudioDeviceMode");
                    var volOverridePriority = sys.Descendants("VolOverridePriority");
                    var delayMissingReport = sys.Descendants("DelayMissingReport");
                    var requestControllerReboot = sys.Descendants("RequestControllerReboot");

                    SiAuto.Main.LogString(Level.Debug, @"System", name);
                    SiAuto.Main.LogString(Level.Debug, @"Database file", dataFile);
                    SiAuto.Main.LogString(Level.Debug, @"System Comment", sysComment);

                    // Created only while still null, so all systems accumulate in one collection
                    // in document order.
                    if (project.ConfigSystems == null)
                    {
                        project.ConfigSystems = new ObservableCollection<INotifyPropertyChanged>();
                    }

                    // Each system is added under the same name 'Configuration'; only its data file
                    // and comment differ.
                    project.ConfigSystems.Add(new ZapConfig(@"Configuration", dataFile) { Comment = sysComment });

                    // These settings are stored on the project, not on the system, so with several
                    // systems the later ones overwrite earlier values. Settings with an else
                    // branch below are reset to their default even by a later system that omits
                    // the element.
                    if (useMib2Profile.Count() > 0)
                    {
                        SiAuto.Main.LogString(Level.Debug, @"UseMib2Profile", useMib2Profile.First().Value);
                        bool value;
                        // bool.TryParse accepts 'true' or 'false' in any case with surrounding
                        // whitespace; any other text leaves the project's current value unchanged.
                        if (bool.TryParse(useMib2Profile.First().Value, out value))
                        {
                            project.UseMib2Profile = value;
                        }
                    }

                    if (useGroupByType.Count() > 0)
                    {
                        SiAuto.Main.LogString(Level.Debug, @"UseGroupByType", useGroupByType.First().Value);
                        bool value;
                        if (bool.TryParse(useGroupByType.First().Value, out value))
                        {
                            project.UseGroupByType = value;
                        }
                    }

                    if (dirnoRangeIndex.Count() > 0)
                    {
                        SiAuto.Main.LogString(Level.Debug, @"DirnoRangeIndex", dirnoRangeIndex.First().Value);
                        int value;
                        // Unparsable text leaves DirnoRangeIndex as it was instead of failing the
                        // read; SystemIdIndex below follows the same rule.
                        if (int.TryParse(dirnoRangeIndex.First().Value, out value))
                        {
                            project.DirnoRangeIndex = value;
                        }
                    }
                    if (systemIdIndex.Count() > 0)
                    {
                        SiAuto.Main.LogString(Level.Debug, @"SystemIdIndex", systemIdIndex.First().Value);
                        int value;
                        if (int.TryParse(systemIdIndex.First().Value, out value))
                        {
                            project.SystemIdIndex = value;
                        }
                    }

                    // fix for RackMissingReporting
                    if (rackMissingReporting.Count() > 0)
                    {
                        SiAuto.Main.LogString(Level.Debug, @"RackMissingReporting", rackMissingReporting.First().Value);
                        project.RackMissingReporting = rackMissingReporting.First().Value;
                    }
                    else
                    {
                        // Without the element the project gets 'in_primary'; unlike the created
                        // and modified stamps, this default is not written back to the file.
                        project.RackMissingReporting = "in_primary";
                    }

                    // fix for PanelsMissingReporting 
                    if (panelsMissingReporting.Count() > 0)
                    {
                        SiAuto.Main.LogString(Level.Debug, @"PanelsMissingReporting", panelsMissingReporting.First().Value);
                        project.PanelsMissingReporting = panelsMissingReporting.First().Value;
                    }
                    else
                    {
                        // Panels default to 'in_both', which differs from the rack default above.
                        project.PanelsMissingReporting = "in_both";
                    }

                    // fix for KitsMissingReporting
                    if (kitsMissingReporting.Count() > 0)
                    {
                        SiAuto.Main.LogString(Level.Debug, @"KitsMissingReporting", kitsMissingReporting.First().Value);
                        project.KitsMissingReporting = kitsMissingReporting.First().Value;
                    }
                    else
                    {
                        // Kits share the panels' default of 'in_both' when the element is absent.
                        project.KitsMissingReporting = "in_both";
                    }

                    // Fix AudioDeviceMode
                    if (audioDeviceMode.Count() > 0)
                    {
                        SiAuto.Main.LogString(Level.Debug, @"AudioDeviceMode", audioDeviceMode.First().Value);
                        project.AudioDeviceMode = audioDeviceMode.First().Value;
                    }
                    else
                    {
                        // 'Voice' is also the mode that ConfigureAudioDeviceMode leaves unwritten
                        // and that SyncFromControllerAsync falls back to.
                        project.AudioDeviceMode = "Voice";
                    }

                    // Fix VolOverridePriority (actually the X1 priority)
                    if (volOverridePriority.Count() > 0)
                    {
                        SiAuto.Main.LogString(Level.Debug, @"VolOverridePriority", volOverridePriority.First().Value);
                        // Unlike the TryParse settings, int.Parse throws FormatException on bad
                        // text, and the catch turns that into a null project. An out-of-range
                        // number raises OverflowException, which the catch filter doesn't include.
                        project.VolOverridePriority = int.Parse(volOverridePriority.First().Value);
                    }
                    else
                    {
                        // Zero is used when the element is absent, so a later system without it
                        // resets an earlier system's value.
                        project.VolOverridePriority = 0;
                    }

                    // Fix DelayMissingReport
                    if (delayMissingReport.Count() > 0)
                    {
                        SiAuto.Main.LogString(Level.Debug, @"DelayMissingReport", delayMissingReport.First().Value);
                        // bool.Parse fails the whole read on anything but true or false, because
                        // FormatException is in the catch filter.
                        project.DelayMissingReport = bool.Parse(delayMissingReport.First().Value);
                    }
                    else
                    {
                        // DelayMissingReport defaults to false when the element is absent.
                        project.DelayMissingReport = false;
                    }

                    // There is no else branch, so a system without RequestControllerReboot keeps
                    // whatever value an earlier system or the Project constructor left.
                    if (requestControllerReboot.Count() > 0)
                    {
                        SiAuto.Main.LogString(Level.Debug, @"RequestControllerReboot", requestControllerReboot.First().Value);
                        bool value;
                        if (bool.TryParse(requestControllerReboot.First().Value, out value))
                        {
                            project.RequestControllerReboot = value;
                        }
                    }
                }

                return project;
            }
            catch (Exception e) when (e is InvalidOperationException || e is System.Xml.XmlException || e is FormatException)
            {
                // An unreadable project file gives no project, so a scan skips its folder.
                SiAuto.Main.LogException(e);
                return null;
            }
            finally
            {
                SiAuto.Main.LeaveMethod(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Sets one element of the project file and saves at once, so every call is a full load,
        /// modify and save. SingleOrDefault throws InvalidOperationException when the name occurs
        /// more than once anywhere in the document. When the name is absent, a new child is
        /// appended to the root Project element.
        /// </summary>
        public void SaveProjectElementName(FileInfo projectFile, string elementName, object setValue)
        {
            // Waits 100 ms before every load; ReadProjectFile can call this up to three times in a
            // row, which adds up to 300 ms to one read.
            Thread.Sleep(100);
            var xdoc = XDocument.Load(projectFile.FullName);

            var nameElement = xdoc.Descendants(elementName).SingleOrDefault();
            if (nameElement == null)
            {
                // xdoc.Element looks only at the document root, so the new element is placed only
                // when Project is the root element.
                xdoc.Element(@"Project")
                    .Add(new XElement(elementName, setValue));
            }
            else
            {
                // ToString is used here while the add branch hands the object to XElement, so a
                // boolean true is stored as 'True' when updating but as 'true' when adding.
                nameElement.Value = setValue.ToString();
            }

            xdoc.Save(projectFile.FullName);
        }

        /// <summary>
        /// Accepts either a folder or a direct .xml path and ignores a missing file without
        /// logging. The actual update is delegated to SaveSystemElementValue, which changes the
        /// element in every System at once.
        /// </summary>
        public void SetConfigSystemElement(string elementName, object setValue, string path)
        {
            var configPath = path;

            // The suffix test ignores case, so 'C:\P1' becomes 'C:\P1\config.xml' while
            // 'C:\P1\other.XML' is used as it is.
            if (!path.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
            {
                configPath = System.IO.Path.Combine(path, ConfigXmlFile);
            }

            var xmlFile = new FileInfo(configPath);

            if (!xmlFile.Exists)
            {
                return;
            }
            try
            {
                // Only InvalidOperationException is caught here; XML parse errors and IO errors
                // from loading or saving reach the caller.
                SaveSystemElementValue(xmlFile, elementName, setValue);
            }
            catch (InvalidOperationException e)
            {
                SiAuto.Main.LogException(e);
            }
        }

        /// <summary>
        /// Replaces the comment of every System whose first Name descendant equals systemName using
        /// ordinal, case-sensitive comparison. When nothing matches, the file is still saved, with
        /// its content unchanged.
        /// </summary>
        public void SetSystemComment(string text, string systemName, string path)
        {
            var xmlFilePath = Path.Combine(path, ConfigXmlFile);
            var xmlFile = new FileInfo(xmlFilePath);

            if (!xmlFile.Exists)
            {
                return;
            }
            try
            {
                var xdoc = XDocument.Load(xmlFile.FullName);
                // The filter calls First on Name, so a System without a Name throws while the loop
                // below enumerates the query. The catch then runs before Save, and no change is
                // written.
                var commentElement = xdoc.Descendants("Comment").Where(element => element.Parent != null && element.Parent.Name ==
                        "System" && element.Parent.Descendants("Name").First().Value == systemName);

                foreach (var element in commentElement)
                {
                    // Null text is not replaced by an empty string here; XElement.Value rejects
                    // null with ArgumentNullException, which the catch below doesn't include.
                    element.Value = text;
                }
                xdoc.Save(xmlFilePath);
            }
            catch (InvalidOperationException e)
            {
                SiAuto.Main.LogException(e);
            }
        }

        /// <summary>
        /// Changes only Comment elements whose parent is Project, so system comments stay as they
        /// are. If no such element exists, none is created and the file is saved unchanged.
        /// </summary>
        public void SetProjectComment(string text, string path)
        {
            var xmlFilePath = Path.Combine(path, ConfigXmlFile);
            var xmlFile = new FileInfo(xmlFilePath);

            if (!xmlFile.Exists)
            {
                return;
            }
            try
            {
                var xdoc = XDocument.Load(xmlFile.FullName);
                var commentElement = xdoc.Descendants("Comment").Where(
                    element => element.Parent != null && element.Parent.Name == "Project");

                foreach (var element in commentElement)
                {
                    // Null becomes an empty string, because XElement.Value does not accept null.
                    element.Value = text ?? string.Empty;
                }
                xdoc.Save(xmlFilePath);
            }
            catch (InvalidOperationException e)
            {
                SiAuto.Main.LogException(e);
            }
        }

        /// <summary>
        /// Returns true once the save succeeds and false for a missing config.xml or any logged
        /// exception. Like SetProjectComment, it renames only ProjectName elements that are direct
        /// children of Project and creates none. With no such element it still returns true.
        /// </summary>
        public bool SetProjectName(string newProjectName, string path, bool verifyProjectName = true)
        {
            var xmlFilePath = Path.Combine(
                                    path, ConfigXmlFile);
            var xmlFile = new FileInfo(xmlFilePath);

            if (!xmlFile.Exists)
            {
                return false;
            }
            try
            {
                var xdoc = XDocument.Load(xmlFile.FullName);
                // Despite the variable's name, this query selects ProjectName elements.
                var commentElement = xdoc.Descendants("ProjectName").Where(
                    element => element.Parent != null && element.Parent.Name == "Project");

                foreach (var element in commentElement)
                {
                    element.Value = newProjectName;
                }
                xdoc.Save(xmlFilePath);
                return true;
            }
            catch (IOException ioex)
            {
                SiAuto.Main.LogException("Directory.Move exception", ioex);
            }
            catch (InvalidOperationException e)
            {
                SiAuto.Main.LogException(e);
            }
            catch (Exception ex)
            {
                // The general catch means any failure, including a null newProjectName rejected by
                // XElement.Value, ends in false instead of propagating.
                SiAuto.Main.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Seeds the database found in databasePath. A missing folder makes GetFiles throw before
        /// any task starts.
        /// </summary>
        public async Task<bool> AddDataAsync(string databasePath, ProjectParameters parameters)
        {
            var config = new DirectoryInfo(databasePath);
            var configDatafile = config.GetFiles("*.zdb");

            // With several .zdb files, the first entry GetFiles returns is used. With none, null
            // is passed on: AddConfig then throws on database.FullName, logs the exception and the
            // task yields false.
            return await AddConfigDataAsync(configDatafile.Length > 0 ? configDatafile[0] : null, parameters);
        }

        /// <summary>
        /// Indexes both arrays at [0] without checks, so a folder without config.xml or without a
        /// .zdb file throws IndexOutOfRangeException before any work starts.
        /// </summary>
        public async Task<bool> AddAndGetDataAsync(string ipAddressA, string ipAddressB, string path, string dataPath, bool overWrite)
        {
            var config = new DirectoryInfo(path);
            var configXml = config.GetFiles(ConfigXmlFile);
            var configDatafile = config.GetFiles("*.zdb");

            return await AddAndGetConfigDataAsync(configXml[0], configDatafile[0],
                                        ipAddressA, ipAddressB, dataPath, overWrite);
        }

        /// <summary>
        /// Deletes the project folder recursively, including config.xml and the database. On any
        /// exception, such as a missing folder (DirectoryNotFoundException, an IOException) or a
        /// file held open, it logs and returns false. A failure partway through can leave some
        /// files already deleted.
        /// </summary>
        public bool DeleteProjectFromDisk(string projectPath)
        {
            try
            {
                Directory.Delete(projectPath, true);
                return true;
            }
            catch (IOException ex)
            {
                SiAuto.Main.LogException(ex);
            }
            catch (ArgumentException aex)
            {
                SiAuto.Main.LogException(aex);
            }
            catch (Exception e)
            {
                SiAuto.Main.LogException(e);
            }

            return false;
        }

        /// <summary>
        /// Updates elementName under every System that already has it, or, if no System has it,
        /// appends one to each System directly under Systems. The choice is made for the whole
        /// file: with S1 holding AudioDeviceMode and S2 holding none, setting 'HD-Audio' changes S1
        /// only.
        /// </summary>
        private static void SaveSystemElementValue(FileInfo projectFile, string elementName, object setValue)
        {
            var xdoc = XDocument.Load(projectFile.FullName);
            var nameElement = xdoc.Descendants(elementName).Where(element => element.Parent != null && element.Parent.Name == "System");
            // Count enumerates the lazy query once; the loop below enumerates it again over the
            // same loaded document.
            if (nameElement.Count() == 0)
            {
                var systems = xdoc.Descendants("System").Where(
                    element => element.Parent != null && element.Parent.Name == "Systems");

                foreach (var sys in systems)
                {
                    // The XElement constructor converts booleans the XML way, so true becomes
                    // 'true'. The update branch below uses ToString and gives 'True'.
                    // ReadProjectFile's bool.TryParse accepts both forms.
                    sys.Add(new XElement(elementName, setValue));
                }
            }
            else
            {
                foreach (var element in nameElement)
                {
                    element.Value = setValue.ToString();
                }
            }
            xdoc.Save(projectFile.FullName);
        }

        /// <summary>
        /// Runs on the thread pool: it first writes the controller address into the local database
        /// and only then, if that step returned true, syncs from the controller. The returned value
        /// reflects only the first step, so a failed sync still yields true.
        /// </summary>
        private async Task<bool> AddAndGetConfigDataAsync(FileInfo projectFile, FileInfo databaseFile,
            string ipAddressA, string ipAddressB, string dataPath, bool overWrite)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    // EnterThread and the LeaveThread in finally mark this worker's section in the
                    // log on both success and failure.
                    SiAuto.Main.EnterThread(Level.Debug, @"AddAndGetConfigDataAsync");

                    bool returnResult = AddAndGetConfig(databaseFile, ipAddressA, ipAddressB, dataPath, overWrite);
                    if (returnResult)
                    {
                        var audioDeviceMode = await SyncFromControllerAsync(projectFile, databaseFile, ipAddressA, dataPath, overWrite);
                        // Only these two mode strings are written back; a null result from a
                        // failed sync, or any other mode, leaves config.xml unchanged.
                        if (audioDeviceMode == "Voice" || audioDeviceMode == "HD-Audio")
                        {
                            // DirectoryName is the folder of config.xml, so SetConfigSystemElement
                            // appends config.xml again and sets AudioDeviceMode in every System of
                            // that file.
                            SetConfigSystemElement("AudioDeviceMode", audioDeviceMode, projectFile.DirectoryName);
                        }
                    }

                    return returnResult;
                }
                finally
                {
                    SiAuto.Main.LeaveThread(Level.Debug, @"AddAndGetConfigDataAsync");
                }
            });
        }

        /// <summary>
        /// Substitutes ids 1 and 2 into the database text, opens it with auto-save and, if an A
        /// address is given, writes that address to two eth1 entries. Any exception is logged and
        /// gives false.
        /// </summary>
        private bool AddAndGetConfig(FileInfo databaseFile, string ipAddressA, string ipAddressB, string dataPath, bool overWrite)
        {
            try
            {
                // Fixed ids 1 and 2 are padded by {0:00} to '01' and '02'; a file without the
                // markers is rewritten with the same content.
                SetSystemUserNames(databaseFile, 1, 2);

                // The adaptor script is resolved against the process's current directory, so a
                // changed working directory changes which script file is loaded.
                using (var repository = new ZapRepository(Path.Combine(Directory.GetCurrentDirectory(), @"zap_adaptor.lua")))
                {
                    // Schema and script folders sit under common application data in a subfolder
                    // named by the main program version, so each version reads its own copies.
                    string schemaFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Daltelix Syririx\Exigo", CommonFunctions.GetEMTMainVersion(), @"Schemas");
                    string scriptFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Daltelix Syririx\Exigo", CommonFunctions.GetEMTMainVersion(), @"DbScripts");
                    string productComponentsFolder = null;
                    repository.SetSchemaPath(schemaFolder, productComponentsFolder);
                    repository.SetDbScriptPath(scriptFolder);
                    repository.SetDataBasePath(databaseFile.DirectoryName, databaseFile.Name);
                    repository.LoadLocalDataBase();
                    // This path and the sync path rely on SetAutoSave, while AddConfig instead
                    // finishes with an explicit SaveDBfile.
                    repository.SetAutoSave();

                    // set new Ip address (converted from a & b)
                    if (!string.IsNullOrEmpty(ipAddressA))
                    {
                        var ipConfigStringA = @"<ipv4_cidr>" + ipAddressA + @"/24</ipv4_cidr>";
                        repository.EditData(@"/config/os_ip/interfaces/iface[name='eth1']/ipv4_cidr", ZapOperation.ReplaceAtData, ipConfigStringA);
                        // The second edit targets username '013010', which is the sscBPath
                        // endpoint for id 1, the A id substituted above.
                        repository.EditData(@"/config_endpoints/endpoints/endpoint[username='013010']/config/os_ip/interfaces/iface[name='eth1']/ipv4_cidr", ZapOperation.ReplaceAtData, ipConfigStringA);
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                SiAuto.Main.LogException(e);
            }
            return false;
        }

        /// <summary>
        /// Moves the synchronous AddConfig to the thread pool, so the caller's thread is free while
        /// templates load and the database is edited.
        /// </summary>
        private async Task<bool> AddConfigDataAsync(FileInfo databaseFile, ProjectParameters parameters)
        {
            return await Task.Run(() => AddConfig(databaseFile, parameters));
        }

        /// <summary>
        /// Builds a new system database from ProjectParameters in a fixed order. It substitutes ids
        /// in the file text, loads every component template and opens the database. Then it applies
        /// profiles, addresses, audio mode, wired inputs, the SIP trunk and the directory-based
        /// components, and saves once at the end. Any exception, including a missing template file,
        /// is logged and gives false. The id substitution is written to disk first, so it stays in
        /// the file even when a later step fails.
        /// </summary>
        private static bool AddConfig(FileInfo databaseFile, ProjectParameters arg)
        {
            // Sent before any work starts, so the new-project form is told to close whether or not
            // creation then succeeds.
            Messenger.Default.Send(ViewModelMessage.NewProjectFormClose);

            SiAuto.Main.EnterThread(Level.Debug, @"AddConfigDataWorker");
            try
            {
                // Ends up as 1, so every directory-building call below receives system number 1.
                int systemNumber = 0;
                systemNumber++;

                var ipAddressA = arg.IpAddressA;
                var ipAddressB = arg.IpAddressB;
                // The non-short-circuit & evaluates all three checks. The MIB profile is requested
                // only when name, location and contact are all non-null; empty strings still count
                // as given.
                bool createMibProfile = arg.Mib2SysName != null & arg.Mib2SysLocation != null & arg.Mib2SysContact != null;

                // Unlike AddAndGetConfig, the real A and B ids from the parameters are
                // substituted, so ids 3 and 4 become '03' and '04'.
                SetSystemUserNames(databaseFile, arg.SystemAid, arg.SystemBid);

                // All templates are read before the database is opened, so a missing or malformed
                // template throws here and no database edit is made.
                XNode zoneData;
                XNode zoneDirectoryData;
                GetZoneConfig(out zoneData, out zoneDirectoryData);

                XNode sipEndpointCommentData = GetSipTrunkCommentData();

                XNode messageConfigData = GetMessageConfig();

                XNode programConfigData = GetProgramConfig();

                XNode localMuteData = GetLocalMuteConfig();

                XNode chimeData = GetChimeConfig();

                XNode externalFaultSourceData = GetExternalFaultConfig();

                XNode flowireEndpointData;
                XNode flowireDirectoryData;
                GetFlowireConfig(out flowireEndpointData, out flowireDirectoryData);

                using (var repository = new ZapRepository(Path.Combine(Directory.GetCurrentDirectory(), @"zap_adaptor.lua")))
                {
                    string schemaFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Daltelix Syririx\Exigo", CommonFunctions.GetEMTMainVersion(), @"Schemas");
                    string scriptFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Daltelix Syririx\Exigo", CommonFunctions.GetEMTMainVersion(), @"DbScripts");
                    string productComponentsFolder = null;
                    repository.SetSchemaPath(schemaFolder, productComponentsFolder);
                    repository.SetDbScriptPath(scriptFolder);
                    repository.SetDataBasePath(databaseFile.DirectoryName, databaseFile.Name);
                    repository.LoadLocalDataBase(createMibProfile, true, false);

                    // Runs before ConfigureIPAddresses, so the DIP and controller-endpoint
                    // profiles receive the addresses as entered, without the /24 suffix that step
                    // may add.
                    ConfigureProfiles(
                        ipAddressA,
                        ipAddressB,
                        arg.Mib2SysName,
                        arg.Mib2SysLocation,
                        arg.Mib2SysContact,
                        arg.SnmpAcCommunity,
                        arg.SnmpAcLevel,
                        arg.SnmpAcNmsIp,
                        arg.SnmpPort,
                        arg.SnmpV1,
                        arg.SnmpV2c,
                        arg.NtpEnable,
                        arg.NtpServer1,
                        arg.NtpServer2,
                        arg.NtpRegion,
                        arg.NtpZone,
                        createMibProfile,
                        repository,
                        arg.RackEth1Monitoring,
                        arg.RackEth2Monitoring,
                        arg.RackACMonitoring,
                        arg.RackDCMonitoring,
                        arg.PanelEth1Monitoring,
                        arg.PanelEth2Monitoring,
                        arg.EnableSsh,
                        arg.EnableSnmp,
                        arg.AmplifierLineVoltage,
                        arg.ReportFaultsAsWarning);

                    ConfigureIPAddresses(ref ipAddressA, ref ipAddressB, arg.SystemAid, arg.SystemBid, repository);

                    ConfigureAudioDeviceMode(ipAddressA, ipAddressB, arg.SystemAid, arg.SystemBid, arg.AudioDeviceMode, repository);

                    // Wired AI & CI
                    if (!string.IsNullOrEmpty(ipAddressB))
                    {
                        // Only for a system with a B controller; an empty B address skips the
                        // wired input setup.
                        ConfigureWiredInputs(arg.WiredControlInputs, arg.WiredAudioInputs, arg.SystemAid, arg.SystemBid, repository);
                    }

                    // Trunk
                    if (!string.IsNullOrEmpty(arg.AlphaComIpAddress) && !string.IsNullOrEmpty(arg.AlphaComName))
                    {
                        // The trunk id is 3 when a B controller exists and 2 otherwise;
                        // ConfigureSipTrunk uses the same id for the comment entry.
                        int id = !string.IsNullOrEmpty(ipAddressB) ? 3 : 2;
                        ConfigureSipTrunk(arg.AlphaComIpAddress, arg.AlphaComName, id, sipEndpointCommentData, repository);
                    }

                    // Alarms
                    ConfigureAlarms(systemNumber, arg.DirnoRangeIndex, repository);

                    // Zones
                    ConfigureZones(arg.NumberOfZones, zoneData, zoneDirectoryData, repository);

                    // Messages
                    ConfgureAudioMessages(systemNumber, arg.DirnoRangeIndex, arg.NumberOfAudioMessages, messageConfigData, repository);

                    // Programs
                    ConfigureAudioPrograms(systemNumber, arg.DirnoRangeIndex, arg.NumberOfAudioPrograms, programConfigData, repository);

                    // Mutes
                    ConfigureLocalMutes(systemNumber, arg.DirnoRangeIndex, arg.NumberOfLocalMutes, localMuteData, repository);

                    // Chimes
                    ConfigureChimes(systemNumber, arg.DirnoRangeIndex, arg.NumberOfChimes, chimeData, repository);

                    // External Fault Sources
                    ConfigureExternalFaultSources(systemNumber, arg.NumberOfExternalFaultSources, externalFaultSourceData, repository);

                    // Flowires
                    ConfigureFlowires(systemNumber, arg.NumberOfFlowires, flowireEndpointData, flowireDirectoryData, repository);

                    // Action Calls
                    ConfigureActionCalls(arg.NumberOfActionCalls, arg.DirnoRangeIndex, repository);

                    // The only explicit save in this method; all edits above reach the database
                    // file here in one step.
                    repository.SaveDBfile();

                    return true;
                }
            }
            catch (Exception e)
            {
                // A failure in any step above, whether template load, file rewrite or database
                // edit, ends here with false, and no message is sent to the views.
                SiAuto.Main.LogException(e);
            }
            finally
            {
                SiAuto.Main.LeaveThread(Level.Debug, @"AddConfigDataWorker");
            }

            return false;
        }

        /// <summary>
        /// Reads the whole file as text, replaces every occurrence of both markers and writes it
        /// back with the File.WriteAllText default, UTF-8 without a byte order mark. Ids are padded
        /// to two digits: 7 becomes '07', while 123 stays '123'.
        /// </summary>
        private static void SetSystemUserNames(FileInfo database, int systemAID, int systemBID)
        {
            var s = File.ReadAllText(database.FullName);
            s = s.Replace("%system_idA", string.Format("{0:00}", systemAID));
            s = s.Replace("%system_idB", string.Format("{0:00}", systemBID));
            File.WriteAllText(database.FullName, s);
        }

        /// <summary>
        /// Each alarm*.xml template in the Alarms folder contributes one directory entry, numbered
        /// by the alarm_id inside that file rather than by file order. All entries are wrapped in
        /// one &lt;directory&gt; and added in a single edit. With no alarm files, an empty
        /// &lt;directory&gt;&lt;/directory&gt; is still added.
        /// </summary>
        private static void ConfigureAlarms(int systemNumber, int dirnoIndex, IZapRepository repository)
        {
            var alarms = new System.Text.StringBuilder();
            var alarmConfigString = string.Empty;
            foreach (var alarmFile in GetAlarmFiles())
            {
                int alarmIndex;
                var alarmData = GetAlarmConfig(alarmFile, out alarmIndex);
                using (var reader = new StringReader(alarmData.ToString()))
                {
                    // The alarm index fills both numeric positions that chimes, mutes, programs
                    // and messages fill with their loop counter, followed by the directory-number
                    // range index.
                    alarms.Append(
                        CommonFunctions.FormatEndpointConfigString(
                        reader, alarmIndex, systemNumber, alarmIndex, true, false, dirnoIndex
                        ).Item1);
                }
            }
            alarmConfigString = alarms.ToString();

            repository.EditData(
                 @"/domain/config/directory",
                 ZapOperation.AddSiblingInto,
                 "<directory>" + alarmConfigString + "</directory>");
        }

        /// <summary>
        /// For n flowires, formats the endpoint template and the directory template once per id
        /// from 1 to n. It adds all endpoints under /config_endpoints/endpoints and all directory
        /// entries under /domain/config/directory. For n of zero or less, no edit is made. The
        /// short formatter overload used here receives no directory-number range index.
        /// </summary>
        private static void ConfigureFlowires(int systemNumber, int flowires, XNode flowireEndpointData, XNode flowireDirectoryData, IZapRepository repository)
        {
            string flowireEndpointSettings = string.Empty;
            var flowireEndpoint = new StringBuilder();
            var flowireDirectory = new StringBuilder();
            flowireEndpoint.Append(flowireEndpointSettings);
            flowireDirectory.Append(flowireEndpointSettings);
            for (var id = 1; id <= flowires; id++)
            {
                // A fresh reader over the serialised template is opened for each id, so each
                // formatting starts from the template's beginning.
                using (var reader = new StringReader(flowireEndpointData.ToString()))
                {
                    flowireEndpoint.Append(
                        CommonFunctions.FormatEndpointConfigString(
                        reader, id, systemNumber
                        ).Item1);
                }
                using (var reader = new StringReader(flowireDirectoryData.ToString()))
                {
                    flowireDirectory.Append(
                        CommonFunctions.FormatEndpointConfigString(
                        reader, id, systemNumber
                        ).Item1);
                }
            }
            flowireEndpointSettings = flowireEndpoint.ToString();
            // Both edits depend on the same count, so endpoints and directory entries are always
            // added together or not at all.
            if (flowires > 0)
            {
                repository.EditData(
                    @"/config_endpoints/endpoints",
                    ZapOperation.AddSiblingInto,
                    "<endpoints>" + flowireEndpointSettings + "</endpoints>");

                repository.EditData(
                        @"/domain/config/directory",
                        ZapOperation.AddSiblingInto,
                        "<directory>" + flowireDirectory.ToString() + "</directory>");
            }
        }

        /// <summary>
        /// Generates action-call directory entries for ids 1 to n through GetActivCallDirno with
        /// dirnoIndex and the constant 98, and adds them in one edit; for n of zero or less it does
        /// nothing.
        /// </summary>
        private static void ConfigureActionCalls(int actionCalls, int dirnoIndex, IZapRepository repository)
        {
            if (actionCalls > 0)
            {
                string sscActivCallDirectorySettings = string.Empty;
                var sscActivCalls = new StringBuilder();
                for (var id = 1; id <= actionCalls; id++)
                {
                    sscActivCalls.Append(CommonFunctions.GetActivCallDirno(id, dirnoIndex, 98));
                }
                sscActivCallDirectorySettings = sscActivCalls.ToString();

                repository.EditData(
                    @"/domain/config/directory",
                    ZapOperation.AddSiblingInto,
                    "<directory>" + sscActivCallDirectorySettings + "</directory>");
            }
        }

        /// <summary>
        /// Both outputs are the first descendant node under &lt;data&gt; and &lt;directorydata&gt;.
        /// XElement.Load drops insignificant whitespace but keeps XML comments, so a comment placed
        /// first in a section would be returned instead of the element. First throws when a section
        /// is missing or empty.
        /// </summary>
        private static void GetFlowireConfig(out XNode flowireEndpointData, out XNode flowireDirectoryData)
        {
            var flowireConfigFilePath = Path.Combine(new string[]
            {
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            @"Daltelix Syririx\Exigo",
                            CommonFunctions.GetEMTMainVersion(),
                            @"Components\Flowires",
                            @"flowire.xml"
            });
            SiAuto.Main.LogString(Level.Debug, @"FlowireSource-FilePath", flowireConfigFilePath);

            var doc = XElement.Load(new FileInfo(flowireConfigFilePath).FullName);

            flowireEndpointData = doc.Descendants("data").DescendantNodes().Select(el => el).First();
            flowireDirectoryData = doc.Descendants("directorydata").DescendantNodes().Select(el => el).First();
        }

        /// <summary>
        /// Builds one profile_set created by 'emt' with two profiles. _gui, on the model_exigo_ena2
        /// schema, holds Eth1 and Eth2 port monitoring plus AC and DC power-source monitoring.
        /// _defaultCallPanels, on the model_exigo_turbine schema, holds port monitoring only.
        /// </summary>
        private static void ConfigureDefaultConfigurationProfiles(
            IZapRepository repository,
            bool rackEth1Monitoring,
            bool rackEth2Monitoring,
            bool rackACMonitoring,
            bool rackDCMonitoring,
            bool panelEth1Monitoring,
            bool panelEth2Monitoring)
        {
            // Set Default Configuration
            string _setProfileSetPath = @"/config_endpoints/profile_set[creator='emt']";
            var sscSettings = new StringBuilder();
            sscSettings.Append(@"<profile_set>");
            sscSettings.Append("<creator>emt</creator>");
            sscSettings.Append(@"<profile>");
            sscSettings.Append(@"<ref>_gui</ref><schema>model_exigo_ena2</schema>");
            sscSettings.Append(@"<config>");
            // Booleans pass through string.Format and appear as 'True' or 'False', so
            // rackEth1Monitoring true gives <monitored>True</monitored>.
            sscSettings.Append(
                string.Format(
                 @"<os_ip><eth_switch><port><port_id>Eth1</port_id><monitored>{0}</monitored></port>" +
                 @"<port><port_id>Eth2</port_id><monitored>{1}</monitored></port></eth_switch></os_ip>" +
                 @"<power_sources><power_source><kid>ac_power</kid><monitored>{2}</monitored></power_source>" +
                 @"<power_source><kid>dc_power</kid><monitored>{3}</monitored></power_source></power_sources>",
                 rackEth1Monitoring, rackEth2Monitoring, rackACMonitoring, rackDCMonitoring));
            sscSettings.Append(@"</config>");
            sscSettings.Append(@"</profile>");
            sscSettings.Append(@"<profile>");
            sscSettings.Append(@"<ref>_defaultCallPanels</ref><schema>model_exigo_turbine</schema>");
            sscSettings.Append(@"<config>");
            sscSettings.Append(string.Format(
                 @"<os_ip><eth_switch><port><port_id>Eth1</port_id><monitored>{0}</monitored></port>" +
                 @"<port><port_id>Eth2</port_id><monitored>{1}</monitored></port></eth_switch></os_ip>",
                 panelEth1Monitoring, panelEth2Monitoring));
            sscSettings.Append(@"</config>");
            sscSettings.Append(@"</profile>");
            sscSettings.Append(@"</profile_set>");
            // Added with AddSiblingInto at the emt profile_set path; ConfigureProfiles calls this
            // before its own edits of profiles inside that set.
            repository.EditData(_setProfileSetPath, ZapOperation.AddSiblingInto, sscSettings.ToString());
        }

        /// <summary>
        /// Loads the external fault source template from the per-version Components folder and
        /// returns the first node under &lt;directorydata&gt;. A missing file throws
        /// FileNotFoundException, and a missing or empty section throws InvalidOperationException
        /// from First.
        /// </summary>
        private static XNode GetExternalFaultConfig()
        {
            var externalFaultSourceConfigFilePath = Path.Combine(
                new string[]
                {
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            @"Daltelix Syririx\Exigo",
                            CommonFunctions.GetEMTMainVersion(),
                            @"Components\ExternalFaultSources",
                            @"externalfaultsource.xml"
                });
            SiAuto.Main.LogString(Level.Debug, @"ExternalFaultSource-FilePath", externalFaultSourceConfigFilePath);

            var doc = XElement.Load(new FileInfo(externalFaultSourceConfigFilePath).FullName);
            return doc.Descendants("directorydata").DescendantNodes()
                .Select(el => el).First();
        }

        /// <summary>
        /// Same pattern for the chime template; only the directory part is read, and
        /// ConfigureChimes formats it once per chime.
        /// </summary>
        private static XNode GetChimeConfig()
        {
            var chimeConfigFilePath = Path.Combine(
                    new string[]
                    {
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            @"Daltelix Syririx\Exigo",
                            CommonFunctions.GetEMTMainVersion(),
                            @"Components\Chimes",
                            @"chime.xml"
                    });
            SiAuto.Main.LogString(Level.Debug, @"Chime-FilePath", chimeConfigFilePath);

            var doc = XElement.Load(new FileInfo(chimeConfigFilePath).FullName);
            return doc.Descendants("directorydata").DescendantNodes()
                .Select(el => el).First();
        }

        /// <summary>
        /// Same pattern for the local mute template; the returned node is formatted once per mute
        /// in ConfigureLocalMutes.
        /// </summary>
        private static XNode GetLocalMuteConfig()
        {
            var muteConfigFilePath = Path.Combine(
                        new string[]
                        {
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            @"Daltelix Syririx\Exigo",
                            CommonFunctions.GetEMTMainVersion(),
                            @"Components\LocalMutes",
                            @"localmute.xml"
                        });
            SiAuto.Main.LogString(Level.Debug, @"LocalMute-FilePath", muteConfigFilePath);

            var doc = XElement.Load(new FileInfo(muteConfigFilePath).FullName);
            return doc.Descendants("directorydata").DescendantNodes()
                .Select(el => el).First();
        }

        /// <summary>
        /// Lists alarm*.xml in the Alarms folder only, without subfolders. A missing folder throws
        /// DirectoryNotFoundException and fails AddConfig, while an empty folder yields an empty
        /// array and ConfigureAlarms adds an empty directory.
        /// </summary>
        private static FileInfo[] GetAlarmFiles()
        {
            var alarmPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Daltelix Syririx\Exigo",
                CommonFunctions.GetEMTMainVersion(),
                @"Components\Alarms");
            SiAuto.Main.LogString(Level.Debug, @"Alarms-FilePath", alarmPath);
            var alarmFolder = new DirectoryInfo(alarmPath);

            return alarmFolder.GetFiles(@"alarm*.xml", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Returns the alarm's directory template and its id from alarm_id. doc.Element looks only
        /// at direct children of the root, so alarm_id must sit directly under it; otherwise
        /// reading Value on the null result throws.
        /// </summary>
        private static XNode GetAlarmConfig(FileInfo alarmFile, out int index)
        {
            index = 0;
            var doc = XElement.Load(alarmFile.FullName);
            var alarmData = doc.Descendants(@"directorydata").DescendantNodes().Select(el => el).First();

            // The TryParse result is not checked: a non-numeric alarm_id leaves index 0, so such
            // alarms are all numbered 0.
            int.TryParse(doc.Element(@"alarm_id").Value, out index);

            return alarmData;
        }

        /// <summary>
        /// Path-based overload that wraps the path in a FileInfo and delegates to the version
        /// above.
        /// </summary>
        private static XNode GetAlarmConfig(string path, out int fileIndex)
        {
            return GetAlarmConfig(new FileInfo(path), out fileIndex);
        }

        /// <summary>
        /// Same pattern for the program template; ConfigureAudioPrograms formats the node once per
        /// audio program.
        /// </summary>
        private static XNode GetProgramConfig()
        {
            var programConfigFilePath = Path.Combine(
                            new string[]
                            {
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            @"Daltelix Syririx\Exigo",
                            CommonFunctions.GetEMTMainVersion(),
                            @"Components\Programs",
                            @"program.xml"
                            });
            SiAuto.Main.LogString(Level.Debug, @"Program-FilePath", programConfigFilePath);

            var doc = XElement.Load(new FileInfo(programConfigFilePath).FullName);
            return doc.Descendants("directorydata").DescendantNodes()
                    .Select(el => el).First();
        }

        /// <summary>
        /// Same pattern for the message template; ConfigureAudioMessages formats the node once per
        /// audio message.
        /// </summary>
        private static XNode GetMessageConfig()
        {
            var messageConfigFilePath = Path.Combine(
                                new string[]
                                {
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            @"Daltelix Syririx\Exigo",
                            CommonFunctions.GetEMTMainVersion(),
                            @"Components\Messages",
                            @"message.xml"
                                });
            SiAuto.Main.LogString(Level.Debug, @"Message-FilePath", messageConfigFilePath);

            var doc = XElement.Load(new FileInfo(messageConfigFilePath).FullName);
            return doc.Descendants("directorydata").DescendantNodes()
                .Select(el => el).First();
        }

        /// <summary>
        /// Reads the first node of &lt;commentdata&gt; rather than &lt;directorydata&gt; from the
        /// trunk device template; ConfigureSipTrunk formats it into the /comments entry.
        /// </summary>
        private static XNode GetSipTrunkCommentData()
        {
            var sipEndpointConfigFilePath = Path.Combine(new string[]
                            {
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                @"Daltelix Syririx\Exigo",
                                CommonFunctions.GetEMTMainVersion(),
                                @"Components\Devices",
                                @"alphacom.xml"
                });
            SiAuto.Main.LogString(Level.Debug, @"Endpoint-FilePath", sipEndpointConfigFilePath);

            var doc = XElement.Load(new FileInfo(sipEndpointConfigFilePath).FullName);
            return doc.Descendants("commentdata").DescendantNodes()
                .Select(el => el).First();
        }

        /// <summary>
        /// Reads three parts of an amplifier device template: the first node of &lt;data&gt;, the
        /// first node of &lt;commentdata&gt;, and every dir element under directorydata/directory.
        /// The last one is returned as a lazy query over the loaded document.
        /// </summary>
        private static void GetAmplifierConfig(out XNode amplifierData, out IEnumerable<XElement> amplifierDirectoryData, out XNode amplifierCommentData)
        {
            var amplifierEndpointConfigFilePath = Path.Combine(new string[]
                            {
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                @"Daltelix Syririx\Exigo",
                                CommonFunctions.GetEMTMainVersion(),
                                @"Components\Devices",
                                @"ena2200.xml"
                            });
            SiAuto.Main.LogString(Level.Debug, @"Endpoint-FilePath", amplifierEndpointConfigFilePath);

            XElement doc = XElement.Load(new FileInfo(amplifierEndpointConfigFilePath).FullName);

            amplifierData = doc.Descendants("data").DescendantNodes().Select(el => el).First();
            amplifierDirectoryData = doc
                            .Descendants("directorydata")
                            .Descendants("directory")
                            .Descendants("dir")
                            .Select(el => el);
            amplifierCommentData = doc.Descendants("commentdata").DescendantNodes()
                .Select(el => el).First();
        }

        /// <summary>
        /// Returns the zone endpoint template and directory template; ConfigureZones formats each
        /// once per zone with FormatZoneConfigString.
        /// </summary>
        private static void GetZoneConfig(out XNode zoneData, out XNode zoneDirectoryData)
        {
            var zoneConfigFilePath = Path.Combine(new string[]
                            {
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                @"Daltelix Syririx\Exigo",
                                CommonFunctions.GetEMTMainVersion(),
                                @"Components\Zones",
                                @"zone.xml"
                            });
            SiAuto.Main.LogString(Level.Debug, @"Zone-File Path", zoneConfigFilePath);

            var doc = XElement.Load(new FileInfo(zoneConfigFilePath).FullName);

            zoneData = doc.Descendants("data").DescendantNodes().Select(el => el).First();
            zoneDirectoryData = doc.Descendants("directorydata").DescendantNodes().Select(el => el).First();
        }

        /// <summary>
        /// Works like ConfigureFlowires but builds directory entries only. It formats n entries
        /// with ids 1 to n and the system number, without a dirno index, and adds them in one edit
        /// when n is above zero.
        /// </summary>
        private static void ConfigureExternalFaultSources(int systemNumber, int faultSources, XNode faultSourceDirectoryData, IZapRepository repository)
        {
            string faultSourceDirectorySettings = string.Empty;
            var faultSourceEntries = new StringBuilder();
            faultSourceEntries.Append(faultSourceDirectorySettings);
            for (var id = 1; id <= faultSources; id++)
            {
                using (var reader = new StringReader(faultSourceDirectoryData.ToString()))
                {
                    faultSourceEntries.Append(
                        CommonFunctions.FormatEndpointConfigString(
                        reader, id, systemNumber
                        ).Item1);
                }
            }
            faultSourceDirectorySettings = faultSourceEntries.ToString();
            if (faultSources > 0)
            {
                repository.EditData(
                        @"/domain/config/directory",
                        ZapOperation.AddSiblingInto,
                        "<directory>" + faultSourceDirectorySettings + "</directory>");
            }
        }

        /// <summary>
        /// Local mutes, programs and messages follow the same steps. Each id fills both numeric
        /// positions, and dirnoIndex is passed too, so 3 chimes give entries for ids 1, 2 and 3 in
        /// one &lt;directory&gt; edit.
        /// </summary>
        private static void ConfigureChimes(int systemNumber, int dirnoIndex, int chimes, XNode chimeDirectoryData, IZapRepository repository)
        {
            string chimeDirectorySettings = string.Empty;
            var chimeEntries = new StringBuilder();
            chimeEntries.Append(chimeDirectorySettings);
            for (var id = 1; id <= chimes; id++)
            {
                using (var reader = new StringReader(chimeDirectoryData.ToString()))
                {
                    chimeEntries.Append(
                        CommonFunctions.FormatEndpointConfigString(
                        reader, id, systemNumber, id, true, false, dirnoIndex
                        ).Item1);
                }
            }
            chimeDirectorySettings = chimeEntries.ToString();
            if (chimes > 0)
            {
                repository.EditData(
                        @"/domain/config/directory",
                        ZapOperation.AddSiblingInto,
                        "<directory>" + chimeDirectorySettings + "</directory>");
            }
        }

        /// <summary>
        /// Same as ConfigureChimes, using the local-mute template; with zero or fewer mutes nothing
        /// is edited.
        /// </summary>
        private static void ConfigureLocalMutes(int systemNumber, int dirnoIndex, int localMutes, XNode muteDirectoryData, IZapRepository repository)
        {
            string muteDirectorySettings = string.Empty;
            var mutes = new StringBuilder();
            mutes.Append(muteDirectorySettings);
            for (var id = 1; id <= localMutes; id++)
            {
                using (var reader = new StringReader(muteDirectoryData.ToString()))
                {
                    mutes.Append(
                        CommonFunctions.FormatEndpointConfigString(
                        reader, id, systemNumber, id, true, false, dirnoIndex
                        ).Item1);
                }
            }
            muteDirectorySettings = mutes.ToString();
            if (localMutes > 0)
            {
                repository.EditData(
                        @"/domain/config/directory",
                        ZapOperation.AddSiblingInto,
                        "<directory>" + muteDirectorySettings + "</directory>");
            }
        }

        /// <summary>
        /// Same as ConfigureChimes, using the program template; with zero or fewer programs the
        /// directory is left untouched.
        /// </summary>
        private static void ConfigureAudioPrograms(int systemNumber, int dirnoIndex, int audioPrograms, XNode programDirectoryData, IZapRepository repository)
        {
            string programDirectorySettings = string.Empty;
            var programs = new StringBuilder();
            programs.Append(programDirectorySettings);
            for (var id = 1; id <= audioPrograms; id++)
            {
                using (var reader = new StringReader(programDirectoryData.ToString()))
                {
                    programs.Append(
                        CommonFunctions.FormatEndpointConfigString(
                        reader, id, systemNumber, id, true, false, dirnoIndex
                        ).Item1);
                }
            }
            programDirectorySettings = programs.ToString();
            if (audioPrograms > 0)
            {
                repository.EditData(
                        @"/domain/config/directory",
                        ZapOperation.AddSiblingInto,
                        "<directory>" + programDirectorySettings + "</directory>");
            }
        }

        /// <summary>
        /// Same as ConfigureChimes, using the message template; with zero or fewer messages no edit
        /// is made.
        /// </summary>
        private static void ConfgureAudioMessages(int systemNumber, int dirnoIndex, int audioMessages, XNode messageDirectoryData, IZapRepository repository)
        {
            string messageDirectorySettings = string.Empty;
            var messages = new StringBuilder();
            messages.Append(messageDirectorySettings);
            for (var id = 1; id <= audioMessages; id++)
            {
                using (var reader = new StringReader(messageDirectoryData.ToString()))
                {
                    messages.Append(
                        CommonFunctions.FormatEndpointConfigString(
                        reader, id, systemNumber, id, true, false, dirnoIndex
                        ).Item1);
                }
            }
            messageDirectorySettings = messages.ToString();
            if (audioMessages > 0)
            {
                repository.EditData(
                        @"/domain/config/directory",
                        ZapOperation.AddSiblingInto,
                        "<directory>" + messageDirectorySettings + "</directory>");
            }
        }

        /// <summary>
        /// For zone ids 1 to n, builds a directory entry and a config entry from the two templates
        /// and collects group usernames from the directory entries. All three results go to
        /// GetDomainConfig, whose result is added under /domain/config in one edit.
        /// </summary>
        private static void ConfigureZones(int zones, XNode zoneData, XNode zoneDirectoryData, IZapRepository repository)
        {
            var zoneDomainConfigSettings = string.Empty;
            var zoneConfigSettings = string.Empty;
            var participatingGroups = new List<string>();
            var zoneDomainConfig = new StringBuilder();
            zoneDomainConfig.Append(zoneDomainConfigSettings);
            var zoneConfig = new StringBuilder();
            zoneConfig.Append(zoneConfigSettings);
            for (var id = 1; id <= zones; id++)
            {
                using (var readerDirectory = new StringReader(zoneDirectoryData.ToString()))
                using (var readerConfig = new StringReader(zoneData.ToString()))
                {
                    var directoryEntryString = CommonFunctions.FormatZoneConfigString(readerDirectory, id);
                    // Matches a username of exactly four digits starting with 9.
                    // '<username>9001</username>' adds '9001'. Only the first such match per entry
                    // counts, and entries without one add no group.
                    var matched = Regex.Match(directoryEntryString, @"<username>9\d{3}</username>");

                    if (matched.Success)
                    {
                        participatingGroups.Add(Regex.Match(matched.Value, @"\d{4}").Value);
                    }
                    zoneDomainConfig.Append(directoryEntryString);
                    // The config template is formatted separately with the same id, so directory
                    // and config entries stay paired per zone.
                    zoneConfig.Append(CommonFunctions.FormatZoneConfigString(readerConfig, id));
                }
            }
            zoneConfigSettings = zoneConfig.ToString();
            zoneDomainConfigSettings = zoneDomainConfig.ToString();
            // With zero zones GetDomainConfig is not called and /domain/config is left untouched.
            if (zones > 0)
            {
                string setConfigString = CommonFunctions.GetDomainConfig(zoneDomainConfigSettings, participatingGroups, zoneConfigSettings);

                repository.EditData(@"/domain/config",
                        ZapOperation.AddSiblingInto,
                        setConfigString);
            }
        }

        /// <summary>
        /// Replaces the sip_trunks data with a single trunk, then writes the formatted comment
        /// template to /comments.
        /// </summary>
        private static void ConfigureSipTrunk(string IpAddress, string DisplayName, int trunkId, XNode commentData, IZapRepository repository)
        {
            var sscActivCallDirectorySettings = string.Empty;

            sscActivCallDirectorySettings =
                    string.Format(
                    "<sip_trunks><sip_trunk><id>{0}</id><host>{1}</host>" +
                    "<display>{2}</display></sip_trunk></sip_trunks>",
                    trunkId, IpAddress, System.Security.SecurityElement.Escape(DisplayName));

            repository.EditData(@"/domain/config/sip_trunks", ZapOperation.ReplaceAtData, sscActivCallDirectorySettings);

            using (var reader = new StringReader(commentData.ToString()))
            {
                // The comment entry uses the trunk id and a fixed 1 in the second numeric
                // position, the same system number AddConfig uses elsewhere.
                sscActivCallDirectorySettings =
                    CommonFunctions.FormatEndpointConfigString(
                                    reader, trunkId, 1, false).Item1;

                repository.EditData(@"/comments", ZapOperation.SetData, sscActivCallDirectorySettings);
            }
        }

        /// <summary>
        /// Writes the double-send flags on both controllers as the negation of the wired flags.
        /// When an input type is wired, the matching units on the B controller are nulled: its GPIs
        /// for control inputs, and lines ln1 and ln2 for audio inputs.
        /// </summary>
        private static void ConfigureWiredInputs(bool wiredCI, bool wiredAI, int aId, int bId, IZapRepository repository)
        {
            var ci = string.Empty;

            // The flag is negated and formatted by string.Format, so wiredCI true gives
            // <ab_double_send_cmd>False</ab_double_send_cmd>.
            ci =
                    string.Format(
                    "<ab_double_send_cmd>{0}</ab_double_send_cmd>" +
                    "", !wiredCI);

            // Each controller is addressed by formatting sscBPath with its id, so A id 1 and B id
            // 2 target usernames '013010' and '023010'.
            repository.EditData(string.Format(sscBPath, aId) + "/config/ab_double_send_cmd", ZapOperation.AddSiblingInto, ci);
            repository.EditData(string.Format(sscBPath, bId) + "/config/ab_double_send_cmd", ZapOperation.AddSiblingInto, ci);

            if (wiredCI)
            {
                // B is slave so Null out the GPI unit.
                repository.EditData(string.Format(sscBPath, bId) + "/config/gpis", ZapOperation.NullData, string.Empty);
            }

            var ai = string.Empty;

            ai =
                    string.Format(
                    "<ab_double_send_audio>{0}</ab_double_send_audio>" +
                    "", !wiredAI);

            repository.EditData(string.Format(sscBPath, aId) + "/config/ab_double_send_audio", ZapOperation.AddSiblingInto, ai);
            repository.EditData(string.Format(sscBPath, bId) + "/config/ab_double_send_audio", ZapOperation.AddSiblingInto, ai);

            if (wiredAI)
            {
                // B is slave so Null out the Audio lines, line ln1 & ln2
                repository.EditData(
                    string.Format(sscBPath, bId) + "/config/lines/line[kid='ln1']", ZapOperation.NullData, string.Empty);
                repository.EditData(
                    string.Format(sscBPath, bId) + "/config/lines/line[kid='ln2']", ZapOperation.NullData, string.Empty);
            }
        }

        /// <summary>
        /// Brings both addresses to CIDR form and writes A to the local eth1 interface. For a dual
        /// system it also writes A to the '__config#A' endpoint and B to '__config#B'. It sets each
        /// controller's MIB-2 SNMP settings with a name chosen by whether B exists. The normalised
        /// addresses flow back to the caller through ref.
        /// </summary>
        private static void ConfigureIPAddresses(ref string controllerIpAddressA, ref string controllerIpAddressB, int aId, int bId, IZapRepository repository)
        {
            var ipV4 = string.Empty;

            if (!string.IsNullOrEmpty(controllerIpAddressA))
            {
                // set new Ip address (converted from a & b)
                // suffix missing?
                if (!Regex.Match(controllerIpAddressA, @"/\d{1,2}$").Success)
                {
                    controllerIpAddressA = controllerIpAddressA + "/24";
                }
                ipV4 = @"<ipv4_cidr>" + controllerIpAddressA + "</ipv4_cidr>";
                repository.EditData(@"/config/os_ip/interfaces/iface[name='eth1']/ipv4_cidr", ZapOperation.ReplaceAtData, ipV4);

                // The MIB-2 name is 'ESC1 1' for a single controller and 'ESC1 A' when B is
                // present; location and contact are empty.
                ipV4 = "<snmp_settings>" + CommonFunctions.GetMib2Config(string.IsNullOrEmpty(controllerIpAddressB) ? "ESC1 1" : "ESC1 A", "", "") + "</snmp_settings>";
                repository.EditData(string.Format(sscBPath, aId) + "/config/snmp_settings", ZapOperation.ReplaceAtData, ipV4);
            }
            if (!string.IsNullOrEmpty(controllerIpAddressB))
            {
                // Uses A as normalised above, so it carries the suffix; when A is empty the
                // element is written with no address.
                repository.EditData(@"/config_endpoints/endpoints/endpoint[username='__config#A']/config/os_ip/interfaces/iface[name='eth1']/ipv4_cidr", ZapOperation.ReplaceAtData, "<ipv4_cidr>" + controllerIpAddressA + "</ipv4_cidr>");

                if (!Regex.Match(controllerIpAddressB, @"/\d{1,2}$").Success)
                {
                    controllerIpAddressB = controllerIpAddressB + "/24";
                }
                ipV4 = @"<ipv4_cidr>" + controllerIpAddressB + "</ipv4_cidr>";
                repository.EditData(@"/config_endpoints/endpoints/endpoint[username='__config#B']/config/os_ip/interfaces/iface[name='eth1']/ipv4_cidr", ZapOperation.ReplaceAtData, ipV4);

                // The B controller's MIB-2 name is always 'ESC1 B'.
                ipV4 = "<snmp_settings>" + CommonFunctions.GetMib2Config("ESC1 B", "", "") + "</snmp_settings>";
                repository.EditData(string.Format(sscBPath, bId) + "/config/snmp_settings", ZapOperation.ReplaceAtData, ipV4);
            }
        }

        /// <summary>
        /// 'Voice' writes nothing, so the database keeps the mode it already holds. Any other
        /// value, including null (written as an empty element), is wrapped in &lt;mode&gt; and
        /// added for each controller whose address is set. 'HD-Audio' with both addresses set adds
        /// &lt;mode&gt;HD-Audio&lt;/mode&gt; to both endpoints.
        /// </summary>
        private static void ConfigureAudioDeviceMode(string controllerIpAddressA, string controllerIpAddressB, int systemAID, int systemBID, string audioDeviceMode, IZapRepository repository)
        {
            if (audioDeviceMode != "Voice")
            {
                string mode = @"<mode>" + audioDeviceMode + "</mode>";
                if (!string.IsNullOrEmpty(controllerIpAddressA))
                {
                    repository.EditData(string.Format(sscBPath, systemAID) + "/config/audio/mode",
                        ZapOperation.AddSiblingInto, mode);
                }
                if (!string.IsNullOrEmpty(controllerIpAddressB))
                {
                    repository.EditData(string.Format(sscBPath, systemBID) + "/config/audio/mode",
                        ZapOperation.AddSiblingInto, mode);
                }
            }
        }

        /// <summary>
        /// Applies in order the default emt profile set, the DIP servers profile, the optional
        /// MIB-2 profile, the SNMP access profile, the NTP profile, the monitoring line settings
        /// and, for a dual system, the controller endpoints. The monitoring lines get severity
        /// 'warning' when reportFaultsAsWarning is set and 'crit' otherwise, with lineVoltage
        /// inserted as given.
        /// </summary>
        private static void ConfigureProfiles(string controllerIpAddressA, string controllerIpAddressB, string sysName, string sysLocation, string sysContact,
            string snmpCommunity, string snmpLevel, string snmpNmsIp, ushort snmpPortNumber, bool snmpV1, bool snmpV2c,
            bool ntpEnable, string ntpServer1, string ntpServer2, string ntpRegion, string ntpZone, bool createMibProfile,
            IZapRepository repository,
            bool rackEth1Monitoring,
            bool rackEth2Monitoring,
            bool rackACMonitoring,
            bool rackDCMonitoring,
            bool panelEth1Monitoring,
            bool panelEth2Monitoring,
            bool enableSsh,
            bool enableSnmp,
            string lineVoltage, bool reportFaultsAsWarning)
        {
            // Set Default Configuration
            ConfigureDefaultConfigurationProfiles(repository, rackEth1Monitoring, rackEth2Monitoring, rackACMonitoring, rackDCMonitoring, panelEth1Monitoring, panelEth2Monitoring);

            // Receives the addresses exactly as AddConfig passed them, before ConfigureIPAddresses
            // adds any suffix.
            string dipString = CommonFunctions.GetDipServersProfile(controllerIpAddressA, controllerIpAddressB, snmpPortNumber, enableSsh, enableSnmp);
            repository.EditData(@"/config_endpoints/profile_set[creator='emt']/profile[ref='_dip']", ZapOperation.ReplaceAtData, dipString);

            // Mib profile
            if (createMibProfile)
            {
                // Skipped unless all three MIB fields are non-null, the same createMibProfile
                // value that AddConfig passes to LoadLocalDataBase.
                string mibString = CommonFunctions.GetMib2Profile(sysName, sysLocation, sysContact);
                repository.EditData(@"/config_endpoints/profile_set[creator='emt']/profile[ref='_mib2']", ZapOperation.ReplaceAtData, mibString);
            }

            // SnmpAc profile
            string snmpAc = CommonFunctions.GetSnmpAcProfile(snmpCommunity, snmpLevel, snmpNmsIp, snmpPortNumber, new Dictionary<string, bool> { { "version_1", snmpV1 }, { "version_2c", snmpV2c }, { "version_3", false } }, "", "", CommonFunctions.GetDefaultTraps());
            // SNMPv3 is always disabled, the two arguments after the version map are empty
            // strings, and the default trap list is used.
            repository.EditData(@"/config_endpoints/profile_set[creator='emt']/profile[ref='_snmpAC']", ZapOperation.ReplaceAtData, snmpAc);

            //Ntp profile
            string ntp = CommonFunctions.GetNtpProfile(ntpEnable, ntpRegion, ntpZone, ntpServer1, ntpServer2);
            // The NTP enable flag, region, zone and both servers are all passed to the helper that
            // builds the profile; no check is made here.
            repository.EditData(@"/config_endpoints/profile_set[creator='emt']/profile[ref='_ntp']", ZapOperation.ReplaceAtData, ntp);

            // Monitoring profile
            repository.EditData(@"/config_endpoints/profile_set[creator='emt']/profile[ref='_monitoring']/config/lines", ZapOperation.AddSiblingInto,
                "<lines><line><kid>_all_outputs</kid><monitoring_options><severity>" + (reportFaultsAsWarning ? "warning" : "crit") +
                "</severity></monitoring_options></line><line_voltage>" + lineVoltage + "</line_voltage></lines>");

            // Controller endpoints
            if (!string.IsNullOrEmpty(controllerIpAddressB))
            {
                // Only with a B address; the endpoint XML is built from both addresses and added
                // under /config_endpoints/endpoints.
                string pscEndpointString = CommonFunctions.GetPscEndpointXml(controllerIpAddressA, controllerIpAddressB);
                repository.EditData(@"/config_endpoints/endpoints", ZapOperation.AddSiblingInto, pscEndpointString);
            }
        }

        /// <summary>
        /// Reads the controller device template line by line and joins the lines without
        /// separators. Line breaks are dropped while whitespace inside a line is kept, so
        /// '&lt;a&gt;' and '&lt;/a&gt;' on two lines become '&lt;a&gt;&lt;/a&gt;'.
        /// </summary>
        private static string GetControllerConfigString()
        {
            var endPointConfig = new FileInfo(
                Path.Combine(new string[] 
                            {
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                @"Daltelix Syririx\Exigo",
                                CommonFunctions.GetEMTMainVersion(),
                                @"Components\Devices",
                                @"ssc.xml"
                            }));

            StringBuilder sbData = new StringBuilder();
            using (StreamReader reader = endPointConfig.OpenText())
            {
                string s = "";
                while ((s = reader.ReadLine()) != null)
                {
                    sbData.Append(s);
                }
            }

            return sbData.ToString();
        }

        /// <summary>
        /// On the thread pool, opens the local database with auto-save, pulls the configuration
        /// from the controller and merges connected IP addresses from the domain's primary and 'B'
        /// controllers. It then reads the controller's audio mode and returns it, 'Voice' when none
        /// is found, or null after a caught failure.
        /// </summary>
        private async Task<string> SyncFromControllerAsync(FileInfo projectFile, FileInfo database, string ipAddress, string dataPath, bool overWrite)
        {
            return await Task.Run(() =>
            {
                SiAuto.Main.EnterThread(Level.Debug, @"SyncFromControllerAsync");
                try
                {
                    using (var repository = new ZapRepository(Path.Combine(Directory.GetCurrentDirectory(), @"zap_adaptor.lua")))
                    {
                        string schemaFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Daltelix Syririx\Exigo", CommonFunctions.GetEMTMainVersion(), @"Schemas");
                        string scriptFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Daltelix Syririx\Exigo", CommonFunctions.GetEMTMainVersion(), @"DbScripts");
                        string productComponentsFolder = null;
                        repository.SetSchemaPath(schemaFolder, productComponentsFolder);
                        repository.SetDbScriptPath(scriptFolder);
                        repository.SetDataBasePath(database.DirectoryName, database.Name);
                        repository.LoadLocalDataBase();
                        repository.SetAutoSave();

                        string fileName;
                        // On failure the out string becomes the exception message, which the catch
                        // below compares with 'Error: timeout'.
                        if (!repository.SyncFromController(out fileName))
                        {
                            throw new ApplicationException(fileName);
                        }

                        // Snarfa IP-Configuration
                        string primaryDomainController = "";
                        // Null asks for the primary domain controller address; an empty result
                        // skips the merge. A merge returning 0 only sends a warning to the views,
                        // and the sync continues.
                        repository.GetDomainIpAddress(null, out primaryDomainController);
                        if (!string.IsNullOrEmpty(primaryDomainController))
                        {
                            if (repository.GetAndMergeConnectedIPs(primaryDomainController) == 0)
                            {
                                SendTransferMessage("Read IP addresses", "Could not read IP addresses from domain controller IP " + primaryDomainController);
                            }
                        }

                        // The same step for the 'B' controller, reusing the same variable for its
                        // address.
                        repository.GetDomainIpAddress("B", out primaryDomainController);
                        if (!string.IsNullOrEmpty(primaryDomainController))
                        {
                            if (repository.GetAndMergeConnectedIPs(primaryDomainController) == 0)
                            {
                                SendTransferMessage("Read IP addresses", "Could not read IP addresses from domain controller IP " + primaryDomainController);
                            }
                        }

                        // Read controller specifik configuration like audio_mode and simple_mode
                        string audioDeviceMode = null;
                        // Finds the controller's own endpoint in two steps: the '__SSC' endpoint's
                        // username, then that endpoint's audio mode. The ?. operators turn a null
                        // array or a null first item into null. An empty array or a result that
                        // isn't an object array throws, and the general catch handles it.
                        string userName = ((object[])repository.GetData("/config_endpoints/endpoints/endpoint[username='__SSC']/config/username"))?[0]?.ToString();
                        if (userName != null)
                        {
                            audioDeviceMode = ((object[])repository.GetData("/config_endpoints/endpoints/endpoint[username='" + userName + "']/config/audio/mode"))?[0]?.ToString();
                        }

                        // A missing username or mode falls back to 'Voice', the same default that
                        // ReadProjectFile uses.
                        return audioDeviceMode ?? "Voice";
                    }
                }
                catch (ApplicationException aex)
                {
                    SiAuto.Main.LogException(aex);
                    if (aex.Message == "Error: timeout")
                    {
                        var message = new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.UnableToConnect,
                                string.Format("{0};{1};{2}", projectFile.DirectoryName, ipAddress, overWrite));
                        Messenger.Default.Send(message);
                    }
                    else
                    {
                        var message = new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.SendMessageToMainView, aex.Message);
                        Messenger.Default.Send(message);
                    }
                }
                catch (Exception e)
                {
                    // Other exceptions are logged only; the caller receives null and leaves the
                    // audio mode in config.xml as it was.
                    SiAuto.Main.LogException(e);
                }
                finally
                {
                    SiAuto.Main.LeaveThread(Level.Debug, @"SyncFromControllerAsync");
                }
                // Reached only after a caught exception, because the try block returns on success.
                return null;
            });
        }

        private static void SendTransferMessage(string header, string message)
        {
            var errorMessage = new KeyValuePair<ViewModelMessage, string>(ViewModelMessage.GetErrorFromServer, header + ":" + message);
            Messenger.Default.Send(errorMessage);
        }
    }
}
