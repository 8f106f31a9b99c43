using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Controls;

namespace PAConfig.Controls
{
    /// <summary>
    /// Offers a new device's next user name or one of the deleted ones to reuse. OK closes with
    /// DialogResult true and the chosen user name as PromptResult (empty when reusing without a
    /// pick); Cancel closes with DialogResult false.
    /// </summary>
    public partial class ReuseUsernames : RadWindow
    {
        private readonly string _nextUsername;

        public ReuseUsernames(List<string> availableUsernames, string nextUsername)
        {
            InitializeComponent();
            _nextUsername = nextUsername;
            NextUsername.Text = nextUsername;
            DeletedNumbers.ItemsSource = availableUsernames;
            DeletedNumbers.SelectedIndex = 0;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            PromptResult = AssignNew.IsChecked == true ? _nextUsername : DeletedNumbers.SelectedItem as string ?? string.Empty;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
