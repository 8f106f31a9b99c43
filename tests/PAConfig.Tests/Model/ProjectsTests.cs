/*
 * Exercises ConfigProjectService with ConfigProjectFileService on a fresh temp root. It covers
 * scanning for project folders, creating a project from the installed templates, copying,
 * renaming, deleting, comments, and zip and bkp backups. Scan points the service at the root and
 * returns the first project listed. Projects come from ModelTestSetup.WriteProject or from the
 * service. Database contents are read back through ZapRepository with zap_adaptor.lua.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GalaSoft.MvvmLight.Threading;
using PAConfigData;
using PAConfigData.Enums;
using PAConfigData.Interfaces;
using PAConfigData.Providers;
using PAConfigModel.Services;
using Xunit;

namespace PAConfig.Tests.Model
{
    public class ProjectsTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own root folder and
        /// service.
        /// </summary>
        private readonly string _root = ModelTestSetup.NewFolder();
        private readonly ConfigProjectService _service = new ConfigProjectService(new ConfigProjectFileService());

        public ProjectsTests()
        {
            // Sets up MvvmLight's DispatcherHelper on the thread running the test, before any
            // service call.
            DispatcherHelper.Initialize();
        }

        private IProject Scan()
        {
            // The callback asserts the scan reports no error. FirstOrDefault gives null when the
            // root holds no project.
            _service.SetConfigProjectPath(_root, (list, error) => Assert.Null(error));
            return _service.ConfigProjects.FirstOrDefault();
        }

        [Fact]
        public void CreateNewProject_FromTemplates_FillsTheDatabase_AndAnEditIsSaved()
        {
            // The templates must be installed where the program reads them before CreateNewProject
            // can fill the database.
            ModelTestSetup.InstallTemplates();
            Scan();
            var parameters = new ProjectParameters { SystemAid = 1, SystemBid = 2, IpAddressA = "127.0.0.1", NumberOfZones = 2, NumberOfAudioMessages = 1, NumberOfActionCalls = 1, NumberOfExternalFaultSources = 1, AmplifierLineVoltage = "100V" };

            _service.CreateNewProject(new DirectoryInfo(Path.Combine(_root, "Ship")), parameters, "Ship", "first deck", "StandAlone");

            var project = Assert.Single(_service.ConfigProjects);
            Assert.Equal("Ship", project.ProjectName);
            Assert.Equal("first deck", project.ProjectComment);
            using (var zap = new ZapRepository("zap_adaptor.lua"))
            {
                // The path must be set before LoadLocalDataBase, which gives null when the file
                // can't be loaded.
                zap.SetDataBasePath(project.Path, project.ConfigFileName);
                Assert.NotNull(zap.LoadLocalDataBase());
                Assert.Equal("127.0.0.1/24", zap.GetData("/config/os_ip/interfaces/iface[name='eth1']/ipv4_cidr")[0]);
                Assert.Equal(new object[] { "Zone 1", "Zone 2" }, zap.GetData("/domain/config/directory/dir[feature='group']/display"));
                Assert.Equal(new object[] { "9001", "9002" }, zap.GetData("/domain/config/groups/group[username='allGroups']/group"));
                Assert.Equal("94001", zap.GetData("/domain/config/directory/dir[feature='audio_message']/username")[0]);
                Assert.Equal("ESC1 1", zap.GetData("/config_endpoints/endpoints/endpoint[username='013010']/config/snmp_settings/mib_2_settings/sys_name")[0]);
                Assert.Single(zap.GetData("/config_endpoints/profile_set[creator='emt']/profile[ref='_ntp']"));
                Assert.Single(zap.GetExternalDevices()); // an external fault source is in the external devices' list
                // A StandAlone project leaves the endpoint's AbSystem null.
                Assert.Null(((PAConfigModel.Models.EndpointItem)zap.GetEndpoint(null, "013010")).AbSystem); // a stand-alone system: no A/B marking

                // After SaveDBfile, a second repository loading the same file sees the edit, which
                // shows the change reached disk.
                zap.EditData("/config_endpoints/endpoints/endpoint[username='013010']/config/audio/mode", ZapOperation.AddSiblingInto, "<mode>HD-Audio</mode>");
                zap.SaveDBfile();
            }
            using (var zap = new ZapRepository("zap_adaptor.lua"))
            {
                zap.SetDataBasePath(project.Path, project.ConfigFileName);
                zap.LoadLocalDataBase();
                Assert.Equal("HD-Audio", zap.GetData("/config_endpoints/endpoints/endpoint[username='013010']/config/audio/mode")[0]);
            }
        }

        [Fact]
        public void Scan_ListsProjects_AndSkipsAFolderWithABrokenProjectFile()
        {
            ModelTestSetup.WriteProject(_root, "Good");
            var broken = ModelTestSetup.WriteProject(_root, "Broken");
            // Broken has a config.xml without ProjectName or system entries. NoDatabase has a bare
            // config.xml and no database. Both are skipped, so only Good is listed.
            File.WriteAllText(Path.Combine(broken, "config.xml"), "<Project><Systems/></Project>");
            Directory.CreateDirectory(Path.Combine(_root, "NoDatabase"));
            File.WriteAllText(Path.Combine(_root, "NoDatabase", "config.xml"), "<Project/>");

            Assert.Equal("Good", Scan().ProjectName);
            Assert.Single(_service.ConfigProjects);
        }

        [Fact]
        public void CopyRenameDelete_ChangeTheProjectFolders()
        {
            var source = ModelTestSetup.WriteProject(_root, "P1");
            Scan();
            var copyFolder = Path.Combine(_root, "P2");

            // Copying to a folder that already exists is refused, and so is copying from a missing
            // source.
            Assert.True(_service.CopyProject(source, copyFolder, "P2"));
            Assert.False(_service.CopyProject(source, copyFolder, "P2"));
            Assert.False(_service.CopyProject(Path.Combine(_root, "Missing"), Path.Combine(_root, "P9"), "P9"));
            var copy = _service.ConfigProjects.Single(p => p.ProjectName == "P2");
            // Renaming to a name already in use fails. Renaming to P3 moves the folder, so P2 is
            // gone, and rewrites ProjectName in config.xml.
            Assert.False(_service.RenameProject(copy, "P1", true));
            Assert.True(_service.RenameProject(copy, "P3", true));

            Assert.False(Directory.Exists(copyFolder));
            Assert.Equal("P3", XDocument.Load(Path.Combine(_root, "P3", "config.xml")).Descendants("ProjectName").Single().Value);
            // ProjectNameExists hands out the matching project. DeleteProject removes its folder
            // and drops it from the list, leaving only P1.
            Assert.True(_service.ProjectNameExists("P3", out var renamed));
            Assert.True(_service.DeleteProject(renamed));
            Assert.False(Directory.Exists(Path.Combine(_root, "P3")));
            Assert.Equal(new[] { "P1" }, _service.ConfigProjects.Select(p => p.ProjectName));
        }

        [Fact]
        public void ProjectComment_Persists()
        {
            ModelTestSetup.WriteProject(_root, "P1");
            // The comment is written to the project files: a second service scanning the same root
            // reads it back.
            _service.SetProjectComment(Scan(), "engine room");

            var again = new ConfigProjectService(new ConfigProjectFileService());
            again.SetConfigProjectPath(_root, (list, error) => { });
            Assert.Equal("engine room", again.ConfigProjects.Single().ProjectComment);
        }

        [Fact]
        public void ZipBackup_IsNotOverwrittenWithoutTheFlag_AndRestoresTheDatabase()
        {
            var folder = ModelTestSetup.WriteProject(_root, "P1", "<data><config>saved</config></data>");
            var project = Scan();
            var database = Path.Combine(folder, "config.data.zdb");

            // A second backup under the same name is refused unless the last argument is true.
            // IsValidBackup accepts the zip, which holds the project files.
            Assert.True(_service.BackupProject(project, "b1", out var zip));
            Assert.False(_service.BackupProject(project, "b1", out _));
            Assert.True(_service.BackupProject(project, "b1.zip", out _, true));
            Assert.True(_service.ProjectBackupExists(project));
            Assert.True(_service.IsValidBackup(zip));

            // The database is overwritten, then RestoreBackup from the zip brings back the saved
            // contents.
            File.WriteAllText(database, "<data/>");
            Assert.True(_service.RestoreBackup(folder, zip));
            Assert.Equal("<data><config>saved</config></data>", File.ReadAllText(database));
        }

        [Fact]
        public void ZipWithoutTheProjectFiles_IsNoValidBackup_AndRestoresNothing()
        {
            var folder = ModelTestSetup.WriteProject(_root, "P1");
            var other = ModelTestSetup.NewFolder();
            File.WriteAllText(Path.Combine(other, "notes.txt"), "x");
            // This Project points at a folder holding only notes.txt. Its zip has no project
            // files, so it is no valid backup and RestoreBackup returns false.
            var project = new PAConfigData.Projects.Project("notes", other);

            Assert.True(_service.BackupProject(project, "notes", out var zip));
            Assert.False(_service.IsValidBackup(zip));
            Assert.False(_service.RestoreBackup(folder, zip));
        }

        [Fact]
        public void BkpBackup_RestoresTheFiles_AndIsRemovedOnlyOnceAllAreBack()
        {
            var folder = ModelTestSetup.WriteProject(_root, "P1", "<data><config>saved</config></data>");
            var database = Path.Combine(folder, "config.data.zdb");

            // The DirectoryInfo overload keeps its copy in a bkp folder inside the project, as the
            // checks below show.
            Assert.True(_service.BackupProject(new DirectoryInfo(folder)));
            // A file that can't be copied back (a folder, holding one of that name, stands in its
            // place) leaves the bkp folder in place.
            File.Delete(database);
            Directory.CreateDirectory(Path.Combine(database, "config.data.zdb"));
            // The restore can't write the database over a directory, so the bkp folder has to
            // remain.
            _service.RestoreBackup(new DirectoryInfo(folder));
            Assert.True(Directory.Exists(Path.Combine(folder, "bkp")));

            // Once the path is a plain file again, the restore copies the saved contents back and
            // removes bkp.
            Directory.Delete(database, true);
            File.WriteAllText(database, "<data/>");
            _service.RestoreBackup(new DirectoryInfo(folder));

            Assert.Equal("<data><config>saved</config></data>", File.ReadAllText(database));
            Assert.False(Directory.Exists(Path.Combine(folder, "bkp")));
        }
    }
}
