/*
 * Code-behind that collapses the advanced firewall settings expander whenever the control loads.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for NewProjectFeaturesView.xaml
    /// </summary>
    public partial class NewProjectFeaturesView : UserControl
    {
        public NewProjectFeaturesView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is shown anew, and each time the expander is
            // reset to folded, whatever state it was left in.
            firewallAdvancedSetting.IsExpanded = false;
        }
    }
}
