/*
 * A modal window reports a lost connection to a controller, sized 600 by 300 and centred on the
 * main window. Its button closes it with a result that combines the reconnect checkbox state and
 * the controller name.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for LostConnectionDialog.xaml
    /// </summary>
    public partial class LostConnectionDialog : RadWindow
    {
        private string _controller;
        public LostConnectionDialog(string controller, string ipAddress)
        {
            InitializeComponent();
            _controller = controller;
            Width = 600;
            Height = 300;

            Owner = Application.Current.MainWindow;
            Header = "Connection failed";
            MessageText.Text = $"Lost connection to Controller {controller} (IP Address {ipAddress})";
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // IsChecked is a nullable bool, so for controller "A1" this gives "True|A1",
            // "False|A1", or "|A1" when unset.
            PromptResult = $"{Reconnect.IsChecked}|{_controller}";
            Close();
        }
    }
}
