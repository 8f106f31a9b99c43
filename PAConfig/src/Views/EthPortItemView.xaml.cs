using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for EthPortItemView.xaml
    /// </summary>
    public partial class EthPortItemView : UserControl
    {
        public EthPortItemView()
        {
            InitializeComponent();
        }
    }
}
