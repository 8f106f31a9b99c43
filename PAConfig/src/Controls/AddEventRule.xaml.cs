using System.Windows;
using Telerik.Windows.Controls;

namespace PAConfig.Controls
{
    /// <summary>
    /// Asks for the Modbus coil number of the event rules to add, starting from the one given.
    /// OK closes with DialogResult true and the coil number as PromptResult.
    /// </summary>
    public partial class AddEventRule : RadWindow
    {
        public AddEventRule(string coilNumber)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            CoilNumber.Text = coilNumber;
            Loaded += (s, e) => CoilNumber.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            PromptResult = CoilNumber.Text.Trim();
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
