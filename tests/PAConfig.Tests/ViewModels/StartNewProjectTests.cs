/*
 * Runs the new-project wizard against real project and file services over a fresh folder. A name
 * matching an existing project blocks Next. A new name is then walked through the states to the
 * summary, and Finish creates the project. The project's database is then opened through the Lua
 * adaptor to check that the chosen zone count landed in it.
 */
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Threading;
using PAConfig.Tests.Model;
using PAConfig.ViewModel;
using PAConfigData;
using PAConfigModel.Services;
using Xunit;

namespace PAConfig.Tests.ViewModels
{
    /// <summary>
    /// The new-project wizard makes a project from the installed templates in the projects
    /// folder, of the system type chosen, and refuses a name that is taken.
    /// </summary>
    public class StartNewProjectTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the dispatcher and templates are set up
        /// before every test.
        /// </summary>
        public StartNewProjectTests()
        {
            DispatcherHelper.Initialize();
            ModelTestSetup.InstallTemplates();
        }

        [Fact]
        public void WizardMakesADualSystemProjectFromTheTemplates_AndRefusesATakenName()
        {
            var root = ModelTestSetup.NewFolder();
            var fileService = new ConfigProjectFileService();
            var service = new ConfigProjectService(fileService);
            // The callback fails the test if setting the projects folder reports an error.
            service.SetConfigProjectPath(root, (list, error) => Assert.Null(error));
            ModelTestSetup.WriteProject(root, "Taken");
            var wizard = new NewProjectViewModel(service, fileService);

            wizard.ProjectName = "Taken";
            Assert.True(wizard.ProjectExists);
            Assert.False(wizard.NextCommand.CanExecute(null));

            wizard.ProjectName = "Harbour";
            wizard.ProjectComment = "quay";
            wizard.NextCommand.Execute(null);
            Assert.Equal(ProjectWizardState.ProjectSystemTypeState, wizard.State);
            wizard.SystemType = PaSystemType.DualSystem;
            // Advancing while Next is enabled keeps the test independent of how many steps lie
            // between the system type and the summary.
            while (wizard.NextCommand.CanExecute(null))
                wizard.NextCommand.Execute(null);
            Assert.Equal(ProjectWizardState.ProjectSummaryState, wizard.State);
            wizard.Parameters.IpAddressA = "127.0.0.1";
            wizard.Parameters.NumberOfZones = 3;
            wizard.FinishCommand.Execute(null);

            var project = service.ConfigProjects.Single(p => p.ProjectName == "Harbour");
            Assert.Equal("quay", project.ProjectComment);
            // The stored path may end with a separator, so it is trimmed before comparing.
            Assert.Equal(Path.Combine(root, "Harbour"), project.Path.TrimEnd(Path.DirectorySeparatorChar));
            using (var zap = new ZapRepository("zap_adaptor.lua"))
            {
                zap.SetDataBasePath(project.Path, project.ConfigFileName);
                Assert.NotNull(zap.LoadLocalDataBase());
                // The three zones set before Finish should appear as three group directory display
                // entries.
                Assert.Equal(3, zap.GetData("/domain/config/directory/dir[feature='group']/display").Length);
                Assert.NotEmpty(zap.GetData("/config_endpoints/endpoints/endpoint[username='023010']/username"));
            }
            Assert.Equal(ProjectWizardState.ProjectDatabaseState, wizard.State);
        }
    }
}
