/*
 * Builds model items directly, without a device, and checks the behavior they are expected to
 * show: the XML configuration strings they produce, their validation, the values they read from
 * stored leaves in DeviceProperties, and how edits begin, cancel and end. Most tests parse a
 * produced string with XElement.Parse and read single elements from it. The one messaging test
 * shares the static Messenger.Default with every other test, so it registers under a fresh Guid
 * token and unregisters in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using GalaSoft.MvvmLight.Messaging;
using PAConfigData.Enums;
using PAConfigModel.Helpers;
using PAConfigModel.Models;
using Xunit;

namespace PAConfig.Tests.Models
{
    /// <summary>
    /// The settings that tree nodes and editor entries carry: their configuration strings,
    /// validation, and the values they start from.
    /// </summary>
    public class NodeItemSettingsTests
    {
        [Fact]
        public void GpiGpoAndActiveAmp_ConfigStrings_AndThresholdOrder()
        {
            // The three low thresholds rise as 0.2, 0.9, 1.2, and AreLowValuesValid is expected to
            // accept this order. Setting LowOpen to 1.3 later puts it above LowNotConnected (1.2),
            // which must fail.
            var gpi = new GpiItem(null, "GPI 1", "/config/gpis/gpi[kid='gpi1']") { Monitored = true, LowClosed = 0.2, LowOpen = 0.9, LowNotConnected = 1.2 };
            Assert.True(gpi.AreLowValuesValid());
            // The thresholds XPath is expected to be the item's own path with "/thresholds"
            // appended.
            Assert.Equal("/config/gpis/gpi[kid='gpi1']/thresholds", gpi.GetThresholdsXpath());
            Assert.Equal("0.9", (string)XElement.Parse(gpi.GetThresholdsConfigString()).Element("limit_low_open"));
            Assert.Equal("true", (string)XElement.Parse(gpi.GetConfigString()).Element("monitored"));
            gpi.LowOpen = 1.3;
            Assert.False(gpi.AreLowValuesValid());

            // FailMode is an empty string, and the test expects the fail_mode element to be left
            // out of the config string rather than written empty. GpoDelay 500 must appear as the
            // text "500".
            var gpo = new GpoItem(null, "GPO 1", "/config/gpos/gpo[kid='gpo1']") { Kid = "gpo1", IdleMode = "normal_open", FailMode = "", GpoDelay = 500 };
            var element = XElement.Parse(gpo.GetConfigString());
            Assert.Equal("500", (string)element.Element("delay"));
            Assert.Null(element.Element("fail_mode"));
            // A clone is expected to compare equal to its source.
            Assert.True(gpo.Equals((GpoItem)gpo.Clone()));

            // The display text holds a bare "&". XElement.Parse would throw on that unless the
            // config string escapes it, so the round trip checks the escaping.
            var amp = new ActiveAmp("/config/gpos/gpo[kid='gpo1']/active_amp") { Kid = "gpo1", Username = "01200010", Display = "Deck 1 & 2" };
            Assert.Equal("Deck 1 & 2", (string)XElement.Parse(amp.GetConfigString()).Element("display"));
        }

        [Fact]
        public void Nodes_StartFromTheirStoredLeaves()
        {
            // Leaves are written straight into DeviceProperties as a dictionary, and the typed
            // properties are expected to read from it. Gain is stored as the long -16 and read
            // back as the int -16, and the key that was never set gives null for PilotToneSensing.
            var line = new LineInItem(null, "Line 1", "/config/lines/line[kid='ln1']");
            ((IDictionary<string, object>)line.DeviceProperties)["kid"] = "ln1";
            ((IDictionary<string, object>)line.DeviceProperties)["gain"] = -16L;
            ((IDictionary<string, object>)line.DeviceProperties)["ph_mic_enable"] = true;

            Assert.Equal("ln1", line.LineInKid);
            Assert.Equal(-16, line.Gain);
            Assert.True(line.PhantomMic);
            Assert.Null(line.PilotToneSensing);

            // The id is stored as the long 1 and must serialize as "1". The display element takes
            // the node name "AlphaCom", while FullDeviceName stays "SIP Trunk" whatever the name.
            // No ab_system element is expected when no A/B system is set.
            var trunk = new SipTrunkItem(null, "AlphaCom", "/domain/config/sip_trunks/sip_trunk[id='1']", null);
            ((IDictionary<string, object>)trunk.DeviceProperties)["id"] = 1L;
            ((IDictionary<string, object>)trunk.DeviceProperties)["host"] = "pbx.local";
            var config = XElement.Parse(trunk.GetConfigString());
            Assert.Equal("1", (string)config.Element("id"));
            Assert.Equal("AlphaCom", (string)config.Element("display"));
            Assert.Null(config.Element("ab_system"));
            Assert.Equal("SIP Trunk", trunk.FullDeviceName);
        }

        [Fact]
        public void Snmp_AccessLevelText_AndPortChangeWithinAnEdit()
        {
            // SnmpWrite must map to the access text "rw". Between BeginEdit and CancelEdit, the
            // port change raises PortNumberChanged, and cancelling must restore both Port 161 and
            // the LET Fault trap to false.
            var snmp = new SnmpAcItem(null, "SNMP", "/config/snmp_settings") { AccessLevel = SnmpAccessLevel.SnmpWrite, Port = 161 };
            Assert.Equal("rw", snmp.AcLevelString);
            snmp.BeginEdit();
            snmp.Port = 1161;
            snmp.SnmpTrapLETFault = true;
            Assert.True(snmp.PortNumberChanged);
            snmp.CancelEdit();
            Assert.Equal((ushort?)161, snmp.Port);
            Assert.False(snmp.GetAllTraps()["LET Fault"]);
        }

        [Fact]
        public void Iface_StaticAddressMustBeInTheControllersNetwork()
        {
            var iface = new Iface { IfaceName = "eth0", ValidateAddress = "192.0.2.1/24", IpAddress = "192.0.2.20/24" };
            Assert.Null(iface[nameof(Iface.IpAddress)]);

            iface.IpAddress = "198.51.100.20/24";
            Assert.NotNull(iface[nameof(Iface.IpAddress)]);
            iface.IpAddress = "192.0.2.20";
            Assert.NotNull(iface[nameof(Iface.IpAddress)]);
            iface.UseDhcp = true;
            Assert.Null(iface[nameof(Iface.IpAddress)]);
        }

        [Fact]
        public void AProgramOnASystemBInputLine_GetsItsDirectoryEntryOnlyWhenTheInputAudioIsSentTwice()
        {
            // A fresh Guid token keeps messages from other tests out of the sent list.
            var reportId = Guid.NewGuid();
            var sent = new List<PropertyChangeMessage>();
            var listener = new object();
            Messenger.Default.Register<PropertyChangeMessage>(listener, reportId, sent.Add);
            try
            {
                foreach (var sentTwice in new[] { false, true })
                {
                    // The same endpoint on system B is built twice, with AbSyncInputAudio false
                    // and then true. Adding a program should produce a directory message only in
                    // the second case.
                    var endpoint = new EndpointItem(null, "Kit B", "/config_endpoints/endpoints/endpoint[username='013010']/config", "") { AbSystem = "B", AbSyncInputAudio = sentTwice };
                    var line = NodeItem.CreateNodeItem(endpoint, "Line 1", endpoint.XPath + "/audio_lines/line[kid='ln1']");
                    // The line reports on the test's token, so its messages reach this
                    // registration.
                    line.ReportId = reportId;
                    // The list is cleared after the line is built, so only messages caused by the
                    // Add are counted.
                    sent.Clear();
                    line.AudioPrograms.Add(new PaProgram("Music", 1, 1));
                    Assert.Equal(sentTwice, sent.Any(m => m.MessageData.Key.StartsWith("domain/config/directory/dir")));
                }
            }
            finally
            {
                Messenger.Default.Unregister(listener);
            }
        }

        [Fact]
        public void EditedEntries_CancelRestores_EndReportsTheCommit()
        {
            // Sequence number 2 gives the user name "sequence_2".
            var program = new AudioSource { UserName = "9501", DisplayName = "Music" };
            var sequence = new ProgramSequence("Day", 2) { AudioPrograms = new ObservableCollection<AudioSource> { program } };
            Assert.Equal("sequence_2", sequence.SequenceUserName);
            sequence.BeginEdit();
            sequence.DisplayName = "Night";
            sequence.AudioPrograms.Clear();
            // CancelEdit must restore both the display name and the cleared collection, which must
            // hold the same program instance again.
            sequence.CancelEdit();
            Assert.Equal("Day", sequence.DisplayName);
            Assert.Equal(new[] { program }, sequence.AudioPrograms);

            // EndEdit is expected to raise PropertyChanged last with the class name
            // "FirewallFilter".
            var filter = new FirewallFilter { Name = "web", Port = "80" };
            var reported = new List<string>();
            filter.PropertyChanged += (s, e) => reported.Add(e.PropertyName);
            filter.BeginEdit();
            filter.Port = "8080";
            Assert.True(filter.IsChanged);
            filter.EndEdit();
            Assert.Equal("FirewallFilter", reported[reported.Count - 1]);
            // Assert.Contains uses Equals, so a filter with the same Name counts as equal here
            // even though its Port differs.
            Assert.Contains(new FirewallFilter { Name = "web" }, new[] { filter });
        }
    }
}
