using System.Windows;
using PAConfig.ViewModel;
using Telerik.Windows.Controls;

namespace PAConfig.Controls
{
    /// <summary>
    /// Tells that a project of the proposed name or folder exists, and asks either to overwrite it
    /// (the view model's OverWriteExistingProject) or for another name. OK closes with
    /// DialogResult true and the PromptResult "name;path" when overwriting, else the new name.
    /// </summary>
    public partial class ProjectExistDialog : RadWindow
    {
        private readonly string _projectName;
        private readonly string _projectPath;

        public ProjectExistDialog(ConfigProjectsViewModel viewModel, string projectName, string projectPath)
        {
            InitializeComponent();
            _projectName = projectName;
            _projectPath = projectPath;
            DataContext = viewModel;
            Owner = Application.Current.MainWindow;
            MessageText.Text = $"{projectName}: {projectPath}";
            ProjectNameText.Text = projectName;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            PromptResult = OverwriteSelector.IsChecked == true ? $"{_projectName};{_projectPath}" : ProjectNameText.Text;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
