/*
 * Code-behind for an NTP item view that tells its view model to clean up when the control unloads.
 */
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for NtpItemView.xaml
    /// </summary>
    public partial class NtpItemView : UserControl
    {
        public NtpItemView()
        {
            InitializeComponent();
        }

        private void Root_Unloaded(object sender, RoutedEventArgs e)
        {
            // When the DataContext is null, the cast yields null.
            var vm = (ViewModelBase)DataContext;
            // In that case the null-conditional call skips Cleanup.
            vm?.Cleanup();
        }
    }
}
