/*
 * Adjusts RadDataForm commands for FirewallFilter items: Delete asks for confirmation, Add needs
 * an ItemsSource, Cancel is offered only for a filter whose IsChanged flag is set, and Commit
 * needs non-empty Name, Port and FilterChain. The command checks cast CurrentItem to
 * FirewallFilter, so the form must hold only that type.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;

namespace PAConfig.Helpers
{
    using PAConfigModel.Models;

    public class FirewallFilterDataFormCommandProvider : DataFormCommandProvider
    {
        public FirewallFilterDataFormCommandProvider() : base(null)
        {
        }

        public FirewallFilterDataFormCommandProvider(RadDataForm dataForm) : base(dataForm)
        {
            this.DataForm = dataForm;
        }

        protected override void Delete()
        {
            RadWindow.Confirm(PAConfig.Properties.Strings.DirectoryEditor_DeleteCurrentItem, this.OnDeleteConfirmClosed);
        }
             
        private void OnDeleteConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // Deletes only on an OK result from the confirmation and when the current item
            // validates.
            if (e.DialogResult == true && this.DataForm != null && this.DataForm.ValidateItem())
            {
                this.DataForm.DeleteItem();
            }
        }

        protected override bool CanAddNewExecute()
        {
            if (this.DataForm.ItemsSource == null)
            {
                return false;
            }
            return base.CanAddNewExecute();
        }

        protected override bool CanCancelEditExecute()
        {
            if (this.DataForm.CurrentItem == null)
            {
                return false;
            }
            // Both the filter's IsChanged flag and the base check must hold, so an unchanged
            // filter leaves Cancel disabled.
            return ((FirewallFilter)this.DataForm.CurrentItem).IsChanged && base.CanCancelEditExecute();
        }

        protected override bool CanCommitEditExecute()
        {
            if (this.DataForm.CurrentItem == null)
            {
                return false;
            }

            var item = ((FirewallFilter)this.DataForm.CurrentItem);
            
            // Each required text field is checked in turn. Any null or empty one disables Commit
            // before the base rule is consulted.
            if (string.IsNullOrEmpty(item.Name))
            {
                return false;
            }

            if (string.IsNullOrEmpty(item.Port))
            {
                return false;
            }

            if (string.IsNullOrEmpty(item.FilterChain))
            {
                return false;
            }


            return base.CanCommitEditExecute();
        }
    }
}
