/*
 * Models one node of a configuration tree, where the node's XPath places it in a configuration
 * document. Setting XPath derives classification flags by regular expression, and these flags
 * decide which actions may be dropped or pasted, how children are reordered on expand, and how
 * added actions are written back. Once SetEventHandler(true) attaches the handler, edits to the
 * dynamic DeviceProperties bag become PropertyChangeMessages sent over the MvvmLight Messenger
 * with ReportId as the token. A callback restores the stored value when the update fails. Changes
 * to the input action, output action and audio program collections keep the header postfix and
 * user comment in step and send directory, comment and GPIO updates through the same Messenger.
 * NodeWorker, applied through Traverse, stamps a subtree with a ReportId and attaches the handler,
 * while RootNodeItem, RootHeader and EndpointDeviceType walk upward through Parent links.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PACommon;
using PAConfigData;
using PAConfigData.Actions;
using PAConfigData.Component;
using PAConfigData.Enums;
using PAConfigModel.Factories;
using PAConfigModel.Helpers;
using PAConfigModel.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PAConfigModel.Models
{
    /// <summary>
    /// Tree node view model; children live in Items and the upward link is Parent, and equality
    /// compares the displayed Header (postfix included) together with XPath.
    /// </summary>
    public class NodeItem : ViewModelBase, IEquatable<NodeItem>
    {
        /// <summary>
        /// Token given to Messenger.Default.Send for every property-change and directory message,
        /// so only recipients registered for this Guid receive them; NodeWorker stamps it over a
        /// whole subtree.
        /// </summary>
        private Guid _reportId;
        private NodeItem _parent;
        /// <summary>
        /// Mirrors the last SetEventHandler call; when false, added actions still update the header
        /// postfix but do not rewrite UserComment or send the "newAction" and "newOutputAction"
        /// messages.
        /// </summary>
        private bool _handlePropertyChangedEvents;

        /// <summary>
        /// DeviceProperties is an ExpandoObject so leaf values can be added by name at run time and
        /// also read as a dictionary; its PropertyChanged handler is not attached here, only by
        /// SetEventHandler(true).
        /// </summary>
        public NodeItem()
        {
            Items = new ObservableCollection<NodeItem>();
            DeviceProperties = new ExpandoObject();
            InputActions = new ObservableCollection<InputAction>();
            OutputActions = new ObservableCollection<OutputAction>();
            AudioPrograms = new ObservableCollection<PaProgram>();
            InputActions.CollectionChanged += InputActionsCollectionChanged;
            OutputActions.CollectionChanged += OutputActionsCollectionChanged;
            AudioPrograms.CollectionChanged += AudioProgramsCollectionChanged;
        }

        /// <summary>
        /// Only records the parent link; the caller must still add this node to the parent's Items.
        /// </summary>
        public NodeItem(NodeItem parent)
            : this()
        {
            _parent = parent;
        }

        /// <summary>
        /// Writes the backing field directly, so no property change is raised and nothing is logged
        /// during construction.
        /// </summary>
        public NodeItem(string header)
            : this()
        {
            _header = header;
        }

        public NodeItem(NodeItem parent, string header)
            : this(parent)
        {
            _header = header;
        }

        /// <summary>
        /// XPath is assigned through the property so that SetPropertiesFromXpath runs and every
        /// classification flag is ready when construction finishes.
        /// </summary>
        public NodeItem(NodeItem parent, string header, string path)
            : this(parent, header)
        {
            XPath = path;
        }

        /// <summary>
        /// Detaches every handler this node attached, including the DeviceProperties one; removing
        /// a handler that was never attached has no effect on .NET events.
        /// </summary>
        public override void Cleanup()
        {
            ((INotifyPropertyChanged) DeviceProperties).PropertyChanged -= HandlePropertyChanged;
            InputActions.CollectionChanged -= InputActionsCollectionChanged;
            OutputActions.CollectionChanged -= OutputActionsCollectionChanged;
            AudioPrograms.CollectionChanged -= AudioProgramsCollectionChanged;
            base.Cleanup();
        }

        #region AutoProperties

        /// <summary>
        /// Hides the base member from property grids while still returning the base value.
        /// </summary>
        [Browsable(false)]
        public new bool IsInDesignMode => base.IsInDesignMode;


        /// <summary>
        /// Name of the DeviceProperties member whose change message is waiting for its callback;
        /// SetPropertyCallback uses it to put a value back on failure and then clears it.
        /// </summary>
        private string _changedProperty;
        /// <summary>
        /// Mutable list behind the read-only Commands wrapper; AddCommand, RemoveCommand and
        /// ReplaceCommandText edit it, and the wrapper shows those edits.
        /// </summary>
        private List<CommandModel> _itemCommands;
        public const string HeaderPropertyName = "Header";
        private string _header;
        /// <summary>
        /// Text appended to the header; it is either empty or starts with " - ", whether set by
        /// SetHeaderPostfix or by the action handlers.
        /// </summary>
        private string _headerPostfix;

        [Browsable(false)]
        public string Header
        {
            // For example a header of "p1" with a postfix of " - Call" reads "p1 - Call"; ToString
            // and Equals both use this combined text.
            get { return _header+_headerPostfix; }
            set
            {
                // Only the base part is compared and replaced, so the postfix survives a rename;
                // the final true asks MvvmLight to broadcast a PropertyChangedMessage carrying the
                // old and new base header.
                if (_header == value)
                {
                    return;
                }

                var old = _header;
                _header = value;
                SiAuto.Main.LogString(Level.Verbose, HeaderPropertyName, _header);
                RaisePropertyChanged(HeaderPropertyName, old, _header, true);
            }
        }

        [Browsable(false)]
        public string HeaderPostfix
        {
            get { return _headerPostfix; }
            // The value is wrapped, so setting "Call" and reading back gives " - Call", and an
            // empty or null value clears the postfix.
            set { SetHeaderPostfix(value); }
        }

        /// <summary>
        /// Set on device root nodes; EndpointDeviceType returns it from the root, and a non-empty
        /// value makes expanding this node sort its children by header.
        /// </summary>
        [Browsable(false)]
        public string DeviceType { get; set; }

        public const string IsEditablePropertyName = "IsEditable";
        private bool _isEditable = true;

        [Browsable(false)]
        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                if (_isEditable == value)
                {
                    return;
                }

                // Paste permission depends on editability, so it is recomputed before the new
                // value is pushed down the tree.
                _isEditable = value;
                RaisePropertyChanged(IsEditablePropertyName);
                SetCanPasteInputAction();
                // Traverse visits this node first with the same value, which stops at the equality
                // guard above, and then sets every descendant.
                Traverse(SetNodeEditable, _isEditable);
            }
        }

        public const string IsVisiblePropertyName = "IsVisible";
        private bool isVisible = true;

        [Browsable(false)]
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible == value)
                {
                    return;
                }
                isVisible = value;
                RaisePropertyChanged(IsVisiblePropertyName);
            }
        }

        /// <summary>
        /// Children of this node; the private setter means the collection instance is fixed at
        /// construction.
        /// </summary>
        [Browsable(false)]
        public ObservableCollection<NodeItem> Items { get; private set; }

        /// <summary>
        /// The node's children (the same collection as Items).
        /// </summary>
        [Browsable(false)]
        public ObservableCollection<NodeItem> ChildNodes => Items;

        /// <summary>
        /// The kind of reference component (profile) this node stands for; null for other nodes.
        /// </summary>
        [Browsable(false)]
        public ReferenceComponentType? RefComponentType { get; set; }

        /// <summary>
        /// All nodes below this one, depth first.
        /// </summary>
        public IEnumerable<NodeItem> Descendants()
        {
            // Pre-order walk: each child is yielded before its own descendants, with one nested
            // iterator per tree level.
            foreach (var item in Items)
            {
                yield return item;
                foreach (var descendant in item.Descendants())
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The value of a leaf of this node in DeviceProperties, or null when the node has none.
        /// </summary>
        protected object DeviceProperty(string name)
        {
            object value;
            // ExpandoObject implements IDictionary<string, object>, so a member is looked up by
            // name without dynamic binding, and a missing member gives null instead of a binder
            // exception.
            return ((IDictionary<string, object>)DeviceProperties).TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Leaf values of this node keyed by element name; HandlePropertyChanged turns a change of
        /// member "x" into a message for XPath + "/x".
        /// </summary>
        [Browsable(false)]
        public readonly dynamic DeviceProperties;

        private PaProgram _audioProgram;

        [Browsable(false)]
        public PaProgram AudioProgram
        {
            get { return _audioProgram; }
            set
            {
                if(_audioProgram==null)
                    _audioProgram=new PaProgram();
                var oldVal = _audioProgram;
                _audioProgram = value;
            }
        }

        [Browsable(false)]
        public ObservableCollection<InputAction> InputActions { get; set; }

        [Browsable(false)]
        public ObservableCollection<OutputAction> OutputActions { get; set; }

        [Browsable(false)]
        public ObservableCollection<PaProgram> AudioPrograms { get; set; } 

        /// <summary>
        /// Raises a change on every assignment, even when the Guid is unchanged.
        /// </summary>
        [Browsable(false)]
        public Guid ReportId
        {
            get { return _reportId; }
            set
            {
                _reportId = value;
                RaisePropertyChanged("ReportId");
            }
        }

        /// <summary>
        /// Changing Parent does not move the node between the old and new parents' Items.
        /// </summary>
        [Browsable(false)]
        public NodeItem Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
            }
        }

        private string xpath;

        [Browsable(false)]
        public string XPath
        {
            get { return xpath; }
            set
            {
                // Every assignment recomputes all classification flags, even when the path is
                // unchanged.
                xpath = value;
                SetPropertiesFromXpath();
            }
        }


        public const string IsExpandedPropertyName = "IsExpanded";
        private bool _isExpanded;

        [Browsable(false)]
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Sorting runs only on a change from collapsed to expanded and happens before the
                // change is raised, so the view shows the reordered children; collapsing never
                // reorders.
                if (_isExpanded == value)
                {
                    return;
                }
                if (value)
                {
                    // The product registered for the node's RootHeader, if any, is notified of the
                    // expand before the local sorting rules apply.
                    var itemProduct = ProductsFactory.GetProduct(RootHeader);
                    itemProduct?.onViewExpand(this);
                    // The reordering rules are tried in order and at most one applies: action
                    // slots first, then device roots by DeviceType, then audio lines of the TKIE-1
                    // and TKIE-2 kits, then the key list named "Programmable Keys".
                    if (this is GpiItem || IsDAK || IsCIO || IsCI)
                    {
                        SortActions();
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(DeviceType))
                        {
                            SortDeviceChildren();
                        }
                        else
                        {
                            if (("TKIE-1".Equals(EndpointDeviceType) || "TKIE-2".Equals(EndpointDeviceType)) && XPath.EndsWith("/config/lines/line") )
                            {
                                SortExtendedKitAudioLines();
                            }
                            else
                            {
                                if ("Programmable Keys".Equals(Header) && XPath.EndsWith("/config/keys"))
                                {
                                    SortKeys();             
                                }
                            }
                        }
                    }
                }

                _isExpanded = value;
                SiAuto.Main.LogBool(Level.Verbose, IsExpandedPropertyName, _isExpanded);
                RaisePropertyChanged(IsExpandedPropertyName);
            }
        }

        private const string IsSelectedPropertyName = "IsSelected";
        private bool _isSelected;

        [Browsable(false)]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                // The whole node is logged at Debug level in addition to the Verbose flag entry
                // below.
                SiAuto.Main.LogObject(Level.Debug, "Setting IsSelected", this);
                SiAuto.Main.LogBool(Level.Verbose, IsSelectedPropertyName, _isSelected);
                RaisePropertyChanged(IsSelectedPropertyName);
            }
        }

        [Browsable(false)]
        public string Description { get; set; }

        private string _userComment;

        [Browsable(false)]
        public string UserComment
        {
            get { return _userComment; }
            set
            {
                // Null is ignored, so the comment can be emptied with "" but never set to null.
                if (value == null)
                {
                    return;
                }
                if (value.Equals(_userComment))
                {
                    return;
                }
                var old = _userComment;
                _userComment = value;
                // Every input and output action of this node gets the new comment before the
                // change is raised.
                SetActionComments();
                RaisePropertyChanged("UserComment");
            }
        }

        [Browsable(false)]
        public string RootHeader
        {
            get
            {
                // Empty paths, the domain config and the GUI/SNMP/MIB profiles all count as
                // "System".
                if (string.IsNullOrEmpty(XPath) ||
                    XPath.Equals("/domain/config")||
                    Regex.Match(XPath, @"profile\[ref='(_gui|_snmpAC|_mib2)'\]").Success)
                {
                    return "System";
                }
                // Walks up the Parent chain to the nearest node whose XPath ends with "config" or
                // sits in the emt profile set and returns that node's Header; if no such node is
                // reached the result is null.
                if (XPath.EndsWith("config") || XPath.Contains("profile_set[creator='emt']"))
                {
                    return Header;
                }
                return Parent?.RootHeader;
            }
        }

        [Browsable(false)]
        public string ConfigurationViewHeader
        {
            get
            {
                // For example a RootHeader of "System" and a Header of "Display" give
                // "System/Display".
                return $"{RootHeader}/{Header}";
            }
        }

        /// <summary>
        /// Use xpath to find the root of a device kit or rack
        /// </summary>
        /// <returns>Device kit or rack type</returns>
        [Browsable(false)]
        public string EndpointDeviceType
        {
            get
            {
                // A node with an empty XPath or an XPath ending in "config" counts as the root and
                // answers with its own DeviceType; every other node defers to its parent and gives
                // null when it has none.
                if (!string.IsNullOrEmpty(XPath) && !XPath.EndsWith("config"))
                {
                    return Parent?.EndpointDeviceType;
                }
                return DeviceType;
            }
        }

        [Browsable(false)]
        public NodeItem RootNodeItem
        {
            get
            {
                // Uses the same root rule as EndpointDeviceType, so a node without an XPath is its
                // own root.
                if (!string.IsNullOrEmpty(XPath) && !XPath.EndsWith("config"))
                {
                    return Parent?.RootNodeItem;
                }
                return this;
            }
        }

        /// <summary>
        /// This flag and the classification flags below are recomputed only when XPath is set
        /// (CanPasteInputAction also when IsEditable changes), and none of them raises
        /// PropertyChanged.
        /// </summary>
        [Browsable(false)]
        public bool CanPasteInputAction { get; private set; }

        [Browsable(false)]
        public bool CanPasteOutputAction { get; private set; }

        [Browsable(false)]
        public bool IsDAK { get; private set; }

        [Browsable(false)]
        public bool IsVAD { get; private set; }

        [Browsable(false)]
        public bool IsPTT { get; private set; }

        [Browsable(false)]
        public bool IsDAKAction { get; private set; }

        [Browsable(false)]
        public bool IsVADAction { get; private set; }

        [Browsable(false)]
        public bool IsCI { get; private set; }

        [Browsable(false)]
        public bool IsCO { get; private set; }

        [Browsable(false)]
        public bool IsCIO { get; private set; }

        [Browsable(false)]
        public bool IsCIAction { get; private set; }

        [Browsable(false)]
        public bool IsCallAction { get; private set; }

        [Browsable(false)]
        public bool IsModbusEvent { get; private set; }

        [Browsable(false)]
        public bool IsModbusEventAction { get; private set; }

        [Browsable(false)]
        public bool IsAutoMute { get; private set; }

        [Browsable(false)]
        public bool IsAudioLineContainer { get; private set; }

        /// <summary>
        /// Publicly settable, unlike the flags above; IsInputActionAllowed reads it on RootNodeItem
        /// to accept a "backup_request" action.
        /// </summary>
        [Browsable(false)]
        public bool IsBackupAmplifier { get; set; }

        [Browsable(false)]
        public virtual bool IsLoadOnDemand { get; set; }

        /// <summary>
        /// True when at least one direct child holds an input action; each child's
        /// InputActionsCollectionChanged tells this node to raise the change.
        /// </summary>
        [Browsable(false)]
        public bool HasInputActionConfigured => Items.Count(x => x.InputActions.Count > 0) > 0;


        /// <summary>
        /// Gets a value that indicates if the system volume override is being applied from the project or from "Audio Source Types" when set to "Override Audio Inputs and Outputs"
        /// </summary>
        [Browsable(false)]
        public bool UsingSystemVolOverride
        {

            get
            {
                var xpath = XPath;
                // Only line nodes with kid ch1, ch2, ln_out or amp can use the override; any other
                // path, including a null one, returns false at once.
                if (!Regex.IsMatch(xpath ?? string.Empty, @"/config/lines/line\[kid='(ch[12]|ln_out|amp)'\]"))
                {
                    return false;
                }

                // The project priority is requested with the "RequestProjectSetting" token; the
                // recipient answers by invoking the action, which stores the value through
                // CheckBeginInvokeOnUI.
                var projectVolOverridePriority = 0;
                var notifyMsg = new NotificationMessageAction<object>("VolOverridePriority", (item) =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        projectVolOverridePriority = (int)item)
                    );
                Messenger.Default.Send(notifyMsg, "RequestProjectSetting");

                // The line's own vol_override_on_audio_pri is requested with the
                // "RequestConfigData" token; an empty or null answer counts as priority 0.
                var lineVolOverridePriority = 0;
                var sendMsg = new NotificationMessageAction<string>(XPath + "/vol_override_on_audio_pri", (item) =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        lineVolOverridePriority = string.IsNullOrEmpty(item) ? 0 : int.Parse(item))
                    );
                Messenger.Default.Send(sendMsg, "RequestConfigData");

                // equality generally means that "Audio Source Types" is set to "Override Audio Inputs and Outputs"
                return projectVolOverridePriority.Equals(lineVolOverridePriority);
            }
        }
        #endregion

        #region Command Properties

        private ReadOnlyCollection<CommandModel> _commands;

        /// <summary>
        /// Gets the commands of the node.  If _commands has not been created yet, the default commands are created, which support the expanding and collapsing of the child ViewItems.
        /// </summary>
        [Browsable(false)]
        public ReadOnlyCollection<CommandModel> Commands
        {
            get
            {
                // Built lazily on first read, so the default set depends on Items and XPath at
                // that moment; children added later do not bring in Expand and Collapse.
                if (_commands == null)
                {
                    _itemCommands = CreateDefaultCommands();
                    _commands = new ReadOnlyCollection<CommandModel>(_itemCommands);
                }

                return _commands;
            }
        }

        private RelayCommand<bool> _volOverrideCommand;

        /// <summary>
        /// Gets a value that indicates the VoL override command.
        /// </summary>
        [Browsable(false)]
        public RelayCommand<bool> VolOverrideCommand
        {
            get
            {
                // Created once on first read and reused for every later binding.
                return _volOverrideCommand
                    ?? (_volOverrideCommand = new RelayCommand<bool>(ExecuteVolOverrideCommand, false));
            }
        }

        private void ExecuteVolOverrideCommand(bool parameter)
        {
            // The project-wide priority is fetched with the same "RequestProjectSetting" request
            // used by UsingSystemVolOverride.
            var projectVolOverridePriority = 0;
            var sendMsg = new NotificationMessageAction<object>("VolOverridePriority", (item) => 
                DispatcherHelper.CheckBeginInvokeOnUI(() => 
                    projectVolOverridePriority = (int)item)
                );
            Messenger.Default.Send(sendMsg, "RequestProjectSetting");
            // Stored as a double in the dynamic bag; when the PropertyChanged handler is attached,
            // HandlePropertyChanged forwards this as a change of vol_override_on_audio_pri.
            DeviceProperties.vol_override_on_audio_pri = (double)projectVolOverridePriority;
        }

        #endregion

        #region Command Support Methods
        private bool CanCollapse()
        {
            // Collapse is offered only while the node is expanded.
            return IsExpanded;
        }

        private void OnCollapse()
        {
            // Depth first: each child collapses its own subtree before being collapsed itself, so
            // a whole branch ends up collapsed.
            foreach (var item in Items)
            {
                item.OnCollapse();
                item.IsExpanded = false;
            }

            // A leaf does not collapse itself here; its parent's loop does that instead.
            if (Items.Count > 0)
            {
                SetExpanded(false);
            }
        }

        private bool CanExpand()
        {
            // Expand needs at least one child and a node that is not already expanded.
            if (Items == null || Items.Count == 0)
            {
                return false;
            }

            return !IsExpanded;
        }

        private void OnExpand()
        {
            // Every descendant is expanded as well, so each one runs its own sorting rule from
            // IsExpanded.
            foreach (var item in Items)
            {
                item.OnExpand();
                item.IsExpanded = true;
            }
            if (Items.Count > 0)
            {
                SetExpanded(true);
            }
        }

        /// <summary>
        /// Evaluates the count and text strings of the Command list and returns true if equal
        /// </summary>
        /// <returns>true if the _commands has been set to the two default commands</returns>
        public bool HasDefaultCommands()
        {
            var result = false;
            // Reading Commands builds the default list first if it has not been built yet; the
            // check matches the literal display names "Expand" and "Collapse" and requires exactly
            // two commands.
            if (Commands != null && Commands.Count == 2)
            {
                bool hasExpandCommand = false;
                bool hasCollapseCommand = false;
                foreach (var model in Commands)
                {
                    if (model.DisplayName == "Expand")
                    {
                        hasExpandCommand = true;
                    }

                    if (model.DisplayName == "Collapse")
                    {
                        hasCollapseCommand = true;
                    }
                }

                result = hasExpandCommand && hasCollapseCommand;
            }

            return result;
        }

        /// <summary>
        /// Evaluates the count of commands in the ReadOnly NodeItem.Commands list and returns true if it is zero
        /// </summary>
        /// <returns>true if there are no commands otherwise false</returns>
        public bool HasNoCommands()
        {
            var result = false;
            // Also builds the default list on first use; a node with no children or no XPath gets
            // an empty list and therefore reports true.
            if (Commands != null && Commands.Count == 0)
            {
                result = true;
            }

            return result;
        }

        public void AddCommands(List<CommandModel> commands)
        {
            foreach (var command in commands)
            {
                AddCommand(command);
            }
        }

        public void AddCommand(CommandModel command)
        {
            // Reading Commands first creates _itemCommands when needed, so this works on a node
            // whose commands were never displayed; duplicates are detected by CommandModel's
            // equality.
            if (!Commands.Contains(command))
            {
                _itemCommands.Add(command);
            }
        }

        public void RemoveCommands(List<CommandModel> commands)
        {
            foreach (var command in commands)
            {
                RemoveCommand(command);
            }
        }

        public void RemoveCommand(CommandModel command)
        {
            // RemoveDeleteCommand passes a freshly built CommandModel, so whether anything is
            // removed depends on how CommandModel compares.
            if (Commands.Contains(command))
            {
                _itemCommands.Remove(command);
            }
        }

        public void ReplaceCommandText(int index, string commandText)
        {
            // Indexes _itemCommands directly, which exists only after Commands has been read once;
            // an index outside the list is ignored.
            if (index >= 0 && index < _itemCommands.Count)
            {
                _itemCommands[index].DisplayName = commandText;
            }
        }

        #endregion


        public static NodeItem CreateNodeItem(params object[] args)
        {
            // One argument gives a header-only node and three give parent, header and path, for
            // example (parent, "Keys", ".../config/keys"); any other count gives an empty node,
            // and a first argument that is not a NodeItem becomes a null parent.
            var argc = args.Count();
            if (argc == 1)
            {
                return new NodeItem(args[0].ToString());
            }
            if (argc == 3)
            {
                return new NodeItem(args[0] as NodeItem, args[1].ToString(), args[2].ToString());
            }
            return new NodeItem();
        }

        public void SetExpanded(bool expanded)
        {
            // Goes through the property, so expanding also runs the sorting rules.
            IsExpanded = expanded;
        }

        /// <summary>
        /// Turns the PropertyChanged event handler on or off for this instance
        /// </summary>
        /// <param name="start">true to turn on, false to turn off</param>
        public void SetEventHandler(bool start)
        {
            // The flag is stored first so that action handlers see the new mode even before the
            // event wiring changes.
            _handlePropertyChangedEvents = start;

            if (start)
            {
                ((INotifyPropertyChanged)DeviceProperties).PropertyChanged -= HandlePropertyChanged;
                ((INotifyPropertyChanged)DeviceProperties).PropertyChanged += HandlePropertyChanged;
            }
            else
            {
                ((INotifyPropertyChanged)DeviceProperties).PropertyChanged -= HandlePropertyChanged;
            }
        }

        public void Traverse(Action<int, NodeItem, Guid> visitor, Guid id)
        {
            // Pre-order visit starting at depth 0 on this node; this overload skips null children.
            traverse(0, visitor, id);
        }

        public void Traverse(Action<int, NodeItem, bool> visitor, bool editable)
        {
            // Same walk as the Guid overload, but children are not checked for null.
            traverse(0, visitor, editable);
        }

        public override string ToString()
        {
            return Header;
        }

        public void SetAudioProgram(PaProgram program)
        {
            AudioProgram = program;
            // A null program or one numbered 0 clears the postfix; otherwise the postfix becomes "
            // - " plus the program name.
            if (program == null || program.ProgramNumber == 0)
            {
                SetHeaderPostfix(string.Empty);
                return;
            }
            SetHeaderPostfix(program.Name);
        }

        public void ClearAudioPrograms()
        {
            // Enumerable.Reverse buffers the items before yielding them, so removing while
            // iterating is allowed; removing one at a time raises a Remove event per program,
            // which AudioProgramsCollectionChanged handles, whereas Clear would raise Reset, which
            // it ignores.
            foreach (var item in AudioPrograms.Reverse())
            {
                AudioPrograms.Remove(item);
            }
        }

        private void SetHeaderPostfix(string setText)
        {
            if (string.IsNullOrEmpty(setText))
            {
                _headerPostfix = string.Empty;
            }
            else
            {
                _headerPostfix = string.Format(" - {0}", setText);
            }
            // Raises Header rather than HeaderPostfix because the view binds to the combined text.
            RaisePropertyChanged(HeaderPropertyName);
        }

        /// <summary>
        /// Converts "username" to "endpoint" and returns the value or null if "username" not found
        /// </summary>
        /// <returns>Based on a username xpath path, return the endpoint path</returns>
        public string GetEndpointUsername()
        {
            string usernameString;
            // For example an XPath containing "username='123456'" returns "endpoint='123456'";
            // only the first username match is used.
            return !FindUsernameString(XPath, out usernameString) ? null : usernameString.Replace("username", "endpoint");
        }

        /// <summary>
        /// Determines if the Items list contains a node with header and path values
        /// </summary>
        /// <param name="header"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool ContainsItem(string header, string path)
        {

            // A probe node is built from the header and path and handed to Contains, so the match
            // is decided by NodeItemComparer.
            var item = new NodeItem(header) { XPath = path };
            var comparer = new NodeItemComparer();
            return Items.Contains(item, comparer);
        }

        /// <summary>
        /// Returns the full path within the tree hierarchy
        /// </summary>
        /// <returns></returns>
        public string GetTreePath()
        {
            var path = Header;
            // Joins headers from the root down with backslashes, for example "System\Keys\p1";
            // each header includes its postfix.
            for (var parent = Parent; parent != null; parent = parent.Parent)
            {
                path = parent.Header + "\\" + path;
            }
            return path;
        }

        /// <summary>
        /// Determines if the dragged action is allowed at the current NodeItem
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool IsInputActionAllowed(InputAction action)
        {
            // The checks run in order and the first failing one rejects the drop; some rules match
            // the action's SetupAction and others its Name.
            if (action == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(XPath)) //This is in case no Xpath is set, we do not want to be able to drag/drop actions onto a headball.
            {
                return false;
            }
            // Only action slots (press/release, on/off, directory, Modbus or VAD actions) and the
            // key, CI, CIO, VAD and Modbus event nodes can take input actions.
            if (!IsCIAction && !IsDAKAction && !IsCallAction && !IsModbusEventAction && !IsVADAction && !IsDAK && !IsCI && !IsCIO && !IsVAD && !IsModbusEvent)
            {
                return false;
            }
            if (action.SetupAction.Equals("domain_status"))
            {
                // A "domain_status" action is accepted only on a DAK action slot outside the ptt
                // key.
                if (!IsDAKAction || IsPTT)
                {
                    return false;
                }
            }
            // Lamp test is refused where the root has no DeviceType or is one of the rack or kit
            // types listed in IsNodeRackOrKit.
            if (action.SetupAction.Equals("lamp_test") && CanDropLampTestHere())
            {
                return false;
            }
            if (action.Name.Equals("Microphone Test") && CanDropMicrophoneTestHere())
            {
                return false;
            }
            // Live Speech is refused at roots with no DeviceType or of a rack type, unless the
            // target is a directory call action or a VAD node or action.
            if (action.Name.Equals("Live Speech") && !IsCallAction && !IsVADAction && !IsVAD && CanDropLiveSpeechHere())
            {
                return false;
            }
            if (action.SetupAction.Equals("backup_request") && !RootNodeItem.IsBackupAmplifier)
            {
                return false;
            }
            // A VAD node with no children yet cannot take an action.
            if (IsVAD && Items.Count == 0)
            {
                return false;
            }
            // Key, CI, CIO and VAD nodes take only actions for which ActionHasActivation returns
            // true.
            if ((IsDAK || IsCI || IsCIO || IsVAD) && !action.ActionHasActivation())
            {
                return false;
            }
            // A CIO that already has an output action cannot also take an input action.
            if (IsCIO && OutputActions.Count > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Name-based variant for display names; its first gate admits only action slots, not the
        /// key, CI, CIO, VAD or Modbus event nodes, and it has no VAD child or activation checks.
        /// </summary>
        public bool IsInputActionAllowed(string actionName)
        {
            if (string.IsNullOrEmpty(actionName))
            {
                return false;
            }
            if (string.IsNullOrEmpty(XPath)) //This is in case no Xpath is set, we do not want to be able to drag/drop actions onto a headball.
            {
                return false;
            }

            if (!IsCIAction && !IsDAKAction && !IsCallAction && !IsModbusEventAction && !IsVADAction)
            {
                return false;
            }
            if (actionName.Equals("System Status"))
            {
                if (!IsDAKAction || IsPTT)
                {
                    return false;
                }
            }
            if (actionName.Equals("Panel Lamp Test") && CanDropLampTestHere())
            {
                return false;
            }
            if (actionName.Equals("Microphone Test") && CanDropMicrophoneTestHere())
            {
                return false;
            }
            if (actionName.Equals("Live Speech") && !IsCallAction && !IsVADAction && !IsVAD && CanDropLiveSpeechHere())
            {
                return false;
            }
            if (actionName.Equals("Backup Request") && !RootNodeItem.IsBackupAmplifier)
            {
                return false;
            }

            if (IsCIO && OutputActions.Count > 0)
            {
                return false;
            }
            return true;
        }

        public bool IsOutputActionAllowed(string actionName)
        {
            if (string.IsNullOrEmpty(actionName))
            {
                return false;
            }
            if (string.IsNullOrEmpty(XPath)) //This is in case no Xpath is set, we do not want to be able to drag/drop actions onto a headball.
            {
                return false;
            }
            // An auto_mute node accepts only "Local Mute" and "Audio Activity"; every other node
            // with an XPath accepts any non-empty name.
            if (IsAutoMute)
            {
                if (!actionName.Equals("Local Mute") && !actionName.Equals("Audio Activity"))
                {
                    return false;
                }
            }
            return true;
        }

        private bool CanDropLampTestHere()
        {
            // True, so a lamp test is refused, when the root has no DeviceType or is a rack or
            // kit.
            return string.IsNullOrEmpty(RootNodeItem.DeviceType) || RootNodeItem.IsNodeRackOrKit();
        }

        private bool CanDropMicrophoneTestHere()
        {
            return string.IsNullOrEmpty(RootNodeItem.DeviceType) || RootNodeItem.IsNodeRack();
        }

        private bool CanDropLiveSpeechHere()
        {
            return string.IsNullOrEmpty(RootNodeItem.DeviceType) || RootNodeItem.IsNodeRack();
        }

        public bool IsNodeRackOrKit()
        {
            // Matching is exact and case-sensitive, so a null or differently cased DeviceType
            // gives false.
            var devicesArray = new List<string> { "TKIS-2", "TKIE-1", "TKIE-2", "LCM-A", "1670-Analog-Amplifier_TKIS-2" };
            return IsNodeRack() || devicesArray.Contains(DeviceType);
        }

        public bool IsNodeRack()
        {
            var rackArray = new List<string> { "ESC1", "ENA2200", "ENA2400", "ENA2400AC", "ENA2200-AC2", "ENA2400-AC2" };
            return rackArray.Contains(DeviceType);
        }

        protected void traverse(int depth, Action<int, NodeItem, Guid> visitor, Guid id)
        {
            // A null visitor is skipped but the walk still continues through the children.
            visitor?.Invoke(depth, this, id);

            if (Items == null)
            {
                return;
            }
            foreach (var item in Items)
            {
                if (item != null)
                {
                    item.traverse(depth + 1, visitor, id);
                }
            }
        }

        protected void traverse(int depth, Action<int, NodeItem, bool> visitor, bool editable)
        {
            visitor?.Invoke(depth, this, editable);

            if (Items == null)
            {
                return;
            }
            foreach (var item in Items)
            {
                item.traverse(depth + 1, visitor, editable);
            }
        }

        public virtual bool Equals(NodeItem other)
        {
            // Header includes the postfix, so the same node can stop equalling a copy of itself
            // once an action or program changes its postfix.
            return Header == other.Header && XPath == other.XPath;
        }

        #region Command Action Methods

        private List<CommandModel> CreateDefaultCommands()
        {
            List<CommandModel> result;
            // Expand and Collapse are offered only for nodes that have children and a path; their
            // CanExecute delegates reflect the current IsExpanded state.
            if (Items.Count > 0 && !string.IsNullOrEmpty(XPath))
            {
                result = new List<CommandModel>
                {
                    new CommandModel(Strings.Command_Expand, new RelayCommand(OnExpand, CanExpand, false)),
                    new CommandModel(Strings.Command_Collapse, new RelayCommand(OnCollapse, CanCollapse, false))
                };
            }
            else
            {
                result = new List<CommandModel>();
            }

            return result;
        }
        #endregion

        #region Collection Support Methods

        private void InputActionsCollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            // Replace is handled as a removal followed by an addition; Move changes nothing here
            // except the parent notification below.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    InputActionItemsAdded(e.NewItems);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    InputActionItemsRemoved(e.OldItems);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    InputActionItemsRemoved(e.OldItems);
                    InputActionItemsAdded(e.NewItems);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    InputActionsReset();

                    SiAuto.Main.LogDebug("InputActions Collection Reset");
                    break;
            }
            ((NodeItem)Parent).RaisePropertyChanged("HasInputActionConfigured");

        }

        /// <summary>
        /// Clears the _headerPostfix field and the user comment, raises Header PropertyChanged and removes the "Delete" Command
        /// </summary>
        private void InputActionsReset()
        {
            // The postfix field is cleared directly to avoid a second Header notification, and
            // setting UserComment to "" also clears the comment on any remaining actions.
            _headerPostfix = string.Empty;
            UserComment = "";
            RaisePropertyChanged(HeaderPropertyName);
            // The Delete command is withdrawn because the node no longer holds an action to
            // delete.
            RemoveDeleteCommand();
        }

        private static void InputActionItemsRemoved(System.Collections.IEnumerable removedItems)
        {
            foreach (var deleted in removedItems)
            {
                SiAuto.Main.LogObject(Level.Debug, "Removed InputAction", deleted);
            }
        }

        /// <summary>
        /// When several actions arrive at once, the postfix and comment of the last one win.
        /// </summary>
        private void InputActionItemsAdded(System.Collections.IEnumerable newItems)
        {
            foreach (var newItem in newItems)
            {
                SiAuto.Main.LogObject(Level.Debug, "Added InputAction", newItem);
                // The postfix shows the action's own comment, or its ToString text when the
                // comment is empty.
                if (string.IsNullOrEmpty(((InputAction)newItem).UserComment))
                    _headerPostfix = " - " + newItem;
                else
                {
                    _headerPostfix = " - " + ((InputAction)newItem).UserComment;
                }
                if (_handlePropertyChangedEvents)
                {
                    // Assigning UserComment pushes the same text into every action on the node,
                    // and the line after writes it back onto the new action.
                    if (string.IsNullOrEmpty(((InputAction)newItem).UserComment))
                        UserComment = newItem.ToString();
                    else
                        UserComment = ((InputAction)newItem).UserComment;
                    ((InputAction)newItem).UserComment = UserComment;
                    // The pair (XPath, action) is sent with the "newAction" token.
                    var msg = new System.Collections.Generic.KeyValuePair<string, object>(XPath, newItem);
                    Messenger.Default.Send(msg, "newAction");
                }
                RaisePropertyChanged(HeaderPropertyName);
            }
        }
        /// <summary>
        /// Unlike the input collection, output changes do not notify the parent.
        /// </summary>
        private void OutputActionsCollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    OutputActionItemsAdded(e.NewItems);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    OutputActionItemsRemoved(e.OldItems);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    OutputActionItemsRemoved(e.OldItems);
                    OutputActionItemsAdded(e.NewItems);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    OutputActionsReset();
                    break;
            }

        }
        private void OutputActionsReset()
        {
            SiAuto.Main.LogDebug("OutputActions Collection Reset");
            _headerPostfix = string.Empty;
            UserComment = "";
            // Only GPIO nodes are turned back into inputs here; other nodes just lose their
            // postfix and comment.
            if (!string.IsNullOrEmpty(XPath) && XPath.Contains("/config/gpios/gpio[kid="))
            {
                // Null values are sent for idle_mode and delay under this node's ReportId.
                var msg = new PropertyChangeMessage(new KeyValuePair<string, dynamic>(XPath + "/idle_mode", null));
                Messenger.Default.Send(msg, ReportId);
                msg = new PropertyChangeMessage(new KeyValuePair<string, dynamic>(XPath + "/delay", null));
                Messenger.Default.Send(msg, ReportId);
                // When the handler is attached, this assignment reaches HandlePropertyChanged,
                // whose "gpi" branch sends a replacement gpio element.
                DeviceProperties.gpio_type = "gpi";
                // On and Off action slots are created for the input mode; their XPaths make them
                // CI action slots.
                Items.Add(new NodeItem(this, "On Action", XPath + "/on_action"));
                Items.Add(new NodeItem(this, "Off Action", XPath + "/off_action"));
                // Runs after the children are added, so the new slots get the ReportId and their
                // handlers; this node's own handler is re-attached too.
                Traverse(NodeWorker, ReportId);
            }
            RaisePropertyChanged(HeaderPropertyName);
            RemoveDeleteCommand();
        }
        private void AudioProgramsCollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled; Replace, Move and Reset leave the directory and
            // header untouched.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    AudioProgramAdded(e.NewItems);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    AudioProgramRemoved(e.OldItems);
                    break;
            }

        }

        private void AudioProgramAdded(System.Collections.IList newItems)
        {
            foreach (PaProgram item in newItems)
            {
                // Each added program gets its directory entry before the header label is
                // recomputed from the whole collection.
                UpdateAudioProgramDirectory(item);
            }
            SetHeaderLabel();
        }

        private void SetHeaderLabel()
        {
            // No programs clear the postfix, one shows its name, and two or more show "Multiple
            // Programs...".
            if(AudioPrograms.Count==0)
                SetHeaderPostfix(string.Empty);
            else
            {
                if(AudioPrograms.Count==1)
                    SetHeaderPostfix(AudioPrograms[0]?.Name);
                else
                {
                    SetHeaderPostfix("Multiple Programs...");
                }
            }
        }

        private void AudioProgramRemoved(System.Collections.IList oldItems)
        {
            foreach (PaProgram item in oldItems)
            {
                // Each removed program has its directory entry rewritten without endpoint and
                // line, and the pair (XPath, program) is sent with the "deleteAudioProgram" token.
                DeleteAudioProgramDirectory(item);
                var msg = new KeyValuePair<string, dynamic>(XPath, item);
                Messenger.Default.Send(msg, "deleteAudioProgram");
            }
            SetHeaderLabel();
            // The Delete command goes only when the last program has been removed.
            if (AudioPrograms.Count == 0)
            {
                RemoveDeleteCommand();
            }
        }

        private void RemoveDeleteCommand()
        {
            RemoveCommand(new CommandModel(Strings.Command_Delete));
        }
        #endregion

        #region Static Support Methods

        private static void NodeWorker(int depth, NodeItem node, Guid id)
        {
            // Used with Traverse to stamp a subtree with one ReportId and attach the
            // PropertyChanged handler on every node.
            node.ReportId = id;
            node.SetEventHandler(true);
        }

        private static void SetNodeEditable(int depth, NodeItem node, bool editable)
        {
            // Setting the property also recomputes that node's paste permission.
            node.IsEditable = editable;
        }

        private static void OutputActionItemsRemoved(System.Collections.IEnumerable removedItems)
        {
            foreach (Endpoint deleted in removedItems)
            {
                SiAuto.Main.LogObject(Level.Debug, "Removed OutputAction", deleted);
            }
        }

        private void OutputActionItemsAdded(System.Collections.IEnumerable newItems)
        {
            // The postfix and comment follow the same rules as input actions, and with several new
            // actions the last one wins.
            foreach (var newItem in newItems)
            {
                SiAuto.Main.LogObject(Level.Debug, "Added OutputAction", newItem);
                if (string.IsNullOrEmpty(((OutputAction)newItem).UserComment))
                    _headerPostfix = $" - {newItem}";
                else
                {
                    _headerPostfix = $" - {((OutputAction)newItem).UserComment}";
                }
                if (_handlePropertyChangedEvents)
                {
                    var msg = new KeyValuePair<string, dynamic>(XPath, newItem);
                    if (string.IsNullOrEmpty(((OutputAction)newItem).UserComment))
                        UserComment = newItem.ToString();
                    else
                        UserComment = ((OutputAction)newItem).UserComment;
                    ((OutputAction)newItem).UserComment = UserComment;
                    // GpoItem nodes copy the action's settings onto the node and send a clone;
                    // other nodes write to DeviceProperties instead.
                    if (this is GpoItem)
                    {
                        SendChangedGpoSettings((GpoItem)this, (OutputAction)newItem);
                    }
                    else
                    {
                        if (!XPath.EndsWith("auto_mute"))
                        {
                            // Only CO nodes and CIO nodes in output mode get idle_mode, fail_mode
                            // and delay; auto_mute nodes are skipped.
                            if (IsCO || IsCioOutput) //if it is an output gpio
                            {
                                // Set the CIO to an output by indicating the idle state
                                DeviceProperties.idle_mode = ((OutputAction)newItem).IdleState;

                                // set the actions for the CIO
                                DeviceProperties.fail_mode = string.IsNullOrEmpty(((OutputAction)newItem).FailMode) ? null : ((OutputAction)newItem).FailMode;
                                // Each dynamic assignment can go through HandlePropertyChanged and
                                // send its own change message when the handler is attached; an
                                // empty fail mode is stored as null.
                                DeviceProperties.delay = (int)((OutputAction)newItem).GpoDelay.Value;
                            }
                        }
                    }
                    // The pair (XPath, action) is sent with the "newOutputAction" token once the
                    // node has been updated.
                    Messenger.Default.Send(msg, "newOutputAction");
                }
                RaisePropertyChanged(HeaderPropertyName);
            }
        }

        private bool IsCioOutput
        {
            get
            {
                var result = false;
                // A CIO counts as an output only when its bag holds gpio_type and that value is
                // "gpo".
                if (IsCIO && ((IDictionary<string, object>)DeviceProperties).ContainsKey("gpio_type"))
                {
                    result = DeviceProperties.gpio_type == "gpo";
                }

                return result;
            }
        }

        private void SendChangedGpoSettings(GpoItem gpo, OutputAction action)
        {
            // Only values the action actually carries overwrite the node's delay, idle mode and
            // limits, while the fail mode is always overwritten, with "" when none is given.
            if (action.GpoDelay.HasValue)
            {
                gpo.GpoDelay = action.GpoDelay.Value;
            }
            if (!string.IsNullOrEmpty(action.IdleState))
            {
                gpo.IdleMode = action.IdleState;
            }
            gpo.FailMode = action?.FailMode ?? "";
            if (action.LimitHigh.HasValue)
            {
                gpo.LimitHigh = action.LimitHigh;
            }
            if (action.LimitLow.HasValue)
            {
                gpo.LimitLow = action.LimitLow;
            }
            SiAuto.Main.LogObject(Level.Debug, "Saving GPO settings", this as GpoItem);
            // The result of Clone is sent with the "saveGpoSettings" token rather than the node
            // itself.
            var msg = (GpoItem) gpo.Clone();
            Messenger.Default.Send(msg, "saveGpoSettings");
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SiAuto.Main.LogString(Level.Debug, "PropertyChanged", e.PropertyName+" has changed");
            // For example XPath "/domain/config" and property "display" give
            // "/domain/config/display"; a node without an XPath uses "config/" plus the name.
            var path = XPath == null ? "config/" + e.PropertyName : XPath + "/" + e.PropertyName;

            object deviceProperty;
            // A member that is no longer in the bag, as after a removal, produces no message.
            if (!((IDictionary<string, object>)DeviceProperties).TryGetValue(e.PropertyName, out deviceProperty))
            {
                return;
            }

            // Switching a GPIO to "gpi" sends the whole replacement element instead of the single
            // value.
            if (e.PropertyName.Equals("gpio_type") && deviceProperty.ToString().Equals("gpi"))
            {
                string kid;
                if (FindKidString(XPath, out kid))
                {
                    // The kid is taken between the first and last quote, so "kid='gpio1'" yields
                    // "gpio1".
                    var start = kid.IndexOf('\'') + 1;
                    var end = kid.LastIndexOf('\'');
                    var msg = new PropertyChangeMessage(new KeyValuePair<string, dynamic>(XPath + "/", $"<gpio><kid>{kid.Substring(start, end - start)}</kid><gpio_type>gpi</gpio_type><on_action/><off_action/></gpio>"));
                    Messenger.Default.Send(msg, _reportId);
                    ((IDictionary<string, object>)DeviceProperties).Remove("idle_mode");
                    ((IDictionary<string, object>)DeviceProperties).Remove("fail_mode");
                    ((IDictionary<string, object>)DeviceProperties).Remove("delay");
                    // The output-only values are dropped locally so the bag matches the
                    // replacement element.
                    RaisePropertyChanged("DeviceProperties");
                }
            }
            else
            {
                // The handler stays detached until SetPropertyCallback re-attaches it, so the
                // Header and channel updates below do not loop back through this method.
                SetEventHandler(false);

                // A change of the display leaf renames the node and updates the matching directory
                // entries.
                if (Regex.Match(path, @"config/display").Success)
                {
                    Header = deviceProperty.ToString();
                    UpdateDirectoryTable(path, Header);
                }

                var enableChannelMatch = Regex.Match(path, @"/line\[kid='(ch\d)'\]/enable$");
                // On ENA2100AC, enabling or disabling ch1 also sets ch2 and the reverse; for
                // example ".../line[kid='ch1']/enable" becomes ".../line[kid='ch2']/enable".
                if (EndpointDeviceType == "ENA2100AC" && enableChannelMatch.Success)
                {
                    var chanNum = enableChannelMatch.Groups[1].Value;
                    string otherChanXpath;
                    switch (chanNum)
                    {
                        case "ch1":
                            otherChanXpath = Regex.Replace(path, @"/line\[kid='ch\d'\]/enable$", $"/line[kid='ch2']/enable");
                            break;
                        case "ch2":
                            otherChanXpath = Regex.Replace(path, @"/line\[kid='ch\d'\]/enable$", $"/line[kid='ch1']/enable");
                            break;
                        default:
                            // Any other channel number gives an empty path, which
                            // SendChannelEnableData ignores.
                            otherChanXpath = string.Empty;
                            break;
                    }
                    // bool.Parse needs the text "True" or "False" in any case.
                    SendChannelEnableData(otherChanXpath, bool.Parse(deviceProperty.ToString()));
                }

                var msg = new PropertyChangeMessage(new KeyValuePair<string, dynamic>(path, deviceProperty), SetPropertyCallback);

                // Recorded before Send so it is in place if the recipient invokes the callback
                // during Send.
                _changedProperty = e.PropertyName;
                Messenger.Default.Send(msg, _reportId);
            }
        }

        private void SendChannelEnableData(string path, bool enable)
        {
            // The paired channel message carries no callback and is skipped for an empty path.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            var msg = new PropertyChangeMessage(new KeyValuePair<string, dynamic>(path, enable));
            Messenger.Default.Send(msg, _reportId);
        }

        private static bool FindKidString(string path, out string kid)
        {
            kid = string.Empty;
            // Only a single digit is accepted after the letters, so "kid='gpio12'" does not match.
            var m = Regex.Match(path, @"kid=\'g?pi?o?\d\'");
            if (m.Success)
            {
                SiAuto.Main.LogString(Level.Debug, "Kid Match", m.Value);
                kid = m.Value;
                return true;
            }
            return false;
        }

        private void SetPropertyCallback(KeyValuePair<bool, dynamic> result)
        {
            // A false key means the recipient rejected the update.
            if (result.Key == false)
            {
                SiAuto.Main.LogError("Update failed!");
                if (_changedProperty != null)
                {
                    // We are going to assume that the setting was changed in the file and until the file is refreshed that the new value is valid.
                    if (result.Value != null)
                    {
                        // Need this check in case the property was removed. In that case _changedProperty != null but result.Value == null.
                        // Note that the value of DeviceProperties[_changedProperty] is already set at this point.
                        // Simply set the previous value back in the dictionary.
                        ((IDictionary<String, Object>)DeviceProperties)[_changedProperty] = result.Value;
                    }
                    _changedProperty = null;
                }
            }
            else
            {
                // On success the pending name is simply cleared.
                _changedProperty = null;
                SiAuto.Main.LogMessage("Update success!");
            }

            //This is here due to a Toggle issue with the event handle within the PropertyChange for the headball.
            SetEventHandler(true);
        }

        private void UpdateEndpointLines(string displayText)
        {
            // Renames the directory entries of the device's lines; a DeviceType not listed leaves
            // them unchanged.
            switch (DeviceType)
            {
                case "ENA2200":
                case "ENA2400":
                case "ENA2400AC":
                case "ENA2100AC":
                case "ENA2200-AC2":
                case "ENA2400-AC2":
                    SetInputLines(displayText, 2);
                    SetEnaOutputLines(displayText, 2);
                    break;
                case "ESC1":
                    SetInputLines(displayText, 2);
                    SetEscOutputLines(displayText, 2);
                    break;
                case "TKIS-2":
                case "LCM-A":
                case "1670-Analog-Amplifier_TKIS-2":
                case "TKIE-1":
                case "TKIE-2":
                    SetExigoTurbineCompactKitLines(displayText);
                    break;
            }
        }

        /// <summary>
        /// Set the display text for the input lines of the line
        /// </summary>
        /// <param name="displayTextPrefix"></param>
        /// <param name="numberOfLines"></param>
        private void SetInputLines(string displayTextPrefix, int numberOfLines)
        {
            // Input line n uses the endpoint's username with its last digit replaced by n, so
            // "username='1230'" gives "username='1231'" labelled "Hall, ln1" for the prefix
            // "Hall".
            foreach (var num in Enumerable.Range(1, numberOfLines))
            {
                var userNameStr = GetLineUserName(num, XPath);
                var displayText = string.Format("{0}, ln{1}", displayTextPrefix, num);
                SendDisplayTextData(displayText, userNameStr);
            }
        }

        /// <summary>
        /// Sets the display text for the output channels of the line for an ENA model. Also sends the headphone label for use when editing the channel volume
        /// </summary>
        /// <param name="displayTextPrefix">The prefix to use building the display text for each line</param>
        /// <param name="numberOfLines">The number of lines for this product</param>
        private void SetEnaOutputLines(string displayTextPrefix, int numberOfLines)
        {
            foreach (var num in Enumerable.Range(1, numberOfLines))
            {
                // Output channel n uses the last digit n + 2, so channels 1 and 2 map to 3 and 4.
                var userNameStr = GetChannelUserNameString(num, XPath);

                var displayText = $"{displayTextPrefix}, ch{num}";
                var headphoneLabel = $"{displayTextPrefix}, Amplifier output channel {num}";
                SendDisplayTextData(displayText, userNameStr);

                // The digits between the quotes become the Messenger token for the headphone
                // label; for example "username='1233'" sends the label with token "1233".
                var m = Regex.Match(userNameStr, @"'\d+'");
                if (m.Success)
                {
                    var endpointNum = m.Value.Substring(1, m.Value.Length - 2);
                    Messenger.Default.Send<string>(headphoneLabel, endpointNum);
                }
            }
        }

        /// <summary>
        /// Sets the display text for the output channels of the line for an ESC model. Also sends the headphone label for use when editing the channel volume
        /// </summary>
        /// <param name="displayTextPrefix">The prefix to use building the display text for each line</param>
        /// <param name="numberOfLines">The number of lines for this product</param>
        private void SetEscOutputLines(string displayTextPrefix, int numberOfLines)
        {
            foreach (var num in Enumerable.Range(1, numberOfLines))
            {
                var userNameStr = GetChannelUserNameString(num, XPath);

                var displayText = $"{displayTextPrefix}, ch{num}";
                string headphoneLabel;
                // Channel 1 is labelled as the headphone output and channel 2 as the line output;
                // any higher channel keeps its ch label.
                if (num == 1)
                {
                    headphoneLabel = $"{displayTextPrefix}, Headphone output";
                }
                else if (num == 2)
                {
                    headphoneLabel = $"{displayTextPrefix}, Line output";
                }
                else
                {
                    headphoneLabel = $"{displayTextPrefix}, ch{num}";
                }
                SendDisplayTextData(displayText, userNameStr);

                var m = Regex.Match(userNameStr, @"'\d+'");
                if (m.Success)
                {
                    var endpointNum = m.Value.Substring(1, m.Value.Length - 2);
                    Messenger.Default.Send<string>(headphoneLabel, endpointNum);
                }
            }
        }

        private void SetExigoTurbineDuplexLine(string displayTextPrefix)
        {
            const string kid = @"main";

            // The single "main" line uses the username with its last digit replaced by 0.
            var userNameStr = GetLineUserName(0, XPath);
            var displayText = $"{displayTextPrefix}, {kid}";
            SendDisplayTextData(displayText, userNameStr);
        }


        private void SetExigoTurbineCompactKitLines(string displayTextPrefix)
        {
            string kid = @"mic";

            // The mic line uses last digit 1, the amp 3 and ln_out 4, and only amp and ln_out also
            // send a headphone label.
            var userNameStr = GetLineUserName(1, XPath);
            var displayText = $"{displayTextPrefix}, {kid}";
            SendDisplayTextData(displayText, userNameStr);

            kid = @"amp";

            userNameStr = GetLineUserName(3, XPath);
            displayText = $"{displayTextPrefix}, {kid}";
            var headphoneLabel = $"{displayTextPrefix}, Amplifier as independent output"; 
            SendDisplayTextData(displayText, userNameStr);
            var m = Regex.Match(userNameStr, @"'\d+'");
            if (m.Success)
            {
                var endpointNum = m.Value.Substring(1, m.Value.Length - 2);
                Messenger.Default.Send(headphoneLabel, endpointNum);
            }

            kid = @"ln_out";

            userNameStr = GetLineUserName(4, XPath);
            displayText = $"{displayTextPrefix}, {kid}";
            headphoneLabel = $"{displayTextPrefix}, Line output";
            SendDisplayTextData(displayText, userNameStr);
            m = Regex.Match(userNameStr, @"'\d+'");
            if (m.Success)
            {
                var endpointNum = m.Value.Substring(1, m.Value.Length - 2);
                Messenger.Default.Send(headphoneLabel, endpointNum);
            }
        }

        /// <summary>
        /// Updates the directory xpath with the audio program username
        /// </summary>
        /// <param name="program"></param>
        private void UpdateAudioProgramDirectory(PaProgram program)
        {
            // Program number 0, a missing XPath, or an XPath without a username of six or more
            // digits leaves the directory untouched.
            if (program == null || program.ProgramNumber == 0)
            {
                return;
            }

            if (XPath == null)
            {
                return;
            }

            string usernameStr;
            if (!FindUsernameString(XPath, out usernameStr))
            {
                return;
            }

            Match usernameMatch = Regex.Match(usernameStr, @"\d{6,}");
            if (!usernameMatch.Success)
            {
                return;
            }

            var lineId = Regex.Match(XPath, "ln\\d");
            var microphoneId = Regex.Match(XPath, "mic");
            var lineInId = Regex.Match(XPath, "ln_in");
            var usernameParse = Regex.Match(XPath, @"dir\[username='(\d{2}31\d{2})'\]");
            // Audio input lines (lnN, mic, ln_in) are handled here; when several patterns match,
            // the later assignment below wins the line id.
            if (lineId.Success || microphoneId.Success || lineInId.Success)
            {
                var parentNode = RootNodeItem as EndpointItem;
                // A system B endpoint whose input audio is not sent twice shares A's input, and
                // A's entry stands for both.
                if (!(parentNode.AbSyncInputAudio == false && parentNode.AbSystem == "B"))
                {
                    // The directory entry points at the root endpoint's own username, not at this
                    // node's.
                    usernameMatch = Regex.Match(parentNode.GetEndpointUsername(), @"\d{6,}");
                    var usernameEndpoint = string.Empty;
                    if (lineId.Success)
                    {
                        usernameEndpoint = lineId.Value;
                    }
                    if (microphoneId.Success)
                    {
                        usernameEndpoint = microphoneId.Value;
                    }
                    if (lineInId.Success)
                    {
                        usernameEndpoint = lineInId.Value;
                    }
                    // The key is "95", then DirnoIndex, then the program number padded to two
                    // digits, so DirnoIndex 1 and program 7 give "9517".
                    var id = $"domain/config/directory/dir[username='95{program.DirnoIndex}{program.ProgramNumber:00}']/";
                    var xtra = $"<dir><display>{System.Security.SecurityElement.Escape(program.Name)}</display><username>95{program.DirnoIndex}{program.ProgramNumber:00}</username><feature>audio_program</feature><endpoint>{usernameMatch.Value}</endpoint><line_id>{usernameEndpoint}</line_id></dir>";
                    var msg = new PropertyChangeMessage(new KeyValuePair<string, dynamic>(id, xtra));
                    Messenger.Default.Send(msg, ReportId);
                }
                var commentsId = "/comments";
                var parseAbIndex = 0;
                // When the node sits under an endpoint element, the comment goes to that element's
                // comments and its prefix is cut from the stored path.
                var parseAb = Regex.Match(XPath, @"/config_endpoints/endpoints/endpoint\[username='\d{6,}'\]", RegexOptions.IgnoreCase);
                if (parseAb.Success)
                {
                    commentsId = parseAb.Value + commentsId;
                    parseAbIndex = parseAb.Length;
                }
                // The stored path uses double quotes in place of single ones, and the text reads
                // "Multiple Programs..." once more than one program is attached.
                var xtraComment = $"<comment><path>{XPath.Substring(parseAbIndex).Replace('\'', '"')}</path><text>{(AudioPrograms.Count > 1 ? "Multiple Programs..." : System.Security.SecurityElement.Escape(program.Name))}</text></comment>";
                var msgComment = new PropertyChangeMessage(new KeyValuePair<string, dynamic>(commentsId, xtraComment));
                Messenger.Default.Send(msgComment, ReportId);
                var msgAdvProg = new KeyValuePair<string, dynamic>(XPath, program);
                Messenger.Default.Send(msgAdvProg, "updateAudioProgram");
                RaisePropertyChanged(HeaderPropertyName);
                // Returns so that a line node is never also handled as a directory node below.
                return;
            }
            // Directory nodes whose username fits the pattern get an entry whose line id is
            // derived by CommonFunctions.GetAgaKid.
            if (usernameParse.Success)
            {
                var parentNode = RootNodeItem as EndpointItem;
                var audioProgUser = CommonFunctions.GetAgaKid(usernameParse.Groups[1].Value);
                var id = $"domain/config/directory/dir[username='95{program.DirnoIndex}{program.ProgramNumber:00}']/";
                // The endpoint reads "__config#" plus the root's AbSystem, or "A" when the root is
                // not an EndpointItem.
                var xtra = $"<dir><display>{System.Security.SecurityElement.Escape(program.Name)}</display><username>95{program.DirnoIndex}{program.ProgramNumber:00}</username><feature>audio_program</feature><endpoint>__config#{parentNode?.AbSystem??"A"}</endpoint><line_id>{audioProgUser}</line_id></dir>";
                var msgRedirect = new PropertyChangeMessage(new KeyValuePair<string, dynamic>(id, xtra));
                Messenger.Default.Send(msgRedirect, ReportId);
                var msgAdvProg = new KeyValuePair<string, dynamic>(XPath, program);
                Messenger.Default.Send(msgAdvProg, "updateAudioProgram");
                RaisePropertyChanged(HeaderPropertyName);
            }
        }

        /// <summary>
        /// Removes the tag/properties of the Audio Program
        /// </summary>
        /// <param name="program"></param>
        private void DeleteAudioProgramDirectory(PaProgram program)
        {
            // Rewrites the entry with only display, username and feature, dropping the endpoint
            // and line id that UpdateAudioProgramDirectory added.
            if (program.ProgramNumber == 0)
            {
                return;
            }

            if (XPath == null)
            {
                return;
            }

            var id = $"domain/config/directory/dir[username='95{program.DirnoIndex}{program.ProgramNumber:00}']/";
            var xtra = $"<dir><display>{System.Security.SecurityElement.Escape(program.Name)}</display><username>95{program.DirnoIndex}{program.ProgramNumber:00}</username><feature>audio_program</feature></dir>";
            var msg = new PropertyChangeMessage(new KeyValuePair<string, dynamic>(id, xtra));
            Messenger.Default.Send(msg, ReportId);
        }

        /// <summary>
        /// Updates the display text for the directory entry
        /// </summary>
        /// <param name="path"></param>
        /// <param name="displayText"></param>
        private void UpdateDirectoryTable(string path, string displayText)
        {
            string userNameStr;
            // Only paths that carry a username change the directory; the node's own entry is
            // renamed first and then its line entries.
            if (!FindUsernameString(path, out userNameStr))
            {
                return;
            }

            SendDisplayTextData(displayText, userNameStr);

            UpdateEndpointLines(displayText);
        }

        /// <summary>
        /// Sends the directory display path and the display text to update the directory table
        /// </summary>
        /// <param name="displayText">The text to set the display element's value to</param>
        /// <param name="usernameStr">The username attribute's value for the directory element that currently is displaying displayText</param>
        private void SendDisplayTextData(string displayText, string usernameStr)
        {
            // For example "username='1231'" gives
            // "domain/config/directory/dir[username='1231']/display".
            var path = $"domain/config/directory/dir[{usernameStr}]/display";
            var msg = new PropertyChangeMessage(new KeyValuePair<string, dynamic>(path, displayText));

            Messenger.Default.Send(msg, _reportId);
        }

        /// <summary>
        /// Searches the string path for a username xpath and returns it as username if found
        /// </summary>
        /// <param name="path"></param>
        /// <param name="username"></param>
        /// <returns></returns>
        private static bool FindUsernameString(string path, out string username)
        {
            username = string.Empty;
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            // Returns the whole first match, quotes included, such as "username='123456'".
            var m = Regex.Match(path, @"username=\'\d+\'");
            if (m.Success)
            {
                SiAuto.Main.LogString(Level.Debug, "Username Match", m.Value);
                username = m.Value;
                return true;
            }
            return false;
        }

        private static string GetLineUserName(int num, string path)
        {
            var result = CreateUserName(num, path);
            return result;
        }

        private static string GetChannelUserNameString(int num, string path)
        {
            // Offsets the channel by two, so channels follow the two input lines.
            var result = CreateUserName(num + 2, path);
            return result;
        }

        private static string CreateUserName(int num, string path)
        {
            if (FindUsernameString(path, out var usernameStr))
            {
                // Only the last digit and closing quote are cut, so the number n is appended in
                // their place; n of 12 on "username='1230'" gives "username='12312'".
                var pp = usernameStr.Substring(0, usernameStr.Length - 2);
                return pp + num + "'";
            }
            return null;
        }

        private void SetActionComments()
        {
            // Every action on the node, input and output, carries the node's comment.
            if (InputActions.Count > 0)
            {
                foreach (var action in InputActions)
                {
                    action.UserComment = _userComment;
                }
            }
            if (OutputActions.Count > 0)
            {
                foreach (var action in OutputActions)
                {
                    action.UserComment = _userComment;
                }
            }
        }
        #endregion

        #region private methods

        private void SetPropertiesFromXpath()
        {
            // Each flag is computed independently from XPath; only the input paste flag also reads
            // IsEditable.
            SetCanPasteInputAction();
            SetCanPasteOutputAction();
            SetIsDAK();
            SetIsVAD();
            SetIsPTT();
            SetIsDAKAction();
            SetIsVADAction();
            SetIsCI();
            SetIsCO();
            SetIsCIO();
            SetIsCIAction();
            SetIsCallAction();
            SetIsModbusEvent();
            SetIsModbusEventAction();
            SetAudioLineContainer();
            SetIsAutoMute();
        }

        private void SetCanPasteInputAction()
        {
            if (XPath == null || !IsEditable)
            {
                CanPasteInputAction = false;
                return;
            }
            // Matches paths below a key, gpi or gpio element (a trailing slash is required), for
            // example ".../keys/key[kid='p1']/press_action", but not the element itself.
            var displayKeyRegex = new Regex(@"/config/(keys/key|gpis/gpi|gpios/gpio)\[kid='(\w+-\w+|\w+)']/");
            // Directory actions need a username of "98" followed by three digits and an unquoted
            // action kid from 1 to 9.
            var displayDirectoryRegex = new Regex(@"/config/directory/dir\[username='98[0-9][0-9][0-9]'\]/action\[kid=[1-9]\]");
            var displayVADRegex = Regex.Match(XPath, "/voice_activity_detection/action\\[kid=[1-2]\\]$");
            var displayModbusRegex = Regex.Match(XPath, "/event_rules/rule\\[name='modbus\\d+#\\d'\\]/action\\[id='1'\\]/rpc");
            CanPasteInputAction = displayKeyRegex.IsMatch(XPath) || displayDirectoryRegex.IsMatch(XPath) || displayVADRegex.Success || displayModbusRegex.Success;
        }

        private void SetCanPasteOutputAction()
        {
            if (XPath == null)
            {
                CanPasteOutputAction = false;
                return;
            }
            // Matches a gpo or gpio element itself, or any path ending in auto_mute; the kid must
            // be word characters only.
            var displayGposRegex = new Regex(@"/config/(gpos/gpo|gpios/gpio)\[kid='\w+']$|/auto_mute$");
            CanPasteOutputAction = displayGposRegex.IsMatch(XPath);
        }

        private void SetIsDAK()
        {
            if (XPath == null)
            {
                IsDAK = false;
                return;
            }
            // Matches the key element itself with a kid such as "p1" or "e1-p2".
            var displayDAKRegex = new Regex(@"/config/keys/key\[kid='(\w+-\w+|\w+)']$");

            IsDAK = displayDAKRegex.IsMatch(XPath);
        }

        private void SetIsVAD()
        {
            if (XPath == null)
            {
                IsVAD = false;
                return;
            }
            var displayVADRegex = new Regex(@"/voice_activity_detection$");

            IsVAD = displayVADRegex.IsMatch(XPath);
        }

        private void SetIsPTT()
        {
            if (XPath == null)
            {
                IsPTT = false;
                return;
            }
            // Not anchored at the end, so the ptt key's action slots below it also count.
            var displayPTTRegex = new Regex(@"/config/keys/key\[kid='ptt']");
            IsPTT = displayPTTRegex.IsMatch(XPath);
        }

        private void SetIsDAKAction()
        {
            if (XPath == null)
            {
                IsDAKAction = false;
                return;
            }
            // A substring test, so any path containing press_action or release_action counts,
            // wherever it sits.
            if (XPath.Contains("press_action") || XPath.Contains("release_action"))
            {
                IsDAKAction = true;
                return;
            }
            IsDAKAction = false;
        }
        private void SetIsVADAction()
        {
            if (XPath == null)
            {
                IsVADAction = false;
                return;
            }

            if (XPath.Contains("voice_activity_detection/action[kid="))
            {
                IsVADAction = true;
                return;
            }
            IsVADAction = false;
        }

        private void SetIsAutoMute()
        {
            if (XPath == null)
            {
                IsAutoMute = false;
                return;
            }
            IsAutoMute = Regex.Match(XPath, @"/auto_mute$").Success;
        }

        private void SetIsCI()
        {
            if (XPath == null)
            {
                IsCI = false;
                return;
            }
            // The kid must be "gpi" or "e_gpi" followed by digits, at the end of the path.
            var displayGpisRegex = new Regex(@"/config/gpis/gpi\[kid='(?:e_)?gpi(\d+)']$");
            IsCI = displayGpisRegex.IsMatch(XPath);
        }

        private void SetIsCO()
        {
            if (XPath == null)
            {
                IsCO = false;
                return;
            }
            var displayRelayRegex = new Regex(@"/config/gpos/gpo\[kid='gpo(\d+)']$");
            var displayRelayRegex1 = new Regex(@"/config/gpos/gpo\[kid='relay(\d+)']$");
            var displayRelayRegex2 = new Regex(@"/config/gpos/gpo\[kid='e_relay(\d+)']$");
            // Plain gpo, relay and e_relay kids with digits all count as CO nodes.
            IsCO = displayRelayRegex.IsMatch(XPath) || displayRelayRegex1.IsMatch(XPath) || displayRelayRegex2.IsMatch(XPath);
        }

        private void SetIsCIO()
        {
            if (XPath == null)
            {
                IsCIO = false;
                return;
            }

            var displayGpiosRegex = new Regex(@"/config/gpios/gpio\[kid='gpio(\d+)']$");
            IsCIO = displayGpiosRegex.IsMatch(XPath);
        }

        private void SetIsCIAction()
        {
            if (XPath == null)
            {
                IsCIAction = false;
                return;
            }
            // Any path containing on_action or off_action counts, for GPIO as well as gpi nodes.
            if (XPath.Contains("on_action") || XPath.Contains("off_action"))
            {
                IsCIAction = true;
                return;
            }
            IsCIAction = false;
        }

        private void SetIsCallAction()
        {
            if (XPath == null)
            {
                IsCallAction = false;
                return;
            }
            // Needs both the directory prefix and an action kid somewhere in the path.
            if (XPath.Contains("/domain/config/directory/dir") && XPath.Contains("/action[kid="))
            {
                IsCallAction = true;
                return;
            }
            IsCallAction = false;
        }

        private void SetIsModbusEvent()
        {
            if (XPath == null)
            {
                IsModbusEvent = false;
                return;
            }
            var modbusRegex = new Regex(@"/config/event_rules/rule\[name='modbus\d+#\d+'\]$");
            IsModbusEvent = modbusRegex.IsMatch(XPath);
        }

        private void SetIsModbusEventAction()
        {
            if (XPath == null)
            {
                IsModbusEventAction = false;
                return;
            }
            // Needs a modbus rule and an action id somewhere in the path, at any depth.
            if (XPath.Contains("/config/event_rules/rule[name='modbus") && XPath.Contains("/action[id="))
            {
                IsModbusEventAction = true;
                return;
            }
            IsModbusEventAction = false;
        }

        private void SetAudioLineContainer()
        {
            if (XPath == null)
            {
                IsAudioLineContainer = false;
                return;
            }
            // Both the lines list and a line path without a kid predicate count.
            if (XPath.EndsWith("/config/lines") || XPath.EndsWith("/config/lines/line"))
            {
                IsAudioLineContainer = true;
                return;
            }
            IsAudioLineContainer = false;
        }

        private void SortActions()
        {
            if (Items.Count == 0)
            {
                return;
            }
            var firstItem = Items[0];
            // Moves a leading Release or Off action to second place, so [Off Action, On Action]
            // becomes [On Action, Off Action].
            if (firstItem.Header.StartsWith("Release Action") || firstItem.Header.StartsWith("Off Action"))
            {
                Items.RemoveAt(0);
                Items.Insert(1, firstItem);
            }
        }

        private void SortDeviceChildren()
        {
            var sorted = new List<NodeItem>(Items);
            // Headers are compared ordinally, so uppercase letters sort before lowercase.
            sorted.Sort((x, y) => string.Compare(x.Header, y.Header, StringComparison.Ordinal));
            for (var index = 0; index < sorted.Count; index++)
            {
                // Each position is overwritten from the sorted snapshot; for [B, A] index 0
                // becomes A and index 1 becomes B, and positions already holding an equal node
                // raise no events.
                if (Items[index].Equals(sorted[index]))
                {
                    continue;
                }
                Items.RemoveAt(index);
                Items.Insert(index, sorted[index]);
            }
        }

        private void SortExtendedKitAudioLines()
        {
            // The first "Line input" found at index 1 or 2 moves to index 3, so [A, Line input, B,
            // C] becomes [A, B, C, Line input].
            var lineInput = Items[1];
            if (lineInput.Header.StartsWith("Line input"))
            {
                Items.RemoveAt(1);
                Items.Insert(3, lineInput);
            }
            else
            {
                lineInput = Items[2];
                if (lineInput.Header.StartsWith("Line input"))
                {
                    Items.RemoveAt(2);
                    Items.Insert(3, lineInput);
                }
            }
        }

        private void SortKeys()
        {
            var tempCollection = new List<NodeItem>(Items);
            // Clear raises a single Reset before the sorted items are added back one by one.
            Items.Clear();
            tempCollection.Sort(CompareKeys);

            foreach (var item in tempCollection)
            {
                Items.Add(item);
            }
        }

        #endregion

        #region Comparison operators

        private static int CompareKeys(NodeItem x, NodeItem y)
        {
            // Main keys "pN" are ordered by number, so p2 comes before p10, unlike a plain string
            // comparison.
            var mx = Regex.Match(x.Header, @"^p(\d+)$");
            var my = Regex.Match(y.Header, @"^p(\d+)$");
            int retVal;
            if (mx.Success && my.Success)
            {
                var xIndex = int.MaxValue;
                var yIndex = int.MaxValue;
                try
                {
                    xIndex = int.Parse(mx.Groups[1].Value);
                    yIndex = int.Parse(my.Groups[1].Value);

                    retVal = xIndex.CompareTo(yIndex);
                }
                catch (Exception e)
                {
                    // Digit runs too long for an int overflow int.Parse and fall back to comparing
                    // the headers as strings.
                    SiAuto.Main.LogException("CompareKeys", e);

                    retVal = string.Compare(x.Header, y.Header);
                }
                return retVal;
            }

            mx = Regex.Match(x.Header, @"^p(\d+)$");
            my = Regex.Match(y.Header, @"^e(\d)-p(\d+)$");
            if (mx.Success && my.Success)
            {
                // EK keys always come after main keys
                return -1;
            }

            mx = Regex.Match(x.Header, @"^e(\d)-p(\d+)$");
            my = Regex.Match(y.Header, @"^p(\d+)$");
            if (mx.Success && my.Success)
            {
                // EK keys always come after main keys
                return 1;
            }

            mx = Regex.Match(x.Header, @"^e(\d)-p(\d+)$");
            my = Regex.Match(y.Header, @"^e(\d)-p(\d+)$");
            if (mx.Success && my.Success)
            {
                var xEndpoint = -1;
                var xIndex = -1;
                var yEndpoint = -1;
                var yIndex = -1;

                try
                {
                    // Expansion keys "eN-pM" are ordered by N first and then by M, so e1-p3 comes
                    // before e2-p1.
                    xEndpoint = int.Parse(mx.Groups[1].Value);
                    xIndex = int.Parse(mx.Groups[2].Value);
                    yEndpoint = int.Parse(my.Groups[1].Value);
                    yIndex = int.Parse(my.Groups[2].Value);

                    if (xEndpoint < yEndpoint)
                    {
                        return -1;
                    }
                    if (xEndpoint > yEndpoint)
                    {
                        return 1;
                    }

                    return xIndex.CompareTo(yIndex);
                }
                catch (Exception e)
                {
                    SiAuto.Main.LogException("CompareKeys", e);

                    retVal = string.Compare(x.Header, y.Header);
                }
                return retVal;
            }

            mx = Regex.Match(x.Header, @"^p(\d+)$");
            my = Regex.Match(y.Header, @"^ptt$");
            if (mx.Success && my.Success)
            {
                // PTT alway comes after standard keys
                return -1;
            }
            // A ptt key sorts before expansion keys, giving the overall order main keys, ptt,
            // expansion keys.
            mx = Regex.Match(x.Header, @"^ptt$");
            my = Regex.Match(y.Header, @"^e(\d)-p(\d+)$");
            if (mx.Success && my.Success)
            {
                // PTT alway comes after standard keys
                return -1;
            }
            mx = Regex.Match(x.Header, @"^e(\d)-p(\d+)$");
            my = Regex.Match(y.Header, @"^ptt$");
            if (mx.Success && my.Success)
            {
                // PTT alway comes after standard keys
                return 1;
            }
            // Headers that fit none of the patterns are compared with culture-sensitive string
            // comparison.
            return string.Compare(x.Header, y.Header);
        }

        #endregion
    }
}
