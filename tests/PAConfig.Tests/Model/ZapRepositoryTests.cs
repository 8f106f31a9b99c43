using System.IO;
using PAConfigData;
using PAConfigData.Enums;
using Xunit;

namespace PAConfig.Tests.Model
{
    public class ZapRepositoryTests
    {
        private const string Endpoint = "/config_endpoints/endpoints/endpoint[username='013010']";
        private readonly string _folder = ModelTestSetup.NewFolder();

        private ZapRepository Open(string database = "<data><config_endpoints><endpoints><endpoint><username>013010</username><config><lines><line><kid>ln1</kid><gain>3</gain></line></lines></config></endpoint></endpoints></config_endpoints><comments/></data>")
        {
            File.WriteAllText(Path.Combine(_folder, "config.data.zdb"), database);
            var zap = new ZapRepository("zap_adaptor.lua");
            zap.SetDataBasePath(_folder, "config.data.zdb");
            Assert.NotNull(zap.LoadLocalDataBase());
            return zap;
        }

        [Fact]
        public void Edits_MergeByKey_ReplaceNullAndCreateMissingNodes()
        {
            using (var zap = Open())
            {
                zap.EditData("/domain/config/directory", ZapOperation.AddSiblingInto, "<directory><dir><feature>group</feature><username>9001</username><display>A</display></dir></directory>");
                zap.EditData("/domain/config/directory", ZapOperation.AddSiblingInto, "<directory><dir><username>9001</username><display>B</display></dir><dir><username>9002</username></dir></directory>");
                zap.EditData(Endpoint + "/config/snmp_settings", ZapOperation.ReplaceAtData, "<snmp_settings><community>x</community></snmp_settings>");
                zap.EditData(Endpoint + "/config/snmp_settings", ZapOperation.ReplaceAtData, "<snmp_settings><community>y</community></snmp_settings>");
                zap.EditData(Endpoint + "/config/lines/line[kid='ln1']", ZapOperation.NullData, string.Empty);
                zap.EditData("/comments", ZapOperation.SetData, "<comment><path>/domain/config</path><text>deck</text></comment>");

                Assert.Equal(new object[] { "B" }, zap.GetData("/domain/config/directory/dir[username='9001']/display"));
                Assert.Equal(new object[] { "group" }, zap.GetData("/domain/config/directory/dir[username='9001']/feature"));
                Assert.Equal(2, zap.GetData("/domain/config/directory/dir").Length);
                Assert.Equal(new object[] { "y" }, zap.GetData(Endpoint + "/config/snmp_settings/community"));
                Assert.Equal("<line><kid>ln1</kid></line>", zap.GetXmlData(Endpoint + "/config/lines/line"));
                Assert.Equal("deck", zap.GetData("comments/comment[path='/domain/config']/text")[0]);
                Assert.Null(zap.GetData("/domain/config/sip_trunks"));
                Assert.True((bool)zap.EditData(Endpoint, ZapOperation.Delete, null));
                Assert.False((bool)zap.EditData(Endpoint, ZapOperation.Delete, null));
            }
        }

        [Fact]
        public void AutoSaveToATempFile_LeavesTheDatabaseUntilSaved()
        {
            var database = Path.Combine(_folder, "config.data.zdb");
            var temp = Path.Combine(_folder, "tmp_config.data.zdb");
            var project = new PAConfigData.Projects.Project("P", _folder) { ConfigFileName = "config.data.zdb" };
            using (var zap = Open())
            {
                zap.SetAutoSave(temp);
                zap.EditData(Endpoint + "/config/model", ZapOperation.AddSiblingInto, "<model>ENA2</model>");

                Assert.Contains("ENA2", File.ReadAllText(temp));
                Assert.DoesNotContain("ENA2", File.ReadAllText(database));
                Assert.True(project.TempFileExist);

                zap.SaveDBfile();
                Assert.Contains("ENA2", File.ReadAllText(database));
            }
        }

        [Fact]
        public void LoadLocalDataBase_GivesNull_ForAMissingOrBrokenFile()
        {
            var zap = new ZapRepository("zap_adaptor.lua");
            zap.SetDataBasePath(_folder, "missing.zdb");
            Assert.Null(zap.LoadLocalDataBase());

            File.WriteAllText(Path.Combine(_folder, "broken.zdb"), "<data>");
            zap.SetDataBasePath(_folder, "broken.zdb");
            Assert.Null(zap.LoadLocalDataBase());
        }
    }
}
