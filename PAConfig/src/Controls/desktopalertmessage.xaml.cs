using System.Windows.Controls;

namespace PAConfig.Controls
{
    /// <summary>
    /// Interaction logic for DesktopAlertMessage.xaml
    /// </summary>
    public partial class DesktopAlertMessage : UserControl
    {
        /// <summary>
        /// The text blocks for endpoint, time stamp, text and affected list are declared in XAML.
        /// </summary>
        public DesktopAlertMessage()
        {
            InitializeComponent();
        }
    }
}
