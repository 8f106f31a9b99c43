using System;
using System.Windows;
using Telerik.Windows.Controls;

namespace PAConfig.Controls
{
    /// <summary>
    /// Asks for a controller's user name and password. OK closes with DialogResult true and the
    /// PromptResult "username:password"; Cancel closes with DialogResult false.
    /// </summary>
    public partial class UserCredentials : RadWindow
    {
        /// <summary>
        /// Set by the caller: what runs with (controller, credentials) once the credentials are
        /// accepted.
        /// </summary>
        public Action<string, string> onSuccess;

        public UserCredentials()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Loaded += (s, e) => username.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            PromptResult = $"{username.Text}:{password.Password}";
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
