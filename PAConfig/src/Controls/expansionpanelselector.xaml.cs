/*
 * Hosts the expansion panel selector view: builds its view model from a node and a data object,
 * and cleans that view model up when the control unloads.
 */
using PAConfigModel.Models;
using PAConfig.ViewModel;
using System.Windows.Controls;
using System.Windows;
using PAConfigData.Devices;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for ExpansionPanelSelector.xaml
    /// </summary>
    public partial class ExpansionPanelSelector : UserControl
    {
        public ExpansionPanelSelector()
        {
            InitializeComponent();
        }

        public ExpansionPanelSelector(NodeItem item, object data) : this()
        {
            // A data object that is not a PaDevice reaches the view model as null.
            ExpansionPanelSelectorViewModel vm = new ExpansionPanelSelectorViewModel(item, data as PaDevice);

            this.DataContext = vm;
        }

        private void Root_Unloaded(object sender, RoutedEventArgs e)
        {
            ((GalaSoft.MvvmLight.ViewModelBase)this.DataContext).Cleanup();
        }
    }
}
