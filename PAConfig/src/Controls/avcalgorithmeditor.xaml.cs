using System.Windows.Controls;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for AvcAlgorithmEditor.xaml
    /// </summary>
    public partial class AvcAlgorithmEditor : UserControl
    {
        /// <summary>
        /// Sliders for the automatic volume control settings are declared in XAML; this class only
        /// loads them.
        /// </summary>
        public AvcAlgorithmEditor()
        {
            InitializeComponent();
        }
    }
}
