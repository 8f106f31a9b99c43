/*
 * Handles endpoint-related requests for the component tree: it deletes inherited lines from the
 * configuration through _zap and searches Nodes for paired endpoints and inherited audio-program
 * lines. Each search takes a different route through Nodes depending on IsGroupByTypeChecked.
 * Output actions become GPIO and gpo_function entries in the configuration, with their name, user
 * comment and source filter written to a comments section. That section is scoped to an endpoint
 * when the path names a username of six or more digits. An endpoint request resolves a username to
 * a line node in the tree, or to a temporary line node built from directory data, and selects it.
 */
namespace PAConfig.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using GalaSoft.MvvmLight;

    using Gurock.SmartInspect;

    using PAConfigData;
    using PAConfigData.Actions;
    using PAConfigData.Enums;

    using PAConfigModel.Models;

    using Telerik.Windows.Controls;

    public partial class ComponentViewModel
    {
        /// <summary>
        /// Deletes at most one line under the endpoint's XPath, chosen by checking EndpointType
        /// before DeviceModel. An ENA2 endpoint whose model is TKIS-2 therefore loses only its ln1
        /// line, not mic. Returns null when neither the type nor the model matches; otherwise it
        /// returns whatever EditData returns.
        /// </summary>
        private object RemoveInheritedLines(EndpointItem endpointItem)
        {
            object retVal = null;
            if (endpointItem.EndpointType.Equals("ENA2") ||
                endpointItem.EndpointType.Equals("ENA2_AC2") ||
                endpointItem.EndpointType.Equals("_ESC1_SSC"))
            {
                retVal = this._zap.EditData($"{endpointItem.XPath}/lines/line[kid='ln1']", 
                    ZapOperation.Delete, string.Empty, false);
            }
            else if (endpointItem.DeviceModel.Equals("TKIS-2") || 
                endpointItem.DeviceModel.Equals("LCM-A") || endpointItem.DeviceModel.Equals("1670-Analog-Amplifier_TKIS-2"))
            {
                retVal = this._zap.EditData($"{endpointItem.XPath}/lines/line[kid='mic']",
                    ZapOperation.Delete, string.Empty, false);
            }
            else if (endpointItem.DeviceModel.Equals("TKIE-1") || endpointItem.DeviceModel.Equals("TKIE-2"))
            {
                retVal = this._zap.EditData($"{endpointItem.XPath}/lines/line[kid='ln_in']",
                    ZapOperation.Delete, string.Empty, false);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the endpoint whose Header equals pairedEndpointHeader, or null when none
        /// matches. Because the sequence is reversed and the loop never breaks, the last assignment
        /// wins, which is the first match in the tree's original order. ESC1 endpoints are searched
        /// one level down even when grouping is on.
        /// </summary>
        private EndpointItem GetPairedEndpointItem(EndpointItem endpoint, string pairedEndpointHeader)
        {
            EndpointItem retVal = null;

            if (this.IsGroupByTypeChecked && !endpoint.EndpointDeviceType.Equals("ESC1")) // grouped by device types
            {
                // When grouped, endpoints sit one level below DeviceGroupItem nodes, so the search
                // descends through the groups first; SipTrunk items and items without a DeviceType
                // are skipped.
                foreach (NodeItem item in this.Nodes
                    .SelectMany(z => z.Items)
                    .Where(y => y is DeviceGroupItem)
                    .SelectMany(q => q.Items)
                    .Where(x => x.DeviceType != null && x.DeviceType != "SipTrunk").Reverse())
                {
                    // device header + channel else username
                    if (((EndpointItem)item).Header == pairedEndpointHeader)
                    {
                        retVal = item as EndpointItem;
                    }
                }
            }
            else
            {
                foreach (NodeItem item in this.Nodes
                    .SelectMany(z => z.Items)
                    .Where(x => x.DeviceType != null && x.DeviceType != "SipTrunk").Reverse())
                {
                    // device header + channel else username
                    if (((EndpointItem)item).Header == pairedEndpointHeader)
                    {
                        retVal = item as EndpointItem;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Looks for a line whose XPath appears anywhere inside path. With programmed true, the
        /// line must already have audio programs. Reversing the sequence and breaking on the first
        /// hit picks the last qualifying line in tree order. Returns true when a line was found and
        /// leaves it in nodeItem.
        /// </summary>
        private bool FindInheritedAudioProgramItem(string path, out NodeItem nodeItem, bool programmed = false)
        {
            nodeItem = null;
            // In the ungrouped layout with programmed false, the first line reached is taken
            // whether or not it has audio programs. The grouped branch below instead requires the
            // line to have none.
            if (!this.IsGroupByTypeChecked) // default ungrouped, 
            {
                foreach (NodeItem inheritedProgramItem in this.Nodes
                .SelectMany(z => z.Items)
                .Where(w => w.Items != null)
                .SelectMany(y => y.Items)
                .Where(x => x is EndpointItem)
                .SelectMany(e => ((EndpointItem)e).Lines)
                .Where(t => path.Contains(t.XPath)).Reverse())
                {
                    // find the first programmed but only if we are looking for programmed item
                    if (programmed && inheritedProgramItem.AudioPrograms.Count > 0)
                    {
                        nodeItem = inheritedProgramItem;
                        break;
                    }
                    // found first one, just one 
                    else if (!programmed)
                    {
                        nodeItem = inheritedProgramItem;
                        break;
                    }
                }
            }
            else // grouped by device type, need to search by iterating over groups
            {
                // first look into where audio_program exists
                foreach (NodeItem inheritedProgramItem in this.Nodes
                .SelectMany(z => z.Items)
                .Where(x => x is DeviceGroupItem)
                .SelectMany(y => y.Items)
                .Where(w => w.Items != null)
                .SelectMany(v => v.Items)
                .Where(z => z is EndpointItem)
                .SelectMany(e => ((EndpointItem)e).Lines)
                .Where(t => path.Contains(t.XPath))
                .Reverse())
                {
                    // find the first programmed but only if we are looking for programmed item
                    if (programmed && inheritedProgramItem.AudioPrograms.Count > 0)
                    {
                        nodeItem = inheritedProgramItem;
                        break;
                    }
                    // found first one which has no audio_program, 
                    else if (!programmed  && inheritedProgramItem.AudioPrograms.Count == 0)
                    {
                        nodeItem = inheritedProgramItem;
                        break;
                    }
                }


                // This second pass over LineItem nodes sitting directly under the group children
                // runs even when the first pass has already found something. A match here
                // therefore replaces the earlier result.
                foreach (NodeItem inheritedProgramItem in this.Nodes
                .SelectMany(z => z.Items)
                .Where(x => x is DeviceGroupItem)
                .SelectMany(y => y.Items)
                .Where(w => w.Items != null)
                .SelectMany(v => v.Items)
                .Where(t => t is LineItem && path.Contains(t.XPath))
                .Reverse())
                {
                    // find the first programmed but only if we are looking for programmed item
                    if (programmed && inheritedProgramItem.AudioPrograms.Count > 0)
                    {
                        nodeItem = inheritedProgramItem;
                        break;
                    }
                    // found first one which has no audio_program, 
                    else if (!programmed && inheritedProgramItem.AudioPrograms.Count == 0)
                    {
                        nodeItem = inheritedProgramItem;
                        break;
                    }
                }
            }

            return nodeItem != null;
        }

        /// <summary>
        /// Occurs when an output action is created
        /// </summary>
        /// <param name="data">Output data</param>
        private void OnReceiveOutputActionData(KeyValuePair<string, object> data)
        {
            // data.Key is the configuration path of the output and data.Value the OutputAction. A
            // gpio element is added first only when the key names a gpio kid; gpo_function and the
            // comments are then written under the key. Finally the matching tree node is selected.
            SiAuto.Main.LogObject(Level.Debug, "OnReceiveOutputActionData", data);

            string strData = string.Empty;

            OutputAction outputAction = data.Value as OutputAction;
            string commentPath = string.Empty;


            if (data.Key.Contains("gpio"))
            {
                string kid = GetGpioKid(data.Key);

                if (!string.IsNullOrEmpty(kid))
                {
                    // The fail_mode element is left out entirely when FailMode is empty, rather
                    // than written as an empty element.
                    var failMode = string.IsNullOrEmpty(outputAction.FailMode) ? string.Empty : $"<fail_mode>{outputAction.FailMode}</fail_mode>";
                    EditData(data.Key, ZapOperation.Add,
                        $"<gpio><kid>{kid}</kid><gpio_type>gpo</gpio_type><idle_mode>{outputAction.IdleState}</idle_mode>{failMode}<delay>{outputAction.GpoDelay}</delay></gpio>", false, false);
                }
            }

            strData = outputAction.GetConfigString();

            commentPath = $"{data.Key}/gpo_function";


            this.EditData(commentPath, ZapOperation.Add, strData);
            this.SetComment(commentPath, $"{outputAction.Name};{outputAction.UserComment}");
            if (outputAction.SourceFilter != null)
            {
                // A null SingleSource or SingleZone falls back to false and is lowercased. For
                // example, a filter value of zoneA with SingleSource unset becomes "zoneA;false",
                // and SingleZone unset becomes "false".
                this.SetSourceFilterComment(commentPath, $"{outputAction.SourceFilter};{outputAction.SingleSource.GetValueOrDefault().ToString().ToLower()}", $"{outputAction.SingleZone.GetValueOrDefault().ToString().ToLower()}");
            }
            

            // Backup Takeover actions are written to the configuration without moving the tree
            // selection to their node.
            if (!"Backup Takeover".Equals(outputAction.Name) 
                && FindNodeItem(data.Key, out NodeItem node))
            {
                SelectItem(node, ComponentTreeView, false);
            }
        }

        /// <summary>
        /// Extracts the kid from a path segment such as gpio[kid='gpio3'], giving "gpio3". The
        /// pattern allows exactly one digit, so gpio12 yields null and no gpio element is added.
        /// </summary>
        private static string GetGpioKid(string key)
        {
            string retVal = null;
            Match match = System.Text.RegularExpressions.Regex.Match(key, "gpio\\[kid='(gpio\\d)'\\]");
            if (match.Success)
            {
                retVal = match.Groups[1].Value;
            }

            return retVal;
        }

        private void SetComment(string itemPath, string userComment)
        {
            var strData = string.Empty;
            var commentPath = "/comments";
            int position = 0;
            // A match on an endpoint with a username of six or more digits moves the comment into
            // that endpoint's own comments element. The matched length is then cut from the start
            // of itemPath.
            Match match = System.Text.RegularExpressions.Regex.Match(itemPath, "/config_endpoints/endpoints/endpoint\\[username='\\d{6,}'\\]", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                commentPath = match.Value + "/comments";
                position = match.Length;
            }
            

            // Given itemPath
            // /config_endpoints/endpoints/endpoint[username='123456']/config/gpio[kid='gpio1']/gpo_function,
            // the comment goes to the endpoint's /comments. Its path becomes
            // /config/gpio[kid="gpio1"]/gpo_function, with single quotes turned into double
            // quotes. The text is XML-escaped before insertion.
            strData = $"<comments><comment><path>{itemPath.Substring(position).Replace('\'', '"')}</path><text>{System.Security.SecurityElement.Escape(userComment)}</text></comment></comments>";
            this.EditData(commentPath, ZapOperation.run, strData);
        }


        private void SetSourceFilterComment(string itemPath, string filter, string singleZone)
        {
            var strData = string.Empty;
            var commentPath = "/comments";
            int position = 0;
            // The endpoint prefix is found and stripped exactly as in SetComment, so both kinds of
            // comment for one item share the same root.
            Match match = System.Text.RegularExpressions.Regex.Match(itemPath, "/config_endpoints/endpoints/endpoint\\[username='\\d{6,}'\\]", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                commentPath = match.Value + "/comments";
                position = match.Length;
            }

            // we need source filter property so we can show it in report
            //  in order to keep old Report apps working, we have to set SourceFilter using comment
            //  I am adding a new structure for comment, 
            //   e.g. old FORMAT: /config/test_tones/test_tone[kid='untagged_test_tone']/dest[kid='ep_office_spkr'] , 
            //    /comments/path=/test_tones/test_tone[kid='untagged_test_tone']/dest[kid='ep_office_spkr']/source
            //  so the filter ends up in comments section under path /comments/path = /tests_tones/test_tone[kid='']/dest....
            //   I want to remove /comments and just make Path /test_tones/test_tone[kid='']/dest[kid='']/source or /..../ destination
            strData = $"<comments><comment><path>{itemPath.Substring(position).Replace('\'', '"')}/source</path><text>{filter}</text></comment><comment><path>{itemPath.Substring(position).Replace('\'', '"')}/destination</path><text>{singleZone}</text></comment></comments>";
            this.EditData(commentPath, ZapOperation.run, strData);
        }

        /// <summary>
        /// Handles Endpoint Request from RadioControlHander
        /// </summary>
        /// <param name="username">Line item username</param>
        private void OnReceiveEndpointRequest(string username)
        {
            SiAuto.Main.EnterMethod("OnReceiveEndpointRequest");
            NodeItem nodeItem = null;
            try
            {
                // Guards against a second request while one is running. The early return still
                // passes through finally, so the ignored call sets SelectedNodeItem to null.
                if (this._endpointRequestInProgress)
                    return;

                this._endpointRequestInProgress = true;

                var lineNodeItems = FindNodeItemLines(username);
                if (lineNodeItems.Count() == 0)
                {
                    SiAuto.Main.LogDebug("Line NodeItem not found, create Temp Line object");

                    // With no line in the tree, the line is rebuilt from the directory entry for
                    // the username, which supplies display name, endpoint and line id.
                    string xpath = $"/domain/config/directory/dir[username='{username}']";

                    var display = this._zap.GetData($"{xpath}/display");
                    var endpoint = this._zap.GetData($"{xpath}/endpoint");
                    var lineId = this._zap.GetData($"{xpath}/line_id");
                    // All three lookups must succeed and their first values must be non-null;
                    // otherwise nodeItem stays null and the selection is cleared.
                    if (display != null && display[0] != null && endpoint != null && lineId != null && lineId[0] != null)
                    {
                        // The endpoint value from the directory names the owning endpoint; the
                        // username is used only if that value's first element is null.
                        string linePath = $"/config_endpoints/endpoints/endpoint[username='{(endpoint?[0]?.ToString() ?? username)}']/config/lines/line[kid='{lineId[0]}']";
                        NodeItem lineItem = this._zap.GetNodeItem(linePath, display[0].ToString(), false) as NodeItem;
                        if (lineItem != null)
                        {
                            lineItem.Header = display[0].ToString();
                            var id = endpoint?[0]?.ToString() ?? username;
                            // The id must be at least five digits with 2 or 3 as the third digit;
                            // for example, 12345 qualifies and 12145 does not. Only such ids get
                            // enable set to true, and only when the property is absent.
                            if (Regex.Match(id, "^\\d{2}[23]\\d{2,}$").Success &&
                            !((IDictionary<string, object>)lineItem.DeviceProperties).ContainsKey("enable"))
                            {
                                ((dynamic)lineItem.DeviceProperties).enable = true;
                            }

                            // DeviceProperties is checked as a dictionary and written through
                            // dynamic. Each default is added only when the key is missing, so
                            // values read from the configuration are kept.
                            if (!((IDictionary<string, object>)lineItem.DeviceProperties).ContainsKey("vol_master"))
                            {
                                ((dynamic)lineItem.DeviceProperties).vol_master = 0d;
                            }

                            if (!((IDictionary<string, object>)lineItem.DeviceProperties).ContainsKey("override_pb_delay"))
                            {
                                ((dynamic)lineItem.DeviceProperties).override_pb_delay = false;
                            }

                            if (!((IDictionary<string, object>)lineItem.DeviceProperties).ContainsKey("vol_override_on_audio_pri"))
                            {
                                ((dynamic)lineItem.DeviceProperties).vol_override_on_audio_pri = 0d;
                            }

                            // The report id of the first root node is passed to
                            // SetEventHandlerWorker for every node under the temporary line. This
                            // assumes Nodes has at least one element.
                            Guid reportId = this.Nodes[0].ReportId;
                            lineItem.Traverse(this.SetEventHandlerWorker, reportId);

                            SiAuto.Main.LogObject(Level.Debug, "Temp Line object", lineItem);
                            nodeItem = lineItem;
                        }
                    }
                }
                else
                {
                    // The first non-null line found for the username is used; later matches are
                    // ignored.
                    foreach (NodeItem line in lineNodeItems)
                    {
                        if (line != null)
                        {
                            SiAuto.Main.LogObject("Found Line NodeItem", line);
                            nodeItem = line;
                            break;
                        }
                    }
                }
                this._endpointRequestInProgress = false;
            }
            catch (Exception ex)
            {
                // Any failure clears the result and releases the guard, so the next request is not
                // blocked.
                SiAuto.Main.LogException("Receive Endpoint Request Exception", ex);
                nodeItem = null;
                this._endpointRequestInProgress = false;
            }
            finally
            {
                // Runs on every path: success, exception and the early return.
                this.SelectedNodeItem = nodeItem;
                SiAuto.Main.LeaveMethod("OnReceiveEndpointRequest");
            }
        }

        /// <summary>
        /// Delegates to the grouped or ungrouped search so callers need not know which tree layout
        /// is shown.
        /// </summary>
        private IEnumerable<NodeItem> FindNodeItemLines(string username)
        {
            if (this.IsGroupByTypeChecked) // when grouped
            {
                return this.FindGroupedNodeItemLines(username);
            }

            // when not grouped
            return this.FindNotGroupedNodeItemLines(username);
        }
    }
}
