/*
 * Shows a device selector whose DataContext is a DeviceSelectorViewModel built from a PaDevice. It
 * fills a fixed controller list, closes the controller popup after a pick, and cleans up the view
 * model on unload.
 */
using System.Windows;

using System.Windows.Controls;

using System.Windows.Input;

using PAConfig.ViewModel;

using PAConfigData.Devices;

using Telerik.Windows.Controls;

namespace PAConfig.Controls

{
    /// <summary>

    /// DeviceSelector.xaml 的交互逻辑

    /// </summary>

    public partial class DeviceSelector : UserControl

    {
        public DeviceSelector()

        {
            InitializeComponent();
            // Two fixed controller entries, with the first one selected by default.
            controllers.Items.Add("A");
            controllers.Items.Add("B");
            controllers.SelectedIndex = 0;
        }


        public DeviceSelector(object data) : this()

        {
            // The as cast passes null when data is not a PaDevice.
            var vm = new DeviceSelectorViewModel(data as PaDevice);

            DataContext = vm;
        }


        private void Root_Unloaded(object sender, RoutedEventArgs e)

        {
            ((GalaSoft.MvvmLight.ViewModelBase) DataContext).Cleanup();
        }


        /// <summary>
        /// A mouse button event on the list closes the popup once a choice is made.
        /// </summary>
        private void OnControllerChanged(object sender, MouseButtonEventArgs e)

        {
            controllerSelector.IsOpen = false;
        }
    }
}
