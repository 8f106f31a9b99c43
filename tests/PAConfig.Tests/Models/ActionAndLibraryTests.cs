using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PAConfigData.Actions;
using PAConfigData.Component;
using PAConfigData.Providers;
using Xunit;

namespace PAConfig.Tests.Models
{
    /// <summary>
    /// Input and output actions as the configuration holds them, and the component library
    /// the editors take them from.
    /// </summary>
    public class ActionAndLibraryTests
    {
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

            var press = XElement.Parse(action.GetConfigString("press_action"));
            var keyed = XElement.Parse(action.GetConfigString("action", "3"));

            var setup = Assert.Single(press.Elements());
            Assert.Equal("group_setup", setup.Name.LocalName);
            Assert.Equal(new[] { "activation", "priority", "use_ptt", "zones", "zones" }, setup.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("true", (string)setup.Element("use_ptt"));
            Assert.Equal("3", (string)keyed.Element("kid"));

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
            Assert.Equal("off", (string)function.Element("state_alarm_tone"));
            Assert.Null(function.Element("low_priority"));

            var parts = action.CopyToClipboardData().Split(';');
            Assert.Equal(new[] { action.GetConfigString(), "Fault Indication", "hall" }, parts);
            Assert.Equal(action.GetConfigString(), OutputAction.FromConfig(function).GetConfigString());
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
            Assert.Contains(inputs, a => a.SetupAction == "group_cancel" && !a.ActionHasActivation());

            Assert.Contains(library.GetOutputActions(), a => a.Name == "Fault Indication" && a.SubscriptionPath != null);
            Assert.Contains(library.GetDevices(), d => d.Name == "alphacom" && d.CommentData != null);
            Assert.Contains("alarm1", library.GetAlarmsList());
            Assert.Empty(new ComponentsProvider<PaComponent>(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).GetInputActions());
        }
    }
}
