/*
 * Adapts the Telerik data form's commands for chime audio-source items. Deleting asks for
 * confirmation before the item is removed. A commit needs a non-empty display name, a positive
 * file index and the base form's approval.
 */
using PAConfig.Properties;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;

namespace PAConfig.Helpers
{
    public class ChimeDataFormCommandProvider : DataFormCommandProvider
    {
        public ChimeDataFormCommandProvider() : base(null)
        {
        }

        public ChimeDataFormCommandProvider(RadDataForm dataForm)
            : base(dataForm)
        {
            DataForm = dataForm;
        }

        protected override void Delete()
        {
            // The deletion waits for the confirm window's callback.
            RadWindow.Confirm(Strings.DirectoryEditor_DeleteCurrentItem, OnDeleteConfirmClosed);
        }

        void OnDeleteConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // A null or false DialogResult, or an item that fails validation, leaves the item in
            // place.
            if (e.DialogResult == true && (DataForm != null) && DataForm.ValidateItem())
            {
                DataForm.DeleteItem();
            }
        }

        protected override bool CanCommitEditExecute()
        {
            if (DataForm.CurrentItem == null)
            {
                return false;
            }

            // The current item is cast as a MessageAudioSource. For example, a FileIndex of 0
            // returns false before base is asked.
            var messageAudioSrc = (MessageAudioSource)DataForm.CurrentItem;

            // Additional conditions, Display Name must not be empty; and the
            // File Index must be greater than zero.
            return messageAudioSrc.DisplayName.Length > 0 &&
                messageAudioSrc.FileIndex > 0 &&
                base.CanCommitEditExecute();
        }
    }
}
