/*
 * Backs the dialog that edits one OutputAction of a NodeItem: it loads the action's stored
 * settings into bindable properties, lets the view change them, and on finish writes them back
 * onto the action and attaches it to the node. The private constructor subscribes to messenger
 * replies that build the source, zone, endpoint, system message and amplifier lists, then requests
 * those lists; the public constructor then runs InitVM, which reads those lists to restore the
 * selections. Actions with a filter expression keep their selections in a FilterScript, rebuilt
 * and validated on every selection change once initDone is set, while other actions store zones
 * and sources directly. Collection views get their filters reapplied in property getters, so
 * raising a list property recomputes what it shows. Every single-argument property notification
 * marks PendingChanges, which finishing, cancelling and Cleanup set back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PAConfig.Helpers;
using PAConfig.Properties;
using PAConfigData.Actions;
using PAConfigData.Component;
using PAConfigData.Enums;
using PAConfigData.Providers;
using PAConfigModel.Interfaces;
using PAConfigModel.Models;
using PACommon;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// One instance serves one edit session, tied to one NodeItem and one OutputAction; Cleanup
    /// detaches the messenger and collection subscriptions it made.
    /// </summary>
    public sealed class GpoEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Paired limits for MaxDelay and TickFrequencyDelay: SetDelayGuiValues uses 1200 and 200
        /// for the two fault indication actions and 30 and 5 for every other action, the same pair
        /// the constructor sets first.
        /// </summary>
        const short Delay30 = 30;
        const short Delay1200 = 1200;
        const short TickFrequency5 = 5;
        const short TickFrequency200 = 200;
        /// <summary>
        /// Values of SelectedFilterMode; GetFilterModes offers them and AreAffectedZonesVisible and
        /// AreEndpointsVisible compare against them, so a change here has to keep both sides in
        /// step.
        /// </summary>
        const string FilterModeZones = "Zones";
        const string FilterModeSysMessages = "System Messages";
        const string FilterModeDevices = "Devices";
        /// <summary>
        /// Subscription path value of the Warnings entry; SetPriorityLevelsFilter hides every
        /// priority level while this path is selected.
        /// </summary>
        const string WarningPath = "/domain/state/warnings/warning";
        /// <summary>
        /// Result of the last validation in RefreshFilterScript; CanFinish refuses a filter-based
        /// action while it is false. It starts true, so a script that was never rebuilt does not
        /// block finishing.
        /// </summary>
        bool scriptValid = true;
        readonly ComponentsProvider<PaComponent> _componentsProvider;
        /// <summary>
        /// The node being edited: it supplies fallbacks for idle mode, fail mode, delay and limits,
        /// its XPath chooses labels and auto-mute rules, and OnFinishCmd adds the finished action
        /// to it.
        /// </summary>
        private readonly NodeItem _item;
        /// <summary>
        /// Defaults for the priority range; InitVM overwrites each one that the action stores.
        /// </summary>
        private int _highPriority = 40;
        private int _lowPriority = 60;
        /// <summary>
        /// Starts true to match SetAllZonesCheck, which reports all zones checked while
        /// SelectedZones is empty.
        /// </summary>
        private bool _isAllZonesChecked = true;
        /// <summary>
        /// Source category the action works on, parsed from SetAction.SourceFilter; it selects the
        /// audio source filter and the extra rules in CanFinish.
        /// </summary>
        private PaSource _sourceFilter;
        /// <summary>
        /// False while InitVM restores state; the reset helpers and RefreshFilterScript do nothing
        /// until it is set, so restoring selections neither clears dependent selections nor
        /// rebuilds the script.
        /// </summary>
        private bool initDone;

        /// <summary>
        /// Creates the selection collections and fixed lookup lists, subscribes to the list replies
        /// and only then sends the requests, so a reply sent while a request is handled already
        /// finds its handler.
        /// </summary>
        private GpoEditorViewModel()
        {
            _componentsProvider = ComponentsProvider<PaComponent>.Instance;

            _alarmSources = _componentsProvider.GetAlarmsList();
            SelectedZones = new ObservableCollection<Zone>();
            SelectedSource = new ObservableCollection<AudioSource>();
            SelectedEndpoints = new ObservableCollection<IEndpointEMT>();
            SelectedPriorityLevels = new ObservableCollection<FaultPriorityLevel>();
            SelectedSystemMessages = new ObservableCollection<MsgData>();
            SelectedCallTypes = new ObservableCollection<CallType>();
            _priorityLevelsList = new CollectionViewSource {Source = GetFaultPriorityLevels()};
            _faultStateList = new CollectionViewSource {Source = GetFaultStates()};
            callTypesList = new CollectionViewSource { Source = GetCallTypes() };
            FilterModes = new CollectionViewSource { Source = GetFilterModes() };
            _zapDestinationSources = GetZapDestionations();
            _subscriptionSources = GetSubscriptionPaths();
            // Only these two collection handlers are attached here; the zone, source, endpoint and
            // system message handlers are attached later, after their collections have been
            // filled.
            SelectedPriorityLevels.CollectionChanged += SelectedPriorityLevelsCollectionChanged;
            SelectedCallTypes.CollectionChanged += SelectedCallTypesCollectionChanged;

            // Each reply is marshalled to the UI thread; CheckBeginInvokeOnUI runs it at once when
            // already there and queues it otherwise. InitVM reads the collections these handlers
            // build, so they need to exist before the public constructor reaches it.
            Messenger.Default.Register<ZoneList>(this, "zoneList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () => OnReceiveZoneList(action));
            });
            Messenger.Default.Register<List<AudioSource>>(this,
                MessengerTokens.AudioSourcesWithOutputLines, action =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(
                        () => OnReceiveAudioSourcesList(action));
                });
            Messenger.Default.Register<List<IEndpointEMT>>(this, "allEndpointsSourceList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () => OnReceiveEndpointsList(action));
            });
            Messenger.Default.Register<List<MsgData>>(this, "systemMessageTypesList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () => OnReceiveSystemMessageList(action));
            });
            Messenger.Default.Register<List<AmplifierEndpoint>>(this,
                MessengerTokens.AmplifierList, list =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(
                        () => OnAmplifierListReceived(list));
                });

            // Requests the lists that the handlers registered above receive.
            Messenger.Default.Send(ViewModelMessage.SubscribeAlarmFilters);
            Messenger.Default.Send(ViewModelMessage.GetAudioSourceListWithAudioOutput);
            Messenger.Default.Send(ViewModelMessage.GetAllEndpoints);
            Messenger.Default.Send(ViewModelMessage.GetSystemMessageTypes);
            Messenger.Default.Send(ViewModelMessage.GetAmplifiers);

            // Initial delay limits; SetGpoValues replaces them for the specific action before any
            // delay is assigned.
            maxDelay = Delay30;
            tickFrequencyDelay = TickFrequency5;
        }

        /// <summary>
        /// Binds the session to a node and the dropped action, then restores every editor field
        /// from the action.
        /// </summary>
        public GpoEditorViewModel(NodeItem item, OutputAction droppedAction) : this()
        {
            _item = item;
            // Runs before InitVM because InitVM reads IsABSystem when it picks the stored system
            // destination.
            CheckABsystem();
            SetAction = droppedAction;
            // A null SourceFilter means no source category; a string that names no PaSource member
            // makes Enum.Parse throw here.
            _sourceFilter = SetAction.SourceFilter != null ? (PaSource)Enum.Parse(typeof(PaSource), SetAction.SourceFilter) : PaSource.all;

            InitVM();
        }

        /// <summary>
        /// Unregisters the same tokens the constructor registered and detaches every collection
        /// handler before dropping its collection, so neither the messenger nor the collections
        /// keep calling back into this instance.
        /// </summary>
        public override void Cleanup()
        {
            Messenger.Default.Unregister<ZoneList>(this, "zoneList");
            Messenger.Default.Unregister<List<AudioSource>>(this, MessengerTokens.AudioSourcesWithOutputLines);
            Messenger.Default.Unregister<List<IEndpointEMT>>(this, "allEndpointsSourceList");
            Messenger.Default.Unregister<List<MsgData>>(this, "systemMessageTypesList");
            Messenger.Default.Unregister<List<AmplifierEndpoint>>(this, MessengerTokens.AmplifierList);   
            if (SelectedZones != null)
            {
                SelectedZones.CollectionChanged -= SelectedZonesCollectionChanged;
                SelectedZones = null;
            }

            if (SelectedSource != null)
            {
                SelectedSource.CollectionChanged -= SelectedSourcesCollectionChanged;
                SelectedSource = null;
            }

            if (SelectedEndpoints != null)
            {
                SelectedEndpoints.CollectionChanged -= SelectedEndpointsCollectionChanged;
                SelectedEndpoints = null;
            }

            if (SelectedPriorityLevels != null)
            {
                SelectedPriorityLevels.CollectionChanged -= SelectedPriorityLevelsCollectionChanged;
                SelectedPriorityLevels = null;
            }

            if (SelectedSystemMessages != null)
            {
                SelectedSystemMessages.CollectionChanged -= SelectedSystemMessagesCollectionChanged;
                SelectedSystemMessages = null;
            }

            if (SelectedCallTypes != null)
            {
                SelectedCallTypes.CollectionChanged -= SelectedCallTypesCollectionChanged;
                SelectedCallTypes = null;
            }
            // FilterScript's handler is attached in InitVM only for filter-based actions, so the
            // same condition guards its removal.
            if (SetAction.FilterExpression != null && FilterScript != null)
            {
                FilterScript.PropertyChanged -= FilterScript_PropertyChanged;
                FilterScript = null;
            }
            Source = null;
            Destinations = null;
            AudioSources = null;
            IdleModes = null;
            CallStates = null;
            base.Cleanup();

            // Close window for pending changes
            PendingChanges = false;
        }

        /// <summary>
        /// Every notification through this overload marks the editor as changed, including those
        /// raised while InitVM loads values; that is why InitVM sets PendingChanges explicitly at
        /// its end.
        /// </summary>
        public override void RaisePropertyChanged(string propertyName = null)
        {
            PendingChanges = true;
            base.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Calls the base single-argument method directly, bypassing the override above;
        /// PendingChanges uses this overload so reporting its own change does not set it back to
        /// true. The old and new values and the broadcast flag are not passed on.
        /// </summary>
        public override void RaisePropertyChanged<T>(string propertyName, T oldValue, T newValue, bool broadcast)
        {
            base.RaisePropertyChanged(propertyName);
        }

        #region Properties
        /// <summary>
        /// Set by the caller; CanCancel lets an item that was not dropped cancel at any time.
        /// </summary>
        public bool ItemNotDropped { get; set; }
        public OutputAction SetAction { get; set; }
        List<GpoIdleState> _idleModes;
        public List<GpoIdleState> IdleModes
        {
            get { return _idleModes; }
            set
            {
                _idleModes = value;
            }
        }

        public List<GpoIdleState> _failModes;
        public List<GpoIdleState> FailModes
        {
            get { return _failModes; }
            set
            {
                _failModes = value;
            }
        }

        List<GpoCallState> _callStates;
        public List<GpoCallState> CallStates
        {
            get { return _callStates; }
            set
            {
                _callStates = value;
            }
        }

        string _actionName;

        public string ActionName
        {
            get { return _actionName; }
            set
            {
                _actionName = value;
            }
        }

        List<string> _alarmSources;
        public List<string> AlarmSources
        {
            get { return _alarmSources; }
            set
            {
                _alarmSources = value;
            }
        }

        /// <summary>
        /// True only in the Zones filter mode; SelectedFilterMode raises this property whenever the
        /// mode changes.
        /// </summary>
        public bool AreAffectedZonesVisible
        {
            get { return FilterModeZones.Equals(SelectedFilterMode); }
        }

        CollectionViewSource _destinations;
        public CollectionViewSource Destinations
        {
            get { return _destinations; }
            set
            {
                _destinations = value;
            }
        }

        CollectionViewSource _audioSources;
        public CollectionViewSource AudioSources
        {
            // Each read reapplies the source filter for the current action and system choice,
            // which is why SelectedZapDestination raises AudioSources to refresh the view.
            get
            {
                SetAudioSourceFilters();
                return _audioSources;
            }
            set
            {
                _audioSources = value;
            }
        }

        public ObservableCollection<Zone> SelectedZones { get; set; }
        
        Zone _selectedDestination;
        public Zone SelectedDestination
        {
            get { return _selectedDestination; }
            set
            {
                _selectedDestination = value;
                RaisePropertyChanged("SelectedDestination");
            }
        }

        public ObservableCollection<AudioSource> SelectedSource { get; set; }

        AudioSource _source;
        public AudioSource Source
        {
            get { return _source; }
            set
            {
                _source = value;
                RaisePropertyChanged("Source");
            }
        }

        string _selectedIdleMode;
        public string SelectedIdleMode
        {
            get { return _selectedIdleMode; }
            set
            {
                // Equal values are skipped, so assigning the same mode again raises no
                // notification and does not mark pending changes.
                if (_selectedIdleMode == value)
                    return;
                _selectedIdleMode = value;
                RaisePropertyChanged("SelectedIdleMode");
            }
        }

        string _selectedFailMode;

        public string SelectedFailMode
        {
            get { return _selectedFailMode; }
            set
            {
                if (_selectedFailMode == value)
                    return;
                _selectedFailMode = value;
                RaisePropertyChanged("SelectedFailMode");
            }
        }

        string _selectedCallState;
        public string SelectedCallState
        {
            get { return _selectedCallState; }
            set
            {
                if (_selectedCallState == value)
                    return;
                _selectedCallState = value;
                RaisePropertyChanged("SelectedCallState");
            }
        }

        public int HighPriority
        {
            get { return _highPriority; }
            set
            {
                _highPriority = value;
                RaisePropertyChanged("HighPriority");
            }
        }

        public int LowPriority
        {
            get { return _lowPriority; }
            set
            {
                _lowPriority = value;
                RaisePropertyChanged("LowPriority");
            }
        }

        public bool IsAllZonesChecked
        {
            get { return _isAllZonesChecked; }
            set
            {
                _isAllZonesChecked = value;
                RaisePropertyChanged("IsAllZonesChecked");
            }
        }

        bool _isAllSourcesChecked;
        public bool IsAllSourcesChecked
        {
            get { return _isAllSourcesChecked; }
            set
            {
                _isAllSourcesChecked = value;
                RaisePropertyChanged("IsAllSourcesChecked");
            }
        }

        bool isAllFaultLevelsChecked = true;
        public bool IsAllFaultLevelsChecked
        {
            get { return isAllFaultLevelsChecked; }
            set
            {
                isAllFaultLevelsChecked = value;
                RaisePropertyChanged("IsAllFaultLevelsChecked");
            }
        }

        string _userComment;
        public string UserComment
        {
            get { return _userComment; }
            set
            {
                _userComment = value;
                RaisePropertyChanged("UserComment");
            }
        }

        bool? _stateAlarmTone;
        public bool? StateAlarmTone
        {
            get { return _stateAlarmTone; }
            set
            {
                _stateAlarmTone = value;
                RaisePropertyChanged("StateAlarmTone");
            }
        }

        /// <summary>
        /// Loaded from SetAction in InitVM and never set elsewhere, so SourceTooltip and
        /// IsSourceAllVisible follow that loaded value.
        /// </summary>
        public bool SingleSource
        {
            get { return _singleSource; }
        }

        public string SourceTooltip
        {
            get { return SingleSource ? Strings.GpoView_SingleSourceSelectorTooltip : Strings.GpoView_SourceSelectorTooltip; }
        }

        public bool SingleZone { get { return _singleZone; } }
        public string DestinationTooltip
        {
            get { return SingleZone ? Strings.GpoView_SingleZoneSelectorTooltip : Strings.GpoView_ZoneSelectorTooltip; }
        }

        public string RootHeader
        {
            // Header shown for the dialog, built as the node's root header, a slash, and the
            // node's own header.
            get { return _item.RootHeader+"/"+_item.Header; }
        }

        bool _pendingChanges;
        public bool PendingChanges
        {
            get { return _pendingChanges; }
            set
            {
                // Equal values are ignored; a real change is reported through the four-argument
                // overload so it does not re-mark pending changes.
                if (_pendingChanges == value)
                    return;
                bool oldValue = _pendingChanges;
                _pendingChanges = value;
                RaisePropertyChanged("PendingChanges", oldValue, _pendingChanges, false);
            }
        }

        double? _repulseDuration;
        public double? RepulseDuration
        {
            get { return _repulseDuration; }
            set
            {
                _repulseDuration = value;
                RaisePropertyChanged("RepulseDuration");
            }
        }

        List<ZapDestination> _zapDestinationSources;
        public List<ZapDestination> ZapDestinationSources
        {
            get { return _zapDestinationSources; }
            set
            {
                _zapDestinationSources = value;
            }
        }
        ZapDestination _selectedZapDestination;
        public ZapDestination SelectedZapDestination
        {
            get { return _selectedZapDestination; }
            set
            {
                // Changing the system choice raises Endpoints and AudioSources so their getters
                // reapply the system-specific filters.
                _selectedZapDestination = value;
                RaisePropertyChanged("SelectedZapDestination");
                RaisePropertyChanged("Endpoints");
                RaisePropertyChanged("AudioSources");
            }
        }

        bool _singleSource;
        bool _singleZone;

        public List<SubscriptionPath> _subscriptionSources;
        public List<SubscriptionPath> SubscriptionSources
        {
            get { return _subscriptionSources; }
            set
            {
                _subscriptionSources = value;
            }
        }

        SubscriptionPath _subscriptionPath;
        public SubscriptionPath SubscriptionPath
        {
            get { return _subscriptionPath; }
            set
            {
                _subscriptionPath = value;
                // For every action except Fault Indication Advanced, switching path discards
                // level, message and state choices made for the old path; the resets only act
                // after initDone, so restoring the path in InitVM keeps loaded selections. Raising
                // the two list properties makes their getters reapply filters for the new path.
                if (!SetAction.Name.Equals("Fault Indication Advanced"))
                {
                    ResetSelectedPriorityLevels();
                    ResetSelectedSystemMessages();
                    ResetFaultState();
                    RaisePropertyChanged("PriorityLevelsList");
                    RaisePropertyChanged("SystemMessageList");
                }
                RaisePropertyChanged("SubscriptionPath");
            }
        }

        public bool AreEndpointsVisible
        {
            get { return FilterModeDevices.Equals(SelectedFilterMode); }
        }

        CollectionViewSource _endpoints;
        public CollectionViewSource Endpoints
        {
            // Each read reapplies the system filter; with no system selected the last filter set
            // stays in place.
            get
            {
                SetEndpointsFilter();
                return _endpoints;
            }
            set
            {
                _endpoints = value;
                RaisePropertyChanged("Endpoints");
            }
        }

        public ObservableCollection<IEndpointEMT> SelectedEndpoints { get; set; }

        CollectionViewSource _priorityLevelsList;
        public CollectionViewSource PriorityLevelsList
        {
            // Each read reapplies the level filter, which hides every level while the Warnings
            // path is selected.
            get
            {
                SetPriorityLevelsFilter();
                return _priorityLevelsList;
            }
            set
            {
                _priorityLevelsList = value;
            }
        }

        public ObservableCollection<FaultPriorityLevel> SelectedPriorityLevels { get; set; }

        CollectionViewSource _faultStateList;
        public CollectionViewSource FaultStateList
        {
            get { return _faultStateList; }
            set
            {
                _faultStateList = value;
            }
        }

        FaultState _selectedFaultState;
        public FaultState SelectedFaultState
        {
            get { return _selectedFaultState; }
            set
            {
                _selectedFaultState = value;
                // The new state goes into the filter script before the change is raised.
                RefreshFilterScript();
                RaisePropertyChanged("SelectedFaultState");
            }
        }

        CollectionViewSource _systemMessageList;
        public CollectionViewSource SystemMessageList
        {
            // Each read recomputes the message filter from the subscription path and the selected
            // levels.
            get
            {
                SetSystemMessagesFilter();
                return _systemMessageList;
            }
            set { _systemMessageList = value; }
        }

        public ObservableCollection<MsgData> SelectedSystemMessages { get; set; }

        CollectionViewSource filterModes;
        public CollectionViewSource FilterModes
        {
            get { return filterModes; }
            set
            {
                filterModes = value;
            }
        }

        string selectedFilterMode;
        public string SelectedFilterMode
        {
            get
            {
                return selectedFilterMode;
            }
            set
            {
                // Order matters: the script is rebuilt, visibility properties are raised, then
                // ResetFilterModes clears endpoint, source and zone selections so choices from the
                // previous mode do not stay in the script. During InitVM initDone is false, so the
                // selections restored before SetFilterMode survive.
                selectedFilterMode = value;
                RefreshFilterScript();
                RaisePropertyChanged("SelectedFilterMode");
                RaisePropertyChanged("AreEndpointsVisible");
                RaisePropertyChanged("AreAffectedZonesVisible");
                ResetFilterModes();
            }
        }

        FilterScript _filterScript;

        public FilterScript FilterScript
        {
            get
            {
                return _filterScript;
            }
            set
            {
                _filterScript = value;
                RaisePropertyChanged("FilterScript");
            }
        }

        private uint gpoDelay;
        public uint GpoDelay
        {
            get
            {
                return gpoDelay;
            }
            set
            {
                // Values above MaxDelay are clamped: with MaxDelay 30, setting 45 stores 30, while
                // a fault indication action with MaxDelay 1200 keeps 45.
                if(value > MaxDelay)
                    gpoDelay = (uint)MaxDelay;
                else
                    gpoDelay = value;

                RaisePropertyChanged("GpoDelay");
            }
        }

        int maxDelay;
        public int MaxDelay
        {
            get { return maxDelay; }
            set
            {
                maxDelay = value; 
                RaisePropertyChanged("MaxDelay");
            }
        }

        int tickFrequencyDelay;
        public int TickFrequencyDelay
        {
            get { return tickFrequencyDelay; }
            set
            {
                tickFrequencyDelay = value;
                RaisePropertyChanged("TickFrequencyDelay");
            }
        }

        private double? limitHigh;
        public double? LimitHigh
        {
            get
            {
                return limitHigh;
            }
            set
            {
                // The value is rounded to two decimals before comparing, so setting 3.141 and then
                // 3.142 stores 3.14 once and the second assignment raises nothing; null is
                // compared as it is. LimitLow below works the same way.
                if(value.HasValue)
                {
                    if (Math.Round(value.Value,2) == limitHigh)
                        return;

                    limitHigh = Math.Round(value.Value, 2);
                }
                else
                {
                    if (value == limitHigh)
                        return;

                    limitHigh = value;
                }

                RaisePropertyChanged("LimitHigh");
            }
        }

        private double? limitLow;
        public double? LimitLow
        {
            get
            {
                return limitLow;
            }
            set
            {
                if (value.HasValue)
                {
                    if (Math.Round(value.Value, 2) == limitLow)
                        return;
                    
                    limitLow = Math.Round(value.Value, 2);
                }
                else
                {
                    if (value == limitLow)
                        return;
                    
                    limitLow = value;
                }

                RaisePropertyChanged("LimitLow");
            }
        }

        public bool IsStateAlarmToneVisible
        {
            // Hidden when the action has no alarm tone setting, for Volume Override, and for Audio
            // Activity on an auto-mute item.
            get
            {
                if (SetAction.StateAlarmTone == null)
                    return false;

                if (SetAction.Name.Equals("Volume Override"))
                    return false;

                if (SetAction.Name.Equals("Audio Activity") && ItemIsAutoMute())
                    return false;

                return true;
            }
        }

        public bool IsSourceVisible
        {
            get
            {
                // Hidden for filter-based actions, whose sources are kept in the filter script,
                // and for Volume Override and Backup Takeover.
                if(SetAction.FilterExpression != null || SetAction.Name.Equals("Volume Override") || SetAction.Name.Equals("Backup Takeover"))
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsZoneVisible
        {
            get
            {
                // Hidden for filter-based actions, whose zones are kept in the filter script, and
                // for Backup Takeover.
                if(SetAction.FilterExpression != null || SetAction.Name.Equals("Backup Takeover"))
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsDelayAlwaysZero
        {
            // Actions whose delay SetOutputActionProperties always writes as 0: Volume Override,
            // any name starting with Follow, and Local Mute or Audio Activity on an auto-mute
            // item.
            get
            {
                if(SetAction.Name.Equals("Volume Override"))
                {
                    return true;
                }
                if (SetAction.Name.StartsWith("Follow"))
                {
                    return true;
                }
                if (SetAction.Name.Equals("Local Mute") || SetAction.Name.Equals("Audio Activity"))
                {
                    if(ItemIsAutoMute())
                        return true;
                }
                return false;
            }
        }

        public bool IsDelayHiddenInMain
        {
            get
            {
                // With IsDelayVisibleInAdvanced this moves the delay for Local Mute: on an item
                // that is not auto-mute it is hidden here and shown in the advanced section, while
                // an auto-mute Local Mute shows it in neither.
                return IsDelayAlwaysZero || SetAction.Name.Equals("Local Mute");
            }
        }

        public bool IsDelayVisibleInAdvanced
        {
            get
            {
                return !IsDelayAlwaysZero && SetAction.Name.Equals("Local Mute");
            }
        }

        public bool IsIdleStateVisible
        {
            get
            {
                // Auto-mute items have no idle state; this also hides the advanced section through
                // IsAdvancedVisible.
                return !ItemIsAutoMute();
            }
        }

        public bool IsSourceAllVisible
        {
            get
            {
                return IsSourceVisible && !SingleSource;
            }
        }

        public bool IsZoneAllVisible
        {
            get
            {
                // Same conditions as IsZoneVisible plus single-zone actions, which pick one zone
                // instead of a set, so the All box makes no sense there.
                return SetAction.FilterExpression == null && !SingleZone && !SetAction.Name.Equals("Backup Takeover");
            }
        }

        /// <summary>
        /// Advanced options visible for GPO Items with IdleState
        /// </summary>
        public bool IsAdvancedVisible
        {
            get
            {
                return IsIdleStateVisible;
            }
        }

        public bool IsABSystem { get; private set; }

        public bool ShowZapDestination
        {
            get
            {
                // Shown only when the root endpoint has an AbSystem value and the action carries a
                // ZapDestination.
                return IsABSystem && SetAction.ZapDestination != null;
            }
        }
        public bool ShowPriorityRange
        {
            get
            {
                // Volume Override uses one priority, written into LowPriority, instead of a range;
                // see SetOutputActionProperties.
                return SetAction.UsePriority && !SetAction.Name.Equals("Volume Override");
            }
        }

        public bool ShowPriority
        {
            get
            {
                return SetAction.UsePriority && SetAction.Name.Equals("Volume Override");
            }
        }

        CollectionViewSource callTypesList;
        public CollectionViewSource CallTypesList
        {
            get
            {
                // The filter is set once, on the first read: for every action except Audio
                // Activity it is allFilter, which rejects every item and leaves the view empty,
                // while Audio Activity keeps every call type visible.
                if(callTypesList.View.Filter == null && !SetAction.Name.Equals("Audio Activity"))
                                    callTypesList.View.Filter = allFilter;
                return callTypesList;
            }
            set { callTypesList = value; }
        }

        public ObservableCollection<CallType> SelectedCallTypes { get; set; }

        bool isAllCallTypesChecked = true;
        public bool IsAllCallTypesChecked
        {
            get { return isAllCallTypesChecked; }
            set
            {
                isAllCallTypesChecked = value;
                RaisePropertyChanged("IsAllCallTypesChecked");
            }
        }

        public bool IsCallStateVisible
        {
            get
            {
                // Backup Takeover never shows a call state, even when the action has one.
                return SetAction.CallState != null && !SetAction.Name.Equals("Backup Takeover");
            }
        }

        public bool IsEditable
        {
            get { return _item.IsEditable; }
        }

        CollectionViewSource amplifierList;
        public CollectionViewSource AmplifierList
        {
            get
            {
                // Each read reapplies the amplifier filter from the root endpoint's system and
                // model.
                SetAmplifierFilter();
                return amplifierList;
            }
            set
            {
                amplifierList = value;
            }
        }

        AmplifierEndpoint selectedAmplifier;
        public AmplifierEndpoint SelectedAmplifier
        {
            get { return selectedAmplifier; }
            set
            {
                selectedAmplifier = value;
                RaisePropertyChanged("SelectedAmplifier");
            }
        }

        public bool IsFilterParamsVisible
        {
            // Extra filter parameters are shown only for the filter-based form of Fault
            // Indication.
            get { return SetAction.FilterExpression != null && SetAction.Name.Equals("Fault Indication"); }
        }

        #endregion
        #region Commands
        private RelayCommand<UserControl> _finishCommand;
        public RelayCommand<UserControl> FinishCommand
        {
            get
            {
                // Finish and Cancel receive the view's UserControl so they can close the RadWindow
                // hosting it; commands are created on first read and reused.
                return _finishCommand ?? (_finishCommand = new RelayCommand<UserControl>(OnFinishCmd, CanFinish));
            }
        }
        private RelayCommand<UserControl> _cancelCommand;
        public RelayCommand<UserControl> CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand<UserControl>(OnCancelCmd, CanCancel)); }
        }
        private RelayCommand<bool> _allZonesCommand;
        public RelayCommand<bool> AllZonesCommand
        {
            // The All commands only clear the explicit selection; the collection handlers then
            // recompute the matching All box.
            get { return _allZonesCommand ?? (_allZonesCommand = new RelayCommand<bool>(OnAllZonesChangedCmd)); }
        }
        private RelayCommand<bool> _allSourcesCommand;
        public RelayCommand<bool> AllSourcesCommand
        {
            get { return _allSourcesCommand ?? (_allSourcesCommand = new RelayCommand<bool>(OnAllSourcesChangedCmd)); }
        }
        private RelayCommand<bool> allFaultLevelsCommand;
        public RelayCommand<bool> AllFaultLevelsCommand
        {
            get { return allFaultLevelsCommand ?? (allFaultLevelsCommand = new RelayCommand<bool>(OnAllFaultLevelsChangedCmd)); }
        }
        private RelayCommand<bool> allCallTypesCommand;
        public RelayCommand<bool> AllCallTypesCommand
        {
            get { return allCallTypesCommand ?? (allCallTypesCommand = new RelayCommand<bool>(OnAllCallTypesChangedCmd)); }
        }

        RelayCommand _copyCommand;

        public RelayCommand CopyCommand
        {
            get
            {
                // Copying is enabled only while the action itself allows it.
                return _copyCommand ?? (_copyCommand = new RelayCommand(ExecuteCopyCommand, CanExecuteCopyCommand));
            }
        }
        #endregion Commands
        #region Private/Helper methods

        /// <summary>
        /// Restores the editor from SetAction; it runs from the constructor and again from
        /// OnCancelCmd, both times with initDone false, so setters fill properties without clearing
        /// dependent selections or rebuilding the filter script.
        /// </summary>
        private void InitVM()
        {
            if (SetAction.FilterExpression != null)
            {
                SetPropertiesFromFilter();
                // The script's property changes are forwarded as this view model's own, which also
                // marks pending changes.
                FilterScript.PropertyChanged += FilterScript_PropertyChanged;
            }
            else
            {
                // Non-filter actions restore sources, zones and the amplifier directly by user
                // name.
                SourceSelectionFromAction();
                ZoneSelectionFromAction();
                AmplifierSelection();
            }

            _idleModes = GetIdleModes();
            _failModes = GetFailModes();
            _callStates = GetCallStates();

            if (SetAction.LowPriority != null)
                LowPriority = SetAction.LowPriority.Value;
            if (SetAction.HighPriority != null)
                HighPriority = SetAction.HighPriority.Value;


            SetGpoValues();
            
            // A null call state becomes the empty string, which is the value of the All entry in
            // GetCallStates.
            if(SetAction.CallState != null)
            {
                SelectedCallState = SetAction.CallState;
            }
            else
            {
                SelectedCallState = string.Empty;
            }

            StateAlarmTone = SetAction.StateAlarmTone;

            // For single-source actions the first source, in list order, whose UserName appears in
            // SetAction.Sources becomes Source; the single-zone case below works the same way on
            // the zone list.
            _singleSource = SetAction.SingleSource ?? false;
            if (_singleSource)
                foreach (AudioSource value in _audioSources.Source as ICollection<AudioSource>)
                {
                    if (SetAction.Sources.Contains(value.UserName))
                    {
                        Source = value;
                        break;
                    }
                }
            _singleZone = SetAction.SingleZone ?? false;
            if (_singleZone)
                foreach (Zone z in _destinations.Source as ICollection<Zone>)
                {
                    if (SetAction.Zones.Contains(z.UserName))
                    {
                        SelectedDestination = z;
                        break;
                    }
                }

            RepulseDuration = SetAction.RepulseDuration;

            // On a system without AbSystem the stored type is ignored and System A is chosen, so a
            // stored system_A_and_B still selects the System A entry there. Entries are matched by
            // their ZapServerType name.
            if (!string.IsNullOrEmpty(SetAction.ZapDestination))
            {
                var type = SetAction.ZapDestination;
                if (!IsABSystem)
                    type = "system_A";
                foreach (ZapDestination z in _zapDestinationSources)
                {
                    if (z.Type.ToString().Equals(type))
                    {
                        SelectedZapDestination = z;
                        break;
                    }
                }
            }
            else
                SelectedZapDestination = null;

            // Assigning SubscriptionPath runs its setter, whose resets are skipped here because
            // initDone is still false.
            if (!string.IsNullOrEmpty(SetAction.SubscriptionPath))
            {
                foreach (SubscriptionPath s in _subscriptionSources)
                {
                    if (s.Value.Equals(SetAction.SubscriptionPath))
                    {
                        SubscriptionPath = s;
                        break;
                    }
                }
            }

            // Call types are matched by the enum name stored in SetAction.CallTypes; with no
            // stored names the selection stays empty.
            SelectedCallTypes.Clear();

            if (SetAction.CallTypes != null && SetAction.CallTypes.Count > 0)
            {
                foreach (CallType callType in callTypesList.Source as List<CallType>)
                {
                    if(SetAction.CallTypes.Contains(callType.Type.ToString()))
                    {
                        SelectedCallTypes.Add(callType);
                    }
                }
            }

            // The action's own comment wins; an empty one falls back to the node's comment.
            UserComment = string.IsNullOrEmpty(SetAction.UserComment) ? _item.UserComment : SetAction.UserComment;

            if (string.IsNullOrEmpty(SetAction.Description))
                SetAction.SetDescription();

            // Loading raised many notifications that set PendingChanges; an existing action starts
            // clean, while a new action counts as pending exactly when it could already be
            // finished.
            if (SetAction.AlreadyExists)
                PendingChanges = false;
            else PendingChanges = CanFinish(null);
            initDone = true;
        }

        /// <summary>
        /// Forwards each script notification under the same property name so bindings to those
        /// names refresh.
        /// </summary>
        private void FilterScript_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Restores the zone selection by UserName, attaches the handler only afterwards so the
        /// restore does not trigger it, and then sets the All box, which is checked when no zone
        /// matched.
        /// </summary>
        private void ZoneSelectionFromAction()
        {
            SelectedZones.Clear();
            if (SetAction.Zones != null && SetAction.Zones.Count > 0)
            {
                foreach (var value in _destinations.Source as ICollection<Zone>)
                {
                    if (SetAction.Zones.Contains(value.UserName))
                    {
                        SelectedZones.Add(value);
                    }
                }
            }
            SelectedZones.CollectionChanged += SelectedZonesCollectionChanged;
            SetAllZonesCheck();
        }

        private void AmplifierSelection()
        {
            // Selects the amplifier whose Username equals the action's Username; without a match
            // SelectedAmplifier keeps its current value.
            foreach (AmplifierEndpoint amp in amplifierList.Source as ICollection<AmplifierEndpoint>)
            {
                if(amp.Username.Equals(SetAction.Username))
                {
                    SelectedAmplifier = amp;
                    break;
                }
            }
        }

        /// <summary>
        /// Restores the source selection by UserName, attaches the handler only afterwards, then
        /// sets the All box through SetAllSourcesCheck.
        /// </summary>
        private void SourceSelectionFromAction()
        {
            SelectedSource.Clear();
            if (SetAction.Sources.Count > 0)
            {
                SelectedSource.Clear();
                foreach (var value in _audioSources.Source as List<AudioSource>)
                {
                    if (SetAction.Sources.Contains(value.UserName))
                    {
                        SelectedSource.Add(value);
                    }
                }
            }
            SelectedSource.CollectionChanged += SelectedSourcesCollectionChanged;
            SetAllSourcesCheck();
        }

        /// <summary>
        /// Fills idle mode, fail mode, delay and limits, each preferring the action's stored value
        /// and then falling back to the node. Idle mode tries the device properties, then a
        /// GpoItem's IdleMode, then normal_open; fail mode tries a GpoItem before the device
        /// properties and ends with an empty string.
        /// </summary>
        private void SetGpoValues()
        {
            if (!string.IsNullOrEmpty(SetAction.IdleState))
            {
                SelectedIdleMode = SetAction.IdleState;
            }
            else
            {
                // DeviceProperties is read as a dynamic object; the dictionary cast only tests
                // whether the key exists before the dynamic member read.
                if (((IDictionary<string, object>)_item.DeviceProperties).ContainsKey("idle_mode"))
                {
                    SelectedIdleMode = _item.DeviceProperties.idle_mode;
                }
                else
                {
                    if (_item is GpoItem)
                    {
                        SelectedIdleMode = (_item as GpoItem).IdleMode;
                    }
                    else
                    {
                        SelectedIdleMode = "normal_open";
                    }    
                }
            }

            if (!string.IsNullOrEmpty(SetAction.FailMode))
            {
                SelectedFailMode = SetAction.FailMode;
            }
            else
            {
                if (_item is GpoItem)
                {
                    SelectedFailMode = (_item as GpoItem).FailMode;
                }
                else
                {
                    if (((IDictionary<string, object>)_item.DeviceProperties).ContainsKey("fail_mode"))
                    {
                        SelectedFailMode = _item.DeviceProperties.fail_mode;
                    }
                    else
                    {
                        SelectedFailMode = "";
                    }

                }
            }

            // Limits are set before the delay is assigned so the GpoDelay clamp uses this action's
            // range: a stored 600 survives for a fault indication action but becomes 30 for the
            // others.
            SetDelayGuiValues();
            if (SetAction.GpoDelay != null)
            {
                GpoDelay = SetAction.GpoDelay.Value;
            }
            else
            {
                if (_item is GpoItem)
                {
                    GpoDelay = (_item as GpoItem).GpoDelay;
                }
                else
                {
                    if (((IDictionary<string, object>)_item.DeviceProperties).ContainsKey("delay"))
                    {
                        // The stored delay is not necessarily a uint: a direct cast is tried
                        // first, then parsing it as text, so a string "15" gives 15, and anything
                        // that fails both becomes 0.
                        try
                        {
                            GpoDelay = (uint)_item.DeviceProperties.delay;
                        }
                        catch (Exception)
                        {
                            try
                            {
                                GpoDelay = uint.Parse(_item.DeviceProperties.delay);
                            }
                            catch (Exception)
                            {
                                GpoDelay = 0;
                            }
                        }
                    }
                    else
                    {
                        GpoDelay = 0;
                    }
                }
            }

            // Limits have no device-property fallback; for a node that is not a GpoItem and an
            // action without limits they keep their current values.
            if (SetAction.LimitHigh != null)
            {
                LimitHigh = (double?)SetAction.LimitHigh.Value;
            }
            else
            {
                if (_item is GpoItem)
                {
                    LimitHigh = (_item as GpoItem).LimitHigh;
                }
            }

            if (SetAction.LimitLow != null)
            {
                LimitLow = (double?)SetAction.LimitLow.Value;
            }
            else
            {
                if (_item is GpoItem)
                {
                    LimitLow = (_item as GpoItem).LimitLow;
                }
            }
        }
        /// <summary>
        /// GUIs can display items with different limits
        /// </summary>
        private void SetDelayGuiValues()
        {
            // Both fault indication actions get the wider range with the coarser step; every other
            // action gets 30 and 5.
            if (SetAction.Name.Equals("Fault Indication")
                || SetAction.Name.Equals("Fault Indication Advanced"))
            {
                MaxDelay = Delay1200;
                TickFrequencyDelay = TickFrequency200;
            }
            else
            {
                MaxDelay = Delay30;
                TickFrequencyDelay = TickFrequency5;
            }
        }
        /// <summary>
        /// Parses the stored expression and maps each list it holds back to selection objects by
        /// name; FilterZonesAndLines is matched against both zones and sources because
        /// SetFilterScriptParameters writes both into that one list.
        /// </summary>
        private void SetPropertiesFromFilter()
        {
            FilterScript = new FilterScript(SetAction.FilterExpression);
            SelectedEndpoints.Clear();
            if (FilterScript.FilterEndpoints != null && FilterScript.FilterEndpoints.Count > 0)
            {
                foreach (var value in _endpoints.Source as List<IEndpointEMT>)
                {
                    if (FilterScript.FilterEndpoints.Contains(value.Username))
                    {
                        SelectedEndpoints.Add(value);
                    }
                }
            }

            SelectedZones.Clear();
            // The All zones box stays checked unless at least one zone matches.
            IsAllZonesChecked = true;
            SelectedSource.Clear();
            if (FilterScript.FilterZonesAndLines != null && FilterScript.FilterZonesAndLines.Count > 0)
            {
                foreach (Zone zone in _destinations.Source as ZoneList)
                {
                    if (FilterScript.FilterZonesAndLines.Contains(zone.UserName))
                    {
                        SelectedZones.Add(zone);
                        IsAllZonesChecked = false;
                    }
                }
                foreach (var value in _audioSources.Source as List<AudioSource>)
                {
                    if (FilterScript.FilterZonesAndLines.Contains(value.UserName))
                    {
                        SelectedSource.Add(value);
                    }
                }
            }
            // Handlers are attached only after the restore, so filling the selections does not run
            // them.
            SelectedZones.CollectionChanged += SelectedZonesCollectionChanged;
            SelectedSource.CollectionChanged += SelectedSourcesCollectionChanged;

            // SelectedPriorityLevels already has its handler from the constructor, so these
            // changes run it; with initDone false its script refresh and message reset do nothing,
            // and only the All levels box and the message list notification take effect.
            SelectedPriorityLevels.Clear();
            SetAllFaultLevelsChecked();
            if (FilterScript.FilterLevels != null && FilterScript.FilterLevels.Count > 0)
            {
                foreach (var value in _priorityLevelsList.Source as List<FaultPriorityLevel>)
                {
                    if (FilterScript.FilterLevels.Contains(value.Priority.ToString()))
                    {
                        SelectedPriorityLevels.Add(value);
                    }
                }
            }

            // Levels are matched by FaultPriority name and the state by SrcState name; an empty
            // stored state selects the Any entry.
            SelectedFaultState = null;
            if (!string.IsNullOrEmpty(FilterScript.FilterState))
            {
                foreach (var value in _faultStateList.Source as List<FaultState>)
                {
                    if (FilterScript.FilterState.Equals(value.State.ToString()))
                    {
                        SelectedFaultState = value;
                        break;
                    }
                }
            }
            else
            {
                foreach (var value in _faultStateList.Source as List<FaultState>)
                {
                    if (value.State == SrcState.all)
                    {
                        SelectedFaultState = value;
                        break;
                    }
                }
            }

            SelectedSystemMessages.Clear();
            if (FilterScript.FilterSystemMessages != null && FilterScript.FilterSystemMessages.Count > 0)
            {
                foreach (var value in _systemMessageList.Source as List<MsgData>)
                {
                    if (FilterScript.FilterSystemMessages.Contains(value.Name))
                    {
                        SelectedSystemMessages.Add(value);
                    }
                }
            }
            // Runs last because the mode is derived from the selections restored above.
            SetFilterMode();
        }

        private void SetFilterMode()
        {
            // Zones take precedence: with a zone and an endpoint both restored the mode is Zones,
            // with only endpoints or sources it is Devices, and with neither it falls back to
            // System Messages.
            if (SelectedZones.Count() > 0)
            {
                SelectedFilterMode = FilterModeZones;
            }
            else if(SelectedEndpoints.Count() > 0 || SelectedSource.Count() > 0)
            {
                SelectedFilterMode = FilterModeDevices;
            }
            else 
            {
                SelectedFilterMode = FilterModeSysMessages;
            }
        }

        private void SelectedZonesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Ignores changes before the zone list exists, rebuilds the script, and for multi-zone
            // actions keeps the All box in step with the selection.
            if (_destinations == null || _destinations.Source == null)
            {
                return;
            }
            RefreshFilterScript();
            if (!SingleZone)
            {
                SetAllZonesCheck();
            }
        }

        private void SetAllZonesCheck()
        {
            int zoneCount = SelectedZones.Count;
            IsAllZonesChecked = zoneCount == 0;
        }

        private void SelectedSourcesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // After Cleanup the collection is null, so a late notification is ignored.
            if (SelectedSource == null)
            {
                return;
            }
            RefreshFilterScript();
            if (!SingleSource)
            {
                SetAllSourcesCheck();
            }

        }

        private void SetAllSourcesCheck()
        {
            // For Audio Activity an empty selection counts as all; for other actions All means
            // every visible source is selected, so with 5 sources visible after filtering, 5
            // selected gives true and 4 gives false. Reading AudioSources reapplies the filter
            // before counting.
            int sourceCount = SelectedSource.Count;

            if(SetAction.Name.Equals("Audio Activity"))
            {
                IsAllSourcesChecked = sourceCount == 0;
                return;
            }

            int allSourceCount = AudioSources.View.Count();
            IsAllSourcesChecked = sourceCount == allSourceCount;
        }

        private void SelectedEndpointsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Rebuilds the script only once the endpoint collection exists.
            if(_endpoints != null && _destinations.Source != null)
            {
                RefreshFilterScript();
            }
        }

        /// <summary>
        /// A level change rebuilds the script, updates the All levels box, clears message choices
        /// that may no longer fit and re-reads SystemMessageList so its filter follows the new
        /// levels.
        /// </summary>
        private void SelectedPriorityLevelsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_priorityLevelsList != null && _priorityLevelsList.Source != null)
            {
                RefreshFilterScript();
            }
            SetAllFaultLevelsChecked();
            ResetSelectedSystemMessages();
            RaisePropertyChanged("SystemMessageList");
        }

        private void SetAllFaultLevelsChecked()
        {
            var value = SelectedPriorityLevels.Count;
            // Checked only while no level is selected.
            IsAllFaultLevelsChecked = value == 0;
        }

        private void SelectedSystemMessagesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_systemMessageList != null && _systemMessageList.Source != null)
            {
                RefreshFilterScript();
            }
        }

        private void SelectedCallTypesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if(SelectedCallTypes == null)
            {
                return;
            }
            SetAllCallTypesCheck();
        }

        /// <summary>
        /// Both an empty and a full selection count as all: with 10 visible call types, 0 or 10
        /// selected gives true and 3 gives false. For actions whose call type view hides
        /// everything, the visible count is 0.
        /// </summary>
        private void SetAllCallTypesCheck()
        {
            int callTypeCount = SelectedCallTypes.Count;
            int allCallTypeCount = CallTypesList.View.Count();
            IsAllCallTypesChecked = (callTypeCount == 0 || callTypeCount == allCallTypeCount);
        }

        /// <summary>
        /// Clearing leaves SelectedZones empty, so the zone handler then sets IsAllZonesChecked to
        /// true whatever the box sent.
        /// </summary>
        private void OnAllZonesChangedCmd(bool isChecked)
        {
            SelectedZones.Clear();
        }

        private void OnAllSourcesChangedCmd(bool isChecked)
        {
            // For actions other than Audio Activity, checking All selects every visible source one
            // by one; each Add runs the source handler, which rebuilds the script and recomputes
            // the box.
            SelectedSource.Clear();
            if (isChecked && !SetAction.Name.Equals("Audio Activity"))
            {
                List<AudioSource> list = new List<AudioSource>();
                foreach (var count in _audioSources.View)
                {
                    list.Add((AudioSource)count);
                }
                foreach (var v in list)
                {
                    SelectedSource.Add(v);
                }
            }
        }

        private void OnAllFaultLevelsChangedCmd(bool isChecked)
        {
            SelectedPriorityLevels.Clear();
        }

        private void OnAllCallTypesChangedCmd(bool isChecked)
        {
            SelectedCallTypes.Clear();
        }

        /// <summary>
        /// Decides whether the action can be saved and, for a new action, its initial
        /// PendingChanges. Backup Takeover never can, Fault Indication needs a fault state, and
        /// Fault Indication Advanced depends only on a valid script, false with none. Other actions
        /// need an idle mode, at least one source for local-mute sources, a source or zone for
        /// single-selection alarm actions, and a valid script when filter-based.
        /// </summary>
        private bool CanFinish(UserControl arg)
        {
            if(SetAction.Name.Equals("Backup Takeover"))
            {
                return false;
            }
            if (SetAction.Name.Equals("Fault Indication") && SelectedFaultState == null)
            {
                return false;
            }
            if(SetAction.Name.Equals("Fault Indication Advanced"))
            {
                string msg;
                return FilterScript?.IsScriptValid(out msg)??false;
            }
            if (string.IsNullOrEmpty(SelectedIdleMode))
            {
                return false;
            }

            if (_sourceFilter == PaSource.local_mute &&
                SelectedSource != null && SelectedSource.Count < 1)
            {
                return false;
            }
            if (_sourceFilter == PaSource.source_alarm &&
                SingleSource && SelectedSource != null &&
                SelectedSource.Count < 1)
            {
                return false;
            }
            if (_sourceFilter == PaSource.source_alarm &&
                SingleZone && SelectedZones != null &&
                SelectedZones.Count < 1)
            {
                return false;
            }

            if (SetAction.FilterExpression != null && !scriptValid)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes the window first, then replaces every earlier action on the node with this one,
        /// so after finishing the node holds exactly this output action.
        /// </summary>
        private void OnFinishCmd(UserControl control)
        {
            CloseWindow(control);
            RemovePreviousAction();
            SetOutputActionProperties();

            // For a node under the gpios configuration path the device is marked as gpo and its
            // child items are removed.
            if (_item.XPath.Contains("/config/gpios/gpio[kid="))
            {
                _item.DeviceProperties.gpio_type = "gpo";
                _item.Items.Clear();
            }
            _item.OutputActions.Add(SetAction);
            // Close window for pending changes
            PendingChanges = false;
        }

        private void RemovePreviousAction()
        {
            // The Count check only skips clearing an already empty list.
            if (_item.OutputActions.Count > 0)
            {
                _item.OutputActions.Clear();
            }
        }

        /// <summary>
        /// Writes the edited values onto SetAction and marks it as existing, so reopening it starts
        /// without pending changes.
        /// </summary>
        private void SetOutputActionProperties()
        {
            SetAction.AlreadyExists = true;
            SetAction.UserComment = UserComment;
            SetAction.IdleState = SelectedIdleMode;
            SetAction.FailMode = SelectedFailMode;
            if (IsDelayAlwaysZero)
                SetAction.GpoDelay = 0;
            else SetAction.GpoDelay = GpoDelay;

            SetAction.LimitHigh = LimitHigh;
            SetAction.LimitLow = LimitLow;
            SetAction.RepulseDuration = RepulseDuration;

            // A range writes both priorities; Volume Override writes only LowPriority and clears
            // HighPriority; other actions keep whatever priorities they had.
            if (ShowPriorityRange)
            {
                SetAction.HighPriority = HighPriority;
                SetAction.LowPriority = LowPriority;
            }
            else if (ShowPriority)
            {
                SetAction.HighPriority = null;
                SetAction.LowPriority = LowPriority;
            }
            // Direct zone and source lists are written only for non-filter actions; filter-based
            // ones carry them in the script written below.
            if (SetAction.FilterExpression == null)
            {
                SetAction.Zones = SelectedZones.Select(z => z.UserName).ToList();
                SetAction.Sources = SelectedSource.Select(z => z.UserName).ToList();
            }
            // Call state is not written for Local Mute, both fault indication actions or Volume
            // Override.
            if (!SetAction.Name.Equals("Local Mute")
                && !SetAction.Name.Equals("Fault Indication")
                && !SetAction.Name.Equals("Fault Indication Advanced")
                && !SetAction.Name.Equals("Volume Override"))
            {
                SetAction.CallState = SelectedCallState;
            }
            SetAction.StateAlarmTone = StateAlarmTone;
            SetZapDestination();
            if (SubscriptionPath != null)
                SetAction.SubscriptionPath = SubscriptionPath.Value.ToString();
            if (FilterScript != null)
            {
                SetAction.FilterExpression = FilterScript.Script;
            }
            // An empty list is written both when nothing is selected and when
            // IsAllCallTypesChecked is set, so selecting all 10 types of an Audio Activity action
            // stores an empty list.
            if (SelectedCallTypes.Count > 0 &&
                !IsAllCallTypesChecked)
            {
                SetAction.CallTypes = SelectedCallTypes.Select(z => z.Type.ToString()).ToList();
            }
            else
            {
                SetAction.CallTypes = new List<string>();
            }
        }

        /// <summary>
        /// A selected destination is stored by its ZapServerType name; without one, fault
        /// indication actions get system_A on systems without AbSystem and an empty string on the
        /// others, and every other action gets null.
        /// </summary>
        private void SetZapDestination()
        {
            if (SelectedZapDestination != null)
                SetAction.ZapDestination = SelectedZapDestination.Type.ToString();
            else if (SetAction.Name.Equals("Fault Indication")
                     || SetAction.Name.Equals("Fault Indication Advanced"))
            {
                if (!IsABSystem)
                    SetAction.ZapDestination = "system_A";
                else
                    SetAction.ZapDestination = string.Empty;
            }
            else
                SetAction.ZapDestination = null;
        }

        private bool CanCancel(UserControl control)
        {
            // An item that was not dropped can always cancel; otherwise cancelling needs pending
            // changes.
            return (!ItemNotDropped || PendingChanges);
        }

        /// <summary>
        /// Discards edits by closing the window and reloading from SetAction; initDone is cleared
        /// first so the reload neither resets dependent selections nor rebuilds the script.
        /// </summary>
        private void OnCancelCmd(UserControl control)
        {
            initDone = false;
            CloseWindow(control);

            InitVM();
        }

        private static void CloseWindow(UserControl control)
        {
            // A control whose parent is not a RadWindow is left open.
            RadWindow parentWindow = control.Parent as RadWindow;
            if (parentWindow != null)
            {
                parentWindow.Close();
            }
        }
        private bool CanExecuteCopyCommand()
        {
            return SetAction.CanActionBeCopied();
        }

        private void ExecuteCopyCommand()
        {
            CopyPasteHelper.CopyOutputAction(SetAction, _item);
        }

        /// <summary>
        /// Labels depend on whether the node's XPath contains gpio, but the stored values are the
        /// same in both cases, so the wording never changes saved data.
        /// </summary>
        private List<GpoIdleState> GetIdleModes()
        {
            List<GpoIdleState> result = new List<GpoIdleState>();
            if(_item.XPath.Contains("gpio"))
            {
                result.Add(new GpoIdleState("Normally High", "normal_open"));
                result.Add(new GpoIdleState("Normally Low", "normal_closed"));
            }
            else
            {
                result.Add(new GpoIdleState("Normally Open", "normal_open"));
                result.Add(new GpoIdleState("Normally Closed", "normal_closed"));
            }
            return result;
        }

        /// <summary>
        /// The first two entries store an empty string and current; the last two store open and
        /// closed with labels chosen as in GetIdleModes.
        /// </summary>
        private List<GpoIdleState> GetFailModes()
        {
            List<GpoIdleState> result = new List<GpoIdleState>();
            result.Add(new GpoIdleState("Idle State", ""));
            result.Add(new GpoIdleState("No Change", "current"));
            if (_item.XPath.Contains("gpio"))
            {
                result.Add(new GpoIdleState("High", "open"));
                result.Add(new GpoIdleState("Low", "closed"));
            }
            else
            {
                result.Add(new GpoIdleState("Open", "open"));
                result.Add(new GpoIdleState("Closed", "closed"));
            }
            return result;
        }

        private static List<GpoCallState> GetCallStates()
        {
            List<GpoCallState> result = new List<GpoCallState>();

            result.Add(new GpoCallState("All", ""));
            result.Add(new GpoCallState("In Call", "in_call"));
            result.Add(new GpoCallState("Queued", "queued"));
            return result;
        }

        /// <summary>
        /// Entries are matched in InitVM and SetZapDestination by ZapServerType name.
        /// </summary>
        private static List<ZapDestination> GetZapDestionations()
        {
            List<ZapDestination> result = new List<ZapDestination>();
            result.Add(new ZapDestination("System A", ZapServerType.system_A));
            result.Add(new ZapDestination("System B", ZapServerType.system_B));
            result.Add(new ZapDestination("System A and B", ZapServerType.system_A_and_B));
            return result;
        }

        /// <summary>
        /// The Warnings entry uses WarningPath, which both filter setters compare against.
        /// </summary>
        private static List<SubscriptionPath> GetSubscriptionPaths()
        {
            List<SubscriptionPath> result = new List<SubscriptionPath>();
            result.Add(new SubscriptionPath("Faults", "/domain/state/alerts/alert"));
            result.Add(new SubscriptionPath("Warnings", WarningPath));
            return result;
        }

        /// <summary>
        /// Exactly four levels; SetSystemMessagesFilter treats a selection of all four the same as
        /// none.
        /// </summary>
        private static List<FaultPriorityLevel> GetFaultPriorityLevels()
        {
            List<FaultPriorityLevel> result = new List<FaultPriorityLevel>();
            result.Add(new FaultPriorityLevel() { Name = "Emergency", Priority = FaultPriority.emerg });
            result.Add(new FaultPriorityLevel() { Name = "Alert", Priority = FaultPriority.alert });
            result.Add(new FaultPriorityLevel() { Name = "Critical", Priority = FaultPriority.crit });
            result.Add(new FaultPriorityLevel() { Name = "Error", Priority = FaultPriority.err });
            return result;
        }

        /// <summary>
        /// The Any entry is what ResetFaultState and SetPropertiesFromFilter choose by default, and
        /// SetFilterScriptParameters writes it as an empty state.
        /// </summary>
        private static List<FaultState> GetFaultStates()
        {
            List<FaultState> result = new List<FaultState>();
            result.Add(new FaultState("Any", SrcState.all));
            result.Add(new FaultState("Active", SrcState.active));
            result.Add(new FaultState("Not Acknowledged", SrcState.Acked));
            return result;
        }

        /// <summary>
        /// Ten entries; SetAllCallTypesCheck compares the selection with the visible part of this
        /// list.
        /// </summary>
        private static List<CallType> GetCallTypes()
        {
            List<CallType> result = new List<CallType>();
            result.Add(new CallType("Call", CallTypes.CALL));
            result.Add(new CallType("Message", CallTypes.MESSAGE));
            result.Add(new CallType("Live Speech", CallTypes.LIVE_SPEECH));
            result.Add(new CallType("Recall", CallTypes.RECALL));
            result.Add(new CallType("Alarm", CallTypes.ALARM));
            result.Add(new CallType("Program", CallTypes.PROGRAM));
            result.Add(new CallType("General Audio", CallTypes.GENERAL_AUDIO));
            result.Add(new CallType("Tick Tone", CallTypes.TICK_TONE));
            result.Add(new CallType("Local Mute", CallTypes.LOCAL_MUTE));
            result.Add(new CallType("Line Measurement", CallTypes.LINE_MEASUREMENT));
            return result;
        }

        private static List<string> GetFilterModes()
        {
            List<string> result = new List<string>();
            result.Add(FilterModeSysMessages);
            result.Add(FilterModeZones);
            result.Add(FilterModeDevices);
            return result;
        }
        #region Receive Service event handlers
        /// <summary>
        /// Wraps the received list; it becomes the zone source for restoring selections and for the
        /// zone handler's guard.
        /// </summary>
        private void OnReceiveZoneList(ZoneList list)
        {
            this._destinations = new CollectionViewSource {Source = list};
        }

        /// <summary>
        /// Drops tick-tone entries from the received list, appends one tick-tone and one
        /// line-measurement entry when Contains does not find them, and groups the view by Source.
        /// RemoveAll and Add change the received list instance itself.
        /// </summary>
        private void OnReceiveAudioSourcesList(List<AudioSource> list)
        {
            list.RemoveAll(a => a.Source == PaSource.source_tickt);
            _audioSources = new CollectionViewSource { Source = list };
            AudioSource ticktone = new AudioSource
            {
                UserName = "__ticktone",
                DisplayName = "Tick Tone",
                Source = PaSource.source_tickt
            };
            if (!((IList<AudioSource>)_audioSources.Source).Contains(ticktone))
            {
                ((IList<AudioSource>)_audioSources.Source).Add(ticktone);
            }

            AudioSource linemonitor = new AudioSource
            {
                UserName = "__linemonitor",
                DisplayName = "Line Measurement",
                Source = PaSource.source_linemonitor
            };
            if (!((IList<AudioSource>)_audioSources.Source).Contains(linemonitor))
            {
                ((IList<AudioSource>)_audioSources.Source).Add(linemonitor);
            }
            _audioSources.GroupDescriptions.Add(new PropertyGroupDescription("Source"));

            Messenger.Default.Unregister<List<AudioSource>>(this, "audioSourceList");
        }

        /// <summary>
        /// Source filters chosen by SetAudioSourceFilters; each accepts an AudioSource by its
        /// PaSource category.
        /// </summary>
        private static bool alarmFilter(object obj)
        {
            return ((AudioSource)obj).Source == PaSource.source_alarm;
        }

        private static bool messageFilter(object obj)
        {
            return ((AudioSource)obj).Source == PaSource.source_msg;
        }

        private static bool programFilter(object obj)
        {
            return ((AudioSource)obj).Source == PaSource.source_program;
        }

        private static bool lineFilter(object obj)
        {
            return ((AudioSource)obj).Source == PaSource.source_line;
        }

        private static bool localMuteAndLineFilter(object obj)
        {
            AudioSource src = ((AudioSource)obj);
            return (src.Source == PaSource.local_mute || src.Source == PaSource.source_line);
        }

        private static bool inputOutputFilter(object obj)
        {
            AudioSource src = ((AudioSource)obj);
            return (src.Source == PaSource.source_line || src.Source == PaSource.source_output);
        }

        /// <summary>
        /// Line or output sources whose UserName starts with 01; the B variant below requires 02,
        /// so a line source named 01x passes this one and fails the other.
        /// </summary>
        private static bool inputOutputFilterA(object obj)
        {
            AudioSource src = ((AudioSource)obj);
            return ((src.Source == PaSource.source_line || src.Source == PaSource.source_output) &&
                    (src.UserName.StartsWith("01")));
        }

        private static bool inputOutputFilterB(object obj)
        {
            AudioSource src = ((AudioSource)obj);
            return ((src.Source == PaSource.source_line || src.Source == PaSource.source_output) &&
                    (src.UserName.StartsWith("02")));
        }

        private static bool goneFilter(object obj)
        {
            AudioSource src = ((AudioSource)obj);
            return (src.Source == PaSource.source_line || src.Source == PaSource.source_output);
        }

        private static bool removeLocalMutesAndChimesFilter(object obj)
        {
            AudioSource src = ((AudioSource)obj);
            return (src.Source != PaSource.local_mute && src.Source != PaSource.source_chime);
        }

        /// <summary>
        /// Rejects every item; set on a view it hides the whole list.
        /// </summary>
        private static bool allFilter(object obj)
        {
            return false;
        }

        /// <summary>
        /// Message filters chosen by SetSystemMessagesFilter; each rejects messages without a
        /// Label. Warnings keep messages with no fault priority or mixed priorities.
        /// </summary>
        private static bool warningFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.noFaultPriority || src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        /// <summary>
        /// Used when none or all levels are selected: keeps labelled messages except those with no
        /// fault priority, NoWarning, normalCall or silencedByPriority.
        /// </summary>
        private static bool excludeWarningFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel != FaultPriority.noFaultPriority &&
                    src.SysMsgLevel != FaultPriority.NoWarning &&
                    src.SysMsgLevel != FaultPriority.normalCall &&
                    src.SysMsgLevel != FaultPriority.silencedByPriority);
        }

        /// <summary>
        /// This and the combined filters below keep messages at any of their named levels, and
        /// mixedPriorities passes each of them, so a mixed message stays visible whichever levels
        /// are chosen.
        /// </summary>
        private static bool emergencyFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.emerg ||
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        private static bool alertFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.alert ||
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        private static bool criticalFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.crit ||
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        private static bool errorFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.err ||
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        private static bool emergencyAlertFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.emerg ||
                    src.SysMsgLevel == FaultPriority.alert ||
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        private static bool emergencyCriticalFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.emerg ||
                    src.SysMsgLevel == FaultPriority.crit ||
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        private static bool emergencyErrorFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.emerg ||
                    src.SysMsgLevel == FaultPriority.err ||
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        private static bool alertCriticalFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.alert ||
                    src.SysMsgLevel == FaultPriority.crit ||
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        private static bool alertErrorFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.alert ||
                    src.SysMsgLevel == FaultPriority.err ||
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        private static bool criticalErrorFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.crit ||
                    src.SysMsgLevel == FaultPriority.err ||
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        private static bool emergencyAlertCriticalFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.emerg ||
                    src.SysMsgLevel == FaultPriority.alert ||
                    src.SysMsgLevel == FaultPriority.crit || 
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        private static bool emergencyAlertErrorFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.emerg ||
                    src.SysMsgLevel == FaultPriority.alert ||
                    src.SysMsgLevel == FaultPriority.err || 
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        private static bool alertCriticalErrorFilter(object obj)
        {
            MsgData src = ((MsgData)obj);
            if (string.IsNullOrEmpty(src.Label))
                return false;
            return (src.SysMsgLevel == FaultPriority.alert ||
                    src.SysMsgLevel == FaultPriority.crit ||
                    src.SysMsgLevel == FaultPriority.err || 
                    src.SysMsgLevel == FaultPriority.mixedPriorities);
        }

        /// <summary>
        /// Amplifier filters chosen by SetAmplifierFilter: each excludes backup amplifiers; the
        /// model variants also require AmpSubtype to equal the root endpoint's DeviceModel, and the
        /// system variants require RegistrationSystem to equal its AbSystem.
        /// </summary>
        private bool filterByModel(object obj)
        {
            var endpoint = _item.RootNodeItem as EndpointItem;
            AmplifierEndpoint src = ((AmplifierEndpoint)obj);
            return (!src.IsBackupAmplifier && src.AmpSubtype.Equals(endpoint.DeviceModel));
        }

        private static bool filterBackupAmps(object obj)
        {
            AmplifierEndpoint src = ((AmplifierEndpoint)obj);
            return !src.IsBackupAmplifier;
        }

        private bool filterByModelAndSystem(object obj)
        {
            var endpoint = _item.RootNodeItem as EndpointItem;
            AmplifierEndpoint src = ((AmplifierEndpoint)obj);
            return (!src.IsBackupAmplifier &&
                    src.AmpSubtype.Equals(endpoint.DeviceModel) &&
                    endpoint.AbSystem.Equals(src.RegistrationSystem));
        }

        private bool filterBackupAmpsAndSystem(object obj)
        {
            var endpoint = _item.RootNodeItem as EndpointItem;
            AmplifierEndpoint src = ((AmplifierEndpoint)obj);
            return (!src.IsBackupAmplifier && 
                    endpoint.AbSystem.Equals(src.RegistrationSystem));
        }

        /// <summary>
        /// Each extra entry is inserted at index 0 unless an entry with the same Username exists,
        /// so the list starts Any Amplifier, Any Panel, Any External Fault, Any Flowire. Choosing
        /// one puts its Username string into FilterEndpoints like any device.
        /// </summary>
        private void OnReceiveEndpointsList(List<IEndpointEMT> list)
        {
            var comparer = new EndpointComparer();
            var anyFlowire = new DeviceEndpoint
            {
                DisplayName = "Any Flowire",
                Username = "^flow%d+"
            };
            if (!list.Contains(anyFlowire, comparer))
                list.Insert(0, anyFlowire);

            var anyExtFault = new DeviceEndpoint
            {
                DisplayName = "Any External Fault",
                Username = "^extdev%d+"
            };
            if (!list.Contains(anyExtFault, comparer))
                list.Insert(0, anyExtFault);

            var anyPanel = new DeviceEndpoint
            {
                DisplayName = "Any Panel",
                Username = "^0[1-2]1%d+"
            };
            if (!list.Contains(anyPanel, comparer))
                list.Insert(0, anyPanel);

            var anyAmp = new DeviceEndpoint
            {
                DisplayName = "Any Amplifier",
                Username = "^0[1-2]2%d+"
            };
            if (!list.Contains(anyAmp, comparer))
                list.Insert(0, anyAmp);

            _endpoints = new CollectionViewSource { Source = list };
            _endpoints.GroupDescriptions.Add(new PropertyGroupDescription("Endpoint"));

            SelectedEndpoints.CollectionChanged += SelectedEndpointsCollectionChanged;
        }
        /// <summary>
        /// Treats endpoints with equal Username as equal; GetHashCode hashes the same Username, so
        /// equal entries hash alike, and a null Username or object hashes to 0.
        /// </summary>
        internal class EndpointComparer : IEqualityComparer<IEndpointEMT>
        {
            public bool Equals(IEndpointEMT x, IEndpointEMT y)
            {
                //Check whether the objects are the same object.
                if (ReferenceEquals(x, y))
                    return true;

                //Check whether the objects are not same for targeted comparison.
                if (x == null || y == null)
                    return false;

                return x.Username == y.Username;
            }

            public int GetHashCode(IEndpointEMT obj)
            {
                if (ReferenceEquals(obj, null))
                    return 0;

                int hashUserName = obj.Username == null ? 0 : obj.Username.GetHashCode();

                return hashUserName;
            }
        }

        /// <summary>
        /// The handler is attached only after the list exists, because the message handler's guard
        /// reads it.
        /// </summary>
        private void OnReceiveSystemMessageList(List<MsgData> list)
        {
            _systemMessageList = new CollectionViewSource { Source = list };
            _systemMessageList.GroupDescriptions.Add(new PropertyGroupDescription(FilterModeSysMessages));
            SelectedSystemMessages.CollectionChanged += SelectedSystemMessagesCollectionChanged;
        }

        /// <summary>
        /// SetAmplifierFilter sets the filter on every read of AmplifierList, so none is set here.
        /// </summary>
        private void OnAmplifierListReceived(List<AmplifierEndpoint> list)
        {
            amplifierList = new CollectionViewSource { Source = list };
        }
        #endregion
        #region Audio Source filters
        private void SetAudioSourceFilters()
        {
            // Fault Indication shows line and output sources, narrowed to the 01 or 02 prefix when
            // system A or B is selected and sorted by UserName. Audio Activity shows everything
            // but local mutes and chimes. Other actions filter by _sourceFilter, where local-mute
            // actions also see line sources; any other category leaves the view unfiltered.
            if(SetAction.Name.Equals("Fault Indication"))
            {
                if(_selectedZapDestination != null && _selectedZapDestination.Type == ZapServerType.system_A)
                {
                    _audioSources.View.Filter = inputOutputFilterA;
                    _audioSources.View.SortDescriptions.Add(new SortDescription("UserName", ListSortDirection.Ascending));
                }
                else if (_selectedZapDestination != null && _selectedZapDestination.Type == ZapServerType.system_B)
                {
                    _audioSources.View.Filter = inputOutputFilterB;
                    _audioSources.View.SortDescriptions.Add(new SortDescription("UserName", ListSortDirection.Ascending));
                }
                else
                {
                    _audioSources.View.Filter = inputOutputFilter;
                    _audioSources.View.SortDescriptions.Add(new SortDescription("UserName", ListSortDirection.Ascending));
                }
            }
            else if (SetAction.Name.Equals("Audio Activity"))
            {
                _audioSources.View.Filter = removeLocalMutesAndChimesFilter;
            }
            else if (_sourceFilter == PaSource.source_alarm)
            {
                _audioSources.View.Filter = alarmFilter;
            } 
            else if (_sourceFilter == PaSource.source_msg)
            {
                _audioSources.View.Filter = messageFilter;
            }
            else if (_sourceFilter == PaSource.source_program)
            {
                _audioSources.View.Filter = programFilter;
            }
            else if (_sourceFilter == PaSource.source_line)
            {
                _audioSources.View.Filter = lineFilter;
            }
            else if (_sourceFilter == PaSource.local_mute)
            {
                _audioSources.View.Filter = localMuteAndLineFilter;
            }
            else
            {
                _audioSources.View.Filter = null;
            }
        }
        #endregion

        #region SubscriptionPaths & PriorityLevels filters
        private void SetPriorityLevelsFilter()
        {
            if (SubscriptionPath != null && SubscriptionPath.Value.Equals(WarningPath))
            {
                _priorityLevelsList.View.Filter = allFilter;
            }
            else
            {
                _priorityLevelsList.View.Filter = null;
            }
        }

        /// <summary>
        /// Clears only after initDone, so the SubscriptionPath assignment in InitVM keeps the
        /// restored levels.
        /// </summary>
        private void ResetSelectedPriorityLevels()
        {
            if(SelectedPriorityLevels != null && initDone)
                SelectedPriorityLevels.Clear();
        }

        private void ResetSelectedSystemMessages()
        {
            if (SelectedSystemMessages != null && initDone)
                SelectedSystemMessages.Clear();
        }

        private void ResetFaultState()
        {
            // Acts only after initDone and only when a state is already chosen.
            if (SelectedFaultState != null && initDone)
            {
                // Selects the "Any" entry, which also refreshes the filter script; the listed
                // entries themselves stay unchanged.
                SelectedFaultState = (_faultStateList.Source as List<FaultState>).First(x => x.State == SrcState.all);
            }
        }

        private void ResetFilterModes()
        {
            // Skipped during InitVM, where SetFilterMode sets the mode after the selections have
            // been restored.
            if(initDone)
            {
                SelectedEndpoints?.Clear();
                SelectedSource?.Clear();
                SelectedZones?.Clear();
            }
        }

        /// <summary>
        /// Does nothing until a path is chosen. Warnings shows warning messages; otherwise the
        /// filter follows the set of selected levels in any order: none or all four use
        /// excludeWarningFilter, and for example crit plus emerg picks emergencyCriticalFilter.
        /// Sets of one to three levels are matched against the combinations tested below.
        /// </summary>
        private void SetSystemMessagesFilter()
        {
            if (SubscriptionPath == null)
            {
                return;
            }
            if (SubscriptionPath.Name.Equals("Warnings"))
            {
                _systemMessageList.View.Filter = warningFilter;
            }
            else
            {
                List<FaultPriority> levelList = SelectedPriorityLevels.Select(z => z.Priority).ToList();
                if (levelList.Count == 0 || levelList.Count == 4)
                {
                    _systemMessageList.View.Filter = excludeWarningFilter;
                }
                else if (levelList.Count == 1)
                {
                    if (levelList.Contains(FaultPriority.emerg))
                    {
                        _systemMessageList.View.Filter = emergencyFilter;
                    }
                    else if (levelList.Contains(FaultPriority.alert))
                    {
                        _systemMessageList.View.Filter = alertFilter;
                    }
                    else if (levelList.Contains(FaultPriority.crit))
                    {
                        _systemMessageList.View.Filter = criticalFilter;
                    }
                    else if (levelList.Contains(FaultPriority.err))
                    {
                        _systemMessageList.View.Filter = errorFilter;
                    }
                }
                else if (levelList.Count == 2)
                {
                    if (levelList.Contains(FaultPriority.emerg)
                        && levelList.Contains(FaultPriority.alert))
                    {
                        _systemMessageList.View.Filter = emergencyAlertFilter;
                    }
                    else if (levelList.Contains(FaultPriority.emerg)
                        && levelList.Contains(FaultPriority.crit))
                    {
                        _systemMessageList.View.Filter = emergencyCriticalFilter;
                    }
                    else if (levelList.Contains(FaultPriority.emerg)
                        && levelList.Contains(FaultPriority.err))
                    {
                        _systemMessageList.View.Filter = emergencyErrorFilter;
                    }

                    else if (levelList.Contains(FaultPriority.alert)
                        && levelList.Contains(FaultPriority.crit))
                    {
                        _systemMessageList.View.Filter = alertCriticalFilter;
                    }
                    else if (levelList.Contains(FaultPriority.alert)
                        && levelList.Contains(FaultPriority.err))
                    {
                        _systemMessageList.View.Filter = alertErrorFilter;
                    }

                    else if (levelList.Contains(FaultPriority.crit)
                        && levelList.Contains(FaultPriority.err))
                    {
                        _systemMessageList.View.Filter = criticalErrorFilter;
                    }
                }
                else if (levelList.Count == 3)
                {
                    if (levelList.Contains(FaultPriority.emerg)
                        && levelList.Contains(FaultPriority.alert)
                        && levelList.Contains(FaultPriority.crit))
                    {
                        _systemMessageList.View.Filter = emergencyAlertCriticalFilter;
                    }
                    else if (levelList.Contains(FaultPriority.emerg)
                        && levelList.Contains(FaultPriority.alert)
                        && levelList.Contains(FaultPriority.err))
                    {
                        _systemMessageList.View.Filter = emergencyAlertErrorFilter;
                    }
                    else if (levelList.Contains(FaultPriority.alert)
                        && levelList.Contains(FaultPriority.crit)
                        && levelList.Contains(FaultPriority.err))
                    {
                        _systemMessageList.View.Filter = alertCriticalErrorFilter;
                    }
                }
            }
        }

        /// <summary>
        /// The root endpoint decides: without an AbSystem value amplifiers are not restricted by
        /// system, with one they must be registered to the same system; for the one model string
        /// tested here they must also share the endpoint's model.
        /// </summary>
        private void SetAmplifierFilter()
        {
            var endpoint = _item.RootNodeItem as EndpointItem;
            if (string.IsNullOrEmpty(endpoint.AbSystem))
            {
                if ("ENA2200".Equals(endpoint.DeviceModel))
                {
                    amplifierList.View.Filter = filterByModel;
                }
                else
                    amplifierList.View.Filter = filterBackupAmps;
            }
            else
            {
                if ("ENA2200".Equals(endpoint.DeviceModel))
                {
                    amplifierList.View.Filter = filterByModelAndSystem;
                }
                else
                    amplifierList.View.Filter = filterBackupAmpsAndSystem;
            }
        }
        #endregion
        #region Endpoints filter
        private void SetEndpointsFilter()
        {
            // With no system chosen the view keeps whatever filter it already has; the combined
            // choice removes it.
            if (_selectedZapDestination == null)
                return;

            if(_selectedZapDestination.Type == ZapServerType.system_A)
                this._endpoints.View.Filter = filterBySystemA;
            else if (_selectedZapDestination.Type == ZapServerType.system_B)
                this._endpoints.View.Filter = filterBySystemB;
            else
                this._endpoints.View.Filter = null;
        }
        #endregion
        #region Endpoint filters on username
        private static bool filterBySystemA(object obj)
        {
            var endpoint = obj as IEndpointEMT;
            if (endpoint == null)
                return true;
            return FilterBySystemAssignment(endpoint, "01");
        }

        private static bool filterBySystemB(object obj)
        {
            var endpoint = obj as IEndpointEMT;
            if (endpoint == null)
                return true;
            return FilterBySystemAssignment(endpoint, "02");
        }

        /// <summary>
        /// Usernames without a run of six or more digits always pass, which keeps the Any entries;
        /// the others must start with the given prefix. Example: 011234 passes with 01 and fails
        /// with 02, while a name without such digits passes both.
        /// </summary>
        private static bool FilterBySystemAssignment(IEndpointEMT endpoint, string systemAssignment)
        {
            var regex = new System.Text.RegularExpressions.Regex(@"\d{6,}");
            return (!regex.Match(endpoint.Username).Success || endpoint.Username.StartsWith(systemAssignment));
        }
        #endregion

        /// <summary>
        /// Acts only for filter-based actions after InitVM: copies the selections into the script,
        /// rebuilds it, validates a non-empty result into scriptValid for CanFinish, and shows the
        /// message in an alert owned by the main window when it fails. Raising FilterScript marks
        /// pending changes.
        /// </summary>
        private void RefreshFilterScript()
        {
            if(FilterScript != null && initDone)
            {
                SetFilterScriptParameters();
                FilterScript.ConstructFilter();
                if(!string.IsNullOrEmpty(FilterScript.Script))
                {
                    string msg;
                    scriptValid = FilterScript.IsScriptValid(out msg);
                    if (!scriptValid)
                    {
                        RadWindow.Alert(new DialogParameters
                                        {
                                            Owner = System.Windows.Application.Current.MainWindow,
                                            Content = msg,
                                            Header = "Filter Script Error"
                                        });
                    }
                }

                RaisePropertyChanged("FilterScript");
            }
        }

        /// <summary>
        /// Zones come first in FilterZonesAndLines, then sources: zones Z1 and sources L1, L2 give
        /// Z1, L1, L2. The Any fault state is written as an empty string and the other states by
        /// name.
        /// </summary>
        private void SetFilterScriptParameters()
        {
            FilterScript.FilterEndpoints = SelectedEndpoints.Select(z => z.Username).ToList();
            FilterScript.FilterZonesAndLines = SelectedZones.Select(z => z.UserName).ToList();
            if(FilterScript.FilterZonesAndLines == null || FilterScript.FilterZonesAndLines.Count < 1)
                FilterScript.FilterZonesAndLines = SelectedSource.Select(z => z.UserName).ToList();
            else
                FilterScript.FilterZonesAndLines.AddRange(SelectedSource.Select(z => z.UserName).ToList());
            FilterScript.FilterLevels = SelectedPriorityLevels.Select(z => z.Priority.ToString()).ToList();
            if(SelectedFaultState != null && SelectedFaultState.State != SrcState.all)
                FilterScript.FilterState = SelectedFaultState.State.ToString();
            else
                FilterScript.FilterState = string.Empty;
            FilterScript.FilterSystemMessages = SelectedSystemMessages.Select(z => z.Name.ToString()).ToList();
        }
        #endregion
        private void CheckABsystem()
        {
            // IsABSystem is set only when the root is an EndpointItem; otherwise it stays false.
            if (_item.RootNodeItem is EndpointItem)
            {
                IsABSystem = (_item.RootNodeItem as EndpointItem).AbSystem != null;
            }
        }

        private bool ItemIsAutoMute()
        {
            // Auto-mute is recognised only by the node's XPath ending in auto_mute.
            return _item.XPath.EndsWith("auto_mute");
        }
    }
}
