using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using PAConfigData.Actions;
using PAConfigModel.Models;
using Xunit;

namespace PAConfig.Tests.ViewModels
{
    /// <summary>
    /// The GPI and GPO editors' Finish ends in the edited node's action list (InputActions or
    /// OutputActions, replaced by the new action); the node hands the action on to
    /// ComponentViewModel on "newAction" / "newOutputAction" as the KeyValuePair it registers for.
    /// The editors' view models themselves can't load under Mono (CollectionViewSource fields).
    /// </summary>
    public class GpiGpoEditorFinishTests
    {
        [Fact]
        public void FinishedActionsReachComponentViewModelsTokensWithTheNodePath()
        {
            const string config = "/config_endpoints/endpoints/endpoint[username='013010']/config";
            var gpi = new GpiItem(null, "GPI 1", config + "/gpis/gpi[kid='gpi1']");
            var gpiAction = NodeItem.CreateNodeItem(gpi, "On Action", gpi.XPath + "/action");
            var gpo = new GpoItem(null, "GPO 1", config + "/gpos/gpo[kid='gpo1']");
            // As loaded from the database: each node already holds an action.
            gpiAction.InputActions.Add(new InputAction { Name = "Lamp Test", SetupAction = "lamp_test", Activation = "start" });
            gpo.OutputActions.Add(new OutputAction { Name = "Call Indication", CallState = "active" });
            // ComponentViewModel turns the handlers on for every node of a loaded tree.
            gpiAction.SetEventHandler(true);
            gpo.SetEventHandler(true);
            var inputs = new List<KeyValuePair<string, object>>();
            var outputs = new List<KeyValuePair<string, object>>();
            var listener = new object();
            Messenger.Default.Register<KeyValuePair<string, object>>(listener, "newAction", inputs.Add);
            Messenger.Default.Register<KeyValuePair<string, object>>(listener, "newOutputAction", outputs.Add);
            try
            {
                var input = new InputAction { Name = "Group Cancel", SetupAction = "group_cancel", Activation = "start" };
                gpiAction.InputActions.Clear();
                gpiAction.InputActions.Add(input);
                var output = new OutputAction { Name = "Fault Indication", SubscriptionPath = "/domain/state/alerts/alert", IdleState = "normal_open", GpoDelay = 3 };
                gpo.OutputActions.Clear();
                gpo.OutputActions.Add(output);

                var sentInput = Assert.Single(inputs);
                Assert.Equal(gpiAction.XPath, sentInput.Key);
                Assert.Same(input, sentInput.Value);
                Assert.Equal("Group Cancel", input.UserComment);
                var sentOutput = Assert.Single(outputs);
                Assert.Equal(gpo.XPath, sentOutput.Key);
                Assert.Same(output, sentOutput.Value);
                Assert.Equal(3u, gpo.GpoDelay);
                Assert.Equal("normal_open", gpo.IdleMode);
            }
            finally
            {
                Messenger.Default.Unregister(listener);
            }
        }
    }
}
