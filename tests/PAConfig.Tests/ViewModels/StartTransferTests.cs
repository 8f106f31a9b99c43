using System.Collections.Generic;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PACommon;
using PAConfig.Properties;
using PAConfig.ViewModel;
using PAConfigModel.Services;
using Xunit;

namespace PAConfig.Tests.ViewModels
{
    /// <summary>
    /// The automatic transfer the command line asks for (App writes it to the settings) runs once
    /// the project is loaded and the dispatcher is idle (the main window is up), once only, and the
    /// option is then spent. The projects view model
    /// holds a CollectionViewSource, so this runs where WPF loads (not under Mono).
    /// </summary>
    [CollectionDefinition(nameof(StartTransferTests), DisableParallelization = true)]
    [Collection(nameof(StartTransferTests))]
    public class StartTransferTests
    {
        [WpfOnlyFact]
        public void TheCommandLinesSendRunsOnceWhenTheProjectIsLoaded()
        {
            // The handlers run on the UI dispatcher: this thread's, alone (no other test runs now).
            DispatcherHelper.Reset();
            DispatcherHelper.Initialize();
            var zone = new ZoneViewModel();
            var configuration = new ConfigurationViewModel(zone);
            var projects = new ConfigProjectsViewModel(new ConfigProjectService(new ConfigProjectFileService()));
            var transfer = new TransferControlViewModel();
            var main = new MainWindowViewModel(projects, configuration, transfer);
            var sent = new List<ViewModelMessage>();
            var listener = new object();
            Messenger.Default.Register<ViewModelMessage>(listener, m =>
            {
                if (m == ViewModelMessage.SendDataToServer || m == ViewModelMessage.GetDataFromServer) sent.Add(m);
            });
            try
            {
                Settings.Default.AutomaticTransferOption = AutomaticTransferOption.Send;
                Messenger.Default.Send(ViewModelMessage.ProjectLoaded);
                Messenger.Default.Send(ViewModelMessage.ProjectLoaded);
                Dispatcher.CurrentDispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);

                Assert.Equal(new[] { ViewModelMessage.SendDataToServer }, sent);
                Assert.Equal(AutomaticTransferOption.None, Settings.Default.AutomaticTransferOption);
            }
            finally
            {
                Messenger.Default.Unregister(listener);
                main.Cleanup();
                transfer.Cleanup();
                projects.Cleanup();
                configuration.Cleanup();
                zone.Cleanup();
            }
        }
    }
}
