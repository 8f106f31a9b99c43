/*
 * Applies custom command rules to a Telerik RadDataForm that edits Let items. Delete first asks
 * for confirmation. Add stops once the items source holds Constants.MaxNumberOfLets entries.
 * Commit needs the current Let's Kid to be within that limit, and Cancel needs pending changes on
 * the form's LetItemViewModel data context. Each rule is ANDed with the base provider's own check.
 */
using PAConfig.Properties;
using PAConfig.ViewModel;
using System.Collections;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;

namespace PAConfig.Helpers
{
    public class LetDataFormCommandProvider : DataFormCommandProvider
    {
        /// <summary>
        /// The base gets no form here, and the Can overrides dereference DataForm, so it must be
        /// assigned before commands are queried.
        /// </summary>
        public LetDataFormCommandProvider() : base(null)
        {
        }

        public LetDataFormCommandProvider(RadDataForm dataForm)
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
            // Deletion happens only when OK was chosen, a form is attached and the current item
            // validates; a dialog result of false or null leaves the item in place.
            if (e.DialogResult == true && DataForm != null && DataForm.ValidateItem())
                DataForm.DeleteItem();
        }

        #endregion Private stuff

        protected override bool CanAddNewExecute()
        {
            if(DataForm.ItemsSource == null)
            {
                return false;
            }
            IEnumerable list = DataForm.ItemsSource;
            int count = 0;
            // ItemsSource is a non-generic IEnumerable with no Count, so it is walked in full; an
            // empty source counts 0 and allows Add.
            foreach (var item in list)
            {
                count++;
            }
            // The test is strict, so a source already holding MaxNumberOfLets items disables Add.
            return count < Constants.MaxNumberOfLets && base.CanAddNewExecute();
        }

        protected override bool CanCommitEditExecute()
        {
            if (DataForm.CurrentItem == null)
            {
                return false;
            }
            // The test is inclusive, so a Kid equal to MaxNumberOfLets can still be committed.
            return (((PAConfigModel.Models.Let)DataForm.CurrentItem).Kid <= Constants.MaxNumberOfLets) && base.CanCommitEditExecute();
        }
        
        protected override bool CanCancelEditExecute()
        {
            if (DataForm.CurrentItem == null)
            {
                return false;
            }
            PAConfig.ViewModel.LetItemViewModel vm = DataForm.DataContext as PAConfig.ViewModel.LetItemViewModel;
            return vm.PendingChanges && base.CanCancelEditExecute();

        }
    }
}
