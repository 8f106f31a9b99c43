/*
 * Hosts the SIP trunk editing view with a SipTrunkItemViewModel as its data context, created from
 * a device and a drop target or passed in directly. On unload, the view model is cleaned up
 * through the MVVM Light base class.
 */
using System.Windows;
using System.Windows.Controls;

using PAConfig.ViewModel;
using PAConfigData.Devices;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for SipTrunkEditor
    /// </summary>
    public partial class SipTrunkEditor : UserControl
    {
        public SipTrunkEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded before the data context is
        /// set.
        /// </summary>
        public SipTrunkEditor(object data, object dropItem) : this()
        {
            var vm = new SipTrunkItemViewModel(data as PaDevice, dropItem as PAConfigModel.Models.NodeItem);
            this.DataContext = vm;
        }

        public SipTrunkEditor(SipTrunkItemViewModel vm) : this()
        {
            this.DataContext = vm;
        }

        private void Root_Unloaded(object sender, RoutedEventArgs e)
        {
            ((GalaSoft.MvvmLight.ViewModelBase)this.DataContext).Cleanup();
        }
    }
}
