/*
 * Builds its XAML-defined UI, calls Cleanup on its MVVM Light view model on unload, and on a
 * button click focuses SysMessageSelectBox, then calls Populate on it with an empty string.
 */
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for VsSystemMibItemView.xaml
    /// </summary>
    public partial class VsSystemMibItemView : UserControl
    {
        public VsSystemMibItemView()
        {
            this.InitializeComponent();
        }

        private void RadButton_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// DataContext must be a ViewModelBase at unload, or the cast throws.
        /// </summary>
        private void Root_Unloaded(object sender, RoutedEventArgs e)
        {
            ((ViewModelBase)DataContext).Cleanup();
        }

        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            this.SysMessageSelectBox.Focus();
            this.SysMessageSelectBox.Populate("");
        }
    }
}
