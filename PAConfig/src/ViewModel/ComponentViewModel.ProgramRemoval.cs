using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using PAConfigData;
using PAConfigData.Enums;
using PAConfigModel.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;

namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel : ViewModelBase, IDisposable
    {
        class AmcCredentials
        {
            private string credentials = "<username>:<password>";
            public string Credentials { get => credentials; set => credentials = value; }
            public void resetCredentials()
            {
                credentials = "";
            }
        }

        #region Methods
        /// <summary>
        /// Find the GPI item that an item was inherited from
        /// </summary>
        /// <param name="path">XPath to the node we are coping from</param>
        /// <param name="gpiItem">The GPI item found, or null</param>
        /// <returns></returns>
        private bool InheritedGpiItem(string path, out GpiItem gpiItem)
        {
            gpiItem = null;
            if (!IsGroupByTypeChecked)
            {
                foreach (var item in Nodes
                   .SelectMany(a => a.ChildNodes)
                   .Where(a => a.ChildNodes != null)
                   .SelectMany(b => b.ChildNodes)
                   .Where(c => c.ChildNodes != null)
                   .SelectMany(d => d.ChildNodes)
                   .Where(e => e.ChildNodes != null)
                   .SelectMany(f => f.ChildNodes)
                   .Where(g => g.XPath != path)
                   .Reverse())
                {
                    if (item is GpiItem)
                    {
                        gpiItem = item as GpiItem;
                        break;
                    }
                }
            }
            else
            {
                // With grouping on, the tree has an extra level, so the deeper level is searched
                // first. The next loop still runs and overwrites any match, so a match one level
                // up takes precedence.
                foreach (var item in Nodes
                   .SelectMany(a => a.ChildNodes)
                   .Where(a => a.ChildNodes != null)
                   .SelectMany(b => b.ChildNodes)
                   .Where(c => c.ChildNodes != null)
                   .SelectMany(d => d.ChildNodes)
                   .Where(e => e.ChildNodes != null)
                   .SelectMany(f => f.ChildNodes)
                   .Where(g => g.ChildNodes != null)
                   .SelectMany(h => h.ChildNodes)
                   .Where(i => i.XPath != path)
                   .Reverse())
                {
                    if (item is GpiItem)
                    {
                        gpiItem = item as GpiItem;
                        break;
                    }
                }

                foreach (var item in Nodes
                   .SelectMany(a => a.ChildNodes)
                   .Where(a => a.ChildNodes != null)
                   .SelectMany(b => b.ChildNodes)
                   .Where(c => c.ChildNodes != null)
                   .SelectMany(d => d.ChildNodes)
                   .Where(e => e.ChildNodes != null)
                   .SelectMany(f => f.ChildNodes)
                   .Where(g => g.XPath != path)
                   .Reverse())
                {
                    if (item is GpiItem)
                    {
                        gpiItem = item as GpiItem;
                        break;
                    }
                }
            }

            return gpiItem != null;
        }


        /// <summary>
        /// Handles a new GPI item.
        /// </summary>
        /// <param name="item">The GpiItem to handle</param>
        private void OnReceiveGpiItem(GpiItem item)
        {
            // Build string for config value.
            var configString = item.GetConfigString();
            // Set GPI config value.
            EditData(item.XPath, ZapOperation.Create, configString);

            // Build string for thresholds.
            var thresholdsCfg = item.GetThresholdsConfigString();
            // Set thresholds config value.
            EditData(item.GetThresholdsXpath(), ZapOperation.Modify, thresholdsCfg);

            GpiItem gpiItem;
            // Copies monitoring and threshold values onto the node returned by InheritedGpiItem,
            // so the tree shows what was just written.
            if (InheritedGpiItem(item.XPath, out gpiItem))
            {
                gpiItem.Monitored = item.Monitored;
                gpiItem.LowOpen = item.LowOpen;
                gpiItem.LowNotConnected = item.LowNotConnected;
                gpiItem.LowClosed = item.LowClosed;
            }
        }

        /// <summary>
        /// Handles a new GPO item.
        /// </summary>
        /// <param name="item">The GpoItem to handle</param>
        private void OnReceiveGpoItem(GpoItem item)
        {
            // Build string for config value.
            var configString = item.GetConfigString();
            // Set GPO config value.
            EditData(item.XPath, ZapOperation.Modify, configString);
        }

        // Checks whether the path contains "[ref='_snmpAC']" to differentiate between
        // creating a new profile and modifying the pre-existing one.
        private void OnReceiveSnmpAcItemData(SnmpAcItem item)
        {
            string configString = string.Empty;
            string editPath = string.Empty;

            // The marker appears only in paths to a new profile. Example: a path ending
            // "[ref='_snmpAC']/config" is cut back to end at "[ref='_snmpAC']", and that profile
            // is written whole.
            int modPathEnd = item.XPath.LastIndexOf("[ref='_snmpAC']");
            if (modPathEnd >= 0) // new SNMP Device
            {
                editPath = item.XPath.Substring(0, modPathEnd + "[ref='_snmpAC']".Length);
                configString = PACommon.CommonFunctions.GetSnmpAcProfile(item.Community, item.AcLevelString, item.NmsIp, item.Port, new Dictionary<string, bool> { { "version_1", item.SnmpV1 }, { "version_2c", item.SnmpV2c }, { "version_3", false } }, item.SnmpTrapReceiver, item.SnmpInformReceiver, item.GetAllTraps());
            }
            else // Existing modify SNMP Device
            {
                editPath = item.XPath;

                // if not use global settings, get and use the current settings of this item, set them to configString
                // otherwise, get and use the global settings.
                string accessLevelString = string.Empty;
                // With global settings, an empty access level and null traps are passed, so only
                // the community comes from the item.
                Dictionary<string, bool> traps = null;

                if (!item.UseGlobalSettings)
                {
                    accessLevelString = item.AcLevelString;
                    traps = item.GetAllTraps();
                }

                // fetch AM configString base on access level, traps registered and community string.
                configString = PACommon.CommonFunctions.GetSnmpSettings(item.Community, accessLevelString, null, null, null, null, null, traps);
            }

            // write configString onto editPath
            EditData(editPath, ZapOperation.Modify, configString, true, true);
        }

        /// <summary>
        /// Handles when a new recorder item is created.
        /// </summary>
        /// <param name="item">The RecorderItem created.</param>
        private void OnReceiveRecorderItem(RecorderItem item)
        {
            // Get the configuration for the recorder item.
            var configString = item.GetConfigString();
            // The recorder node is created, where GPO settings are only modified.
            EditData(item.XPath, ZapOperation.Create, configString);
        }

        /// <summary>
        /// Sends the current project info
        /// </summary>
        private void SendCurrentProjectInfo()
        {
            // No message is sent when no project is loaded.
            if (_currentProject == null) return;

            var dict = new Dictionary<string, string>
            {
                ["version"] = _currentProject.CreatedVersion,
                ["created"] = _currentProject.CreatedDate,
                ["modified"] = _currentProject.LastUpdated,
                ["projectPath"] = _currentProject.Path,
            };

            // MVVM Light delivers this only to recipients registered for a Dictionary<string,
            // string> with the same token.
            Messenger.Default.Send(dict, "currentProjectInfo");
        }

        private void SendCurrentProjectVolOverridePriority()
        {
            // Requires _currentProject to be set; there is no null check here, unlike
            // SendCurrentProjectInfo.
            Messenger.Default.Send(_currentProject.VolOverridePriority, "currentProjectVolOverridePriority");
        }

        private void SendCurrentProjectDelayMissingReport()
        {
            Messenger.Default.Send(_currentProject.DelayMissingReport, "currentProjectDelayMissingReport");
        }

        /// <summary>
        /// Sends the current system configuration.
        /// </summary>
        private void SendSystemConfiguration()
        {
            var systemConfig = new SystemConfig();

            // Get Rack Eth port monitoring info.
            var data = _zap.GetXmlData("/config_endpoints/profile_set[creator='emt']/profile[ref='_gui']/config");
            if (!string.IsNullOrEmpty(data))
            {
                var osIpConfigNode = new XmlDocument();
                osIpConfigNode.LoadXml(data);

                var port1Node = osIpConfigNode.SelectSingleNode("//os_ip//eth_switch//port[port_id='Eth1']//monitored");
                // A missing Eth monitored node counts as monitored (true), but missing AC/DC power
                // nodes count as not monitored (false). bool.Parse throws on text other than
                // true/false.
                systemConfig.RackEth1Monitoring = port1Node == null || bool.Parse(port1Node.InnerText);

                var port2Node = osIpConfigNode.SelectSingleNode("//os_ip//eth_switch//port[port_id='Eth2']//monitored");
                systemConfig.RackEth2Monitoring = port2Node == null || bool.Parse(port2Node.InnerText);

                var acSource = osIpConfigNode.SelectSingleNode("//power_sources//power_source[kid='ac_power']//monitored");
                systemConfig.RackACMonitoring = acSource != null && bool.Parse(acSource.InnerText);

                var dcSource = osIpConfigNode.SelectSingleNode("//power_sources//power_source[kid='dc_power']//monitored");
                systemConfig.RackDCMonitoring = dcSource != null && bool.Parse(dcSource.InnerText);
            }

            // Get the Line Voltage.
            var value = _zap.GetData("/config_endpoints/profile_set[creator='emt']/profile[ref='_monitoring']/config/lines/line_voltage");
            // Line voltage is set only when the first value is present; otherwise SystemConfig
            // keeps its own default.
            if (value != null && value[0] != null)
            {
                systemConfig.LineVoltage = value[0]?.ToString();
            }

            // Get Line Faults as Warnings settings.
            var lineSeverity = _zap.GetData("/config_endpoints/profile_set[creator='emt']/profile[ref='_monitoring']/config/lines/line[kid='_all_outputs']/monitoring_options/severity"); // This was set in monitoring_opts_none and monitoring_opts_diode created by PA before LFW update
            // True only when the stored severity is exactly "warning". A missing node or an empty
            // value gives false.
            systemConfig.LineFaultsAsWarning = (lineSeverity != null ? lineSeverity[0]?.ToString() : null ?? "crit") == "warning";

            // Get Headset/Loudspeaker Eth port monitoring info.
            data = _zap.GetXmlData("/config_endpoints/profile_set[creator='emt']/profile[ref='_defaultCallPanels']/config");
            if (!string.IsNullOrEmpty(data))
            {
                var osIpConfigNode = new XmlDocument();
                osIpConfigNode.LoadXml(data);

                var port1Node = osIpConfigNode.SelectSingleNode("//os_ip//eth_switch//port[port_id='Eth1']//monitored");
                systemConfig.PanelEth1Monitoring = port1Node == null || bool.Parse(port1Node.InnerText);

                var port2Node = osIpConfigNode.SelectSingleNode("//os_ip//eth_switch//port[port_id='Eth2']//monitored");
                systemConfig.PanelEth2Monitoring = port2Node == null || bool.Parse(port2Node.InnerText);
            }

            // Get the main monitoring settings from the main project.

            // Get the Missing Report Time.
            var missingReportTime = _zap.GetData("/domain/config/registrar_settings/missing_report_time");
            if (missingReportTime != null && missingReportTime[0] != null)
            {
                // int.Parse throws on non-numeric text. A missing node leaves the SystemConfig
                // default.
                systemConfig.MissingReportTime = int.Parse(missingReportTime[0].ToString());
            }

            // Get the Missing Debounce Time.
            var missingDebounceTime = _zap.GetData("/domain/config/registrar_settings/missing_debounce_time");
            // A missing debounce time falls back to 20.
            systemConfig.MissingDebounceTime = int.Parse((missingDebounceTime != null ? missingDebounceTime[0]?.ToString() : null) ?? "20");

            // Load the Missing modes
            if (IsAbSystem())
            {
                systemConfig.RackMissingReporting = _currentProject.RackMissingReporting;
                systemConfig.PanelsMissingReporting = _currentProject.PanelsMissingReporting;
                systemConfig.KitsMissingReporting = _currentProject.KitsMissingReporting;
            }
            else
            {
                // When IsAbSystem is false, the three reporting modes are sent as null rather than
                // the project's values.
                systemConfig.RackMissingReporting = null;
                systemConfig.PanelsMissingReporting = null;
                systemConfig.KitsMissingReporting = null;
            }

            systemConfig.AudioDeviceMode = _currentProject.AudioDeviceMode;

            systemConfig.VolOverridePriority = _currentProject.VolOverridePriority;
            systemConfig.DelayMissingReport = _currentProject.DelayMissingReport;

            // Get the no cancel tone setting.
            var noCancelTone = _zap.GetData("/config/audio/no_cancel_tone");
            // A missing no-cancel-tone node means false.
            systemConfig.NoCancelTone = bool.Parse((noCancelTone != null ? noCancelTone[0]?.ToString() : null) ?? "false");

            // Send the system configuration.
            Messenger.Default.Send(systemConfig, "systemConfiguration");
        }

        /// <summary>
        /// When deleting an audio program remove it from the Lines where it exists.
        /// </summary>
        /// <param name="programUsername">The username of the Program your removing.</param>
        private void RemoveProgramFromLines(string programUsername)
        {
            var number = 0;
            // Only the last two digits of the username count, e.g. "Prog07" gives 7 and "Prog123"
            // gives 23. A name without two trailing digits gives 0.
            var match = Regex.Match(programUsername, @"\d{2}$");
            if (match.Success)
            {
                number = int.Parse(match.Value);
            }
            // Lines are matched through AudioPrograms.Contains, so PaProgram equality must cover
            // the number and range index set here, not the empty name.
            var paProgram = new PaProgram("", number, _currentProject.DirnoRangeIndex);

            // Line nodes sit at different tree depths depending on grouping, so each depth is
            // scanned. Reverse buffers the matches before RemoveProgramFromLine changes any
            // AudioPrograms list.
            if(IsGroupByTypeChecked)
            {
                foreach (var lineNode in Nodes
                .SelectMany(a => a.ChildNodes)
                .Where(a => a.ChildNodes != null)
                .SelectMany(b => b.ChildNodes)
                .Where(c => c.ChildNodes != null)
                .SelectMany(d => d.ChildNodes)
                .Where(e => e.ChildNodes != null)
                .SelectMany(f => f.ChildNodes)
                .Where(g => g.ChildNodes != null)
                .SelectMany(h => h.ChildNodes)
                .Where(f => f.AudioPrograms.Contains(paProgram))
                .Reverse())
                {
                    RemoveProgramFromLine(lineNode, paProgram);
                }
            }
            foreach (var lineNode in Nodes
                .SelectMany(a => a.ChildNodes)
                .Where(a => a.ChildNodes != null)
                .SelectMany(b => b.ChildNodes)
                .Where(c => c.ChildNodes != null)
                .SelectMany(d => d.ChildNodes)
                .Where(f => f.AudioPrograms.Contains(paProgram))
                .Reverse())
            {
                RemoveProgramFromLine(lineNode, paProgram);
            }
            foreach (var lineNode in Nodes
                .SelectMany(a => a.ChildNodes)
                .Where(a => a.ChildNodes != null)
                .SelectMany(b => b.ChildNodes)
                .Where(c => c.ChildNodes != null)
                .SelectMany(d => d.ChildNodes)
                .Where(e => e.ChildNodes != null)
                .SelectMany(f => f.ChildNodes)
                .Where(f => f.AudioPrograms.Contains(paProgram))
                .Reverse())
            {
                RemoveProgramFromLine(lineNode, paProgram);
            }
        }

        /// <summary>
        /// Removes a program from a line possibly deleting the comment if the line is empty.
        /// </summary>
        /// <param name="line">The line node.</param>
        /// <param name="program">The program.</param>
        private void RemoveProgramFromLine(NodeItem line, PaProgram program)
        {
            // Delete the zone from the line.
            line.AudioPrograms.Remove(program);

            // Check if the line has any zones left.
            if (line.AudioPrograms.Count == 0)
            {
                // This was the last zone, remove the comment.
                line.UserComment = string.Empty;
                // An empty line loses both its UI comment and its stored comment.
                DeleteComment(line.XPath, false);
            }
            else
            {
                // Update the comment.
                line.UserComment = line.AudioPrograms.Count > 1 ? "Multiple Programs..." : line.AudioPrograms[0].Name;
                SetComment(line.XPath, line.UserComment);
            }
        }

        /// <summary>
        /// Remove an audio program from the source groups.
        /// </summary>
        /// <param name="programUsername"></param>
        private void RemoveProgramFromSequenceGroups(string programUsername)
        {
            // Only source groups are touched. The program is deleted from each group's line list
            // by username.
            foreach (var group in (_zap.LoadGroups(false, true) as ZoneList).Where(z => z.GroupType == GroupType.Source))
            {
                // An Audio Program must have been associated with a pb sequence step.
                // The line comment is prefixed with "Advanced Program Control".
                EditData($"/domain/config/groups/group[username='{group.UserName}']/line[.='{programUsername}']", ZapOperation.Delete, string.Empty);
            }
        }

        /// <summary>
        /// When reordering program / shuffling, update the sequences / steps that reference the program by username.
        /// </summary>
        /// <param name="sequenceNumber">The changed sequence number</param>
        /// <param name="audioPrograms">List of programs as source</param>
        private void UpdateProgramStepActions(uint sequenceNumber, IList audioPrograms)
        {

            var eps = GetAllEndpoints().ToList();
            foreach (var item in eps)
            {

                // Drops the last seven characters of the endpoint XPath, leaving the prefix that
                // the comment keys returned by GetEndpointComments are appended to when building
                // ppath.
                var path = item.XPath.Remove(item.XPath.Length - 7); // see GetAllEndpoints
                var comments = _zap.GetEndpointComments(path);
                if (comments?.Count > 0)
                {
                    var items = comments.Where(c => c.Item2.StartsWith("Advanced Program Control")).ToList();
                    foreach (var i in items)
                    {
                        var fields = i.Item2.Split(';');
                        // Only comments with exactly three semicolon-separated fields are
                        // considered, and the third must parse as a uint or uint.Parse throws.
                        if (fields.Count() == 3 && uint.Parse(fields[2] /*sequence nr*/) == sequenceNumber)
                        {
                            var ppath = $"{path}{i.Item1}/source_step/sources";
                            var values = _zap.GetLeafListData(ppath);
                            // add from list
                            foreach (AudioSource item2 in audioPrograms)
                            {
                                // Sources already in the step are skipped, so running this twice
                                // creates no duplicates.
                                if (!values.Contains(item2.UserName))
                                {
                                    var key = $"{path}{i.Item1}/source_step/sources[.='{item2.UserName}']";
                                    EditData(key, ZapOperation.Create, $"<sources>{item2.UserName}</sources>");
                                }
                            }

                            // remove
                            foreach (string item2 in values.ToList())
                            {
                                // The lookup uses a fresh AudioSource holding only UserName, so
                                // removal depends on AudioSource equality matching on UserName;
                                // otherwise every existing source would be deleted.
                                if (!audioPrograms.Contains(new AudioSource() { UserName = item2 }))
                                {
                                    var key = $"{path}{i.Item1}/source_step/sources[.='{item2}']";
                                    EditData(key, ZapOperation.Delete, "");
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls a no-op, so _zap is disposed at most
            // once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _zap?.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released _zap, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
