using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for PriorityMapEditorView.xaml
    /// </summary>
    public partial class PriorityMapEditorView : UserControl
    {
        public PriorityMapEditorView()
        {
            InitializeComponent();
        }
    }
}
