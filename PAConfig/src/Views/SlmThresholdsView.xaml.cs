using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for SlmThresholdsView.xaml
    /// </summary>
    public partial class SlmThresholdsView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SlmThresholdsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every generated property gets the numeric up/down editor, and setter exceptions are
        /// raised as validation errors with notification.
        /// </summary>
        private void PropertyGrid1_AutoGeneratingPropertyDefinition(object sender, AutoGeneratingPropertyDefinitionEventArgs e)
        {
            // every property is edited with the numeric up/down editor template
            DataTemplate temp = this.Resources["NumericUpDownTemplate"] as DataTemplate;
            e.PropertyDefinition.EditorTemplate = temp;

            (e.PropertyDefinition.Binding as Binding).ValidatesOnExceptions = true;
            (e.PropertyDefinition.Binding as Binding).NotifyOnValidationError = true;
        }
    }
}
