/*
 * Customizes data form commands so that delete asks for confirmation first. The item is removed
 * only if the user accepts and the current item validates. Committing an edit is disabled while no
 * item is current.
 */
using PAConfig.Properties;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;

namespace PAConfig.Helpers
{
    public class SystemConfigurationDataFormCommandProvider : DataFormCommandProvider
    {
        public SystemConfigurationDataFormCommandProvider()
            : base(null)
        { }

        public SystemConfigurationDataFormCommandProvider(RadDataForm dataForm)
            : base(dataForm)
        {
            DataForm = dataForm;
        }

        protected override void Delete()
        {
            RadWindow.Confirm(Strings.DirectoryEditor_DeleteCurrentItem, OnDeleteConfirmClosed);
        }

        private void OnDeleteConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // DialogResult is a nullable bool, so closing the dialog without choosing (null)
            // counts as a refusal, the same as No.
            if (e.DialogResult == true && DataForm != null && DataForm.ValidateItem())
            {
                DataForm.DeleteItem();
            }
        }

        protected override bool CanCommitEditExecute()
        {
            // With no current item there is nothing to commit, so the base check is skipped.
            if (DataForm.CurrentItem == null)
            { return false; }

            return base.CanCommitEditExecute();
        }
    }
}
