/*
 * Answers lookup requests about directory numbers, filename indexes, alarms, audio programs,
 * message filenames and username-matched node items. Most data comes from the _zap object. The
 * OnReceive methods send their reply, or a fixed fallback, over the default MVVM Light Messenger
 * under a token specific to the request. The two Find methods walk the Nodes tree at fixed depths
 * and choose which depth and item type to search from the digit pattern of the username. Usernames
 * are embedded in XPath queries only through ToXPathLiteral.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Gurock.SmartInspect;
using PAConfigData;
using PAConfigModel.Models;
using PAConfigData.Alarms;
using PAConfigData.Programs;
using PAConfigData.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel
    {
        /// <summary>
        /// Returns a lazy query over Nodes. The Count() that chooses the branch runs now, but the
        /// returned sequence is only enumerated by the caller.
        /// </summary>
        private IEnumerable<NodeItem> FindNotGroupedNodeItemLines(string username)
        {
            // The third character being 1 (for example "12105") means matching endpoints are
            // searched one level under each root, by the "username" key of their dynamic
            // DeviceProperties.
            if (Regex.Match(username, "^\\d{2}1\\d{2,}$").Success)
                return Nodes
                    .SelectMany(root => root.Items)
                    .Where(endpoint => ((IDictionary<string, object>) endpoint.DeviceProperties).ContainsKey("username") && endpoint.DeviceProperties.username == username);
            // Searches line items three levels down first. Only when none match does it fall back
            // by pattern. Exactly six characters with "31" in positions three and four (for
            // example "123145") searches AgaLineItem four levels down. Anything else, for example
            // "12345", searches SipDeviceItem three levels down.
            return Nodes.SelectMany(root => root.Items).
                SelectMany(endpoint => endpoint.Items)
                .SelectMany(configItem => configItem.Items)
                .Where(lineItem => ((IDictionary<string, object>) lineItem.DeviceProperties).ContainsKey("username") && lineItem.DeviceProperties.username == username)
                .Count() == 0
                ? Regex.Match(username, "^\\d{2}31\\d{2}$").Success
                    ? Nodes
                    .SelectMany(root => root.Items)
                    .SelectMany(endpoint => endpoint.Items)
                    .SelectMany(configItem => configItem.Items)
                    .SelectMany(agaLineContainer => agaLineContainer.Items)
                    .Where(lineItem => lineItem is AgaLineItem && ((AgaLineItem)lineItem).UserName == username)
                    : Nodes
                    .SelectMany(root => root.Items)
                    .SelectMany(integrationItem => integrationItem.Items)
                    .SelectMany(sipTrunkItem => sipTrunkItem.Items)
                    .Where(sipDeviceItem => sipDeviceItem is SipDeviceItem && ((SipDeviceItem)sipDeviceItem).UserName == username)
                : Nodes.SelectMany(root => root.Items)
                .SelectMany(endpoint => endpoint.Items)
                .SelectMany(configItem => configItem.Items)
                .Where(lineItem => ((IDictionary<string, object>) lineItem.DeviceProperties).ContainsKey("username") && lineItem.DeviceProperties.username == username);
        }

        /// <summary>
        /// Like FindNotGroupedNodeItemLines, but endpoint and line searches only descend through
        /// DeviceGroupItem children of each root.
        /// </summary>
        private IEnumerable<NodeItem> FindGroupedNodeItemLines(string username)
        {
            // A third character of 3 is handed to the ungrouped search, which is the only route by
            // which the AgaLineItem search is reached from here.
            if (Regex.Match(username, "^\\d{2}3\\d{2,}$").Success)
            {
                return FindNotGroupedNodeItemLines(username);
            }

            // The group's children are the endpoints, so endpoint matches sit two levels below the
            // root here rather than one.
            if (Regex.Match(username, "^\\d{2}1\\d{2,}$").Success)
                return Nodes.SelectMany(root => root.Items.Where(item => item is DeviceGroupItem))
                    .SelectMany(group => group.Items)
                    .Where(endpoint => ((IDictionary<string, object>) endpoint.DeviceProperties).ContainsKey("username") && endpoint.DeviceProperties.username == username);

            // If no grouped line item matches, the SipDeviceItem search runs across all root
            // children, not only groups.
            return (Nodes.SelectMany(root => root.Items.Where(item => item is DeviceGroupItem))
                    .SelectMany(group => group.Items)
                    .SelectMany(endpoint => endpoint.Items)
                    .SelectMany(configItem => configItem.Items)
                    .Where(lineItem => ((IDictionary<string, object>) lineItem.DeviceProperties).ContainsKey("username") && lineItem.DeviceProperties.username == username)
                    .Count() == 0
                        ? Nodes.SelectMany(root => root.Items)
                            .SelectMany(integrationItem => integrationItem.Items)
                            .SelectMany(sipTrunkItem => sipTrunkItem.Items)
                            .Where(sipDeviceItem => sipDeviceItem is SipDeviceItem && ((SipDeviceItem)sipDeviceItem).UserName == username)
                        : Nodes.SelectMany(root => root.Items.Where(item => item is DeviceGroupItem))
                            .SelectMany(group => group.Items)
                            .SelectMany(endpoint => endpoint.Items)
                            .SelectMany(configItem => configItem.Items)
                            .Where(lineItem => ((IDictionary<string, object>) lineItem.DeviceProperties).ContainsKey("username") && lineItem.DeviceProperties.username == username))
                            as IEnumerable<NodeItem>;
        }

        private void OnReceiveSequenceRequest(string username)
        {
            // The "as" cast yields null when the result is not a PaAlarm, and that null is still
            // sent.
            PaAlarm alarm = _zap.GetAlarm(username) as PaAlarm;

            Messenger.Default.Send(alarm, "requestedAlarm");
        }

        private void OnReceiveDirnoRequest(string feature)
        {
            // Asks for the next free number of this feature within the current project's dirno
            // range.
            string dirno = _zap.GetNextDirno(feature, _currentProject.DirnoRangeIndex);
            if (dirno == null)
            {
                // Fallback when _zap returns null: a fixed first value per feature, for example
                // "group" gives "9001". An unlisted feature stays null and a null dirno is still
                // sent.
                switch (feature)
                {
                    case "group":
                        dirno = "9001";
                        break;
                    case "audio_message":
                        dirno = "94001";
                        break;
                    case "chime":
                        dirno = "93001";
                        break;
                    case "audio_program":
                        dirno = "95001";
                        break;
                    case "alarmsignal":
                        dirno = "96001";
                        break;
                    case "call_event":
                        dirno = "97001";
                        break;
                    case "tick_tone":
                        dirno = "ticktone1";
                        break;
                    case "external_device":
                        dirno = "extdev1";
                        break;
                    case "flowire":
                        dirno = "flow001";
                        break;
                    case "sequence":
                        dirno = "sequence_1";
                        break;
                    default:
                        dirno = null;
                        break;
                }
            }

            SiAuto.Main.LogObject(Level.Debug, "Received Next Dirno", dirno);
            // The reply token is built from the feature, so "chime" replies under "next_chime".
            string msg = "next_" + feature;
            Messenger.Default.Send<string>(dirno, msg);
        }

        private void OnReceiveFilenameIndexRequest(string feature)
        {
            uint? index = _zap.GetNextFilenameIndex(feature);
            if (index == null)
            {
                // Fallback when no index is returned: 501 for "chime", otherwise 1.
                switch (feature)
                {
                    case "audio_message":
                        index = 1;
                        break;
                    case "chime":
                        index = 501;
                        break;
                    default:
                        index = 1;
                        break;
                }
            }

            SiAuto.Main.LogObject(Level.Debug, "Received Next Filename Index", index);
            string msg = "next_filename_index_" + feature;
            // The cast cannot fail here because the fallback above always assigns a value.
            Messenger.Default.Send<uint>((uint)index, msg);
        }

        /// <summary>
        /// Wraps a value as an XPath string literal, which has no escape syntax. Single quotes are
        /// used when there are none in the value, and double quotes when there is a single quote
        /// but no double quote. When both occur, the value is split at each single quote into a
        /// concat. A null value throws, so callers check for null first.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            // For a'b"c each ' becomes ', "'", ' so the result is concat('a', "'", 'b"c').
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        private void OnReceiveMessageRequest(string username)
        {
            // A null username is ignored and nothing is sent, so a listener gets no reply.
            if (username == null)
            {
                return;
            }

            // Selects the message filename of the directory entry whose username child equals the
            // requested username. The first result is used.
            string xpath = "/domain/config/directory/dir[username=" + ToXPathLiteral(username) + "]/message_params/filename";
            var result = _zap.GetData(xpath);
            if (result != null)
            {
                string filename = result[0].ToString();
                Messenger.Default.Send<string>(filename, "requestedMessageParams");
            }
        }

        private void OnReceiveChimeRequest(string username)
        {
            if (username == null)
            {
                return;
            }

            string xpath = "/domain/config/directory/dir[username=" + ToXPathLiteral(username) + "]/message_params/filename";
            var result = _zap.GetData(xpath);
            if (result != null)
            {
                string filename = result[0].ToString();
                // Same query as OnReceiveMessageRequest; only the reply token differs.
                Messenger.Default.Send<string>(filename, "requestedChimeParams");
            }
        }

        /// <summary>
        /// Returns the filename directly instead of sending it. The result is null for a null
        /// username or when GetData returns null.
        /// </summary>
        private string GetMessageFileName(string username)
        {
            if (username == null)
            {
                return null;
            }
            string filename = null;
            string xpath = "/domain/config/directory/dir[username=" + ToXPathLiteral(username) + "]/message_params/filename";
            var result = _zap.GetData(xpath);
            if (result != null)
            {
                filename = result[0].ToString();
            }

            return filename;
        }

        private void OnReceiveProgramRequest(string username)
        {
            // As with alarms, a result that is not an AudioProgram becomes null, and it is logged
            // and sent anyway.
            AudioProgram program = _zap.GetProgram(username) as AudioProgram;

            SiAuto.Main.LogObject(Level.Debug, "Received Program Object", program);

            Messenger.Default.Send<AudioProgram>(program, "requestedProgram");
        }
    }
}
