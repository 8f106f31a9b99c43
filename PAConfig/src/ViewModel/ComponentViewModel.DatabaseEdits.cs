using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PACommon;
using PAConfig.Properties;
using PAConfigData.Enums;
using PAConfigModel.Models;
using Telerik.Windows.Controls;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// The members the other parts call and no part held: the edit wrapper over the repository,
    /// opening the project's database, the node event handlers, paired endpoints, comments and
    /// the deletes of the tree's items.
    /// </summary>
    public partial class ComponentViewModel
    {
        /// <summary>
        /// An edit of the configuration database; true when the repository made it. The flags are
        /// the ones the callers name (objectMapping and updateParent also by position); the
        /// repository has no setting they switch, so every edit goes the same way.
        /// </summary>
        private bool EditData(string path, ZapOperation operation, string data = "", bool objectMapping = true, bool updateParent = true,
            bool addParentNode = true, bool connectDialog = true, bool setProjectChanged = true, bool isUndoable = true)
        {
            return Edit(_zap.EditData, path, operation, data);
        }

        /// <summary>
        /// The same over the repository's MeditData, for a path that selects several nodes.
        /// </summary>
        private bool MeditData(string path, ZapOperation operation, string data, bool objectMapping = true, bool updateParent = true)
        {
            return Edit(_zap.MeditData, path, operation, data);
        }

        private static bool Edit(Func<string, ZapOperation, string, bool, object> edit, string path, ZapOperation operation, string data)
        {
            try
            {
                return edit(path, operation, data, false) is bool done && done;
            }
            catch (Exception e) when (e is InvalidOperationException || e is NotSupportedException || e is ArgumentException
                                      || e is System.Xml.XmlException || e is System.Xml.XPath.XPathException)
            {
                SiAuto.Main.LogException($"EditData {operation} {path}", e);
                return false;
            }
        }

        /// <summary>
        /// Opens the project's database: loads it, sets where edits are saved (the database itself
        /// with auto-save, else a tmp_ copy beside it) and builds the node tree. Cleanup waits for
        /// this to end.
        /// </summary>
        private void DoLoadDatabase(string path, string databaseFile)
        {
            SiAuto.Main.EnterMethod(Level.Debug, this, nameof(DoLoadDatabase));
            try
            {
                _zap.SetDataBasePath(path, databaseFile);
                if (_zap.LoadLocalDataBase() == null)
                {
                    SiAuto.Main.LogError("The database {0} could not be loaded", Path.Combine(path, databaseFile));
                    return;
                }

                if (Settings.Default.AutoSave)
                {
                    _zap.SetAutoSave();
                }
                else
                {
                    _zap.SetAutoSave(string.Format("{0}/tmp_{1}", path, databaseFile));
                }

                SetLuaSource();
                Nodes[0].SetExpanded(true);
                GroupOrUngroupDevices();

                // The zone view gets the project's zones, their member changes going to the
                // database; queued, so that it comes after the zone view empties its list for the
                // project change.
                var zones = (ZoneList)_zap.LoadGroups();
                foreach (var zone in zones)
                {
                    zone.EndpointsLoaded = true;
                }
                DispatcherHelper.RunAsync(() => Messenger.Default.Send(zones, "initZoneList"));

                Messenger.Default.Send(IsAbSystem() ? ViewModelMessage.ABProjectLoaded : ViewModelMessage.SingleProjectLoaded);
                Messenger.Default.Send(ViewModelMessage.ProjectLoaded);
            }
            finally
            {
                autoEvent.Set();
                SiAuto.Main.LeaveMethod(Level.Debug, this, nameof(DoLoadDatabase));
            }
        }

        /// <summary>
        /// Stamps a node with the report id and lets it send its property changes.
        /// </summary>
        private void SetEventHandlerWorker(int depth, NodeItem node, Guid id)
        {
            node.ReportId = id;
            node.SetEventHandler(true);
        }

        private void UnsetEventHandler()
        {
            foreach (var node in Nodes)
            {
                node.Traverse((depth, item, id) => item.SetEventHandler(false), node.ReportId);
            }
        }

        private void UnregisterMessages()
        {
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// The header of the endpoint's partner in an A/B pair: the endpoint it inherits from, or
        /// the one that inherits from it.
        /// </summary>
        private bool FindPairedEndpoint(EndpointItem endpoint, out string pairedEndpointHeader)
        {
            pairedEndpointHeader = null;
            if (endpoint == null || !endpoint.IsPaired)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(endpoint.InheritFrom))
            {
                pairedEndpointHeader = endpoint.InheritFrom;
            }
            else
            {
                pairedEndpointHeader = Nodes.SelectMany(z => z.Items)
                    .SelectMany(x => x is DeviceGroupItem ? x.Items : (IEnumerable<NodeItem>)new[] { x })
                    .OfType<EndpointItem>().FirstOrDefault(x => x.InheritFrom == endpoint.Header)?.Header;
            }
            return pairedEndpointHeader != null;
        }

        /// <summary>
        /// Deletes the endpoint from the database (the endpoint, the directory entries of it and
        /// its lines, their zone and group memberships, its comment and its place as active or
        /// backup amplifier) and from the tree.
        /// </summary>
        private async Task DeleteOneEndpointAsync(EndpointItem item)
        {
            Messenger.Default.Send(ViewModelMessage.SetApplicationBusy);

            var lines = _zap.GetLeafListData($"/domain/config/directory/dir[endpoint='{item.UserName}']/username");
            bool deleted = await Task.Run(() => DeleteOneEndpointInZdb(item));
            if (deleted)
            {
                item.Parent?.Items.Remove(item);
                // The zone view drops the endpoint and its lines from every zone that held them.
                foreach (var username in lines.Prepend(item.UserName))
                {
                    Messenger.Default.Send(new KeyValuePair<string, string>(null, username), "deleteZoneMember");
                }
                amplifierList.Clear();
                ctrlOutputList.Clear();
                audioSourceList.Clear();
                audioOutputSourceList.Clear();
                deviceEndpointList.Clear();
                audioSourceWithOutputList.Clear();
                allEndpointsList.Clear();
            }

            Messenger.Default.Send(ViewModelMessage.SetApplicationIdle);
        }

        private bool DeleteOneEndpointInZdb(EndpointItem item)
        {
            string userName = item.UserName;
            var usernames = new List<string> { userName };
            usernames.AddRange(_zap.GetLeafListData($"/domain/config/directory/dir[endpoint='{userName}']/username"));
            foreach (var username in usernames)
            {
                EditData($"/domain/config/groups/group/line[.='{username}']", ZapOperation.Delete, "", false, false);
                EditData($"/domain/config/directory/dir[username='{username}']", ZapOperation.Delete, "", false, false);
            }
            EditData($"/comments/comment[path='/config_endpoints/endpoints/endpoint[username=\"{userName}\"]']", ZapOperation.Delete, "", false, false);
            _zap.DeleteFromActiveAmpList(userName);

            return EditData($"/config_endpoints/endpoints/endpoint[username='{userName}']", ZapOperation.Delete, "");
        }

        /// <summary>
        /// Removes the comment that SetComment stored for the item's path; with sourceFilter also
        /// the source and destination comments that SetSourceFilterComment stored beside it.
        /// </summary>
        private void DeleteComment(string itemPath, bool sourceFilter)
        {
            var commentPath = "/comments";
            int position = 0;
            Match match = Regex.Match(itemPath, "/config_endpoints/endpoints/endpoint\\[username='\\d{6,}'\\]", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                commentPath = match.Value + "/comments";
                position = match.Length;
            }

            var path = itemPath.Substring(position).Replace('\'', '"');
            EditData($"{commentPath}/comment[path='{path}']", ZapOperation.Delete, "", false, false);
            if (sourceFilter)
            {
                EditData($"{commentPath}/comment[path='{path}/source']", ZapOperation.Delete, "", false, false);
                EditData($"{commentPath}/comment[path='{path}/destination']", ZapOperation.Delete, "", false, false);
            }
        }

        /// <summary>
        /// Records in the project file when its configuration was last changed (LastModified, the
        /// project's LastUpdated).
        /// </summary>
        private void SetVersionAndUpdated(bool updated)
        {
            if (!updated || _currentProject == null)
            {
                return;
            }

            _currentProject.LastUpdated = CommonFunctions.GetCurrentDateTimeString();
            _configProjectFileService.SaveProjectElementName(new FileInfo(Path.Combine(_currentProject.Path, "config.xml")), "LastModified", _currentProject.LastUpdated);
        }

        private object AddEndpoint(string xmlData, NodeItem parent, string username)
        {
            return _zap.AddEndpointData(xmlData, parent, username);
        }

        /// <summary>
        /// Deletes what CanDeleteItem allows: devices with their A/B partners, an input action,
        /// an output function, the audio programs of a line, or the item itself (a LET, a SIP
        /// trunk or its device, a directory number of the project's range, a modbus rule).
        /// </summary>
        private async Task OnItemDeleteAsync(NodeItem item)
        {
            if (!CanDeleteItem(item))
            {
                return;
            }

            if (item is EndpointItem)
            {
                if (IsGroupByTypeChecked)
                {
                    await DeletePairedItemsFromDeviceGroupAsync();
                }
                else
                {
                    await DeletePairedItemsFromSystemNodeAsync();
                }
            }
            else if (item.InputActions.Count > 0)
            {
                DeleteComment(item.XPath, false);
                EditData(item.XPath, ZapOperation.Delete, "");
                item.InputActions.Clear();
            }
            else if (item is GpoItem gpo && item.OutputActions.Count > 0)
            {
                OnReceiveDeleteNodeItem(gpo);
            }
            else if (item.OutputActions.Count > 0)
            {
                DeleteComment(item.XPath + "/gpo_function", true);
                EditData(item.XPath + "/gpo_function", ZapOperation.Delete, "");
                item.OutputActions.Clear();
            }
            else if (item.AudioPrograms.Count > 0)
            {
                foreach (var program in item.AudioPrograms.ToList())
                {
                    RemoveProgramFromLine(item, program);
                }
            }
            else
            {
                Match dirno = Regex.Match(item.XPath, @"/dir\[username='(\d+)'\]$");
                if (dirno.Success)
                {
                    OnReceiveDeleteDirno(dirno.Groups[1].Value);
                }
                else
                {
                    EditData(item.XPath, ZapOperation.Delete, "");
                }
                DeleteComment(item.XPath, false);
                item.Parent?.Items.Remove(item);
            }
        }

        /// <summary>
        /// Once confirmed, deletes the selected device's expansion modules (keys, relays and AGA
        /// boards) with their comments, and reloads the tree.
        /// </summary>
        private async void OnExpansionModulesDeleteAsync(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult != true || !(SelectedNodeItem is EndpointItem endpoint))
            {
                return;
            }

            foreach (var module in endpoint.GetExpansionModuleItems().ToList())
            {
                DeleteComment(module.XPath, true);
                EditData(module.XPath, ZapOperation.Delete, "");
            }
            await ReloadDataTreeAsync(SelectedNodeItem, ComponentTreeView);
        }

        /// <summary>
        /// Takes the line out of every zone (its group entries).
        /// </summary>
        private void DeleteAgaLineFromZones(string username)
        {
            EditData($"/domain/config/groups/group/line[.='{username}']", ZapOperation.Delete, "", false, false);
        }
    }
}
