using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for NtpHostnameView.xaml
    /// </summary>
    public partial class NtpHostnameView : UserControl
    {
        public NtpHostnameView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects the first hostname once the list loads. As in PinCodeView, an empty source
        /// selects nothing.
        /// </summary>
        private void hostnameList_Loaded(object sender, RoutedEventArgs e)
        {
            var set = (DataContext as ViewModel.NtpServerItemViewModel).NtpHostnameSource;
            if (set.Count == 0)
                return;
            ntpHostnameList.SelectionHelper.SelectItems(new List<PAConfigModel.Models.NtpHostname>() { set[0] });
        }
    }
}
