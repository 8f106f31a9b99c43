/*
 * Copies an output action to the clipboard under the custom "output_action" format. The stored
 * text is the action's own clipboard string, a '|', then "idleMode;delay;failMode" taken from the
 * selected node. GPO nodes supply these values through typed properties; other nodes read them
 * from their dynamic DeviceProperties.
 */
using Gurock.SmartInspect;
using PAConfigData.Actions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace PAConfig.Helpers
{
    public static class CopyPasteHelper
    {
        public static void CopyOutputAction(OutputAction action, PAConfigModel.Models.NodeItem selectedNode)
        {
            // Clearing first means no other clipboard formats from an earlier copy remain next to
            // the new data.
            Clipboard.Clear();

            string data = string.Empty;
            string idleMode = "normal_open";
            uint delay = 0;
            string failMode = "";

            if (selectedNode is PAConfigModel.Models.GpoItem)
            {
                var gpo = selectedNode as PAConfigModel.Models.GpoItem;
                idleMode = gpo.IdleMode;
                delay = gpo.GpoDelay;
                failMode = gpo.FailMode;
            }
            else
            {
                // DeviceProperties is cast to a dictionary so the code can test whether a key
                // exists before reading the dynamic member. Missing keys keep the defaults.
                if (((IDictionary<string, object>)selectedNode.DeviceProperties).ContainsKey("idle_mode"))
                    idleMode = selectedNode.DeviceProperties.idle_mode;

                if (((IDictionary<string, object>)selectedNode.DeviceProperties).ContainsKey("delay"))
                    delay = (uint)selectedNode.DeviceProperties.delay;

                if (((IDictionary<string, object>)selectedNode.DeviceProperties).ContainsKey("fail_mode"))
                    failMode = selectedNode.DeviceProperties.fail_mode;
            }

            // A node with no matching keys gives "normal_open;0;", with an empty fail mode after
            // the last separator.
            data = string.Format("{0};{1};{2}", idleMode, delay, failMode);

            string output = action.CopyToClipboardData() + '|' + data;

            Clipboard.SetData("output_action", output);
            SiAuto.Main.LogVerbose("Copied Output Action to Clipboard");
        }
    }
}
