/*
 * Adapts the Telerik data form's commands for alarm items. Enter is swallowed, and deleting asks
 * for confirmation first. A commit is allowed only when the alarm has a name and its sequence
 * verification has not failed. If the sequence-verification dialog was canceled, the commit check
 * skips the base rules, and CommitEdit ends the alarm's edit itself before the base commit runs.
 */
using PAConfig.Properties;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;

namespace PAConfig.Helpers
{
    public class AlarmDataFormCommandProvider : DataFormCommandProvider
    {
        /// <summary>
        /// Passes null as the form, which is why the delete callback checks DataForm for null.
        /// </summary>
        public AlarmDataFormCommandProvider() : base(null)
        {
        }

        public AlarmDataFormCommandProvider(RadDataForm dataForm)
            : base(dataForm)
        {
            DataForm = dataForm;
        }

        public override void HandleKeyDown(KeyEventArgs args)
        {
            if (args.Key == Key.Return)
            {
                // If we don't handle the Enter key, then it'll cause the commit edit
                // handler to execute more than once
                args.Handled = true;
                // Returning here keeps Enter from reaching base.HandleKeyDown; every other key
                // goes on to base.
                return;
            }

            base.HandleKeyDown(args);
        }

        protected override void Delete()
        {
            // Confirm does not delete anything itself; the deletion happens only in the close
            // callback.
            RadWindow.Confirm(Strings.DirectoryEditor_DeleteCurrentItem, OnDeleteConfirmClosed);
        }

        void OnDeleteConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // DialogResult is a nullable bool, so a window closed without a choice (null) counts
            // as a refusal just like false. The item must also pass validation before it is
            // deleted.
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

            var alarm = (PAConfigData.Alarms.PaAlarm)DataForm.CurrentItem;
            bool hasName = !string.IsNullOrEmpty(alarm.Name);

            // In the canceled case, base.CanCommitEditExecute is never consulted, so only the name
            // and verification flags decide.
            if (alarm.VerifySequenceDialogCanceled)
            {
                return hasName && !alarm.SequenceVerificationFailed;
            }
            else
            {
                return hasName && !alarm.SequenceVerificationFailed && base.CanCommitEditExecute();
            }
        }

        protected override void CommitEdit()
        {
            var alarm = (PAConfigData.Alarms.PaAlarm)DataForm.CurrentItem;

            if (alarm.VerifySequenceDialogCanceled)
            {
                // In the canceled case, the alarm's own EndEdit runs before the base commit.
                alarm.EndEdit();
            }

            base.CommitEdit();
        }
    }
}
