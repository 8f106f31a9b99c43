using System.Windows;
using Telerik.Windows.Controls;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for ProjectsView.xaml
    /// </summary>
    public partial class ProjectsView
    {
        #region Members

        /// <summary>
        /// The projects window.
        /// </summary>
        private NewProjectView window = new NewProjectView();

        #endregion /Members

        #region Constructor

        public ProjectsView()
        {
            InitializeComponent();
        }

        #endregion /Constructor

        #region Event Handlers

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting the main window as owner keeps the dialog in front of it and closes the
            // dialog along with it.
            this.window.Owner = Application.Current.MainWindow;
            this.window.Width = 830;
            this.window.Height = 600;
            // Show is modeless. The button and the menu item both reuse this one window instance.
            this.window.Show();
        }

        /// <summary>
        /// Scrolls the list to see the currently-selected Project.
        /// </summary>
        private void RadListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on Loaded so the list is already in the visual tree when it scrolls.
            projectsListBox.ScrollIntoView(projectsListBox.SelectedItem);
        }

        #endregion /Event Handlers
    }
}
