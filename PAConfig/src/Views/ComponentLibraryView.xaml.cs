using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PAConfigData.Component;

namespace PAConfig.Views
{
  /// <summary>
  /// The component library's lists. Each component is a drag source; ComponentView's tree takes
  /// the drop and hands the component on to the view model that adds it.
  /// </summary>
  public partial class ComponentLibraryView : UserControl
  {
    public ComponentLibraryView()
    {
      this.InitializeComponent();
    }

    private void OnLibraryMouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton != MouseButtonState.Pressed)
        return;

      // Only a move that starts on an item drags; the list's scroll bar and empty space do not.
      var item = ItemsControl.ContainerFromElement((ItemsControl)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
      if (item?.DataContext is PaComponent component)
        DragDrop.DoDragDrop(item, new DataObject(typeof(PaComponent), component), DragDropEffects.Copy);
    }
  }
}
