/*
 * Tests that drive ComponentViewModel against real project folders on disk. The constructor points
 * DispatcherHelper and the service locator at this test's file service, which the view model finds
 * through ServiceLocator and which Scan also uses. Each test writes or creates a project, scans it
 * into an IProject and opens it through Open, which records the view model so that Dispose can
 * clean it up. Results are checked by reading the saved database back with a new ZapRepository.
 * The delete test runs on its own STA thread because it creates a WPF tree view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Nito.AsyncEx;
using PAConfig.Tests.Model;
using PAConfig.ViewModel;
using PAConfigData;
using PAConfigData.Interfaces;
using PAConfigData.Providers;
using PAConfigModel.Interfaces;
using PAConfigModel.Models;
using PAConfigModel.Services;
using Telerik.Windows.Controls;
using Xunit;

namespace PAConfig.Tests.ViewModels
{
    /// <summary>
    /// A fact that needs WPF: ComponentViewModel keeps the component tree view (a WPF control) in
    /// a static field, so the class cannot load where PresentationFramework is missing (Mono).
    /// </summary>
    public sealed class WpfOnlyFactAttribute : FactAttribute
    {
        public WpfOnlyFactAttribute()
        {
            // Type.GetType with an assembly-qualified name returns null when the assembly cannot
            // be loaded, so the test is reported as skipped rather than as failed.
            if (Type.GetType("System.Windows.Controls.TreeView, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                Skip = "ComponentViewModel needs PresentationFramework";
        }
    }

    /// <summary>
    /// Opening a project, an edit and a delete, through ComponentViewModel as the configuration
    /// screen creates it (its repository, the file service from the service locator).
    /// </summary>
    public class ComponentViewModelTests : IDisposable
    {
        /// <summary>
        /// Endpoint 012010 owns line ch1, whose directory entry 012011 is in zone group 9001. Both
        /// endpoints are in allEndpoints, and one comment points at 012010. The delete test checks
        /// that each of these links goes away.
        /// </summary>
        private const string Database =
            "<data><config/><config_endpoints><endpoints>" +
            "<endpoint><username>013010</username><config><model>ESC1</model></config></endpoint>" +
            "<endpoint><username>012010</username><config><model>ENA2200</model><lines><line><kid>ch1</kid><zone>9001</zone></line></lines></config></endpoint>" +
            "</endpoints></config_endpoints><domain><config><directory>" +
            "<dir><username>013010</username><display>ESC1 1</display><feature>endpoint</feature></dir>" +
            "<dir><username>012010</username><display>ENA 1</display><feature>endpoint</feature></dir>" +
            "<dir><username>012011</username><display>ENA 1 ch1</display><feature>line</feature><endpoint>012010</endpoint><line_id>ch1</line_id></dir>" +
            "<dir><username>9001</username><display>Zone 1</display><feature>group</feature></dir>" +
            "</directory><groups><group><username>allEndpoints</username><line>013010</line><line>012010</line></group>" +
            "<group><username>9001</username><line>012011</line></group></groups></config></domain>" +
            "<comments><comment><path>/config_endpoints/endpoints/endpoint[username=\"012010\"]</path><text>deck</text></comment></comments></data>";

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty folder.
        /// </summary>
        private readonly string _root = ModelTestSetup.NewFolder();
        /// <summary>
        /// The view model, through the locator, and the project service in Scan share this one
        /// instance.
        /// </summary>
        private readonly ConfigProjectFileService _fileService = new ConfigProjectFileService();

        public ComponentViewModelTests()
        {
            DispatcherHelper.Initialize();
            // SimpleIoc.Default is process-wide, so the previous test's registration is dropped
            // before this test's instance is registered.
            SimpleIoc.Default.Unregister<IConfigProjectFileService>();
            SimpleIoc.Default.Register<IConfigProjectFileService>(() => _fileService);
            // Code that resolves through ServiceLocator.Current now gets the file service
            // registered above.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
        }

        /// <summary>
        /// Stays null when a test opens no view model; Dispose then has nothing to clean up.
        /// </summary>
        private ComponentViewModel _vm;

        /// <summary>
        /// Opens the project as the configuration screen does; the view model is cleaned up after
        /// the test, as the screen does before it opens the next one.
        /// </summary>
        private ComponentViewModel Open(IProject project)
        {
            return _vm = new ComponentViewModel(project, project.Path, project.ConfigFileName);
        }

        public void Dispose()
        {
            _vm?.Cleanup();
        }

        private IProject Scan()
        {
            var service = new ConfigProjectService(_fileService);
            // The callback is ignored. Single throws unless the scan of _root found exactly one
            // project.
            service.SetConfigProjectPath(_root, (list, error) => { });
            return service.ConfigProjects.Single();
        }

        private static ZapRepository Reload(IProject project)
        {
            // A new repository reads the file from disk, so assertions see only what was saved,
            // not the view model's memory.
            var zap = new ZapRepository("zap_adaptor.lua");
            zap.SetDataBasePath(project.Path, project.ConfigFileName);
            zap.LoadLocalDataBase();
            return zap;
        }

        [WpfOnlyFact]
        public void OpeningAProjectFromTheTemplates_GivesItsNodeTree()
        {
            // The project is created from the templates, so they must be installed first.
            ModelTestSetup.InstallTemplates();
            var service = new ConfigProjectService(_fileService);
            service.SetConfigProjectPath(_root, (list, error) => { });
            var parameters = new ProjectParameters { SystemAid = 1, SystemBid = 2, IpAddressA = "127.0.0.1", NumberOfZones = 2, NumberOfAudioMessages = 1, NumberOfActionCalls = 1, AmplifierLineVoltage = "100V" };
            service.CreateNewProject(new DirectoryInfo(Path.Combine(_root, "Ship")), parameters, "Ship", "", "StandAlone");
            var project = service.ConfigProjects.Single();

            var vm = Open(project);

            var system = Assert.Single(vm.Nodes);
            Assert.Equal("/domain/config", system.XPath);
            Assert.True(system.IsExpanded);
            // The first child is the controller endpoint 013010 and the last child is sip_trunks.
            var controller = Assert.IsType<EndpointItem>(system.Items[0]);
            Assert.Equal("/config_endpoints/endpoints/endpoint[username='013010']/config", controller.XPath);
            Assert.Equal("/domain/config/sip_trunks", system.Items.Last().XPath);
            Assert.All(system.Items, item => Assert.Equal(system.ReportId, item.ReportId));
        }

        [WpfOnlyFact]
        public void AnEditOfANodesProperty_ReachesTheDatabase()
        {
            ModelTestSetup.WriteProject(_root, "Ship", Database);
            var project = Scan();
            var vm = Open(project);
            var endpoint = vm.Nodes[0].Items.Single(x => x.Header == "ENA 1");

            ((IDictionary<string, object>)endpoint.DeviceProperties)["volume"] = 0;
            // The key is first put in through the dictionary interface. The dynamic assignment of
            // 7 is then the edit whose value must appear in the saved file.
            endpoint.DeviceProperties.volume = 7;

            // GetData returns an array of the matched values, here the single string "7".
            Assert.Equal("7", Reload(project).GetData("/config_endpoints/endpoints/endpoint[username='012010']/config/volume")[0]);
        }

        [WpfOnlyFact]
        public void DeletingAnEndpoint_RemovesItFromTheDatabaseAndTheTree()
        {
            ModelTestSetup.WriteProject(_root, "Ship", Database);
            var project = Scan();
            OnStaThread(() =>
            {
                // Reset and then Initialize bind DispatcherHelper to this thread's dispatcher
                // instead of the one captured on the test thread in the constructor.
                DispatcherHelper.Reset();
                DispatcherHelper.Initialize();
                var vm = Open(project);
                var endpoint = vm.Nodes[0].Items.Single(x => x.Header == "ENA 1");
                // The delete reads the selection from this private static field, which is set here
                // by reflection because the view is not loaded.
                typeof(ComponentViewModel).GetField("ComponentTreeView", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, TreeViewSelecting(endpoint));
                vm.SelectedNodeItem = endpoint;
                var droppedFromZones = new List<string>();
                // The list is the recipient. Each message's value is a username removed from a
                // zone, and 012011 is expected.
                Messenger.Default.Register<KeyValuePair<string, string>>(droppedFromZones, "deleteZoneMember", m => droppedFromZones.Add(m.Value));

                // The delete runs on the thread pool and comes back to this thread, as to the UI thread.
                AsyncContext.Run(() => vm.DeleteCommand.Execute(null));

                Assert.DoesNotContain(endpoint, vm.Nodes[0].Items);
                Assert.Contains("012011", droppedFromZones);
            });
            // Reading happens after the STA thread has joined, so the delete has finished writing.
            var zap = Reload(project);
            Assert.Null(zap.GetData("/config_endpoints/endpoints/endpoint[username='012010']"));
            Assert.Null(zap.GetData("/domain/config/directory/dir[username='012011']"));
            Assert.Null(zap.GetData("/domain/config/groups/group[username='9001']/line"));
            // Only the deleted endpoint leaves allEndpoints, so 013010 remains.
            Assert.Equal(new object[] { "013010" }, zap.GetData("/domain/config/groups/group[username='allEndpoints']/line"));
            // The only comment pointed at the deleted endpoint, so none are left.
            Assert.Null(zap.GetData("/comments/comment"));
        }

        /// <summary>
        /// The component view hands its tree view, which holds the selection, to the view model.
        /// </summary>
        private static object TreeViewSelecting(NodeItem item)
        {
            var treeView = new RadTreeView();
            treeView.SelectedItems.Add(item);
            return treeView;
        }

        private static void OnStaThread(Action action)
        {
            // An exception on the worker thread is captured and rethrown here with its original
            // stack, so a failed assertion fails the test instead of going unhandled on another
            // thread.
            ExceptionDispatchInfo failure = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
            });
            // The apartment state must be set before Start; WPF controls need an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            failure?.Throw();
        }
    }
}
