/*
 * Gives a RadDataForm of audio sources a confirm-before-delete step and a commit rule. Commit is
 * allowed only when the current item's DisplayName is not null or empty and the base provider also
 * allows it.
 */
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;
using PAConfig.Properties;

namespace PAConfig.Helpers
{
    public class LocalMuteDataFormCommandProvider : DataFormCommandProvider
    {
        public LocalMuteDataFormCommandProvider() : base(null)
        {
        }

        public LocalMuteDataFormCommandProvider(RadDataForm dataForm)
            : base(dataForm)
        {
            DataForm = dataForm;
        }

        #region Overrides

        protected override void Delete()
        {
            // Only the prompt is shown here; removal waits for OnDeleteConfirmClosed.
            RadWindow.Confirm(Strings.DirectoryEditor_DeleteCurrentItem, OnDeleteConfirmClosed);
        }


        #endregion Overrides

        #region Private stuff

        private void OnDeleteConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // The item is deleted only after OK, with a form attached and the item passing
            // validation.
            if (e.DialogResult == true && DataForm != null && DataForm.ValidateItem())
                DataForm.DeleteItem();
        }

        #endregion Private stuff


        protected override bool CanCommitEditExecute()
        {
            if (DataForm.CurrentItem == null)
            {
                return false;
            }
            // The cast assumes every item in this form is an AudioSource.
            return !string.IsNullOrEmpty(((AudioSource)DataForm.CurrentItem).DisplayName) && base.CanCommitEditExecute();
        }

    }
}
