/*
 * Describes one project folder as a bindable object. Every settable property goes through
 * ObservableObject.Set, which raises PropertyChanged only when the value actually changes.
 * TempFileExist is worked out on each read by checking the disk with Path and ConfigFileName, and
 * it raises no notice of its own. Identity rests on Path alone, which Equals, GetHashCode and the
 * IEquatable implementation share.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using PAConfigData.Interfaces;

namespace PAConfigData.Projects
{
    /// <summary>
    /// A project folder as read from its config.xml. Two projects are equal when their Path is
    /// equal: the project lists dedupe with Contains and find the current project with IndexOf.
    /// </summary>
    public class Project : ObservableObject, IProject, IEquatable<Project>
    {
        private string _projectName;
        private string _path;
        private string _projectComment;
        private string _configFileName;
        private string _createdVersion;
        private string _createdDate;
        private string _lastUpdated;
        private ObservableCollection<INotifyPropertyChanged> _configSystems;
        private bool _useMib2Profile;
        private bool _useGroupByType;
        private int _dirnoRangeIndex;
        private int _systemIdIndex;
        private string _rackMissingReporting;
        private string _panelsMissingReporting;
        private string _kitsMissingReporting;
        private string _audioDeviceMode;
        private int _volOverridePriority;
        private bool _delayMissingReport;
        private bool _requestControllerReboot;

        /// <summary>
        /// All fields start at their defaults: null, false or 0.
        /// </summary>
        public Project()
        {
        }

        /// <summary>
        /// Sets the fields directly, so no PropertyChanged is raised during construction.
        /// </summary>
        public Project(string name, string path)
        {
            _projectName = name;
            _path = path;
        }

        public string ProjectName { get => _projectName; set => Set(ref _projectName, value); }
        public string Path { get => _path; set => Set(ref _path, value); }
        public virtual string ProjectComment { get => _projectComment; set => Set(ref _projectComment, value); }
        public string ConfigFileName { get => _configFileName; set => Set(ref _configFileName, value); }
        public string CreatedVersion { get => _createdVersion; set => Set(ref _createdVersion, value); }
        public string CreatedDate { get => _createdDate; set => Set(ref _createdDate, value); }
        public string LastUpdated { get => _lastUpdated; set => Set(ref _lastUpdated, value); }
        /// <summary>
        /// Left out when the project is written with XmlSerializer, so the systems list is not
        /// stored with the other settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual ObservableCollection<INotifyPropertyChanged> ConfigSystems { get => _configSystems; set => Set(ref _configSystems, value); }
        public bool UseMib2Profile { get => _useMib2Profile; set => Set(ref _useMib2Profile, value); }
        public bool UseGroupByType { get => _useGroupByType; set => Set(ref _useGroupByType, value); }
        public int DirnoRangeIndex { get => _dirnoRangeIndex; set => Set(ref _dirnoRangeIndex, value); }
        public int SystemIdIndex { get => _systemIdIndex; set => Set(ref _systemIdIndex, value); }
        public string RackMissingReporting { get => _rackMissingReporting; set => Set(ref _rackMissingReporting, value); }
        public string PanelsMissingReporting { get => _panelsMissingReporting; set => Set(ref _panelsMissingReporting, value); }
        public string KitsMissingReporting { get => _kitsMissingReporting; set => Set(ref _kitsMissingReporting, value); }
        public string AudioDeviceMode { get => _audioDeviceMode; set => Set(ref _audioDeviceMode, value); }
        public int VolOverridePriority { get => _volOverridePriority; set => Set(ref _volOverridePriority, value); }
        public bool DelayMissingReport { get => _delayMissingReport; set => Set(ref _delayMissingReport, value); }
        public bool RequestControllerReboot { get => _requestControllerReboot; set => Set(ref _requestControllerReboot, value); }

        /// <summary>
        /// True while the database has unsaved edits: with auto-save off they go to a "tmp_" copy
        /// of the configuration file beside it.
        /// </summary>
        public bool TempFileExist => !string.IsNullOrEmpty(Path) && !string.IsNullOrEmpty(ConfigFileName)
            && System.IO.File.Exists(System.IO.Path.Combine(Path, "tmp_" + ConfigFileName));

        /// <summary>
        /// A null other is unequal, and two projects whose Path is null count as equal. Example:
        /// two projects in the same folder but with different names are equal.
        /// </summary>
        public bool Equals(Project other) => other != null && Path == other.Path;

        /// <summary>
        /// Any object that is not a Project becomes null through the cast and so compares unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as Project);

        /// <summary>
        /// Must agree with Equals, so it hashes Path only and gives 0 for a null Path. Path should
        /// not change while the project sits in a hash-based collection, or lookups will miss it.
        /// </summary>
        public override int GetHashCode() => Path?.GetHashCode() ?? 0;

        /// <summary>
        /// Lists and combo boxes that show the project directly display its name.
        /// </summary>
        public override string ToString() => ProjectName;
    }
}
