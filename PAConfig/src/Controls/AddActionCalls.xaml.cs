using System.Windows;
using Telerik.Windows.Controls;

namespace PAConfig.Controls
{
    /// <summary>
    /// Asks how many action calls to add, at most the number of action directory numbers still
    /// free. OK closes with DialogResult true and the number as PromptResult.
    /// </summary>
    public partial class AddActionCalls : RadWindow
    {
        public AddActionCalls(int maximum)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            NumberOfCalls.Maximum = maximum;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            PromptResult = ((int)NumberOfCalls.Value).ToString();
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
