/*
 * Backs a settings screen. The constructor copies stored user settings into backing fields, and
 * each stored option except the database folder is written back to Settings.Default and saved in
 * its own setter. It also drives the logger: it maps a chosen LogOption onto the logger's level
 * and enabled flag and persists both. It lists log files in a per-version folder under the user's
 * documents and reads a selected file's text when asked. It reads and regenerates a per-user
 * installation ID in the registry, checks a user-chosen license file through the injected license
 * service against a key read from the working directory, and copies an accepted file into
 * application data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using PAConfig.Properties;
using Telerik.Windows.Controls;
using PAConfigModel.Models;
using Telerik.Windows.Controls.FileDialogs;
using PAConfig.Helpers;
using PAConfigModel.Interfaces;
using PAConfigModel.Services;
using System.Windows.Controls;
using System.Windows.Documents.DocumentStructures;
using PACommon;
using Gurock.SmartInspect;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// View model for the settings view. Settings.Default is a static store shared with the rest of
    /// the application, so a value saved here is what any other reader of that store sees next.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {

        #region Fields

        private RelayCommand _selectFolderCommand;
        /// <summary>
        /// Passed as the property name when DataBaseFolder changes, so its value has to stay equal
        /// to the property's name or bindings on DataBaseFolder will not refresh.
        /// </summary>
        public const string DataBaseFolderPropertyName = "DataBaseFolder";

        /// <summary>
        /// Property name raised by the LicenseFileName setter; like the constant above, it must
        /// match the property it announces.
        /// </summary>
        public const string LicenseFilePropertyName = "LicenseFileName";

        /// <summary>
        /// Used in design mode and by VerifyLicenseFile. It reports its result through a callback
        /// of item and error rather than a return value.
        /// </summary>
        private readonly ILicenseFileService _licenseFileService;

        /// <summary>
        /// Each backing field from here to _zapClientTimeout mirrors one Settings.Default entry.
        /// The constructor loads them directly, bypassing the setters, so loading causes no save
        /// and no change notification.
        /// </summary>
        private string _databaseFolder;
        private bool _autoSave;
        private bool _showConnectingLines;
        /// <summary>
        /// Kept as a string and stored exactly as typed; nothing here parses or range-checks it.
        /// </summary>
        private string _logfileMaxSize;
        private bool _logToTcp;
        private bool _openLastProject;
        private bool _allowMultipleProgramsOnInputLine;
        private bool _allowMultiZoneAssignments;
        private bool _allowSettingSendToOption;
        private bool _allowClusterZones;
        /// <summary>
        /// These integer fields take whatever the view assigns; no setter in this class enforces a
        /// range.
        /// </summary>
        private int _identificationBlinks;
        private int _identificationBlinksPerSecond;
        private int _pingFrequency;
        private int _pingTimeout;
        private int _pingRetries;
        private string _selectedExportFormat;

        /// <summary>
        /// Stays false until a license file passes VerifyLicenseFile, except in design mode where
        /// the constructor sets it.
        /// </summary>
        private bool _validLicense;

        private bool _allowSendGet;


        private bool _startInMonitoringMode;
        private bool _autoConnectMonitoring;
        private bool _alertFaultsAndWarnings;
        private int _zapClientTimeout;


        /// <summary>
        /// Initialised from the logger's live state, not from Settings, so it reflects the logger
        /// as configured before this view model was built.
        /// </summary>
        private LogOption _selectedLogOption;
        private CollectionViewSource _logFiles;
        private CollectionViewSource _licenseItems;
        private string _logFileContent;
        private FlowDocument _logFileDocument;
        /// <summary>
        /// Holds a bare file name as produced by GetLogFiles; LoadLogFileContent joins it with
        /// LogFilePath.
        /// </summary>
        private string _selectedLogFile;
        private string _licenseFileName;
        private string _licenseFileValidity;

        #endregion

        public SettingsViewModel(ILicenseFileService licenseFileService)
        {
            _licenseFileService = licenseFileService;

            // In the designer, the license view is filled with whatever item the service hands to
            // the callback, so the license bindings have sample data to show.
            if (IsInDesignMode)
            {
                _licenseFileService.LoadLicenseFile("", "",
                    (item, error) =>
                    {
                        if (error != null)
                        {
                            SiAuto.Main.LogException(error);
                        }
                        LicenseFileItem = item;
                    });
                _licenseItems = new CollectionViewSource
                {
                    Source = LicenseFileItem.LicenseFeatures
                };
                _validLicense = true;
                _licenseFileValidity = "License file is valid";
            }


            // Each setting is read into its field and logged at Debug level, which gives a startup
            // snapshot of the effective configuration in the log.
            _databaseFolder = Settings.Default.SelectedDatabasePath;
            SiAuto.Main.LogString(Level.Debug, "Database folder", _databaseFolder);
            _autoSave = Settings.Default.AutoSave;
            SiAuto.Main.LogBool(Level.Debug, "AutoSave", _autoSave);
            _showConnectingLines = Settings.Default.ShowConnectingLines;
            SiAuto.Main.LogBool(Level.Debug, "ShowConnectingLines", _showConnectingLines);
            // GetLogOption derives the option from the logger's current level and enabled flag, so
            // a disabled logger shows Off whatever level it still holds.
            _selectedLogOption = GetLogOption();
            SiAuto.Main.LogString(Level.Debug, "Selected Log Option", _selectedLogOption.ToString());
            _logfileMaxSize = Settings.Default.LogFileMaxSize;
            SiAuto.Main.LogString(Level.Debug, "Logfile Maxsize", _logfileMaxSize);
            _logToTcp = Settings.Default.LogToTcp;
            SiAuto.Main.LogBool(Level.Debug, "Log to TCP", _logToTcp);
            _openLastProject = Settings.Default.OpenLastProject;
            SiAuto.Main.LogBool(Level.Debug, "Open Last Project", _openLastProject);

            _allowMultipleProgramsOnInputLine = Settings.Default.AllowMultipleProgramsOnInputLine;
            SiAuto.Main.LogBool(Level.Debug, "Allow Multiple Programs on Input Line", _allowMultipleProgramsOnInputLine);
            _allowMultiZoneAssignments = Settings.Default.AllowMultiZoneAssignment;
            SiAuto.Main.LogBool(Level.Debug, "Allow Multi Zone Assignments", _allowMultiZoneAssignments);
            _allowSettingSendToOption = Settings.Default.AllowSettingSendToOption;
            SiAuto.Main.LogBool(Level.Debug, "Allow Setting 'Send To' Options", _allowSettingSendToOption);
            _allowClusterZones = Settings.Default.AllowClusterZones;
            SiAuto.Main.LogBool(Level.Debug, "Allow Cluster Zones", _allowClusterZones);
            _identificationBlinks = Settings.Default.IdentificationBlinks;
            SiAuto.Main.LogInt(Level.Debug, "Identification Blinks", _identificationBlinks);
            _identificationBlinksPerSecond = Settings.Default.IdentificationBlinksPerSecond;
            SiAuto.Main.LogInt(Level.Debug, "Identification Blinks Per Second", _identificationBlinksPerSecond);
            _pingFrequency = Settings.Default.PingFrequency;
            SiAuto.Main.LogInt(Level.Debug, "Ping Frequency", _pingFrequency);
            _pingTimeout = Settings.Default.PingTimeout;
            SiAuto.Main.LogInt(Level.Debug, "Ping Timeout", _pingTimeout);
            _selectedExportFormat = Settings.Default.DefaultLogExportFormat;
            SiAuto.Main.LogString(Level.Debug, "Default Log Export Format", _selectedExportFormat);
            _pingRetries = Settings.Default.PingRetries;
            SiAuto.Main.LogInt(Level.Debug, "Ping Retries", _pingRetries);
            _allowSendGet = Settings.Default.AllowSendGet;
            SiAuto.Main.LogBool(Level.Debug, "Allow Send/Get", _allowSendGet);
            _startInMonitoringMode = Settings.Default.StartInMonitoringMode;
            SiAuto.Main.LogBool(Level.Debug, "Start in Monitoring Mode", _startInMonitoringMode);
            _autoConnectMonitoring = Settings.Default.AutoConnectMonitoring;
            SiAuto.Main.LogBool(Level.Debug, "AutoConnectMonitoring", _autoConnectMonitoring);
            _alertFaultsAndWarnings = Settings.Default.AlertFaultsAndWarnings;
            SiAuto.Main.LogBool(Level.Debug, "AlertFaultAndWarnings", _alertFaultsAndWarnings);
            _zapClientTimeout = Settings.Default.ZapClientTimeout;
            SiAuto.Main.LogInt(Level.Debug, "ZapClientTimeout", _zapClientTimeout);
            // The log file list is built once here. Files created later appear only after
            // LoadLogFilesCommand runs again, and a missing log folder gives an empty list.
            _logFiles = new CollectionViewSource
            {
                Source = GetLogFiles()
            };
        }

        #region Properties

        public string Title
        {
            get
            {
                return Strings.SettingsViewModel_DisplayName;
            }
        }

        /// <summary>
        /// Unlike the other stored options, this setter writes nothing to Settings.Default.
        /// </summary>
        public string DataBaseFolder
        {
            get
            {
                return _databaseFolder;
            }

            set
            {
                // The guard stops an identical path from producing a broadcast.
                if (_databaseFolder == value)
                {
                    return;
                }

                var oldValue = _databaseFolder;
                _databaseFolder = value;
                // The final true broadcasts a property-changed message carrying the old and new
                // path through the default messenger, so components outside the view's bindings
                // can react to the new folder.
                RaisePropertyChanged(DataBaseFolderPropertyName, oldValue, value, true);
            }
        }

        public bool AutoSave
        {
            get
            {
                return _autoSave;
            }

            set
            {
                // The guard means re-selecting the current value causes no disk write and no
                // broadcast.
                if (_autoSave == value) return;
                var oldValue = _autoSave;
                _autoSave = value;
                SiAuto.Main.LogBool(Level.Verbose, "AutoSave", _autoSave);
                // Settings are saved before the change is raised, so a listener that reads
                // Settings.Default on notification already sees the new value.
                Settings.Default.AutoSave = _autoSave;
                Settings.Default.Save();
                RaisePropertyChanged("AutoSave", oldValue, _autoSave, true);
            }
        }

        public bool ShowConnectingLines
        {
            get
            {
                return _showConnectingLines;
            }

            set
            {
                if (_showConnectingLines == value) return;
                var oldValue = _showConnectingLines;
                _showConnectingLines = value;
                SiAuto.Main.LogBool(Level.Verbose, "Set Show Connecting Lines", _showConnectingLines);
                Settings.Default.ShowConnectingLines = _showConnectingLines;
                Settings.Default.Save();
                RaisePropertyChanged("ShowConnectingLines", oldValue, _showConnectingLines, true);
            }
        }

        public string LogFilePath
        {
            get
            {
                // Rebuilt on every access from the user's documents folder, a fixed application
                // subfolder, the main version string and "Log", so each version keeps its logs
                // apart.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Exigo",
                    CommonFunctions.GetEMTMainVersion(), "Log");
            }
        }

        public string LogFileMaxSize
        {
            get { return _logfileMaxSize; }
            set
            {
                // There is no equality guard, so every assignment saves and raises even if the
                // value is unchanged.
                _logfileMaxSize = value;
                SiAuto.Main.LogString(Level.Verbose, "Setting Logfile Max Size", _logfileMaxSize);
                Settings.Default.LogFileMaxSize = _logfileMaxSize;
                Settings.Default.Save();
                RaisePropertyChanged("LogFileMaxSize");
            }
        }

        public double LogMaximum
        {
            get
            {
                // Enum.GetValues returns values ordered by their numeric value, so Last gives the
                // largest underlying LogOption value, converted to double for the property.
                return (int)Enum.GetValues(typeof(LogOption)).Cast<LogOption>().Last();
            }
        }

        public LogOption SelectedLogOption
        {
            get
            { return _selectedLogOption; }
            set
            {
                // Order matters here: SetLogOption changes the logger first, and SaveLogOptions
                // then copies the logger's resulting Enabled and Level into Settings. Choosing Off
                // after Warning stores LoggingEnabled false with LogLevel still Warning, because
                // Off leaves the level untouched.
                if (_selectedLogOption == value) return;
                _selectedLogOption = value;
                SiAuto.Main.LogText(Level.Verbose, "Selected LogOption", _selectedLogOption.ToString());
                SetLogOption(_selectedLogOption);
                SaveLogOptions();
                RaisePropertyChanged("SelectedLogOption");
            }
        }


        public bool LogToTcp
        {
            get { return _logToTcp; }
            set
            {
                // This setter and the ones that follow without a guard save and raise on every
                // assignment, including one that repeats the current value.
                _logToTcp = value;
                SiAuto.Main.LogBool(Level.Verbose, "Setting LogToTCP", _logToTcp);
                Settings.Default.LogToTcp = _logToTcp;
                Settings.Default.Save();
                RaisePropertyChanged("LogToTcp");
            }
        }

        public bool OpenLastProject
        {
            get { return _openLastProject; }
            set
            {
                _openLastProject = value;
                SiAuto.Main.LogBool(Level.Verbose, "Setting OpenLastProject", _openLastProject);
                Settings.Default.OpenLastProject = _openLastProject;
                Settings.Default.Save();
                RaisePropertyChanged("OpenLastProject");
            }
        }

        public bool AllowMultipleProgramsOnInputLines
        {
            get { return _allowMultipleProgramsOnInputLine; }
            set
            {
                _allowMultipleProgramsOnInputLine = value;
                SiAuto.Main.LogBool(Level.Verbose, "Setting AllowMultipleProgramsOnInputLines",
                    _allowMultipleProgramsOnInputLine);
                Settings.Default.AllowMultipleProgramsOnInputLine = _allowMultipleProgramsOnInputLine;
                Settings.Default.Save();
                RaisePropertyChanged("AllowMultipleProgramsOnInputLines");
            }
        }

        public bool AllowMultiZoneAssignments
        {
            get { return _allowMultiZoneAssignments; }
            set
            {
                _allowMultiZoneAssignments = value;
                SiAuto.Main.LogBool(Level.Verbose, "Setting AllowMultiZoneAssignments", _allowMultiZoneAssignments);
                Settings.Default.AllowMultiZoneAssignment = _allowMultiZoneAssignments;
                Settings.Default.Save();
                RaisePropertyChanged("AllowMultiZoneAssignments");
            }
        }

        public bool AllowSettingSendToOption
        {
            get { return _allowSettingSendToOption; }
            set
            {
                // The old value is captured so the broadcast message carries both states, even
                // when they are equal because this setter has no guard.
                var oldValue = _allowSettingSendToOption;
                _allowSettingSendToOption = value;
                SiAuto.Main.LogBool(Level.Verbose, "Setting AllowSettingSendToOption", _allowSettingSendToOption);
                Settings.Default.AllowSettingSendToOption = _allowSettingSendToOption;
                Settings.Default.Save();
                RaisePropertyChanged("AllowSettingSendToOption", oldValue, _allowSettingSendToOption, true);
            }
        }

        public bool AllowClusterZones
        {
            get { return _allowClusterZones; }
            set
            {
                // From here through ZapClientTimeout the setters write the value to
                // Settings.Default and save at once, and raise no change notification.
                _allowClusterZones = value;
                SiAuto.Main.LogBool(Level.Verbose, "Setting AllowClusterZones", _allowClusterZones);
                Settings.Default.AllowClusterZones = _allowClusterZones;
                Settings.Default.Save();
            }
        }

        public int IdentificationBlinks
        {
            get { return _identificationBlinks; }
            set
            {
                _identificationBlinks = value;
                SiAuto.Main.LogInt(Level.Verbose, "Setting IdentificationBlinks", _identificationBlinks);
                Settings.Default.IdentificationBlinks = _identificationBlinks;
                Settings.Default.Save();
            }
        }

        public int IdentificationBlinksPerSecond
        {
            get
            {
                return _identificationBlinksPerSecond;
            }
            set
            {
                _identificationBlinksPerSecond = value;
                SiAuto.Main.LogInt(Level.Verbose, "Setting IdentificationBlinksPerSecond", _identificationBlinksPerSecond);
                Settings.Default.IdentificationBlinksPerSecond = _identificationBlinksPerSecond;
                Settings.Default.Save();
            }
        }

        public int PingFrequency
        {
            get { return _pingFrequency; }
            set
            {
                _pingFrequency = value;
                SiAuto.Main.LogInt(Level.Verbose, "Setting PingFrequency", _pingFrequency);
                Settings.Default.PingFrequency = _pingFrequency;
                Settings.Default.Save();
            }
        }

        public int PingTimeout
        {
            get { return _pingTimeout; }
            set
            {
                _pingTimeout = value;
                SiAuto.Main.LogInt(Level.Verbose, "Setting PingTimeout", _pingTimeout);
                Settings.Default.PingTimeout = _pingTimeout;
                Settings.Default.Save();
            }
        }

        public int PingRetries
        {
            get { return _pingRetries; }
            set
            {
                _pingRetries = value;
                SiAuto.Main.LogInt(Level.Verbose, "Setting PingRetries", _pingRetries);
                Settings.Default.PingRetries = _pingRetries;
                Settings.Default.Save();
            }
        }

        public IEnumerable<string> ExportFormats
        {
            get
            {
                return FileHelper.ExportFormats;
            }
        }


        public string SelectedExportFormat
        {
            get
            {
                return _selectedExportFormat;
            }
            set
            {
                // Only a real change is saved and announced, so selecting the same format again
                // sends no message.
                if (_selectedExportFormat != value)
                {
                    _selectedExportFormat = value;
                    SiAuto.Main.LogString(Level.Verbose, "Setting DefaultLogExportFormat", _selectedExportFormat);
                    Settings.Default.DefaultLogExportFormat = _selectedExportFormat;
                    Settings.Default.Save();
                    // Sends the setting's name as a string to recipients registered with the
                    // "SetNewDefaultSetting" token. The save on the line above happens first, so a
                    // recipient can read the new format from Settings.Default.
                    Messenger.Default.Send("DefaultLogExportFormat", "SetNewDefaultSetting");
                }
            }
        }

        public bool AllowSendGet
        {
            get { return _allowSendGet; }
            set
            {
                _allowSendGet = value;
                SiAuto.Main.LogBool(Level.Verbose, "Setting AllowSendGet", _allowSendGet);
                Settings.Default.AllowSendGet = _allowSendGet;
                Settings.Default.Save();
            }
        }

        public bool StartInMonitoringMode
        {
            get { return _startInMonitoringMode; }
            set
            {
                _startInMonitoringMode = value;
                SiAuto.Main.LogBool(Level.Verbose, "Setting StartInMonitoringMode", _startInMonitoringMode);
                Settings.Default.StartInMonitoringMode = _startInMonitoringMode;
                Settings.Default.Save();
            }
        }

        public bool AutoConnectMonitoring
        {
            get { return _autoConnectMonitoring; }
            set
            {
                _autoConnectMonitoring = value;
                SiAuto.Main.LogBool(Level.Verbose, "Setting AutoConnectMonitoring", _autoConnectMonitoring);
                Settings.Default.AutoConnectMonitoring = _autoConnectMonitoring;
                Settings.Default.Save();
            }
        }

        public bool AlertFaultsAndWarnings
        {
            get { return _alertFaultsAndWarnings; }
            set
            {
                _alertFaultsAndWarnings = value;
                SiAuto.Main.LogBool(Level.Verbose, "Setting AlertFaultsAndWarnings", _alertFaultsAndWarnings);
                Settings.Default.AlertFaultsAndWarnings = _alertFaultsAndWarnings;
                Settings.Default.Save();
            }
        }

        public int ZapClientTimeout
        {
            get { return _zapClientTimeout; }
            set
            {
                _zapClientTimeout = value;
                SiAuto.Main.LogInt(Level.Verbose, "Setting ZapClientTimeout", _zapClientTimeout);
                Settings.Default.ZapClientTimeout = _zapClientTimeout;
                Settings.Default.Save();
            }
        }


        public CollectionViewSource LogFiles
        {
            get
            {
                return _logFiles;
            }
            set
            {
                // LoadLogFiles replaces the whole CollectionViewSource, so this notification is
                // what makes the view rebind to the new list.
                _logFiles = value;
                RaisePropertyChanged("LogFiles");
            }
        }

        public CollectionViewSource LicenseItems
        {
            get { return _licenseItems; }
            set
            {
                _licenseItems = value;
                RaisePropertyChanged("LicenseItems");
            }
        }

        public string LogFileContent
        {
            get
            {
                // The designer gets fixed placeholder text instead of file content.
                if (IsInDesignMode)
                {
                    return "log content here";
                }
                return _logFileContent;
            }
            set
            {
                _logFileContent = value;
                RaisePropertyChanged("LogFileContent");
            }
        }

        public FlowDocument LogFileDocument
        {
            get
            {
                return _logFileDocument;
            }
            set
            {
                _logFileDocument = value;
                RaisePropertyChanged("LogFileDocument");
            }
        }

        public string SelectedLogFile
        {
            get
            {
                return _selectedLogFile;
            }
            set
            {
                if (value == _selectedLogFile)
                {
                    return;
                }
                _selectedLogFile = value;
                // Switching files clears the shown text. The new file's content appears only after
                // OpenLogFileCommand runs, so stale text from the previous file is never shown
                // next to a new selection.
                LogFileContent = string.Empty;
                RaisePropertyChanged("SelectedLogFile");
            }
        }

        public string EMTId
        {
            get
            {
                string emtId = "";
                // The designer gets a fixed placeholder ID; at run time the registry is read on
                // every access, so a new ID written by ExecuteCreateNewIdCommand shows once EMTId
                // is raised.
                if (IsInDesignMode)
                {
                    emtId = "12345678-1234-1234-1234-123456789ABC";
                }
                else
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Daltelix Syririx\EMT-ID"))
                    {
                        // If the key is missing, key is null and the whole expression yields null.
                        // If the key exists without an Id value, the default gives an empty
                        // string. Callers therefore have to treat both null and empty as "no ID".
                        emtId = key?.GetValue("Id", "").ToString();
                        key?.Close();
                    }
                }
                return emtId;
            }

        }

        public string LicenseFileName
        {
            get { return _licenseFileName; }
            set
            {
                _licenseFileName = value;
                // Broadcasts with null as the old value, so recipients get only the new path.
                RaisePropertyChanged(LicenseFilePropertyName, null, _licenseFileName, true);
            }
        }

        public string LicenseFileValidity
        {
            get { return _licenseFileValidity; }
            set
            {
                _licenseFileValidity = value;
                RaisePropertyChanged("LicenseFileValidity");
            }

        }

        public bool ValidLicense
        {
            get { return _validLicense; }
            // Raising LicenseFileItem and ValidMonitoringLicense here is how those two properties
            // announce changes, since neither raises anything itself. Callers must assign
            // LicenseFileItem before setting this, as the upload does, or the raised notification
            // reports the old item.
            private set
            {
                _validLicense = value;
                RaisePropertyChanged("ValidLicense");
                RaisePropertyChanged("LicenseFileItem");
                RaisePropertyChanged("ValidMonitoringLicense");
            }
        }


        public bool ValidMonitoringLicense
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Auto-property without notification; its change is announced through the ValidLicense
        /// setter.
        /// </summary>
        public LicenseFileItem LicenseFileItem { get; private set; }

        /// <summary>
        /// Gets the SelectFolderCommand.
        /// </summary>
        public ICommand SelectFolderCommand
        {
            get
            {
                // Created on first access and reused afterwards, so every binding shares one
                // command instance; the same lazy pattern is used by the other commands below.
                return _selectFolderCommand
                       ?? (_selectFolderCommand = new RelayCommand(OnSelectFolder));
            }
        }

        #endregion

        #region ResetWindowLayout

        private RelayCommand _resetWindowLAyout;

        public RelayCommand ResetWindowLayout
        {
            get
            {
                return _resetWindowLAyout
                  ?? (_resetWindowLAyout = new RelayCommand(
                                        ExecuteResetWindowLayout, false));
            }
        }

        private static void ExecuteResetWindowLayout()
        {
            // Only a message is sent; the layout reset is done by whatever recipient registered
            // for ResetDockingLayout on the default messenger.
            Messenger.Default.Send(ViewModelMessage.ResetDockingLayout);
        }
        #endregion


        #region LoadLogFilesCommand

        private RelayCommand _loadLogFilesCommand;

        /// <summary>
        /// Gets the LoadLogFilesCommand.
        /// </summary>
        public RelayCommand LoadLogFilesCommand
        {
            get
            {
                // Running this command is the only way the log list is refreshed after
                // construction.
                return _loadLogFilesCommand
                    ?? (_loadLogFilesCommand = new RelayCommand(LoadLogFiles, false));
            }
        }
        #endregion

        #region OpenLogFileCommand

        private RelayCommand _openLogFileCommand;

        /// <summary>
        /// Gets the OpenLogFileCommand.
        /// </summary>
        public RelayCommand OpenLogFileCommand
        {
            get
            {
                return _openLogFileCommand
                    ?? (_openLogFileCommand = new RelayCommand(OpenSelectedLogFile, false));
            }
        }
        #endregion


        #region CreateNewId

        private RelayCommand _createNewIdCommand;

        /// <summary>
        /// Gets the CreateNewId.
        /// </summary>
        public RelayCommand CreateNewIdCommand
        {
            get
            {
                return _createNewIdCommand
                    ?? (_createNewIdCommand = new RelayCommand(
                                          ExecuteCreateNewIdCommand, false));
            }
        }

        /// <summary>
        /// Writes a new ID for this installation where EMTId reads it.
        /// </summary>
        private void ExecuteCreateNewIdCommand()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Daltelix Syririx\EMT-ID"))
            {
                // CreateSubKey opens the key or creates it, so any earlier ID is overwritten. The
                // GUID is stored in its hyphenated form upper-cased, for example
                // "0F8FAD5B-D9CB-469F-A165-70867728950E".
                key.SetValue("Id", Guid.NewGuid().ToString().ToUpper());
            }
            // Makes the view read EMTId again, which re-reads the registry and shows the value
            // just written.
            RaisePropertyChanged("EMTId");
        }
        #endregion
        #region CopyGuidToClipBoardCommand

        private RelayCommand _copyGuidToClipboardCommand;

        /// <summary>
        /// Gets the CopyGuidToClipBoardCommand.
        /// </summary>
        public RelayCommand CopyGuidToClipBoardCommand
        {
            get
            {
                return _copyGuidToClipboardCommand
                    ?? (_copyGuidToClipboardCommand = new RelayCommand(
                                          ExecuteCopyGuidToClipBoardCommand,CanExecuteCopyGuidToClipBoardCommand,false));
            }
        }

        private bool CanExecuteCopyGuidToClipBoardCommand()
        {
            // Reads the registry each time the command state is evaluated, and covers both the
            // null and the empty case that EMTId can return.
            return !string.IsNullOrEmpty(EMTId);
        }

        private void ExecuteCopyGuidToClipBoardCommand()
        {
            Clipboard.SetText(EMTId);
        }

        #endregion CopyGuidToClipboardCommand

        #region UploadLicenseFileCommand

        private RelayCommand _uploadLicenseFileCommand;

        /// <summary>
        /// Gets the UploadLicenseFileCommand.
        /// </summary>
        public RelayCommand UploadLicenseFileCommand
        {
            get
            {
                return _uploadLicenseFileCommand
                    ?? (_uploadLicenseFileCommand = new RelayCommand(
                                          ExecuteUploadLicenseFileCommand, false));
            }
        }

        private void ExecuteUploadLicenseFileCommand()
        {

            // The dialog is owned by the main window so it stays modal to it, and it starts in the
            // user's documents folder.
            var dlg = new RadOpenFileDialog
            {
                Owner = Application.Current.MainWindow,
                Header = "Select license file",
                InitialDirectory = Environment.GetFolderPath((Environment.SpecialFolder.Personal)),
                Filter = "Selrevel License File|*.lic|Text Files|*.txt|All Files|*.*"
            };
            dlg.ShowDialog();
            // DialogResult is true only when the user confirmed a file, so cancelling leaves all
            // license state untouched.
            if (dlg.DialogResult == true)
            {

                var filename = dlg.FileName;
                // The file is verified before anything is copied, so a rejected file never
                // replaces the stored license.
                if ( VerifyLicenseFile(filename, out var licenseFileItem))
                {

                    // The accepted file is read and rewritten as UTF-8 text under a fixed name in
                    // the roaming application data folder, replacing any earlier copy.
                    // LicenseFileName then points at that copy rather than at the file the user
                    // picked.
                    var txt = File.ReadAllText(filename, Encoding.UTF8);
                    var appInternalPath =
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                            "Exigo Management Tool", "license.lic");
                    File.WriteAllText(appInternalPath, txt, Encoding.UTF8);
                    LicenseFileName = appInternalPath;
                    LicenseFileValidity = "Valid license file is loaded";

                    // The item is assigned before ValidLicense is set, so the notifications raised
                    // by ValidLicense already carry the new item and its feature list.
                    LicenseFileItem = licenseFileItem;
                    LicenseItems = new CollectionViewSource
                    {
                        Source = LicenseFileItem.LicenseFeatures
                    };
                    ValidLicense = true;
                }
                else
                {
                    // Reached for any file VerifyLicenseFile rejects, including when the service
                    // produced no item at all.
                    RadWindow.Alert(new DialogParameters
                    {
                        Header = "Invalid License File",
                        Owner = Application.Current.MainWindow,
                        Content = "The selected file is not a valid Selrevel License File (faulty signature)"
                    });

                }
            }

        }

        private bool VerifyLicenseFile(string selectedFile, out LicenseFileItem licenseItem)
        {
            LicenseFileItem licenseFileItem = null;
            // The key file is looked up in the process's current working directory, which need not
            // be the executable's folder.
            var publicKeyFile = Path.Combine(System.IO.Directory.GetCurrentDirectory(), "selrevel.pub");
            var publicKeyList = File.Exists(publicKeyFile) ? System.IO.File.ReadAllLines(publicKeyFile) : null;
            // The second line of selrevel.pub is passed as the key. A missing file or one with
            // fewer lines gives the empty key, which LoadLicenseFile refuses.
            _licenseFileService.LoadLicenseFile(selectedFile, publicKeyList?.ElementAtOrDefault(1) ?? "",
                (item, error) =>
                {
                    // Errors are only logged; validity is decided from the item alone.
                    if (error != null)
                    {
                        SiAuto.Main.LogException(error);
                    }
                    licenseFileItem = item;
                });
            // licenseItem is whatever the callback stored by the time LoadLicenseFile returned. If
            // the callback has not run by then, it is null and the method returns false. Otherwise
            // the item's own IsValidLicenseFile flag decides.
            licenseItem = licenseFileItem;
            return licenseItem?.IsValidLicenseFile ?? false;
        }


        #endregion


        private void LoadLogFiles()
        {
            // A new view source is built rather than the old one refreshed; assigning through the
            // property raises LogFiles.
            LogFiles = new CollectionViewSource
            {
                Source = GetLogFiles()
            };
        }

        private void OpenSelectedLogFile()
        {
            // With no selection, the method does nothing and the content stays as the
            // SelectedLogFile setter left it, which is empty.
            if (string.IsNullOrEmpty(_selectedLogFile))
            {
                return;
            }
            LogFileContent = LoadLogFileContent(_selectedLogFile);
        }

        private string LoadLogFileContent(string fileName)
        {
            // fileName is a bare name from GetLogFiles, so it is resolved against the current
            // LogFilePath.
            var logFilePathAndName = Path.Combine(LogFilePath, fileName);

            var line = string.Empty;
            try
            {
                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing, such as the logger itself.
                using (var fs = File.Open(logFilePathAndName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The buffer is sized from the length at open time. Bytes appended afterwards
                    // are not read.
                    var bytes = new byte[fs.Length];
                    var numBytesToRead = (int)fs.Length;
                    var numBytesRead = 0;

                    // Read may return fewer bytes than asked, so the loop continues until the
                    // count is reached. A 10,000-byte file read in chunks of 4096, 4096 and 1808
                    // ends with numBytesToRead at 0.
                    while (numBytesToRead > 0)
                    {
                        var n = fs.Read(bytes, numBytesRead, numBytesToRead);
                        // A zero-byte read means the end of the file was reached early, for
                        // example if it shrank after opening. The loop then stops and the rest of
                        // the buffer stays zero-filled.
                        if (n == 0)
                            break;

                        numBytesRead += n;
                        numBytesToRead -= n;
                    }

                    numBytesToRead = bytes.Length;
                    // The whole buffer is decoded as UTF-8 in one pass.
                    line = Encoding.UTF8.GetString(bytes);
                }

                return line;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file or denied access, is logged and turned
                // into a readable message shown in place of the content, so the command never
                // throws to the view.
                SiAuto.Main.LogException("Load LogFile Content Exception", ex);
                return "Could not open Log File. The file is probably in use by the logging process.";
            }
        }

        private void OnSelectFolder()
        {
            // The dialog opens at the current database folder; FileName holds the chosen folder's
            // path when the user confirms.
            var dlg = new RadOpenFolderDialog
            {
                Owner = Application.Current.MainWindow,
                InitialDirectory = _databaseFolder,
                Header = Strings.SelectDatabaseFolder_Description
            };
            dlg.ShowDialog();
            if (dlg.DialogResult == true)
            {
                // Assigned through the property, so the change is broadcast only when the folder
                // actually differs.
                DataBaseFolder = dlg.FileName;
            }
        }

        private static void SetLogOption(LogOption selectedLogOption)
        {
            // Each option from Fatal to Debug sets the matching level and then enables the logger.
            switch (selectedLogOption)
            {
                // Off only disables the logger and keeps the previous level, which SaveLogOptions
                // then stores along with the disabled flag.
                case LogOption.Off:
                    {
                        SiAuto.Si.Enabled = false; 
                        break;
                    }
                case LogOption.Fatal:
                    {
                        SiAuto.Si.Level = Level.Fatal;
                        SiAuto.Si.Enabled = true;
                        break;
                    }
                case LogOption.Error:
                    {
                        SiAuto.Si.Level = Level.Error;
                        SiAuto.Si.Enabled = true;
                        break;
                    }
                case LogOption.Warning:
                    {
                        SiAuto.Si.Level = Level.Warning;
                        SiAuto.Si.Enabled = true;
                        break;
                    }
                case LogOption.Message:
                    {
                        SiAuto.Si.Level = Level.Message;
                        SiAuto.Si.Enabled = true;
                        break;
                    }
                case LogOption.Verbose:
                    {
                        SiAuto.Si.Level = Level.Verbose;
                        SiAuto.Si.Enabled = true;
                        break;
                    }
                case LogOption.Debug:
                    {
                        SiAuto.Si.Level = Level.Debug;
                        SiAuto.Si.Enabled = true;
                        break;
                    }
                // Any value not listed, such as an integer cast to LogOption, falls back to
                // Warning with logging enabled.
                default:
                    {
                        SiAuto.Si.Level = Level.Warning;
                        SiAuto.Si.Enabled = true;
                        break;
                    }
            }
        }

        private static LogOption GetLogOption()
        {
            LogOption logOption;

            // Maps the logger's level back to the option with the same name; this is the inverse
            // of SetLogOption for the enabled case.
            switch (SiAuto.Si.Level)
            {
                case Level.Fatal:
                    {
                        logOption = LogOption.Fatal;
                        break;
                    }

                case Level.Error:
                    {
                        logOption = LogOption.Error;
                        break;
                    }
                case Level.Warning:
                    {
                        logOption = LogOption.Warning;
                        break;
                    }
                case Level.Message:
                    {
                        logOption = LogOption.Message;
                        break;
                    }
                case Level.Verbose:
                    {
                        logOption = LogOption.Verbose;
                        break;
                    }
                case Level.Debug:
                    {
                        logOption = LogOption.Debug;
                        break;
                    }
                // Any other level shows as Warning, matching SetLogOption's fallback.
                default:
                    {
                        logOption = LogOption.Warning;
                        break;
                    }
            }

            // Checked after the level mapping so a disabled logger always reads as Off; for
            // example Level Debug with Enabled false gives Off.
            if (!SiAuto.Si.Enabled)
            {
                logOption = LogOption.Off;
            }

            return logOption;
        }

        private static void SaveLogOptions()
        {
            // The logger's live state is stored rather than the chosen option, so the saved pair
            // describes the logger exactly as SetLogOption left it.
            Settings.Default.LoggingEnabled = SiAuto.Si.Enabled;
            Settings.Default.LogLevel = SiAuto.Si.Level;
            Settings.Default.Save();
        }

        private List<string> GetLogFiles()
        {
            // A missing log folder yields an empty list instead of an exception.
            var info = new DirectoryInfo(LogFilePath);
            if (!info.Exists)
            {
                return new List<string>();
            }
            // Only the top folder is searched, and only names are returned, in the order the file
            // system lists them; LoadLogFileContent later rebuilds the full path from LogFilePath.
            return info.GetFiles("log*.txt", SearchOption.TopDirectoryOnly).Select(file => file.Name).ToList();
        }
    }
}
