/*
 * Adds delete confirmation and a commit rule to a RadDataForm editing MessageAudioSource items. A
 * delete is carried out only after the user confirms. A commit needs a non-empty display name and
 * a positive FileIndex, along with the base provider's approval.
 */
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;
using PAConfig.Properties;

namespace PAConfig.Helpers
{
    public class MessageDataFormCommandProvider : DataFormCommandProvider
    {
        public MessageDataFormCommandProvider() : base(null)
        {
        }

        public MessageDataFormCommandProvider(RadDataForm dataForm)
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
            // The item is removed only when the dialog returned true, the form is attached and
            // validation succeeds.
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
            MessageAudioSource messageAudioSource = (MessageAudioSource)DataForm.CurrentItem;
            // FileIndex must be at least 1, so an item left at index 0 cannot be committed.
            return messageAudioSource.DisplayName.Length > 0 && messageAudioSource.FileIndex > 0 && base.CanCommitEditExecute();
        }
    }
}
