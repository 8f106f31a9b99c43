using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for LineInView.xaml
    /// </summary>
    public partial class LineInView : UserControl
    {
        /// <summary>
        /// Plain view; all editing happens in the property grid defined in XAML.
        /// </summary>
        public LineInView()
        {
            InitializeComponent();
        }
    }
}
