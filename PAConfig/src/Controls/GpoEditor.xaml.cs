using GalaSoft.MvvmLight;

using PAConfig.ViewModel;

using PAConfigData.Actions;

using PAConfigModel.Models;

using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Controls
{
    /// <summary>
    /// Editor of a node's output action (GPO), the counterpart of GpiEditor: the view model is
    /// built from the node and the action dropped on it, or the node's first output action.
    /// </summary>
    public partial class GpoEditor : UserControl
    {
        public GpoEditor()
        {
            this.InitializeComponent();
        }

        public GpoEditor(NodeItem item)
            : this()
        {
            this.SetDataContext(item, item.OutputActions.ElementAt(0));
            (this.DataContext as GpoEditorViewModel).ItemNotDropped = true;
        }

        public GpoEditor(NodeItem item, object data)
            : this()
        {
            this.SetDataContext(item, data as OutputAction);
        }

        private void SetDataContext(NodeItem item, OutputAction data)
        {
            this.DataContext = new GpoEditorViewModel(item, data)
            {
                ActionName = data.ToString()
            };
        }

        private void Root_Unloaded(object sender, RoutedEventArgs e)
        {
            ((ViewModelBase)this.DataContext).Cleanup();
        }
    }
}
