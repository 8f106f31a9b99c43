/*
 * Contracts for a project and its parts: IZone and IProgram, internal to this assembly, narrow
 * IPaComponent to change-notifying components; IProject holds a project's metadata, reporting and
 * index settings, and its systems in an observable collection; IProjectFactory creates a project
 * either with no arguments or from a name and a path.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PAConfigData.Interfaces
{
    internal interface IZone : IPaComponent, INotifyPropertyChanged
    {
        /// <summary>
        /// Each new member hides its IPaComponent or INotifyPropertyChanged counterpart; a single
        /// public implementation satisfies both.
        /// </summary>
        new string Name { get; set; }
        new event PropertyChangedEventHandler PropertyChanged;
    }
    internal interface IProgram : IPaComponent, INotifyPropertyChanged
    {
        new string Name { get; set; }
        new event PropertyChangedEventHandler PropertyChanged;
    }
    /// <summary>
    /// A project: one folder with its config.xml and the systems' configuration databases.
    /// </summary>
    public interface IProject : INotifyPropertyChanged
    {
        string ProjectName { get; set; }
        string Path { get; set; }
        string ProjectComment { get; set; }
        string ConfigFileName { get; set; }
        string CreatedVersion { get; set; }
        string CreatedDate { get; set; }
        string LastUpdated { get; set; }
        /// <summary>
        /// Items need only raise PropertyChanged, so any notifying system object fits.
        /// </summary>
        ObservableCollection<INotifyPropertyChanged> ConfigSystems { get; set; }
        bool UseMib2Profile { get; set; }
        bool UseGroupByType { get; set; }
        int DirnoRangeIndex { get; set; }
        int SystemIdIndex { get; set; }
        string RackMissingReporting { get; set; }
        string PanelsMissingReporting { get; set; }
        string KitsMissingReporting { get; set; }
        string AudioDeviceMode { get; set; }
        int VolOverridePriority { get; set; }
        bool DelayMissingReport { get; set; }
        bool RequestControllerReboot { get; set; }
    }
    public interface IProjectFactory
    {
        IProject CreateNewProject();

        IProject CreateProject(string name, string path);
    }
}
