/*
 * Adjusts RadDataForm commands for a list of ExternalSource items: Delete asks for confirmation,
 * AddNew works on an empty list, and Commit needs both DisplayName and Username to be non-empty.
 * ItemsSource must be an ObservableCollection<ExternalSource>, as AddNew casts it directly.
 */
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;

namespace PAConfig.Helpers
{
    using PAConfigModel.Models;

    internal class ExternalSourceDataFormCommandProvider : DataFormCommandProvider
    {
        public ExternalSourceDataFormCommandProvider() : base(null)
        {
        }

        public ExternalSourceDataFormCommandProvider(RadDataForm dataForm) : base(dataForm)
        {
            this.DataForm = dataForm;
        }

        protected override void Delete()
        {
            RadWindow.Confirm(PAConfig.Properties.Strings.DirectoryEditor_DeleteCurrentItem, this.OnDeleteConfirmClosed);
        }

        private void OnDeleteConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // Runs only after the confirmation closes. An OK result, an attached form and a
            // current item that validates are all needed before the delete.
            if (e.DialogResult == true && this.DataForm != null && this.DataForm.ValidateItem())
            {
                this.DataForm.DeleteItem();
            }
        }

        /// <summary>
        /// With zero items, a temporary ExternalSource is added so that base.AddNew sees a
        /// non-empty list, and it is removed from index 0 afterwards.
        /// </summary>
        protected override void AddNew()
        {
            var emptyItem = false;
            var items = (ObservableCollection<ExternalSource>)this.DataForm.ItemsSource;
            if (items.Count == 0)
            {
                items.Add(new ExternalSource());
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

            var currentItem = (ExternalSource)this.DataForm.CurrentItem;
            if (string.IsNullOrEmpty(currentItem.DisplayName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(currentItem.Username))
            {
                return false;
            }

            return base.CanCommitEditExecute();
        }
    }
}
