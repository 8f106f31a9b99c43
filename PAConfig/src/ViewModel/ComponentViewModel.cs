/*
 * Drives a tree of system configuration nodes for the view. The constructor builds the tree data
 * source and a script-backed repository with its schema and database script folders. Selecting a
 * node rebuilds the header text, broadcasts the change and updates the commands. Editing the
 * comment writes an XML fragment back through EditData. Endpoints shown as load-on-demand
 * placeholders are fetched from the repository, inline or on a background worker, under a static
 * mutex. Each fetched endpoint replaces its placeholder, and a finished background load either
 * starts the next pending endpoint or restores expanded nodes and the selection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using PACommon;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using System.Linq;
using Gurock.SmartInspect;
using PAConfig.Properties;
using PAConfigData;
using PAConfigData.Enums;
using PAConfigData.Interfaces;
using PAConfigModel.Interfaces;
using PAConfigModel.Models;
using GalaSoft.MvvmLight.Threading;
using Nito.AsyncEx;

namespace PAConfig.ViewModel
{
    public partial class ComponentViewModel : GalaSoft.MvvmLight.ViewModelBase, IDisposable
    {

        #region Fields

        /// <summary>
        /// Injected service; the constructor only stores it.
        /// </summary>
        private readonly IConfigProjectFileService _configProjectFileService;

        /// <summary>
        /// AsyncAutoResetEvent lets one awaiting caller continue per Set and then resets itself;
        /// each instance creates its own pair in the constructor.
        /// </summary>
        private AsyncAutoResetEvent autoEvent;
        private AsyncAutoResetEvent confirmDialogSync; 

        /// <summary>
        /// These lists start empty, so readers see an empty list, not null, before they are filled.
        /// </summary>
        private List<AmplifierEndpoint> amplifierList = new List<AmplifierEndpoint>();
        private readonly TreeViewDataSource _treeViewDataSource;
        private NodeItem _selectedNodeItem;
        private List<MsgData> systemMessageTypesList = new List<MsgData>();

        private List<AudioSource> audioSourceList = new List<AudioSource>();
        private List<ProgramSequence> programSequenceList = new List<ProgramSequence>();
        private List<AudioSource> audioOutputSourceList = new List<AudioSource>();
        private List<MessageFileAudioSource> tickToneSourceList = new List<MessageFileAudioSource>();
        private List<ExternalEndpoint> externalEndpointList = new List<ExternalEndpoint>();
        private List<ExternalSource> externalSourceList = new List<ExternalSource>();
        private List<DeviceEndpoint> deviceEndpointList = new List<DeviceEndpoint>();
        private List<AudioSource> audioSourceWithOutputList = new List<AudioSource>();
        private List<IEndpointEMT> allEndpointsList = new List<IEndpointEMT>();

        /// <summary>
        /// Tree paths that SetExpandedNodes expands once on-demand endpoint loading finishes; it
        /// clears the list afterwards.
        /// </summary>
        private List<string> _expandedNodes = new List<string>();
        /// <summary>
        /// While non-empty, a finished background load sends its first entry with the
        /// "loadNextEndpoint" token instead of restoring expansion.
        /// </summary>
        private List<string> _expandedEndpoints = new List<string>();

        private List<string> ctrlOutputList = new List<string>();
        private AmcCredentials amcCredentials = new AmcCredentials();

        /// <summary>
        /// Passed to RaisePropertyChanged so that message receivers can match the selection
        /// broadcast by name.
        /// </summary>
        public const string SelectedNodeItemPropertyName = "SelectedNodeItem";
        private string _projectName;
        private string _rootHeader;
        private ZapRepository _zap;
        private IProject _currentProject;
        /// <summary>
        /// Default file name; the second constructor overwrites it with its databaseFile argument.
        /// </summary>
        private string _dataBaseFile = "DataBase.zdb";
        private string _systemName;
        private string _systemComment;
        private ContentState _contentState;
        /// <summary>
        /// New for every instance and passed to the tree data source.
        /// </summary>
        private readonly Guid _id;
        private bool reuseDirno;
        private string nexDirnoToUse;

        /// <summary>
        /// Static, so every instance shares one tree control set from outside; SetExpandedNodes
        /// does nothing while it is null.
        /// </summary>
        internal static RadTreeView ComponentTreeView;
        #endregion

        #region Construct
        /// <summary>
        /// The repository is given its schema and database script folders before messages are
        /// registered. The view starts Hidden, with connecting lines taken from the saved settings.
        /// </summary>
        public ComponentViewModel(IConfigProjectFileService configProjectFileService)
        {
            _configProjectFileService = configProjectFileService;

            _id = Guid.NewGuid();
            autoEvent = new AsyncAutoResetEvent();
            confirmDialogSync = new AsyncAutoResetEvent();
            _treeViewDataSource = new TreeViewDataSource(_id);

            // Resolved against the working directory at construction time, so a changed current
            // directory points the repository at another script file.
            _zap = new ZapRepository(Path.Combine(Directory.GetCurrentDirectory(), "zap_adaptor.lua"));
            // The field is static, so each construction replaces the mutex that all instances use
            // with a new one.
            bwMutex = new Mutex();
            
            string mainVersion = CommonFunctions.GetEMTMainVersion();
            // Both folders sit under the common application data folder, one level per main
            // version, ending in "Schemas" and "DbScripts".
            var schemaPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Daltelix Syririx\Exigo", mainVersion, "Schemas");
            var dbScriptPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Daltelix Syririx\Exigo", mainVersion, "DbScripts");
            // Stays null, so SetSchemaPath receives no configuration script path.
            string cfgScriptPath = null;
            SiAuto.Main.LogString(Level.Verbose, "Schema Path", schemaPath);
            _zap.SetSchemaPath(schemaPath, cfgScriptPath);
            SiAuto.Main.LogString(Level.Verbose, "Db Script Path", dbScriptPath);
            _zap.SetDbScriptPath(dbScriptPath);
            

            RegisterMessages();

            _contentState = ContentState.Hidden;
            _showConnectingLines = Settings.Default.ShowConnectingLines;
        }
        /// <summary>
        /// Chains to the first constructor, which resolves the file service through the service
        /// locator. It then stores the project and file name and loads the database at once.
        /// </summary>
        public ComponentViewModel(IProject project, string path, string databaseFile)
            : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<IConfigProjectFileService>())
        {
            _currentProject = project;
            _dataBaseFile = databaseFile;
            // DataBaseFile returns the databaseFile value just stored.
            DoLoadDatabase(path, DataBaseFile);
        }
        #endregion

        #region Properties
        public NodeItem SelectedNodeItem
        {
            get { return _selectedNodeItem; }
            set
            {                
                // Assigning the same node again does nothing, so its handler is not attached
                // twice.
                if (value == _selectedNodeItem)
                    return;

                // Before leaving the old node, the setter detaches this view model from it and
                // tells the zone view model to drop the old device by its username.
                if (_selectedNodeItem != null)
                {
                    // DeviceProperties is read through IDictionary to test for the "username" key
                    // before the dynamic member is read. A node without it sends an empty string
                    // with UnselectInZoneViewModel.
                    string curDeviceUsername = ((IDictionary<string, object>)_selectedNodeItem.DeviceProperties).ContainsKey("username") ? _selectedNodeItem.DeviceProperties.username as string : "";
                    // Without this, edits on a deselected node would still reach
                    // OnSelectedNodeItemPropertyChanged.
                    _selectedNodeItem.PropertyChanged -= OnSelectedNodeItemPropertyChanged;
                    Messenger.Default.Send<string>(curDeviceUsername, MessengerTokens.UnselectInZoneViewModel);
                }

                _selectedNodeItem = value;
                // Cleared first, so a null selection leaves SetSelectedNode nothing to bring into
                // view.
                _bringIntoViewPath = string.Empty;
                if (_selectedNodeItem != null)
                {
                    // Example: RootHeader "System" and Header "Amp1" give "System/Amp1"; a null
                    // RootHeader gives just "Amp1".
                    string separator = _selectedNodeItem.RootHeader != null ? @"/" : string.Empty;
                    RootHeader = (_selectedNodeItem.RootHeader ?? string.Empty) + separator + _selectedNodeItem.Header;
                    _selectedNodeItem.IsSelected = true;
                    _selectedNodeItem.PropertyChanged += OnSelectedNodeItemPropertyChanged;

                    // Kept for SetSelectedNode, which scrolls to and selects this path after
                    // background endpoint loads.
                    _bringIntoViewPath = _selectedNodeItem.GetTreePath();

                    SetCommands();
                }
                else
                {
                    RootHeader = string.Empty;
                }

                // Broadcast with true, so listeners also get a message; it always carries null as
                // the old value, not the previous node.
                RaisePropertyChanged(SelectedNodeItemPropertyName, (NodeItem)null, _selectedNodeItem, true);
            }
        }
        public string RootHeader
        {
            get { return _rootHeader; }
            set
            {
                if (value == _rootHeader)
                    return;

                var old = _rootHeader;
                _rootHeader = value;
                // Unlike ProjectName, this passes both old and new values and broadcasts the
                // change.
                RaisePropertyChanged("RootHeader", old, _rootHeader, true);
            }
        }
        public ObservableCollection<NodeItem> Nodes
        {
            get { return _treeViewDataSource; }
        }
        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                // value must not be null, since Equals is called on it.
                if (value.Equals(_projectName))
                    return;

                _projectName = value;
                RaisePropertyChanged("ProjectName");
            }
        }
        public string SystemName
        {
            get { return _systemName; }
            set
            {
                if (value.Equals(_systemName)) return;
                _systemName = value;
                RaisePropertyChanged("SystemName");
            }
        }

        /// <summary>
        /// Besides storing the text, the setter writes it for the selected node through EditData
        /// when that node has an XPath. With no such node, only the notification is raised.
        /// </summary>
        public string SystemComment
        {
            get { return _systemComment; }
            set
            {
                if (value.Equals(_systemComment)) return;
                _systemComment = value;
                NodeItem node = SelectedNodeItem;
                if (node != null && !String.IsNullOrEmpty(node.XPath))
                {
                    String path = "/comments";
                    var pathLength = 0;
                    // Matches an endpoint selected by a username of six or more digits, ignoring
                    // case.
                    Match match = Regex.Match(node.XPath, @"/config_endpoints/endpoints/endpoint\[username='\d{6,}'\]", RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        // Example: XPath
                        // "/config_endpoints/endpoints/endpoint[username='123456']/x" gives target
                        // "/config_endpoints/endpoints/endpoint[username='123456']/comments" and
                        // comment path "/x". Without a match the target is "/comments" and the
                        // full XPath is used.
                        path = match.Value + "/comments";
                        pathLength = match.Length;
                    }

                    // Single quotes in the path become double quotes. SecurityElement.Escape turns
                    // characters such as <, >, & and quotes in the comment into XML entities, so
                    // the text cannot break the fragment.
                    String escComment = "<comments><comment><path>" + node.XPath.Substring(pathLength).Replace('\'', '"') + "</path><text>" + System.Security.SecurityElement.Escape(_systemComment) + "</text></comment></comments>";
                    EditData(path, ZapOperation.Replace, escComment);                    
                }
                RaisePropertyChanged("SystemComment");
            }
        }

        public string DataBaseFile
        {
            get { return _dataBaseFile; }
            set
            {
                // No equality check, so every assignment raises the notification.
                _dataBaseFile = value;
                RaisePropertyChanged("DataBaseFile");
            }
        }

        public ContentState ContentState
        {
            get { return _contentState; }
            set
            {
                _contentState = value;
                RaisePropertyChanged("ContentState");
            }
        }
        private bool _showConnectingLines;

        public bool ShowConnectingLines
        {
            get { return _showConnectingLines; }
            set
            {
                _showConnectingLines = value;
                RaisePropertyChanged("ShowConnectingLines");
            }
        }

        /// <summary>
        /// Computed on every read; nothing here raises a change notification for it.
        /// </summary>
        public bool CanPasteHere { get { return CanExecutePasteCommand(); } }

        public bool CanDuplicate { get { return CanDuplicateEndpoint(); } }


        private bool _isDragDropEnabled;
        
        public bool IsDragDropEnabled
        {
            get { return _isDragDropEnabled; }
            set
            {
                _isDragDropEnabled = value;
                RaisePropertyChanged("IsDragDropEnabled");
            }
        }
        
        /// <summary>
        /// Reads and writes the flag on _currentProject, so a project must have been set.
        /// </summary>
        public bool IsGroupByTypeChecked
        {
            get
            {
                return _currentProject.UseGroupByType;
            }
            set
            {
                _currentProject.UseGroupByType = value;
                RaisePropertyChanged("IsGroupByTypeChecked");
            }
        }
        #endregion

        #region Methods
        public override void Cleanup()
        {
            SiAuto.Main.EnterMethod(Level.Debug, this, nameof(Cleanup));
            // Blocks the caller until CleanupAsync completes; a failure there surfaces from Wait
            // wrapped in an AggregateException.
            CleanupAsync().Wait();
            SiAuto.Main.LeaveMethod(Level.Debug, this, nameof(Cleanup));
        }

        /// <summary>
        /// Synchronous load of a placeholder endpoint. Returns null when obj is null, not
        /// load-on-demand or already loading; otherwise the repository result replaces obj at its
        /// index in the parent, with event handlers attached through Traverse. For a paired
        /// endpoint the partner is fetched and swapped in too.
        /// </summary>
        private EndpointItem LoadEndpoint(EndpointItem obj)
        {
            if (obj == null || !obj.IsLoadOnDemand)
                return null;

            if (obj.IsLoading)
                return null;

            EndpointItem result;
            // Requires at least one root node; its report id is handed to every handler attached
            // below.
            var reportId = Nodes[0].ReportId;
            var parent = obj.Parent;
            // Taken before loading; -1 means obj is not in its parent, and then nothing is
            // replaced.
            var idx = parent.Items.IndexOf(obj);
            try
            {
                bwMutex.WaitOne();
                // Set only after the mutex is held; the IsLoading check above turns a second
                // request for the same placeholder into a null return.
                obj.IsLoading = true;
                result = _zap.GetEndpoint(parent, obj.UserName, obj.IsPaired) as EndpointItem;
                if (result != null && idx >= 0)
                {
                    result.Traverse(this.SetEventHandlerWorker, reportId);
                    parent.Items[idx] = result;
                }

                if (obj.IsPaired && parent.Items.Count > 0)
                {
                    // A partner is either the sibling whose header equals obj.InheritFrom or, when
                    // obj inherits from nothing, the sibling that inherits from obj. First throws
                    // if neither exists; the finally block still releases the mutex and clears
                    // IsLoading.
                    if (obj.InheritFrom != null)
                    {
                        var eObj = parent.Items.First(x => x.Header == obj.InheritFrom) as EndpointItem;
                        var i = parent.Items.IndexOf(eObj);
                        var eResult = _zap.GetEndpoint(parent, eObj.UserName) as EndpointItem;
                        if (eResult != null && i >= 0)
                        {
                            eResult.Traverse(this.SetEventHandlerWorker, reportId);
                            parent.Items[i] = eResult;
                            eResult.IsLoadOnDemand = false;
                        }
                    }
                    else
                    {
                        var eObj = parent.Items.First(x => x.DeviceType != null && (x as EndpointItem).InheritFrom == obj.Header) as EndpointItem;
                        var i = parent.Items.IndexOf(eObj);
                        var eResult = _zap.GetEndpoint(parent, eObj.UserName) as EndpointItem;
                        if (eResult != null && i >= 0)
                        {
                            eResult.Traverse(this.SetEventHandlerWorker, reportId);
                            parent.Items[i] = eResult;
                            eResult.IsLoadOnDemand = false;
                        }
                    }
                }
            }
            catch (AbandonedMutexException ex)
            {
                SiAuto.Main.LogException(ex);
                result = null;
            }
            finally
            {
                bwMutex.ReleaseMutex();
                obj.IsLoading = false;
            }

            return result;
        }

        /// <summary>
        /// Does nothing when no paired station is found for endpointItem.
        /// </summary>
        public void SetPairedLoadOnDemand(EndpointItem endpointItem, bool loadOnDemand)
        {
            string pairedStation;
            EndpointItem pairedItem;
            if (this.FindPairedEndpoint(endpointItem, out pairedStation))
            {
                pairedItem = GetPairedEndpointItem(endpointItem, pairedStation);
                pairedItem.IsLoadOnDemand = loadOnDemand;
            }
        }

        /// <summary>
        /// Background variant of LoadEndpoint. The worker fetches the endpoint and any partner
        /// under the mutex, and the completed handler does every tree change. result is read right
        /// after the worker starts, so callers get the loaded endpoint through the parent's Items.
        /// </summary>
        public EndpointItem DoLoadEndpointBkg(EndpointItem obj)
        {
            if (obj == null)
                return null;

            EndpointItem result = null;

            var reportId = Nodes[0].ReportId;
            var parent = obj.Parent;
            var idx = parent.Items.IndexOf(obj);

            using (BackgroundWorker bw = new BackgroundWorker())
            {
                bw.DoWork += (sender, e) =>
                {
                    try
                    {
                        bwMutex.WaitOne();
                        // The worker receives repository, parent, username, paired flag, header
                        // and InheritFrom in one tuple, so it does not read obj itself.
                        var x = e.Argument as Tuple<ZapRepository, NodeItem, string, bool, string, string>;
                        var z0 = x.Item1;
                        var parent0 = x.Item2;
                        var user0 = x.Item3;
                        var isPaired0 = x.Item4;

                        EndpointItem result0 = z0.GetEndpoint(parent0, user0) as EndpointItem;
                        if (isPaired0 && parent0.Items.Count > 0)
                        {
                            var bw_header = x.Item5;
                            var bw_inheritFrom = x.Item6;
                            EndpointItem eResult0;
                            int i0;
                            if (bw_inheritFrom != null)
                            {
                                var bw_eObj = parent0.Items.First(qx => qx.Header == bw_inheritFrom) as EndpointItem;
                                i0 = parent0.Items.IndexOf(bw_eObj);
                                eResult0 = z0.GetEndpoint(parent0, bw_eObj.UserName) as EndpointItem;
                            }
                            else
                            {
                                var bw_eObj = parent0.Items.First(qx => qx.DeviceType != null && (qx as EndpointItem).InheritFrom == bw_header) as EndpointItem;
                                i0 = parent0.Items.IndexOf(bw_eObj);
                                eResult0 = z0.GetEndpoint(parent0, bw_eObj.UserName) as EndpointItem;
                            }
                            // Result is endpoint, partner and partner index; an unpaired load
                            // gives null and -1, so completion skips the partner.
                            e.Result = new Tuple<EndpointItem, EndpointItem, int>(result0, eResult0, i0);
                        }
                        else
                        {
                            e.Result = new Tuple<EndpointItem, EndpointItem, int>(result0, null, -1);
                        }
                    }
                    catch (AbandonedMutexException ex)
                    {
                        SiAuto.Main.LogException(ex);
                        e.Result = null;
                    }
                    finally
                    {
                        bwMutex.ReleaseMutex();
                    }

                };
                bw.RunWorkerCompleted += (sender, e) =>
                {
                    // Any exception other than an abandoned mutex ends here: it is logged, the
                    // spinner message is sent and the tree is left unchanged.
                    if (e.Error != null)
                    {
                        SiAuto.Main.LogException(e.Error);
                        Messenger.Default.Send<ViewModelMessage>(ViewModelMessage.SpinnerUp);
                        return;
                    }
                    if (e.Result == null)
                    {
                        return;
                    }

                    var y = e.Result as Tuple<EndpointItem, EndpointItem, int>;
                    result = y.Item1;
                    var eResult = y.Item2;
                    var i = y.Item3;
                    // The partner is swapped in before the main endpoint; both are marked loaded
                    // so they are not fetched again.
                    if (eResult != null && i >= 0)
                    {
                        eResult.Traverse(this.SetEventHandlerWorker, reportId);
                        parent.Items[i] = eResult;
                        eResult.IsLoadOnDemand = false;
                    }

                    if (result != null && idx >= 0)
                    {
                        result.Traverse(this.SetEventHandlerWorker, reportId);
                        parent.Items[idx] = result;
                        result.IsLoadOnDemand = false;
                        // An endpoint loaded by expanding it stays expanded in its placeholder's place.
                        result.IsExpanded = obj.IsExpanded;
                        // Loads are chained: while endpoints are pending, the first is handed on
                        // to start the next load. Only when none remain are expanded nodes
                        // restored and the saved selection shown.
                        if (_expandedEndpoints.Count > 0)
                        {
                            Messenger.Default.Send<string>(_expandedEndpoints.First(), "loadNextEndpoint");
                        }
                        else
                        {
                            if (_expandedNodes.Count > 0)
                            {
                                SetExpandedNodes();
                            }
                            SetSelectedNode();
                        }
                    }
                    Messenger.Default.Send<ViewModelMessage>(ViewModelMessage.SpinnerUp);
                };
                if (!bw.IsBusy)
                {
                    // The worker was created just above, so it is never busy at this point.
                    bw.RunWorkerAsync(new Tuple<ZapRepository, NodeItem, string, bool, string, string>(_zap,
                        parent, obj.UserName, obj.IsPaired, obj.Header, obj.InheritFrom));
                }
            }

            return result;
        }

        /// <summary>
        /// Horizontal scrolling and global animations are switched off while each saved path
        /// expands, then turned back on. Scrolling goes back to Auto, not to its earlier value.
        /// Both pending lists are then replaced with empty ones.
        /// </summary>
        private void SetExpandedNodes()
        {
            if (ComponentTreeView == null)
                return;
            ComponentTreeView.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            Telerik.Windows.Controls.Animation.AnimationManager.IsGlobalAnimationEnabled = false;
            foreach (var nodeToExpand in _expandedNodes)
            {
                ComponentTreeView.ExpandItemByPath(nodeToExpand);
            }
            _expandedNodes = new List<string>();
            _expandedEndpoints = new List<string>();
            Telerik.Windows.Controls.Animation.AnimationManager.IsGlobalAnimationEnabled = true;
            ComponentTreeView.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Scrolls the stored selection path into view at offset (0, 100) and selects it; an empty
        /// path does nothing.
        /// </summary>
        private void SetSelectedNode()
        {
            if (!string.IsNullOrEmpty(_bringIntoViewPath))
            {
                ComponentTreeView.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                ComponentTreeView.BringPathIntoView(_bringIntoViewPath, new Point(0, 100));
                ComponentTreeView.SelectItemByPath(_bringIntoViewPath);
                ComponentTreeView.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }

        private string _bringIntoViewPath;

        /// <summary>
        /// Static and shared by all instances; LoadEndpoint and the background worker each hold it
        /// around their repository reads.
        /// </summary>
        private static Mutex bwMutex;

        #endregion

        #region MVVM Light Commands

        private bool _endpointRequestInProgress = false;

        #region ItemDoubleClickedCommand

        private RelayCommand _itemDoubleClickedCommand;

        public RelayCommand ItemDoubleClickedCommand
        {
            get
            {
                // Each command is created on first read and cached, so bindings keep the same
                // instance.
                return _itemDoubleClickedCommand ?? (_itemDoubleClickedCommand = new RelayCommand(OnItemDoubleClicked));
            }
        }
        #endregion
        #region DeleteCommand

        private RelayCommand _deleteCommand;

        public RelayCommand DeleteCommand
        {
            get
            {
                // Both the delete action and its can-execute check read SelectedNodeItem when they
                // run, not when the command is created.
                return _deleteCommand ?? (_deleteCommand = new RelayCommand(async () => await RequestItemDeleteAsync(SelectedNodeItem), () => CanDeleteItem(SelectedNodeItem)));
            }
        }
        #endregion

        #region DeleteExpansionModulesCommand

        private RelayCommand deleteExpansionModulesCommand;

        public RelayCommand DeleteExpansionModulesCommand
        {
            get
            {
                return deleteExpansionModulesCommand ?? (deleteExpansionModulesCommand = new RelayCommand(() => RequestExpansionModuleDelete(SelectedNodeItem), () => CanDeleteExpansionModuleItem(SelectedNodeItem)));
            }
        }
        #endregion

        #region PasteCommand
        private RelayCommand _pasteCommand;

        public RelayCommand PasteCommand
        {
            get
            {
                // The same CanExecutePasteCommand backs CanPasteHere.
                return _pasteCommand ?? (_pasteCommand = new RelayCommand(ExecutePasteCommand, CanExecutePasteCommand));
            }
        }
#endregion

        #region DuplicateCommand
        private RelayCommand _duplicateCommand;
        public RelayCommand DuplicateCommand
        {
            get
            {
                // CanDuplicateEndpoint also backs the CanDuplicate property.
                return _duplicateCommand ?? (_duplicateCommand = new RelayCommand(DuplicateEndpoint, CanDuplicateEndpoint));
            }
        }
        #endregion

        #region GroupByTypeCommand
        private RelayCommand groupByTypeCommand;
        public RelayCommand GroupByTypeCommand
        {
            get
            {
                return groupByTypeCommand ?? (groupByTypeCommand = new RelayCommand(ExecuteGroupByTypeCommand));
            }
        }
        #endregion

        #region SetSystemIdsCommand
        private RelayCommand setSystemIdsCommand;
        public RelayCommand SetSystemIdsCommand
        {
            get
            {
                return setSystemIdsCommand ?? (setSystemIdsCommand = new RelayCommand(ExecuteSetSystemIdsCommand));
            }
        }
        #endregion

        #region CopyCommand
        private RelayCommand copyCommand;
        public RelayCommand CopyCommand
        {
            get
            {
                return copyCommand ?? (copyCommand = new RelayCommand(ExecuteCopyCommand, CanExecuteCopyCommand));
            }
        }
        #endregion

        #region AssingToSytemCommand
        private RelayCommand assignToSystemCommand;
        public RelayCommand AssignToSystemCommand
        {
            get
            {
                return assignToSystemCommand ?? (assignToSystemCommand = new RelayCommand(ExecuteAssignToSystemCommand, CanExecuteAssignToSystemCommand));
            }
        }
        #endregion

        #region CopyToPaired
        private RelayCommand copyToPairedDevice;
        public RelayCommand CopyToPairedDevice
        {
            get
            {
                // Has no can-execute check, so the command is always enabled.
                return copyToPairedDevice ?? (copyToPairedDevice = new RelayCommand(ExecuteCopyToPairedCommand));
            }
        }

        private RelayCommand copyCoToPairedDevice;
        public RelayCommand CopyCoToPairedDevice
        {
            get
            {
                // Runs the same handler as CopyToPairedDevice and is likewise always enabled.
                return copyCoToPairedDevice ?? (copyCoToPairedDevice = new RelayCommand(ExecuteCopyToPairedCommand));
            }
        }
#endregion

        /// <summary>
        /// Depth first: children are handled before their parent, and only nodes with children
        /// change state. A null node stops the recursion.
        /// </summary>
        private void ExpandNodes(NodeItem nodeItem, bool expandOrCollapse)
        {
            if (nodeItem == null) return;
            foreach (NodeItem child in nodeItem.Items)
            {
                ExpandNodes(child, expandOrCollapse);
            }
            if (nodeItem.Items.Count > 0)
            {
                nodeItem.SetExpanded(expandOrCollapse);
            }
        }
        /// <summary>
        /// False for null, for leaves, for SystemItem nodes and for nodes already expanded.
        /// </summary>
        private static bool CanExpandNode(NodeItem item)
        {
            if (item == null) return false;
            if (item.Items.Count == 0) return false;
            if (item is SystemItem) return false;

            return !item.IsExpanded;
        }
        /// <summary>
        /// Mirror of CanExpandNode: true only for an expanded node with children that is not a
        /// SystemItem.
        /// </summary>
        private static bool CanCollapseNode(NodeItem item)
        {
            if (item == null) return false;
            if (item.Items.Count == 0) return false;
            if (item is SystemItem) return false;
            if (!item.IsExpanded) return false;
            return true;
        }
        #endregion

        #region IDisposable Support

        /// <summary>
        /// Starts false.
        /// </summary>
        private bool disposedValue = false;
        #endregion
    }
}
