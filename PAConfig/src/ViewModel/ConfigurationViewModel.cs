/*
 * Drives the configuration screen. It listens on the MvvmLight messenger for selection, project
 * and drag-and-drop messages and turns them into the SelectedItem, DeviceProperties, RootHeader
 * and CurrentProjectVM values the view binds to. Every handler is marshalled to the UI thread. A
 * selected tree node is wrapped in a type-specific view model or editor, and setting SelectedItem
 * then fills DeviceProperties either directly or through a request message whose callback supplies
 * a fresh NodeItem. Drops open a modal editor window, property-grid entries are customised with
 * XAML templates built from strings, and the docking layout is saved and restored through one
 * static RadDocking reference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Gurock.SmartInspect;
using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;
using PACommon;
using PAConfig.Controls;
using PAConfig.Properties;
using PAConfig.Views;
using PAConfigData.Actions;
using PAConfigData.Devices;
using PAConfigData.Interfaces;
using PAConfigData.Programs;
using PAConfigData.Projects.Systems;
using PAConfigModel.Helpers;
using PAConfigModel.Models;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// The view model of the configuration view.
    /// </summary>
    public class ConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Object handed to the property grid. It may be a NodeItem's DeviceProperties, a Zone, a
        /// FanAmplifierItem or a FanControllerViewModel. While it is non-null it also blocks
        /// SetSelectedItemProperties, so the selection handlers clear it before assigning a new
        /// selection.
        /// </summary>
        private object _deviceProperties;
        /// <summary>
        /// Holds the zone list that GetZoneObject searches when an endpoint of zone type is
        /// selected.
        /// </summary>
        private ZoneViewModel _zoneViewModel;
        /// <summary>
        /// Project last applied by OnProjectChanged. ReloadDatabase rebuilds from it, so it must be
        /// set before any reload message arrives. It is also the reference compared to skip
        /// reselecting the same project.
        /// </summary>
        private IProject _currentProject;
        /// <summary>
        /// Static, so every instance shares it. The first RadDocking passed to save or load is
        /// kept, later calls act on that one, and ResetDockingState does nothing until it is set.
        /// </summary>
        private static RadDocking _docking;

        /// <summary>
        /// Wires each messenger subscription to a private handler. Every callback goes through
        /// DispatcherHelper.CheckBeginInvokeOnUI, which runs inline on the UI thread and queues the
        /// work otherwise, so handlers may touch bound properties. DispatcherHelper must have been
        /// initialized first. Registrations without a token receive only sends without a token, and
        /// the five KeyValuePair&lt;NodeItem, PaDevice&gt; subscriptions are told apart purely by
        /// their token.
        /// </summary>
        public ConfigurationViewModel(ZoneViewModel zoneVm)
        {
            _zoneViewModel = zoneVm;

            Messenger.Default.Register<PropertyChangedMessage<NodeItem>>(this,
                new Action<PropertyChangedMessage<NodeItem>>(action =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnSelectedNodeChanged(action.PropertyName, action.NewValue));
                }));

            Messenger.Default.Register<PropertyChangedMessage<Zone>>(this,
                new Action<PropertyChangedMessage<Zone>>(action =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnSelectedZoneChanged(action.PropertyName, action.NewValue));
                }));

            Messenger.Default.Register<PropertyChangedMessage<Endpoint>>(this,
                new Action<PropertyChangedMessage<Endpoint>>(action =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnSelectedEndpointChanged(action.PropertyName, action.NewValue));
                }));

            // Carries any string property change; OnPropertyChanged acts only when the name is
            // RootHeader.
            Messenger.Default.Register<PropertyChangedMessage<string>>(this,
                new Action<PropertyChangedMessage<string>>(action =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnPropertyChanged(action.PropertyName, action.NewValue));
                }));

            // Project selections go to OnProjectChanged, which ignores property names other than
            // SelectedProject.
            Messenger.Default.Register<PropertyChangedMessage<IProject>>(this,
                new Action<PropertyChangedMessage<IProject>>(action =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnProjectChanged(action.PropertyName, action.NewValue));
                }));

            // Drop messages pair the target tree node (Key) with the dropped item (Value), and
            // each handler opens a modal editor for the pair.
            Messenger.Default.Register<KeyValuePair<NodeItem, InputAction>>(this, "InputActionDropped",
                new Action<KeyValuePair<NodeItem, InputAction>>(inputAction =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnInputActionDropped(inputAction));
                }));

            Messenger.Default.Register<KeyValuePair<NodeItem, OutputAction>>(this, "OutputActionDropped",
                new Action<KeyValuePair<NodeItem, OutputAction>>(outputAction =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnOutputActionDropped(outputAction));
                }));

            Messenger.Default.Register<KeyValuePair<NodeItem, AudioProgram>>(this, "AudioProgramDropped",
                new Action<KeyValuePair<NodeItem, AudioProgram>>(audioProgram =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnAudioProgramDropped(audioProgram));
                }));

            Messenger.Default.Register<KeyValuePair<NodeItem, PaDevice>>(this, "ExpansionModuleDropped",
                new Action<KeyValuePair<NodeItem, PaDevice>>(module =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnExpansionModuleDropped(module));
                }));

            Messenger.Default.Register<KeyValuePair<NodeItem, PaDevice>>(this, "newABDeviceDropped",
                new Action<KeyValuePair<NodeItem, PaDevice>>(device =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnABDeviceDropped(device));
                }));

            Messenger.Default.Register<KeyValuePair<NodeItem, PaDevice>>(this, MessengerTokens.NewAmplifierDropped,
                new Action<KeyValuePair<NodeItem, PaDevice>>(device =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnAmplifierDropped(device));
                }));

            // ViewModelMessage values arrive without a token; OnReceiveViewModelMessage ignores
            // values it has no case for.
            Messenger.Default.Register<ViewModelMessage>(this,
                new Action<ViewModelMessage>(message =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveViewModelMessage(message));
                }));

            // A project name sent on this token replaces ProjectName directly.
            Messenger.Default.Register<string>(this, "newEMTprojectName",
                new Action<string>(projectName =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNewProjectName(projectName));
                }));

            Messenger.Default.Register<KeyValuePair<NodeItem, PaDevice>>(this, "SipDeviceDropped",
                new Action<KeyValuePair<NodeItem, PaDevice>>(module =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnSipDeviceDropped(module));
                }));

            Messenger.Default.Register<KeyValuePair<NodeItem, PaDevice>>(this, "SipTrunkDropped",
                new Action<KeyValuePair<NodeItem, PaDevice>>(module =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnSipTrunkDropped(module));
                }));

            // Forwards path-style keys as property-change notifications of this view model through
            // OnReceivePropertyData.
            Messenger.Default.Register<PropertyChangeMessage>(this,
                new Action<PropertyChangeMessage>(action =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceivePropertyData(action));
                }));
        }

        /// <summary>
        /// Gets/sets current device properties
        /// </summary>
        public object DeviceProperties
        {
            get { return _deviceProperties; }
            // Raises the change even when the same value is assigned again, so re-setting
            // refreshes the property grid.
            set
            {
                _deviceProperties = value;
                RaisePropertyChanged("DeviceProperties");
            }
        }

        /// <summary>
        /// Gets/sets current root Header/Project Zone Name
        /// </summary>
        public string RootHeader
        {
            get => _rootHeader;
            // Like DeviceProperties, this raises on every assignment. It is set from zones,
            // endpoints and RootHeader string messages.
            set
            {
                _rootHeader = value;
                RaisePropertyChanged("RootHeader");
            }
        }

        private string _rootHeader;

        /// <summary>
        /// Gets/sets currently selected tree view item
        /// </summary>
        public object SelectedItem
        {
            get => _selectedItem;
            // Uses a reference comparison, so assigning the current object does nothing and
            // SetSelectedItemProperties runs only for a new selection. A null selection skips
            // property loading but still raises the change.
            set
            {
                if (value == _selectedItem)
                {
                    return;
                }
                _selectedItem = value;
                if (_selectedItem != null)
                {
                    // Runs before the change is raised, so DeviceProperties may already be filled
                    // when bindings on SelectedItem update.
                    SetSelectedItemProperties(_selectedItem);
                }
                RaisePropertyChanged("SelectedItem");
            }
        }

        private object _selectedItem;

        /// <summary>
        /// Gets/sets the current project name
        /// </summary>
        public string ProjectName
        {
            get => _projectName;
            set
            {
                // Set on project selection, on database reload and by the project-name message.
                _projectName = value;
                RaisePropertyChanged("ProjectName");
            }
        }
        private string _projectName;


        /// <summary>
        /// Gets/sets the current project view model
        /// </summary>
        public ViewModelBase CurrentProjectVM
        {
            get => _currentProjectVM;
            set
            {
                // Raises on each assignment, including the interim null set during
                // SetProjectViewModel, so bindings drop the old view model before the new one
                // arrives.
                _currentProjectVM = value;
                RaisePropertyChanged("CurrentProjectVM");
            }
        }

        private ViewModelBase _currentProjectVM;

        /// <summary>
        /// Created on the first read of the command property and reused afterwards; the docking
        /// commands below follow the same pattern.
        /// </summary>
        private RelayCommand<EventArgs> _autoGeneratePropertyCmd;

        /// <summary>
        /// Gets AutoGenerateProperty relay command
        /// </summary>
        public RelayCommand<EventArgs> AutoGeneratePropertyCmd =>
            _autoGeneratePropertyCmd ?? (_autoGeneratePropertyCmd =
                new RelayCommand<EventArgs>(ExecuteAutoGeneratePropertyCmd));

        private RelayCommand<RadDocking> _saveDockLayoutCommand;

        /// <summary>
        /// Gets the SaveDockLayoutCommand.
        /// </summary>
        public RelayCommand<RadDocking> SaveDockLayoutCommand =>
            _saveDockLayoutCommand ?? (_saveDockLayoutCommand =
                new RelayCommand<RadDocking>(ExecuteSaveLayoutCommand));

        /// <summary>
        /// Relays to SaveDockingState. The command parameter must be the view's RadDocking,
        /// although only the first one ever passed is stored.
        /// </summary>
        private static void ExecuteSaveLayoutCommand(RadDocking docking)
        {
            SaveDockingState(docking);
        }

        private RelayCommand<RadDocking> _dockLoadedCommand;

        /// <summary>
        /// Gets the DockLoadedCommand.
        /// </summary>
        public RelayCommand<RadDocking> DockLoadedCommand =>
            _dockLoadedCommand ?? (_dockLoadedCommand =
                new RelayCommand<RadDocking>(ExecuteLoadedCommand));

        /// <summary>
        /// Bound to the docking control's load. It restores the saved layout, or the default layout
        /// when no saved file exists.
        /// </summary>
        private static void ExecuteLoadedCommand(RadDocking docking)
        {
            LoadDockingState(docking);
        }

        /// <summary>
        /// Unregisters each subscription with the same message type and token used in the
        /// constructor. A registration added there without a matching line here would keep
        /// delivering that message to this instance after Cleanup.
        /// </summary>
        public override void Cleanup()
        {
            Messenger.Default.Unregister<PropertyChangedMessage<NodeItem>>(this);
            Messenger.Default.Unregister<PropertyChangedMessage<Zone>>(this);
            Messenger.Default.Unregister<PropertyChangedMessage<Endpoint>>(this);
            Messenger.Default.Unregister<PropertyChangedMessage<string>>(this);
            Messenger.Default.Unregister<PropertyChangedMessage<IProject>>(this);
            Messenger.Default.Unregister<KeyValuePair<NodeItem, InputAction>>(this, "InputActionDropped");
            Messenger.Default.Unregister<KeyValuePair<NodeItem, OutputAction>>(this, "OutputActionDropped");
            Messenger.Default.Unregister<KeyValuePair<NodeItem, AudioProgram>>(this, "AudioProgramDropped");
            Messenger.Default.Unregister<KeyValuePair<NodeItem, PaDevice>>(this, "ExpansionModuleDropped");
            Messenger.Default.Unregister<KeyValuePair<NodeItem, PaDevice>>(this, "newABDeviceDropped");
            Messenger.Default.Unregister<KeyValuePair<NodeItem, PaDevice>>(this, MessengerTokens.NewAmplifierDropped);
            Messenger.Default.Unregister<ViewModelMessage>(this);
            Messenger.Default.Unregister<string>(this, "newEMTprojectName");
            Messenger.Default.Unregister<KeyValuePair<NodeItem, PaDevice>>(this, "SipDeviceDropped");
            Messenger.Default.Unregister<KeyValuePair<NodeItem, PaDevice>>(this, "SipTrunkDropped");
            Messenger.Default.Unregister<PropertyChangeMessage>(this);
            base.Cleanup();
        }

        /// <summary>
        /// Builds a GpiEditor for the dropped input action and shows it modally. The header reads
        /// "&lt;action&gt; -&gt; &lt;node header&gt;", followed by three spaces and the parent
        /// node's header, so the destination needs a Parent.
        /// </summary>
        private static void OnInputActionDropped(KeyValuePair<NodeItem, InputAction> inputAction)
        {
            var destination = inputAction.Key;
            var ia = inputAction.Value;

            var editor = new GpiEditor(destination, ia);

            var header = $"{ia} -> {destination.Header}   {destination.Parent.Header}";

            // ShowDialog blocks until the window closes, so the editor's view model is cleaned up
            // only after the user has finished with it.
            ShowEditorWindow(editor, header);
            (editor.DataContext as ViewModelBase)?.Cleanup();
            editor = null;
        }

        /// <summary>
        /// Follows the same flow as an input-action drop, but uses GpoEditor and leaves the parent
        /// header out.
        /// </summary>
        private static void OnOutputActionDropped(KeyValuePair<NodeItem, OutputAction> outputAction)
        {
            var destination = outputAction.Key;
            var oa = outputAction.Value;

            var editor = new GpoEditor(destination, oa);

            var header = $"{oa} -> {destination.Header}";

            ShowEditorWindow(editor, header);
            (editor.DataContext as ViewModelBase)?.Cleanup();
            editor = null;
        }

        /// <summary>
        /// Opens an AudioProgramEditor for the dropped program, then cleans up its view model once
        /// the dialog closes.
        /// </summary>
        private static void OnAudioProgramDropped(KeyValuePair<NodeItem, AudioProgram> audioProgram)
        {
            var destination = audioProgram.Key;
            var ap = audioProgram.Value;

            var editor = new AudioProgramEditor(destination, ap);

            var header = $"{ap} -> {destination.Header}";

            ShowEditorWindow(editor, header);
            (editor.DataContext as ViewModelBase)?.Cleanup();
            editor = null;
        }

        /// <summary>
        /// Expansion modules get a selector rather than an editor; its view model is cleaned up
        /// after the modal window closes.
        /// </summary>
        private static void OnExpansionModuleDropped(KeyValuePair<NodeItem, PaDevice> module)
        {
            var destination = module.Key;
            var expansionModule = module.Value;

            var editor = new ExpansionPanelSelector(destination, expansionModule);
            var header = $"{expansionModule} -> {destination.Header}";

            ShowEditorWindow(editor, header);
            (editor.DataContext as ViewModelBase)?.Cleanup();
            editor = null;
        }

        /// <summary>
        /// The selector is built from the dropped device alone; the destination node only supplies
        /// the window header.
        /// </summary>
        private static void OnABDeviceDropped(KeyValuePair<NodeItem, PaDevice> device)
        {
            var destination = device.Key;
            var audioBridge = device.Value;

            var editor = new DeviceSelector(audioBridge);
            var header = $"{audioBridge} -> {destination.Header}";

            ShowEditorWindow(editor, header);
        }

        /// <summary>
        /// As with the device drop, AmplifierSelector receives only the amplifier, and the
        /// destination contributes only the header.
        /// </summary>
        private static void OnAmplifierDropped(KeyValuePair<NodeItem, PaDevice> device)
        {
            var destination = device.Key;
            var amplifier = device.Value;

            var editor = new AmplifierSelector(amplifier);
            var header = $"{amplifier} -> {destination.Header}";

            ShowEditorWindow(editor, header);
        }

        /// <summary>
        /// SIP devices use the generic PropertyEditorView. Its DataContext is a
        /// SipDeviceEditorViewModel for the dropped device and target node, and its DataEditor is a
        /// SipDeviceEditor.
        /// </summary>
        private static void OnSipDeviceDropped(KeyValuePair<NodeItem, PaDevice> device)
        {
            var destination = device.Key;
            var sipDevice = device.Value;

            var viewModel = new SipDeviceEditorViewModel(sipDevice, destination);

            var editor = new PropertyEditorView()
            {
                DataContext = viewModel,
                DataEditor = new SipDeviceEditor()
            };
            var header = $"{sipDevice} -> {destination.Header}";

            ShowEditorWindow(editor, header);
        }

        /// <summary>
        /// Uses the same composition as the SIP device drop, with SipTrunkItemViewModel and
        /// SipTrunkEditor.
        /// </summary>
        private static void OnSipTrunkDropped(KeyValuePair<NodeItem, PaDevice> device)
        {
            var destination = device.Key;
            var trunk = device.Value;

            var viewModel = new SipTrunkItemViewModel(trunk, destination);

            var editor = new PropertyEditorView()
            {
                DataContext = viewModel,
                DataEditor = new SipTrunkEditor()
            };
            var header = $"{trunk} -> {destination.Header}";

            ShowEditorWindow(editor, header);
        }

        private void OnReceivePropertyData(PropertyChangeMessage message)
        {
            var keyValue = message.MessageData;
            // Takes the text after the last slash as the property name. For example,
            // "a/b/vol_master" gives "vol_master". A key with no slash gives LastIndexOf -1, so
            // the start is 0 and the whole key is used.
            var propertyName = keyValue.Key.Substring(keyValue.Key.LastIndexOf('/') + 1);

            // Raises the change on this view model, so bindings that go through it under that name
            // re-read their value.
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Wraps the control in a non-resizable RadWindow, 600 wide and centred on the main window,
        /// and shows it as a modal dialog. The call returns only after the window closes.
        /// </summary>
        private static void ShowEditorWindow(UserControl content, string header)
        {
            var window = new RadWindow
            {
                Header = header,
                Width = 600,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                IsRestricted = true,
                Owner = Application.Current.MainWindow,
                Content = content
            };


            window.ShowDialog();
        }

        private void OnReceiveNewProjectName(string projectName)
        {
            ProjectName = projectName;
        }

        /// <summary>
        /// Fills DeviceProperties for the newly selected item. It returns at once while
        /// DeviceProperties is non-null, which is why callers clear it first, or for fan items set
        /// it before SelectedItem so this step is skipped. A NodeItem either supplies its own
        /// DeviceProperties or, for channel, amplifier and line-out nodes and for nodes inheriting
        /// from a paired endpoint, asks over the messenger for a fresh NodeItem that
        /// RequestNodeItemPropertiesCallBack applies.
        /// </summary>
        private void SetSelectedItemProperties(object item)
        {
            if (DeviceProperties != null)
            {
                return;
            }
            if (item as NodeItem != null)
            {
                var nodeItem = item as NodeItem;
                if (nodeItem.IsEditable)
                {
                    // Matches XPaths ending in a kid filter of "ch" plus one digit, "amp" or
                    // "ln_out". For example, "/out[kid='ch3']" matches but "[kid='ch12']" does
                    // not, because only one digit may come before the closing quote.
                    var match = Regex.Match(nodeItem?.XPath ?? "", "\\[kid='(ch\\d|amp|ln_out)'\\]$");
                    if (match.Success)
                    {
                        // New with arguments
                        var actionMessage = new NotificationMessageAction<NodeItem>(
                            "RequestNodeItemProperties;" + nodeItem.XPath + ";" + nodeItem.Header,
                            RequestNodeItemPropertiesCallBack);
                        // The request text is joined with semicolons, for example
                        // "RequestNodeItemProperties;/sys/out[kid='ch1'];Channel 1". The reply
                        // arrives through the callback, which sets DeviceProperties, so this
                        // branch returns without setting it.
                        Messenger.Default.Send(actionMessage);

                        return;
                    }
                    // Editable nodes outside that pattern show their own properties directly.
                    DeviceProperties = nodeItem.DeviceProperties;
                }
                else if (nodeItem.RootNodeItem is EndpointItem endpointItem && endpointItem.IsPaired &&
                         !string.IsNullOrEmpty(endpointItem.InheritFrom))
                {
                    // A non-editable node under a paired endpoint that inherits from another
                    // endpoint asks for the inherited properties instead; the callback sets
                    // DeviceProperties.
                    var actionMessage = new NotificationMessageAction<NodeItem>(
                        "RequestInheritedNodeItemProperties;" + nodeItem.XPath + ";" + nodeItem.Header,
                        RequestNodeItemPropertiesCallBack);
                    Messenger.Default.Send(actionMessage);
                }
                else
                {
                    // As in the editable branch, a null XPath is matched as an empty string.
                    var match = Regex.Match(nodeItem.XPath ?? "", "\\[kid='(ch\\d|amp|ln_out)'\\]$");
                    if (match.Success)
                    {
                        // New with arguments
                        var actionMessage = new NotificationMessageAction<NodeItem>(
                            "RequestNodeItemProperties;" + nodeItem.XPath + ";" + nodeItem.Header,
                            RequestNodeItemPropertiesCallBack);
                        Messenger.Default.Send(actionMessage);

                        return;
                    }
                    // A non-editable node with no channel, amplifier or line-out match shows its
                    // own properties.
                    DeviceProperties = nodeItem.DeviceProperties;
                }
            }
            else if (item is GpiEditor)
            {
                // A GpiEditor selection only reloads its input action. When the view model is
                // editable this happens only for the source_step setup action; otherwise it always
                // happens. The cast expects the editor's DataContext to be a GpiEditorViewModel.
                var viewModel = (item as GpiEditor)?.DataContext as GpiEditorViewModel;
                if (viewModel.IsEditable)
                {
                    DeviceProperties = null; // hack to enforce that a change happens
                    if (viewModel.SetAction.SetupAction.Equals("source_step"))
                    {
                        viewModel.ReloadInputAction();
                    }
                }
                else
                {
                    viewModel.ReloadInputAction();
                }
            }
        }

        /// <summary>
        /// Handles the reply to a properties request, and ignores a null reply. The reply takes
        /// Parent and ReportId from the current SelectedItem, which must still be the NodeItem that
        /// made the request, since both values are read through a direct cast.
        /// </summary>
        private void RequestNodeItemPropertiesCallBack(NodeItem item)
        {
            if (item != null)
            {
                item.Parent = ((NodeItem) SelectedItem).Parent;
                // For one specific endpoint model, the enable entry is removed from the reply's
                // properties so the grid does not offer it. The properties must be an
                // IDictionary<string, object>, or the cast throws.
                if (item.RootNodeItem is EndpointItem && (item.RootNodeItem as EndpointItem).DeviceModel == "ENA2100AC")
                {
                    var properties = (IDictionary<string, object>)item.DeviceProperties;
                    if (properties.ContainsKey("enable"))
                    {
                        properties.Remove("enable");
                    }
                }
                SiAuto.Main.LogObject("Received new NodeItem", item);
                // The ReportId copy is placed between SetEventHandler(false) and
                // SetEventHandler(true) on the reply item.
                item.SetEventHandler(false);
                item.ReportId = ((NodeItem)SelectedItem).ReportId;
                item.SetEventHandler(true);
                // Assigned last, so the grid receives the item already carrying its Parent, its
                // ReportId and its trimmed properties.
                DeviceProperties = item.DeviceProperties;
            }
        }

        /// <summary>
        /// Maps a newly selected tree node to what the view shows. Only the SelectedNodeItem
        /// property is handled; any other name is just logged. The old selection is released first,
        /// which also clears DeviceProperties so SetSelectedItemProperties can run for the new one.
        /// </summary>
        private void OnSelectedNodeChanged(string propertyName, object nodeItem)
        {
            SiAuto.Main.EnterMethod(Level.Debug, "OnSelectedNodeChanged");
            SiAuto.Main.LogString(Level.Debug, "PropertyName", propertyName);
            if (propertyName == "SelectedNodeItem")
            {
                DisposeSelectedItem();

                if (nodeItem != null)
                {
                    SiAuto.Main.LogObject(Level.Debug, "NodeItem", nodeItem);

                    // Cases are tried in order and the first matching type wins, so a type listed
                    // earlier shadows any subtype or shared base listed later.
                    switch (nodeItem)
                    {
                        case EndpointItem endpointItem:
                            SelectedItem = new EndpointItemViewModel(endpointItem);
                            break;
                        case SipTrunkItem sipTrunkItem:
                            SelectedItem = new SipTrunkItemViewModel(sipTrunkItem);
                            break;
                        case SipDeviceItem sipDeviceItem:
                            SelectedItem = new SipDeviceEditorViewModel(sipDeviceItem);
                            break;
                        case SystemItem systemItem:
                            SelectedItem = new SystemItemViewModel(systemItem);
                            break;
                        case PinCodeItem pinCodeItem:
                            SelectedItem = new PinCodeItemViewModel(pinCodeItem);
                            break;
                        case IfaceItem ifaceItem:
                            SelectedItem = new IfaceItemViewModel(ifaceItem);
                            break;
                        case LetItem letItem:
                            SelectedItem = new LetItemViewModel(letItem);
                            break;
                        case FanAmplifierItem fanAmplifierItem:
                            // DeviceProperties is set before SelectedItem, so the SelectedItem
                            // setter's property loading returns early and keeps this value.
                            DeviceProperties = fanAmplifierItem;
                            SelectedItem = fanAmplifierItem;
                            break;
                        case FanControllerItem fanControllerItem:
                            DeviceProperties = new FanControllerViewModel(fanControllerItem);
                            SelectedItem = fanControllerItem;
                            break;
                        default:
                            // Fallback for all other nodes; the cast throws if the message carried
                            // something other than a NodeItem. Nodes with input actions get a
                            // GpiEditor, then nodes with output actions get a GpoEditor, before
                            // any type-specific view model is considered. A node with both kinds
                            // of action therefore gets the GpiEditor.
                            var nodeItemPriv = (NodeItem)nodeItem;
                            if (nodeItemPriv.InputActions.Count > 0)
                            {
                                SelectedItem = new GpiEditor(nodeItem as NodeItem);
                                break;
                            }

                            if (nodeItemPriv.OutputActions.Count > 0)
                            {
                                SelectedItem = new GpoEditor(nodeItem as NodeItem);
                                break;
                            }

                            // Type-specific view models for nodes that have no actions; again, the
                            // first matching case wins.
                            switch (nodeItem)
                            {
                                case EthPortItem ethPortItem:
                                    SelectedItem = new EthPortItemViewModel(ethPortItem);
                                    break;
                                case PowerSourceItem powerSourceItem:
                                    SelectedItem = new PowerSourceItemViewModel(powerSourceItem);
                                    break;
                                case MonitoringOptionsItem monitoringOptionsItem:
                                    SelectedItem = new MonitoringOptionsViewModel(monitoringOptionsItem);
                                    break;
                                case NtpServerItem ntpServerItem:
                                    SelectedItem = new NtpServerItemViewModel(ntpServerItem);
                                    break;
                                case FirewallFilterItem firewallFilterItem:
                                    SelectedItem = new FirewallFilterItemViewModel(firewallFilterItem);
                                    break;
                                case LedItem ledItem:
                                    SelectedItem = new LedItemViewModel(ledItem);
                                    break;
                                case Mib2Item mib2Item:
                                    SelectedItem = new Mib2ItemViewModel(mib2Item);
                                    break;
                                case VsSystemMibItem vsSystemMibItem:
                                    SelectedItem = new VsSystemMibItemViewModel(vsSystemMibItem);
                                    break;
                                case AgcItem agcItem:
                                    SelectedItem = new AgcItemViewModel(agcItem);
                                    break;
                                case NtpItem ntpItem:
                                    SelectedItem = new NtpItemViewModel(ntpItem);
                                    break;
                                case GuiItem guiItem:
                                    SelectedItem = new GuiEditorViewModel(guiItem);
                                    break;
                                case GpiItem gpiItem:
                                    SelectedItem = new GpiItemViewModel(gpiItem);
                                    break;
                                case GpoItem gpoItem:
                                    SelectedItem = new GpoItemViewModel(gpoItem);
                                    break;
                                case SnmpAcItem snmpAcItem:
                                    SelectedItem = new SnmpAcItemViewModel(snmpAcItem);
                                    break;
                                case RecorderItem recorderItem:
                                    SelectedItem = new RecorderItemViewModel(recorderItem);
                                    break;
                                case SlmThresholdsItem slmThresholdsItem:
                                    SelectedItem = new SlmThresholdsViewModel(slmThresholdsItem);
                                    break;
                                case ActionCallItem actionCallItem:
                                    SelectedItem = new ActionCallItemViewModel(actionCallItem);
                                    break;
                                case PriorityMapItem priorityMapItem:
                                    SelectedItem = new PriorityMapEditorViewModel(priorityMapItem);
                                    break;
                                case AudioLinesItem audioLinesItem:
                                    SelectedItem = new AudioLinesItemViewModel(audioLinesItem);
                                    break;
                                case LineInItem lineInItem:
                                    SelectedItem = new LineInItemViewModel(lineInItem);
                                    break;
                                case VadItem vadItem:
                                    SelectedItem = new VadItemViewModel(vadItem);
                                    break;
                                case AgaLineItem agaLineItem:
                                    SelectedItem = new AgaLineViewModel(agaLineItem);
                                    break;
                                case AvcLineItem avcLineItem:
                                    SelectedItem = new AvcLineItemViewModel(avcLineItem);
                                    break;
                                case DomainAddressItem domainAddressItem:
                                    SelectedItem = new DomainAddressItemViewModel(domainAddressItem);
                                    break;
                                default:
                                    // Untyped nodes whose XPath ends in /line[kid='ln_in'] or
                                    // /line[kid='mic'] get a LineInViewModel; a null XPath skips
                                    // the test.
                                    if (nodeItemPriv.XPath != null && Regex.Match(nodeItemPriv.XPath, "/line\\[kid='(ln_in|mic)'\\]$").Success)
                                    {
                                        SelectedItem = new LineInViewModel(nodeItemPriv);
                                        break;
                                    }
                                    // Any other node is selected as itself, which lets
                                    // SetSelectedItemProperties either show its properties or
                                    // request them.
                                    SelectedItem = nodeItemPriv;
                                    break;
                            }
                            break;
                    }
                }
                else
                {
                    // Clearing the selection also empties the property grid. DisposeSelectedItem
                    // has already done both, so for the null case this only repeats them.
                    SelectedItem = null;
                    DeviceProperties = null;
                }
            }

            SiAuto.Main.LeaveMethod(Level.Debug, "OnSelectedNodeChanged");
        }

        /// <summary>
        /// Switches the view to a selected zone. Unsaved edits in an open zone editor are cancelled
        /// first, so they are discarded rather than carried over. A zone replaces SelectedItem with
        /// a new ZoneEditorViewModel after the previous item is disposed. A null zone clears the
        /// header and the selection.
        /// </summary>
        private void OnSelectedZoneChanged(string propertyName, Zone zone)
        {
            SiAuto.Main.EnterMethod(Level.Debug, "OnSelectedZoneChanged");
            if (propertyName == "SelectedZone")
            {
                if (SelectedItem != null && SelectedItem is ZoneEditorViewModel &&
                    ((ZoneEditorViewModel)SelectedItem).PendingChanges)
                {
                    ((ZoneEditorViewModel)SelectedItem).CancelCommand.Execute(null);
                }

                if (zone != null)
                {
                    // An empty string is sent on this token before the new zone is shown.
                    Messenger.Default.Send(String.Empty, MessengerTokens.ConfigViewModel_UpdateDeviceInfoViewModel);
                    SiAuto.Main.LogObject(Level.Debug, "Selected Zone", zone);
                    RootHeader = zone.DisplayName;
                    if (SelectedItem != null)
                    {
                        var disposable = SelectedItem as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    SelectedItem = new ZoneEditorViewModel(zone);
                }
                else
                {
                    SiAuto.Main.LogDebug("zone is null");
                    RootHeader = string.Empty;
                    SelectedItem = null;
                }

                // Always assigned, after SelectedItem; for a null zone this clears the grid.
                DeviceProperties = zone;
            }
            SiAuto.Main.LeaveMethod(Level.Debug, "OnSelectedZoneChanged");
        }

        /// <summary>
        /// Handles a selected endpoint. A zone-type endpoint resolves its Zone by user name
        /// locally; any other endpoint sends its user name on the requestUsername token for another
        /// receiver to act on. Any exception is logged and swallowed, and the leave-method log
        /// entry is always written.
        /// </summary>
        private void OnSelectedEndpointChanged(string propertyName, Endpoint endpoint)
        {
            SiAuto.Main.EnterMethod(Level.Debug, "OnSelectedEndpointChanged");

            try
            {
                if (propertyName == "SelectedEndpoint")
                {
                    if (endpoint != null)
                    {
                        SiAuto.Main.LogObject(Level.Debug, "endpoint", endpoint);
                        RootHeader = endpoint.DisplayName;

                        if (endpoint.EndpointType == typeof(Zone))
                        {
                            // If no zone has that user name, GetZoneObject returns null and the
                            // grid is left empty.
                            var zone = GetZoneObject(endpoint.Username);
                            DeviceProperties = zone;
                        }
                        else
                        {
                            Messenger.Default.Send(endpoint.Username, "requestUsername");
                        }
                    }
                    else
                    {
#pragma warning disable CS0618 // Type or member is obsolete
                        // With no endpoint, the device info is told to update with an empty string
                        // and the grid is cleared.
                        Messenger.Default.Send(String.Empty, MessengerTokens.ConfigViewModel_UpdateDeviceInfoViewModel);
#pragma warning restore CS0618 // Type or member is obsolete
                        DeviceProperties = null;
                    }
                }
            }
            catch (Exception ex)
            {
                SiAuto.Main.LogException("Selected Endpoint Changed exception", ex);
            }
            finally
            {
                SiAuto.Main.LeaveMethod(Level.Debug, "OnSelectedEndpointChanged");
            }
        }

        private Zone GetZoneObject(string userName)
        {
            // Each zone is mapped to itself when its UserName equals userName, or to null
            // otherwise. FirstOrDefault then takes the first non-null entry, which is the first
            // match, or returns null when nothing matches.
            return _zoneViewModel.Zones.Select(x => x.UserName == userName ? x : null).FirstOrDefault(x => x != null);
        }

        /// <summary>
        /// Customises each property that the property grid auto-generates. The event args must be
        /// AutoGeneratingPropertyDefinitionEventArgs, or the cast throws. Matching uses the
        /// generated display name, such as vol_master. A match may swap in a XAML editor, set a
        /// readable name and description, make the entry read-only, or hide it.
        /// </summary>
        private static void ExecuteAutoGeneratePropertyCmd(EventArgs eventArgs)
        {
            var e = (AutoGeneratingPropertyDefinitionEventArgs)eventArgs;
            if (!String.IsNullOrEmpty(e.PropertyDefinition.DisplayName))
            {
                var displayName = e.PropertyDefinition.DisplayName;

                if (displayName.Equals("accessory"))
                {
                    e.PropertyDefinition.EditorTemplate = CreateAccessoryTemplate();
                    e.PropertyDefinition.DisplayName = "Accessory device";
                    e.PropertyDefinition.Description = "Attached accessory audio device";
                }
                else if (displayName.Equals("line_voltage"))
                {
                    e.PropertyDefinition.EditorTemplate = CreateLineVoltageTemplate();
                    e.PropertyDefinition.DisplayName = "Line Voltage";
                    e.PropertyDefinition.Description = "Line Output Voltage";
                }
                else if (displayName.Equals("hostname") || displayName.Equals("language"))
                {
                    // Hidden entries stay in the definition list but are not displayed.
                    e.PropertyDefinition.Visibility = Visibility.Hidden;
                }
                else if (displayName.Equals("vol_master"))
                {
                    e.PropertyDefinition.EditorTemplate = CreateVolMasterTemplate();
                    e.PropertyDefinition.DisplayName = "Master volume";
                    // The stated range of -40 to 2 is the same one that CreateVolMasterTemplate
                    // enforces in its numeric editor.
                    e.PropertyDefinition.Description = "Master volume in decibels\nMinimum=-40, Maximum=2";
                }
                else if (displayName.Equals("pb_delay"))
                {
                    e.PropertyDefinition.EditorTemplate = CreateOptionalDelayTemplate();
                    e.PropertyDefinition.DisplayName = "Optional delay";
                    e.PropertyDefinition.Description = "Lock playback (jitter buffer) delay to N milliseconds\nMinimum=0, Maximum=20000";
                }
                else if (displayName.Equals("group_pb_delay"))
                {
                    e.PropertyDefinition.EditorTemplate = CreateGroupDelayTemplate();
                    e.PropertyDefinition.DisplayName = "Playback delay";
                    e.PropertyDefinition.Description = "Audio playback delay for PA/group calls. System wide setting.\nMinimum=0, Maximum=1000";
                }
                else if (displayName.Equals("date_format"))
                {
                    e.PropertyDefinition.EditorTemplate = CreateDateFormatTemplate();
                    e.PropertyDefinition.DisplayName = "Date Format";
                    e.PropertyDefinition.Description = "Possible date format selection.";
                }
                else if (displayName.Equals("menu_timeout"))
                {
                    e.PropertyDefinition.EditorTemplate = CreateMenuTimeoutTemplate();
                    e.PropertyDefinition.DisplayName = "Menu Timeout";
                    e.PropertyDefinition.Description = "Menu timeout in seconds. 0 value disables the timeout.\nMinimum=0, Maximum=3600";
                }
                else if (displayName.Equals("username"))
                {
                    e.PropertyDefinition.DisplayName = "Directory Number";
                    e.PropertyDefinition.Description = "The unique identifier (Directory Number) of the Line";
                    // Read-only entries are shown but cannot be edited in the grid.
                    e.PropertyDefinition.IsReadOnly = true;
                }
                else if (displayName.Equals("gpio_type"))
                {
                    e.PropertyDefinition.DisplayName = "CIO Type";
                    e.PropertyDefinition.Description = "Indicates if CIO is configured as Input (gpi) or Output (gpo)";
                    e.PropertyDefinition.IsReadOnly = true;
                }
                else if (displayName.Equals("zone"))
                {
                    e.PropertyDefinition.DisplayName = "Primary Zone";
                    e.PropertyDefinition.Description = "The (basic) PA zone the line belongs to";
                    e.PropertyDefinition.IsReadOnly = true;
                }
                else if (displayName.Equals("enable"))
                {
                    e.PropertyDefinition.DisplayName = "Enable";
                }
                else if (displayName.Equals("Display Name"))
                {
                    // Applies only when the underlying property really is DisplayName. WPF's
                    // ValidatesOnExceptions then turns exceptions thrown by its setter into
                    // validation errors shown on the field.
                    if (e.PropertyDefinition.PropertyDescriptor.Name.Equals("DisplayName"))
                    {
                        (e.PropertyDefinition.Binding as Binding).ValidatesOnExceptions = true;
                    }
                }
                else if (displayName.Equals("vol_override_on_audio_pri"))
                {
                    e.PropertyDefinition.EditorTemplate = CreateVolOverrideTemplate();
                    e.PropertyDefinition.DisplayName = "Override Volume Control on Priority";
                    e.PropertyDefinition.Description = "Override other volume adjustments (like AVC) when active audio \nwith pri<=vol_override_on_audio_pri. \n0=Function disabled,1=High Priority, 100=Low Priority";
                }
                else if (displayName.Equals("hw_bypass"))
                {
                    e.PropertyDefinition.EditorTemplate = CreateHwBypassModeTemplate();
                    e.PropertyDefinition.DisplayName = "Bypass Mode";
                    e.PropertyDefinition.Description = "Controls how audio bypass (routing line in to channel output) works.\nalways_on: Amplifier will always route audio directly from line in to channel\nidle_no_conn: Amplifier will route audio if no sound is being played from IP network or there is no server connection or device is not registered to server\nno_conn: Amplifier will route audio if there is no server connection or device is not registered to server\nalways_off: Routing is always disabled (except for devices with relay bypass only during boot)";
                }
                else if (displayName.Equals("st_ind"))
                {
                    e.PropertyDefinition.DisplayName = "StInd";
                    e.PropertyDefinition.Description = "Line StInd";
                    e.PropertyDefinition.IsReadOnly = true;
                }
                else if (displayName.Equals("override_pb_delay"))
                {
                    // This entry is relabelled, but it is also read-only and hidden, so the label
                    // is never shown.
                    e.PropertyDefinition.DisplayName = "Disable pb delay if only this zone is in call";
                    e.PropertyDefinition.IsReadOnly = true;
                    e.PropertyDefinition.Visibility = Visibility.Hidden;
                }
            }
            // Applied to every generated property, including those with an empty display name that
            // skip all the cases above.
            e.PropertyDefinition.GroupName = "Configured";
        }

        /// <summary>
        /// Each template builder writes XAML as text and parses it with XamlReader.Parse, giving a
        /// new DataTemplate on every call. Here the ObjectDataProvider calls Enum.GetValues for
        /// AccessoryType, so the combo lists every value of that enum. Its selection is bound
        /// two-way to the accessory key.
        /// </summary>
        private static DataTemplate CreateAccessoryTemplate()
        {
            var sb = new StringBuilder();
            sb.Append("<DataTemplate ");
            sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            sb.Append("xmlns:System='clr-namespace:System;assembly=mscorlib' ");
            sb.Append("xmlns:paConfigDataEnum='clr-namespace:PAConfigData.Enums;assembly=PAConfigData' ");
            sb.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");
            // Create the resources
            sb.Append("<DataTemplate.Resources>");
            sb.Append(
                "<ObjectDataProvider MethodName='GetValues' ObjectType='{x:Type System:Enum}' x:Key='dataFromEnum'>");
            sb.Append("<ObjectDataProvider.MethodParameters>");
            sb.Append("<x:Type TypeName='paConfigDataEnum:AccessoryType' />");
            sb.Append("</ObjectDataProvider.MethodParameters>");
            sb.Append("</ObjectDataProvider>");
            sb.Append("</DataTemplate.Resources>");
            // Define the editor
            sb.Append("<telerik:RadComboBox x:Name='AccessoryCombo' ");
            sb.Append("ItemsSource='{Binding Source={StaticResource dataFromEnum}}' ");
            sb.Append("SelectedItem='{Binding Path=accessory, Mode=TwoWay}'>");
            sb.Append("</telerik:RadComboBox>");
            sb.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(sb.ToString());
        }

        /// <summary>
        /// The combo's items come from CommonFunctions.GetLineVoltageValues. Its selection is bound
        /// to line_voltage through LineVoltageToStringConverter, which sits between the stored
        /// value and the listed items.
        /// </summary>
        private static DataTemplate CreateLineVoltageTemplate()
        {
            var sb = new StringBuilder();
            sb.Append("<DataTemplate ");
            sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            sb.Append("xmlns:System='clr-namespace:System;assembly=mscorlib' ");
            sb.Append("xmlns:paCommon='clr-namespace:PACommon;assembly=PACommon' ");
            // The converters namespace is resolved from a named assembly, so the template parses
            // only when that assembly can be loaded under that name.
            sb.Append("xmlns:converters='clr-namespace:PAConfig.Converters;assembly=ExigoManagementTool' ");
            sb.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");
            // Create the resources
            sb.Append("<DataTemplate.Resources>");
            sb.Append("<ObjectDataProvider MethodName='GetLineVoltageValues' ObjectType='{x:Type paCommon:CommonFunctions}' x:Key='voltageValues'/>");
            sb.Append("<converters:LineVoltageToStringConverter x:Key='lineVoltageToStringConverter'/>");
            sb.Append("</DataTemplate.Resources>");
            // Define the editor
            sb.Append("<telerik:RadComboBox x:Name='LineVoltageCombo' ");
            sb.Append("ItemsSource='{Binding Source={StaticResource voltageValues}}' ");
            sb.Append("SelectedItem='{Binding Path=line_voltage, Mode=TwoWay, Converter={StaticResource lineVoltageToStringConverter}}'>");
            sb.Append("</telerik:RadComboBox>");
            sb.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(sb.ToString());
        }

        /// <summary>
        /// An integer spinner bound two-way to vol_master and limited to -40 through 2.
        /// AutoBindBehavior refreshes the binding once the editor has loaded.
        /// </summary>
        private static DataTemplate CreateVolMasterTemplate()
        {
            var sb = new StringBuilder();
            sb.Append("<DataTemplate ");
            sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            sb.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");
            // Define the editor
            sb.Append("<telerik:RadNumericUpDown x:Name='VolMasterUpDown' ");
            sb.Append("telerik:AutoBindBehavior.UpdateBindingOnElementLoaded='Value' ");
            sb.Append("Value='{Binding Path=vol_master, Mode=TwoWay}' ");
            sb.Append("IsInteger='True' ");
            sb.Append("IsEnabled='True' ");
            sb.Append("IsEditable='True' ");
            sb.Append("HorizontalContentAlignment='Left' ");
            sb.Append("Minimum='-40' ");
            sb.Append("Maximum='2'>");
            sb.Append("</telerik:RadNumericUpDown>");
            sb.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(sb.ToString());
        }
        /// <summary>
        /// Builds a two-part editor. At the top, a check box initialised from
        /// SelectedItem.UsingSystemVolOverride runs VolOverrideCommand with its checked state.
        /// Below it sits a panel that is enabled only while that box is unchecked. The panel holds
        /// an enable box, read through DoubleToBoolConverter, plus a spinner and a slider limited
        /// to 1–100 that both edit vol_override_on_audio_pri and are enabled only while the enable
        /// box is checked.
        /// </summary>
        private static DataTemplate CreateVolOverrideTemplate()
        {

            var sb = new StringBuilder();
            sb.Append("<DataTemplate ");
            sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            sb.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation' ");
            sb.Append("xmlns:converters='clr-namespace:PAConfig.Converters;assembly=ExigoManagementTool'>");
            // Create the resources
            sb.Append("<DataTemplate.Resources>");
            sb.Append("<converters:DoubleToBoolConverter x:Key='doubleToBoolConverter'/>");
            sb.Append("<converters:InvertBoolConverter x:Key='invertBoolConverter'/>");
            sb.Append("</DataTemplate.Resources>");
            // Define the editor
            sb.Append("<DockPanel HorizontalAlignment='Stretch'> ");
            // System Setting Checker
            sb.Append("<StackPanel Orientation='Horizontal' DockPanel.Dock='Top'>");
            sb.Append("<CheckBox x:Name='UseSystemSetting' ");
            sb.Append("ToolTip='Check to use System Setting' ");
            // OneTime means later changes to UsingSystemVolOverride are not reflected in the box;
            // its state travels back only through the command parameter.
            sb.Append("IsChecked='{Binding RelativeSource={RelativeSource FindAncestor, AncestorType={x:Type UserControl}}, Path=DataContext.SelectedItem.UsingSystemVolOverride, Mode=OneTime}' ");
            sb.Append("Command='{Binding RelativeSource={RelativeSource FindAncestor, AncestorType={x:Type UserControl}}, Path=DataContext.SelectedItem.VolOverrideCommand}' ");
            sb.Append("CommandParameter='{Binding IsChecked, ElementName=UseSystemSetting}' />");
            sb.Append("<TextBlock Margin='2,1,0,1' Text='Use System Setting'/>");
            sb.Append("</StackPanel>");
            // Custom Settings
            sb.Append("<DockPanel DockPanel.Dock='Bottom' HorizontalAlignment='Stretch' LastChildFill='True' ");
            // InvertBoolConverter flips the system box, so checking the system setting disables
            // the custom controls.
            sb.Append("IsEnabled='{Binding IsChecked, ElementName=UseSystemSetting, Converter={StaticResource invertBoolConverter}}'>");
            // Custom Overrides Checkbox
            sb.Append("<CheckBox x:Name='VolOverrideEnable' DockPanel.Dock='Left' ");
            sb.Append("ToolTip='Check to enable Volume Override on Priority' ");
            sb.Append("IsChecked='{Binding Path=vol_override_on_audio_pri, Converter={StaticResource doubleToBoolConverter}}' />");
            // Actual Setting/Use Slider
            sb.Append("<telerik:RadNumericUpDown x:Name='VolOverrideUpDown' DockPanel.Dock='Right' Margin='2,1,0,1' ");
            sb.Append("telerik:AutoBindBehavior.UpdateBindingOnElementLoaded='Value' ");
            sb.Append("telerik:AutoBindBehavior.BindingModeOverride='TwoWay' ");
            // UpdateSourceTrigger=PropertyChanged, together with UpdateValueEvent PropertyChanged,
            // pushes each step to the source immediately instead of on focus loss.
            sb.Append("Value='{Binding Path=vol_override_on_audio_pri, UpdateSourceTrigger=PropertyChanged}' ");
            sb.Append("UpdateValueEvent='PropertyChanged' ");
            sb.Append("NumberDecimalDigits='0' ");
            sb.Append("IsInteger='True' ");
            sb.Append("IsEnabled='{Binding IsChecked, ElementName=VolOverrideEnable}' ");
            sb.Append("IsEditable='True' ");
            sb.Append("HorizontalContentAlignment='Left' ");
            sb.Append("Minimum='1' ");
            sb.Append("Maximum='100'/>");

            // Choicer UI
            sb.Append("<telerik:RadSlider x:Name='VolOverrideSlider' DockPanel.Dock='Left' ");
            // The slider mirrors the spinner through a two-way element binding and takes its range
            // from it, so the limits are declared only once.
            sb.Append("Value='{Binding Value,ElementName=VolOverrideUpDown, Mode=TwoWay}' ");
            sb.Append("IsEnabled='{Binding IsChecked, ElementName=VolOverrideEnable}' ");
            sb.Append("SmallChange='1' ");
            sb.Append("LargeChange='5' ");
            sb.Append("TickFrequency='10' ");
            sb.Append("TickPlacement='BottomRight' ");
            sb.Append("IsSnapToTickEnabled='False' ");
            sb.Append("Minimum='{Binding Minimum, ElementName=VolOverrideUpDown}' ");
            sb.Append("Maximum='{Binding Maximum, ElementName=VolOverrideUpDown}'/>");
            // End of Container
            sb.Append("</DockPanel>");
            // End the template
            sb.Append("</DockPanel>");
            sb.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(sb.ToString());
        }

        /// <summary>
        /// A spinner and a slider share pb_delay over 0–20000 ms. The spinner steps by 20 and
        /// cannot be typed into. The slider snaps to its 500 ms ticks, giving 41 positions from 0
        /// to 20000, and writes through the spinner's Value.
        /// </summary>
        private static DataTemplate CreateOptionalDelayTemplate()
        {
            var sb = new StringBuilder();
            sb.Append("<DataTemplate ");
            sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            sb.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");
            // Define the editor
            sb.Append("<DockPanel HorizontalAlignment='Stretch'> ");
            sb.Append("<telerik:RadNumericUpDown x:Name='OptionalDelayUpDown' DockPanel.Dock='Right' Margin='2,1,0,1' ");
            sb.Append("telerik:AutoBindBehavior.UpdateBindingOnElementLoaded='Value' ");
            sb.Append("Value='{Binding Path=pb_delay, Mode=TwoWay}' ");
            sb.Append("IsInteger='True' ");
            sb.Append("IsEnabled='True' ");
            sb.Append("IsEditable='False' ");
            sb.Append("SmallChange='20' ");
            sb.Append("LargeChange='20' ");
            sb.Append("HorizontalContentAlignment='Left' ");
            sb.Append("Minimum='0' ");
            sb.Append("Maximum='20000'/>");
            // Choicer UI
            sb.Append("<telerik:RadSlider x:Name='OptionalDelaySlider' DockPanel.Dock='Left' ");
            sb.Append("Value='{Binding Value,ElementName=OptionalDelayUpDown, Mode=TwoWay}' ");
            sb.Append("IsEnabled='True' ");
            sb.Append("SmallChange='500' ");
            sb.Append("LargeChange='500' ");
            sb.Append("TickFrequency='500' ");
            sb.Append("TickPlacement='BottomRight' ");
            sb.Append("IsSnapToTickEnabled='True' ");
            sb.Append("Minimum='{Binding Minimum, ElementName=OptionalDelayUpDown}' ");
            sb.Append("Maximum='{Binding Maximum, ElementName=OptionalDelayUpDown}'/>");
            sb.Append("</DockPanel>");
            sb.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(sb.ToString());
        }

        /// <summary>
        /// An integer spinner for group_pb_delay, limited to 0 through 1000 to match the
        /// description set for it.
        /// </summary>
        private static DataTemplate CreateGroupDelayTemplate()
        {
            var sb = new StringBuilder();
            sb.Append("<DataTemplate ");
            sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            sb.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");
            // Define the editor
            sb.Append("<telerik:RadNumericUpDown x:Name='GroupDelayUpDown' ");
            sb.Append("telerik:AutoBindBehavior.UpdateBindingOnElementLoaded='Value' ");
            sb.Append("Value='{Binding Path=group_pb_delay, Mode=TwoWay}' ");
            sb.Append("IsInteger='True' ");
            sb.Append("IsEnabled='True' ");
            sb.Append("IsEditable='True' ");
            sb.Append("HorizontalContentAlignment='Left' ");
            sb.Append("Minimum='0' ");
            sb.Append("Maximum='1000'>");
            sb.Append("</telerik:RadNumericUpDown>");
            sb.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(sb.ToString());
        }

        /// <summary>
        /// A combo whose items come from CommonFunctions.GetDateFormats, with its selection bound
        /// two-way to date_format.
        /// </summary>
        private static DataTemplate CreateDateFormatTemplate()
        {
            var sb = new StringBuilder();
            sb.Append("<DataTemplate ");
            sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            sb.Append("xmlns:System='clr-namespace:System;assembly=mscorlib' ");
            sb.Append("xmlns:paCommon='clr-namespace:PACommon;assembly=PACommon' ");
            sb.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");
            // Create the resources
            sb.Append("<DataTemplate.Resources>");
            sb.Append("<ObjectDataProvider MethodName='GetDateFormats' ObjectType='{x:Type paCommon:CommonFunctions}' x:Key='dateFormats'/>");
            sb.Append("</DataTemplate.Resources>");
            // Define the editor
            sb.Append("<telerik:RadComboBox x:Name='DateCombo' ");
            sb.Append("ItemsSource='{Binding Source={StaticResource dateFormats}}' ");
            sb.Append("SelectedItem='{Binding Path=date_format, Mode=TwoWay}'>");
            sb.Append("</telerik:RadComboBox>");
            sb.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(sb.ToString());
        }

        /// <summary>
        /// An integer spinner for menu_timeout, limited to 0 through 3600 seconds.
        /// </summary>
        private static DataTemplate CreateMenuTimeoutTemplate()
        {
            var sb = new StringBuilder();
            sb.Append("<DataTemplate ");
            sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            sb.Append("xmlns:n='clr-namespace:System.Globalization;assembly=mscorlib' ");
            sb.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");
            // Define the editor
            sb.Append("<telerik:RadNumericUpDown x:Name='MenuTimeoutUpDown' ");
            sb.Append("telerik:AutoBindBehavior.UpdateBindingOnElementLoaded='Value' ");
            sb.Append("Value='{Binding Path=menu_timeout, Mode=TwoWay}' ");
            sb.Append("IsInteger='True' ");
            sb.Append("IsEnabled='True' ");
            sb.Append("IsEditable='True' ");
            sb.Append("HorizontalContentAlignment='Left' ");
            sb.Append("Minimum='0' ");
            sb.Append("Maximum='3600'>");
            sb.Append("<telerik:RadNumericUpDown.NumberFormatInfo>");
            // An empty group separator makes 3600 display as "3600" rather than with a thousands
            // separator.
            sb.Append("<n:NumberFormatInfo NumberGroupSeparator=''/>");
            sb.Append("</telerik:RadNumericUpDown.NumberFormatInfo>");
            sb.Append("</telerik:RadNumericUpDown>");
            sb.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(sb.ToString());
        }

        /// <summary>
        /// Uses the same enum-backed combo pattern as the accessory template, listing the
        /// HwBypassMode values for hw_bypass.
        /// </summary>
        private static DataTemplate CreateHwBypassModeTemplate()
        {
            var sb = new StringBuilder();
            sb.Append("<DataTemplate ");
            sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            sb.Append("xmlns:System='clr-namespace:System;assembly=mscorlib' ");
            sb.Append("xmlns:paConfigDataEnum='clr-namespace:PAConfigData.Enums;assembly=PAConfigData' ");
            sb.Append("xmlns:telerik='http://schemas.telerik.com/2008/xaml/presentation'>");
            // Create the resources
            sb.Append("<DataTemplate.Resources>");
            sb.Append(
                "<ObjectDataProvider MethodName='GetValues' ObjectType='{x:Type System:Enum}' x:Key='dataFromEnum'>");
            sb.Append("<ObjectDataProvider.MethodParameters>");
            sb.Append("<x:Type TypeName='paConfigDataEnum:HwBypassMode' />");
            sb.Append("</ObjectDataProvider.MethodParameters>");
            sb.Append("</ObjectDataProvider>");
            sb.Append("</DataTemplate.Resources>");
            // Define the editor
            sb.Append("<telerik:RadComboBox x:Name='HwBypassModeCombo' ");
            sb.Append("ItemsSource='{Binding Source={StaticResource dataFromEnum}}' ");
            sb.Append("SelectedItem='{Binding Path=hw_bypass, Mode=TwoWay}'>");
            sb.Append("</telerik:RadComboBox>");
            sb.Append("</DataTemplate>");

            return (DataTemplate)XamlReader.Parse(sb.ToString());
        }

        /// <summary>
        /// Only a RootHeader change from the messenger is applied; other string property messages
        /// are ignored.
        /// </summary>
        private void OnPropertyChanged(string propertyName, string newValue)
        {
            if (propertyName == "RootHeader")
            {
                RootHeader = newValue;
            }
        }

        private void OnReceiveViewModelMessage(ViewModelMessage message)
        {
            switch (message)
            {
                case ViewModelMessage.ReloadDatabase:
                case ViewModelMessage.DataExchanged: // a Get wrote the controller's configuration to the database
                    ReloadDatabase();
                    break;
                case ViewModelMessage.ResetDockingLayout:
                    ResetDockingState();
                    break;
                // After a pin-code change, the configured automatic transfer runs once. It is a
                // backup to a new file, a backup to the existing file, or otherwise a memory debug
                // request when the app starts in monitoring mode. The option is then reset to None
                // and saved, so the next change triggers no transfer unless the option is set
                // again.
                case ViewModelMessage.PinCodeItemChange:
                    switch (Settings.Default.AutomaticTransferOption)
                    {
                        case AutomaticTransferOption.NewFile:
                            Messenger.Default.Send(ViewModelMessage.BackupConfig2File);
                            break;
                        case AutomaticTransferOption.ExistingFile:
                            Messenger.Default.Send(ViewModelMessage.BackupConfig);
                            break;
                        default:
                            if (Settings.Default.StartInMonitoringMode)
                            {
                                Messenger.Default.Send<ViewModelMessage>(ViewModelMessage.RequestMemoryDebugData);
                            }
                            break;
                    }
                    Settings.Default.AutomaticTransferOption = AutomaticTransferOption.None;
                    Settings.Default.Save();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the project view model from the current project's database; OnProjectChanged
        /// must already have set _currentProject.
        /// </summary>
        private void ReloadDatabase()
        {
            ProjectName = _currentProject.ProjectName;
            var projectPath = _currentProject.Path;
            // Calls SetProjectViewModel once per ZapConfig. Each call replaces CurrentProjectVM,
            // so with several ZapConfigs only the last one remains, and with none the existing
            // view model is kept.
            foreach (var zapConfig in _currentProject.ConfigSystems.OfType<ZapConfig>())
            {
                SetProjectViewModel(_currentProject, projectPath, zapConfig);
            }
        }

        /// <summary>
        /// Applies a newly selected project unless it is the instance already loaded. The project
        /// must be non-null, as its name is read straight away. _currentProject is updated before
        /// the view model is rebuilt, so later reloads use it.
        /// </summary>
        private void OnProjectChanged(string propertyName, IProject newProject)
        {
            if (propertyName == "SelectedProject")
            {
                SiAuto.Main.LogDebug("ConfigurationViewModel new Project selected");
                if (_currentProject == newProject)
                {
                    return;
                }
                _currentProject = newProject;
                ProjectName = newProject.ProjectName;
                var projectPath = newProject.Path;
                foreach (var zapConfig in newProject.ConfigSystems.OfType<ZapConfig>())
                {
                    SetProjectViewModel(newProject, projectPath, zapConfig);
                }
            }
        }

        /// <summary>
        /// Tears down the old project view model before creating the new one. The selection is
        /// released and the old view model is cleaned up and cleared. A ComponentViewModel is then
        /// built on the ZapConfig's database file and given the system's name and comment.
        /// </summary>
        private void SetProjectViewModel(IProject project, string projectPath, ZapConfig zapConfig)
        {
            if (CurrentProjectVM != null)
            {
                DisposeSelectedItem();
                CurrentProjectVM.Cleanup();
                CurrentProjectVM = null;
            }

            CurrentProjectVM = new ComponentViewModel(project, projectPath, zapConfig.DataBaseFile)
                {SystemName = zapConfig.Name, SystemComment = zapConfig.Comment};
        }

        /// <summary>
        /// Releases the current selection. Dispose wins when the item implements IDisposable;
        /// otherwise pending edits of an IEditableObject are cancelled. Both SelectedItem and
        /// DeviceProperties end up null, which lets SetSelectedItemProperties run for the next
        /// selection.
        /// </summary>
        private void DisposeSelectedItem()
        {
            if (SelectedItem is IDisposable disposable)
            {
                disposable.Dispose();
            }
            else if (SelectedItem is IEditableObject editableObject)
            {
                editableObject.CancelEdit();
            }
            SelectedItem = null;
            DeviceProperties = null;
        }

        /// <summary>
        /// Writes the stored RadDocking's layout to RadDocking_Layout.xml in a per-version folder
        /// under the user's application-data folder, creating the folder if needed. FileMode.Create
        /// truncates any earlier layout.
        /// </summary>
        private static void SaveDockingState(RadDocking docking)
        {
            if (_docking == null)
            {
                _docking = docking;
            }
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Exigo Management Tool", CommonFunctions.GetEMTMainVersion(), "RadDocking_Layout.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));

            FileStream fileSave = null;
            try
            {
                fileSave = File.Open(file, FileMode.Create, FileAccess.ReadWrite);
                _docking.SaveLayout(fileSave);
                // After saving, the stream is rewound and read to the end through a StreamReader.
                fileSave.Seek(0, SeekOrigin.Begin);
                using (var stream = new StreamReader(fileSave))
                {
                    // Ownership passes to the StreamReader, whose using block disposes the stream;
                    // nulling the local stops the finally block from disposing it a second time.
                    // The finally block still covers failures in Open, SaveLayout or Seek.
                    fileSave = null;
                    stream.ReadToEnd();
                }
            }
            finally
            {
                if (fileSave != null)
                {
                    fileSave.Dispose();
                }
            }
        }

        /// <summary>
        /// Restores the layout from the same per-version file. When that file does not exist yet,
        /// the default layout is applied instead.
        /// </summary>
        private static void LoadDockingState(RadDocking docking)
        {
            if (_docking == null)
            {
                _docking = docking;
            }
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Exigo Management Tool", CommonFunctions.GetEMTMainVersion(), "RadDocking_Layout.xml");
            if (!File.Exists(file))
            {
                ResetDockingState();
                return;
            }

            using (var fileStream = File.Open(file, FileMode.Open, FileAccess.Read))
            {
                _docking.LoadLayout(fileStream);
            }
        }
        
        /// <summary>
        /// Loads DefaultDockingLayout.xml from the process's current directory, which need not be
        /// the executable's folder. It does nothing when no RadDocking has been stored yet or when
        /// the file is missing.
        /// </summary>
        private static void ResetDockingState()
        {
            if (_docking == null)
            {
                return;
            }
            var file = Path.Combine(Directory.GetCurrentDirectory(), "DefaultDockingLayout.xml");
            if (!File.Exists(file))
            {
                return;
            }

            using (var fileStream = File.Open(file, FileMode.Open, FileAccess.Read))
            {
                _docking.LoadLayout(fileStream);
            }
        }
    }
}
