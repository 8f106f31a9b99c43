using PAConfigData.PAComponents.ProjectComponents;
using System.ComponentModel;

namespace PAConfigData.Interfaces
{
    /// <summary>
    /// Hides Name and PropertyChanged in the same way as IAction, so the members reached depend on
    /// the static type used.
    /// </summary>
    internal interface IZone : IPaComponent, INotifyPropertyChanged
    {
        new string Name { get; set; }
        new event PropertyChangedEventHandler PropertyChanged;
    }
    internal interface IProgram : IPaComponent, INotifyPropertyChanged
    {
        new string Name { get; set; }
        new event PropertyChangedEventHandler PropertyChanged;
    }
    public interface IProjectFactory
    {
        /// <summary>
        /// CreateProject takes a name and path, while CreateNewProject takes no arguments.
        /// </summary>
        IProject CreateNewProject();

        IProject CreateProject(string name, string path);
    }
}
