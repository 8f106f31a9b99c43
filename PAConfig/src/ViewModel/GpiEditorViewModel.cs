/*
 * Backs the editor dialog for one input action that sits on a tree node. The default constructor
 * wraps fixed option lists in CollectionViewSource objects and asks other parts of the program,
 * over the MVVM Light messenger, for zones, audio sources, tick tones, endpoints, devices,
 * amplifiers and program sequences. The secondary constructor records the node's device flags and
 * then loads the dropped InputAction into bindable properties through InitVM. Bound getters
 * reapply their view filters on each read, using SetupAction, Name and the current selections.
 * OnFinishCmd copies the edited values back into the InputAction and attaches it to the node or
 * its child nodes; Cancel reruns InitVM. Any RaisePropertyChanged call sets PendingChanges, and
 * InitVM resets it at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PAConfig.Properties;
using PAConfigData.Actions;
using PAConfigData.Component;
using PAConfigData.Enums;
using PAConfigData.Providers;
using PAConfigModel.Models;
using static PACommon.CommonFunctions;
using PAConfigData;
using PACommon;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// Provides the UI interaction logic for editing an input action.
    /// </summary>
    public sealed class GpiEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Display names of synthetic entries that ActionSpecificSettings inserts at the head of
        /// the source, feedback and message device lists. These entries carry an empty UserName, so
        /// SetSelectedAudioFeedbackFromID("") and SetSelectedDeviceFromID("") select them.
        /// </summary>
        private const string DeviceAudioInputName = "Device Audio Input";
        private const string DeviceAudioOutputName = "Device Audio Output";
        private const string MessageSource = "Local Device";
        private const string NoneSource = "None";

        /// <summary>
        /// Timeout bounds and tick frequencies. TimeoutSettings and SetDefaultTimeoutValues choose
        /// one minimum, one maximum and one tick step for each action type.
        /// </summary>
        private const short Timeout3600 = 3600;
        private const short Timeout600 = 600;
        private const short Timeout300 = 300;
        private const short Timeout180 = 180;
        private const short Timeout30 = 30;
        private const short Timeout0 = 0;
        private const short Timeout1 = 1;
        private const short TickFrequency150 = 150;
        private const short TickFrequency60 = 60;
        private const short TickFrequency10 = 10;
        private const short TickFrequency5 = 5;

        private readonly ComponentsProvider<PaComponent> _componentsProvider;
        private readonly NodeItem _item;
        private readonly string _endpointItemUsername;
        /// <summary>
        /// Values that RestoreDefaultValues writes back when UseDefaultParams is switched on. It is
        /// a struct held in a field and changed member by member. TickToneSettings, TimeoutSettings
        /// and SetDefaultCodecParams fill some members while InitVM runs, and
        /// DefaultParametersOptions snapshots the rest when the action uses default parameters.
        /// </summary>
        private DefaultParameters defaultParams;
        /// <summary>
        /// Holds the model string returned for the last RequestDeviceModel call. It is set to empty
        /// before each request and read right after the Send, so a reply that does not arrive
        /// during that Send leaves it empty.
        /// </summary>
        private string receivedFromRequest;
        /// <summary>
        /// Becomes true only at the end of the secondary constructor. Handlers test it so that
        /// loading an action during construction does not run the resets meant for user edits:
        /// clearing always-include zones, resetting values for unchecked escalation parameters, and
        /// the ReleaseDelay rule in ResetReleaseDelay.
        /// </summary>
        private readonly bool initDone = false;

        private CollectionViewSource _trigger;
        private CollectionViewSource _activators;
        private CollectionViewSource _audioCodecs;
        private CollectionViewSource _destinations;
        private CollectionViewSource _alsoInclude;
        private CollectionViewSource _alwaysInclude;
        private CollectionViewSource _audioSources;
        private CollectionViewSource _programSequences;
        private CollectionViewSource _stepDirections;
        private CollectionViewSource _chimeSources;
        private CollectionViewSource _tickToneSourcesA;
        private CollectionViewSource _tickToneSourcesB;
        private CollectionViewSource _audioFeedbackSources;
        private CollectionViewSource _stepDestinations;
        private CollectionViewSource _onBusyAction;
        private CollectionViewSource _onInterruptAction;
        private CollectionViewSource _externalEndpoints;

        private ExternalEndpoint _selectedEndpoint;
        private string _actionName;
        private AudioSource _selectedSource;
        private ProgramSequence _selectedProgramSequence;
        private bool _disableStepRollover;
        private FeatureType _selectedStepDirection;
        private uint _stepSize;
        private int _minStepVolume;
        private AudioSource _selectedChime;
        private AudioSource _selectedAudioFeedback;
        private MessageFileAudioSource _selectedTickToneA;
        private MessageFileAudioSource _selectedTickToneB;
        private int _priority;
        private GpiTrigger _selectedTrigger;
        private bool _isAllZonesChecked;
        private bool _isAutoSelectChecked;
        private AlarmActivator _selectedActivator;
        private int _volumeOffset;
        private uint _repetitions;
        private bool _isLoopChecked;
        private bool _isUsePttChecked;
        private bool _singleZoneSelect;
        /// <summary>
        /// Starts as single selection. ActionSpecificSettings switches it off for group_cancel so
        /// that several sources can be chosen.
        /// </summary>
        private bool _sourceSelectionSingle = true;
        private string _userComment;
        private string _selectedOnBusyAction;
        private string _selectedOnInterruptAction;
        private bool _replace;
        private int _releaseDelay;
        private uint _timeout;
        private uint _deleteTimeout;
        private CollectionViewSource _modifyTargetIds;
        private CollectionViewSource _modifySourceIds;
        private string _selectedSourceModifyId;
        private string _selectedTargetModifyId;
        private bool isActivationVisible;
        private bool _useDefaultParams;
        private bool _useTimeout;
        private bool _useDeleteTimeout;
        private bool _externalAudio;
        private string _audioCodec;
        private bool _pendingChanges;
        private FeatureType _selectedFeatureType;
        private CollectionViewSource _featureType;
        private string _emptyText = string.Empty;
        /// <summary>
        /// The Timeout and DeleteTimeout setters clamp to these bounds. They start at 0..30 until
        /// TimeoutSettings sets them for the action type.
        /// </summary>
        private int _minTimeoutValue = Timeout0;
        private int _maxTimeoutValue = Timeout30;
        private int tickFrequency;
        private string _clearSelection;
        private bool _clearSelectionOnStart;
        private bool _clearSelectionOnStop;
        private bool? _clearOtherZones;
        private bool? _dynamicDestination;
        private bool? _oneTimeEscalation;
        private bool _timeoutVisible = false;
        private bool _isDeleteTimeoutVisible = false;
        private CollectionViewSource _onAlarmActions;
        private OnAlarmAction _onAlarm;
        private bool _usePttRecord;
        private uint _tickRepeat;
        private uint _tickOffset;
        private bool _replacePriorityVisible;
        private CollectionViewSource _priorityLevelsList;
        private FaultPriorityLevel _priorityLevel;
        private string _faultDescription;
        /// <summary>
        /// Default priority range used when the action stores no HighPriority or LowPriority.
        /// OnFinishCmd writes it back only while UsePriorityRange holds.
        /// </summary>
        private int highPriority = 40;
        private int lowPriority = 60;
        private CollectionViewSource messageSources;
        private DeviceEndpoint selectedDevice;
        private bool? isAlarm;
        private CollectionViewSource domainStatusList;
        private DomainStatus selectedDomain;
        private uint modifyTimeout;
        private bool expandAdvancedOptions;
        private CollectionViewSource escalationParametersList;
        private CollectionViewSource escalationParametersListAdvanced;
        private CollectionViewSource amplifierList;
        private AmplifierEndpoint selectedAmplifier;

        private RelayCommand<UserControl> _finishCommand;
        private RelayCommand<UserControl> _cancelCommand;
        private RelayCommand<bool> _allZonesCommand;
        private RelayCommand<bool> _setLoopCommand;
        private RelayCommand _copyCommand;

        #region Construction

        /// <summary>
        /// Default Constructor
        /// </summary>
        public GpiEditorViewModel()
        {
            // Lists with fixed content are wrapped here. Lists supplied by other view models are
            // created later, inside the messenger reply handlers, which replace the matching
            // fields.
            _activators = new CollectionViewSource
            {
                Source = GetActivators()
            };

            _audioCodecs = new CollectionViewSource
            {
                Source = GetAudioSources()
            };

            _onBusyAction = new CollectionViewSource
            {
                Source = GetOnBusyOperators()
            };

            _onInterruptAction = new CollectionViewSource
            {
                Source = GetOnInterruptOperators()
            };

            // Source and target modify ids each get their own collection, holding "#1" to "#10"
            // from GetModifyIds.
            _modifySourceIds = new CollectionViewSource
            {
                Source = GetModifyIds()
            };

            _modifyTargetIds = new CollectionViewSource
            {
                Source = GetModifyIds()
            };


            _featureType = new CollectionViewSource
            {
                Source = GetFeatureTypes()
            };

            _onAlarmActions = new CollectionViewSource
            {
                Source = GetOnAlarmActions()
            };

            _priorityLevelsList = new CollectionViewSource
            {
                Source = GetFaultPriorityLevels()
            };

            domainStatusList = new CollectionViewSource
            {
                Source = GetDomainStatusList()
            };

            escalationParametersList = new CollectionViewSource
            {
                Source = GetEscalationParametersList()
            };

            escalationParametersListAdvanced = new CollectionViewSource
            {
                Source = GetEscalationParametersListAdvanced()
            };

            _stepDirections = new CollectionViewSource
            {
                Source = GetStepDirections()
            };

            _componentsProvider = ComponentsProvider<PaComponent>.Instance;

            // The selection collections must exist before InitVM and the reply handlers write into
            // them. Only the two escalation handlers are attached here; the destination and
            // include handlers are attached by the Set*Settings methods that InitVM calls.
            SelectedDestinations = new ObservableCollection<KeyValuePair<string, string>>();
            SelectedSources = new ObservableCollection<AudioSource>();
            SelectedEscalationParameters = new ObservableCollection<string>();
            SelectedEscalationParameters.CollectionChanged += SelectedEscalationParametersCollectionChanged;
            SelectedEscalationParametersAdvanced = new ObservableCollection<string>();
            SelectedEscalationParametersAdvanced.CollectionChanged += SelectedEscalationParametersCollectionChangedAdvanced;
            SelectedIncludeDestinations = new ObservableCollection<KeyValuePair<string, string>>();
            SelectedAlwaysIncludeDestinations = new ObservableCollection<KeyValuePair<string, string>>();
            SelectedTargetModifyIds = new ObservableCollection<string>();
            SelectedStepDestinations = new ObservableCollection<KeyValuePair<string, string>>();

            // Each registration passes the reply to CheckBeginInvokeOnUI, which runs the handler
            // at once on the UI thread and queues it otherwise; the Send that follows asks for the
            // list. InitVM reads what these handlers build (_destinations, _audioSources,
            // _audioFeedbackSources, messageSources and the others), so it depends on these
            // replies having been handled before the secondary constructor continues.
            Messenger.Default.Register<ZoneList>(this, "zoneList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                {
                    OnReceiveZoneList(action);
                }
                );
            });
            // Zones are requested before audio sources because OnReceiveAudioSourcesList adds
            // device lines to _destinations and _alsoInclude. UpdateDestinations and
            // UpdateAlsoIncludeDestination do nothing while those sources are still null.
            Messenger.Default.Send(ViewModelMessage.GetZoneList);

            // Nothing is requested here. For call escalation actions, SetEscalationParameters
            // sends a message carrying the node's group_modify/also_include path. This handler
            // replaces SelectedIncludeDestinations with any ZoneList delivered under this token.
            Messenger.Default.Register<ZoneList>(this, "alwaysIncludeDestinationList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                {
                    OnReceiveAlwaysIncludeDestinationList(action);
                }
                );
            });

            // The list in this reply becomes the shared source of both the audio source view and
            // the chime view.
            Messenger.Default.Register<List<AudioSource>>(this, "audioSourceList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                {
                    OnReceiveAudioSourcesList(action);
                }
                );
            });
            Messenger.Default.Send(ViewModelMessage.GetAudioSourceList);

            // Output lines delivered here become the feedback source list that
            // AudioFeedbackSources filters.
            Messenger.Default.Register<List<AudioSource>>(this, "audioOutputSourceList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                {
                    OnReceiveAudioOutputSourceList(action);
                }
                );
            });
            Messenger.Default.Send(ViewModelMessage.GetAudioOutputSourceList);


            Messenger.Default.Register<List<MessageFileAudioSource>>(this, "tickToneSourceList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                {
                    OnReceiveTicktoneSourcesList(action);
                }
                );
            });
            Messenger.Default.Send(ViewModelMessage.GetTickToneSourceList);

            Messenger.Default.Register<List<ExternalEndpoint>>(this, "externalEndpointsSourceList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                {
                    OnReceiveExternalEndpointSourcesList(action);
                }
                );
            });
            Messenger.Default.Send(ViewModelMessage.GetExternalEndpoints);

            Messenger.Default.Register<List<DeviceEndpoint>>(this, "messageSourceList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                {
                    OnReceiveMessageSourcesList(action);
                }
                );
            });
            Messenger.Default.Send(ViewModelMessage.GetMessageSources);

            // The amplifier list is filtered by SetAmplifierFilter on read and searched by
            // AmplifierSelection while InitVM runs.
            Messenger.Default.Register<List<AmplifierEndpoint>>(this, MessengerTokens.AmplifierList, list =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                    {
                        OnAmplifierListReceived(list);
                    }
                );
            });
            Messenger.Default.Send(ViewModelMessage.GetAmplifiers);

            Messenger.Default.Register<List<ProgramSequence>>(this, "programSequencesList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                {
                    OnReceiveProgramSequencesList(action);
                }
                );
            });
            Messenger.Default.Send(ViewModelMessage.GetProgramSequences);


            // Output lines from this reply are merged into _stepDestinations, which also receives
            // every zone from OnReceiveZoneList. Whichever of the two replies arrives first
            // creates it.
            Messenger.Default.Register<List<AudioSource>>(this, MessengerTokens.AudioSourcesWithOutputLines, action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                    {
                        OnReceiveAudioOutputSourcesList(action);
                    }
                );
            });
            Messenger.Default.Send(ViewModelMessage.GetAudioSourceListWithAudioOutput);

            // The struct starts empty (nulls, zeros and false) and is filled while InitVM runs.
            defaultParams = new DefaultParameters();
        }

        /// <summary>
        /// Secondary Constructor
        /// </summary>
        /// <param name="item">Active NodeItem</param>
        /// <param name="droppedAction">Input Action</param>
        public GpiEditorViewModel(NodeItem item, InputAction droppedAction)
            : this()
        {
            _item = item;
            // Keeps the first run of six or more digits in the endpoint username, or an empty
            // string when there is none or _item is null. For example, "ab1234567c" gives
            // "1234567". CurrentPanelFilter uses it to keep the panel itself out of the
            // destinations.
            _endpointItemUsername = Regex.Match(_item?.GetEndpointUsername() ?? "", @"\d{6,}").Value;

            // These must run before InitVM. Activator defaults, timeout bounds, filters and
            // several visibility rules read IsABSystem and the IsOn* flags.
            CheckABsystem();
            SetNodeBasedProperties();
            // SetAction must be assigned before InitVM, which reads it throughout. initDone is
            // still false during this first load, so the reset handlers stay quiet.
            SetAction = droppedAction;
            InitVM();

            initDone = true;
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        public override void Cleanup()
        {
            // Detaches the collection handlers attached in the constructor and in the Set*Settings
            // methods. It then removes each of the ten messenger registrations made in the
            // constructor, so later replies no longer reach this instance.
            SelectedDestinations.CollectionChanged -= SelectedDestinationsCollectionChanged;
            SelectedStepDestinations.CollectionChanged -= SelectedVsDestinations_CollectionChanged;
            SelectedEscalationParameters.CollectionChanged -= SelectedEscalationParametersCollectionChanged;
            SelectedEscalationParametersAdvanced.CollectionChanged -= SelectedEscalationParametersCollectionChangedAdvanced;
            SelectedIncludeDestinations.CollectionChanged -= SelectedAlsoIncludeDestinationsCollectionChanged;
            SelectedAlwaysIncludeDestinations.CollectionChanged -= SelectedAlwaysIncludeDestinations_CollectionChanged;

            Messenger.Default.Unregister<ZoneList>(this, "zoneList");

            Messenger.Default.Unregister<ZoneList>(this, "alwaysIncludeDestinationList");
            Messenger.Default.Unregister<List<AudioSource>>(this, "audioSourceList");
            Messenger.Default.Unregister<List<AudioSource>>(this, "audioOutputSourceList");
            Messenger.Default.Unregister<List<MessageFileAudioSource>>(this, "tickToneSourceList");
            Messenger.Default.Unregister<List<ExternalEndpoint>>(this, "externalEndpointsSourceList");
            Messenger.Default.Unregister<List<DeviceEndpoint>>(this, "messageSourceList");
            Messenger.Default.Unregister<List<AmplifierEndpoint>>(this, MessengerTokens.AmplifierList);
            Messenger.Default.Unregister<List<ProgramSequence>>(this, "programSequencesList");
            Messenger.Default.Unregister<List<AudioSource>>(this, MessengerTokens.AudioSourcesWithOutputLines);

            if (SelectedSources != null)
            {
                SelectedSources = null;
            }

            base.Cleanup();
        }

        #endregion

        /// <summary>
        /// Every notification through this overload sets PendingChanges. That includes
        /// notifications for derived properties, such as the visibility flags raised from the
        /// escalation handlers. InitVM resets the flag at its end, and OnFinishCmd clears it.
        /// </summary>
        public override void RaisePropertyChanged(string propertyName = null)
        {
            PendingChanges = true;
            base.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// PendingChanges raises its own notification through this overload. It calls the base
        /// single-argument method directly; going through the override above would set
        /// PendingChanges to true again. The old value, the new value and the broadcast flag are
        /// not passed on.
        /// </summary>
        public override void RaisePropertyChanged<T>(string propertyName, T oldValue, T newValue, bool broadcast)
        {
            base.RaisePropertyChanged(propertyName);
        }

        #region Bindings

        /// <summary>
        /// Set by the view. CanCancel reads it and so does IsCopyVisible; while it is false, Cancel
        /// is always enabled and Copy is hidden.
        /// </summary>
        public bool ItemNotDropped { set; get; }

        public bool IsABSystem { get; private set; }

        public bool IsOnCI { get; private set; }

        public bool IsOnDAK { get; private set; }

        public bool IsOnVAD { get; private set; }

        public bool IsOnCIO { get; private set; }

        public bool IsOnActionCall { get; private set; }

        public bool IsOnEna { get; private set; }

        public bool IsOnEsc { get; private set; }

        public bool IsOnTkis { get; private set; }

        public bool IsOnTkie { get; private set; }

        /// <summary>
        /// Rack devices are nodes whose device type set IsOnEna or IsOnEsc in
        /// SetNodeBasedProperties. On an AB system they default to the Start activator and may lose
        /// the Toggle entry.
        /// </summary>
        public bool IsOnRackDevice { get { return IsOnEna || IsOnEsc; } }

        /// <summary>
        /// The action being edited. It is replaced by ReloadInputAction's callback, and OnFinishCmd
        /// writes the edits into it.
        /// </summary>
        public InputAction SetAction { get; private set; }

        /// <summary>
        /// Rebuilt by InitVM. It is empty for nodes where IsTriggerHidden holds, and otherwise
        /// holds "On Action" and "Off Action".
        /// </summary>
        public CollectionViewSource Trigger
        {
            get { return _trigger; }
            set { _trigger = value; }
        }

        public string TriggerAction { set; get; }

        /// <summary>
        /// Each read reapplies the activator filter, so the list follows the node and its AB sync
        /// setting whenever the view binds to it.
        /// </summary>
        public CollectionViewSource Activators
        {
            get
            {
                SetActivatorFilter();
                return _activators;
            }
            set { _activators = value; }
        }

        /// <summary>
        /// Each read reapplies the codec filter. For the four call-type names checked in
        /// SetAudioCodecFilter, the "Default" label is hidden.
        /// </summary>
        public CollectionViewSource AudioCodecs
        {
            get
            {
                SetAudioCodecFilter();
                return _audioCodecs;
            }
            set { _audioCodecs = value; }
        }

        /// <summary>
        /// Each read reapplies the destination filter, so zones that were just added to the
        /// also-include or always-include selections drop out of this list.
        /// </summary>
        public CollectionViewSource Destinations
        {
            get
            {
                SetDestionationsFilter();
                return _destinations;
            }
            set { _destinations = value; }
        }

        public ObservableCollection<KeyValuePair<string, string>> SelectedDestinations { set; get; }

        /// <summary>
        /// A new dictionary of every zone is built each time a zone list arrives. The view has no
        /// filter set here.
        /// </summary>
        public CollectionViewSource AlsoInclude => _alsoInclude;

        public ObservableCollection<KeyValuePair<string, string>> SelectedIncludeDestinations { set; get; }

        public CollectionViewSource AlwaysInclude => _alwaysInclude;

        public ObservableCollection<KeyValuePair<string, string>> SelectedAlwaysIncludeDestinations { set; get; }

        /// <summary>
        /// Each read sets the filter that fits the action and refreshes the view. The refresh is
        /// needed because the helpers that insert or remove synthetic entries change a plain List,
        /// which raises no change notifications. IsSourceVisible and IsAdvancedSourceVisible count
        /// this view, so they see only the sources that currently match.
        /// </summary>
        public CollectionViewSource AudioSources
        {
            get
            {
                SetAudioSourceFilter();
                _audioSources.View.Refresh();
                return _audioSources;
            }
            set { _audioSources = value; }
        }

        public CollectionViewSource ProgramSequences
        {
            get { return _programSequences; }
            set { _programSequences = value; }
        }

        public CollectionViewSource StepDirections
        {
            get { return _stepDirections; }
            set { _stepDirections = value; }
        }

        /// <summary>
        /// The chime view shares its list with the audio sources, so the filter is installed once
        /// to keep only chime entries.
        /// </summary>
        public CollectionViewSource ChimeSources
        {
            get
            {
                if (_chimeSources.View.Filter == null)
                {
                    _chimeSources.View.Filter = ChimeFilter;
                }

                return _chimeSources;
            }
            set { _chimeSources = value; }
        }

        public CollectionViewSource TickToneSourcesA
        {
            get { return _tickToneSourcesA; }
            set { _tickToneSourcesA = value; }
        }

        public CollectionViewSource TickToneSourcesB
        {
            get { return _tickToneSourcesB; }
            set { _tickToneSourcesB = value; }
        }

        /// <summary>
        /// The filter is set once; the refresh on every read makes entries added or removed by the
        /// feedback list helpers appear. Output lines whose display name ends in "ch1" are hidden.
        /// </summary>
        public CollectionViewSource AudioFeedbackSources
        {
            get
            {
                if (_audioFeedbackSources.View.Filter == null)
                {
                    _audioFeedbackSources.View.Filter = OutputLineFilter;
                }

                _audioFeedbackSources.View.Refresh();
                return _audioFeedbackSources;
            }
            set { _audioFeedbackSources = value; }
        }

        /// <summary>
        /// Zones and output lines merged by key. Volume Control and Advanced Program Control pick
        /// their targets from here.
        /// </summary>
        public CollectionViewSource StepDestinations => _stepDestinations;

        public ObservableCollection<KeyValuePair<string, string>> SelectedStepDestinations { set; get; }

        public CollectionViewSource OnBusyAction
        {
            get { return _onBusyAction; }
            set
            {
                _onBusyAction = value;
                RaisePropertyChanged(nameof(OnBusyAction));
            }
        }

        public CollectionViewSource OnInterruptAction
        {
            get { return _onInterruptAction; }
            set
            {
                _onInterruptAction = value;
                RaisePropertyChanged(nameof(OnInterruptAction));
            }
        }

        public CollectionViewSource ExternalEndpoints
        {
            get { return _externalEndpoints; }
            set
            {
                _externalEndpoints = value;
                RaisePropertyChanged(nameof(ExternalEndpoints));
            }
        }

        public ExternalEndpoint SelectedEndpoint
        {
            get { return _selectedEndpoint; }
            set
            {
                _selectedEndpoint = value;
                RaisePropertyChanged(nameof(SelectedEndpoint));
            }
        }

        public string ActionName
        {
            get { return _actionName; }
            set { _actionName = value; }
        }

        public ObservableCollection<AudioSource> SelectedSources { set; get; }

        public AudioSource SelectedSource
        {
            get { return _selectedSource; }
            set
            {
                _selectedSource = value;
                RaisePropertyChanged(nameof(SelectedSource));
            }
        }

        /// <summary>
        /// Same-value assignments return early, so reselecting the current sequence does not set
        /// PendingChanges.
        /// </summary>
        public ProgramSequence SelectedProgramSequence
        {
            get { return _selectedProgramSequence; }
            set
            {
                if (value == _selectedProgramSequence)
                {
                    return;
                }
                _selectedProgramSequence = value;
                RaisePropertyChanged(nameof(SelectedProgramSequence));
            }
        }

        public bool DisableStepRollover
        {
            get { return _disableStepRollover; }
            set
            {
                _disableStepRollover = value;
                RaisePropertyChanged(nameof(DisableStepRollover));
            }
        }

        public FeatureType SelectedStepDirection
        {
            get { return _selectedStepDirection; }
            set
            {
                _selectedStepDirection = value;
                RaisePropertyChanged(nameof(SelectedStepDirection));
            }
        }

        public uint StepSize
        {
            get { return _stepSize; }
            set
            {
                _stepSize = value;
                RaisePropertyChanged(nameof(StepSize));
            }
        }

        public int MinStepVolume
        {
            get { return _minStepVolume; }
            set
            {
                _minStepVolume = value;
                RaisePropertyChanged(nameof(MinStepVolume));
            }
        }

        public AudioSource SelectedChime
        {
            get { return _selectedChime; }
            set
            {
                _selectedChime = value;
                RaisePropertyChanged(nameof(SelectedChime));
            }
        }

        public AudioSource SelectedAudioFeedback
        {
            get { return _selectedAudioFeedback; }
            set
            {
                _selectedAudioFeedback = value;
                RaisePropertyChanged(nameof(SelectedAudioFeedback));
            }
        }

        public MessageFileAudioSource SelectedTickToneA
        {
            get { return _selectedTickToneA; }
            set
            {
                _selectedTickToneA = value;
                RaisePropertyChanged(nameof(SelectedTickToneA));
            }
        }

        public MessageFileAudioSource SelectedTickToneB
        {
            get { return _selectedTickToneB; }
            set
            {
                _selectedTickToneB = value;
                RaisePropertyChanged(nameof(SelectedTickToneB));
            }
        }

        /// <summary>
        /// Needs SetAction to be loaded. The second tick tone picker appears only on AB systems
        /// whose action carries a TickB value.
        /// </summary>
        public bool ShowTickToneB => IsABSystem && SetAction.TickB != null;

        public int Priority
        {
            get { return _priority; }
            set
            {
                _priority = value;
                RaisePropertyChanged(nameof(Priority));
            }
        }

        public GpiTrigger SelectedTrigger
        {
            get { return _selectedTrigger; }
            set
            {
                _selectedTrigger = value;
                RaisePropertyChanged(nameof(SelectedTrigger));
            }
        }

        public bool IsAllZonesChecked
        {
            get { return _isAllZonesChecked; }
            set
            {
                _isAllZonesChecked = value;
                RaisePropertyChanged(nameof(IsAllZonesChecked));
            }
        }

        public bool IsAutoSelectChecked
        {
            get { return _isAutoSelectChecked; }
            set
            {
                _isAutoSelectChecked = value;
                RaisePropertyChanged(nameof(IsAutoSelectChecked));
            }
        }

        /// <summary>
        /// Drives the view's always-include state.
        /// SelectedAlwaysIncludeDestinations_CollectionChanged raises it on each change.
        /// </summary>
        public bool IsAlwaysIncludeSelected => SelectedAlwaysIncludeDestinations.Count > 0;

        /// <summary>
        /// Always-include is offered while no key from the zone range is among the selected
        /// destinations, or whenever DynamicDestination is true. A null DynamicDestination counts
        /// as false.
        /// </summary>
        public bool IsAlwaysIncludeEnabled
        {
            get
            {
                var dynamicDestination = DynamicDestination.HasValue && DynamicDestination.Value;
                return SelectedDestinationsCount == 0 || dynamicDestination;
            }
        }

        /// <summary>
        /// Same-value assignments return early. ResetReleaseDelay therefore runs only on a real
        /// change, and it receives the previous activator so that a change away from Start can
        /// restore the stored delay.
        /// </summary>
        public AlarmActivator SelectedActivator
        {
            get { return _selectedActivator; }
            set
            {
                if (_selectedActivator == value)
                {
                    return;
                }
                var oldActivator = _selectedActivator;
                _selectedActivator = value;
                ResetReleaseDelay(oldActivator); //selecting an activator, should set required info for delay
                RaisePropertyChanged(nameof(SelectedActivator));
            }
        }

        public int VolumeOffset
        {
            get { return _volumeOffset; }
            set
            {
                _volumeOffset = value;
                RaisePropertyChanged(nameof(VolumeOffset));
            }
        }

        public uint Repetitions
        {
            get { return _repetitions; }
            set
            {
                _repetitions = value;
                RaisePropertyChanged(nameof(Repetitions));
            }
        }

        public bool IsLoopChecked
        {
            get { return _isLoopChecked; }
            set
            {
                _isLoopChecked = value;
                RaisePropertyChanged(nameof(IsLoopChecked));
            }
        }

        /// <summary>
        /// Turning PTT on forces the Toggle activator through SetActivatorToToggle. Turning it off
        /// leaves the activator as it is.
        /// </summary>
        public bool IsUsePttChecked
        {
            get { return _isUsePttChecked; }
            set
            {
                _isUsePttChecked = value;

                //Set Toggle when PTT is enabled
                if (_isUsePttChecked)
                {
                    SetActivatorToToggle();
                }

                RaisePropertyChanged(nameof(IsUsePttChecked));
            }
        }

        public bool SingleZoneSelect
        {
            get { return _singleZoneSelect; }
            set
            {
                _singleZoneSelect = value;
                RaisePropertyChanged(nameof(SingleZoneSelect));
            }
        }

        public bool SourceSelectionSingle
        {
            get { return _sourceSelectionSingle; }
            set
            {
                _sourceSelectionSingle = value;
                RaisePropertyChanged(nameof(SourceSelectionSingle));
            }
        }

        public string UserComment
        {
            get { return _userComment; }
            set
            {
                _userComment = value;
                RaisePropertyChanged(nameof(UserComment));
            }
        }

        public string SelectedOnBusyAction
        {
            get { return _selectedOnBusyAction; }
            set
            {
                _selectedOnBusyAction = value;
                RaisePropertyChanged(nameof(SelectedOnBusyAction));
            }
        }

        public string SelectedOnInterruptAction
        {
            get { return _selectedOnInterruptAction; }
            set
            {
                _selectedOnInterruptAction = value;
                RaisePropertyChanged(nameof(SelectedOnInterruptAction));
            }
        }

        public bool Replace
        {
            get { return _replace; }
            set
            {
                _replace = value;
                RaisePropertyChanged(nameof(Replace));
            }
        }

        public int ReleaseDelay
        {
            get { return _releaseDelay; }
            set
            {
                _releaseDelay = value;
                RaisePropertyChanged(nameof(ReleaseDelay));
            }
        }

        /// <summary>
        /// Values outside MinTimeoutValue..MaxTimeoutValue are clamped to the bounds in force at
        /// the moment of assignment. With bounds 1..30, assigning 45 stores 30 and assigning 0
        /// stores 1. The uint value is compared with the int bounds after both are widened to long.
        /// </summary>
        public uint Timeout
        {
            get { return _timeout; }
            set
            {
                if (value < MinTimeoutValue)
                {
                    _timeout = (uint)MinTimeoutValue;
                }
                else if (value > MaxTimeoutValue)
                {
                    _timeout = (uint)MaxTimeoutValue;
                }
                else
                {
                    _timeout = value;
                }
                RaisePropertyChanged(nameof(Timeout));
            }
        }

        /// <summary>
        /// Clamped to the same MinTimeoutValue and MaxTimeoutValue as Timeout, using the bounds in
        /// force when the value is assigned.
        /// </summary>
        public uint DeleteTimeout
        {
            get { return _deleteTimeout; }
            set
            {
                if (value < MinTimeoutValue)
                {
                    _deleteTimeout = (uint)MinTimeoutValue;
                }
                else if (value > MaxTimeoutValue)
                {
                    _deleteTimeout = (uint)MaxTimeoutValue;
                }
                else
                {
                    _deleteTimeout = value;
                }
                RaisePropertyChanged(nameof(DeleteTimeout));
            }
        }

        public CollectionViewSource ModifyTargetIds
        {
            get { return _modifyTargetIds; }
            set { _modifyTargetIds = value; }
        }

        public CollectionViewSource ModifySourceIds
        {
            get { return _modifySourceIds; }
            set { _modifySourceIds = value; }
        }

        public string SelectedSourceModifyId
        {
            get { return _selectedSourceModifyId; }
            set
            {
                _selectedSourceModifyId = value;
                RaisePropertyChanged(nameof(SelectedSourceModifyId));
            }
        }

        public string SelectedTargetModifyId
        {
            get { return _selectedTargetModifyId; }
            set
            {
                _selectedTargetModifyId = value;
                RaisePropertyChanged(nameof(SelectedTargetModifyId));
            }
        }

        public ObservableCollection<String> SelectedTargetModifyIds { set; get; }

        public bool ModifyIdSource { set; get; }

        public bool ModifyIdTarget { set; get; }

        public bool IsActivationVisible
        {
            get { return isActivationVisible; }
            set
            {
                isActivationVisible = value;
                RaisePropertyChanged(nameof(IsActivationVisible));
            }
        }

        /// <summary>
        /// Turning this on copies the defaultParams snapshot back into the bound properties through
        /// RestoreDefaultValues. Turning it off keeps the current values. Assigning the current
        /// value does nothing, so the restore runs only on a change from false to true.
        /// </summary>
        public bool UseDefaultParams
        {
            get { return _useDefaultParams; }
            set
            {
                if (_useDefaultParams == value)
                {
                    return;
                }
                _useDefaultParams = value;

                if (_useDefaultParams)
                {
                    RestoreDefaultValues();
                }

                RaisePropertyChanged(nameof(UseDefaultParams));
            }
        }

        public bool UseTimeout
        {
            get { return _useTimeout; }
            set
            {
                if (_useTimeout == value)
                {
                    return;
                }

                _useTimeout = value;
                RaisePropertyChanged(nameof(UseTimeout));
            }
        }

        public bool UseDeleteTimeout
        {
            get { return _useDeleteTimeout; }
            set
            {
                if (_useDeleteTimeout == value)
                {
                    return;
                }

                _useDeleteTimeout = value;
                RaisePropertyChanged(nameof(UseDeleteTimeout));
            }
        }

        /// <summary>
        /// True while "Timeout" is checked among the advanced escalation parameters.
        /// ResetAdvancedValuesIfNotEscalated keeps UseTimeout in step with it after construction.
        /// </summary>
        public bool IsTimeoutEscalated => SelectedEscalationParametersAdvanced.Contains("Timeout");

        public bool ExternalAudio
        {
            get { return _externalAudio; }
            set
            {
                _externalAudio = value;
                RaisePropertyChanged(nameof(ExternalAudio));
            }
        }

        public string AudioCodec
        {
            get { return _audioCodec; }
            set
            {
                _audioCodec = value;
                RaisePropertyChanged(nameof(AudioCodec));
            }
        }

        /// <summary>
        /// Needs a non-null _item; it joins the node's root header and its own header with a slash.
        /// </summary>
        public string RootHeader => _item.RootHeader + "/" + _item.Header;

        /// <summary>
        /// Uses the four-argument RaisePropertyChanged so that notifying this property does not set
        /// it back to true.
        /// </summary>
        public bool PendingChanges
        {
            get { return _pendingChanges; }
            set
            {
                if (_pendingChanges == value) { return; }
                var old = _pendingChanges;
                _pendingChanges = value;
                RaisePropertyChanged(nameof(PendingChanges), old, _pendingChanges, false);
            }
        }

        /// <summary>
        /// A new feature type clears the chosen sources. It then notifies AudioSources so that the
        /// getter reapplies the source filter for the feature, and updates the visibility flags and
        /// the empty text that depend on the feature.
        /// </summary>
        public FeatureType SelectedFeatureType
        {
            get
            {
                return _selectedFeatureType;
            }
            set
            {
                _selectedFeatureType = value;
                RaisePropertyChanged(nameof(SelectedFeatureType));
                ResetSourceSelection();
                RaisePropertyChanged(nameof(AudioSources));
                RaisePropertyChanged(nameof(IsDestinationVisible));
                RaisePropertyChanged(nameof(IsSourceVisible));
                RaisePropertyChanged(nameof(UsePriorityRange));
                SetEmptyText();
            }
        }

        /// <summary>
        /// AllFilter rejects every item, so this list shows nothing unless the action is a
        /// group_cancel that is not the default PTT stop key. In that one case the filter is not
        /// touched here.
        /// </summary>
        public CollectionViewSource FeatureType
        {
            get
            {
                if (!SetAction.SetupAction.Equals("group_cancel") || IsDefaultPTTStopKey())
                {
                    _featureType.View.Filter = AllFilter;
                }
                return _featureType;
            }
            set
            {
                _featureType = value;
                RaisePropertyChanged(nameof(FeatureType));
            }
        }

        /// <summary>
        /// The setter raises no notification; SetEmptyText raises it after assigning.
        /// </summary>
        public string EmptyText
        {
            get { return _emptyText; }
            set { _emptyText = value; }
        }

        public bool IsEditable => _item.IsEditable;

        public int MinTimeoutValue
        {
            get { return _minTimeoutValue; }
            set
            {
                _minTimeoutValue = value;
                RaisePropertyChanged(nameof(MinTimeoutValue));
            }
        }

        public int MaxTimeoutValue
        {
            get { return _maxTimeoutValue; }
            set
            {
                _maxTimeoutValue = value;
                RaisePropertyChanged(nameof(MaxTimeoutValue));
            }
        }

        public int TickFrequency
        {
            get { return tickFrequency; }
            set
            {
                tickFrequency = value;
                RaisePropertyChanged(nameof(TickFrequency));
            }
        }

        /// <summary>
        /// The string and the two flags hold one setting. "disabled" maps to start false and stop
        /// false, "always" to true and true, "on_activity_start" to true and false, and
        /// "on_activity_stop" to false and true. Any other string is stored but leaves both flags
        /// unchanged. This setter raises no notification itself; the flag setters raise theirs when
        /// they change.
        /// </summary>
        public string ClearSelection
        {
            get { return _clearSelection; }
            set
            {
                if (value == _clearSelection) { return; }
                _clearSelection = value;
                switch (_clearSelection)
                {
                    case "disabled":
                        ClearSelectionOnStart = false;
                        ClearSelectionOnStop = false;
                        break;

                    case "always":
                        ClearSelectionOnStart = true;
                        ClearSelectionOnStop = true;
                        break;

                    case "on_activity_start":
                        ClearSelectionOnStart = true;
                        ClearSelectionOnStop = false;
                        break;

                    case "on_activity_stop":
                        ClearSelectionOnStart = false;
                        ClearSelectionOnStop = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the string from both flags. For example, turning start on while stop is already
        /// on gives "always". The string is written to the field, so ClearSelection's setter and
        /// its switch are not entered again.
        /// </summary>
        public bool ClearSelectionOnStart
        {
            get
            {
                return _clearSelectionOnStart;
            }
            set
            {
                if (value == _clearSelectionOnStart) { return; }

                _clearSelectionOnStart = value;
                if (_clearSelectionOnStart)
                {
                    _clearSelection = _clearSelectionOnStop ? "always" : "on_activity_start";
                }
                else
                {
                    _clearSelection = _clearSelectionOnStop ? "on_activity_stop" : "disabled";
                }
                RaisePropertyChanged(nameof(ClearSelectionOnStart));
            }
        }

        /// <summary>
        /// Mirror of ClearSelectionOnStart. Turning stop off while start is on gives
        /// "on_activity_start", and turning it off with start off gives "disabled".
        /// </summary>
        public bool ClearSelectionOnStop
        {
            get
            {
                return _clearSelectionOnStop;
            }
            set
            {
                if (value == _clearSelectionOnStop) { return; }

                _clearSelectionOnStop = value;
                if (_clearSelectionOnStop)
                {
                    _clearSelection = _clearSelectionOnStart ? "always" : "on_activity_stop";
                }
                else
                {
                    _clearSelection = _clearSelectionOnStart ? "on_activity_start" : "disabled";
                }
                RaisePropertyChanged(nameof(ClearSelectionOnStop));
            }
        }

        public bool? ClearOtherZones
        {
            get
            {
                return _clearOtherZones;
            }
            set
            {
                _clearOtherZones = value;
                RaisePropertyChanged(nameof(ClearOtherZones));
            }
        }

        /// <summary>
        /// Setting it to false after construction empties the always-include selection. Null or
        /// true leave the selection alone. IsAlwaysIncludeEnabled is raised as well because it
        /// reads this flag.
        /// </summary>
        public bool? DynamicDestination
        {
            get
            {
                return _dynamicDestination;
            }
            set
            {
                _dynamicDestination = value;
                if (initDone && _dynamicDestination.HasValue && !_dynamicDestination.Value)
                {
                    SelectedAlwaysIncludeDestinations.Clear();
                }
                RaisePropertyChanged(nameof(DynamicDestination));
                RaisePropertyChanged(nameof(IsAlwaysIncludeEnabled));
            }
        }

        public bool? OneTimeEscalation
        {
            get
            {
                return _oneTimeEscalation;
            }
            set
            {
                _oneTimeEscalation = value;
                RaisePropertyChanged(nameof(OneTimeEscalation));
            }
        }

        public bool TimeoutVisible
        {
            get { return _timeoutVisible; }
            set
            {
                _timeoutVisible = value;
                RaisePropertyChanged(nameof(TimeoutVisible));
            }
        }

        /// <summary>
        /// The timeout enable box is never shown for lamp_test, even when the timeout editor itself
        /// is visible.
        /// </summary>
        public bool EnableTimeoutVisible => TimeoutVisible && !SetAction.SetupAction.Equals("lamp_test");

        public bool IsDeleteTimeoutVisible
        {
            get { return _isDeleteTimeoutVisible; }
            set
            {
                _isDeleteTimeoutVisible = value;
                RaisePropertyChanged(nameof(IsDeleteTimeoutVisible));
            }
        }

        public CollectionViewSource OnAlarmActions
        {
            get { return _onAlarmActions; }
            set
            {
                _onAlarmActions = value;
            }
        }

        public OnAlarmAction OnAlarm
        {
            get { return _onAlarm; }
            set
            {
                _onAlarm = value;
                RaisePropertyChanged(nameof(OnAlarm));
            }
        }

        /// <summary>
        /// Like IsUsePttChecked, turning record-on-PTT on forces the Toggle activator.
        /// </summary>
        public bool UsePttRecord
        {
            get
            {
                return _usePttRecord;
            }
            set
            {
                _usePttRecord = value;

                if (_usePttRecord)
                {
                    SetActivatorToToggle();
                }

                RaisePropertyChanged(nameof(UsePttRecord));
            }
        }

        /// <summary>
        /// Starts at the stored TickRepeat, which TickToneSettings caps at 120.
        /// RestoreDefaultValues sets it to defaultParams.tickRepeat.
        /// </summary>
        public uint TickRepeat
        {
            get { return _tickRepeat; }
            set
            {
                _tickRepeat = value;
                RaisePropertyChanged(nameof(TickRepeat));
            }
        }

        public uint TickOffset
        {
            get { return _tickOffset; }
            set
            {
                _tickOffset = value;
                RaisePropertyChanged(nameof(TickOffset));
            }
        }

        /// <summary>
        /// Also requires IsPriorityVisible. For call escalation, this means the Priority parameter
        /// must be checked; SelectedEscalationParametersCollectionChanged raises it for that
        /// reason.
        /// </summary>
        public bool ReplacePriorityVisible
        {
            get
            {
                return _replacePriorityVisible && IsPriorityVisible;
            }
            set
            {
                _replacePriorityVisible = value;
                RaisePropertyChanged(nameof(ReplacePriorityVisible));
            }
        }

        public CollectionViewSource PriorityLevelsList
        {
            get { return _priorityLevelsList; }
            set { _priorityLevelsList = value; }
        }

        public FaultPriorityLevel PriorityLevel
        {
            get { return _priorityLevel; }
            set
            {
                _priorityLevel = value;
                RaisePropertyChanged(nameof(PriorityLevel));
            }
        }

        public string FaultDescription
        {
            get { return _faultDescription; }
            set
            {
                _faultDescription = value;
                RaisePropertyChanged(nameof(FaultDescription));
            }
        }

        /// <summary>
        /// Each read removes any filter, so the view always shows every device, including the
        /// "Local Device" entry that ActionSpecificSettings inserts.
        /// </summary>
        public CollectionViewSource MessageSources
        {
            get
            {
                messageSources.View.Filter = null;
                return messageSources;
            }
            set
            {
                messageSources = value;
                RaisePropertyChanged(nameof(MessageSources));
            }
        }

        public DeviceEndpoint SelectedDevice
        {
            get { return selectedDevice; }
            set
            {
                selectedDevice = value;
                RaisePropertyChanged(nameof(SelectedDevice));
            }
        }

        /// <summary>
        /// custom_fault actions label their zone picker as affected zones; every other action uses
        /// the destination label.
        /// </summary>
        public string DestinationLabel
        {
            get
            {
                if (SetAction.SetupAction.Equals("custom_fault"))
                {
                    return Strings.GpiView_AffectedLabel;
                }

                return Strings.GpiView_DestinationLabel;
            }
        }

        public string TickToneLabel
        {
            get
            {
                if (IsABSystem)
                {
                    return Strings.GpiView_TickToneALabel;
                }

                return Strings.GpiView_TickToneLabel;
            }
        }

        /// <summary>
        /// Depends on the action's Name; Local Mute shows the mute id label instead of the source
        /// label.
        /// </summary>
        public string SourceLabel
        {
            get
            {
                if (Name.Equals("Local Mute"))
                {
                    return Strings.GpiView_MuteIDLabel;
                }

                return Strings.GpiView_SourceLabel;
            }
        }

        public string SourceWatermark
        {
            get
            {
                if (SourceSelectionSingle)
                {
                    return Strings.GpiView_SourceSelectorWatermarkSingle;
                }

                return Strings.GpiView_SourceSelectorWatermark;
            }
        }

        /// <summary>
        /// For group_cancel the tooltip describes clearing all zones.
        /// </summary>
        public string ZoneTooltip
        {
            get
            {
                if (SetAction.SetupAction.Equals("group_cancel"))
                {
                    return Strings.GpiView_ZoneSelectorTooltipClearAll;
                }

                return Strings.GpiView_ZoneSelectorTooltip;
            }
        }

        public string StepDestinationTooltip
        {
            get
            {
                if (Name.Equals("Volume Control"))
                {
                    return Strings.GpiView_VolumeStepDestinationTooltip;
                }

                return Strings.GpiView_AdvancedProgramStepDestinationTooltip;
            }
        }

        public string PriorityLabel => Strings.GpiView_PriorityLabel;

        /// <summary>
        /// Zone Selection shows the activity-range label; other actions show the generic priority
        /// range label.
        /// </summary>
        public string PriorityRangeLabel
        {
            get
            {
                if (Name.Equals("Zone Selection"))
                {
                    return Strings.GpiView_ShowActivityInRangeLabel;
                }

                return Strings.GpiView_PriorityRangeLabel;
            }
        }

        /// <summary>
        /// Every action whose SetupAction is group_modify is treated as a call escalation for
        /// visibility, validation and write-back.
        /// </summary>
        public bool IsCallEscalation => SetAction.SetupAction.Equals("group_modify");

        /// <summary>
        /// Reads SetAction.AdvancedOptions, which SetAdvancedOptionsParams sets during InitVM.
        /// Escalation actions never show the default switch.
        /// </summary>
        public bool IsUseDefaultVisible
        {
            get
            {
                if (IsCallEscalation)
                {
                    return false;
                }

                return SetAction.AdvancedOptions;
            }
        }

        /// <summary>
        /// Reading AudioSources reapplies its filter, so the count reflects the current action and
        /// feature. Record Message on a device that allows local sources uses the advanced source
        /// picker instead (IsAdvancedSourceVisible).
        /// </summary>
        public bool IsSourceVisible
        {
            get
            {
                if (Name.Equals("Record Message"))
                {
                    return AudioSources.View != null && AudioSources.View.Count() > 0 && !AllowLocalDeviceSources();
                }

                if (Name.Equals("Live Speech"))
                {
                    return false;
                }

                return AudioSources.View != null && AudioSources.View.Count() > 0;
            }
        }

        public bool IsSequencesVisible
        {
            get
            {
                return Name.Equals("Advanced Program Control");
            }
        }

        public bool IsStepDirectionVisible
        {
            get
            {
                return Name.Equals("Advanced Program Control") || Name.Equals("Volume Control");
            }
        }

        public bool IsStepSizeVisible
        {
            get
            {
                return Name.Equals("Volume Control");
            }
        }

        public bool IsAdvancedSourceVisible
        {
            get
            {
                return AudioSources.View != null && AudioSources.View.Count() > 0 && (IsRecallRecordOnPanelDevice() || IsActionLiveSpeech());
            }
        }

        /// <summary>
        /// Play Recorded Message on a device that allows local sources moves the device picker into
        /// the advanced section; other actions with a DeviceId show it in the main section.
        /// </summary>
        public bool IsMessageSourceVisible
        {
            get
            {
                return SetAction.DeviceId != null && !IsRecallControlOnPanelDevice();
            }
        }

        public bool IsAdvancedMessageSourceVisible
        {
            get
            {
                return SetAction.DeviceId != null && IsRecallControlOnPanelDevice();
            }
        }

        /// <summary>
        /// Record Message shows feedback in the advanced section, and every other action that
        /// carries AudioFeedback shows it in the main section.
        /// </summary>
        public bool IsAudioFeedbackVisible
        {
            get
            {
                return SetAction.AudioFeedback != null && !Name.Equals("Record Message");
            }
        }

        public bool IsAdvancedAudioFeedbackVisible
        {
            get
            {
                return SetAction.AudioFeedback != null && Name.Equals("Record Message");
            }
        }

        public bool IsAdvancedTimeoutVisible
        {
            get
            {
                return SetAction.Timeout.HasValue && !Name.Equals("Record Message");
            }
        }

        /// <summary>
        /// Checks run in order, so the escalation rule overrides the rest. For other actions the
        /// picker appears only when the filtered destination view has at least one entry; reading
        /// Destinations also reapplies its filter. The group_cancel rule compares the feature's
        /// display name "All", not its value.
        /// </summary>
        public bool IsDestinationVisible
        {
            get
            {
                if (IsCallEscalation)
                {
                    return SelectedEscalationParameters.Contains("Destination");
                }

                if (IsOnActionCall && Name.Equals("Record Message"))
                {
                    return false;
                }

                if (Name.Equals("Volume Control") || Name.Equals("Advanced Program Control"))
                {
                    return false;
                }

                if (Name.Equals("Live Speech") && SetAction.SetupAction.Equals("group_cancel"))
                {
                    return false;
                }

                if (SetAction.SetupAction.Equals("group_cancel") && SelectedFeatureType.Name.Equals("All"))
                {
                    return false;
                }

                return Destinations.View != null && Destinations.View.Count() > 0;
            }
        }

        /// <summary>
        /// Local Mute is the only action name that hides the always-include picker.
        /// </summary>
        public bool IsAlwaysDestinationVisible => !Name.Equals("Local Mute");

        public bool IsStepDestinationVisible => Name.Equals("Volume Control") || Name.Equals("Advanced Program Control");

        public bool IsAudioCodecVisible => Name.Equals("Advanced Program Control");

        /// <summary>
        /// Ordinary actions show priority when they carry a Priority value. Escalations show it
        /// when "Priority" is checked.
        /// </summary>
        public bool IsPriorityVisible
        {
            get
            {
                if (!IsCallEscalation)
                {
                    return SetAction.Priority.HasValue;
                }
                return SelectedEscalationParameters.Contains("Priority");
            }
        }

        /// <summary>
        /// Ordinary actions show the chime picker when they carry a Chime value. Escalations show
        /// it when "Chime" is checked.
        /// </summary>
        public bool IsChimeVisible
        {
            get
            {
                if (!IsCallEscalation)
                {
                    return SetAction.Chime != null;
                }
                return SelectedEscalationParameters.Contains("Chime");
            }
        }

        /// <summary>
        /// These flags read the advanced escalation selection by display string. The same strings
        /// are written by SetEscalationParameters and read again by
        /// ResetAdvancedValuesIfNotEscalated and OnFinishCmd, so renaming one means renaming it in
        /// all of them.
        /// </summary>
        public bool IsPTTEscalated => SelectedEscalationParametersAdvanced.Contains("Wait for PTT");

        public bool IsVolumeEscalated => SelectedEscalationParametersAdvanced.Contains("Volume");

        public bool IsPreSelectedZonesEscalated => SelectedEscalationParametersAdvanced.Contains("Override pre-selected Zones");

        public bool IsOnBusyEscalated => SelectedEscalationParametersAdvanced.Contains("On Busy");

        public bool IsOnInterrupEscalated => SelectedEscalationParametersAdvanced.Contains("On Interrupt");

        public bool IsReleaseDelayEscalated => SelectedEscalationParametersAdvanced.Contains("Release Delay");

        public bool IsExternalAudioSelectionVisible => IsActionProgramControl();

        public int HighPriority
        {
            get { return highPriority; }
            set
            {
                highPriority = value;
                RaisePropertyChanged(nameof(HighPriority));
            }
        }

        public int LowPriority
        {
            get { return lowPriority; }
            set
            {
                lowPriority = value;
                RaisePropertyChanged(nameof(LowPriority));
            }
        }

        /// <summary>
        /// A priority range applies to zone_select actions and to group_cancel actions whose
        /// feature value is not "all", unless the action is the default PTT stop key. OnFinishCmd
        /// writes HighPriority and LowPriority only in these cases and clears them otherwise.
        /// </summary>
        public bool UsePriorityRange
        {
            get
            {
                if (SetAction.SetupAction.Equals("group_cancel") && SelectedFeatureType != null &&
                    !SelectedFeatureType.Value.Equals("all") && !IsDefaultPTTStopKey())
                {
                    return true;
                }

                if (SetAction.SetupAction.Equals("zone_select"))
                {
                    return true;
                }

                return false;
            }
        }

        public bool? IsAlarm
        {
            get { return isAlarm; }
            set
            {
                isAlarm = value;
                RaisePropertyChanged(nameof(IsAlarm));
            }
        }

        /// <summary>
        /// The filter is installed once. On a non-AB system only the domain_A entry stays visible;
        /// InitVM also forces that entry.
        /// </summary>
        public CollectionViewSource DomainStatusList
        {
            get
            {
                if (domainStatusList.View.Filter == null)
                {
                    domainStatusList.View.Filter = DomainStatusFilter;
                }
                return domainStatusList;
            }
            set
            {
                domainStatusList = value;
            }
        }

        public DomainStatus SelectedDomain
        {
            get { return selectedDomain; }
            set
            {
                selectedDomain = value;
                RaisePropertyChanged(nameof(SelectedDomain));
            }
        }

        public uint ModifyTimeout
        {
            get { return modifyTimeout; }
            set
            {
                modifyTimeout = value;
                RaisePropertyChanged(nameof(ModifyTimeout));
            }
        }

        /// <summary>
        /// Needs a loaded DynamicDestination value, and appears only for group_cancel and
        /// volume_step actions.
        /// </summary>
        public bool ShowDynamicDestination
        {
            get
            {
                return DynamicDestination.HasValue && (SetAction.SetupAction.Equals("group_cancel") || SetAction.SetupAction.Equals("volume_step"));
            }
        }

        public bool ExpandAdvancedOptions
        {
            get { return expandAdvancedOptions; }
            set
            {
                expandAdvancedOptions = value;
                RaisePropertyChanged(nameof(ExpandAdvancedOptions));
            }
        }

        /// <summary>
        /// Shown when the action carries UsePttRecord, except on nodes with the IsOnTkis flag and
        /// on call action nodes.
        /// </summary>
        public bool IsRecordPttVisible => SetAction.UsePttRecord != null && !IsOnTkis && !IsOnActionCall;

        /// <summary>
        /// Live Speech on a node that is itself a PTT item hides the PTT option. Otherwise it is
        /// shown when the action carries UsePtt, except on CI and on nodes with the IsOnTkis flag.
        /// </summary>
        public bool IsPttVisible
        {
            get
            {
                if (Name.Equals("Live Speech"))
                {
                    return SetAction.UsePtt != null && !IsOnCI && !IsOnTkis && !_item.IsPTT;
                }
                return SetAction.UsePtt != null && !IsOnCI && !IsOnTkis;
            }
        }

        /// <summary>
        /// Shown for every action that carries Repetitions except the Alarm action name.
        /// </summary>
        public bool IsRepetitionVisible
        {
            get
            {
                return SetAction.Repetitions != null && !Name.Equals("Alarm");
            }
        }

        public CollectionViewSource EscalationParametersList
        {
            get { return escalationParametersList; }
            set
            {
                escalationParametersList = value;
            }
        }

        public ObservableCollection<string> SelectedEscalationParameters { set; get; }

        public CollectionViewSource EscalationParametersListAdvanced
        {
            get { return escalationParametersListAdvanced; }
            set
            {
                escalationParametersListAdvanced = value;
            }
        }

        public ObservableCollection<string> SelectedEscalationParametersAdvanced { set; get; }

        /// <summary>
        /// Each read reapplies the amplifier filter for the root endpoint's model and AB system.
        /// </summary>
        public CollectionViewSource AmplifierList
        {
            get
            {
                SetAmplifierFilter();
                return amplifierList;
            }
            set
            {
                amplifierList = value;
            }
        }

        public AmplifierEndpoint SelectedAmplifier
        {
            get { return selectedAmplifier; }
            set
            {
                selectedAmplifier = value;
                RaisePropertyChanged(nameof(SelectedAmplifier));
            }
        }

        /// <summary>
        /// backup_request actions can never be copied, whatever CanActionBeCopied returns.
        /// </summary>
        public bool IsCopyVisible => ItemNotDropped && !"backup_request".Equals(SetAction.SetupAction);

        /// <summary>
        /// Counts the selected keys in the zone range 9001–9250; other destinations are left out.
        /// IsZone parses every key, so a non-numeric key throws. The sort has no effect on the
        /// count.
        /// </summary>
        private int SelectedDestinationsCount => SelectedDestinations.OrderBy(x => x.Key).Where(x => IsZone(x.Key)).ToArray().Length;

        #endregion

        /// <summary>
        /// Reload input action on cancel
        /// </summary>
        public void ReloadInputAction()
        {
            // Asks for the stored action at this node's XPath with a "RequestInputAction;<xpath>"
            // notification. If the reply is not null, RequestInputActionCallBack replaces
            // SetAction and reruns InitVM.
            var msg = new NotificationMessageAction<InputAction>(string.Format("RequestInputAction;{0}", _item.XPath), RequestInputActionCallBack);
            Messenger.Default.Send(msg);
        }

        #region Command Properties

        /// <summary>
        /// Gets the Finish Command.
        /// </summary>
        public RelayCommand<UserControl> FinishCommand
        {
            get
            {
                // Created on first read. CanFinish decides whether Finish is enabled, and
                // OnFinishCmd does the write-back.
                return _finishCommand ?? (_finishCommand = new RelayCommand<UserControl>(OnFinishCmd, CanFinish));
            }
        }

        /// <summary>
        /// Gets the Cancel Command.
        /// </summary>
        public RelayCommand<UserControl> CancelCommand
        {
            get
            {
                // CanCancel allows Cancel for a freshly dropped action at any time, and otherwise
                // only while there are pending changes.
                return _cancelCommand ?? (_cancelCommand = new RelayCommand<UserControl>(OnCancelCmd, CanCancel));
            }
        }

        /// <summary>
        /// The bool parameter is the new check state of the all-zones box.
        /// </summary>
        public RelayCommand<bool> AllZonesCommand
        {
            get
            {
                return _allZonesCommand ?? (_allZonesCommand = new RelayCommand<bool>(OnAllZonesChangedCmd));
            }
        }

        public RelayCommand<bool> SetLoopCommand
        {
            get
            {
                return _setLoopCommand ?? (_setLoopCommand =
                    new RelayCommand<bool>(OnSetLoopCmd)
                    );
            }
        }

        public RelayCommand CopyCommand
        {
            get
            {
                return _copyCommand ?? (_copyCommand =
                    new RelayCommand(ExecuteCopyCommand, CanExecuteCopyCommand)
                );
            }
        }


        #endregion

        /// <summary>
        /// Used when the action stores no Activation. On an AB system, rack devices default to
        /// Start. Otherwise the action's Polarity, when set, names the activator, else Toggle.
        /// Matching ignores case, so a polarity of "stop" selects "Stop". A name that matches
        /// nothing leaves SelectedActivator null, which blocks Finish while activation is visible.
        /// </summary>
        private void SetDefaultActivator()
        {
            var defaultActivator = IsOnRackDevice && IsABSystem ? "start" : "toggle";

            if (!string.IsNullOrEmpty(SetAction.Polarity))
            {
                defaultActivator = IsOnRackDevice && IsABSystem ? "start" : SetAction.Polarity;
            }

            SelectedActivator = (_activators.Source as List<AlarmActivator>)?.FirstOrDefault(x => x.Name.Equals(defaultActivator, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Only switches when the current activator is missing or is not Toggle, so
        /// ResetReleaseDelay is not run again for an activator that is already Toggle.
        /// </summary>
        private void SetActivatorToToggle()
        {
            if (SelectedActivator == null || SelectedActivator.Trigger != AlarmActivation.Toggle)
            {
                SelectedActivator = (_activators.Source as List<AlarmActivator>)?.FirstOrDefault(x => x.Name.Equals("toggle", StringComparison.CurrentCultureIgnoreCase));
            }
        }

        /// <summary>
        /// A null reply keeps the current action and every loaded value.
        /// </summary>
        private void RequestInputActionCallBack(InputAction inputAction)
        {
            if (inputAction != null)
            {
                SetAction = inputAction;
                InitVM();
            }
        }

        private void InitVM()
        {
            // Loads SetAction into the bound properties. It runs from the constructor, after a
            // reload and after Cancel. The steps that decide visibility and insert synthetic list
            // entries come first, so the later lookups can find those entries.
            // DefaultParametersOptions runs near the end so that it snapshots the loaded values.
            SiAuto.Main.LogObject(Level.Debug, "InitVM SetAction", SetAction);

            // Nodes in the IsTriggerHidden group get an empty trigger list; all others get "On
            // Action" and "Off Action".
            if (IsTriggerHidden())
            {
                _trigger = new CollectionViewSource
                {
                    Source = GetActions(addActions: false)
                };
            }
            else
            {
                _trigger = new CollectionViewSource
                {
                    Source = GetActions(addActions: true)
                };

                // The stored TriggerAction is used only when it equals one of the two entries.
                // Otherwise TriggerAction keeps whatever value it already had.
                foreach (string action in _trigger.Source as ICollection<string>)
                {
                    if (action.Equals(SetAction.TriggerAction))
                    {
                        TriggerAction = action;
                        break;
                    }
                }
            }

            // Escalation parameters are loaded here, before Priority, ReleaseDelay and the timeout
            // values. On a rerun, initDone is true, so refilling the parameter lists runs the
            // reset handlers. The values loaded afterwards then overwrite those resets.
            ActionSpecificSettings();
            HideOptionsForDAK();

            // The default PTT stop key is a group_cancel whose only source is "_local"; it gets a
            // fixed description.
            if (IsDefaultPTTStopKey())
            {
                ((PaComponent)SetAction).Description = Strings.GpiView_DefaultPttStopLabel;
            }

            // Actions that declare no destinations get a null destination source.
            // SelectedDestinationsCollectionChanged returns early when the source is null.
            if (SetAction.Destination == false || SetAction.Affected == false)
            {
                _destinations.Source = null;
            }

            if (SetAction.ClearSelection != null)
            {
                ClearSelection = SetAction.ClearSelection;
            }

            if (SetAction.ClearOtherZones != null)
            {
                ClearOtherZones = SetAction.ClearOtherZones;
            }

            // Loading a stored value also fixes the restorable default at false. Actions without
            // the value keep a null default, so restoring defaults leaves the field null.
            if (SetAction.DynamicDestination != null)
            {
                DynamicDestination = SetAction.DynamicDestination;
                defaultParams.dynamicDestination = false;
            }

            if (SetAction.OneTimeEscalation != null)
            {
                OneTimeEscalation = SetAction.OneTimeEscalation;
                defaultParams.oneTimeEscalation = false;
            }

            // Also sets the codec and its default. SetAction.AdvancedOptions is decided here, and
            // IsUseDefaultVisible reads it.
            SetAdvancedOptionsParams();

            if (SetAction.Priority.HasValue)
            {
                Priority = SetAction.Priority.Value;
            }

            if (SetAction.Replace != null)
            {
                Replace = SetAction.Replace.Value;
            }

            if (SetAction.ReleaseDelay.HasValue)
            {
                ReleaseDelay = (int)SetAction.ReleaseDelay.Value;
            }

            // TimeoutSettings sets the bounds before it loads Timeout. A stored timeout is
            // therefore clamped to the range of this action type.
            TimeoutSettings();

            // Runs before the source lookups. Tick tone pickers search the tick tone lists by file
            // name, and a Tick Tone action on a single system gets its fixed description.
            TickToneSettings();
            ReplacePrioritySettings();
            DeviceSourceSelection();

            if (!string.IsNullOrEmpty(SetAction.OnBusy))
            {
                SelectedOnBusyAction = SetAction.OnBusy;
            }

            if (!string.IsNullOrEmpty(SetAction.OnInterrupt))
            {
                SelectedOnInterruptAction = SetAction.OnInterrupt;
            }

            // Must run before the AudioSources getter is first used. SetAudioSourceFilter branches
            // on the AlarmId, MessageId, ProgramId, MuteID and LineId values filled in here.
            SelectedSourceOperations();

            // Zero repetitions is read as looping, so a stored 0 ticks the loop box and a stored 3
            // leaves it clear. OnSetLoopCmd writes the same encoding.
            if (SetAction.Repetitions.HasValue)
            {
                Repetitions = SetAction.Repetitions.Value;
                IsLoopChecked = Repetitions == 0;
            }

            if (SetAction.VolumeOffset.HasValue)
            {
                VolumeOffset = SetAction.VolumeOffset.Value;
            }

            // Runs after ReleaseDelay has been loaded. If the stored or default activator is
            // Start, ResetReleaseDelay then sets ReleaseDelay back to 0.
            SetPttAndActivators();

            // With single zone mode on, the first destination in dictionary order whose key is
            // among the stored zones is selected.
            if (SetAction.SingleZone != null)
            {
                SingleZoneSelect = SetAction.SingleZone.Value;
                if (SingleZoneSelect)
                {
                    SelectedDestinations.Clear();
                    foreach (var item in _destinations.Source as Dictionary<string, string>)
                    {
                        if (SetAction.Zones.Contains(item.Key))
                        {
                            SelectedDestinations.Add(item);
                            break;
                        }
                    }
                }
            }

            // Destinations are loaded before always-include. SelectedDestinationsCollectionChanged
            // clears always-include whenever zones are selected without dynamic destination, so
            // the opposite order would wipe the loaded always-include zones. Each helper clears
            // its collection, attaches its handler and then adds the stored entries.
            SetSelectedDestinationsSettings();
            SetSelectedAlsoIncludeSettings();
            SetSelectedAlwaysIncludeSettings();

            if (SetAction.Feature != null || SetAction.SetupAction.Equals("group_cancel")) // No feature is interpreted as "All"
            {
                SetSelectedFeature();
            }

            // Matches the stored string against the OnAlarmCancel enum name of each entry, such as
            // "cancel_start".
            if (SetAction.OnAlarm != null)
            {
                foreach (OnAlarmAction onAlarmAction in _onAlarmActions.Source as ICollection<OnAlarmAction>)
                {
                    if (onAlarmAction.Action.ToString().Equals(SetAction.OnAlarm))
                    {
                        OnAlarm = onAlarmAction;
                        break;
                    }
                }
            }

            // These lookups search the endpoint, priority level, chime and feedback lists by
            // stored id. A stored id that matches nothing leaves the selection as it was, except
            // where the helper clears it.
            ExternalDeviceSelection();
            PriorityLevelSelection();
            ChimeSelection();
            AudioFeedbackSelection();

            if (SetAction.FaultDescription != null)
            {
                FaultDescription = SetAction.FaultDescription;
            }

            if (SetAction.HighPriority != null)
            {
                HighPriority = SetAction.HighPriority.Value;
            }

            if (SetAction.LowPriority != null)
            {
                LowPriority = SetAction.LowPriority.Value;
            }

            // Loading a stored IsAlarm fixes the restorable default at false; actions without the
            // value keep a null default.
            if (SetAction.IsAlarm != null)
            {
                IsAlarm = SetAction.IsAlarm.Value;
                defaultParams.isAlarm = false;
            }

            if (!string.IsNullOrEmpty(SetAction.Domain))
            {
                var findDomain = SetAction.Domain;

                // On a non-AB system, System A is selected whatever domain is stored, in line with
                // DomainStatusFilter.
                if (!IsABSystem)
                {
                    findDomain = "domain_A";
                }

                foreach (DomainStatus domainStatus in domainStatusList.Source as ICollection<DomainStatus>)
                {
                    if (domainStatus.Domain.ToString().Equals(findDomain))
                    {
                        SelectedDomain = domainStatus;
                        break;
                    }
                }
            }

            // Must come after every value above has been loaded, because it snapshots them as the
            // defaults to restore.
            DefaultParametersOptions();
            // SetAction.UserComment must not be null. An empty comment falls back to the node's
            // own comment.
            UserComment = SetAction.UserComment.Length > 0 ? SetAction.UserComment : _item.UserComment;

            if (string.IsNullOrEmpty(((PaComponent)SetAction).Description))
            {
                SetAction.SetDescription();
            }

            AmplifierSelection();

            // Every setter above has set PendingChanges through RaisePropertyChanged, so it is
            // reset here. An action that already exists starts clean. A new action counts as
            // pending only when it already passes CanFinish, so an unchanged but valid drop can
            // still be cancelled.
            if (((PAConfigData.Actions.Action)SetAction).AlreadyExists)
            {
                PendingChanges = false;
            }
            else
            {
                PendingChanges = CanFinish(null);
            }
        }

        private bool IsTriggerHidden()
        {
            // Nodes for which this holds show no trigger choice. The flags come from
            // SetNodeBasedProperties and the node item's own type properties.
            return
                IsOnCI ||
                IsOnDAK ||
                IsOnCIO ||
                _item.IsCI ||
                _item.IsCIO ||
                IsOnActionCall ||
                _item.IsModbusEvent ||
                _item.IsModbusEventAction ||
                IsOnVAD
                ;
        }

        private void ActionSpecificSettings()
        {
            // Activation visibility is set before anything else, because CanFinish and
            // SetupActivation read it.
            SetActivationVisibility();

            // group_cancel allows several sources and loads the stored list. SetSelectedFeature
            // loads it again later in InitVM.
            if (SetAction.SetupAction.Equals("group_cancel"))
            {
                SetEmptyText();
                SourceSelectionSingle = false; // Allow multiple selection on "Cancel"
                SetSources();
            }
            else if (SetAction.SetupAction.Equals("source_step"))
            {
                // source_step loads the sequence through FindProgramSequence, which looks up the
                // number first and then falls back to matching sources. Single throws unless the
                // stored StepDirection equals exactly one direction value, "up" or "down".
                SelectedProgramSequence = FindProgramSequence(SetAction.SequenceSources, SetAction.SequenceNumber);
                SelectedStepDirection = ((List<FeatureType>)StepDirections.Source).Single(x => x.Value == SetAction.StepDirection);
                DisableStepRollover = SetAction.DisableStepRollover;
            }
            else if (SetAction.SetupAction.Equals("volume_step"))
            {
                // volume_step actions must carry StepSize and MinStepVolume; casting a missing
                // value throws.
                StepSize = (uint)SetAction.StepSize;
                MinStepVolume = (int)SetAction.MinStepVolume;
                SelectedStepDirection = ((List<FeatureType>)StepDirections.Source).Single(x => x.Value == SetAction.StepDirection);
            }
            else if (IsCallEscalation)
            {
                SetEscalationParameters();
            }

            // Record Message first removes the "None" feedback entry, so that
            // AddSourceAndFeedbackItems can choose between "None" and the device output for this
            // device.
            if (Name.Equals("Record Message"))
            {
                RemoveItemFromFeedbackList(NoneSource);
                AddSourceAndFeedbackItems();
            }
            else if (Name.Equals("Play Recorded Message") && AllowLocalDeviceSources())
            {
                // Play Recorded Message on a device that allows local sources gets a "Local
                // Device" entry with an empty Username at the head of the device list.
                // DeviceEndpointComparer stops a rerun of InitVM from adding it twice.
                var comparer = new DeviceEndpointComparer();
                var newItem = new DeviceEndpoint() { DisplayName = MessageSource, Username = "" };
                var devices = (IList<DeviceEndpoint>)messageSources.Source;
                if (!devices.Contains(newItem, comparer))
                {
                    devices.Insert(0, newItem);
                }
            }
            else if (Name.Equals("Live Speech"))
            {
                // The device output entry is removed and then added again, so it ends up first in
                // the feedback list.
                RemoveItemFromAudioSourceList(DeviceAudioInputName);
                RemoveItemFromFeedbackList(DeviceAudioOutputName);
                AddItemToFeedbackList(DeviceAudioOutputName);
            }
            else
            {
                RemoveItemFromAudioSourceList(DeviceAudioInputName);
            }
        }

        private ProgramSequence FindProgramSequence(List<string> sequenceSources, uint sequenceNumber)
        {
            // A missing source list or a sequence number of 0 means no sequence is stored.
            if (sequenceSources == null || sequenceNumber == 0)
            {
                return null;
            }

            var sequences = (IList<ProgramSequence>)ProgramSequences.Source;
            var sequenceByNumber = sequences.FirstOrDefault(x => x.SequenceNumber == sequenceNumber);
            if (sequenceByNumber != null)
            {
                return sequenceByNumber;
            }

            // Fallback: a sequence matches when the usernames of its audio programs equal the
            // stored sources in the same order. For example, stored ["p1","p2"] matches a sequence
            // with programs p1 then p2, but not p2 then p1.
            SiAuto.Main.LogWarning("Sequence Number not found, trying to compare sequences");

            foreach (var item in sequences)
            {
                var programSources = new List<string>();

                foreach (var program in item.AudioPrograms)
                {
                    programSources.Add(program.UserName);
                }

                if (programSources.SequenceEqual(sequenceSources))
                {
                    return item;
                }
            }

            return null;
        }

        private void SetActivationVisibility()
        {
            // Activation is hidden for DAK, CI, CIO, VAD and Modbus event nodes and for actions
            // that report no activation. Hidden activation makes SetupActivation store "toggle"
            // and skips the activator check in CanFinish.
            IsActivationVisible = true;
            if (_item.IsDAK || _item.IsCI || _item.IsCIO || _item.IsVAD || _item.IsModbusEvent || !SetAction.ActionHasActivation())
            {
                IsActivationVisible = false;
            }
        }

        private void AddSourceAndFeedbackItems()
        {
            // On a device that allows local sources, the device input becomes a selectable source.
            // Feedback is then "None" for root endpoints whose model starts with either of the two
            // listed prefixes, and the device output for all others. On other devices the device
            // input is removed and only "None" is offered as feedback.
            if (AllowLocalDeviceSources())
            {
                AddItemToAudioSourceList(DeviceAudioInputName);
                var endpointItem = _item.RootNodeItem as EndpointItem;
                if (endpointItem != null)
                {
                    if (endpointItem.DeviceModel.StartsWith("EAPFX") || endpointItem.DeviceModel.StartsWith("EAPII"))
                    {
                        AddItemToFeedbackList(NoneSource);
                        return;
                    }
                }

                AddItemToFeedbackList(DeviceAudioOutputName);
            }
            else
            {
                RemoveItemFromAudioSourceList(DeviceAudioInputName);
                AddItemToFeedbackList(NoneSource);
            }
        }

        private void AddItemToAudioSourceList(string displayName)
        {
            // Inserts at index 0 unless AudioSourceComparer finds an equal entry, so reruns do not
            // duplicate it. _audioSources and _chimeSources share one list, so the entry is in the
            // chime source too, where ChimeFilter hides it.
            var comparer = new AudioSourceComparer();
            var newItem = new AudioSource()
            {
                DisplayName = displayName,
                Source = PaSource.source_line,
                UserName = ""
            };
            var sources = (IList<AudioSource>)_audioSources.Source;
            if (!sources.Contains(newItem, comparer))
            {
                sources.Insert(0, newItem);
            }
        }

        private void RemoveItemFromAudioSourceList(string displayName)
        {
            // Builds the same shape of entry as AddItemToAudioSourceList so that the comparer can
            // find it, and removes it only when found.
            var comparer = new AudioSourceComparer();
            var newItem = new AudioSource()
            {
                DisplayName = displayName,
                Source = PaSource.source_line,
                UserName = ""
            };
            var sources = (IList<AudioSource>)_audioSources.Source;
            if (sources.Contains(newItem, comparer))
            {
                sources.Remove(newItem);
            }
        }

        private void AddItemToFeedbackList(string displayName)
        {
            // Feedback entries are output sources; OutputLineFilter shows them as long as the
            // display name does not end in "ch1".
            var comparer = new AudioSourceComparer();
            var newItem = new AudioSource()
            {
                DisplayName = displayName,
                Source = PaSource.source_output,
                UserName = ""
            };
            var sources = (IList<AudioSource>)_audioFeedbackSources.Source;
            if (!sources.Contains(newItem, comparer))
            {
                sources.Insert(0, newItem);
            }
        }

        private void RemoveItemFromFeedbackList(string displayName)
        {
            var comparer = new AudioSourceComparer();
            var newItem = new AudioSource()
            {
                DisplayName = displayName,
                Source = PaSource.source_output,
                UserName = ""
            };

            var sources = (IList<AudioSource>)_audioFeedbackSources.Source;
            if (sources.Contains(newItem, comparer))
            {
                sources.Remove(newItem);
            }
        }


        private void DefaultParametersOptions()
        {
            // Source, feedback and message device defaults are the empty id. Restoring them clears
            // the source and selects the synthetic feedback and "Local Device" entries.
            defaultParams.selectedSource = string.Empty;
            defaultParams.audioFeedback = string.Empty;
            defaultParams.selectedMessageSource = string.Empty;

            // A Record Message action on a device that allows local sources, with a source that
            // has a non-empty UserName selected, is switched off default parameters on the action
            // itself. UseDefaultParams below then becomes false and the advanced options start
            // expanded.
            if (IsRecallRecordOnPanelDevice() && SelectedSource != null && !string.IsNullOrEmpty(SelectedSource.UserName))
            {
                SetAction.UseDefaultParameters = false;
            }

            // The current values become the defaults to restore. They are snapshotted only when
            // the action uses default parameters; otherwise the per-type defaults set earlier in
            // InitVM remain.
            if (SetAction.UseDefaultParameters)
            {
                defaultParams.usePtt = IsUsePttChecked;
                defaultParams.volumeOffset = VolumeOffset;
                defaultParams.onBusy = SelectedOnBusyAction;
                defaultParams.onInterrupt = SelectedOnInterruptAction;
                defaultParams.releaseDelay = ReleaseDelay;
                defaultParams.dynamicDestination = DynamicDestination;
                defaultParams.oneTimeEscalation = OneTimeEscalation;
                defaultParams.onAlarm = OnAlarm;
                defaultParams.timeout = Timeout;
                defaultParams.enableTimeout = UseTimeout;
                defaultParams.isAlarm = IsAlarm;
                defaultParams.deleteTimeout = DeleteTimeout;
                defaultParams.enableDeleteTimeout = UseDeleteTimeout;
                defaultParams.externalAudio = ExternalAudio;
                defaultParams.audioCodec = AudioCodec;
            }

            // A change from false to true runs RestoreDefaultValues, which writes the snapshot
            // back and fills null OnBusy and OnInterrupt values with the per-name defaults.
            UseDefaultParams = SetAction.UseDefaultParameters;
            ExpandAdvancedOptions = !SetAction.UseDefaultParameters;
        }

        /// <summary>
        /// Stored PTT flags are loaded before the activator, so SetActivatorToToggle may run first.
        /// The stored Activation, matched ignoring case, then replaces that choice.
        /// </summary>
        private void SetPttAndActivators()
        {
            if (SetAction.UsePtt != null)
            {
                IsUsePttChecked = SetAction.UsePtt.Value;
            }

            if (SetAction.UsePttRecord != null)
            {
                UsePttRecord = SetAction.UsePttRecord.Value;
            }

            if (SetAction.Activation != null)
            {
                foreach (AlarmActivator alarmActivator in _activators.Source as ICollection<AlarmActivator>)
                {
                    if (alarmActivator.Name.Equals(SetAction.Activation, StringComparison.CurrentCultureIgnoreCase))
                    {
                        SelectedActivator = alarmActivator;
                        break;
                    }
                }
            }
            else
            {
                SetDefaultActivator();
            }
        }

        private void HideOptionsForDAK()
        {
            // On DAK nodes, Line Measurement and Tick Tone actions lose their source id, so
            // SelectedSourceOperations finds nothing to select.
            if (IsOnDAK)
            {
                if (Name.Equals("Line Measurement") || Name.Equals("Tick Tone"))
                {
                    SetAction.SourceId = null;
                }
            }
        }

        private void PriorityLevelSelection()
        {
            // Matches the stored string against the FaultPriority enum name, such as "crit".
            if (SetAction.PriorityLevel != null)
            {
                foreach (FaultPriorityLevel faultPriorityLevel in _priorityLevelsList.Source as ICollection<FaultPriorityLevel>)
                {
                    if (faultPriorityLevel.Priority.ToString().Equals(SetAction.PriorityLevel))
                    {
                        PriorityLevel = faultPriorityLevel;
                        break;
                    }
                }
            }
        }

        private void ExternalDeviceSelection()
        {
            // Selects the external endpoint whose Username equals the stored Endpoint. OnFinishCmd
            // writes the selection back.
            if (!string.IsNullOrEmpty(SetAction.Endpoint))
            {
                foreach (ExternalEndpoint externalEndpoint in _externalEndpoints.Source as ICollection<ExternalEndpoint>)
                {
                    if (externalEndpoint.Username.Equals(SetAction.Endpoint))
                    {
                        SelectedEndpoint = externalEndpoint;
                        break;
                    }
                }
            }
        }

        private bool IsRecallRecordOnPanelDevice()
        {
            return Name.Equals("Record Message") && AllowLocalDeviceSources();
        }

        private bool IsRecallControlOnPanelDevice()
        {
            return Name.Equals("Play Recorded Message") && AllowLocalDeviceSources();
        }

        /// <summary>
        /// Devices with any of the IsOnTkis, IsOnTkie, IsOnEna or IsOnEsc flags cannot use the
        /// device's own audio as a source or feedback.
        /// </summary>
        private bool AllowLocalDeviceSources()
        {
            return !IsOnTkis && !IsOnTkie && !IsOnEna && !IsOnEsc;
        }

        private void ChimeSelection()
        {
            // An empty stored chime clears the picker, so a chime from an earlier load does not
            // carry over.
            if (!string.IsNullOrEmpty(SetAction.Chime))
            {
                foreach (AudioSource audioSource in _chimeSources.Source as ICollection<AudioSource>)
                {
                    if (audioSource.UserName.Equals(SetAction.Chime))
                    {
                        SelectedChime = audioSource;
                        break;
                    }
                }
            }
            else
            {
                SelectedChime = null;
            }
        }

        private void AudioFeedbackSelection()
        {
            // Record Message and Live Speech without stored feedback select the synthetic entry
            // with the empty UserName. Other actions without stored feedback clear the picker.
            if (!string.IsNullOrEmpty(SetAction.AudioFeedback))
            {
                SetSelectedAudioFeedbackFromID(SetAction.AudioFeedback);
            }
            else if (Name.Equals("Record Message") || Name.Equals("Live Speech"))
            {
                SetSelectedAudioFeedbackFromID("");
            }
            else
            {
                SelectedAudioFeedback = null;
            }
        }

        private void TickToneSettings()
        {
            // The stored TickRepeat is capped at 120 on the action itself; a stored 150 becomes
            // 120 in both SetAction and TickRepeat. The restorable defaults 10 and 1 are set only
            // for actions that carry repeat and offset values.
            if (SetAction.TickRepeat != null)
            {
                if (SetAction.TickRepeat > 120)
                {
                    SetAction.TickRepeat = 120;
                }

                TickRepeat = (uint)SetAction.TickRepeat;
                defaultParams.tickRepeat = 10;
            }

            if (SetAction.TickOffsetB != null)
            {
                TickOffset = (uint)SetAction.TickOffsetB;
                defaultParams.tickOffset = 1;
            }

            if (!string.IsNullOrEmpty(SetAction.TickA))
            {
                foreach (MessageFileAudioSource audioSource in _tickToneSourcesA.Source as ICollection<MessageFileAudioSource>)
                {
                    if (audioSource.FileName.Equals(SetAction.TickA))
                    {
                        SelectedTickToneA = audioSource;
                        break;
                    }
                }
            }

            // The B tone is loaded only on AB systems; on a single system it stays unselected.
            if (!string.IsNullOrEmpty(SetAction.TickB) && IsABSystem)
            {
                foreach (MessageFileAudioSource audioSource in _tickToneSourcesB.Source as ICollection<MessageFileAudioSource>)
                {
                    if (audioSource.FileName.Equals(SetAction.TickB))
                    {
                        SelectedTickToneB = audioSource;
                        break;
                    }
                }
            }

            if (Name == "Tick Tone" && !IsABSystem)
            {
                ((PaComponent)SetAction).Description = Strings.InputAction_SingleSystemTickToneDescription;
            }
        }

        private void DeviceSourceSelection()
        {
            // Play Recorded Message without a stored device selects the "Local Device" entry
            // inserted with an empty Username, if it was inserted.
            if (!string.IsNullOrEmpty(SetAction.DeviceId))
            {
                SetSelectedDeviceFromID(SetAction.DeviceId);
            }
            else if (Name.Equals("Play Recorded Message"))
            {
                SetSelectedDeviceFromID("");
            }
        }

        private void SetSelectedDeviceFromID(string ID)
        {
            // A lookup that finds nothing keeps the current selection.
            var foundDevice = ((ICollection<DeviceEndpoint>)messageSources.Source).Where(x => x.Username.Equals(ID)).FirstOrDefault();
            if (foundDevice != null)
            {
                SelectedDevice = foundDevice;
            }
        }

        private void ReplacePrioritySettings()
        {
            // Priority replace is offered only for actions that carry a priority, and never for
            // the four action names listed.
            if (SetAction.Priority == null || Name.Equals("Tick Tone") || Name.Equals("Local Mute") || Name.Equals("Line Measurement") || Name.Equals("Advanced Program Control"))
            {
                ReplacePriorityVisible = false;
            }
            else
            {
                ReplacePriorityVisible = true;
            }
        }

        private void SelectedSourceOperations()
        {
            // The source id prefix decides which typed id field receives it (a source of no such
            // prefix goes to LineId, as InputAction.SourceId stores it), and a later match in the
            // list below overrides an earlier SelectedSource.
            if (SetAction.SourceId != null && !Name.Equals("Live Speech"))
            {
                if (Regex.Match(SetAction.SourceId, @"^96").Success)
                {
                    SetAction.AlarmId = SetAction.SourceId;
                }

                if (Regex.Match(SetAction.SourceId, @"^94").Success)
                {
                    SetAction.MessageId = SetAction.SourceId;
                }

                if (Regex.Match(SetAction.SourceId, @"^95").Success)
                {
                    SetAction.ProgramId = SetAction.SourceId;
                }

                if (Regex.Match(SetAction.SourceId, @"^97").Success)
                {
                    SetAction.MuteID = SetAction.SourceId;
                }
            }
            else if (SetAction.SourceId != null && Name.Equals("Live Speech"))
            {
                // For Live Speech the source id always counts as a line: the other typed ids are
                // cleared and LineId takes the value.
                SetAction.AlarmId = null;
                SetAction.MessageId = null;
                SetAction.ProgramId = null;
                SetAction.MuteID = null;
                SetAction.LineId = SetAction.SourceId;
            }

            // Record Message without a stored source starts with no source selected.
            if (SetAction.SourceId == null && Name.Equals("Record Message"))
            {
                SetSelectedSourceFromID("");
            }

            if (SetAction.AlarmId != null)
            {
                SetSelectedSourceFromID(SetAction.AlarmId);
            }

            if (SetAction.ProgramId != null)
            {
                SetSelectedSourceFromID(SetAction.ProgramId);
            }

            if (SetAction.LineId != null)
            {
                SetSelectedSourceFromID(SetAction.LineId);
            }

            if (SetAction.MessageId != null)
            {
                SetSelectedSourceFromID(SetAction.MessageId);
            }

            if (SetAction.MuteID != null)
            {
                SetSelectedSourceFromID(SetAction.MuteID);
            }
        }

        private void SetSelectedSourceFromID(string ID)
        {
            // An empty id clears the selection. A non-empty id that matches no UserName keeps the
            // current selection.
            if (string.IsNullOrEmpty(ID))
            {
                SelectedSource = null;
                return;
            }

            foreach (AudioSource audioSource in _audioSources.Source as ICollection<AudioSource>)
            {
                if (audioSource.UserName.Equals(ID))
                {
                    SelectedSource = audioSource;
                    break;
                }
            }
        }

        private void SetSelectedAudioFeedbackFromID(string ID)
        {
            // An empty ID matches a synthetic entry inserted with an empty UserName. When nothing
            // matches, the previous selection stays.
            foreach (AudioSource audioSource in _audioFeedbackSources.Source as ICollection<AudioSource>)
            {
                if (audioSource.UserName.Equals(ID))
                {
                    SelectedAudioFeedback = audioSource;
                    break;
                }
            }
        }

        private void SetAdvancedOptionsParams()
        {
            // Sorts actions into four groups. The group decides which modify id editor is shown
            // and whether advanced options are offered.
            if (IsCallEscalation)
            {
                ModifyIdAndAdvancedOptionVisibility(true, false, true);
                // Escalation edits a single source modify id, shown from the first stored entry.
                // OnFinishCmd writes back that single id.
                if (SetAction.ModifyId.Count > 0 && SetAction.ModifyId[0] != null)
                {
                    SelectedSourceModifyId = SetAction.ModifyId.GetFirst().ToString();
                }
                else
                {
                    SelectedSourceModifyId = null;
                }
            }
            else if (IsActionWithoutAdvancedOptions())
            {
                // Actions from IsActionWithoutAdvancedOptions show neither modify id editor and no
                // advanced options.
                ModifyIdAndAdvancedOptionVisibility(false, false, false);
            }
            else if (IsActionWithAdvancedOptionsWithoutModifyId())
            {
                ModifyIdAndAdvancedOptionVisibility(false, false, true);
            }
            else
            {
                // Only the Program action can use external audio. It is on when the stored call
                // type is "ext_audio", and OnFinishCmd maps the flag back to the call type.
                ExternalAudio = IsActionProgramControl() && SetAction.CallType == "ext_audio";
                ModifyIdAndAdvancedOptionVisibility(false, true, true);
                if (SetAction.ModifyId.Count > 0)
                {
                    SelectedTargetModifyIds.Clear();
                    foreach (string item in SetAction.ModifyId)
                    {
                        SelectedTargetModifyIds.Add(item);
                    }
                }
                else
                {
                    // With no stored ids a new collection replaces the old one. The handler below
                    // is attached to whichever collection is current at that point.
                    SelectedTargetModifyIds = new ObservableCollection<string>();
                }

                SelectedTargetModifyIds.CollectionChanged += SelectedTargetModifyIds_CollectionChanged;
            }

            // Runs for every group, so AudioCodec and its restorable default are always loaded.
            SetDefaultCodecParams();
        }

        private void SetDefaultCodecParams()
        {
            // Call-type actions default to "g722" and program actions to "default". Other actions
            // have no codec default, so restoring defaults sets AudioCodec to null.
            AudioCodec = SetAction.Codec;
            if (Name == "Alarm" || Name == "Message" || Name == "Live Speech" || Name == "Play Recorded Message")
            {
                defaultParams.audioCodec = "g722";
            }
            else if (Name == "Program" || Name == "Advanced Program Control")
            {
                defaultParams.audioCodec = "default";
            }
            else
            {
                defaultParams.audioCodec = null;
            }
        }

        private void SelectedTargetModifyIds_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only adds and removes are forwarded; the notification also sets PendingChanges.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            {
                RaisePropertyChanged(nameof(SelectedTargetModifyIds));
            }
        }


        private void ModifyIdAndAdvancedOptionVisibility(bool ModifyIdSource, bool ModifyIdTarget, bool AdvancedOptions)
        {
            // The parameters shadow the properties of the same names, hence the this. qualifiers.
            this.ModifyIdSource = ModifyIdSource;
            this.ModifyIdTarget = ModifyIdTarget;
            SetAction.AdvancedOptions = AdvancedOptions;
        }

        private void SetSources()
        {
            // Selections follow the order of the audio source list, not the stored order. Stored
            // names with no matching source are not selected. A null or empty stored list leaves
            // SelectedSources as it is.
            if (SetAction.Sources != null && SetAction.Sources.Count > 0)
            {
                SelectedSources.Clear();

                foreach (AudioSource audioSource in _audioSources.Source as ICollection<AudioSource>)
                {
                    if (SetAction.Sources.Contains(audioSource.UserName))
                    {
                        SelectedSources.Add(audioSource);
                    }
                }
            }
        }

        private void SetEscalationParameters()
        {
            // Sends the node's group_modify also_include path to request the escalation's
            // also-include zones. The two parameter lists are then rebuilt from the action's
            // override flags.
            Messenger.Default.Send(_item.XPath + "/group_modify/also_include", "getAlwaysIncludeDestination");
            SelectedEscalationParameters.Clear();
            SelectedEscalationParametersAdvanced.Clear();
            if (SetAction.Zones.Count > 0)
            {
                SelectedEscalationParameters.Add("Destination");
            }

            if (SetAction.OverrideChime)
            {
                SelectedEscalationParameters.Add("Chime");
            }

            if (SetAction.OverridePriority)
            {
                SelectedEscalationParameters.Add("Priority");
            }

            if (SetAction.OverrideUsePtt)
            {
                SelectedEscalationParametersAdvanced.Add("Wait for PTT");
            }

            if (SetAction.OverrideVolumeOffset)
            {
                SelectedEscalationParametersAdvanced.Add("Volume");
            }

            if (SetAction.OverrideDynamicDestination)
            {
                SelectedEscalationParametersAdvanced.Add("Override pre-selected Zones");
            }

            if (SetAction.OverrideOnBusy)
            {
                SelectedEscalationParametersAdvanced.Add("On Busy");
            }

            if (SetAction.OverrideOnInterrupt)
            {
                SelectedEscalationParametersAdvanced.Add("On Interrupt");
            }

            if (SetAction.OverrideReleaseDelay)
            {
                SelectedEscalationParametersAdvanced.Add("Release Delay");
            }

            if (SetAction.UseTimeout)
            {
                SelectedEscalationParametersAdvanced.Add("Timeout");
            }
        }

        private void AmplifierSelection()
        {
            // Selects the amplifier whose endpoint Username equals the action's Username.
            // amplifierList must have been delivered by then.
            foreach (AmplifierEndpoint amplifierEndpoint in amplifierList.Source as ICollection<AmplifierEndpoint>)
            {
                if (((DeviceEndpoint)amplifierEndpoint).Username.Equals(SetAction.Username))
                {
                    SelectedAmplifier = amplifierEndpoint;
                    break;
                }
            }
        }

        private bool IsActionWithoutAdvancedOptions()
        {
            // Line Measurement and Microphone Test are matched by Name; the others by SetupAction.
            if (Name.Equals("Line Measurement") || Name.Equals("Microphone Test"))
            {
                return true;
            }

            string[] actionsWithoutAdvancedOptions = new string[]
            {
                "zone_select",
                "group_cancel",
                "lamp_test",
                "custom_fault",
                "domain_status",
                "backup_request",
                "source_step",
                "volume_step",
                "avc_disable"
            };

            return actionsWithoutAdvancedOptions.Contains(SetAction.SetupAction);
        }

        private bool IsActionWithAdvancedOptionsWithoutModifyId()
        {
            // These action names get advanced options but no modify id editor.
            string[] actionsWithoutModifyId = new string[]
            {
                "Local Mute",
                "Alarm",
                "Tick Tone",
                "Record Message"
            };

            return actionsWithoutModifyId.Contains(Name);
        }

        /// <summary>
        /// Sets default timeout values for loud speaker test and record message.
        /// </summary>
        private void TimeoutSettings()
        {
            // With a stored timeout, only the bounds, visibility and tick step are chosen per
            // type; the stored value is then loaded and clamped. For example, Live Speech
            // (group_setup) gets 0..600 with step 60, so a stored 900 becomes 600. Types that
            // match no branch keep the bounds they already had, 0..30 at first.
            if (SetAction.Timeout != null)
            {
                if ((SetAction.SetupAction.Equals("record_message") && !string.IsNullOrEmpty(SetAction.LeafName)) || SetAction.SetupAction.Equals("lamp_test"))
                {
                    if (SetAction.SetupAction.Equals("lamp_test"))
                    {
                        MinTimeoutValue = Timeout1;
                    }

                    MaxTimeoutValue = Timeout30;
                    TimeoutVisible = true;
                    TickFrequency = TickFrequency5;
                }
                else if (SetAction.SetupAction.Equals("record_message"))
                {
                    MaxTimeoutValue = Timeout180;
                    TimeoutVisible = true;

                    TickFrequency = TickFrequency10;

                    IsDeleteTimeoutVisible = true;
                    defaultParams.deleteTimeout = (uint)Timeout600;
                    defaultParams.enableDeleteTimeout = true;
                }
                else if (IsActionLiveSpeech())
                {
                    MaxTimeoutValue = Timeout600;
                    TickFrequency = TickFrequency60;
                }
                else if (IsActionProgramControl())
                {
                    MaxTimeoutValue = Timeout3600;
                    TickFrequency = TickFrequency150;
                }
                else if (IsActionLineMeasurement())
                {
                    MinTimeoutValue = Timeout300;
                    MaxTimeoutValue = Timeout3600;
                    TimeoutVisible = true;
                    TickFrequency = TickFrequency150;
                }
                else if (IsActionCallEscallation())
                {
                    MaxTimeoutValue = Timeout3600;
                    TickFrequency = TickFrequency150;
                }
                else if (SetAction.MuteID != null)
                {
                    MaxTimeoutValue = Timeout3600;
                    TickFrequency = TickFrequency150;
                }

                // SetAction.Timeout is non-null in this branch, so the cast is safe. The clamp
                // uses the bounds set just above.
                Timeout = (uint)SetAction.Timeout;
                UseTimeout = SetAction.UseTimeout;

                // An action without a delete timeout gets the 600 default through
                // SetDeleteTimeoutDefaults, and the delete timeout is switched on.
                if (SetAction.DeleteTimeout == null)
                {
                    SetDeleteTimeoutDefaults(true);
                }
                else
                {
                    DeleteTimeout = (uint)SetAction.DeleteTimeout;
                    UseDeleteTimeout = SetAction.UseDeleteTimeout;
                }
            }
            else
            {
                //Set default values for the cases where the timeout settings came as null
                if (SetAction.SetupAction.Equals("record_message") && !string.IsNullOrEmpty(SetAction.LeafName))
                {
                    // Each branch fixes the maximum, visibility, minimum and tick step. For
                    // example, lamp_test gets 1..30 with step 5, Line Measurement gets 300..3600
                    // with step 150 and a visible editor, and plain Record Message also shows the
                    // delete timeout editor. Types matching no branch keep the bounds and the
                    // stored null.
                    SetDefaultTimeoutValues(Timeout30, true, Timeout0, TickFrequency5);
                }
                else if (SetAction.SetupAction.Equals("lamp_test"))
                {
                    SetDefaultTimeoutValues(Timeout30, true, Timeout1, TickFrequency5);
                }
                else if (SetAction.SetupAction.Equals("record_message"))
                {
                    SetDefaultTimeoutValues(Timeout180, true, Timeout0, TickFrequency10, deleteTimeoutVisible: true);
                }
                else if (IsActionLiveSpeech())
                {
                    SetDefaultTimeoutValues(Timeout600, false, Timeout0, TickFrequency60);
                }
                else if (IsActionProgramControl())
                {
                    SetDefaultTimeoutValues(Timeout3600, false, Timeout0, TickFrequency150);
                }
                else if (IsActionLineMeasurement())
                {
                    SetDefaultTimeoutValues(Timeout3600, true, Timeout300, TickFrequency150);
                }
                else if (IsActionCallEscallation() || SetAction.MuteID != null)
                {
                    SetDefaultTimeoutValues(Timeout3600, false, Timeout0, TickFrequency150);
                }
            }

            // Loaded without clamping; only Timeout and DeleteTimeout have bounds.
            if (SetAction.ModifyTimeout != null)
            {
                ModifyTimeout = (uint)SetAction.ModifyTimeout;
            }
        }

        private void SetDefaultTimeoutValues(int maxTimeout, bool timeoutVisible, int minTimeout, int tickFrequency, bool deleteTimeoutVisible = false)
        {
            // Used when the action has no timeout. It writes zero to the action, zero and off to
            // the editor and zero and off to the restorable default, then sets the bounds and the
            // tick step. The delete timeout default (600, enabled) is recorded for every type, but
            // its editor is made visible only when requested.
            SetAction.Timeout = Timeout0;
            Timeout = (uint)Timeout0;
            UseTimeout = false;
            MinTimeoutValue = minTimeout;
            MaxTimeoutValue = maxTimeout;
            TimeoutVisible = timeoutVisible;
            defaultParams.timeout = (uint)Timeout0;
            defaultParams.enableTimeout = false;

            TickFrequency = tickFrequency;

            IsDeleteTimeoutVisible = deleteTimeoutVisible;
            if (SetAction.DeleteTimeout == null)
            {
                SetDeleteTimeoutDefaults(deleteTimeoutVisible);
            }
            else
            {
                DeleteTimeout = (uint)SetAction.DeleteTimeout;
                UseDeleteTimeout = true;
            }

            defaultParams.deleteTimeout = (uint)Timeout600;
            defaultParams.enableDeleteTimeout = true;
        }

        private void SetDeleteTimeoutDefaults(bool deleteTimeoutVisible)
        {
            // Writes 600 to the action and assigns it to DeleteTimeout, where the bounds in force
            // at that point apply, then switches the delete timeout on.
            SetAction.DeleteTimeout = Timeout600;
            DeleteTimeout = (uint)Timeout600;
            UseDeleteTimeout = true;
        }

        private bool IsActionLiveSpeech()
        {
            // SetupAction and Name must both match. A "Live Speech" name on an action whose
            // SetupAction is not group_setup does not count.
            return SetAction.SetupAction.Equals("group_setup") &&
                                !string.IsNullOrEmpty(Name) &&
                                Name.Equals("Live Speech");
        }

        private bool IsActionLineMeasurement()
        {
            return SetAction.SetupAction.Equals("group_setup") &&
                                !string.IsNullOrEmpty(Name) &&
                                Name.Equals("Line Measurement");
        }

        private bool IsActionProgramControl()
        {
            return SetAction.SetupAction.Equals("group_setup") &&
                                !string.IsNullOrEmpty(Name) &&
                                Name.Equals("Program");
        }

        private bool IsActionCallEscallation()
        {
            return SetAction.SetupAction.Equals("group_modify") &&
                                !string.IsNullOrEmpty(Name) &&
                                Name.Equals("Call Escalation");
        }

        /// <summary>
        /// The action's display name as a PaComponent. Most type checks in this class compare it
        /// with fixed strings, so these checks depend on the exact names.
        /// </summary>
        private string Name => ((PaComponent)SetAction).Name;

        #region Filter Methods

        /// <summary>
        /// Collection view filters. Each one casts with as, so it must only be installed on a view
        /// of the matching item type; on any other view the cast gives null and the call throws.
        /// </summary>
        private static bool AlarmFilter(object obj)
        {
            return (obj as AudioSource).Source == PaSource.source_alarm;
        }

        private static bool MessageFilter(object obj)
        {
            return (obj as AudioSource).Source == PaSource.source_msg;
        }

        private static bool ProgramFilter(object obj)
        {
            return (obj as AudioSource).Source == PaSource.source_program;
        }

        private static bool LineFilter(object obj)
        {
            return (obj as AudioSource).Source == PaSource.source_line;
        }

        private static bool OutputLineFilter(object obj)
        {
            var item = obj as AudioSource;
            return item.Source == PaSource.source_output && !(item.DisplayName.EndsWith("ch1"));
        }

        /// <summary>
        /// Input lines and program sources, leaving out entries whose display name ends in "main"
        /// or "ln_out". Used as the source list for Record Message.
        /// </summary>
        private static bool InputLineFilter(object obj)
        {
            var item = obj as AudioSource;
            return (item.Source == PaSource.source_line || item.Source == PaSource.source_program) && (!item.DisplayName.EndsWith("main")) &&
                   (!item.DisplayName.EndsWith("ln_out"));
        }
        private static bool LocalMuteFilter(object obj)
        {
            return (obj as AudioSource).Source == PaSource.local_mute;
        }

        private static bool ChimeFilter(object obj)
        {
            return (obj as AudioSource).Source == PaSource.source_chime;
        }

        private static bool TickToneFilter(object obj)
        {
            return (obj as AudioSource).Source == PaSource.source_tickt;
        }

        private static bool ExcludeChimeFilter(object obj)
        {
            return (obj as AudioSource).Source != PaSource.source_chime;
        }

        private static bool ToggleFilter(object obj)
        {
            return (obj as AlarmActivator).Trigger == AlarmActivation.Toggle;
        }

        private static bool StopFilter(object obj)
        {
            return (obj as AlarmActivator).Trigger != AlarmActivation.Stop;
        }

        private static bool NoToggleFilter(object obj)
        {
            return (obj as AlarmActivator).Trigger != AlarmActivation.Toggle;
        }

        /// <summary>
        /// Hides the "Default" codec label. It is installed for Alarm, Message, Live Speech and
        /// Play Recorded Message.
        /// </summary>
        private static bool CodecFilter(object obj)
        {
            return obj as string != "Default";
        }

        /// <summary>
        /// Rejects every item; installing it empties a view.
        /// </summary>
        private static bool AllFilter(object obj)
        {
            return false;
        }

        /// <summary>
        /// Hides a destination while it is in the also-include selection, so one zone cannot sit in
        /// both lists of an escalation.
        /// </summary>
        private bool AlsoIncludeFilter(object obj)
        {
            KeyValuePair<string, string> item = (KeyValuePair<string, string>)obj;

            return !SelectedIncludeDestinations.Contains(item);
        }

        /// <summary>
        /// Hides a destination while it is in the always-include selection. CurrentPanelFilter
        /// reuses it.
        /// </summary>
        private bool AlwaysIncludeFilter(object obj)
        {
            KeyValuePair<string, string> item = (KeyValuePair<string, string>)obj;

            return !SelectedAlwaysIncludeDestinations.Contains(item);
        }

        /// <summary>
        /// Same zone range as IsZone, 9001 to 9250 inclusive. int.Parse throws on a non-numeric
        /// key.
        /// </summary>
        private static bool OnlyZonesFilter(object obj)
        {
            KeyValuePair<string, string> item = (KeyValuePair<string, string>)obj;
            int username = int.Parse(item.Key);
            return username >= 9001 && username <= 9250;
        }

        /// <summary>
        /// Used for Live Speech on a DAK. It hides the panel's own endpoint, found from the digits
        /// stored in _endpointItemUsername, and any always-include zone.
        /// </summary>
        private bool CurrentPanelFilter(object obj)
        {
            KeyValuePair<string, string> item = (KeyValuePair<string, string>)obj;
            return item.Key != _endpointItemUsername && AlwaysIncludeFilter(obj);
        }

        private bool DomainStatusFilter(object obj)
        {
            // On an AB system every domain passes; otherwise only domain_A.
            if (IsABSystem)
            {
                return true;
            }

            return (obj as DomainStatus).Domain == DomainValues.domain_A;
        }

        /// <summary>
        /// Assumes the root node item is an EndpointItem; SetAmplifierFilter checks this before
        /// installing these filters. Keeps non-backup amplifiers whose subtype equals the root's
        /// device model.
        /// </summary>
        private bool FilterByModel(object obj)
        {
            var rootNodeItem = _item.RootNodeItem as EndpointItem;
            var amp = obj as AmplifierEndpoint;
            return !amp.IsBackupAmplifier && amp.AmpSubtype.Equals(rootNodeItem.DeviceModel);
        }

        private static bool FilterBackupAmps(object obj)
        {
            var amp = obj as AmplifierEndpoint;
            return !amp.IsBackupAmplifier;
        }

        private bool FilterByModelAndSystem(object obj)
        {
            var rootNodeItem = _item.RootNodeItem as EndpointItem;
            var amp = obj as AmplifierEndpoint;
            // Like FilterByModel, but the amplifier's registration system must also equal the
            // root's AbSystem.
            return !amp.IsBackupAmplifier && amp.AmpSubtype.Equals(rootNodeItem.DeviceModel) && rootNodeItem.AbSystem.Equals(amp.RegistrationSystem);
        }

        private bool FilterBackupAmpsAndSystem(object obj)
        {
            var rootNodeItem = _item.RootNodeItem as EndpointItem;
            var amp = obj as AmplifierEndpoint;
            return !amp.IsBackupAmplifier && rootNodeItem.AbSystem.Equals(amp.RegistrationSystem);
        }

        #endregion

        #region EventHandler
        private void SelectedDestinationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Actions without destinations have a null source and nothing to compare against.
            if (_destinations.Source == null)
            {
                return;
            }

            // The all-zones box is ticked when the sorted selected zones equal the zone entries of
            // the destination dictionary, in its enumeration order and with the same display
            // names.
            var initialZonesArray = SelectedDestinations.OrderBy(x => x.Key).Where(x => IsZone(x.Key)).ToArray();
            var sourceZones = (_destinations.Source as Dictionary<string, string>).Where(x => IsZone(x.Key)).ToArray();
            IsAllZonesChecked = initialZonesArray.SequenceEqual(sourceZones);

            // Selecting any zone without dynamic destination clears always-include, which matches
            // IsAlwaysIncludeEnabled.
            var dynamicDestination = DynamicDestination.HasValue && DynamicDestination.Value;
            if (SelectedDestinationsCount > 0 && !dynamicDestination)
            {
                SelectedAlwaysIncludeDestinations.Clear();
            }

            RaisePropertyChanged(nameof(IsAlwaysIncludeEnabled));
        }

        private void SelectedEscalationParametersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // These flags read SelectedEscalationParameters, so the view is told to re-query them.
            RaisePropertyChanged(nameof(IsDestinationVisible));
            RaisePropertyChanged(nameof(IsPriorityVisible));
            RaisePropertyChanged(nameof(ReplacePriorityVisible));
            RaisePropertyChanged(nameof(IsChimeVisible));

            if (initDone) // Reset values when they are unchecked
            {
                ResetValuesIfNotEscalated();
            }
        }

        private void ResetValuesIfNotEscalated()
        {
            // Unchecking Destination clears the chosen zones. Unchecking Priority returns to 50
            // without replace, which is what OnFinishCmd also writes. Unchecking Chime clears the
            // chime.
            if (!SelectedEscalationParameters.Contains("Destination"))
            {
                SelectedDestinations.Clear();
            }

            if (!SelectedEscalationParameters.Contains("Priority"))
            {
                Priority = 50;
                Replace = false;
            }

            if (!SelectedEscalationParameters.Contains("Chime"))
            {
                SelectedChime = null;
            }
        }

        private void SelectedEscalationParametersCollectionChangedAdvanced(object sender, NotifyCollectionChangedEventArgs e)
        {
            // These flags read SelectedEscalationParametersAdvanced, so each change re-queries
            // them.
            RaisePropertyChanged(nameof(IsPTTEscalated));
            RaisePropertyChanged(nameof(IsVolumeEscalated));
            RaisePropertyChanged(nameof(IsPreSelectedZonesEscalated));
            RaisePropertyChanged(nameof(IsOnBusyEscalated));
            RaisePropertyChanged(nameof(IsOnInterrupEscalated));
            RaisePropertyChanged(nameof(IsReleaseDelayEscalated));
            RaisePropertyChanged(nameof(IsTimeoutEscalated));

            if (initDone) // Reset values when they are unchecked
            {
                ResetAdvancedValuesIfNotEscalated();
            }
        }

        private void ResetAdvancedValuesIfNotEscalated()
        {
            // Unchecked advanced parameters go back to neutral values. Timeout is the only one
            // whose check also switches its own flag on: checked turns UseTimeout on, and
            // unchecked sets Timeout to 0 (clamped to the current minimum) and UseTimeout off.
            if (!SelectedEscalationParametersAdvanced.Contains("Wait for PTT"))
            {
                IsUsePttChecked = false;
            }

            if (!SelectedEscalationParametersAdvanced.Contains("Volume"))
            {
                VolumeOffset = 0;
            }

            if (!SelectedEscalationParametersAdvanced.Contains("Override pre-selected Zones"))
            {
                DynamicDestination = false;
            }

            if (!SelectedEscalationParametersAdvanced.Contains("On Busy"))
            {
                SelectedOnBusyAction = null;
            }

            if (!SelectedEscalationParametersAdvanced.Contains("On Interrupt"))
            {
                SelectedOnInterruptAction = null;
            }

            if (!SelectedEscalationParametersAdvanced.Contains("Release Delay"))
            {
                ReleaseDelay = 0;
            }

            if (!SelectedEscalationParametersAdvanced.Contains("Timeout"))
            {
                Timeout = 0;
                UseTimeout = false;
            }
            else
            {
                UseTimeout = true;
            }
        }

        #endregion

        private void OnAllZonesChangedCmd(bool isChecked)
        {
            // Non-zone destinations are kept aside and added back after the zones, so the
            // all-zones toggle changes only zones. Ticking it selects every zone and clears
            // always-include.
            var tmpArray = SelectedDestinations.Where(x => !IsZone(x.Key)).ToArray();
            if (isChecked)
            {
                SelectedDestinations.Clear();
                foreach (var item in (_destinations.Source as Dictionary<string, string>).Where(x => IsZone(x.Key)))
                {
                    SelectedDestinations.Add(item);
                }

                SelectedAlwaysIncludeDestinations.Clear();
            }
            else
            {
                SelectedDestinations.Clear();
            }

            foreach (var item in tmpArray)
            {
                SelectedDestinations.Add(item);
            }
        }

        private static bool IsZone(string username)
        {
            // Zone keys are the integers 9001 to 9250 inclusive: "9001" and "9250" are zones,
            // "9251" is not. Int32.Parse throws on a non-numeric key, so every destination key
            // must be an integer string.
            return Int32.Parse(username) >= 9001 && Int32.Parse(username) <= 9250;
        }

        private void OnSetLoopCmd(bool isChecked)
        {
            // Looping is stored as 0 repetitions; clearing the box resets to a single play.
            Repetitions = isChecked ? 0u : 1u;
        }

        private bool CanFinish(UserControl arg)
        {
            // Returns false at the first unmet rule. The argument is not used, so InitVM can pass
            // null.
            if (IsActivationVisible && SelectedActivator == null)
            {
                return false;
            }

            // A SelectedSources that is null is not checked by this rule.
            if (IsActionWithSourceSelection() && SelectedSources != null && SelectedSources.Count < 1)
            {
                return false;
            }

            if (Name.Equals("Tick Tone"))
            {
                // Tone A is always required. On AB systems tone B is required too, and the two
                // must differ.
                if (SelectedTickToneA == null || (SelectedTickToneB == null && IsABSystem) || SelectedTickToneA == SelectedTickToneB)
                {
                    return false;
                }
            }

            // The feedback output must not be the same entry as the first selected source.
            if (SelectedAudioFeedback != null && SelectedAudioFeedback == SelectedSources.GetFirst())
            {
                return false;
            }

            if (SetAction.SetupAction.Equals("custom_fault") && SelectedEndpoint == null)
            {
                return false;
            }

            if (Name.Equals("Local Mute") && SelectedDestinations != null && SelectedDestinations.Count < 1)
            {
                return false;
            }

            if (Name.Equals("Play Recorded Message") && SelectedDevice == null)
            {
                return false;
            }

            if (SetAction.SetupAction.Equals("backup_request") && SelectedAmplifier == null)
            {
                return false;
            }

            // source_step needs a sequence, a direction and at least one step destination.
            if (SetAction.SetupAction.Equals("source_step") && (SelectedProgramSequence == null || SelectedStepDirection == null || SelectedStepDestinations?.Count < 1))
            {
                return false;
            }

            if (SetAction.SetupAction.Equals("volume_step") && SelectedStepDirection == null)
            {
                return false;
            }

            // Actions on VAD nodes, and Local Mute actions above, need at least one destination.
            if (IsOnVAD && SelectedDestinations != null && SelectedDestinations.Count < 1)
            {
                return false;
            }

            if (IsCallEscalation && SelectedEscalationParameters.Contains("Destination") && SelectedDestinations.Count < 1)
            {
                return false;
            }

            return true;
        }

        private bool IsActionWithSourceSelection()
        {
            // Decides whether Finish needs at least one selected source. SetupAction exclusions
            // are checked before Name exclusions. A group_cancel needs sources only for the
            // "custom" feature, and SelectedFeatureType must be set by then.
            var sources = true;
            var unwantedSourceActions = new string[]
            {
                "zone_select", "lamp_test", "group_modify", "custom_fault", "domain_status", "backup_request",
                "source_step", "volume_step", "avc_disable"
            };
            var unwantedSourceActionsWithName = new string[]
            {
                "Play Recorded Message", "Tick Tone", "Microphone Test", "Line Measurement", "Advanced Program Control",
                "Volume Control", "Disable AVC"
            };
            if (unwantedSourceActions.Contains(SetAction.SetupAction))
            {
                sources = false;
            }
            else if (unwantedSourceActionsWithName.Contains(Name))
            {
                sources = false;
            }
            else if (SetAction.SetupAction.Equals("group_cancel") && !SelectedFeatureType.Value.Equals("custom"))
            {
                {
                    sources = false;
                }
            }
            else
            {
                // Live Speech on DAK or VAD nodes, or as an on/off call event, needs no source.
                // Record Message on a device that allows local sources uses the advanced picker
                // and needs none either.
                if (Name.Equals("Live Speech") && (IsOnDAK || IsOnVAD))
                {
                    sources = false;
                }

                if (Name.Equals("Live Speech") && SetAction.OnCallEvent != null)
                {
                    sources = false;
                }
                else if (IsRecallRecordOnPanelDevice())
                {
                    sources = false;
                }
            }

            return sources;
        }

        private bool CanCancel(UserControl control)
        {
            // A freshly dropped action (ItemNotDropped false) can always be cancelled. An action
            // already on the node can be cancelled only with pending changes.
            return !ItemNotDropped || PendingChanges;
        }

        private void OnCancelCmd(UserControl control)
        {
            // Closes the dialog and reloads the bound values from SetAction. Most edits reach
            // SetAction only in OnFinishCmd, so the reload discards them.
            CloseWindow(control);
            InitVM();
        }

        /// <summary>
        /// Writes the edited values into SetAction and then attaches it to the node. Fields the
        /// action does not carry (null) are mostly left absent. Where such a field is present and
        /// its editor was cleared, it becomes an empty string instead, so an empty value stays
        /// distinct from a missing one.
        /// </summary>
        private void OnFinishCmd(UserControl control)
        {
            CloseWindow(control);
            ((PAConfigData.Actions.Action)SetAction).AlreadyExists = true;

            // Activation
            SetupActivation();

            // For group_cancel, the feature and the selected sources are written by
            // SetupGroupCancel.
            if (SetAction.SetupAction.Equals("group_cancel"))
            {
                SetupGroupCancel();
            }

            // The timeout value is kept only while enabled; switching it off removes the value
            // from the action.
            SetAction.UseTimeout = UseTimeout;
            if (UseTimeout)
            {
                SetAction.Timeout = Timeout;
            }
            else if (SetAction.Timeout != null)
            {
                SetAction.Timeout = null;
            }

            // Only Record Message keeps a delete timeout flag; other actions always store false.
            if (Name.Equals("Record Message"))
            {
                SetAction.UseDeleteTimeout = UseDeleteTimeout;
            }
            else
            {
                SetAction.UseDeleteTimeout = false;
            }

            if (UseDeleteTimeout)
            {
                SetAction.DeleteTimeout = DeleteTimeout;
            }
            else if (SetAction.DeleteTimeout != null)
            {
                SetAction.DeleteTimeout = null;
            }

            // An escalation without the Priority parameter stores 50 and no replace, the same
            // values the reset handler sets.
            if (SetAction.Priority != null)
            {
                if (IsCallEscalation && !SelectedEscalationParameters.Contains("Priority"))
                {
                    SetAction.Priority = 50;
                    SetAction.Replace = false;
                }
                else
                {
                    SetAction.Priority = Priority;
                    SetAction.Replace = Replace;
                }
            }

            if (SetAction.VolumeOffset != null)
            {
                SetAction.VolumeOffset = VolumeOffset;
            }

            if (SetAction.Repetitions != null)
            {
                SetAction.Repetitions = Repetitions;
            }

            SetAction.TriggerAction = TriggerAction;

            // Escalations write zones only when Destination is checked, together with the
            // also-include zones. Step actions take their zones from the step picker. All other
            // actions take the destination and always-include selections.
            if (IsCallEscalation)
            {
                if (SelectedEscalationParameters.Contains("Destination") && SelectedDestinations.Count > 0)
                {
                    SetAction.Zones = new List<string>(SelectedDestinations.Select(z => z.Key).ToList());
                }
                else
                {
                    SetAction.Zones = new List<string>();
                }

                if (SelectedIncludeDestinations.Count > 0)
                {
                    SetAction.AlsoIncludeZones = new List<string>(SelectedIncludeDestinations.Select(z => z.Key).ToList());
                }
                else
                {
                    SetAction.AlsoIncludeZones = new List<string>();
                }
            }
            else if (Name.Equals("Volume Control") || Name.Equals("Advanced Program Control"))
            {
                SetAction.Zones = new List<string>(SelectedStepDestinations.Select(x => x.Key).ToList());
            }
            else
            {
                SetAction.Zones = new List<string>(SelectedDestinations.Select(z => z.Key).ToList());
                SetAction.AlwaysIncludeZones = new List<string>(SelectedAlwaysIncludeDestinations.Select(x => x.Key).ToList());
            }

            // group_setup stores the auto select flag. The Program action also maps ExternalAudio
            // to the call type "ext_audio" or "program".
            if (SetAction.SetupAction.Equals("group_setup"))
            {
                SetAction.AutoSelect = IsAutoSelectChecked;

                if (IsActionProgramControl())
                {
                    SetAction.CallType = ExternalAudio ? "ext_audio" : "program";
                }
            }

            if (SetAction.UsePtt != null)
            {
                SetAction.UsePtt = IsUsePttChecked;
            }

            if (SetAction.UsePttRecord != null)
            {
                SetAction.UsePttRecord = UsePttRecord;
            }

            // group_cancel keeps sources in Sources, so SourceId is left alone for it.
            if (SelectedSource != null && !SetAction.SetupAction.Equals("group_cancel"))
            {
                SetAction.SourceId = SelectedSource.UserName;
            }

            // Live Speech without a selected source stores no source id.
            if (Name.Equals("Live Speech") && SelectedSource == null)
            {
                SetAction.SourceId = null;
            }

            // LineId is dropped when the action has no source id, except for Line Measurement.
            if (!Name.Equals("Line Measurement") && string.IsNullOrEmpty(SetAction.SourceId))
            {
                SetAction.LineId = null;
            }

            // Release delay and on busy are removed (set to null) for these four action names. On
            // interrupt is removed for the same names except Tick Tone, which keeps it.
            if (!Name.Equals("Local Mute") && !Name.Equals("Tick Tone") && !Name.Equals("Record Message") && !Name.Equals("Advanced Program Control"))
            {
                SetAction.ReleaseDelay = (uint)ReleaseDelay;
            }
            else
            {
                SetAction.ReleaseDelay = null;
            }

            if (!Name.Equals("Local Mute") && !Name.Equals("Tick Tone") && !Name.Equals("Record Message") && !Name.Equals("Advanced Program Control"))
            {
                SetAction.OnBusy = string.IsNullOrEmpty(SelectedOnBusyAction) ? string.Empty : SelectedOnBusyAction;
            }
            else
            {
                SetAction.OnBusy = null;
            }

            if (!Name.Equals("Local Mute") && !Name.Equals("Record Message") && !Name.Equals("Advanced Program Control"))
            {
                SetAction.OnInterrupt = string.IsNullOrEmpty(SelectedOnInterruptAction)
                    ? string.Empty
                    : SelectedOnInterruptAction;
            }
            else
            {
                SetAction.OnInterrupt = null;
            }

            if (Name.Equals("Volume Control"))
            {
                SetAction.StepSize = StepSize;
                SetAction.MinStepVolume = MinStepVolume;
            }
            else
            {
                SetAction.StepSize = null;
                SetAction.MinStepVolume = null;
            }

            // Modify ids are rebuilt from scratch. The source mode stores the one picked id; the
            // target mode stores every picked id in order.
            if (ModifyIdSource)
            {
                SetAction.ModifyId.Clear();
                SetAction.ModifyId.Add(SelectedSourceModifyId);
            }

            if (ModifyIdTarget)
            {
                SetAction.ModifyId.Clear();
                foreach (string target in SelectedTargetModifyIds)
                {
                    SetAction.ModifyId.Add(target);
                }
            }

            // For Call Escalation, defaults count as in use exactly when no advanced parameter is
            // overridden.
            if (!Name.Equals("Call Escalation"))
            {
                SetAction.UseDefaultParameters = UseDefaultParams;
            }
            else
            {
                SetAction.UseDefaultParameters = SelectedEscalationParametersAdvanced.Count == 0;
            }

            SetAction.ClearSelection = ClearSelection;
            SetAction.ClearOtherZones = ClearOtherZones;
            SetAction.DynamicDestination = DynamicDestination;
            SetAction.OneTimeEscalation = OneTimeEscalation;

            // A chosen alarm action stores its enum name. Cleared on an action that had the field
            // stores an empty string. An action that never had the field keeps null.
            if (OnAlarm != null)
            {
                SetAction.OnAlarm = OnAlarm.Action.ToString();
            }
            else if (SetAction.OnAlarm != null)
            {
                SetAction.OnAlarm = string.Empty;
            }
            else
            {
                SetAction.OnAlarm = null;
            }

            // Same pattern as OnAlarm for the chime: the chosen UserName, an empty string when
            // cleared, or nothing when the field was absent.
            if (SelectedChime != null)
            {
                SetAction.Chime = SelectedChime.UserName;
            }
            else if (SetAction.Chime != null)
            {
                SetAction.Chime = string.Empty;
            }

            if (SelectedTickToneA != null)
            {
                SetAction.TickA = SelectedTickToneA.FileName;
            }

            // Tone B and its offset are kept only on AB systems; elsewhere B becomes empty and the
            // offset is removed.
            if (SelectedTickToneB != null && IsABSystem)
            {
                SetAction.TickB = SelectedTickToneB.FileName;
            }
            else if (SetAction.TickB != null)
            {
                SetAction.TickB = string.Empty;
            }

            if (SetAction.TickRepeat != null)
            {
                SetAction.TickRepeat = TickRepeat;
            }

            if (SetAction.TickOffsetB != null && IsABSystem)
            {
                SetAction.TickOffsetB = TickOffset;
            }
            else
            {
                SetAction.TickOffsetB = null;
            }

            // Only actions that carry feedback store it; clearing the picker stores an empty
            // string.
            if (SetAction.AudioFeedback != null)
            {
                if (SelectedAudioFeedback != null)
                {
                    SetAction.AudioFeedback = SelectedAudioFeedback.UserName;
                }
                else
                {
                    SetAction.AudioFeedback = string.Empty;
                }
            }

            if (SelectedEndpoint != null)
            {
                SetAction.Endpoint = SelectedEndpoint.Username;
            }

            if (PriorityLevel != null)
            {
                SetAction.PriorityLevel = PriorityLevel.Priority.ToString();
            }

            if (SetAction.FaultDescription != null)
            {
                SetAction.FaultDescription = FaultDescription;
            }

            // Same pattern for the message device: the chosen Username, or an empty string when a
            // present field was cleared.
            if (SelectedDevice != null)
            {
                SetAction.DeviceId = SelectedDevice.Username;
            }
            else if (SetAction.DeviceId != null)
            {
                SetAction.DeviceId = string.Empty;
            }

            // The override flags are written from the same strings that SetEscalationParameters
            // used to build the lists.
            if (IsCallEscalation)
            {
                SetAction.OverridePriority = SelectedEscalationParameters.Contains("Priority");
                SetAction.OverrideChime = SelectedEscalationParameters.Contains("Chime");
                SetAction.OverrideUsePtt = SelectedEscalationParametersAdvanced.Contains("Wait for PTT");
                SetAction.OverrideVolumeOffset = SelectedEscalationParametersAdvanced.Contains("Volume");
                SetAction.OverrideDynamicDestination = SelectedEscalationParametersAdvanced.Contains("Override pre-selected Zones");
                SetAction.OverrideOnBusy = SelectedEscalationParametersAdvanced.Contains("On Busy");
                SetAction.OverrideOnInterrupt = SelectedEscalationParametersAdvanced.Contains("On Interrupt");
                SetAction.OverrideReleaseDelay = SelectedEscalationParametersAdvanced.Contains("Release Delay");
            }

            if (UsePriorityRange)
            {
                SetAction.HighPriority = HighPriority;
                SetAction.LowPriority = LowPriority;
            }
            else
            {
                SetAction.HighPriority = null;
                SetAction.LowPriority = null;
            }

            if (IsAlarm != null)
            {
                SetAction.IsAlarm = IsAlarm;
            }

            // SelectedDomain must be set whenever the action carries a domain; InitVM selects it
            // from the stored value.
            if (!string.IsNullOrEmpty(SetAction.Domain))
            {
                SetAction.Domain = SelectedDomain.Domain.ToString();
            }

            if (SetAction.ModifyTimeout != null)
            {
                SetAction.ModifyTimeout = ModifyTimeout;
            }

            // Username is cleared whenever no amplifier is picked, for every action type.
            if (SelectedAmplifier != null)
            {
                SetAction.Username = ((DeviceEndpoint)SelectedAmplifier).Username;
            }
            else
            {
                SetAction.Username = null;
            }

            // The sequence is stored both as its ordered program usernames and as its number,
            // which lets FindProgramSequence fall back to the sources when the number no longer
            // matches.
            if (SelectedProgramSequence != null)
            {
                var programSources = new List<string>();
                foreach (var program in SelectedProgramSequence.AudioPrograms)
                {
                    programSources.Add(program.UserName);
                }

                SetAction.SequenceSources = programSources;
                SetAction.SequenceNumber = SelectedProgramSequence.SequenceNumber;
            }
            else
            {
                SetAction.SequenceSources = null;
            }

            if (SelectedStepDirection != null)
            {
                SetAction.StepDirection = SelectedStepDirection.Value;
            }
            else
            {
                SetAction.StepDirection = null;
            }

            SetAction.DisableStepRollover = DisableStepRollover;

            SetAction.Codec = AudioCodec;
            SetAction.UserComment = UserComment;

            // The action is attached after all fields are written. PendingChanges is cleared last
            // so that the setters above do not leave it set.
            AddActionToNode();
            PendingChanges = false;
        }

        private void AddActionToNode()
        {
            // Nodes of these types hold their actions on child nodes. The finished action becomes
            // the start action, and a clone becomes the stop action. The node is expanded so the
            // children are visible.
            if (_item.IsDAK || _item.IsCI || _item.IsCIO || _item.IsVAD || _item.IsModbusEvent)
            {
                if (!_item.IsExpanded)
                {
                    _item.SetExpanded(true);
                }

                //add off or start action
                SetAction.Activation = "start";
                // Cloned after Activation is set to "start" and before any per-child change, so
                // the stop action copies the finished action and differs at first only in
                // Activation.
                var stopAction = (InputAction)SetAction.Clone();
                stopAction.Activation = "stop";

                foreach (NodeItem nodeItem in _item.Items)
                {
                    // Every child loses its existing actions, so one finish replaces the whole set
                    // under this node.
                    if (nodeItem.InputActions.Count > 0)
                    {
                        nodeItem.InputActions.Clear();
                    }

                    if (nodeItem.IsDAKAction)
                    {
                        // Disable AVC stores the press action as toggle and adds no release
                        // action.
                        if (Name.Equals("Disable AVC"))
                        {
                            SetAction.Activation = "toggle";
                        }
                        if (nodeItem.Header.StartsWith("Press Action"))
                        {
                            SiAuto.Main.LogObject(Level.Debug, "OnFinishCmd SetAction", SetAction);
                            nodeItem.InputActions.Add(SetAction);
                        }
                        else if (nodeItem.Header.StartsWith("Release Action") && !Name.Equals("Disable AVC"))
                        {
                            // The Live Speech release action becomes a group_cancel of the
                            // "_local" source with no feedback, priority, chime or dynamic
                            // destination. This is the shape IsDefaultPTTStopKey recognises. The
                            // clone's Sources must not be null.
                            if (Name.Equals("Live Speech"))
                            {
                                stopAction.AudioFeedback = null;
                                stopAction.SetupAction = "group_cancel";
                                stopAction.Priority = null;
                                stopAction.Chime = null;
                                stopAction.DynamicDestination = null;
                                stopAction.Sources.Add("_local");
                            }

                            SiAuto.Main.LogObject(Level.Debug, "OnFinishCmd SetAction", stopAction);
                            nodeItem.InputActions.Add(stopAction);
                        }
                    }
                    else if (nodeItem.IsCIAction)
                    {
                        if (nodeItem.Header.StartsWith("On Action"))
                        {
                            SiAuto.Main.LogObject(Level.Debug, "OnFinishCmd SetAction", SetAction);
                            nodeItem.InputActions.Add(SetAction);
                        }
                        else if (nodeItem.Header.StartsWith("Off Action"))
                        {
                            SiAuto.Main.LogObject(Level.Debug, "OnFinishCmd SetAction", stopAction);
                            nodeItem.InputActions.Add(stopAction);
                        }
                    }
                    else if (nodeItem.IsVADAction || nodeItem.IsModbusEventAction)
                    {
                        // VAD and Modbus event children mark the on and off actions with
                        // OnCallEvent "on" and "off".
                        if (nodeItem.Header.StartsWith("On Action"))
                        {
                            SetAction.OnCallEvent = "on";
                            SiAuto.Main.LogObject(Level.Debug, "OnFinishCmd SetAction", SetAction);
                            nodeItem.InputActions.Add(SetAction);
                        }
                        else if (nodeItem.Header.StartsWith("Off Action"))
                        {
                            stopAction.OnCallEvent = "off";
                            SiAuto.Main.LogObject(Level.Debug, "OnFinishCmd SetAction", stopAction);
                            nodeItem.InputActions.Add(stopAction);
                        }
                    }
                }
            }
            else
            {
                // Ordinary nodes hold exactly one action: the list is cleared and the finished
                // action added.
                if (_item.InputActions.Count > 0)
                {
                    _item.InputActions.Clear();
                }

                SiAuto.Main.LogObject(Level.Debug, "OnFinishCmd SetAction", SetAction);
                _item.InputActions.Add(SetAction);
            }
        }

        private void SetupActivation()
        {
            // zone_select always toggles. The five SetupAction values below store no activation.
            // Everything else stores the lower-cased activator name while activation is visible
            // and "toggle" otherwise. CanFinish makes sure an activator is chosen when activation
            // is visible.
            if (SetAction.SetupAction.Equals("zone_select"))
            {
                SetAction.Activation = "toggle";
                return;
            }

            if (SetAction.SetupAction.Equals("group_cancel") ||
                SetAction.SetupAction.Equals("domain_status") ||
                SetAction.SetupAction.Equals("backup_request") ||
                SetAction.SetupAction.Equals("source_step") ||
                SetAction.SetupAction.Equals("volume_step"))
            {
                SetAction.Activation = string.Empty;
                return;
            }

            SetAction.Activation = (IsActivationVisible) ? SelectedActivator.Name.ToLower() : "toggle";
        }

        private void SetupGroupCancel()
        {
            // SelectedFeatureType must be set. With no sources chosen, an existing Sources list is
            // emptied rather than set to null.
            SetAction.Feature = SelectedFeatureType.Value;

            if (SelectedSources.Count > 0)
            {
                SetAction.Sources = new List<string>(SelectedSources.Select(s => s.UserName).ToList());
            }
            else if (SetAction.Sources != null)
            {
                SetAction.Sources.Clear();
            }
        }

        private static void CloseWindow(UserControl control)
        {
            // Only a dialog hosted in a Telerik RadWindow is closed; other hosts are left open.
            var window = control.Parent as Telerik.Windows.Controls.RadWindow;
            if (window != null)
            {
                window.Close();
            }
        }

        private bool CanExecuteCopyCommand()
        {
            return SetAction.CanActionBeCopied();
        }

        private void ExecuteCopyCommand()
        {
            // The clipboard payload, under the custom "input_action" format, is the action's
            // config string, then "|", then the name and the stored user comment joined by ";".
            // For example, an action named "Alarm" with comment "north" gives
            // "<config>|Alarm;north".
            string actionGetter = ((PAConfigData.Actions.Action)SetAction).GetConfigString();
            string actionSetter = Name + ";" + SetAction.UserComment;

            Clipboard.Clear();
            Clipboard.SetData("input_action", actionGetter + "|" + actionSetter);
            SiAuto.Main.LogVerbose("Copied Input Action to Clipboard");
        }

        #region Static data

        /// <summary>
        /// Names are matched ignoring case against the stored Activation and Polarity strings and
        /// the "toggle" and "start" defaults.
        /// </summary>
        private static List<AlarmActivator> GetActivators()
        {
            return new List<AlarmActivator>
            {
                new AlarmActivator { Name = "Start", Trigger = AlarmActivation.Start },
                new AlarmActivator { Name = "Stop", Trigger = AlarmActivation.Stop },
                new AlarmActivator { Name = "Toggle", Trigger = AlarmActivation.Toggle },
            };
        }

        private static List<string> GetAudioSources()
        {
            return GetAudioCodecLabels();
        }

        private static List<OnBusyOperator> GetOnBusyOperators()
        {
            return new List<OnBusyOperator>
            {
                new OnBusyOperator { Name = "Reject", Value = "reject" },
                new OnBusyOperator { Name = "Go Partial", Value = "go_partial" },
                new OnBusyOperator { Name = "Queue", Value = "queue" },
            };
        }

        private static List<OnInterruptOperator> GetOnInterruptOperators()
        {
            return new List<OnInterruptOperator>
            {
                new OnInterruptOperator { Name = "Cancel", Value = "cancel" },
                new OnInterruptOperator { Name = "Mute", Value = "mute" },
                new OnInterruptOperator { Name = "Mute All", Value = "mute_all" },
            };
        }

        /// <summary>
        /// SetSelectedFeature stops at the first match, and "all" comes before "custom". The Value
        /// strings are what group_cancel stores as Feature.
        /// </summary>
        private static List<FeatureType> GetFeatureTypes()
        {
            return new List<FeatureType>
            {
                new FeatureType {Name = "All", Value = "all"},
                new FeatureType {Name = "Zone", Value = "group"},
                new FeatureType {Name = "Program", Value = "audio_program"},
                new FeatureType {Name = "Message", Value = "audio_message"},
                new FeatureType {Name = "Alarm", Value = "alarmsignal"},
                new FeatureType {Name = "Local Mute", Value = "call_event"},
                new FeatureType {Name = "Custom Selection", Value = "custom"}
            };
        }

        /// <summary>
        /// The values "up" and "down" must match the stored StepDirection exactly, since
        /// ActionSpecificSettings uses Single on them.
        /// </summary>
        private static List<FeatureType> GetStepDirections()
        {
            return new List<FeatureType>
            {
                new FeatureType {Name = "Up", Value = "up"},
                new FeatureType {Name = "Down", Value = "down"},
            };
        }

        private static List<OnAlarmAction> GetOnAlarmActions()
        {
            return new List<OnAlarmAction>
            {
                new OnAlarmAction { Name = "On Alarm start and stop", Action = OnAlarmCancel.cancel },
                new OnAlarmAction { Name = "On Alarm start", Action = OnAlarmCancel.cancel_start },
                new OnAlarmAction { Name = "On Alarm stop", Action = OnAlarmCancel.cancel_stop }
            };
        }

        private static List<FaultPriorityLevel> GetFaultPriorityLevels()
        {
            return new List<FaultPriorityLevel>
            {
                new FaultPriorityLevel { Name = "Emergency", Priority = FaultPriority.emerg },
                new FaultPriorityLevel { Name = "Alert", Priority = FaultPriority.alert },
                new FaultPriorityLevel { Name = "Critical", Priority = FaultPriority.crit },
                new FaultPriorityLevel { Name = "Error", Priority = FaultPriority.err },
                new FaultPriorityLevel { Name = "Warning", Priority = FaultPriority.warning },
            };
        }

        private static List<DomainStatus> GetDomainStatusList()
        {
            return new List<DomainStatus>
            {
                new DomainStatus { Name = "System A", Domain = DomainValues.domain_A },
                new DomainStatus { Name = "System B", Domain = DomainValues.domain_B },
                new DomainStatus { Name = "System A and B", Domain = DomainValues.domain_A_and_B },
            };
        }

        /// <summary>
        /// These display strings are the keys checked by the visibility flags, the reset handlers
        /// and OnFinishCmd.
        /// </summary>
        private static List<string> GetEscalationParametersList()
        {
            return new List<string>
            {
                "Destination",
                "Priority",
                "Chime",
            };
        }

        private static List<string> GetEscalationParametersListAdvanced()
        {
            return new List<string>
            {
                "Volume",
                "Override pre-selected Zones",
                "On Busy",
                "On Interrupt",
                "Release Delay",
                "Timeout",
            };
        }
        #endregion

        /// <summary>
        /// Fills the destination lists from the received zone list.
        /// </summary>
        /// <param name="list">Zone List</param>
        private void OnReceiveZoneList(ZoneList list)
        {
            // Every reply rebuilds the three zone dictionaries. _stepDestinations is created once
            // and then merged, because output lines from OnReceiveAudioOutputSourcesList share it.
            // A duplicate zone UserName within one reply makes Dictionary.Add throw.
            _destinations = new CollectionViewSource { Source = new Dictionary<string, string>() };
            _alsoInclude = new CollectionViewSource { Source = new Dictionary<string, string>() };
            _alwaysInclude = new CollectionViewSource { Source = new Dictionary<string, string>() };

            foreach (var zone in list)
            {
                (_destinations.Source as Dictionary<string, string>).Add(zone.UserName, zone.DisplayName);
                (_alsoInclude.Source as Dictionary<string, string>).Add(zone.UserName, zone.DisplayName);
                (_alwaysInclude.Source as Dictionary<string, string>).Add(zone.UserName, zone.DisplayName);

                if (_stepDestinations == null)
                {
                    _stepDestinations = new CollectionViewSource { Source = new Dictionary<string, string>() };
                    (_stepDestinations.Source as Dictionary<string, string>).Add(zone.UserName, zone.DisplayName);
                }
                else if ((_stepDestinations.Source as Dictionary<string, string>).ContainsKey(zone.UserName))
                {
                    (_stepDestinations.Source as Dictionary<string, string>)[zone.UserName] = zone.DisplayName;
                }
                else
                {
                    (_stepDestinations.Source as Dictionary<string, string>).Add(zone.UserName, zone.DisplayName);
                }
            }
        }

        private void SetSelectedDestinationsSettings()
        {
            // Each load clears the selections and attaches the handlers before adding the stored
            // zones, so the all-zones and always-include rules see the loading additions.
            SelectedDestinations.Clear();
            SelectedDestinations.CollectionChanged += SelectedDestinationsCollectionChanged;

            SelectedStepDestinations.Clear();
            SelectedStepDestinations.CollectionChanged += SelectedVsDestinations_CollectionChanged;

            if (SetAction.Zones != null && SetAction.Zones.Count > 0)
            {
                // Step actions select from the merged step list; other actions select from the
                // destinations after unknown zones are removed.
                if (Name.Equals("Volume Control") || Name.Equals("Advanced Program Control"))
                {
                    foreach (var item in _stepDestinations.Source as Dictionary<string, string>)
                    {
                        if (SetAction.Zones.Contains(item.Key))
                        {
                            SelectedStepDestinations.Add(item);
                        }
                    }
                }
                else
                {

                    // Changes SetAction.Zones itself: stored zones that are no longer among the
                    // known zones are removed.
                    RemoveInvalidZones();


                    foreach (var item in _destinations.Source as Dictionary<string, string>)
                    {
                        if (SetAction.Zones.Contains(item.Key))
                        {
                            SelectedDestinations.Add(item);
                        }
                    }

                    // Same all-zones comparison as SelectedDestinationsCollectionChanged, run once
                    // after loading.
                    var initialZonesArray = SelectedDestinations.OrderBy(x => x.Key).Where(x => IsZone(x.Key)).ToArray();
                    var sourceZones = (_destinations.Source as Dictionary<string, string>).Where(x => IsZone(x.Key)).ToArray();
                    IsAllZonesChecked = initialZonesArray.SequenceEqual(sourceZones);
                }
            }
        }

        private void RemoveInvalidZones()
        {
            // Only keys in the zone range that are missing from the destination dictionary are
            // removed; other keys stay even when unknown. Removal happens in a second loop because
            // the first one enumerates the same list.
            var zonesToRemove = new List<string>();
            foreach (var zone in SetAction.Zones)
            {
                if (IsZone(zone) && !(_destinations.Source as Dictionary<string, string>).ContainsKey(zone))
                {
                    zonesToRemove.Add(zone);
                }
            }

            foreach (var zone in zonesToRemove)
            {
                SetAction.Zones.Remove(zone);
            }
        }

        private void SetSelectedAlwaysIncludeSettings()
        {
            SelectedAlwaysIncludeDestinations.Clear();
            // The handler is attached before the stored entries are added, so each addition
            // refilters the destination list.
            SelectedAlwaysIncludeDestinations.CollectionChanged += SelectedAlwaysIncludeDestinations_CollectionChanged;

            if (SetAction.AlwaysIncludeZones != null && SetAction.AlwaysIncludeZones.Count > 0)
            {
                foreach (var item in _alwaysInclude.Source as Dictionary<string, string>)
                {
                    if (SetAction.AlwaysIncludeZones.Contains(item.Key))
                    {
                        SelectedAlwaysIncludeDestinations.Add(item);
                    }
                }
            }

            // The auto select flag is loaded after the list. An empty list clears it through the
            // handler below.
            if (SetAction.AutoSelect != null)
            {
                IsAutoSelectChecked = SetAction.AutoSelect.Value;
            }
        }

        void SelectedAlwaysIncludeDestinations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Refilters destinations so always-include zones drop out of them. An emptied list
            // also switches auto select off.
            SetDestionationsFilter();

            if (SelectedAlwaysIncludeDestinations.Count == 0)
            {
                IsAutoSelectChecked = false;
            }

            RaisePropertyChanged(nameof(IsAlwaysIncludeSelected));
            RaisePropertyChanged(nameof(SelectedAlwaysIncludeDestinations));
        }

        private void SelectedVsDestinations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the step destination selection counts as an edit.
            this.PendingChanges = true;
        }

        private void OnReceiveAlwaysIncludeDestinationList(ZoneList list)
        {
            // The handler is detached while the list is refilled, so the refill does not refilter
            // destinations item by item; it is attached again afterwards.
            SelectedIncludeDestinations.CollectionChanged -= SelectedAlsoIncludeDestinationsCollectionChanged;
            SelectedIncludeDestinations.Clear();
            foreach (var zone in list)
            {
                SelectedIncludeDestinations.Add(new KeyValuePair<string, string>(zone.UserName, zone.DisplayName));
            }
            SelectedIncludeDestinations.CollectionChanged += SelectedAlsoIncludeDestinationsCollectionChanged;
        }

        private void SetSelectedAlsoIncludeSettings()
        {
            // The stored also-include zones replace whatever the selection held. Adding them
            // through the handler refilters the destinations.
            SelectedIncludeDestinations?.Clear();
            SelectedIncludeDestinations.CollectionChanged += SelectedAlsoIncludeDestinationsCollectionChanged;
            if (SetAction.AlsoIncludeZones != null && SetAction.AlsoIncludeZones.Count > 0)
            {
                foreach (var item in _alsoInclude.Source as Dictionary<string, string>)
                {
                    if (SetAction.AlsoIncludeZones.Contains(item.Key))
                    {
                        SelectedIncludeDestinations.Add(item);
                    }
                }
            }
        }

        private void SelectedAlsoIncludeDestinationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetDestionationsFilter();
            RaisePropertyChanged(nameof(SelectedIncludeDestinations));
        }

        private static Collection<string> GetActions(bool addActions)
        {
            // Trigger choices; an empty list is used for nodes where IsTriggerHidden holds.
            Collection<string> actions = new Collection<string>();
            if (addActions)
            {
                actions.Add("On Action");
                actions.Add("Off Action");
            }

            return actions;
        }

        private static Collection<string> GetModifyIds()
        {
            Collection<string> ids = new Collection<string>();
            foreach (var id in Enumerable.Range(1, 10))
            {
                ids.Add(String.Format("#{0}", id));
            }
            return ids;
        }

        private void OnReceiveAudioSourcesList(List<AudioSource> list)
        {
            // _audioSources and _chimeSources wrap the same list, so entries added or removed for
            // one are seen by both.
            SelectedSources.Clear();

            _audioSources = new CollectionViewSource { Source = list };
            _audioSources.GroupDescriptions.Add(new PropertyGroupDescription("Source"));

            _chimeSources = new CollectionViewSource { Source = list };
            _chimeSources.GroupDescriptions.Add(new PropertyGroupDescription("Chime"));

            // Only line sources whose username ends in "0" are checked. Each one triggers a model
            // query through RequestDeviceModel; when the reply starts with one of the three listed
            // prefixes, the source is added to the destination and also-include dictionaries.
            foreach (var item in list.Where(s => s.Source == PaSource.source_line && s.UserName.EndsWith("0")))
            {
                RequestDeviceModel(item.UserName);
                if (!string.IsNullOrEmpty(receivedFromRequest))
                {
                    if (receivedFromRequest.StartsWith("ECPIR") ||
                        receivedFromRequest.StartsWith("EAPII") ||
                        receivedFromRequest.StartsWith("EAPFX"))
                    {
                        UpdateDestinations(item);
                        UpdateAlsoIncludeDestination(item);
                    }
                }
            }
        }

        private void UpdateDestinations(AudioSource x)
        {
            // Adds or renames the entry. It does nothing until the zone list has created the
            // dictionary.
            if (_destinations?.Source == null) { return; }

            if ((_destinations.Source as Dictionary<string, string>).ContainsKey(x.UserName))
            {
                (_destinations.Source as Dictionary<string, string>)[x.UserName] = x.DisplayName;
            }
            else
            {
                (_destinations.Source as Dictionary<string, string>).Add(x.UserName, x.DisplayName);
            }
        }

        private void UpdateAlsoIncludeDestination(AudioSource x)
        {
            // Same as UpdateDestinations for the also-include dictionary.
            if (_alsoInclude?.Source == null) { return; }

            if ((_alsoInclude.Source as Dictionary<string, string>).ContainsKey(x.UserName))
            {
                (_alsoInclude.Source as Dictionary<string, string>)[x.UserName] = x.DisplayName;
            }
            else
            {
                (_alsoInclude.Source as Dictionary<string, string>).Add(x.UserName, x.DisplayName);
            }
        }

        private void RequestDeviceModel(string userName)
        {
            // Sends an XPath query for the endpoint's configured model with the
            // "RequestConfigData" token; the username is placed between the quotes as given. The
            // reply is only usable if RequestModelCallBack runs before Send returns.
            receivedFromRequest = string.Empty;
            var msg = new NotificationMessageAction<string>("/config_endpoints/endpoints/endpoint[username='" + userName + "']/config/model", RequestModelCallBack);
            Messenger.Default.Send(msg, "RequestConfigData");
        }

        private void RequestModelCallBack(string receivedData)
        {
            receivedFromRequest = receivedData;
        }

        private void OnReceiveAudioOutputSourceList(List<AudioSource> list)
        {
            _audioFeedbackSources = new CollectionViewSource { Source = list };
            _audioFeedbackSources.GroupDescriptions.Add(new PropertyGroupDescription("Feedback Source"));
        }

        private void OnReceiveAudioOutputSourcesList(List<AudioSource> list)
        {
            // Adds only output sources. It creates the step dictionary if the zone list has not
            // done so yet, and otherwise adds or renames entries by username.
            if (_stepDestinations == null)
            {
                var dict = new Dictionary<string, string>();
                foreach (var item in list.Where(s => s.Source == PaSource.source_output))
                {
                    dict.Add(item.UserName, item.DisplayName);
                }

                _stepDestinations = new CollectionViewSource { Source = dict };
            }
            else
            {
                foreach (var item in list.Where(s => s.Source == PaSource.source_output))
                {
                    if ((_stepDestinations.Source as Dictionary<string, string>).ContainsKey(item.UserName))
                    {
                        (_stepDestinations.Source as Dictionary<string, string>)[item.UserName] = item.DisplayName;
                    }
                    else
                    {
                        (_stepDestinations.Source as Dictionary<string, string>).Add(item.UserName, item.DisplayName);
                    }
                }
            }
        }

        private void OnReceiveTicktoneSourcesList(List<MessageFileAudioSource> list)
        {
            // Both tone pickers wrap the same list, each with its own view.
            _tickToneSourcesA = new CollectionViewSource { Source = list };
            _tickToneSourcesA.GroupDescriptions.Add(new PropertyGroupDescription("Tick Tone"));

            _tickToneSourcesB = new CollectionViewSource { Source = list };
            _tickToneSourcesB.GroupDescriptions.Add(new PropertyGroupDescription("Tick Tone"));
        }

        private void OnReceiveExternalEndpointSourcesList(List<ExternalEndpoint> list)
        {
            _externalEndpoints = new CollectionViewSource { Source = list };
            _externalEndpoints.GroupDescriptions.Add(new PropertyGroupDescription("External Device"));
        }

        private void OnReceiveMessageSourcesList(List<DeviceEndpoint> list)
        {
            messageSources = new CollectionViewSource { Source = list };
            messageSources.GroupDescriptions.Add(new PropertyGroupDescription("Device"));
        }

        private void OnAmplifierListReceived(List<AmplifierEndpoint> list)
        {
            amplifierList = new CollectionViewSource { Source = list };
        }

        private void OnReceiveProgramSequencesList(List<ProgramSequence> list)
        {
            _programSequences = new CollectionViewSource { Source = list };
        }

        private void SetAudioSourceFilter()
        {
            // For group_cancel, the filter follows the feature value. Otherwise the checks run in
            // order: Live Speech, then the stored alarm, message, program and mute ids, then
            // Record Message, then line ids. With several ids set, the first in this order
            // decides.
            if (SetAction.SetupAction.Equals("group_cancel") && SelectedFeatureType != null)
            {
                //default
                if (SelectedFeatureType.Value.Equals("group") || SelectedFeatureType.Value.Equals("all") || IsDefaultPTTStopKey())
                {
                    _audioSources.View.Filter = AllFilter;
                }
                else if (SelectedFeatureType.Value.Equals("audio_program"))
                {
                    _audioSources.View.Filter = ProgramFilter;
                }
                else if (SelectedFeatureType.Value.Equals("audio_message"))
                {
                    _audioSources.View.Filter = MessageFilter;
                }
                else if (SelectedFeatureType.Value.Equals("alarmsignal"))
                {
                    _audioSources.View.Filter = AlarmFilter;
                }
                else if (SelectedFeatureType.Value.Equals("call_event"))
                {
                    _audioSources.View.Filter = LocalMuteFilter;
                }
                else if (SelectedFeatureType.Value.Equals("custom"))
                {
                    _audioSources.View.Filter = ExcludeChimeFilter;
                }
                else
                {
                    _audioSources.View.Filter = AllFilter;
                }
            }
            else if (Name.Equals("Live Speech"))
            {
                _audioSources.View.Filter = LineFilter;
            }
            else if (SetAction.AlarmId != null)
            {
                _audioSources.View.Filter = AlarmFilter;
            }
            else if (SetAction.MessageId != null)
            {
                _audioSources.View.Filter = MessageFilter;
            }
            else if (SetAction.ProgramId != null && !Name.Equals("Record Message"))
            {
                _audioSources.View.Filter = ProgramFilter;
            }
            else if (SetAction.MuteID != null)
            {
                _audioSources.View.Filter = LocalMuteFilter;
            }
            else if (Name.Equals("Record Message"))
            {
                _audioSources.View.Filter = InputLineFilter;
            }
            else if (SetAction.LineId != null && !Name.Equals("Line Measurement") && !Name.Equals("Tick Tone") && SetAction.OnCallEvent == null)
            {
                _audioSources.View.Filter = LineFilter;
            }
            else
            {
                _audioSources.View.Filter = AllFilter;
            }
        }

        private void SetAmplifierFilter()
        {
            // Without an endpoint root the existing filter stays. With one, non-backup amplifiers
            // are kept, narrowed to the same model for the one model string checked, and to the
            // same registration system when the root has an AbSystem.
            var rootNodeItem = _item.RootNodeItem as EndpointItem;
            if (rootNodeItem == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(rootNodeItem.AbSystem))
            {
                if ("ENA2200".Equals(rootNodeItem.DeviceModel))
                {
                    amplifierList.View.Filter = FilterByModel;
                }
                else
                {
                    amplifierList.View.Filter = FilterBackupAmps;
                }
            }
            else
            {
                if ("ENA2200".Equals(rootNodeItem.DeviceModel))
                {
                    amplifierList.View.Filter = FilterByModelAndSystem;
                }
                else
                {
                    amplifierList.View.Filter = FilterBackupAmpsAndSystem;
                }
            }
        }

        private void ResetSourceSelection()
        {
            if (SelectedSources != null)
            {
                SelectedSources.Clear();
            }
        }

        private void SetEmptyText()
        {
            // The empty text is blank for no feature and for "custom", and "All" for every other
            // feature.
            if (SelectedFeatureType == null || SelectedFeatureType.Value.Equals("custom"))
            {
                EmptyText = string.Empty;
            }
            else
            {
                EmptyText = "All";
            }
            RaisePropertyChanged(nameof(EmptyText));
        }

        private void SetActivatorFilter()
        {
            // On an AB system, a rack device whose root endpoint has AbSyncInputCmd set to false
            // loses the Toggle entry; a missing value counts as true. Every other case shows all
            // activators.
            if (IsOnRackDevice && IsABSystem && _item.RootNodeItem is EndpointItem && !((EndpointItem)_item.RootNodeItem).AbSyncInputCmd.GetValueOrDefault(true))
            {
                _activators.View.Filter = NoToggleFilter;
            }
            else
            {
                _activators.View.Filter = null;
            }
        }

        private void SetAudioCodecFilter()
        {
            // The same four names get "g722" as their codec default in SetDefaultCodecParams.
            if (Name == "Alarm" || Name == "Message" || Name == "Live Speech" || Name == "Play Recorded Message")
            {
                _audioCodecs.View.Filter = CodecFilter;
            }
            else
            {
                _audioCodecs.View.Filter = null;
            }
        }

        private void SetDestionationsFilter()
        {
            if (SetAction.SetupAction.Equals("group_cancel") && SelectedFeatureType != null)
            {
                //default
                if (SelectedFeatureType.Value.Equals("all") || IsDefaultPTTStopKey())
                {
                    _destinations.View.Filter = AllFilter;
                }
                else
                {
                    _destinations.View.Filter = null;
                }
            }

            // group_modify hides zones already in also-include, and custom_fault shows only
            // zone-range keys. Live Speech on a DAK hides the panel itself and always-include
            // zones. All others hide always-include zones.
            if (SetAction.SetupAction.Equals("group_modify"))
            {
                _destinations.View.Filter = AlsoIncludeFilter;
            }
            else if (SetAction.SetupAction.Equals("custom_fault"))
            {
                _destinations.View.Filter = OnlyZonesFilter;
            }
            else if (Name.Equals("Live Speech") && IsOnDAK)
            {
                _destinations.View.Filter = CurrentPanelFilter;
            }
            else if (_destinations.View != null)
            {
                _destinations.View.Filter = AlwaysIncludeFilter;
            }
        }

        private void SetSelectedFeature()
        {
            //Keep sources
            var tmpSources = new List<string>(SetAction.Sources);

            // Setting SelectedFeatureType clears SelectedSources. The stored sources are restored
            // from the copy and reselected through SetSources once the loop ends. With no stored
            // feature, "all" is chosen when there are no sources and "custom" when there are some.
            foreach (FeatureType featureType in _featureType.Source as ICollection<FeatureType>)
            {
                if (SetAction.Feature != null && featureType.Value.Equals(SetAction.Feature))
                {
                    SelectedFeatureType = featureType;
                    break;
                }

                if (SetAction.Feature == null)
                {
                    if (SetAction.Sources == null || SetAction.Sources.Count < 1)
                    {
                        if (featureType.Value.Equals("all"))
                        {
                            SelectedFeatureType = featureType;
                            break;
                        }
                    }
                }

                if (SetAction.Feature == null && SetAction.Sources != null && SetAction.Sources.Count > 0 && featureType.Value.Equals("custom"))
                {
                    SelectedFeatureType = featureType;
                    break;
                }
            }

            SetAction.Sources = new List<string>(tmpSources);
            SetSources();
        }

        private void RestoreDefaultValues()
        {
            // Writes the defaultParams snapshot back into the bound properties. Null on busy and
            // on interrupt values take the per-name defaults. Timeout and DeleteTimeout are
            // clamped to the current bounds.
            IsUsePttChecked = defaultParams.usePtt;
            VolumeOffset = defaultParams.volumeOffset;
            SelectedOnBusyAction = defaultParams.onBusy ?? GetDefaultOnBusyAction(Name);
            SelectedOnInterruptAction = defaultParams.onInterrupt ?? GetDefaultOnInterruptAction(Name);
            ReleaseDelay = defaultParams.releaseDelay;
            DynamicDestination = defaultParams.dynamicDestination;
            OneTimeEscalation = defaultParams.oneTimeEscalation;
            OnAlarm = defaultParams.onAlarm;
            Timeout = (uint)defaultParams.timeout;
            UseTimeout = defaultParams.enableTimeout;
            IsAlarm = defaultParams.isAlarm;
            TickRepeat = defaultParams.tickRepeat;
            TickOffset = defaultParams.tickOffset;
            DeleteTimeout = defaultParams.deleteTimeout;
            UseDeleteTimeout = defaultParams.enableDeleteTimeout;
            ExternalAudio = defaultParams.externalAudio;
            AudioCodec = defaultParams.audioCodec;

            // Record Message also resets feedback to the default id and removes the stored source
            // and program ids from the action. The source is reset only on DAK nodes.
            if (Name.Equals("Record Message"))
            {
                if (IsOnDAK)
                {
                    SetSelectedSourceFromID(defaultParams.selectedSource);
                }

                SetSelectedAudioFeedbackFromID(defaultParams.audioFeedback);

                SetAction.SourceId = null;
                SetAction.ProgramId = null;
            }
            else if (Name.Equals("Live Speech"))
            {
                // Clears the source selection.
                SetSelectedSourceFromID(""); // Set "none" to the source list
            }
            else if (IsRecallControlOnPanelDevice())
            {
                SetSelectedDeviceFromID(defaultParams.selectedMessageSource);
            }
        }

        private static string GetDefaultOnInterruptAction(string name)
        {
            // Live Speech defaults to "cancel" on interrupt; all other actions default to "mute".
            string defaultOnInterruptAction;
            if (name == "Live Speech")
            {
                defaultOnInterruptAction = "cancel";
            }
            else
            {
                defaultOnInterruptAction = "mute";
            }

            return defaultOnInterruptAction;
        }

        private static string GetDefaultOnBusyAction(string name)
        {
            // Play Recorded Message defaults to "queue" when busy, Live Speech to "reject", and
            // all other actions to "go_partial".
            string defaultOnBusyAction;
            switch (name)
            {
                case "Play Recorded Message":
                    defaultOnBusyAction = "queue";
                    break;
                case "Live Speech":
                    defaultOnBusyAction = "reject";
                    break;
                default:
                    defaultOnBusyAction = "go_partial";
                    break;
            }

            return defaultOnBusyAction;
        }

        private void CheckABsystem()
        {
            // Leaves IsABSystem false when the root is not an EndpointItem; otherwise any non-null
            // AbSystem counts as AB.
            if (_item.RootNodeItem is EndpointItem)
            {
                if ((_item.RootNodeItem as EndpointItem).AbSystem == null)
                {
                    IsABSystem = false;
                }
                else
                {
                    IsABSystem = true;
                }
            }
        }

        private void SetNodeBasedProperties()
        {
            // CIO and CI nodes are told apart by whether the XPath contains a gpio key. Call
            // action nodes also need an action key in the XPath. The rack and device group flags
            // come from fixed lists of device type strings.
            if (_item != null)
            {
                IsOnCI = !_item.XPath.Contains("gpio[kid='gpio") && _item.IsCIAction;
                IsOnDAK = _item.IsDAKAction || _item.IsDAK;
                IsOnVAD = _item.IsVADAction || _item.IsVAD;
                IsOnCIO = _item.XPath.Contains("gpio[kid='gpio") && _item.IsCIAction;
                IsOnActionCall = _item.XPath.Contains("/action[kid=") && _item.IsCallAction;

                if (_item.EndpointDeviceType != null)
                {
                    IsOnEna = _item.EndpointDeviceType.Equals("ENA2200") ||
                        _item.EndpointDeviceType.Equals("ENA2400") ||
                        _item.EndpointDeviceType.Equals("ENA2400AC") ||
                        _item.EndpointDeviceType.Equals("ENA2200-AC2") ||
                        _item.EndpointDeviceType.Equals("ENA2400-AC2");
                    IsOnEsc = _item.EndpointDeviceType.Equals("ESC1");
                    IsOnTkis = _item.EndpointDeviceType.Equals("TKIS-2") || _item.EndpointDeviceType.Equals("LCM-A") || _item.EndpointDeviceType.Equals("1670-Analog-Amplifier_TKIS-2");
                    IsOnTkie = _item.EndpointDeviceType.Equals("TKIE-1") || _item.EndpointDeviceType.Equals("TKIE-2");
                }
            }
        }

        private bool IsDefaultPTTStopKey()
        {
            // A group_cancel whose only source is "_local", as AddActionToNode builds for Live
            // Speech release actions. Sources must not be null.
            return SetAction.SetupAction.Equals("group_cancel") &&
                (SetAction.Sources.Count == 1 && SetAction.Sources[0].Equals("_local"));
        }

        private void ResetReleaseDelay(AlarmActivator oldActivator)
        {
            // Escalations keep their delay untouched. Choosing Start sets the delay to 0. Any
            // other activator restores the stored delay during the first load, or when the
            // previous activator was Start. For example, Start to Stop restores a stored 5, while
            // Stop to Toggle keeps the current value.
            if (!IsCallEscalation)
            {
                if (_selectedActivator?.Trigger == AlarmActivation.Start)
                {
                    ReleaseDelay = 0;
                }
                else
                {
                    if (SetAction.ReleaseDelay != null)
                    {
                        if (!initDone || (oldActivator != null && oldActivator.Trigger == AlarmActivation.Start))
                        {
                            ReleaseDelay = (int)SetAction.ReleaseDelay;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assigning new DefaultParameters() in the constructor resets every member to null, zero
        /// or false. The members left at those values restore as such.
        /// </summary>
        private struct DefaultParameters
        {
            internal bool usePtt;   //IsUsePttChecked
            internal int volumeOffset;  //VolumeOffset
            internal string onBusy;  //SelectedOnBusyAction
            internal string onInterrupt;    //SelectedOnInterruptAction
            internal int releaseDelay;  //ReleaseDelay
            internal uint timeout;    //Timeout
            internal bool? dynamicDestination;  //DynamicDestination
            internal bool? oneTimeEscalation;    //OneTimeEscalation
            internal bool enableTimeout;  //UseTimeout
            internal OnAlarmAction onAlarm; //OnAlarm
            internal bool? isAlarm; // IsAlarm
            internal uint tickRepeat;     //TickRepeat
            internal uint tickOffset;     //TickOffset
            internal string selectedSource;
            internal string audioFeedback;
            internal string selectedMessageSource;
            internal uint deleteTimeout;   //Delete timeout for record message
            internal bool enableDeleteTimeout;  //UseDeleteTimeout
            internal bool externalAudio; //use external audio selection for program
            internal string audioCodec; //the audio codec that should be used
        }
    }
}
