/*
 * Interfaces for tree nodes, entities and PA components; IAction adds change notification to
 * IPaComponent, and IPaComponentFactory builds a component from a name and a category.
 */
using PAConfigData.Enums;
using System.ComponentModel;

namespace PAConfigData.Interfaces
{
    public interface ITreeNode
    {
        string Name { get; set; }
    }

    public interface IEntity
    {
        string Id { get; }
    }

    /// <summary>
    /// Generic interface for PA components.
    /// </summary>
    public interface IPaComponent
    {
        string Name { get; set; }
        string Description { get; set; }
        ComponentCategory Category { get; }
    }

    public interface IAction : IPaComponent, INotifyPropertyChanged
    {
        /// <summary>
        /// Hides IPaComponent.Name; one public Name property implements both.
        /// </summary>
        new string Name { get; set; }
        new event PropertyChangedEventHandler PropertyChanged;
    }

    public interface IPaComponentFactory
    {
        IPaComponent CreateComponent(string name, ComponentCategory category);
    }
}
