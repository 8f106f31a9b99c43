using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Threading;
using PAConfig.Tests.Model;
using PAConfigData;
using PAConfigData.Actions;
using PAConfigData.Enums;
using PAConfigData.Interfaces;
using PAConfigData.Providers;
using PAConfigModel.Models;
using PAConfigModel.Services;
using Xunit;

namespace PAConfig.Tests.Repository
{
    /// <summary>
    /// The configuration database behind the tree, the editors' lists and the transfer to and
    /// from a controller (a stand-in on 127.0.0.1, reached through the address in the database).
    /// </summary>
    [Collection(PAConfig.Tests.Data.ZapStandIn.Collection)]
    public class ZapRepositoryTreeAndSyncTests
    {
        /// <summary>
        /// Controller A's endpoint, username 013010. The tree tests expect controller B's endpoint
        /// to be 023010.
        /// </summary>
        private const string EndpointA = "/config_endpoints/endpoints/endpoint[username='013010']";
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder and its own
        /// project files.
        /// </summary>
        private readonly string _root = ModelTestSetup.NewFolder();

        /// <summary>An A/B project made from the templates, as the new-project wizard makes it.</summary>
        private ZapRepository NewProject(string name = "Ship")
        {
            // The MvvmLight dispatcher helper is initialized before any project service is
            // created.
            DispatcherHelper.Initialize();
            ModelTestSetup.InstallTemplates();
            var service = new ConfigProjectService(new ConfigProjectFileService());
            // The callback asserts that no error is reported, so a bad project path fails the test
            // at this point.
            service.SetConfigProjectPath(_root, (list, error) => Assert.Null(error));
            var parameters = new ProjectParameters
            {
                SystemAid = 1, SystemBid = 2, IpAddressA = "127.0.0.1", IpAddressB = "127.0.0.2", NumberOfZones = 2,
                NumberOfAudioMessages = 2, NumberOfAudioPrograms = 1, NumberOfActionCalls = 2, AlphaComIpAddress = "127.0.0.3", AlphaComName = "AlphaCom", AmplifierLineVoltage = "100V", NtpServer1 = "127.0.0.6"
            };
            service.CreateNewProject(new DirectoryInfo(Path.Combine(_root, name)), parameters, name, "", "ABSystem");
            IProject project = service.ConfigProjects.Single(p => p.ProjectName == name);
            var zap = new ZapRepository("zap_adaptor.lua");
            zap.SetDataBasePath(project.Path, project.ConfigFileName);
            Assert.NotNull(zap.LoadLocalDataBase());
            // Autosave is enabled only after LoadLocalDataBase has returned data.
            zap.SetAutoSave();
            return zap;
        }

        [Fact]
        public void ProjectFromTemplates_OpensIntoTheSystemWithItsEndpointsAndTrunks()
        {
            using (var zap = NewProject())
            {
                // The tree has one root, the system. Its endpoints are the two controllers, both
                // still marked load-on-demand.
                var system = Assert.IsType<SystemItem>(Assert.Single((NodeList)zap.GetNodeList()));
                var endpoints = system.Items.OfType<EndpointItem>().ToList();
                Assert.Equal(new[] { "ESC1 A", "ESC1 B" }, endpoints.Select(e => e.Header));
                Assert.Equal(new[] { "013010", "023010" }, endpoints.Select(e => e.UserName));
                Assert.All(endpoints, e => Assert.True(e.IsLoadOnDemand && e.DeviceType == "ESC1"));
                var trunk = Assert.Single(system.Items.Single(i => i.Header == "Integration").Items);
                Assert.Equal("AlphaCom", trunk.Header);
                // A SIP device (a directory entry naming the trunk) comes under its trunk, for the SIP device editor.
                var trunkId = System.Text.RegularExpressions.Regex.Match(trunk.XPath, @"id='(\d+)'").Groups[1].Value;
                // COPYMERGE adds one dir entry with username 7001 and the trunk id; that trunk_id
                // is what places the device under the trunk node.
                zap.EditData("/domain/config/directory", ZapOperation.ZAP_EDIT_xPATHOP_COPYMERGE, $"<directory><dir><username>7001</username><display>7001@AlphaCom</display><trunk_id>{trunkId}</trunk_id></dir></directory>");
                var integration = ((NodeList)zap.GetNodeList())[0].Items.Single(i => i.Header == "Integration");
                // Under Integration, the single child is a SipTrunkItem holding exactly one
                // SipDeviceItem. The device's XPath quotes its username with single quotes.
                var device = Assert.IsType<SipDeviceItem>(Assert.Single(Assert.IsType<SipTrunkItem>(Assert.Single(integration.Items)).Items.OfType<SipDeviceItem>()));
                Assert.Equal(new[] { "7001", "7001@AlphaCom", "/domain/config/directory/dir[username='7001']" }, new[] { device.UserName, device.DisplayName, device.XPath });
                // The action calls (directory entries of feature action) come as ActionCallItems with their call actions, for ActionCallItemViewModel.
                var calls = ((NodeList)zap.GetNodeList())[0].Items.Single(i => i.Header == "Action Calls").Items.OfType<ActionCallItem>().ToList();
                Assert.Equal(new[] { "98001", "98002" }, calls.Select(c => c.UserName));
                // Each action call carries two call-action items.
                Assert.Equal(2, calls[0].Items.Count(i => i.IsCallAction));
                // The system-wide SNMP profile (made by the wizard) and MIB-2 profile (as its editor saves it) come under the system, for their editors.
                const string Profile = "/config_endpoints/profile_set[creator='emt']/profile";
                // MIB-2 is written with Update and the SNMP profile with Modify, each at its
                // profile ref under the emt profile set.
                zap.EditData(Profile + "[ref='_mib2']", ZapOperation.Update, PACommon.CommonFunctions.GetMib2Profile("Ship", "Deck", ""));
                var traps = new SnmpAcItem(null).GetAllTraps();
                // Only Fuse Broken is switched on, so the item below expects the Overtemperature
                // trap to be false.
                traps["Fuse Broken"] = true;
                zap.EditData(Profile + "[ref='_snmpAC']", ZapOperation.Modify, PACommon.CommonFunctions.GetSnmpAcProfile("deck", "rw", "127.0.0.9", 161, new Dictionary<string, bool> { { "version_1", false }, { "version_2c", true } }, "127.0.0.8", null, traps));
                system = (SystemItem)((NodeList)zap.GetNodeList())[0];
                var snmp = Assert.Single(system.Items.OfType<SnmpAcItem>());
                Assert.Equal(new object[] { Profile + "[ref='_snmpAC']/config/snmp_settings", "deck", SnmpAccessLevel.SnmpWrite, "127.0.0.9", (ushort?)161, false, true, "127.0.0.8", true, false, false },
                    new object[] { snmp.XPath, snmp.Community, snmp.AccessLevel, snmp.NmsIp, snmp.Port, snmp.SnmpV1, snmp.SnmpV2c, snmp.SnmpTrapReceiver, snmp.SnmpTrapFuseBroken, snmp.SnmpTrapOvertemperature, snmp.UseGlobalSettings });
                var mib2 = Assert.Single(system.Items.OfType<Mib2Item>());
                Assert.Equal(new[] { Profile + "[ref='_mib2']/config/snmp_settings/mib_2_settings", "Ship", "Deck", "", "System" }, new[] { mib2.XPath, mib2.SysName, mib2.SysLocation, mib2.SysContact, mib2.RootHeader });
                // The NTP profile that the wizard writes, and the GUI settings of the _gui profile (before and after their editor saves them).
                Assert.Equal(Profile + "[ref='_ntp']/config/os_ip/ntp/server", Assert.Single(Assert.Single(system.Items.OfType<NtpItem>()).Items).XPath);
                var gui = Assert.Single(system.Items.OfType<GuiItem>());
                // The item is changed in place, written back with REPLACE_CONFIG from its own
                // GetConfigString, then fetched again to show the saved values are what is read.
                gui.DateFormat = "yyyy-mm-dd";
                gui.Timeout = 60;
                zap.EditData(gui.XPath, ZapOperation.REPLACE_CONFIG, gui.GetConfigString());
                gui = Assert.Single(((NodeList)zap.GetNodeList())[0].Items.OfType<GuiItem>());
                Assert.Equal(new object[] { Profile + "[ref='_gui']/config/gui", "yyyy-mm-dd", 60, "System" }, new object[] { gui.XPath, gui.DateFormat, gui.Timeout, gui.RootHeader });

                var endpoint = Assert.IsType<EndpointItem>(zap.GetEndpoint(system, "013010"));
                // Fetching the endpoint through GetEndpoint clears its load-on-demand flag. An
                // unknown username returns null.
                Assert.False(endpoint.IsLoadOnDemand);
                Assert.Equal("A", endpoint.AbSystem);
                // DeviceProperties is dynamic, so mode is read by member name.
                Assert.Equal("Voice", endpoint.Items.Single(i => i.Header == "Audio").DeviceProperties.mode);
                Assert.Null(zap.GetEndpoint(system, "019990"));
                // Each controller holds its own settings (/config, on controller B __config#B's): os_ip as the Domain Address node, with its interfaces and the multicast settings its editor writes.
                zap.EditData("/config/os_ip/audio_network_settings", ZapOperation.Create, "<audio_network_settings><mcast_base_address>239.0.0.0</mcast_base_address><mcast_rule>default</mcast_rule></audio_network_settings>");
                // Each tuple holds the controller's username, the root of its own settings, and
                // the multicast base address expected from the edit above.
                foreach (var (username, own, address) in new[] { ("013010", "/config", "239.0.0.0"), ("023010", "/config_endpoints/endpoints/endpoint[username='__config#B']/config", null) })
                {
                    var domain = Assert.IsType<DomainAddressItem>(((EndpointItem)zap.GetEndpoint(system, username)).Items.Single(i => i is DomainAddressItem));
                    var ifaces = domain.Items.OfType<IfaceItem>().Single();
                    Assert.Equal(new[] { own + "/os_ip", address, own + "/os_ip/interfaces/iface", "Domain Address", "ESC1" }, new[] { domain.XPath, domain.MultiCastBaseAddress, ifaces.XPath, ifaces.Parent.Header, ifaces.RootNodeItem.DeviceType });
                }
            }
        }

        [Fact]
        public void EditData_ShowsInTheXml_AndInTheRebuiltEndpoint()
        {
            using (var zap = NewProject())
            {
                // AddSiblingInto with a whole keys element adds keys p1 and 1. Only p1 has a press
                // action, a lamp test.
                zap.EditData(EndpointA + "/config/keys", ZapOperation.AddSiblingInto, "<keys><key><kid>p1</kid><press_action><lamp_test><activation>start</activation></lamp_test></press_action></key><key><kid>1</kid></key></keys>");
                zap.EditData(EndpointA + "/config/gpis", ZapOperation.AddSiblingInto, "<gpis><gpi><kid>gpi1</kid><debounce>50</debounce></gpi></gpis>");
                zap.EditData(EndpointA + "/config/gpos", ZapOperation.AddSiblingInto, "<gpos><gpo><kid>gpo1</kid><delay>3</delay><idle_mode>normal_open</idle_mode><gpo_function><call_state>active</call_state></gpo_function></gpo></gpos>");
                // The comment text is name;user comment. It gives p1's press action the header
                // Press Action - deck lamps and the action its Name and UserComment.
                zap.EditData(EndpointA + "/comments", ZapOperation.SetData, "<comments><comment><path>/config/keys/key[kid=\"p1\"]/press_action</path><text>Lamp Test;deck lamps</text></comment></comments>");

                // The path starts with a space, and the read back expects the value stored all the
                // same.
                zap.EditData(" /domain/config/registrar_settings", ZapOperation.Set, "<registrar_settings><missing_report_time>30</missing_report_time></registrar_settings>");
                Assert.Equal("30", zap.GetData("/domain/config/registrar_settings/missing_report_time")[0]);
                zap.EditData(EndpointA + "/config/lines", ZapOperation.AddSiblingInto, "<lines><line><kid>ln1</kid><username>013011</username><gain>12</gain></line><line><kid>mic</kid></line></lines>");
                // The line view model reads gain 12 from the node fetched by kid.
                Assert.Equal(12, new PAConfig.ViewModel.LineInViewModel((NodeItem)zap.GetNodeItem(EndpointA + "/config/lines/line[kid='ln1']", "Line 1")).Gain);
                // ReplaceAtData sets eth0's IPv4 address to a /24.
                zap.EditData(EndpointA + "/config/os_ip/interfaces/iface[name='eth0']/ipv4_cidr", ZapOperation.ReplaceAtData, "<ipv4_cidr>127.0.0.5/24</ipv4_cidr>");
                Assert.Contains("<kid>p1</kid>", zap.GetXmlData(EndpointA + "/config/keys"));
                var endpoint = (EndpointItem)zap.GetEndpoint(null, "013010");
                var keys = endpoint.Items.Single(i => i.Header == "Programmable Keys").Items;
                var key = keys[0];
                Assert.True(key.IsDAK);
                var press = key.Items[0];
                Assert.Equal("Press Action - deck lamps", press.Header);
                // A key and a GPI holding no action yet offer the action nodes the action editor fills, at the paths it writes to.
                var gpi = endpoint.Items.Single(i => i.Header == "Control Inputs").Items.Single();
                // The expected headers are p1's release action, key 1's press and release actions,
                // then the GPI's on and off actions.
                Assert.Equal(new[] { "Release Action", "Press Action", "Release Action", "On Action", "Off Action" }, key.Items.Skip(1).Concat(keys[1].Items).Concat(gpi.Items).Select(i => i.Header));
                Assert.Equal(new[] { EndpointA + "/config/keys/key[kid='1']/press_action", EndpointA + "/config/gpis/gpi[kid='gpi1']/off_action" }, new[] { keys[1].Items[0].XPath, gpi.Items[1].XPath });
                // Key 1's action nodes hold no input actions yet. Every GPI action node is a
                // control input action.
                Assert.True(keys[1].Items.All(i => i.IsDAKAction && i.InputActions.Count == 0) && gpi.IsCI && gpi.Items.All(i => i.IsCIAction));
                var action = Assert.IsType<InputAction>(Assert.Single(press.InputActions));
                Assert.Equal(new[] { "lamp_test", "start", "Lamp Test", "deck lamps" }, new[] { action.SetupAction, action.Activation, action.Name, action.UserComment });
                var lines = endpoint.Items.Single(i => i.Header == "Audio Lines").Items;
                // ln1 comes back as a LineInItem, while mic stays a plain NodeItem.
                Assert.Equal(new[] { typeof(LineInItem), typeof(NodeItem) }, lines.Select(l => l.GetType()));
                Assert.Equal(EndpointA + "/config/lines/line[kid='ln1']", lines[0].XPath); // keyed by kid, as its callers name it, also with a username
                var ifaces = endpoint.Items.Single(i => i.Header == "Os Ip").Items.OfType<IfaceItem>().Single();
                Assert.Equal(EndpointA + "/config/os_ip/interfaces/iface", ifaces.XPath);
                var gpo = endpoint.GetGpoItem("gpo1");
                // The delay of 3 reads back as a uint. The gpo_function becomes one output action
                // with call state active.
                Assert.Equal(3u, gpo.GpoDelay);
                Assert.True(gpo.IsCO);
                Assert.Equal("active", Assert.Single(gpo.OutputActions).CallState);

                // Only VadEnabled and MinAmplitude are set. The read back expects MinDuration 350
                // and reactivation off, plus two action nodes, the second keyed kid=2 without
                // quotes.
                zap.EditData(EndpointA + "/config/voice_activity_detection", ZapOperation.Create, new VadItem(null) { VadEnabled = true, MinAmplitude = -30 }.GetConfigString());
                var vad = Assert.IsType<VadItem>(((EndpointItem)zap.GetEndpoint(null, "013010")).Items.Single(i => i.IsVAD));
                Assert.Equal(new object[] { true, -30, 350u, false }, new object[] { vad.VadEnabled, vad.MinAmplitude, vad.MinDuration, vad.MinReactivationTimeEnabled });
                Assert.Equal(new[] { "On Action", "Off Action" }, vad.Items.Select(i => i.Header));
                Assert.EndsWith("/voice_activity_detection/action[kid=2]", vad.Items[1].XPath);
                // A Modbus event rule's action is keyed by its id and held in its rpc, where the action editor and paste look for it.
                zap.EditData("config/event_rules", ZapOperation.Add, "<event_rules><rule><name>modbus3#0</name><condition><modbus><index>3</index><value>0</value></modbus></condition><action><id>1</id><rpc></rpc></action></rule>" +
                    "<rule><name>modbus3#1</name><condition><modbus><index>3</index><value>1</value></modbus></condition><action><id>1</id><rpc></rpc></action></rule></event_rules>");
                var rules = ((EndpointItem)zap.GetEndpoint(null, "013010")).Items.Single(i => i.XPath == "/config/event_rules").Items;
                Assert.Equal(2, rules.Count(r => r.IsModbusEvent));
                var ruleAction = rules[1].Items.Single(i => i.XPath.EndsWith("/rpc"));
                // The action node's path names the rule and action id and ends at rpc. Its header
                // is On Action, and it accepts a pasted input action.
                Assert.Equal(new object[] { "/config/event_rules/rule[name='modbus3#1']/action[id='1']/rpc", "On Action", true, true },
                    new object[] { ruleAction.XPath, ruleAction.Header, ruleAction.IsModbusEventAction, ruleAction.CanPasteInputAction });

                // Device settings saved as their editors save them come back as the items those editors take.
                var led = new LedItem(null) { Mode = "sensor", MinBrightness = 10, FaultType = "local" };
                zap.EditData(EndpointA + "/config/leds", ZapOperation.Update, led.GetConfigString());
                var ntp = new NtpItem(null) { Enabled = true, Region = "Europe", Zone = "Oslo" };
                zap.EditData(EndpointA + "/config/os_ip/ntp", ZapOperation.Insert, ntp.GetConfigString());
                // The server entry goes in after the ntp block it belongs to has been written.
                zap.EditData(EndpointA + "/config/os_ip/ntp/server[hostname='time.local']", ZapOperation.Insert, "<server><hostname>time.local</hostname></server>");
                var monitoring = new MonitoringOptionsItem(null) { Mode = "continuous", EnableSlmMonitoring = true, ReportFaultsAsWarning = true, SuspendMonitoring = true };
                zap.EditData(EndpointA + "/config/lines/line[kid='ln1']/monitoring_options", ZapOperation.Update, monitoring.GetConfigString());
                endpoint = (EndpointItem)zap.GetEndpoint(null, "013010");
                Assert.True(led.Equals(Assert.IsType<LedItem>(endpoint.Items.Single(i => i.XPath == EndpointA + "/config/leds"))));
                var osIp = endpoint.Items.Single(i => i.Header == "Os Ip");
                var ntpItem = osIp.Items.OfType<NtpItem>().Single();
                Assert.True(ntp.Equals(ntpItem));
                var servers = Assert.IsType<NtpServerItem>(Assert.Single(ntpItem.Items));
                // GetListData renders each entry as name:value pairs.
                Assert.Equal(new[] { "hostname:time.local" }, zap.GetListData(servers.XPath));
                var lineIn = Assert.IsType<AudioLinesItem>(endpoint.Items.Single(i => i.Header == "Audio Lines")).Items.OfType<LineInItem>().Single();
                Assert.True(monitoring.Equals(lineIn.Items.OfType<MonitoringOptionsItem>().Single()));
            }
        }

        [Fact]
        public void LetAndNtpServerNodes_ComeWithTheEntriesTheirViewsOpenOn()
        {
            using (var zap = NewProject())
            {
                // An empty lets container and an ntp block with no servers give no LetItem, and an
                // NtpItem with no children.
                zap.EditData(EndpointA + "/config/lets", ZapOperation.Create, "<lets/>");
                zap.EditData(EndpointA + "/config/os_ip/ntp", ZapOperation.Insert, new NtpItem(null) { Enabled = true }.GetConfigString());
                var endpoint = (EndpointItem)zap.GetEndpoint(null, "013010");
                Assert.Empty(endpoint.Items.OfType<LetItem>());
                Assert.Empty(endpoint.Items.Single(i => i.Header == "Os Ip").Items.OfType<NtpItem>().Single().Items);

                // After one let and one server are added, the LetItem appears with the unkeyed let
                // path, and the NtpItem holds an NtpServerItem.
                zap.EditData(EndpointA + "/config/lets/let[kid=1]", ZapOperation.ZAP_EDIT_xPATHOP_COPYMERGE, "<let><kid>1</kid><enabled>True</enabled></let>");
                zap.EditData(EndpointA + "/config/os_ip/ntp/server[hostname='time.local']", ZapOperation.Insert, "<server><hostname>time.local</hostname></server>");
                endpoint = (EndpointItem)zap.GetEndpoint(null, "013010");
                Assert.Equal(EndpointA + "/config/lets/let", endpoint.Items.OfType<LetItem>().Single().XPath);
                Assert.IsType<NtpServerItem>(endpoint.Items.Single(i => i.Header == "Os Ip").Items.OfType<NtpItem>().Single().Items.Single());
            }
        }

        [Fact]
        public void ListQueries_ReturnWhatTheDatabaseHolds()
        {
            using (var zap = NewProject())
            {
                // Messages 94001 and 94002 come from the project parameters. The one program is
                // 95001, and asking GetProgram for a message number gives null.
                Assert.Equal(new[] { "94001", "94002" }, zap.GetAudioMessages().Select(m => m.Key));
                Assert.Equal("Program 1", zap.GetAudioPrograms().Single().Value);
                Assert.Equal("Program 1", ((PAConfigData.Programs.AudioProgram)zap.GetProgram("95001")).Name);
                Assert.Null(zap.GetProgram("94001"));
                zap.EditData("/domain/config/directory/dir[username='sequence_1']", ZapOperation.Create, "<dir><feature>group</feature><username>sequence_1</username><display>Sequence</display></dir>");
                zap.EditData("/domain/config/groups/group[username='sequence_1']", ZapOperation.Replace, "<group><username>sequence_1</username><line>95001</line></group>");
                Assert.Equal(new[] { "Zone 1", "Zone 2" }, ((ZoneList)zap.LoadGroups(false, false)).Select(z => z.DisplayName));
                // Zone 9001 is set to disabled and basic. Its comment carries description, volume
                // override priority and playback delay as key:value pairs ended by semicolons.
                zap.EditData("/domain/config", ZapOperation.EditComplex, "<config><groups><group><username>9001</username><is_basic_zone>True</is_basic_zone><enabled>False</enabled></group></groups></config>");
                zap.EditData("/comments/comment[path='/domain/config/groups/group[username=\"9001\"]']", ZapOperation.EditComplex,
                    "<comment><path>/domain/config/groups/group[username=\"9001\"]</path><text>description:Deck;vol_override_on_audio_pri:5;override_pb_delay:True;</text></comment>");
                var zones = (ZoneList)zap.LoadGroups();
                // The comment fields read as Deck and priority 5, with override enabled and
                // playback delay disabled. Zone 9002, left untouched, stays enabled.
                Assert.Equal(new object[] { false, true, "Deck", 5, true, true }, new object[] { zones[0].Enabled, zones[0].IsBasicZone, zones[0].Description, zones[0].VolOverridePriority, zones[0].EnableVolOverridePriority, zones[0].DisablePlaybackDelay });
                Assert.True(zones[1].Enabled);
                Assert.Equal("Sequence", ((ZoneList)zap.LoadGroups(false, true)).Single(z => z.GroupType == PAConfigData.Enums.GroupType.Source).DisplayName);
                var dir = zap.GetListData("/domain/config/directory/dir[username='9001']").Single();
                // A directory entry is rendered as name:value pairs joined by |, in element order.
                Assert.Equal("feature:group|username:9001|display:Zone 1", dir);
                zap.EditData(EndpointA + "/config/lines", ZapOperation.AddSiblingInto, "<lines><line><kid>ch1</kid><enable>true</enable></line></lines>");
                // Index 0 puts ln1 before the existing ch1. The value true comes back as True.
                zap.EditData(EndpointA + "/config/lines", ZapOperation.AddSiblingInto, "<line><kid>ln1</kid></line>", 0);
                Assert.Equal(new[] { "kid:ln1", "kid:ch1|enable:True" }, zap.GetListData(EndpointA + "/config/lines/line"));
            }
        }

        [Fact]
        public void LeafListValues_GoBesideTheOnesHeld_AndANewZoneJoinsTheListsOfAllZones()
        {
            using (var zap = NewProject())
            {
                const string Zone = "/domain/config/groups/group[username='9001']";
                const string Keys = EndpointA + "/config/keys/key";
                // Add on a zone puts the second line beside the first rather than replacing it.
                zap.EditData(Zone, ZapOperation.Add, "<line>013010</line>");
                zap.EditData(Zone, ZapOperation.Add, "<line>023010</line>");
                Assert.Equal(new[] { "013010", "023010" }, zap.GetLeafListData(Zone + "/line"));

                // Post creates the allEndpoints group holding controller A's username.
                zap.EditData("/domain/config", ZapOperation.Post, "<config><groups><group><username>allEndpoints</username><line>013010</line></group></groups></config>");
                zap.EditData(EndpointA + "/config/keys", ZapOperation.AddSiblingInto, "<keys><key><kid>p1</kid><press_action><call><destination>9001</destination><destination>9002</destination></call></press_action></key>" +
                    "<key><kid>p2</kid><press_action><call><destination>9001</destination></call></press_action></key></keys>");
                // With these arguments, 9003 lands in p1's destination list, which held two
                // entries, and not in p2's single-entry list.
                zap.AddToLeafList("destination", "9003", 2);
                Assert.Equal(new[] { "9001", "9002", "9003" }, zap.GetLeafListData(Keys + "[kid='p1']/press_action/call/destination"));
                Assert.Equal(new[] { "9001" }, zap.GetLeafListData(Keys + "[kid='p2']/press_action/call/destination"));
                // The wizard's monitoring profile names allEndpoints as its only destination.
                Assert.Equal(new[] { "allEndpoints" }, zap.GetLeafListData("/config_endpoints/profile_set[creator='emt']/profile[ref='_monitoring']/destination"));
            }
        }

        [Fact]
        public void NextNumbers_SkipTheUsedOnes_AndReportHoles()
        {
            using (var zap = NewProject())
            {
                // Next directory numbers follow the used ones: 94001 and 94002 give 94003, and
                // zones 9001 and 9002 give 9003. An unknown feature gives null.
                Assert.Equal("94003", zap.GetNextDirno("audio_message", 0));
                Assert.Equal("9003", zap.GetNextDirno("group", 0));
                Assert.Null(zap.GetNextDirno("unknown", 0));
                // Two messages give a next filename index of 3. With no chime yet, the chime index
                // is null.
                Assert.Equal(3u, zap.GetNextFilenameIndex("audio_message"));
                Assert.Null(zap.GetNextFilenameIndex("chime"));
                zap.EditData("/domain/config/directory", ZapOperation.Set, "<directory><dir><feature>audio_message</feature><username>94003</username><message_params><filename>#7</filename></message_params></dir>" +
                    "<dir><feature>audio_message</feature><username>93001</username><message_params><filename>#501</filename></message_params></dir></directory>");
                // After filename #7 on message 94003 and #501 on entry 93001, the next indexes are
                // 8 and 502: one past the highest in use, not the first free one. Entry 93001
                // counts toward chime.
                Assert.Equal(new uint?[] { 8, 502 }, new[] { zap.GetNextFilenameIndex("audio_message"), zap.GetNextFilenameIndex("chime") });

                zap.EditData("/config_endpoints/endpoints", ZapOperation.AddSiblingInto, "<endpoints><endpoint><username>012030</username></endpoint></endpoints>");
                // Adding 012030 leaves 012010 and 012020 unused. For type 2, the first element is
                // 4, one past the highest id, and the list holds those two usernames. Type 3, with
                // only 013010 used, gives 2 and an empty list.
                Assert.Equal(new object[] { 4, 1, new List<string> { "012010", "012020" } }, zap.GetDeviceId("2", "01"));
                Assert.Equal(new object[] { 2, 2, new List<string>() }, zap.GetDeviceId("3", "01"));
            }
        }

        /// <summary>
        /// Each device of the component library is added as ComponentViewModel.AddDevice adds one
        /// on controller A: its data, formatted for the system and the next device id, becomes the
        /// endpoint (named by its first username), its directory entries and comment are written,
        /// and the tree shows it with its lines and keys.
        /// </summary>
        [Fact]
        public void LibraryDevices_AddAsEndpoints_WithTheirUsernamesLinesAndDirectory()
        {
            using (var zap = NewProject())
            {
                var system = ((NodeList)zap.GetNodeList())[0];
                var devices = new ComponentsProvider<PAConfigData.Devices.PaDevice>(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Templates", "Components")).GetDevices();
                // Only devices whose config data has an endpoint element become endpoints; these
                // four, in library order.
                Assert.Equal(new[] { "EAPII-1", "ENA2200", "IP Speaker", "TKIS-2" }, devices.Where(d => d.ConfigData?["endpoint"] != null).Select(d => d.Name));
                // An expansion module's keys, formatted for the panel number as the expansion panel selector adds them.
                var module = Assert.Single(devices, d => d.ConfigData?["keys"] != null);
                // Formatted for panel 2, the module's eight keys come out with kids e2-p1 to
                // e2-p8.
                var keys = PACommon.CommonFunctions.FormatEndpointConfigString(new StringReader(PACommon.CommonFunctions.PrettyPrintXmlString(module.ConfigData.InnerXml)), 2, 0).Item1;
                Assert.Equal(Enumerable.Range(1, 8).Select(i => $"e2-p{i}"), System.Xml.Linq.XElement.Parse(keys).Elements("key").Select(k => (string)k.Element("kid")));
                // Expected values: first username, device type, then line kids, or the
                // Programmable Keys header for a device without lines.
                var expected = new Dictionary<string, string[]>
                {
                    { "ENA2200", new[] { "012010", "ENA2200", "ch1", "ch2" } }, { "EAPII-1", new[] { "011010", "EAPII-1", "Programmable Keys" } },
                    { "TKIS-2", new[] { "015020", "TKIS-2", "amp", "ln_out", "mic" } }, { "IP Speaker", new[] { "015010", "IP-SPEAKER", "amp" } }
                };
                foreach (var device in devices.Where(d => d.ConfigData?["endpoint"] != null))
                {
                    // The first element is the id the device takes, and it grows as devices of one
                    // type are added. TKIS-2 therefore gets 2 after IP Speaker takes 1, matching
                    // 015020 and 015010.
                    var id = (int)zap.GetDeviceId(device.DeviceTypeId, "01", device.Name)[0];
                    var config = PACommon.CommonFunctions.InsertConfigItem(device.ConfigData.InnerXml, "audio", "<mode>Voice</mode>");
                    // Item1 is the formatted XML and Item2 the endpoint's username, which the
                    // AddEndpointData and GetEndpoint calls below take.
                    var formatted = PACommon.CommonFunctions.FormatEndpointConfigString(new StringReader(PACommon.CommonFunctions.PrettyPrintXmlString(config)), id, 1, 0, true, false, false, 0);
                    // The MIB-2 system name, the device name followed by A and the id, is also
                    // what the endpoint shows as its header.
                    var xml = PACommon.CommonFunctions.InsertConfigItem(formatted.Item1, "snmp_settings", PACommon.CommonFunctions.GetMib2Config($"{device.Name} A{id}", "", ""));
                    var endpoint = Assert.IsType<EndpointItem>(zap.AddEndpointData(xml, system, formatted.Item2));
                    var directory = PACommon.CommonFunctions.FormatEndpointConfigString(new StringReader(PACommon.CommonFunctions.PrettyPrintXmlString(device.DirectoryData.InnerXml)), id, 1, true, false).Item1;
                    // The device's directory entries and its membership in allEndpoints are
                    // written in one REPLACE_CONFIG under /domain/config.
                    Assert.True((bool)zap.EditData("/domain/config", ZapOperation.REPLACE_CONFIG, $"<config>{directory}<groups><group><username>allEndpoints</username><line>{formatted.Item2}</line></group></groups></config>"));
                    var comment = PACommon.CommonFunctions.FormatEndpointConfigString(new StringReader(PACommon.CommonFunctions.PrettyPrintXmlString(device.CommentData.InnerXml)), id, 1, true).Item1;
                    Assert.True((bool)zap.EditData("/comments", ZapOperation.Create, comment));

                    endpoint = Assert.IsType<EndpointItem>(zap.GetEndpoint(system, formatted.Item2));
                    // Line kids are read from the dynamic DeviceProperties through its dictionary
                    // view.
                    var shown = new[] { endpoint.UserName, endpoint.DeviceType }.Concat(endpoint.Lines.Any() ? endpoint.Lines.Select(l => (string)((IDictionary<string, object>)l.DeviceProperties)["kid"]) : endpoint.Items.Where(i => i.Header == "Programmable Keys").Select(i => i.Header));
                    Assert.Equal(expected[device.Name], shown);
                    Assert.Equal($"{device.Name} A{id}", endpoint.Header);
                    // Its Ethernet ports, firewall filters and power sources (from the profiles), the panel's LEDs and the kit's microphone AGC: the nodes their editors open from.
                    var nodes = endpoint.Descendants().ToList();
                    // Each added endpoint must have exactly one Ethernet port, one firewall filter
                    // and one power source node, at these paths under its own.
                    Assert.Equal(new[] { "/os_ip/eth_switch/port", "/os_ip/firewall/filter", "/power_sources/power_source" }.Select(p => endpoint.XPath + p),
                        new NodeItem[] { nodes.OfType<EthPortItem>().Single(), nodes.OfType<FirewallFilterItem>().Single(), nodes.OfType<PowerSourceItem>().Single() }.Select(n => n.XPath));
                    Assert.Equal(device.Name == "EAPII-1", nodes.OfType<LedItem>().Any());
                    Assert.Equal(device.Name == "TKIS-2" ? "disabled" : null, nodes.OfType<AgcItem>().SingleOrDefault()?.Mode);
                }
                // An amplifier added as a backup takes the primaries' outputs as its active amplifiers; a primary leaves the element out.
                var ena = devices.Single(d => d.Name == "ENA2200");
                // The same ENA2200 data formatted with id 3; only the backup flag changes between
                // the two calls.
                System.Func<bool, System.Xml.Linq.XElement> amplifier = backup => System.Xml.Linq.XElement.Parse(PACommon.CommonFunctions.FormatEndpointConfigString(
                    new StringReader(PACommon.CommonFunctions.PrettyPrintXmlString(ena.ConfigData.InnerXml)), 3, 1, 0, true, backup, false, 0).Item1).Element("config");
                // A backup lists six active_amp entries.
                Assert.Equal(6, amplifier(true).Element("backup_amplifier").Elements("active_amp").Count());
                Assert.Null(amplifier(false).Element("backup_amplifier"));
                var added = ((NodeList)zap.GetNodeList())[0].Items.OfType<EndpointItem>().Where(e => e.DeviceType != "ESC1").ToList();
                Assert.Equal(new[] { "EAPII-1 A1", "ENA2200 A1", "IP Speaker A1", "TKIS-2 A2" }, added.Select(e => e.Header));
                Assert.Equal("ENA2", added[1].EndpointType); // as the duplicate of an amplifier reads it
                Assert.Contains(new KeyValuePair<string, string>("012013", "ENA2200 A1, ch1"), zap.GetFaultIndicationOutputLines());
                // Every added endpoint's username must be among the allEndpoints lines.
                Assert.Subset(new HashSet<string>(zap.GetLeafListData("/domain/config/groups/group[username='allEndpoints']/line")), new HashSet<string>(added.Select(e => e.UserName)));
                // A backup amplifier is told from a primary by its filled backup_amplifier element.
                var backupAmplifier = PACommon.CommonFunctions.FormatEndpointConfigString(new StringReader(PACommon.CommonFunctions.PrettyPrintXmlString(ena.ConfigData.InnerXml)), 2, 1, 0, true, true, false, 0);
                // Formatted with id 2 and the backup flag, this second ENA2200 reads as a backup
                // amplifier. The third entries of GetAmplifiersList(1) are false for the first
                // amplifier and true for this one.
                Assert.True(Assert.IsType<EndpointItem>(zap.AddEndpointData(backupAmplifier.Item1, system, backupAmplifier.Item2)).IsBackupAmplifier);
                Assert.Equal(new[] { false, true }, zap.GetAmplifiersList(1).Select(a => a.Item3));
                // The B partner of an A/B pair names its primary in the ab_inherit that InsertABendpointData puts in its endpoint element.
                var partner = PACommon.CommonFunctions.FormatEndpointConfigString(new StringReader(PACommon.CommonFunctions.PrettyPrintXmlString(ena.ConfigData.InnerXml.Replace("</endpoint>", "<ab_inherit>012{%device_id:00}0</ab_inherit></endpoint>"))), 1, 2, 1, true, false, false, 0);
                var b = Assert.IsType<EndpointItem>(zap.AddEndpointData(partner.Item1, system, partner.Item2));
                // The partner names ENA2200 A1 as its primary, and both the partner and the
                // primary report IsPaired.
                Assert.Equal(new object[] { "022010", "ENA2200 A1", true, true }, new object[] { b.UserName, b.InheritFrom, b.IsPaired, ((EndpointItem)zap.GetEndpoint(system, "012010")).IsPaired });
            }
        }

        [Fact]
        public void SyncToController_SendsTheConfiguration_AndSyncFromController_MergesBackWhatTheControllerHolds()
        {
            using (var controller = new ControllerStandIn())
            using (var zap = NewProject())
            {
                zap.Port = controller.Port;
                Assert.True(zap.SyncToController("A", "admin:pw", out var err), err);
                Assert.Contains("<display>ESC1 A</display>", controller.Held["/domain"]);
                Assert.Contains("<username>013010</username>", controller.Held["/config_endpoints"]);
                Assert.Contains("127.0.0.1/24", controller.Held["/config"]);

                // Both sides change before pulling back: the controller's copy renames Zone 1 to
                // Bridge, and locally the 9002 entry is deleted. The merged result holds Bridge
                // and Zone 2, so the controller's data wins over the local deletion.
                controller.Held["/domain"] = controller.Held["/domain"].Replace("Zone 1", "Bridge");
                zap.EditData("/domain/config/directory/dir[username='9002']", ZapOperation.Delete, null);
                Assert.True(zap.SyncFromController(out err), err);
                Assert.Equal(new object[] { "Bridge", "Zone 2" }, zap.GetData("/domain/config/directory/dir[feature='group']/display"));
                // The domain address is read back from the merged data.
                Assert.Equal("127.0.0.1", zap.GetDomainIpAddress(null, out var address) ? address : null);
                // After the merge, the __SSC endpoint carries A's username.
                Assert.Equal("013010", zap.GetData("/config_endpoints/endpoints/endpoint[username='__SSC']/config/username")[0]);
            }
        }

        [Fact]
        public void ASilentController_GivesTheTimeoutError()
        {
            using (var controller = new ControllerStandIn { Silent = true })
            using (var zap = NewProject())
            {
                zap.Port = controller.Port;
                // A timeout of 300 keeps the test short. Both directions then fail with the same
                // timeout message.
                zap.Timeout = 300;
                Assert.False(zap.SyncToController("A", null, out var err));
                Assert.Equal("Error: timeout", err);
                Assert.False(zap.SyncFromController(out err));
                Assert.Equal("Error: timeout", err);
                // With nothing answering, no connected addresses are counted.
                Assert.Equal(0, zap.GetAndMergeConnectedIPs("127.0.0.1"));
            }
        }
    }
}
