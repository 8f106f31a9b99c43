using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PAConfigData.Factories;
using PAConfigData.Interfaces;
using PAConfigData.Projects;
using PAConfigData.Projects.Systems;

namespace PAConfigModel.Models
{
	public class ConfigProject : Project
	{
		/// <summary>
		/// FileSystemWatcher for watching changes to the names of project sub folders
		/// </summary>
		readonly FileSystemWatcher _directoryWatcher;

		/// <summary>
		/// FileSystemWatcher for watching change to the Size of config file zdb files
		/// </summary>
		readonly FileSystemWatcher _configFileWatcher;
		readonly ProjectFactory _factory;

		/// <summary>
		/// Field indication if file watchers on project sub folders and existing config files enabled
		/// </summary>
		private bool _fileSystemWatchersEnabled;

		/// <summary>
		/// Constructor
		/// </summary>
		public ConfigProject()
		{
			// Only folder name changes directly under the data path are watched, because
			// subdirectories are not included.
			_directoryWatcher = new FileSystemWatcher {NotifyFilter = NotifyFilters.DirectoryName};
			// zdb files in any subfolder are watched for name and size changes.
			_configFileWatcher = new FileSystemWatcher
				{
					NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size,
					Filter = "*.zdb",
					IncludeSubdirectories = true
				};
			_factory = new ProjectFactory();


		}


		/// <summary>
		/// Override of ProjectComment property
		/// </summary>
		public override string ProjectComment
		{
			get { return base.ProjectComment; }
			set { base.ProjectComment = value; }
		}

		/// <summary>
		/// Override of ConfigSystems property
		/// </summary>
		public override ObservableCollection<INotifyPropertyChanged> ConfigSystems
		{
			get { return base.ConfigSystems; }
			set { base.ConfigSystems = value; }
		}

		/// <summary>
		/// Property for enabling/disabling filesystemwatchers
		/// </summary>
		public bool FileSystemWatchersEnabled
		{
			get { return _fileSystemWatchersEnabled; }
			set
			{
				// Skipping unchanged values means both watchers are only switched when the state
				// really changes.
				if (value == _fileSystemWatchersEnabled) return;
				_fileSystemWatchersEnabled = value;
				_configFileWatcher.EnableRaisingEvents = value;
				_directoryWatcher.EnableRaisingEvents = value;
			}
		}

		/// <summary>
		/// Method for scanning given path for project sub folders having a config.xml file and as well for watching for changes in for
		/// project folder and its sub folders
		/// </summary>
		public void ScanDataPath(string dataPath)
		{
			// Watchers stay off during the scan so reading folders raises no events; WatchPath
			// turns them back on at the end.
			FileSystemWatchersEnabled = false;

			var dirInfo = new DirectoryInfo(dataPath);
			var directories = dirInfo.GetDirectories();
			foreach (var directory in directories)
			{
				var configFileName = string.Empty;
				var configFile = new FileInfo(System.IO.Path.Combine(directory.FullName, "config.xml"));

				var name = string.Empty;
				var comment = string.Empty;

				// Subfolders without config.xml are passed over without logging.
				if (configFile.Exists)
				{
					try
					{

						var document = XDocument.Load(configFile.FullName);

						// Single throws InvalidOperationException when there is no ProjectName
						// element or more than one, and the catch below then skips the rest of
						// this folder.
						name = document.Descendants("ProjectName").Single().Value;
						// DefaultIfEmpty yields a null element when the Project has no Comment,
						// and the string cast turns that into a null comment rather than throwing.
						comment = (string) document.Descendants("Comment").Where(element => element.Parent != null && element.Parent.Name == "Project").DefaultIfEmpty().FirstOrDefault();

						// An empty ProjectName falls back to the folder name.
						IProject project = _factory.CreateProject(string.IsNullOrEmpty(name) ? directory.Name : name, directory.FullName);

						project.ProjectComment = comment;

						// First throws when Systems has no DataFile, which ends this folder's
						// processing through the catch.
						configFileName = (string) document.Descendants("Systems").Descendants("DataFile").Select(element => element).First();
						project.ConfigFileName = configFileName;
						var systems = document.Descendants("System").Select(el => el);

						foreach (var config in systems)
						{
							// Each System needs Name, DataFile and Comment, since First throws on
							// any missing one and the remaining systems of this folder are not
							// read.
							var configName = config.Descendants("Name").First().Value;
							var configDataFile = config.Descendants("DataFile").First().Value;
                            var configComment = config.Descendants("Comment").First().Value;
							Gurock.SmartInspect.SiAuto.Main.LogString(Gurock.SmartInspect.Level.Debug, "System", configName);
							Gurock.SmartInspect.SiAuto.Main.LogString(Gurock.SmartInspect.Level.Debug, "Database file", configDataFile);
							// The collection is created only when the first system is found.
							if (project.ConfigSystems == null)
							{
								project.ConfigSystems = new ObservableCollection<INotifyPropertyChanged>();
							}

							project.ConfigSystems.Add(new ZapConfig(configName, configDataFile)
								{
									Comment = configComment
								});

						}

					}
					catch (InvalidOperationException ioe)
					{
						Gurock.SmartInspect.SiAuto.Main.LogException("Coult not find ProjectName element", ioe);
					}
					catch (System.Xml.XmlException xe)
					{
						Gurock.SmartInspect.SiAuto.Main.LogException("Could not parse config.xml", xe);
					}
				}
			}

			WatchPath(dataPath);
		}

		private void WatchPath(string dataPath)
		{
			// Both paths are set before the watchers are enabled.
			_directoryWatcher.Path = dataPath;
			_configFileWatcher.Path = dataPath;
			FileSystemWatchersEnabled = true;
		}
	}


}
