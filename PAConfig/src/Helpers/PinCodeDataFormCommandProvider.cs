/*
 * Controls the commands of a RadDataForm that edits PinCode entries. Delete is confirmed first.
 * Add is capped at 20 entries in the items source. Commit needs a Pin containing four consecutive
 * digits and a Kid of at most 20. Cancel needs pending changes on the current entry. Each rule is
 * combined with the base provider's check.
 */
using PAConfig.ViewModel;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;
using PAConfig.Properties;
using System.Collections.Generic;

namespace PAConfig.Helpers
{
    public class PinCodeDataFormCommandProvider : DataFormCommandProvider
    {
        public PinCodeDataFormCommandProvider() : base(null)
        {
        }

        public PinCodeDataFormCommandProvider(RadDataForm dataForm)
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
            // Only an OK answer, with a form present and a valid current item, deletes the entry.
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
            return ((PinCode)DataForm.CurrentItem).PendingChanges && base.CanCancelEditExecute();

        }
        protected override bool CanAddNewExecute()
        {
            if (DataForm.ItemsSource == null)
            {
                return false;
            }
            // The non-generic source is enumerated in full to count it; an empty source gives 0.
            System.Collections.IEnumerable list = DataForm.ItemsSource;
            int count = 0;
            foreach (var item in list)
            {
                count++;
            }
            // With 20 entries already present, 20 < 20 is false and Add is disabled.
            return count < 20 && base.CanAddNewExecute();
        }

        protected override bool CanCommitEditExecute()
        {
            if (DataForm.CurrentItem == null)
            {
                return false;
            }
            PinCode pincode = (PinCode)DataForm.CurrentItem;
            // The regex is unanchored, so it succeeds on any four digits in a row: "1234" and
            // "12345" pass, "12a4" fails. Kid 20 passes the inclusive limit and 21 does not.
            return System.Text.RegularExpressions.Regex.Match(pincode.Pin, "\\d{4}").Success && pincode.Kid <= 20 && base.CanCommitEditExecute();
        }
    }
}
