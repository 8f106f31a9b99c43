using System.Windows;
using System.Windows.Controls;
using PAConfig.ViewModel;
using System.Windows.Data;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for SipTrunkItemView.xaml
    /// </summary>
    public partial class SipTrunkItemView : UserControl
    {
        /// <summary>
        /// This is a reference to the view model so we can refresh between loads.
        /// </summary>
        private SipTrunkItemViewModel _dataContext;

        /// <summary>
        /// Constructor
        /// </summary>
        public SipTrunkItemView()
        {
            InitializeComponent();
        }

        private void Root_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model is picked up on Loaded because the DataContext is assigned after
            // construction; the cast yields null for any other type.
            _dataContext = this.DataContext as SipTrunkItemViewModel;
        }

        /// <summary>
        /// Edits are pushed to the view model on every keystroke, and exceptions thrown by its
        /// setters show as validation errors.
        /// </summary>
        private void RadPropertyGrid_AutoGeneratingPropertyDefinition(object sender, AutoGeneratingPropertyDefinitionEventArgs e)
        {
            (e.PropertyDefinition.Binding as Binding).UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            (e.PropertyDefinition.Binding as Binding).ValidatesOnExceptions = true;
        }
    }
}
