/*
 * Adjusts the fields that the Telerik DataForm generates for a Mib2Item, swapping in a watermarked
 * field whenever the item's XPath lacks "_mib2".
 */
using PAConfig.Helpers;
using PAConfigModel.Models;
using System.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for Mib2ItemView.xaml
    /// </summary>
    public partial class Mib2ItemView : UserControl
    {
        public Mib2ItemView()
        {
            InitializeComponent();
        }

        private void mib2DataForm_AutoGeneratingField(object sender, Telerik.Windows.Controls.Data.DataForm.AutoGeneratingFieldEventArgs e)
        {
            Mib2Item mib2 = (mib2DataForm.CurrentItem as Mib2Item);
            // An XPath containing "_mib2" keeps the generated field, while any other XPath gets a
            // watermark saying that an empty value falls back to the global setting.
            if (!mib2.XPath.Contains("_mib2"))
            {
                // Label and DataMemberBinding are copied over so the replacement shows the same
                // caption and binds the same property.
                e.DataField = new DataFormWatermarkDataField
                {
                    Label = e.DataField.Label,
                    DataMemberBinding = e.DataField.DataMemberBinding,
                    WatermarkString = "Leave empty to use global setting"
                };
            }
        }
    }
}
