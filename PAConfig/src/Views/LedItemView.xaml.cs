/*
 * Code-behind for an LED item view that tells its MvvmLight view model to clean up when the
 * control unloads.
 */
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for LedItemView.xaml
    /// </summary>
    public partial class LedItemView : UserControl
    {
        public LedItemView()
        {
            InitializeComponent();
        }

        private void Root_Unloaded(object sender, RoutedEventArgs e)
        {
            // The DataContext must be a ViewModelBase, or this direct cast throws.
            var vm = (ViewModelBase)DataContext;
            vm.Cleanup();
        }
    }
}
