/*
 * Builds every service and screen view model from one container, SimpleIoc.Default, which the
 * static constructor fills before any property is read. Each property then asks the same
 * container, so every view and screen that reads the locator shares one instance per type. Cleanup
 * reaches only the instances that were actually built.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using PAConfigModel.Interfaces;
using PAConfigModel.Services;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// The App's "Locator" resource: registers the project, project-file and licence services
    /// (the Design* ones in the designer) and the screens' view models, and hands them out.
    /// Each view model is made once, on first use; ConfigurationViewModel gets the ZoneViewModel,
    /// ConfigProjectsViewModel and NewProjectViewModel the project services, SettingsViewModel the
    /// licence service.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// A static constructor runs once, before the first use of the class, so every registration
        /// is in place before any property resolves.
        /// </summary>
        static ViewModelLocator()
        {
            // ServiceLocator.Current hands its calls on to SimpleIoc.Default, so the properties
            // below depend on this line running first.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // In the designer the Design* services take the place of the real ones; the view model
            // registrations after the branch are the same either way.
            if (ViewModelBase.IsInDesignModeStatic)
            {
                SimpleIoc.Default.Register<IConfigProjectFileService, DesignConfigProjectFileService>();
                SimpleIoc.Default.Register<IConfigProjectService, DesignConfigProjectService>();
                SimpleIoc.Default.Register<ILicenseFileService, DesignLicenseFileService>();
            }
            else
            {
                SimpleIoc.Default.Register<IConfigProjectFileService, ConfigProjectFileService>();
                SimpleIoc.Default.Register<IConfigProjectService, ConfigProjectService>();
                SimpleIoc.Default.Register<ILicenseFileService, LicenseFileService>();
            }

            // No instances are made here: SimpleIoc builds each class on its first GetInstance and
            // returns that same instance afterwards, filling constructor parameters from the
            // registered types.
            SimpleIoc.Default.Register<MainWindowViewModel>();
            SimpleIoc.Default.Register<ConfigProjectsViewModel>();
            SimpleIoc.Default.Register<NewProjectViewModel>();
            SimpleIoc.Default.Register<ConfigurationViewModel>();
            SimpleIoc.Default.Register<ZoneViewModel>();
            SimpleIoc.Default.Register<DashboardViewModel>();
            SimpleIoc.Default.Register<DiscoveryViewModel>();
            SimpleIoc.Default.Register<SettingsViewModel>();
            SimpleIoc.Default.Register<TransferControlViewModel>();
            SimpleIoc.Default.Register<HelpViewModel>();
            SimpleIoc.Default.Register<OperationViewModel>();
            SimpleIoc.Default.Register<DeviceConfigurationViewModel>();
            SimpleIoc.Default.Register<ComponentLibraryViewModel>();
        }

        /// <summary>
        /// Each read asks the container again; after the first read it returns the cached instance
        /// rather than a new one.
        /// </summary>
        public MainWindowViewModel Main => ServiceLocator.Current.GetInstance<MainWindowViewModel>();

        public ConfigProjectsViewModel ConfigProjects => ServiceLocator.Current.GetInstance<ConfigProjectsViewModel>();

        public NewProjectViewModel NewProject => ServiceLocator.Current.GetInstance<NewProjectViewModel>();

        public ConfigurationViewModel Configuration => ServiceLocator.Current.GetInstance<ConfigurationViewModel>();

        public ZoneViewModel Zone => ServiceLocator.Current.GetInstance<ZoneViewModel>();

        public DashboardViewModel Dashboard => ServiceLocator.Current.GetInstance<DashboardViewModel>();

        public DiscoveryViewModel Discovery => ServiceLocator.Current.GetInstance<DiscoveryViewModel>();

        public SettingsViewModel Settings => ServiceLocator.Current.GetInstance<SettingsViewModel>();

        public TransferControlViewModel TransferControl => ServiceLocator.Current.GetInstance<TransferControlViewModel>();

        public HelpViewModel Help => ServiceLocator.Current.GetInstance<HelpViewModel>();

        public OperationViewModel Operation => ServiceLocator.Current.GetInstance<OperationViewModel>();

        public DeviceConfigurationViewModel DeviceConfiguration => ServiceLocator.Current.GetInstance<DeviceConfigurationViewModel>();

        public ComponentLibraryViewModel ComponentLibrary => ServiceLocator.Current.GetInstance<ComponentLibraryViewModel>();

        /// <summary>
        /// Called when the main window closes: every view model that was made lets go of its
        /// messages, connections and held credentials.
        /// </summary>
        public void Cleanup()
        {
            // Every line goes through the helper below, so a screen that was never opened is not
            // built just to be cleaned up; MainWindowViewModel comes last.
            Cleanup<DashboardViewModel>();
            Cleanup<DiscoveryViewModel>();
            Cleanup<DeviceConfigurationViewModel>();
            Cleanup<ConfigurationViewModel>();
            Cleanup<ZoneViewModel>();
            Cleanup<ConfigProjectsViewModel>();
            Cleanup<NewProjectViewModel>();
            Cleanup<SettingsViewModel>();
            Cleanup<TransferControlViewModel>();
            Cleanup<HelpViewModel>();
            Cleanup<OperationViewModel>();
            Cleanup<ComponentLibraryViewModel>();
            Cleanup<MainWindowViewModel>();
        }

        private static void Cleanup<T>() where T : ViewModelBase
        {
            // ContainsCreated tells whether an instance exists without making one, whereas
            // GetInstance alone would construct the view model.
            if (SimpleIoc.Default.ContainsCreated<T>())
            {
                SimpleIoc.Default.GetInstance<T>().Cleanup();
            }
        }
    }
}
