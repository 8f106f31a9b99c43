/*
 * Applies delete confirmation and a display-name commit rule to a RadDataForm of audio source
 * items. A delete happens only after the user confirms. A commit needs a non-empty DisplayName on
 * the current item as well as the base check.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;
using PAConfig.Properties;
using PAConfig.ViewModel;

namespace PAConfig.Helpers
{
    public class ProgramDataFormCommandProvider : DataFormCommandProvider
    {
        public ProgramDataFormCommandProvider() : base(null)
        {

        }
        public ProgramDataFormCommandProvider(RadDataForm dataForm)
            : base(dataForm)
        {
            DataForm = dataForm;
        }

        #region Overrides

        protected override void Delete()
        {
            // The call only opens the prompt; OnDeleteConfirmClosed performs the delete.
            RadWindow.Confirm(Strings.DirectoryEditor_DeleteCurrentItem, OnDeleteConfirmClosed);
        }


        #endregion Overrides

        #region Private stuff

        private void OnDeleteConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // The item is deleted only when OK was pressed, the form exists and the item
            // validates.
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
            // The current item is cast to AudioSource, so the form must hold only that type or its
            // subtypes.
            return !string.IsNullOrEmpty(((PAConfigModel.Models.AudioSource)DataForm.CurrentItem).DisplayName) && base.CanCommitEditExecute();
        }
    }
}
