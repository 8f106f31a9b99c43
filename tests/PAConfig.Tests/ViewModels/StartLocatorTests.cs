using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using PAConfig.ViewModel;
using PAConfigModel.Interfaces;
using PAConfigModel.Services;
using Xunit;

namespace PAConfig.Tests.ViewModels
{
    /// <summary>
    /// The start's locator hands out the real services, one of each, and one wizard.
    /// </summary>
    public class StartLocatorTests
    {
        [Fact]
        public void LocatorHandsOutTheRealServices()
        {
            DispatcherHelper.Initialize();
            // ComponentViewModelTests registers its own file service (where WPF loads); the
            // locator registers the program's when it is first made, here.
            SimpleIoc.Default.Unregister<IConfigProjectFileService>();
            var locator = new ViewModelLocator();

            var projects = ServiceLocator.Current.GetInstance<IConfigProjectService>();
            Assert.IsType<ConfigProjectService>(projects);
            Assert.IsType<ConfigProjectFileService>(ServiceLocator.Current.GetInstance<IConfigProjectFileService>());
            Assert.IsType<LicenseFileService>(ServiceLocator.Current.GetInstance<ILicenseFileService>());
            Assert.Same(projects, ServiceLocator.Current.GetInstance<IConfigProjectService>());
            Assert.Same(locator.NewProject, new ViewModelLocator().NewProject);
        }
    }
}
