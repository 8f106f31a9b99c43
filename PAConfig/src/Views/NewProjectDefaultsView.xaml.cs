using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for NewProjectDefaultsView.xaml
    /// </summary>
    public partial class NewProjectDefaultsView : UserControl
    {
        /// <summary>
        /// Plain view; its combo boxes and checkbox are defined in XAML.
        /// </summary>
        public NewProjectDefaultsView()
        {
            InitializeComponent();
        }
    }
}
