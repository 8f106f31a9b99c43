/*
 * Adjusts RadDataForm commands for a list of ExternalEndpoint items: Delete asks the user to
 * confirm, AddNew works on an empty list, and Commit needs a non-empty DisplayName. AddNew casts
 * ItemsSource to ObservableCollection<ExternalEndpoint>, so the form must be given such a
 * collection.
 */
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;

namespace PAConfig.Helpers
{
    using PAConfigModel.Models;

    internal class ExternalDeviceDataFormCommandProvider : DataFormCommandProvider
    {
        public ExternalDeviceDataFormCommandProvider() : base(null)
        {
        }

        public ExternalDeviceDataFormCommandProvider(RadDataForm dataForm) : base(dataForm)
        {
            this.DataForm = dataForm;
        }

        protected override void Delete()
        {
            RadWindow.Confirm(PAConfig.Properties.Strings.DirectoryEditor_DeleteCurrentItem, this.OnDeleteConfirmClosed);
        }

        private void OnDeleteConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // Deletes only on an OK result, with a form attached and a current item that
            // validates. A cancelled dialog gives a false or null DialogResult and does nothing.
            if (e.DialogResult == true && this.DataForm != null && this.DataForm.ValidateItem())
            {
                this.DataForm.DeleteItem();
            }
        }

        /// <summary>
        /// When the list is empty, a placeholder item sits at index 0 for the duration of
        /// base.AddNew and is then removed.
        /// </summary>
        protected override void AddNew()
        {
            var emptyItem = false;
            var items = (ObservableCollection<ExternalEndpoint>)this.DataForm.ItemsSource;
            if (items.Count == 0)
            {
                items.Add(new ExternalEndpoint());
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

            if (string.IsNullOrEmpty(((ExternalEndpoint)this.DataForm.CurrentItem).DisplayName))
            {
                return false;
            }

            return base.CanCommitEditExecute();
        }
    }
}
