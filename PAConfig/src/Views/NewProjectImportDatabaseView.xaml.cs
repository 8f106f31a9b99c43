/*
 * Lets the user choose a project config.xml, reads it through the project file service, hands its
 * name, folder and database files to the NewProjectViewModel in DataContext, and lists those
 * database files. The browse button only sets FileName, and the read itself runs from theTextBox's
 * TextChanged handler. DatabaseFiles is emptied on every load and on every text change, so it
 * holds only the entries from the latest read.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using Microsoft.Win32;
using PAConfig.ViewModel;
using PAConfigData.Interfaces;
using PAConfigData.Projects.Systems;
using PAConfigModel.Interfaces;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for NewProjectImportDatabaseView.xaml
    /// </summary>
    public partial class NewProjectImportDatabaseView : UserControl
    {
        /// <summary>
        /// Resolved from the service locator in the constructor and used to parse the chosen
        /// project file.
        /// </summary>
        private readonly IConfigProjectFileService _configProjectFileService;
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName",
                                                                                                 typeof (string),
                                                                                                 typeof (NewProjectImportDatabaseView));
        public static readonly DependencyProperty ProjectNameProperty = DependencyProperty.Register("ProjectName",
                                                                                                    typeof(string),
                                                                                                    typeof(NewProjectImportDatabaseView));
        public static readonly DependencyProperty DatabaseFilesProperty = DependencyProperty.Register("DatabaseFiles",
                                                                                                      typeof (ObservableCollection<string>),
                                                                                                      typeof (NewProjectImportDatabaseView));
        public String FileName
        {
            get { return (String)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public String ProjectName
        {
            get { return (String)GetValue(ProjectNameProperty); }
            set { SetValue(ProjectNameProperty, value); }
        }

        public ObservableCollection<String> DatabaseFiles
        {
            get { return (ObservableCollection<String>)GetValue(DatabaseFilesProperty); }
            // The setter is private, so the collection is assigned once in the constructor and
            // afterwards only cleared and refilled, keeping the same instance for anything bound
            // to it.
            private set { SetValue(DatabaseFilesProperty, value); }
        }
        public event EventHandler<EventArgs> FileNameChanged;

        public NewProjectImportDatabaseView()
        {
            InitializeComponent();
            DatabaseFiles = new ObservableCollection<string>();
            FileName = string.Empty;
            ProjectName = string.Empty;

            theTextBox.TextChanged += OnTextChanged;
            _configProjectFileService = ServiceLocator.Current.GetInstance<IConfigProjectFileService>();
            // Loaded can fire each time the control enters the visual tree, so reopening the view
            // starts from empty fields and an empty list.
            this.Loaded += NewProjectImportDatabaseView_Loaded;
        }

        void NewProjectImportDatabaseView_Loaded(object sender, RoutedEventArgs e)
        {
            ProjectName = string.Empty;
            FileName = string.Empty;
            DatabaseFiles.Clear();
        }

        private void theButton_Click(object sender, RoutedEventArgs e)
        {
            // The filter accepts only files named exactly config.xml.
            var openFileDialog = new OpenFileDialog()
                                     {
                                         DefaultExt = ".xml",
                                         Filter = "Project File (config.xml)|config.xml"
                                     };
            var dialogResult = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, so a cancelled dialog (false or null) leaves
            // FileName unchanged.
            if (dialogResult == true)
            {
                FileName = openFileDialog.FileName;
            }
            
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Marking the event handled stops TextChanged from bubbling to parent elements.
            e.Handled = true;
            DatabaseFiles.Clear();
            // This checks FileName, not the text box text. A blank name leaves the list empty and
            // does not touch the view model.
            if (string.IsNullOrWhiteSpace(FileName))
            {
                return;
            }
            var fileInfo = new FileInfo(FileName);
            IProject project = _configProjectFileService.ReadProjectFile(fileInfo);
            ProjectName = project.ProjectName;
            // The cast throws if DataContext is not a NewProjectViewModel.
            var viewModel = (NewProjectViewModel)DataContext;
            // Clears any error left by an earlier import before the commands run.
            viewModel.ImportError = string.Empty;
            viewModel.SetProjectNameSetCommand.Execute(ProjectName);
            viewModel.SetSourcePathCommand.Execute(fileInfo.DirectoryName);
            // Only ZapConfig systems contribute, and each database file is checked through the
            // view model before it is listed. For example, two ZapConfig systems and one other
            // system add two entries.
            foreach (var configSystem in project.ConfigSystems.OfType<ZapConfig>())
            {
                viewModel.CheckIfDbFileExistsCommand.Execute(configSystem.DataBaseFile);
                DatabaseFiles.Add(configSystem.DataBaseFile);
            }
            // Raised only after a non-blank name has been read successfully.
            if (this.FileNameChanged != null)
            {
                FileNameChanged(this, EventArgs.Empty);
            }
        }

    }
}
