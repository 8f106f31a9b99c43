/*
 * Controls the commands of a RadDataForm that edits NtpHostname entries. Delete goes through a
 * confirmation prompt. Add requires an items source. Cancel and Commit are enabled only while the
 * current NtpHostname reports PendingChanges, so both stay disabled for an entry the user has not
 * modified. Every rule is also ANDed with the base provider's check.
 */
using PAConfig.ViewModel;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;
using PAConfig.Properties;

namespace PAConfig.Helpers
{
    public class NtpHostnameDataFormCommandProvider : DataFormCommandProvider
    {
        public NtpHostnameDataFormCommandProvider() : base(null)
        {
        }

        public NtpHostnameDataFormCommandProvider(RadDataForm dataForm)
            : base(dataForm)
        {
            DataForm = dataForm;
        }

        #region Overrides

        protected override void Delete()
        {
            RadWindow.Confirm(Strings.DirectoryEditor_DeleteCurrentItem, OnDeleteConfirmClosed);
        }

        #endregion Overrides

        #region Private stuff

        private void OnDeleteConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // Removal needs OK from the dialog, an attached form and a current item that
            // validates.
            if (e.DialogResult == true && DataForm != null && DataForm.ValidateItem())
                DataForm.DeleteItem();
        }

        #endregion Private stuff

        protected override bool CanCancelEditExecute()
        {
            if (DataForm.CurrentItem == null)
            {
                return false;
            }
            // Cancel is offered only when the entry itself holds unsaved edits.
            return ((NtpHostname)DataForm.CurrentItem).PendingChanges && base.CanCancelEditExecute();

        }
        protected override bool CanAddNewExecute()
        {
            if (DataForm.ItemsSource == null)
            {
                return false;
            }
            // Once a source is bound, the base rule alone decides.
            return base.CanAddNewExecute();
        }

        protected override bool CanCommitEditExecute()
        {
            if (DataForm.CurrentItem == null)
            {
                return false;
            }
            // Commit uses the same PendingChanges flag as Cancel, so the two buttons enable
            // together.
            return ((NtpHostname)DataForm.CurrentItem).PendingChanges && base.CanCommitEditExecute();
        }
    }
}
