using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for GuiEditorView.xaml
    /// </summary>
    public partial class GuiEditorView : UserControl
    {
        public GuiEditorView()
        {
            InitializeComponent();
        }
    }
}
