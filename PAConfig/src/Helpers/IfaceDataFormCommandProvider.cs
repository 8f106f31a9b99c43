/*
 * Enables Cancel and Commit in a RadDataForm editing an Iface only while the interface reports
 * PendingChanges. Commit also needs IpAddress in address/prefix form.
 */
using Telerik.Windows.Controls.Data.DataForm;
using System.Text.RegularExpressions;

namespace PAConfig.Helpers
{
    using PAConfigModel.Models;

    public class IfaceDataFormCommandProvider : DataFormCommandProvider
    {
        public IfaceDataFormCommandProvider() : base(null)
        {
        }

        public IfaceDataFormCommandProvider(Telerik.Windows.Controls.RadDataForm dataForm) : base(dataForm)
        {
            // construction
            this.DataForm = dataForm;
        }

        protected override bool CanCancelEditExecute()
        {
            if (this.DataForm.CurrentItem == null)
            {
                return false;
            }

            return ((Iface)this.DataForm.CurrentItem).PendingChanges && base.CanCancelEditExecute();
        }

        protected override bool CanCommitEditExecute()
        {
            if (this.DataForm.CurrentItem == null)
            {
                return false;
            }

            var iface = (Iface)this.DataForm.CurrentItem;
            var IpAdrMatch = Regex.Match(iface.IpAddress, @"^((\b((25[0-5]|2[0-4]\d|[01]?\d{1,2})\.){3}(25[0-5]|2[0-4]\d|[01]?\d{1,2})\b)(\/(3[0-2]|[012]?\d)))$");
            
            return (IpAdrMatch.Success && iface.PendingChanges && base.CanCommitEditExecute());
        }
    }
}
