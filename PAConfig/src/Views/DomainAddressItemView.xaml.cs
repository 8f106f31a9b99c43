using System.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for DomainAddressItemView.xaml
    /// </summary>
    public partial class DomainAddressItemView : UserControl
    {
        public DomainAddressItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The form edits the view model itself: only its multicast base address and rule, with
        /// the actual multicast address they give.
        /// </summary>
        private void DataForm_AutoGeneratingField(object sender, AutoGeneratingFieldEventArgs e)
        {
            var name = e.DataField.DataMemberBinding.Path.Path;
            e.Cancel = name != "MultiCastBaseAddress" && name != "MultiCastRule" && name != "MulticastAddress";
        }
    }
}
