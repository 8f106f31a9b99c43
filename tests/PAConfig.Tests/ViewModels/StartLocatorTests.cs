using CommonServiceLocator;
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
