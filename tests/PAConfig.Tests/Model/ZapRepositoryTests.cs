/*
 * Covers ZapRepository's edit operations on a small database file. These include merging by key,
 * replacing, nulling, creating missing nodes and deleting, plus the editors' Update, Modify, Set,
 * MERGE_CONFIG, Append, Add and offset edits. Results are read back through GetData, GetXmlData,
 * GetLeafListData and the repository's model readers. Open writes the database into the test's
 * temp folder, points the repository at it and loads it. Two more tests check autosave to a temp
 * file and loading missing or broken files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GalaSoft.MvvmLight.Threading;
using PACommon;
using PAConfigData;
using PAConfigData.Actions;
using PAConfigData.Enums;
using PAConfigModel.Models;
using Xunit;

namespace PAConfig.Tests.Model
{
    public class ZapRepositoryTests
    {
        private const string Endpoint = "/config_endpoints/endpoints/endpoint[username='013010']";
        private readonly string _folder = ModelTestSetup.NewFolder();

        /// <summary>
        /// By default the database holds one endpoint 013010 with line ln1 at gain 3, plus an empty
        /// comments element. The load must not give null.
        /// </summary>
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
                // The directory doesn't exist yet, so the first edit creates it. The second merges
                // dir entries by username: 9001's display changes from A to B and its feature
                // "group" stays. 9002 is added, leaving 2 entries.
                zap.EditData("/domain/config/directory", ZapOperation.AddSiblingInto, "<directory><dir><feature>group</feature><username>9001</username><display>A</display></dir></directory>");
                zap.EditData("/domain/config/directory", ZapOperation.AddSiblingInto, "<directory><dir><username>9001</username><display>B</display></dir><dir><username>9002</username></dir></directory>");
                // The second ReplaceAtData replaces the first one's setting, so only community "y"
                // remains.
                zap.EditData(Endpoint + "/config/snmp_settings", ZapOperation.ReplaceAtData, "<snmp_settings><community>x</community></snmp_settings>");
                zap.EditData(Endpoint + "/config/snmp_settings", ZapOperation.ReplaceAtData, "<snmp_settings><community>y</community></snmp_settings>");
                // NullData empties the line but keeps its key kid, as GetXmlData shows below.
                zap.EditData(Endpoint + "/config/lines/line[kid='ln1']", ZapOperation.NullData, string.Empty);
                // SetData adds a comment under /comments, read back through its path key with a
                // query that has no leading slash.
                zap.EditData("/comments", ZapOperation.SetData, "<comment><path>/domain/config</path><text>deck</text></comment>");

                Assert.Equal(new object[] { "B" }, zap.GetData("/domain/config/directory/dir[username='9001']/display"));
                Assert.Equal(new object[] { "group" }, zap.GetData("/domain/config/directory/dir[username='9001']/feature"));
                Assert.Equal(2, zap.GetData("/domain/config/directory/dir").Length);
                Assert.Equal(new object[] { "y" }, zap.GetData(Endpoint + "/config/snmp_settings/community"));
                Assert.Equal("<line><kid>ln1</kid></line>", zap.GetXmlData(Endpoint + "/config/lines/line"));
                Assert.Equal("deck", zap.GetData("comments/comment[path='/domain/config']/text")[0]);
                // A path never written gives null, not an empty array.
                Assert.Null(zap.GetData("/domain/config/sip_trunks"));
                // Delete returns true while the node exists and false once it is gone.
                Assert.True((bool)zap.EditData(Endpoint, ZapOperation.Delete, null));
                Assert.False((bool)zap.EditData(Endpoint, ZapOperation.Delete, null));
            }
        }

        // The edits the editors' saves make (ComponentViewModel's receivers), read back as the editors read them.

        [Fact]
        public void UpdateAndTheOffsetEdit_PutTheEditorsWholeSettingInTheNodesPlace()
        {
            // The model readers used below run after DispatcherHelper is set up on this thread.
            DispatcherHelper.Initialize();
            using (var zap = Open())
            {
                // Monitoring options (Update): "use system setting" and manual after continuous with severity and suspend.
                const string Options = Endpoint + "/config/lines/line[kid='ln1']/monitoring_options";
                // The second Update replaces the whole setting. Continuous mode, warnings and
                // suspend are gone, and the item read back equals manual.
                zap.EditData(Options, ZapOperation.Update, new MonitoringOptionsItem(null) { Mode = "continuous", EnableSlmMonitoring = true, ReportFaultsAsWarning = true, SuspendMonitoring = true }.GetConfigString());
                var manual = new MonitoringOptionsItem(null) { Mode = "manual", EnableSlmMonitoring = true, UseSystemSetting = true };
                zap.EditData(Options, ZapOperation.Update, manual.GetConfigString());
                // SIP trunk (the offset edit, an element's XML): assigned to both controllers, so without ab_system.
                const string Trunk = "/domain/config/sip_trunks/sip_trunk[id='1']";
                zap.EditData(Trunk, ZapOperation.Create, "<sip_trunk><id>1</id><host>127.0.0.3</host><ab_system>A</ab_system></sip_trunk>");
                // The offset edit replaces the trunk element with the given XML. The ab_system
                // written at creation is dropped, and display and disable_monitoring are added.
                zap.EditData(Trunk, ZapOperation.ZAP_EDIT_xPATHOP_OFFSET, "<sip_trunk><id>1</id><display>AlphaCom</display><host>127.0.0.4</host><disable_monitoring>false</disable_monitoring></sip_trunk>");

                // The endpoint's "Audio Lines" group holds the single line, whose monitoring
                // options item is compared with manual.
                var line = ((EndpointItem)zap.GetEndpoint(null, "013010")).Items.Single(i => i.Header == "Audio Lines").Items.Single();
                Assert.True(manual.Equals(line.Items.OfType<MonitoringOptionsItem>().Single()));
                Assert.Equal("<sip_trunk><id>1</id><display>AlphaCom</display><host>127.0.0.4</host><disable_monitoring>false</disable_monitoring></sip_trunk>", zap.GetXmlData(Trunk));
            }
        }

        [Fact]
        public void Modify_PutsEachSettingOfTheDataInPlace_AndKeepsTheOthers()
        {
            DispatcherHelper.Initialize();
            using (var zap = Open())
            {
                // The SNMP editor's save of a device back on the global settings drops its access level and traps; its MIB-2 settings stay.
                const string Snmp = Endpoint + "/config/snmp_settings";
                // The endpoint read back shows UseGlobalSettings true, community "deck" from the
                // second Modify, and SysName "Ship" from the MIB-2 Update.
                zap.EditData(Snmp, ZapOperation.Modify, CommonFunctions.GetSnmpSettings("deck", "rw", null, null, null, null, null, new Dictionary<string, bool> { { "Fuse Broken", true } }));
                zap.EditData(Snmp + "/mib_2_settings", ZapOperation.Update, CommonFunctions.GetMib2Config("Ship", "", ""));
                zap.EditData(Snmp, ZapOperation.Modify, CommonFunctions.GetSnmpSettings("deck", "", null, null, null, null, null, null));

                var snmp = ((EndpointItem)zap.GetEndpoint(null, "013010")).Items.OfType<SnmpAcItem>().Single();
                Assert.Equal(new object[] { true, "deck", "Ship" }, new object[] { snmp.UseGlobalSettings, snmp.Community, snmp.Items.OfType<Mib2Item>().Single().SysName });
            }
        }

        [Fact]
        public void AnActionOrAPanelsKeys_GivenWhole_TakeTheStoredOnesPlace()
        {
            using (var zap = Open())
            {
                // Expansion panels: three replaced by one (Set), then added as the selector sends them (MERGE_CONFIG), all keys each time.
                const string Keys = Endpoint + "/config/keys";
                // Four keys are stored first. Set with two leaves 1 and e1-p1, and MERGE_CONFIG
                // with key 1 alone leaves only key 1. In both cases the given list takes the place
                // of the stored one.
                zap.EditData(Keys, ZapOperation.AddSiblingInto, "<keys><key><kid>1</kid><press_action><source_step><step_direction>up</step_direction></source_step></press_action></key>" +
                    "<key><kid>e1-p1</kid></key><key><kid>e2-p1</kid></key><key><kid>e3-p1</kid></key></keys>");
                zap.EditData(Keys, ZapOperation.Set, "<keys><key><kid>1</kid><press_action><source_step><step_direction>up</step_direction></source_step></press_action></key><key><kid>e1-p1</kid></key></keys>");
                Assert.Equal(new[] { "1", "e1-p1" }, zap.GetLeafListData(Keys + "/key/kid"));
                zap.EditData(Keys, ZapOperation.MERGE_CONFIG, "<keys><key><kid>1</kid><press_action><source_step><step_direction>up</step_direction></source_step></press_action></key></keys>");
                Assert.Equal(new[] { "1" }, zap.GetLeafListData(Keys + "/key/kid"));
                // An action pasted (Append) onto the key's action.
                zap.EditData(Keys + "/key[kid='1']/press_action", ZapOperation.Append, "<press_action><lamp_test><activation>start</activation></lamp_test></press_action>");
                Assert.Equal("<press_action><lamp_test><activation>start</activation></lamp_test></press_action>", zap.GetXmlData(Keys + "/key[kid='1']/press_action"));
                Assert.Equal("lamp_test", ((InputAction)zap.GetInputAction(Keys + "/key[kid='1']/press_action")).SetupAction);
                // An output action saved again (Add) with a zone less and another type.
                const string Function = Endpoint + "/config/gpos/gpo[kid='gpo1']/gpo_function";
                // The first Add stores zones 9001 and 9002 with call state "active". The second,
                // with only 9001 and no call state, leaves one zone and a null CallState, so the
                // old action is not merged in.
                zap.EditData(Function, ZapOperation.Add, new OutputAction { Zones = { "9001", "9002" }, CallState = "active" }.GetConfigString());
                zap.EditData(Function, ZapOperation.Add, new OutputAction { Zones = { "9001" } }.GetConfigString());
                var output = OutputAction.FromConfig(XElement.Parse(zap.GetXmlData(Function)));
                Assert.Equal(new[] { "9001" }, output.Zones);
                Assert.Null(output.CallState);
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
                // With a temp path, edits are written to tmp_config.data.zdb and the database
                // stays untouched until SaveDBfile. Project.TempFileExist sees the temp file.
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
            // A missing file and one with an unclosed <data> element both make LoadLocalDataBase
            // give null.
            var zap = new ZapRepository("zap_adaptor.lua");
            zap.SetDataBasePath(_folder, "missing.zdb");
            Assert.Null(zap.LoadLocalDataBase());

            File.WriteAllText(Path.Combine(_folder, "broken.zdb"), "<data>");
            zap.SetDataBasePath(_folder, "broken.zdb");
            Assert.Null(zap.LoadLocalDataBase());
        }
    }
}
