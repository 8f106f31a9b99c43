/*
 * Hosts the SIP device editing view and binds it to a SipDeviceEditorViewModel, either built here
 * from a device and a drop target or passed in ready-made. When the control unloads, the view
 * model's Cleanup is called.
 */
using System.Windows;
using System.Windows.Controls;

using PAConfig.ViewModel;
using PAConfigData.Devices;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for SipDeviceEditor.xaml
    /// </summary>
    public partial class SipDeviceEditor : UserControl
    {
        public SipDeviceEditor()
        {
            InitializeComponent();
        }

        public SipDeviceEditor(object data, object dropItem) : this()
        {
            // The as-conversions pass null for arguments of other types rather than throwing.
            var vm = new SipDeviceEditorViewModel(data as PaDevice, dropItem as PAConfigModel.Models.NodeItem);
            this.DataContext = vm;
        }

        public SipDeviceEditor(SipDeviceEditorViewModel vm) : this()
        {
            this.DataContext = vm;
        }

        private void Root_Unloaded(object sender, RoutedEventArgs e)
        {
            ((GalaSoft.MvvmLight.ViewModelBase)this.DataContext).Cleanup();
        }
    }
}
