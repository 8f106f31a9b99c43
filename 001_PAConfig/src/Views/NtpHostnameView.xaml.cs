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
        /// Selects the first hostname once the list loads. Unlike PinCodeView, there is no count
        /// check, so an empty source throws.
        /// </summary>
        private void hostnameList_Loaded(object sender, RoutedEventArgs e)
        {
            var set = (DataContext as ViewModel.NtpServerItemViewModel).NtpHostnameSource;
            ntpHostnameList.SelectionHelper.SelectItems(new List<PAConfigModel.Models.NtpHostname>() { set[0] });
        }
    }
}
