/*
 * Controls committing in a RadDataForm that edits SnmpAcItem entries. Commit is refused for an
 * entry whose XPath contains "_snmpAC" when that entry grants write access with neither SNMPv1 nor
 * SNMPv2c enabled. A commit of a changed port number shows an alert over the main window before
 * the base commit runs.
 */
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;
using PAConfig.Properties;
using System.Windows;

namespace PAConfig.Helpers
{
    public class SnmpAcDataFormCommandProvider : DataFormCommandProvider
    {
        public SnmpAcDataFormCommandProvider() : base(null)
        {
        }

        public SnmpAcDataFormCommandProvider(RadDataForm dataForm)
            : base(dataForm)
        {
        }

        protected override bool CanCommitEditExecute()
        {
            // The safe cast turns a missing or non-SnmpAcItem current item into null, which
            // disables Commit.
            SnmpAcItem model = DataForm.CurrentItem as SnmpAcItem;
            if (model == null)
            {
                return false;
            }
            // All four conditions must hold to block the commit, for example an "_snmpAC" entry
            // with SnmpWrite and both version flags off. Turning on either version flag, or
            // choosing another access level, lets the base rule decide.
            if(model.XPath.Contains("_snmpAC") && model.AccessLevel == PAConfigData.Enums.SnmpAccessLevel.SnmpWrite && !(model.SnmpV1) && !(model.SnmpV2c))
            {
                return false;
            }
            return base.CanCommitEditExecute();
        }

        protected override void CommitEdit()
        {
            SnmpAcItem model = (SnmpAcItem)DataForm.CurrentItem;
            if(model.PortNumberChanged)
            {
                // The alert is informational and does not stop the commit that follows.
                RadWindow.Alert(
                   new DialogParameters
                   {
                       Header = "Note",
                       Content = Strings.SnmpPortChangeAlert,
                       Owner = Application.Current.MainWindow,
                       DialogStartupLocation = WindowStartupLocation.CenterOwner
                   });
            }
            base.CommitEdit();
        }
    }
}
