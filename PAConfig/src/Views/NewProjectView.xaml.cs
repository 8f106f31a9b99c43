using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;
using PACommon;
using Telerik.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// The new-project wizard window; its DataContext is the locator's NewProjectViewModel. The
    /// projects view shows the same window each time, so it is hidden, never closed: closing it
    /// cancels the wizard like its Cancel button.
    /// </summary>
    public partial class NewProjectView : RadWindow
    {
        public NewProjectView()
        {
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            Messenger.Default.Send(ViewModelMessage.NewProjectFormClose);
        }
    }
}
