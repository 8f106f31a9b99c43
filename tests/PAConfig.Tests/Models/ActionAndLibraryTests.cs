/*
 * Tests how input and output actions are written to XML and read back, and how the component
 * library is read from the Templates/Components folder beside the test binaries. Most tests build
 * or load an action, render it with GetConfigString, parse the text with XElement and check
 * element names and values. They then read the action back through FromConfig or a ZapRepository
 * and compare it with the original. The stored-actions test writes a small database file into a
 * new temp folder, edits it through ZapRepository, and reads the actions back from the rebuilt
 * endpoint. No state is shared between tests, because Library builds a new provider on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PAConfigData;
using PAConfigData.Actions;
using PAConfigData.Component;
using PAConfigData.Enums;
using PAConfigData.Providers;
using PAConfigModel.Models;
using Xunit;

namespace PAConfig.Tests.Models
{
    /// <summary>
    /// Input and output actions as the configuration holds them, and the component library
    /// the editors take them from.
    /// </summary>
    public class ActionAndLibraryTests
    {
        /// <summary>
        /// Builds a new provider on each call, rooted at Templates/Components under the test
        /// assembly's base directory. The shipped component files must therefore be in the output
        /// folder for the library tests to find anything.
        /// </summary>
        private static ComponentsProvider<PaComponent> Library() =>
            new ComponentsProvider<PaComponent>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "Components"));

        [Fact]
        public void InputAction_ConfigString_IsTheSetupElementInTheInputsActionElement_AndReadsBack()
        {
            var action = new InputAction
            {
                SetupAction = "group_setup", Activation = "start", Priority = 50, UsePtt = true,
                Zones = new List<string> { "9001", "9002" }, DisableStepRollover = false, Chime = null
            };

            // Without a key, the outer element takes the name passed in and holds one child named
            // after SetupAction. The keyed form, with key 3, is expected to add a kid element
            // carrying that key.
            var press = XElement.Parse(action.GetConfigString("press_action"));
            var keyed = XElement.Parse(action.GetConfigString("action", "3"));

            var setup = Assert.Single(press.Elements());
            Assert.Equal("group_setup", setup.Name.LocalName);
            // The child order is fixed: activation, priority, use_ptt, then one zones element per
            // list entry (two here, for 9001 and 9002). The false DisableStepRollover and the null
            // Chime add no elements.
            Assert.Equal(new[] { "activation", "priority", "use_ptt", "zones", "zones" }, setup.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("true", (string)setup.Element("use_ptt"));
            Assert.Equal("3", (string)keyed.Element("kid"));

            // FromConfig takes the setup element itself, not its wrapper. Comparing the
            // no-argument config strings checks the whole round trip, including that the null
            // chime stays null.
            var back = InputAction.FromConfig(setup);
            Assert.Equal(50, back.Priority);
            Assert.Equal(action.Zones, back.Zones);
            Assert.Null(back.Chime);
            Assert.Equal(action.GetConfigString(), back.GetConfigString());
        }

        [Fact]
        public void InputAction_Clone_HasItsOwnLists()
        {
            var action = new InputAction { SetupAction = "group_cancel", Sources = new List<string> { "0110010" } };
            var clone = (InputAction)action.Clone();

            // The original must keep its single entry after the clone's Sources grows, so Clone
            // has to give the clone a separate list.
            clone.Sources.Add("_local");

            Assert.Single(action.Sources);
        }

        [Fact]
        public void OutputAction_ConfigString_IsTheGpoFunction_AndTheClipboardFormIsWhatPasteSplits()
        {
            var action = new OutputAction
            {
                Name = "Fault Indication", UserComment = "hall", SubscriptionPath = "/domain/state/alerts/alert",
                FilterExpression = "(level == 'crit')", StateAlarmTone = false
            };

            var function = XElement.Parse(action.GetConfigString());
            Assert.Equal("gpo_function", function.Name.LocalName);
            Assert.Equal("(level == 'crit')", (string)function.Element("filter"));
            // A false StateAlarmTone is written as the text off. An unset LowPriority leaves the
            // low_priority element out entirely.
            Assert.Equal("off", (string)function.Element("state_alarm_tone"));
            Assert.Null(function.Element("low_priority"));

            // The clipboard text is the gpo_function XML, the name and the user comment joined by
            // semicolons. The split yields exactly three parts only while none of them contains a
            // semicolon.
            var parts = action.CopyToClipboardData().Split(';');
            Assert.Equal(new[] { action.GetConfigString(), "Fault Indication", "hall" }, parts);
            Assert.Equal(action.GetConfigString(), OutputAction.FromConfig(function).GetConfigString());
        }

        [Fact]
        public void InputAction_WritesTheChosenSourceAsTheIdItsNumberNames_AndAProgramStepsSourcesOnce()
        {
            var library = Library().GetInputActions();
            // Cloned so that the SourceId and SequenceSources edits below leave the entries in the
            // library list unchanged.
            var alarm = (InputAction)library.Single(a => a.Name == "Alarm").Clone();
            var speech = (InputAction)library.Single(a => a.Name == "Live Speech").Clone();
            var step = (InputAction)library.Single(a => a.Name == "Advanced Program Control").Clone();

            alarm.SourceId = "96001";
            speech.SourceId = "0110010";
            step.SequenceSources = new List<string> { "95001", "95002" };

            var setup = XElement.Parse(alarm.GetConfigString());
            // For the Alarm action, SourceId is written as an alarm element and no line element
            // appears. Reading it back exposes the same value as AlarmId.
            Assert.Equal("96001", (string)setup.Element("alarm"));
            Assert.Null(setup.Element("line"));
            Assert.Equal("96001", InputAction.FromConfig(setup).AlarmId);
            // For Live Speech, the same SourceId property is written as a line element instead.
            Assert.Equal("0110010", (string)XElement.Parse(speech.GetConfigString()).Element("line"));
            // Saved, read back and saved again, as reopening and finishing does.
            var reopened = InputAction.FromConfig(XElement.Parse(step.GetConfigString()));
            // Two sources go in and exactly two come out after the save, read and save cycle. The
            // second save must not repeat the sources the read brought back.
            Assert.Equal(new[] { "95001", "95002" }, XElement.Parse(reopened.GetConfigString()).Elements("sources").Select(e => e.Value));
        }

        [Fact]
        public void StoredActions_ReadBackAsTheReceiversWroteThem()
        {
            // XPath of the one endpoint the seeded database holds; every edit path below is built
            // on it.
            const string endpoint = "/config_endpoints/endpoints/endpoint[username='013010']";
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // The seed holds key p1, gpos gpo1 and gpo2, a VAD block with no actions, and an empty
            // comments element. These give the edits below existing nodes to land on.
            File.WriteAllText(Path.Combine(folder, "config.data.zdb"), "<data><config_endpoints><endpoints><endpoint><username>013010</username><config><keys><key><kid>p1</kid></key></keys>" +
                "<gpos><gpo><kid>gpo1</kid></gpo><gpo><kid>gpo2</kid></gpo></gpos>" + new VadItem(null) { VadEnabled = true }.GetConfigString() + "</config></endpoint></endpoints></config_endpoints><comments/></data>");
            using (var zap = new ZapRepository("zap_adaptor.lua"))
            {
                zap.SetDataBasePath(folder, "config.data.zdb");
                Assert.NotNull(zap.LoadLocalDataBase());
                // As OnReceiveActionData writes them: a key's press action, a VAD's keyed action.
                var press = endpoint + "/config/keys/key[kid='p1']/press_action";
                // Only Timeout is set to 30, not UseTimeout. The read back below still expects
                // UseTimeout to be true, from the stored timeout alone.
                zap.EditData(press, ZapOperation.Put, new InputAction { SetupAction = "lamp_test", Activation = "start", Timeout = 30 }.GetConfigString("press_action"));
                var vad = endpoint + "/config/voice_activity_detection/action[kid=2]";
                // Key 2 selects the VAD's keyed action. OnCallEvent off is stored as an on_event
                // element, which the GetData check reads directly.
                zap.EditData(vad, ZapOperation.Put, new InputAction { SetupAction = "group_setup", Activation = "stop", OnCallEvent = "off" }.GetConfigString("action", "2"));
                // As OnReceiveOutputActionData writes them: the gpo_function and its comment.
                var fault = new OutputAction { Name = "Fault Indication", UserComment = "hall", SubscriptionPath = "/domain/state/alerts/alert", FilterExpression = "" };
                zap.EditData(endpoint + "/config/gpos/gpo[kid='gpo1']/gpo_function", ZapOperation.Add, fault.GetConfigString());
                // The comment path quotes the gpo key with double quotes. Its text is name;user
                // comment, the same layout CopyToClipboardData produces.
                zap.EditData(endpoint + "/comments", ZapOperation.run, "<comments><comment><path>/config/gpos/gpo[kid=\"gpo1\"]/gpo_function</path><text>Fault Indication;hall</text></comment></comments>");
                // No comment is written for gpo2. Its LowPriority of 50 is what the read back
                // turns into UsePriority.
                zap.EditData(endpoint + "/config/gpos/gpo[kid='gpo2']/gpo_function", ZapOperation.Add, new OutputAction { Name = "Volume Override", LowPriority = 50 }.GetConfigString());

                var timed = (InputAction)zap.GetInputAction(press);
                Assert.True(timed.UseTimeout);
                Assert.Equal(30L, timed.Timeout);
                Assert.Equal("off", zap.GetData(vad + "/on_event")[0]);
                Assert.Equal("off", ((InputAction)zap.GetInputAction(vad)).OnCallEvent);
                // The endpoint rebuilt from the database lists the gpos under the Control Outputs
                // node, in the order gpo1, gpo2.
                var gpos = ((EndpointItem)zap.GetEndpoint(null, "013010")).Items.Single(i => i.Header == "Control Outputs").Items;
                var named = Assert.Single(gpos[0].OutputActions);
                Assert.Equal(new[] { "Fault Indication", "hall" }, new[] { named.Name, named.UserComment });
                Assert.True(Assert.Single(gpos[1].OutputActions).UsePriority);
            }
        }

        [Fact]
        public void Library_ReadsTheShippedComponents_NamedByTheirFiles()
        {
            var library = Library();

            var inputs = library.GetInputActions();
            var speech = inputs.Single(a => a.Name == "Live Speech");
            Assert.Equal("group_setup", speech.SetupAction);
            Assert.True(speech.ActionHasActivation());
            Assert.NotNull(speech.Zones);
            Assert.False(string.IsNullOrEmpty(speech.Description));
            // At least one group_cancel entry must report no activation, the counterpart of Live
            // Speech above.
            Assert.Contains(inputs, a => a.SetupAction == "group_cancel" && !a.ActionHasActivation());

            Assert.Contains(library.GetOutputActions(), a => a.Name == "Fault Indication" && a.SubscriptionPath != null);
            // The alphacom device must have comment data, the sip_trunk device type, and a
            // sip_trunk config block with an id.
            Assert.Contains(library.GetDevices(), d => d.Name == "alphacom" && d.CommentData != null && d.DeviceTypeId == "sip_trunk" && d.ConfigData?["sip_trunk"]?["id"] != null); // what the trunk drop and its editor read
            var sipDevice = library.GetDevices().Single(d => d.Name == "SIP Device"); // what the SIP device editor's Finish and the trunk's handler read
            // The comment path is a format string with {0} in place of the username. Filling in
            // 7001 must give the path of that directory entry.
            Assert.Equal("/domain/config/directory/dir[username=\"7001\"]", string.Format(sipDevice.CommentData.SelectSingleNode("//path").InnerText, "7001"));
            Assert.NotNull(sipDevice.DirectoryData.SelectSingleNode("//dir/trunk_id"));
            Assert.Contains("alarm1", library.GetAlarmsList());
            // A folder that does not exist yields an empty list rather than an exception.
            Assert.Empty(new ComponentsProvider<PaComponent>(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).GetInputActions());
        }
    }
}
