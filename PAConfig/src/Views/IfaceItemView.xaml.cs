using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for IfaceItemView.xaml
    /// </summary>
    public partial class IfaceItemView : UserControl
    {
        public IfaceItemView()
        {
            InitializeComponent();
        }
    }
}
