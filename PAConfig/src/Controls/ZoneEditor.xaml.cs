using System.Windows.Controls;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for ZoneEditor.xaml
    /// </summary>
    public partial class ZoneEditor : UserControl
    {
        /// <summary>
        /// This panel creates no view model; its DataContext comes from outside.
        /// </summary>
        public ZoneEditor()
        {
            InitializeComponent();
        }
    }
}
