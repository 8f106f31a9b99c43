using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for FirewallFilterItemView.xaml
    /// </summary>
    public partial class FirewallFilterItemView : UserControl
    {
        public FirewallFilterItemView()
        {
            InitializeComponent();
        }
    }
}
