using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for SnmpAcItemView.xaml
    /// </summary>
    public partial class SnmpAcItemView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SnmpAcItemView()
        {
            // Has no code-behind logic; the view is defined entirely in XAML.
            InitializeComponent();
        }
    }
}
