/*
 * Shows the amplifier selector with a view model built from a device, and cleans that view model
 * up when the control unloads.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using PAConfig.ViewModel;
using PAConfigData.Devices;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for AmplifierSelector.xaml
    /// </summary>
    public partial class AmplifierSelector : UserControl
    {
        public AmplifierSelector()
        {
            InitializeComponent();
        }

        public AmplifierSelector(object data) : this()
        {
            // An argument that is not a PaDevice reaches the view model as null.
            var vm = new AmplifierSelectorViewModel(data as PaDevice);
            DataContext = vm;
        }

        /// <summary>
        /// DataContext must be a ViewModelBase here, or the cast throws.
        /// </summary>
        private void Root_Unloaded(object sender, RoutedEventArgs e) => ((ViewModelBase)DataContext).Cleanup();
    }
}
