/*
 * Builds its XAML-defined UI and, on unload, calls Cleanup on its MVVM Light view model.
 */
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for VadItemView.xaml
    /// </summary>
    public partial class VadItemView : UserControl
    {
        public VadItemView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// DataContext must be a ViewModelBase here, or the cast throws.
        /// </summary>
        private void Root_Unloaded(object sender, RoutedEventArgs e)
        {
            ((ViewModelBase)DataContext).Cleanup();
        }
    }
}
