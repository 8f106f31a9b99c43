/*
 * Adjusts RadDataForm commands for FlowireEndpoint items: Delete asks for confirmation, AddNew
 * works on an empty list, and Commit only needs a current item plus the base rule. ItemsSource
 * must be an ObservableCollection<FlowireEndpoint>.
 */
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;

namespace PAConfig.Helpers
{
    using PAConfigModel.Models;

    internal class FlowireDataFormCommandProvider : DataFormCommandProvider
    {
        public FlowireDataFormCommandProvider() : base(null)
        {
        }

        public FlowireDataFormCommandProvider(RadDataForm dataForm) : base(dataForm)
        {
            this.DataForm = dataForm;
        }

        protected override void Delete()
        {
            RadWindow.Confirm(PAConfig.Properties.Strings.DirectoryEditor_DeleteCurrentItem, this.OnDeleteConfirmClosed);
        }

        private void OnDeleteConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // Deletes only on an OK result and when the current item validates.
            if (e.DialogResult == true && this.DataForm != null && this.DataForm.ValidateItem())
            {
                this.DataForm.DeleteItem();
            }
        }

        protected override void AddNew()
        {
            var emptyItem = false;
            var items = (ObservableCollection<FlowireEndpoint>)this.DataForm.ItemsSource;
            if (items.Count == 0)
            {
                // The temporary item has an empty Username and the display name Flowire. It exists
                // only while base.AddNew runs and is then removed from index 0.
                items.Add(new FlowireEndpoint { Username = string.Empty, DisplayName = "Flowire" });
                emptyItem = true;
            }

            base.AddNew();

            if (emptyItem)
            {
                items.RemoveAt(0);
            }
        }

        protected override bool CanCommitEditExecute()
        {
            if (this.DataForm.CurrentItem == null)
            {
                return false;
            }

            return base.CanCommitEditExecute();
        }
    }
}
