/*
 * Adds devices and SIP trunks to the configuration and keeps per-endpoint settings in step, by
 * building XML fragments and sending them through EditData and the _zap service. AddDevice is the
 * main path. It tags the device template with A/B-side and audio-mode data and asks _zap for a
 * device number. If an earlier number is free, it lets the user reuse it through a dialog,
 * awaiting confirmDialogSync, which OnConfirmReuseClosed releases after setting the shared
 * reuseDirno and nexDirnoToUse fields. It then formats config, directory and comment XML, picks
 * unused st_ind values for the directory entries, writes everything and loads the new endpoint.
 * Expansion-board and module handlers write their XML and then call ReloadDataTreeAsync, which
 * saves and restores the tree's expanded state around the reload. The remaining handlers write
 * single settings such as missing reporting, syslog, audio mode and volume override by XPath on an
 * endpoint's username.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

using Gurock.SmartInspect;

using PACommon;
using PAConfig.Controls;
using PAConfig.Properties;
using PAConfigData;
using PAConfigData.Component;
using PAConfigData.Devices;
using PAConfigData.Enums;
using PAConfigData.Interfaces;
using PAConfigModel.Interfaces;
using PAConfigModel.Models;

namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel
    {
        // Add a Device
        private async Task<EndpointItem> AddDevice(int inheritId, PaDevice newEndpointData, bool loadEndpoint = true)
        {
            // Returns the loaded EndpointItem, or null when the user declines number reuse. When
            // loadEndpoint is false it also returns null, even after a successful add. inheritId
            // is passed straight to FormatEndpointConfigString.
            List<string> availableDirnos;
            string nextUsername;
            EndpointItem newEndpointItem = null;
            // systemId starts as the project's A-side index and becomes the two-digit prefix of
            // the device's usernames.
            int systemId = _currentProject.SystemIdIndex;
            string configXmlString = newEndpointData.ConfigData.InnerXml;
            // Switch the system id if B side - so when A side id is found, and B input cause sync, 
            //  it doesn't use available B side number as a sync endpoint
            if (!string.IsNullOrEmpty(newEndpointData.Controller))
            {
                systemId = newEndpointData.Controller == "B" ? _currentProject.SystemIdIndex + 1 : _currentProject.SystemIdIndex;
                // InsertABendpointData gets the A-side index even for a B-side device, so its
                // ab_inherit template points at the A-side number. For example, SystemIdIndex 1
                // with controller B gives systemId 2 here but an inherit prefix of 01.
                configXmlString = InsertABendpointData(newEndpointData, this._currentProject.SystemIdIndex);
            }
            // Names starting with CRM-V get no audio mode element. EAP and ECP models always get
            // Voice, and every other model gets the project's AudioDeviceMode.
            if (!newEndpointData.Name.StartsWith("CRM-V"))
            {
                string devAudioMode = this._currentProject.AudioDeviceMode;
                if (newEndpointData.Name.StartsWith("EAP") || newEndpointData.Name.StartsWith("ECP"))
                {
                    devAudioMode = "Voice";
                }
                configXmlString = InsertAudioModeEndpointData(configXmlString, devAudioMode);
            }

            string deviceType = newEndpointData.DeviceTypeId;
            // The system id is passed as two digits, so 1 becomes 01. The result is read by
            // position: [0] the proposed device number, [1] the lowest free number, and [2] the
            // list of free directory numbers handed to the reuse dialog.
            object[] idServiceResults = _zap.GetDeviceId(deviceType, $"{systemId:00}", newEndpointData.Name);
            int deviceId = int.Parse(idServiceResults[0].ToString());
            int firstAvailableId = int.Parse(idServiceResults[1].ToString());

            SiAuto.Main.LogInt(Level.Debug, "deviceId", deviceId);
            SiAuto.Main.LogInt(Level.Debug, "firstAvailableId", firstAvailableId);

            // A first free number below the proposed one means an earlier number is unused, so the
            // user is asked about reusing it before anything is written.
            if (firstAvailableId < deviceId)
            {
                availableDirnos = idServiceResults[2] as List<string>;
                // Default username shown in the dialog: two-digit system id, device type,
                // two-digit device number, then a trailing 0. System 1, type 2, device 7 gives
                // 012070.
                nextUsername = $"{systemId:00}{deviceType}{deviceId:00}0";

                // The dialog must be opened on the UI thread. This method then suspends on
                // confirmDialogSync until OnConfirmReuseClosed sets it, so reuseDirno and
                // nexDirnoToUse are read only after the await.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    var reuseUsername = new ReuseUsernames(availableDirnos, nextUsername)
                    {
                        Header = Strings.ComponentView_ReuseDirectoryNumberHeader,
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    };
                    reuseUsername.Closed += OnConfirmReuseClosed;
                    reuseUsername.ShowDialog();
                });
                // Use await to wait for callback using async
                await confirmDialogSync.WaitAsync();
                if (reuseDirno)
                {
                    if (nexDirnoToUse.Length > 0)
                    {
                        // The chosen number splits into three leading digits (system id and type),
                        // the device number and a final 0. For example, 012050 yields 05, so
                        // deviceId becomes 5; a string that does not match leaves the proposed
                        // deviceId unchanged.
                        Match match =
                            Regex.Match(nexDirnoToUse, @"^\d{3}(\d{2,})0$");
                        if (match.Success)
                        {
                            deviceId = int.Parse(match.Groups[1].Value);
                        }
                    }
                    else
                    {
                        deviceId = firstAvailableId;
                    }
                }
                else
                {
                    // Declining the dialog returns before any XML is written, so nothing is added.
                    return null;
                }
            }
            string prettyConfigXml = PACommon.CommonFunctions.PrettyPrintXmlString(configXmlString);
            string xml_config = string.Empty;
            bool addResult = false;
            bool abSystem = IsAbSystem();
            bool backUpAmp = newEndpointData.BackupAmplifier == true;
            // Only these two model names set the rackMount flag passed to the formatter.
            bool rackMount = newEndpointData.Name == "ENA2200-AC2" || newEndpointData.Name == "ENA2400-AC2";

            // SystemId already assigned to this point, inherit, backup_amp, rackmount
            using (StringReader data = new StringReader(prettyConfigXml))
            {
                // Item1 is the formatted config XML; Item2 is handed unchanged to AddEndpoint
                // together with the root node.
                var formatResult = CommonFunctions.FormatEndpointConfigString(data, deviceId, systemId, inheritId, abSystem, backUpAmp, rackMount, 0);
                xml_config = formatResult.Item1;
                if (!newEndpointData.Name.Contains("CRM-"))
                {
                    if (abSystem)
                    {
                        // On an A/B system an even systemId is labelled B and an odd one A, so
                        // device 3 on system 2 gets an SNMP name such as "ENA2200 B3". Names
                        // containing CRM- get no SNMP settings at all.
                        string abSide = systemId % 2 == 0 ? "B" : "A";
                        xml_config = CommonFunctions.InsertConfigItem(xml_config, "snmp_settings", CommonFunctions.GetMib2Config($"{newEndpointData.Name} {abSide}{deviceId}", "", ""));
                    }
                    else
                    {
                        xml_config = CommonFunctions.InsertConfigItem(xml_config, "snmp_settings", CommonFunctions.GetMib2Config($"{newEndpointData.Name} {deviceId}", "", ""));
                    }
                }
                SiAuto.Main.LogString("Device ConfigData", xml_config);
                data.Close();

                AddEndpoint(xml_config, Nodes[0], formatResult.Item2);
                addResult = true;
            }

            if (!addResult)
            {
                return null;
            }
            string username;
            // Clear some of the collection lists so they get repopulated with endpoint data upon refresh of data model
            if (deviceType.Equals("2"))
            {
                // Only device type 2 also drops the amplifier and control-output caches; the five
                // lists below are dropped for every device type.
                this.amplifierList.Clear();
                this.ctrlOutputList.Clear();
            }
            this.audioSourceList.Clear();
            this.audioOutputSourceList.Clear();
            this.deviceEndpointList.Clear();
            this.audioSourceWithOutputList.Clear();
            this.allEndpointsList.Clear();

            // Update the zone and priorities
            xml_config = AssignStIndValues(newEndpointData, systemId, deviceId, abSystem, backUpAmp);
            // The username is the first <username> of at least five digits ending in 0 in the
            // directory XML from AssignStIndValues. That call must come before the EditData below,
            // because FindNextStInd reads the st_ind values already stored and the new entries are
            // not among them yet.
            username = Regex.Match(xml_config, @"<username>(\d{5,}0)</username>").Groups[1].Value;
            var xmlStr = new StringBuilder();
            string xmlpath = "/domain/config";
            xmlStr.Append("<config>");
            xmlStr.Append(xml_config);
            xmlStr.Append("<groups>");
            // Every new endpoint joins the allEndpoints group. Directory XML and groups go out
            // together in one REPLACE_CONFIG under /domain/config.
            xmlStr.Append("<group><username>allEndpoints</username><line>" + username + "</line></group>");
            // check if ENA or ECP or ...
            if (Regex.Match(username, @"^\d{2}2\d{2,}0").Success)
            {
                // A username whose third digit is 2, such as 012050, is also added to the allEna
                // group.
                xmlStr.Append("<group><username>allEna</username><line>" + username + "</line></group>");
            }
            xmlStr.Append("</groups>");
            xmlStr.Append("</config>");
            addResult = EditData(xmlpath, ZapOperation.REPLACE_CONFIG, xmlStr.ToString());

            // Update the comment with proper data
            using (StringReader data = new StringReader(CommonFunctions.PrettyPrintXmlString(newEndpointData.CommentData.InnerXml)))
            {
                // The comment template is formatted with the same deviceId and systemId as the
                // config and directory XML before it is created under /comments.
                xml_config = CommonFunctions.FormatEndpointConfigString(data, deviceId, systemId, abSystem).Item1;
                SiAuto.Main.LogString("Device CommentData", xml_config);
                data.Close();

                addResult = EditData("/comments", ZapOperation.Create, xml_config);
            }
            if (loadEndpoint)
            {
                // The endpoint is fetched by the username found in the directory XML. On an A/B
                // system, empty project missing-reporting defaults are filled first, then the
                // item's value is set and written.
                newEndpointItem = _zap.GetEndpoint(Nodes[0], username, false) as EndpointItem;
                if (IsAbSystem())
                {
                    SetDefaultMissingReportingOptions();
                    SetEndpointItemMissingReporting(newEndpointItem, username);
                }
            }
            return newEndpointItem;
        }
        /// <summary>
        /// Formats the directory template with the device's ids and gives every &lt;dir&gt;
        /// consecutive st_ind values, starting where FindNextStInd finds room for that many
        /// entries. If the start is not positive, the formatted XML is returned unchanged.
        /// </summary>
        private string AssignStIndValues(PaDevice newEndpointData, int systemId, int deviceId, bool isABsystem, bool isBackupAmp)
        {
            string xml_config;
            using (StringReader data = new StringReader(CommonFunctions.PrettyPrintXmlString(newEndpointData.DirectoryData.InnerXml)))
            {
                xml_config = CommonFunctions.FormatEndpointConfigString(data, deviceId, systemId, isABsystem, isBackupAmp).Item1;
                int startInd = FindNextStInd(xml_config);
                if (startInd > 0)
                {
                    xml_config = InsertStIndElement(xml_config, startInd);
                }
                SiAuto.Main.LogString("Device DirectoryData", xml_config);
                data.Close();
            }

            return xml_config;
        }
        /// <summary>
        /// Returns the first st_ind of a free run. With numberOfLines above 0 the run is always
        /// placed after the highest used value. With 0, the run length is the number of &lt;dir&gt;
        /// elements in anyxml, and the lowest gap between used values that can hold them is
        /// preferred.
        /// </summary>
        private int FindNextStInd(string anyxml, int numberOfLines = 0)
        {
            int dirCount = (numberOfLines == 0) ? GetElementsCount("dir", anyxml) : numberOfLines;

            List<int> indList = new List<int>();
            // Each stored dir entry comes back as a '|'-separated string whose st_ind field has
            // the form st_ind:N; each value is collected only once.
            List<string> dataList = _zap.GetListData("/domain/config/directory/dir");
            if (dataList != null)
            {
                foreach (string item in dataList)
                {
                    string[] fields = item.Split('|');
                    foreach (string field in fields)
                    {
                        if (field.StartsWith("st_ind"))
                        {
                            int ind = int.Parse(field.Split(':')[1]);
                            if (!indList.Contains(ind))
                            {
                                indList.Add(ind);
                            }
                        }
                    }
                }
            }

            indList.Sort();
            // With no st_ind in the existing directory entries, both LastOrDefault() and
            // FirstOrDefault() give 0, so numbering starts at 1.
            int nextInd = 0, lastIndStatic = indList.LastOrDefault();
            // A gap only exists between two used values, so numbers below the lowest used value
            // are never chosen.
            if (numberOfLines > 0)
            {
                nextInd = lastIndStatic + 1;
            }
            else
            {
                // Each pass looks only at the gap from prevInd+1 to ind-1, and resets startInd and
                // lastInd unless that gap fits dirCount entries. Example: with used values
                // 1,2,5,6,9 and dirCount 2, gap 3..4 is found at ind 5 and 3 is returned; with
                // dirCount 3 neither 3..4 nor 7..8 fits, so 10 is returned.
                int startInd = 0, lastInd = 0, prevInd = indList.FirstOrDefault();
                foreach (int ind in indList)
                {
                    if (startInd == 0 && (ind > prevInd + 1))
                    {
                        startInd = prevInd + 1;
                    }
                    if (lastInd == 0 && startInd > 0 && ind > startInd)
                    {
                        lastInd = ind - 1;
                    }
                    if (ind > lastIndStatic)
                    {
                        lastIndStatic = ind;
                    }
                    prevInd = ind;

                    // lastInd >= startInd + dirCount - 1 means the gap holds at least dirCount
                    // numbers. Breaking here keeps startInd and lastInd for the check after the
                    // loop.
                    if (startInd > 0 && lastInd > 0 && (lastInd >= (startInd + dirCount - 1))) break;

                    startInd = 0;
                    lastInd = 0;
                }

                if (startInd > 0 && lastInd > 0 && (lastInd >= (startInd + dirCount - 1)))
                {
                    nextInd = startInd;
                }
                else
                {
                    // After a full pass without a fit both markers are 0, so numbering continues
                    // after the highest used value.
                    nextInd = lastIndStatic + 1;
                }
            }

            return nextInd;
        }

        /// <summary>
        /// Removes every existing st_ind anywhere in the document, then appends one st_ind to each
        /// &lt;dir&gt; in document order, counting up from startValue. For example, two dirs with
        /// startValue 3 get 3 and 4.
        /// </summary>
        private static string InsertStIndElement(string anyxml, int startValue)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(anyxml);

            XmlNodeList nodeList = doc.SelectNodes("//st_ind");
            foreach (XmlNode node in nodeList)
            {
                node.ParentNode?.RemoveChild(node);
            }

            XmlNodeList dirList = doc.GetElementsByTagName("dir");
            for (int i = 0; i < dirList.Count; i++)
            {
                XmlNode dirNode = dirList[i];
                XmlElement elem = doc.CreateElement("st_ind");
                elem.InnerText = $"{startValue + i}";
                dirNode.AppendChild(elem);
            }
            string modifiedXml = doc.InnerXml;
            doc = null;

            return modifiedXml;
        }


        /// <summary>
        /// Counts tagName elements at any depth, not only direct children of the root.
        /// </summary>
        private int GetElementsCount(string tagName, string xmlString)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlString);
            XmlNodeList nodeList = doc.GetElementsByTagName(tagName);
            int count = nodeList.Count;
            return count;
        }

        /// <summary>
        /// The model switch only chooses the value. Models not listed keep the item's current
        /// MissingReporting, which is still written through SetEndpointMissingReporting.
        /// </summary>
        private void SetEndpointItemMissingReporting(EndpointItem newEndpointItem, string userName)
        {
            if (newEndpointItem == null)
            {
                return;
            }

            switch (newEndpointItem.DeviceModel)
            {
                case "ENA2200":
                case "ENA2400":
                case "ENA2400AC":
                case "ENA2100AC":
                case "ENA2200-AC2":
                case "ENA2400-AC2":
                    // Rack amplifier models fall back to in_primary while the project value is
                    // empty; the panels and kits below fall back to in_both.
                    newEndpointItem.MissingReporting = String.IsNullOrEmpty(this._currentProject.RackMissingReporting) ? "in_primary" : this._currentProject.RackMissingReporting;
                    break;
                case "ECPIR-P":
                case "ECPIR-3P":
                case "EAPIR-8":
                case "EAPII-1":
                case "EAPII-6":
                case "EAPFX-1":
                case "EAPFX-6":
                case "EAPFX-1-V2":
                case "EAPFX-6-V2":
                case "ECP_INCA":
                    newEndpointItem.MissingReporting = String.IsNullOrEmpty(this._currentProject.PanelsMissingReporting) ? "in_both" : this._currentProject.PanelsMissingReporting;
                    break;
                case "TKIS-2":
                case "TKIE-1":
                case "TKIE-2":
                case "IP-SPEAKER":
                case "AVC-NODE":
                case "LCM-A":
                case "1670-Analog-Amplifier_TKIS-2":
                    newEndpointItem.MissingReporting = String.IsNullOrEmpty(this._currentProject.KitsMissingReporting) ? "in_both" : this._currentProject.KitsMissingReporting;
                    break;
                default:
                    break;
            }
            SetEndpointMissingReporting(userName, newEndpointItem.MissingReporting);
        }
        /// <summary>
        /// Fills each empty project-level missing-reporting setting with the same default
        /// SetEndpointItemMissingReporting falls back to, and saves it to the project file at
        /// _currentProject.Path.
        /// </summary>
        private void SetDefaultMissingReportingOptions()
        {
            if (String.IsNullOrEmpty(this._currentProject.RackMissingReporting))
            {
                this._currentProject.RackMissingReporting = "in_primary";
                this._configProjectFileService.SetConfigSystemElement("RackMissingReporting", this._currentProject.RackMissingReporting, this._currentProject.Path);
            }
            if (String.IsNullOrEmpty(this._currentProject.PanelsMissingReporting))
            {
                this._currentProject.PanelsMissingReporting = "in_both";
                this._configProjectFileService.SetConfigSystemElement("PanelsMissingReporting", this._currentProject.PanelsMissingReporting, this._currentProject.Path);
            }
            if (String.IsNullOrEmpty(this._currentProject.KitsMissingReporting))
            {
                this._currentProject.KitsMissingReporting = "in_both";
                this._configProjectFileService.SetConfigSystemElement("KitsMissingReporting", this._currentProject.KitsMissingReporting, this._currentProject.Path);
            }
        }
        /// <summary>
        /// An empty audio mode becomes HD-Audio and is stored in the project file in the same way.
        /// </summary>
        private void SetDefaultAudioDeviceMode()
        {
            if (String.IsNullOrEmpty(this._currentProject.AudioDeviceMode))
            {
                this._currentProject.AudioDeviceMode = "HD-Audio";
                this._configProjectFileService.SetConfigSystemElement("AudioDeviceMode", this._currentProject.AudioDeviceMode, this._currentProject.Path);
            }
        }
        // Add a SipTrunk
        private SipTrunkItem AddNewSipTrunk(PaDevice newEndpointData, NodeItem parent)
        {
            // Writes the trunk's config and comment XML, both formatted with the new trunk id and
            // a fixed system id of 1 without A/B handling. Returns a tree item whose XPath selects
            // the trunk by that id.
            string xml_config;
            string xml_comment = String.Empty;
            string xmltagdata = newEndpointData.ConfigData.InnerXml;
            // The name shown as EndpointInfo is the text child of the comment template's first
            // element.
            string trunkname = newEndpointData.CommentData.FirstChild["text"].InnerText;
            // Only the parent's items with DeviceType SipTrunk count when choosing the id.
            IEnumerable<SipTrunkItem> siptrunks = parent.Items.Where(x => x.DeviceType == "SipTrunk").Cast<SipTrunkItem>();
            int new_id = GetNextTrunkId(siptrunks, newEndpointData.Name);

            using (StringReader data = new StringReader(xmltagdata))
            {
                xml_config = CommonFunctions.FormatEndpointConfigString(data, new_id, 1, false).Item1;
                SiAuto.Main.LogString("SipTrunk ConfigData", xml_config);
                EditData("/domain/config/sip_trunks", ZapOperation.Create, xml_config);
            }
            // Update the comment with proper data
            xml_comment = CommonFunctions.PrettyPrintXmlString(newEndpointData.CommentData.InnerXml);
            using (StringReader data = new StringReader(xml_comment))
            {
                xml_comment = CommonFunctions.FormatEndpointConfigString(data, new_id, 1, false).Item1;
                SiAuto.Main.LogString("SipTrunk CommentData", xml_comment);
                EditData("/comments", ZapOperation.Create, xml_comment);
            }

            return new SipTrunkItem(parent, newEndpointData.Name, newEndpointData.DeviceImage)
            {
                TrunkId = new_id.ToString(),
                Host = "169.254.1.5",
                XPath = $"/domain/config/sip_trunks/sip_trunk[id='{new_id}']",
                DeviceType = "SipTrunk",
                EndpointInfo = trunkname
            };
        }

        /// <summary>
        /// Computes the next trunk id among the trunks under the root's Integration node and
        /// broadcasts it with the token nextTrunkId instead of returning it. First throws if there
        /// is no Integration node.
        /// </summary>
        private void FindNextTrunkId(string trunkType)
        {
            int new_id = -1;
            IEnumerable<SipTrunkItem> siptrunks = Nodes[0].Items.First(node => node.Header == "Integration").Items.Where(x => x.DeviceType == "SipTrunk").Cast<SipTrunkItem>();
            new_id = GetNextTrunkId(siptrunks, trunkType);
            Messenger.Default.Send(new_id, "nextTrunkId");

        }
        private int GetNextTrunkId(IEnumerable<SipTrunkItem> sipTrunks, string trunkType)
        {
            // The candidate starts one past the system id, or two past it on an A/B system. Each
            // trunk, in ascending TrunkId order, whose id is below candidate+1 raises the
            // candidate by one, and the walk stops at the first trunk at or above candidate+1.
            // Example: SystemIdIndex 1, no A/B, trunks 2, 3, 5: 2 becomes 3, then 4, then 5 >= 5
            // stops, giving 4.
            int new_id = _currentProject.SystemIdIndex + (IsAbSystem() ? 2 : 1);

            SipTrunkItemComparer intComparer = new SipTrunkItemComparer();
            foreach (SipTrunkItem item in sipTrunks.OrderBy(x => x.TrunkId, intComparer))
            {
                if (int.Parse(item.TrunkId) >= (new_id + 1))
                {
                    break;
                }

                new_id++;
            }

            return new_id;
        }

        private void OnConfirmReuseClosed(object sender, WindowClosedEventArgs e)
        {
            // Closing the dialog without a result counts as declining. An empty prompt result
            // clears nexDirnoToUse, so the first available id is used.
            this.reuseDirno = e.DialogResult.GetValueOrDefault();
            if (e.PromptResult != null && e.PromptResult.Length > 0)
            {
                this.nexDirnoToUse = e.PromptResult;
            }
            else
            {
                this.nexDirnoToUse = string.Empty;
            }
            // Releasing confirmDialogSync resumes AddDevice at its await, after both fields above
            // have been set.
            confirmDialogSync.Set();
        }

        /// <summary>
        /// Decides from the first EndpointItem directly under the root: a non-null AbSystem means
        /// an A/B system. With an empty source or no endpoint item it returns false.
        /// </summary>
        private bool IsAbSystem()
        {
            bool retVal = false;

            // This shouldn't happen - but with no projects, the model count is 0.
            if (this._treeViewDataSource.Count == 0)
            {
                return retVal;
            }

            foreach (var node in this._treeViewDataSource?[0]?.Items)
            {
                if (node is EndpointItem)
                {
                    retVal = (node as EndpointItem).AbSystem == null ? false : true;
                    break;
                }
            }
            return retVal;
        }
        private async Task OnReceiveNewAgaExpansionBoardDataAsync(KeyValuePair<string, object> passedData)
        {
            var expansionBoardData = passedData.Value as PaDevice;
            // Controller B moves the board to the B-side system id, as in AddDevice. The directory
            // template is formatted with device id 1 and written in one REPLACE_CONFIG under
            // /domain/config, then the tree is reloaded.
            int systemId = expansionBoardData.Controller == "B" ? _currentProject.SystemIdIndex + 1 : _currentProject.SystemIdIndex;
            string xml_config = CommonFunctions.PrettyPrintXmlString(expansionBoardData.DirectoryData.InnerXml);
            using (StringReader data = new StringReader(xml_config))
            {
                xml_config = CommonFunctions.FormatEndpointConfigString(data, 1, systemId, IsAbSystem(), false).Item1;
                SiAuto.Main.LogString("AGA DirectoryData", xml_config);
                data.Close();
            }

            var xmlStr = new StringBuilder();
            string xmlpath = "/domain/config";
            xmlStr.Append("<config>");
            xmlStr.Append(xml_config);
            xmlStr.Append("</config>");

            EditData(xmlpath, ZapOperation.REPLACE_CONFIG, xmlStr.ToString());
            await ReloadDataTreeAsync(SelectedNodeItem, ComponentTreeView);
        }

        private async Task OnReceiveNewRelayExpansionBoardDataAsync(KeyValuePair<string, object> passedData)
        {
            var expansionBoardData = passedData.Value;
            // The key is an XPath into an endpoint's config; everything from its last /config
            // onward is cut to get the endpoint path. The key must therefore contain /config, or
            // Remove throws.
            int pos = passedData.Key.LastIndexOf("/config");
            string the_key = passedData.Key.Remove(pos);
            string username = string.Empty;
            // The digits inside the username='...' predicate become the username; without a match
            // it stays empty.
            Match usernameMatch = Regex.Match(the_key, @"username='\d+'");
            if (usernameMatch.Success)
            {
                SiAuto.Main.LogString(Level.Debug, "Username Match", usernameMatch.Value);
                Match numberMatch = Regex.Match(usernameMatch.Value, @"\d+");
                if (numberMatch.Success)
                {
                    username = numberMatch.Value;
                }
            }

            // The username element goes in at a fixed character offset of 10 in the ConfigData
            // inner XML, so the template's leading markup decides where it lands.
            string xmlStr = ((PaDevice)expansionBoardData).ConfigData.InnerXml.Insert(10, $"<username>{username}</username>");
            EditData(the_key, ZapOperation.REPLACE_CONFIG, xmlStr);
            await ReloadDataTreeAsync(SelectedNodeItem, ComponentTreeView);
        }

        /// <summary>
        /// Adds elements to each config child of the template root. ab_system carries the
        /// controller letter. ab_double_send_cmd and ab_double_send_audio hold the negation of the
        /// wired-input flags, so a null or false flag writes true.
        /// </summary>
        private static string InsertABendpointData(PaDevice endpointData, int systemId)
        {
            var ab_system_id = $"{systemId:00}";
            XmlNode configNode = endpointData.ConfigData;
            bool syncControl = false, syncAudio = false;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(configNode.InnerXml);
            XmlNode rootNode = doc.FirstChild;


            foreach (XmlNode rootChild in rootNode.ChildNodes)
            {
                if (rootChild.Name == "config")
                {
                    XmlElement elem = doc.CreateElement("ab_system");
                    elem.InnerText = endpointData.Controller;
                    rootChild.AppendChild(elem);

                    syncControl = endpointData.WiredControlInputs.GetValueOrDefault();
                    XmlElement elemSyncControl = doc.CreateElement("ab_double_send_cmd");
                    elemSyncControl.InnerText = (!syncControl).ToString().ToLower();
                    rootChild.AppendChild(elemSyncControl);

                    syncAudio = endpointData.WiredAudioInputs.GetValueOrDefault();
                    XmlElement elemSyncAudio = doc.CreateElement("ab_double_send_audio");
                    elemSyncAudio.InnerText = (!syncAudio).ToString().ToLower();
                    rootChild.AppendChild(elemSyncAudio);
                }
            }

            // For a device inheriting from A, ab_inherit keeps a literal {%device_id:00}
            // placeholder; for example, system 01 and type 2 give 012{%device_id:00}0.
            if (endpointData.Inherit == "A")
            {
                string endpoint_type_id = endpointData.DeviceTypeId;
                XmlElement elem = doc.CreateElement("ab_inherit");
                elem.InnerText = $"{ab_system_id}{endpoint_type_id}" + "{%device_id:00}0";
                rootNode.AppendChild(elem);

                // The XPath starts with //, so it searches the whole document. Elements marked
                // inherit='true' are removed, except gpis and gpios when wired control inputs are
                // off and line when wired audio inputs are off; those stay in the device's own
                // config.
                foreach (XmlNode node in rootNode.SelectNodes("//*[@inherit='true']"))
                {

                    if ((node.Name == "gpis" || node.Name == "gpios") && syncControl == false)
                    {
                        continue;
                    }
                    if (node.Name == "line" && syncAudio == false)
                    {
                        continue;
                    }

                    // remove node with the inherit value as 'true'
                    node.ParentNode.RemoveChild(node);
                }
            }

            // The cast needs SyncZones to hold a value. ab_copy_zones is added only when SyncZones
            // is true, and then always reads true.
            if ((bool)endpointData.SyncZones)
            {
                XmlElement elem = doc.CreateElement("ab_copy_zones");
                elem.InnerText = endpointData.SyncZones.ToString().ToLower();
                rootNode.AppendChild(elem);
            }

            string modifiedXml = doc.InnerXml;
            doc = null;

            return modifiedXml;
        }

        private static string InsertAudioModeEndpointData(string endpointData, string audioMode)
        {
            // Wraps the mode in <mode> and inserts it into the audio section; for example, Voice
            // becomes <mode>Voice</mode>.
            return CommonFunctions.InsertConfigItem(endpointData, "audio", "<mode>" + audioMode + "</mode>");
        }

        /// <summary>
        /// Merges the key XML under the module node's /keys path, whereas the Set variant below
        /// writes it with ZapOperation.Set. Both reload the tree afterwards.
        /// </summary>
        private async Task OnReceiveNewExpansionModuleDataAsync(KeyValuePair<NodeItem, string> passedData)
        {
            NodeItem node = passedData.Key;
            string xmltagdata = passedData.Value;
            string path = node.XPath + "/keys";

            EditData(path, ZapOperation.MERGE_CONFIG, xmltagdata);

            await ReloadDataTreeAsync(this.SelectedNodeItem, ComponentTreeView);
        }
        private async Task OnReceiveSetExpansionModuleDataAsync(KeyValuePair<NodeItem, string> passedData)
        {
            NodeItem node = passedData.Key;
            string xmltagdata = passedData.Value;
            string path = node.XPath + "/keys";

            EditData(path, ZapOperation.Set, xmltagdata);

            await ReloadDataTreeAsync(this.SelectedNodeItem, ComponentTreeView);
        }

        /// <summary>
        /// Replaces the tree source synchronously, without the busy messages, root expansion or
        /// regrouping done by ReloadDataTreeAsync.
        /// </summary>
        private void SetLuaSource()
        {
            var lua_nodelist = _zap.GetNodeList();
            _treeViewDataSource.LuaSource = lua_nodelist as NodeList;
        }

        private async Task ReloadDataTreeAsync()
        {
            // Busy is signalled, then the node list is fetched on a thread-pool thread. The
            // assignment, expansion and regrouping after the await resume on the captured context.
            Messenger.Default.Send(ViewModelMessage.ApplicationBusy);

            var zone_nodelist = await Task.Run(() => (object)_zap.GetNodeList());

            _treeViewDataSource.LuaSource = (NodeList)zone_nodelist;

            Nodes[0].SetExpanded(true);

            GroupOrUngroupDevices();

            Messenger.Default.Send(ViewModelMessage.ApplicationNotBusy);
        }

        /// <summary>
        /// Expanded node paths and endpoints are captured before the reload, because the reload
        /// replaces the tree source. Afterwards, groups are re-expanded when grouping by type is
        /// on. Then either the first saved endpoint is sent with token loadNextEndpoint, or, if
        /// none was saved, the saved nodes are expanded.
        /// </summary>
        private async Task ReloadDataTreeAsync(NodeItem item, RadTreeView treeView, bool bringIntoView = false)
        {
            _expandedNodes = GetExpandedNodes(treeView.ItemsSource);
            _expandedEndpoints = GetExpandedEndpoints(treeView.ItemsSource);

            await ReloadDataTreeAsync();

            if (IsGroupByTypeChecked)
            {
                SetExpandedGroups();
            }
            if (_expandedEndpoints.Count > 0)
            {
                Messenger.Default.Send(_expandedEndpoints.First(), "loadNextEndpoint");
            }
            else if (_expandedNodes.Count > 0)
            {
                SetExpandedNodes();
            }

            // _bringIntoViewPath is cleared unless bringIntoView is true, so a path from an
            // earlier reload is not kept.
            if (bringIntoView)
            {
                this._bringIntoViewPath = item.GetTreePath();
            }
            else
            {
                this._bringIntoViewPath = String.Empty;
            }
        }
        private void SetExpandedGroups()
        {
            // Only saved paths whose last backslash-separated segment is one of these four group
            // headers are expanded here.
            string[] groups = { "Amplifiers", "Backup Amplifiers", "Panels", "Kits" };
            foreach (string path in _expandedNodes)
            {
                int index = path.LastIndexOf('\\');
                if (index >= 0)
                {
                    string header = path.Substring(index + 1);
                    if (groups.Contains(header))
                    {
                        ComponentTreeView.ExpandItemByPath(path);
                    }
                }
            }
        }

        private void ExpandEndpointNode(string endpointPath)
        {
            if (ComponentTreeView == null)
            {
                return;
            }

            // A path that is not among the saved expanded nodes is ignored. Removing it from both
            // lists before expanding means each saved endpoint is expanded only once.
            if (_expandedNodes.Contains(endpointPath))
            {
                // Remove the expanded node path from the list, so it doesn't register as a query item
                this._expandedNodes.Remove(endpointPath);
                // Remove the user name loaded/expanded from the stack so the next pass expands the cached
                // endpoint that logs the queries.
                this._expandedEndpoints.Remove(endpointPath);
                ComponentTreeView.ExpandItemByPath(endpointPath);
            }
        }

        private void OnReceiveGuiItem(GuiItem item)
        {
            var xmltagdata = item.GetConfigString();
            // Replaces the config at the item's own XPath with the string the item builds.
            EditData(item.XPath, ZapOperation.REPLACE_CONFIG, xmltagdata);
        }

        private void OnReceiveMissingReportingOption(KeyValuePair<string, string> item)
        {
            var username = item.Key;
            var newValue = item.Value;
            SetEndpointMissingReporting(username, newValue);
        }
        private void SetEndpointMissingReporting(string userName, string value)
        {
            var xml_path = $"/config_endpoints/endpoints/endpoint[username='{userName}']/missing_reporting";

            // For usernames whose third digit is 2, such as 012050, the value in_primary deletes
            // the missing_reporting element, so no explicit element is stored. Every other case
            // replaces the element with the new value.
            if (Regex.Match(userName, @"^\d{2}2\d{2,}0").Success && value.Equals("in_primary"))
            {
                EditData(xml_path, ZapOperation.Delete, "", false, false);
            }
            else
            {
                string xml_data = "<missing_reporting>" + value + "</missing_reporting>";
                EditData(xml_path, ZapOperation.REPLACE_CONFIG, xml_data);
            }
        }

        private void OnReceiveSysLogMode(KeyValuePair<string, string> item)
        {
            var username = item.Key;
            var sysLogLog = item.Value;
            // Replaces only local_log inside the endpoint's syslog config.
            string xmlPath = $"/config_endpoints/endpoints/endpoint[username='{username}']/config/syslog/local_log";
            string xmlData = "<local_log>" + sysLogLog + "</local_log>";
            EditData(xmlPath, ZapOperation.REPLACE_CONFIG, xmlData);
        }

        private void OnReceiveSysLogDestination(KeyValuePair<string, string> item)
        {
            var username = item.Key;
            var sysLogIpaddr = item.Value;
            // Fixed port and protocol, since the UI specifies just the IP
            string xmlPath = $"/config_endpoints/endpoints/endpoint[username='{username}']/config/syslog/destination[name='remote-1']";
            string xmlData = "<destination><name>remote-1</name><remote><address>" + sysLogIpaddr + "</address><port>514</port><protocol>udp</protocol></remote><filter><facility>local0</facility><severity>debug</severity></filter></destination>";
            // An empty address deletes the remote-1 destination; otherwise the destination, with
            // facility local0 and severity debug, is merged in.
            EditData(xmlPath, string.IsNullOrEmpty(sysLogIpaddr) ? ZapOperation.Delete : ZapOperation.MERGE_CONFIG, xmlData, false, false);
        }

        private void SetEndpointItemAudioDeviceMode()
        {
            // The XPath has no username predicate, so MeditData targets the audio mode of every
            // endpoint at once. An empty project value falls back to HD-Audio, as in
            // SetDefaultAudioDeviceMode.
            var audioMode = String.IsNullOrEmpty(this._currentProject.AudioDeviceMode) ? "HD-Audio" : this._currentProject.AudioDeviceMode;
            string xmltagdata = "<mode>" + audioMode + "</mode>";
            MeditData(
                    $"/config_endpoints/endpoints/endpoint/config/audio/mode",
                    ZapOperation.MERGE_CONFIG,
                    xmltagdata,
                    true,
                    false);
        }

        private void SetEndpointItemVolOverridePriority(int oldValue, int newValue)
        {
            // Calls HandleLineVolOverrideSetting once for each channel listed for the model: ch2
            // for ESC1, ch1 and ch2 for the ENA models, amp and ln_out for the listed kits, and
            // amp for IP-SPEAKER. Other models are skipped.
            var allEndpoints = GetAllEndpoints();
            foreach (EndpointItem item in allEndpoints)
            {
                switch (item.DeviceModel)
                {
                    case "ESC1":
                        HandleLineVolOverrideSetting(oldValue, newValue, item.UserName, "ch2");
                        break;
                    case "ENA2200":
                    case "ENA2400":
                    case "ENA2400AC":
                    case "ENA2100AC":
                    // This case is written "ENA2200-AC2", as in the missing-reporting switch.
                    // Only the exact model string matches here.
                    case "ENA2200-AC2":
                    case "ENA2400-AC2":
                        HandleLineVolOverrideSetting(oldValue, newValue, item.UserName, "ch1");
                        HandleLineVolOverrideSetting(oldValue, newValue, item.UserName, "ch2");
                        break;
                    case "TKIS-2":
                    case "TKIE-1":
                    case "TKIE-2":
                    case "LCM-A":
                        HandleLineVolOverrideSetting(oldValue, newValue, item.UserName, "amp");
                        HandleLineVolOverrideSetting(oldValue, newValue, item.UserName, "ln_out");
                        break;
                    case "IP-SPEAKER":
                        HandleLineVolOverrideSetting(oldValue, newValue, item.UserName, "amp");
                        break;
                }
            }
        }

    }
}
