/*
 * Sets up WPF defaults and SmartInspect logging once in the static constructor, then turns
 * command-line arguments into saved settings: a project name and an optional automatic transfer
 * option. Settings.Default is the shared state: startup writes and saves it, and OnExit reads
 * LastTransferOptionFailed to pick the exit code.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using PACommon;
using PAConfig.Properties;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using System.IO;
using System.Diagnostics;
using Environment = System.Environment;

namespace PAConfig
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App
	{
		static App()
		{
			// Tooltips stay open for 30000 ms, that is 30 seconds, on every UIElement.
			ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(UIElement), new FrameworkPropertyMetadata(30000));

			// Bindings then format numbers and dates with the user's current culture instead of
			// WPF's en-US default.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
			  new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

			DispatcherHelper.Initialize();

			// Fetch the path to the log configuration. Use the special folder
			// all users.
			string logconfiguration = Path.Combine(Environment.GetFolderPath(
				Environment.SpecialFolder.CommonApplicationData),
				@"Daltelix Syririx\Exigo", CommonFunctions.GetEMTMainVersion(), "logconfiguration.sic");

			// Load configuration settings.
			SiAuto.Si.LoadConfiguration(logconfiguration);

			// Get the path to the log file. Use my documents folder.
			string logPath = Path.Combine(Environment.GetFolderPath(
				Environment.SpecialFolder.Personal), "Exigo",
				CommonFunctions.GetEMTMainVersion(), "Log");
			
			// The TCP target is added only when enabled, so with LogToTcp false the log goes only
			// to the text file.
			var tcp = String.Empty;
			if (Settings.Default.LogToTcp)
				tcp = $", tcp(host=\"{Settings.Default.LogToHost}\")";

			SiAuto.Si.Connections =
				$"text(filename=\"{logPath}\\log.txt\", append=true, maxsize={Settings.Default.LogFileMaxSize} , indent=true){tcp}";
			SiAuto.Si.Level = Settings.Default.LogLevel;
			SiAuto.Si.Enabled = Settings.Default.LoggingEnabled;

			SiAuto.Main.EnterProcess(Level.Verbose, "PAConfigGUI");

			// Only critical data-binding errors reach the trace output.
			PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Critical;
		}

		~App()
		{
			SiAuto.Main.LeaveProcess(Level.Verbose, "PAConfigGUI");
		}

		protected override void OnExit(ExitEventArgs e)
		{
			// A failed automatic transfer makes the process exit with code -1.
			if (Settings.Default.LastTransferOptionFailed)
			{
				e.ApplicationExitCode = -1;
			}

			base.OnExit(e);
		}

		/// <summary>
		/// Where projects are kept unless another folder is chosen in the settings; a project named
		/// on the command line is looked for here.
		/// </summary>
		private static string ProjectsFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
			"Exigo", CommonFunctions.GetEMTMainVersion(), "Projects");

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// An empty path falls back to the projects folder; CreateDirectory also succeeds when
			// the folder already exists.
			if (string.IsNullOrEmpty(Settings.Default.SelectedDatabasePath))
				Settings.Default.SelectedDatabasePath = Directory.CreateDirectory(ProjectsFolder).FullName;

			// With two arguments, an unparsable second one falls back to None. Any other count,
			// including zero, leaves the project unchanged but still resets the transfer settings.
			switch (e.Args.Length)
			{
				case 1:
					SetStartupProject(e.Args[0]);
					SetTransferOption(AutomaticTransferOption.None);
					break;

				case 2:
					SetStartupProject(e.Args[0]);
					if (Enum.TryParse(e.Args[1], out AutomaticTransferOption transferOption))
						SetTransferOption(transferOption);
					else
						SetTransferOption(AutomaticTransferOption.None);
					break;

				default:
					SetTransferOption(AutomaticTransferOption.None);
					break;
			}
		}

		private static void SetTransferOption(AutomaticTransferOption transferOption)
		{
			Settings.Default.AutomaticTransferOption = transferOption;
			// Clearing the failure flag keeps a previous run's failure from setting this run's
			// exit code.
			Settings.Default.AutomaticShutdown = transferOption != AutomaticTransferOption.None;
			Settings.Default.LastTransferOptionFailed = false;
			Settings.Default.Save();
		}

		private static void SetStartupProject(string projectName)
		{
			// A rooted projectName makes Path.Combine return it unchanged, so a full path is used
			// as given.
			string projPath = Path.Combine(ProjectsFolder, projectName);

			Settings.Default.CurrentProject.ProjectName = projectName;
			Settings.Default.CurrentProject.Path = projPath;
			Settings.Default.Save();
		}
	}
}
