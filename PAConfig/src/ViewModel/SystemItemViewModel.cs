/*
 * Lets the user edit one system's alarms, messages, chimes, tick tones, programs, local mutes,
 * external devices, external sources, flowires and system configuration, and trades all of that
 * data with the rest of the application over the MVVM Light Messenger. The constructor registers a
 * handler for each token and then sends requests. The list replies build ObservableCollections
 * with sorted CollectionViewSources, and each handler unregisters itself after its first list.
 * Choosing an item hooks its PropertyChanged. An AddedNew*Command sets an insert flag, calls
 * BeginEdit and asks for the next number, whose reply names the new row. A commit property change
 * sends the item with a Set* token, and removing an item sends a delete unless an insert flag
 * blocks it. Per-section Pending* flags feed PendingChanges, and Dispose undoes every registration
 * and subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PAConfig.Properties;
using PACommon;
using PAConfigData;
using PAConfigData.Alarms;
using PAConfigData.Enums;
using PAConfigModel.Models;
using Telerik.Windows.Controls;

// ReSharper disable ExplicitCallerInfoArgument

namespace PAConfig.ViewModel
{
    public class SystemItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Tree item behind this view model. DisplayName reads and writes its Header, and
        /// RootHeader passes its RootHeader through unchanged.
        /// </summary>
        private readonly SystemItem _systemItem;

        #region Insert Modes

        /// <summary>
        /// Each insert flag is set by the matching AddedNew*Command and cleared by the first
        /// Send*Data call or by the matching EditEnded command. While a flag is set, removals from
        /// its list send no delete message. The first send after an insert also calls BeginEdit on
        /// the item again.
        /// </summary>
        private bool _messageInsertMode;
        private bool _chimeInsertMode;
        private bool _programInsertMode;
        private bool _alarmInsertMode;
        private bool _localMuteInsertMode;
        private bool _externalDeviceInsertMode;
        private bool _externalSourceInsertMode;
        private bool _flowireInsertMode;

        #endregion
        /// <summary>
        /// Set by DeletingCommand before a row is removed. Only DeleteAlarmDirno reads it: alarm
        /// delete messages are sent only while it is true, and it is cleared after they are sent.
        /// </summary>
        private bool _deletingItem;

        /// <summary>
        /// When true, ExecuteEditEndedAlarmCommand returns at once and leaves insert mode, the
        /// pending flag and the verification state as they are. It is set when the user answers No
        /// to the unverified-sequence prompt. It is cleared on cancel, on a verification error and
        /// in PrepareAlarmForSaving.
        /// </summary>
        private bool _doNotExecuteEditEnded;
        /// <summary>
        /// Created with the field rather than when a list arrives, so AlarmSource is never null.
        /// Dispose relies on that when it unsubscribes without a null check. OnReceiveAlarmSequence
        /// fills it.
        /// </summary>
        private ObservableCollection<PaAlarm> _alarmSource = new ObservableCollection<PaAlarm>();
        /// <summary>
        /// Range index passed to CommonFunctions.DirnoIsInExigoRange when a new external source is
        /// checked. It stays 0 until a dirnoRangeIndex message arrives.
        /// </summary>
        private int _dirnoRangeIndex;
        /// <summary>
        /// Directory numbers from the requestedDirnos reply. The received list object itself is
        /// kept: SendExternalSourceData adds to it and DeleteExternalSourceDirno removes from it.
        /// It is null until that reply has arrived.
        /// </summary>
        private List<string> _currentDirectoryNumbers;

        /// <summary>
        /// Property name raised by the DisplayName setter.
        /// </summary>
        public const string DisplayNamePropertyName = "DisplayName";

        /// <summary>
        /// Each Send request here comes after the Register call for its reply token. A reply that
        /// the messenger delivers while Send is still running therefore still reaches this
        /// instance.
        /// </summary>
        public SystemItemViewModel(SystemItem systemItem)
        {
            _systemItem = systemItem;

            // Every handler goes through DispatcherHelper.CheckBeginInvokeOnUI. That runs the work
            // at once when already on the UI thread and otherwise queues it on the dispatcher, so
            // collections and bound properties change only on the UI thread.
            Messenger.Default.Register<PaAlarm>(this, "requestedAlarm",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAlarmSequence(action)));

            Messenger.Default.Register<string>(this, "requestedMessageParams",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveMessageParams(action)));

            Messenger.Default.Register<string>(this, "requestedChimeParams",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveChimeParams(action)));

            // The next_* replies fill in the row started by the latest AddedNew*Command. Each
            // handler writes to the current selection (or AlarmSequence), so that selection must
            // still be the new row and must not be null when the reply is handled.
            Messenger.Default.Register<string>(this, "next_alarmsignal",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNextAlarmDirno(action)));

            Messenger.Default.Register<string>(this, "next_audio_message",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNextMessageDirno(action)));

            // Only messages and chimes ask for a filename index; the reply is a uint that goes
            // straight into FileIndex.
            Messenger.Default.Register<uint>(this, "next_filename_index_audio_message",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNextMessageFilenameIndex(action)));

            Messenger.Default.Register<string>(this, "next_chime",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNextChimeDirno(action)));

            Messenger.Default.Register<uint>(this, "next_filename_index_chime",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNextChimeFilenameIndex(action)));

            Messenger.Default.Register<string>(this, "next_audio_program",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNextProgramDirno(action)));

            Messenger.Default.Register<string>(this, "next_call_event",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNextLocalMuteDirno(action)));

            Messenger.Default.Register<string>(this, "next_external_device",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNextExternalEndpoint(action)));

            Messenger.Default.Register<string>(this, "next_flowire",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNextFlowireEndpoint(action)));

            // The four list handlers registered from here on unregister themselves after their
            // first list, so each list and its view is built once per instance.
            Messenger.Default.Register<List<AudioSource>>(this, "audioSourceList",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAudioSourcesList(action)));

            Messenger.Default.Send(ViewModelMessage.GetAudioSourceList);

            Messenger.Default.Register<List<ExternalEndpoint>>(this, "externalEndpointsSourceList",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveExternalEndpointSourcesList(action)));

            Messenger.Default.Send(ViewModelMessage.GetExternalEndpoints);

            Messenger.Default.Register<List<ExternalSource>>(this, "externalSourcesList",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveExternalSourcesList(action)));

            Messenger.Default.Send(ViewModelMessage.GetExternalSources);

            Messenger.Default.Register<List<FlowireEndpoint>>(this, MessengerTokens.FlowireSourceList,
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveFlowireSourcesList(action)));

            Messenger.Default.Send(ViewModelMessage.GetFlowires);

            Messenger.Default.Register<Dictionary<string, string>>(this, "currentProjectInfo",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnreceiveSystemInfo(action)));

            Messenger.Default.Send(ViewModelMessage.GetProjectInfo);

            Messenger.Default.Register<SystemConfig>(this, "systemConfiguration",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSystemConfiguration(action)));

            Messenger.Default.Send(ViewModelMessage.GetSystemConfiguration);

            // Firewall updates only cause FlowireInfoText to be re-read; the message itself
            // carries no data.
            Messenger.Default.Register<ViewModelMessage>(this, "firewallUpdate",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveViewModelMessage(action)));

            Messenger.Default.Register<List<string>>(this, "requestedDirnos",
                action =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDirnoList(action)));

            // Stores the range index directly, with no other work on arrival.
            Messenger.Default.Register<int>(this, "dirnoRangeIndex",
                idx =>
                    DispatcherHelper.CheckBeginInvokeOnUI(() => _dirnoRangeIndex = idx));
            
            // Two directory requests follow the requestedDirnos registration: the ViewModelMessage
            // itself, and the text "username" under the requestDirectoryTable token.
            Messenger.Default.Send(ViewModelMessage.RequestDirectoryTable);
            Messenger.Default.Send("username", "requestDirectoryTable");
        }

        /// <summary>
        /// Detaches from every messenger token and data object this instance subscribed to, so
        /// neither keeps calling it after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // AlarmSequence is null if no alarm was ever received or chosen.
            if (_alarmSequence != null)
            {
                _alarmSequence.PropertyChanged -= OnAlarmSequencePropertyChanged;
            }

            // Each Unregister uses the same message type and token as its Register call. In MVVM
            // Light a mismatch in either leaves that registration in place.
            Messenger.Default.Unregister<PaAlarm>(this, "requestedAlarm");
            Messenger.Default.Unregister<string>(this, "requestedMessageParams");
            Messenger.Default.Unregister<string>(this, "requestedChimeParams");
            Messenger.Default.Unregister<string>(this, "next_alarmsignal");
            Messenger.Default.Unregister<string>(this, "next_audio_message");
            Messenger.Default.Unregister<uint>(this, "next_filename_index_audio_message");
            Messenger.Default.Unregister<string>(this, "next_chime");
            Messenger.Default.Unregister<uint>(this, "next_filename_index_chime");
            Messenger.Default.Unregister<string>(this, "next_audio_program");
            Messenger.Default.Unregister<string>(this, "next_call_event");
            Messenger.Default.Unregister<string>(this, "next_external_device");
            Messenger.Default.Unregister<string>(this, "next_flowire");
            Messenger.Default.Unregister<List<AudioSource>>(this, "audioSourceList");
            Messenger.Default.Unregister<List<ExternalEndpoint>>(this, "externalEndpointsSourceList");
            Messenger.Default.Unregister<List<ExternalSource>>(this, "externalSourcesList");
            Messenger.Default.Unregister<List<FlowireEndpoint>>(this, MessengerTokens.FlowireSourceList);
            Messenger.Default.Unregister<Dictionary<string, string>>(this, "currentProjectInfo");
            Messenger.Default.Unregister<SystemConfig>(this, "systemConfiguration");
            Messenger.Default.Unregister<ViewModelMessage>(this, "firewallUpdate");
            Messenger.Default.Unregister<List<string>>(this, "requestedDirnos");
            Messenger.Default.Unregister<int>(this, "dirnoRangeIndex");
            // The list collections are null until their lists arrive, hence the null checks.
            // AlarmSource is created with its field and needs none.
            AlarmSource.CollectionChanged -= AlarmSource_CollectionChanged;
            if (MessageSource != null) MessageSource.CollectionChanged -= AudioSource_CollectionChanged;
            if (ChimeSource != null) ChimeSource.CollectionChanged -= AudioSource_CollectionChanged;
            if (TickToneSource != null) TickToneSource.CollectionChanged -= AudioSource_CollectionChanged;
            if (ProgramSource != null) ProgramSource.CollectionChanged -= AudioSource_CollectionChanged;
            if (LocalMuteSource != null) LocalMuteSource.CollectionChanged -= AudioSource_CollectionChanged;
            if (ExternalDeviceSource != null) ExternalDeviceSource.CollectionChanged -= ExternalDevice_CollectionChanged;
            if (ExternalSourcesSource != null) ExternalSourcesSource.CollectionChanged -= ExternalSources_CollectionChanged;
            if (FlowireSource != null) FlowireSource.CollectionChanged -= FlowireSource_CollectionChanged;
            if (_systemConfiguration != null) _systemConfiguration.PropertyChanged -= SystemConfiguration_PropertyChanged;
            // The fields are used, not the lazy properties, so no FirewallFilterItemViewModel or
            // ProgramSequenceViewModel is built just to be disposed.
            _firewallFilter?.Dispose();
            _programSequences?.Dispose();
            // Its CollectionChanged handler is already detached, and Clear raises a Reset that
            // ExternalSources_CollectionChanged ignores anyway. Clearing therefore sends no
            // deleteDirno and leaves _currentDirectoryNumbers as it is.
            ExternalSourcesSource?.Clear();

            base.Dispose(disposing);
        }

        #region System Item Members

        /// <summary>
        /// Shown name of the system, stored as the tree item's Header. Empty and unchanged values
        /// are dropped before anything is written or raised.
        /// </summary>
        [Display(Name = "System Name", Description = "The System Name")]
        public string DisplayName
        {
            get => _systemItem.Header;
            set
            {
                // If editing is started, value becomes null => ignore this
                if (string.IsNullOrEmpty(value)) return;

                // Have OnPropertyChanged only triggered if the name _really_ changes
                if (_systemItem.Header == value) return;
                _systemItem.Header = value;
                OnPropertyChanged(DisplayNamePropertyName);
            }
        }

        /// <summary>
        /// AlarmSource exists from construction. The other *Source getters return null until their
        /// list has arrived, and the *ListView properties are set when that list is handled.
        /// </summary>
        public ObservableCollection<PaAlarm> AlarmSource => _alarmSource;
        /// <summary>
        /// Sorted by Feature; built in OnReceiveAudioSourcesList.
        /// </summary>
        public CollectionViewSource AlarmListView { get; set; }
        public ObservableCollection<MessageAudioSource> MessageSource => _messageSource;

        public CollectionViewSource MessageListView { get; set; }
        public ObservableCollection<AudioSource> ProgramSource => _programSource;

        public CollectionViewSource ProgramListView { get; set; }
        public ObservableCollection<AudioSource> LocalMuteSource => _localMuteSource;

        public CollectionViewSource LocalMuteListView { get; set; }
        public ObservableCollection<MessageAudioSource> ChimeSource => _chimeSource;

        public CollectionViewSource ChimeListView { get; set; }
        /// <summary>
        /// Tick tones get a collection but no sorted view and no selected item.
        /// </summary>
        public ObservableCollection<MessageAudioSource> TickToneSource => _tickToneSource;

        public ObservableCollection<ExternalEndpoint> ExternalDeviceSource => _externalDeviceSource;

        public CollectionViewSource ExternalDeviceListView { get; set; }

        public ObservableCollection<ExternalSource> ExternalSourcesSource => _externalSourcesSource;

        public CollectionViewSource ExternalSourceListView { get; set; }

        public ObservableCollection<FlowireEndpoint> FlowireSource => flowireSource;

        public CollectionViewSource FlowireListView { get; set; }

        /// <summary>
        /// Moves SelectedMessage_PropertyChanged from the old selection to the new one, so only the
        /// current message's edits are forwarded and sent. Any change of selection, including to
        /// null, clears PendingMessageChanges.
        /// </summary>
        public MessageAudioSource SelectedMessage
        {
            get => _selectedMessage;
            set
            {
                if (_selectedMessage != null)
                {
                    _selectedMessage.PropertyChanged -= SelectedMessage_PropertyChanged;
                }

                _selectedMessage = value;

                if (_selectedMessage != null)
                {
                    _selectedMessage.PropertyChanged += SelectedMessage_PropertyChanged;
                    // FileIndex is not copied when the message list is built, so it is requested
                    // per selection. The reply on requestedMessageParams sets it through
                    // OnReceiveMessageParams.
                    Messenger.Default.Send(_selectedMessage.UserName, "requestMessageParams");
                }

                OnPropertyChanged(@"SelectedMessage");

                PendingMessageChanges = false;
            }
        }

        /// <summary>
        /// Same pattern as SelectedMessage, with the requestChimeParams token and
        /// PendingChimeChanges.
        /// </summary>
        public MessageAudioSource SelectedChime
        {
            get => _selectedChime;
            set
            {
                if (_selectedChime != null)
                {
                    _selectedChime.PropertyChanged -= SelectedChime_PropertyChanged;
                }

                _selectedChime = value;

                if (_selectedChime != null)
                {
                    _selectedChime.PropertyChanged += SelectedChime_PropertyChanged;
                    Messenger.Default.Send(_selectedChime.UserName, "requestChimeParams");
                }

                OnPropertyChanged(@"SelectedChime");

                PendingChimeChanges = false;
            }
        }

        /// <summary>
        /// Hooks SelectedProgram_PropertyChanged to the current program only. No parameters are
        /// requested, and PendingProgramChanges is cleared on every change of selection.
        /// </summary>
        public AudioSource SelectedProgram
        {
            get => _selectedProgram;
            set
            {
                if (_selectedProgram != null)
                {
                    _selectedProgram.PropertyChanged -= SelectedProgram_PropertyChanged;
                }

                _selectedProgram = value;

                if (_selectedProgram != null)
                {
                    _selectedProgram.PropertyChanged += SelectedProgram_PropertyChanged;
                }

                OnPropertyChanged(@"SelectedProgram");

                PendingProgramChanges = false;
            }
        }

        /// <summary>
        /// Same pattern as SelectedProgram, for local mutes and PendingLocalMuteChanges.
        /// </summary>
        public AudioSource SelectedLocalMute
        {
            get => _selectedLocalMute;
            set
            {
                if (_selectedLocalMute != null)
                {
                    _selectedLocalMute.PropertyChanged -= SelectedLocalMute_PropertyChanged;
                }

                _selectedLocalMute = value;

                if (_selectedLocalMute != null)
                {
                    _selectedLocalMute.PropertyChanged += SelectedLocalMute_PropertyChanged;
                }

                OnPropertyChanged(@"SelectedLocalMute");

                PendingLocalMuteChanges = false;
            }
        }

        /// <summary>
        /// Moves OnAlarmSequencePropertyChanged to the new alarm and syncs IsLoopChecked with
        /// Repeats, where 0 means looping. It also resets verification, so after any change of
        /// alarm a save shows the unverified prompt until the sequence is verified again.
        /// </summary>
        public PaAlarm AlarmSequence
        {
            get => _alarmSequence;
            set
            {
                if (_alarmSequence != null)
                {
                    _alarmSequence.PropertyChanged -= OnAlarmSequencePropertyChanged;
                }

                _alarmSequence = value;

                if (_alarmSequence != null)
                {
                    _alarmSequence.PropertyChanged += OnAlarmSequencePropertyChanged;
                    IsLoopChecked = _alarmSequence.Repeats == 0;
                }

                // Reset even when the new value is null.
                SequenceVerified = SequenceVerifyStatus.Unverified;

                OnPropertyChanged(@"AlarmSequence");

                PendingAlarmChanges = false;
            }
        }

        /// <summary>
        /// Same pattern for external devices; only the current device's changes reach
        /// SelectedExternalDevice_PropertyChanged.
        /// </summary>
        public ExternalEndpoint SelectedExternalDevice
        {
            get => _selectedExternalDevice;
            set
            {
                if (_selectedExternalDevice != null)
                {
                    _selectedExternalDevice.PropertyChanged -= SelectedExternalDevice_PropertyChanged;
                }

                _selectedExternalDevice = value;

                if (_selectedExternalDevice != null)
                {
                    _selectedExternalDevice.PropertyChanged += SelectedExternalDevice_PropertyChanged;
                }

                OnPropertyChanged(@"SelectedExternalDevice");

                PendingExternalDeviceChanges = false;
            }
        }

        /// <summary>
        /// Same pattern for external sources. The handler it hooks also checks a newly entered
        /// Username against known numbers before sending.
        /// </summary>
        public ExternalSource SelectedExternalSource
        {
            get => _selectedExternalSource;
            set
            {
                if (_selectedExternalSource != null)
                {
                    _selectedExternalSource.PropertyChanged -= SelectedExternalSource_PropertyChanged;
                }

                _selectedExternalSource = value;

                if (_selectedExternalSource != null)
                {
                    _selectedExternalSource.PropertyChanged += SelectedExternalSource_PropertyChanged;
                }

                OnPropertyChanged(@"SelectedExternalSource");

                PendingExternalSourceChanges = false;
            }
        }

        /// <summary>
        /// Same pattern for flowires and PendingFlowireChanges.
        /// </summary>
        public FlowireEndpoint SelectedFlowire
        {
            get => _selectedFlowire;
            set
            {
                if (_selectedFlowire != null)
                {
                    _selectedFlowire.PropertyChanged -= SelectedFlowire_PropertyChanged;
                }

                _selectedFlowire = value;

                if (_selectedFlowire != null)
                {
                    _selectedFlowire.PropertyChanged += SelectedFlowire_PropertyChanged;
                }

                OnPropertyChanged(@"SelectedFlowire");

                PendingFlowireChanges = false;
            }
        }

        /// <summary>
        /// Moves SystemConfiguration_PropertyChanged to the new configuration. Unlike the selection
        /// setters, it leaves its pending flag, PendingDefaultConfigDataChanges, as it is.
        /// </summary>
        public SystemConfig SystemConfiguration
        {
            get => _systemConfiguration;
            set
            {
                if (_systemConfiguration != null)
                {
                    _systemConfiguration.PropertyChanged -= SystemConfiguration_PropertyChanged;
                }

                _systemConfiguration = value;

                if (_systemConfiguration != null)
                {
                    _systemConfiguration.PropertyChanged += SystemConfiguration_PropertyChanged;
                }

                OnPropertyChanged(@"SystemConfiguration");
            }
        }

        /// <summary>
        /// Set to VerifiedOk or VerifiedError by ExecuteVerifySequenceCommand. It goes back to
        /// Unverified on a change of alarm, on edit end and after each send.
        /// OnAlarmSequencePropertyChanged uses it to choose between prompt, refusal and save.
        /// </summary>
        public SequenceVerifyStatus SequenceVerified
        {
            get => _sequenceVerified;
            set
            {
                _sequenceVerified = value;
                OnPropertyChanged(@"SequenceVerified");
            }
        }

        /// <summary>
        /// True when the current alarm's Repeats is 0. SetLoopCommand writes the other way, from
        /// checkbox to Repeats.
        /// </summary>
        public bool IsLoopChecked
        {
            get => _isLoopChecked;
            set
            {
                _isLoopChecked = value;
                OnPropertyChanged(@"IsLoopChecked");
            }
        }

        [Browsable(false)]
        public string RootHeader => _systemItem.RootHeader;

        /// <summary>
        /// Computed on every read. OnReceiveViewModelMessage raises its change when the firewall is
        /// updated, so bindings read it again.
        /// </summary>
        public string FlowireInfoText => GetFlowireInfoText();

        /// <summary>
        /// Each Pending* setter ignores a value equal to the current one. Otherwise it notifies
        /// both itself and PendingChanges, because PendingChanges is computed and has no setter of
        /// its own to raise it.
        /// </summary>
        [Browsable(false)]
        public bool PendingAlarmChanges
        {
            get => _pendingAlarmChanges;
            set
            {
                if (_pendingAlarmChanges == value) return;
                _pendingAlarmChanges = value;
                OnPropertyChanged("PendingAlarmChanges");
                OnPropertyChanged("PendingChanges");
            }
        }

        [Browsable(false)]
        public bool PendingProgramChanges
        {
            get => _pendingProgramChanges;
            set
            {
                if (_pendingProgramChanges == value) return;
                _pendingProgramChanges = value;
                OnPropertyChanged("PendingProgramChanges");
                OnPropertyChanged("PendingChanges");
            }
        }

        [Browsable(false)]
        public bool PendingMessageChanges
        {
            get => _pendingMessageChanges;
            set
            {
                if (_pendingMessageChanges == value) return;
                _pendingMessageChanges = value;
                OnPropertyChanged("PendingMessageChanges");
                OnPropertyChanged("PendingChanges");
            }
        }

        [Browsable(false)]
        public bool PendingLocalMuteChanges
        {
            get => _pendingLocalMuteChanges;
            set
            {
                if (_pendingLocalMuteChanges == value) return;
                _pendingLocalMuteChanges = value;
                OnPropertyChanged("PendingLocalMuteChanges");
                OnPropertyChanged("PendingChanges");
            }
        }

        [Browsable(false)]
        public bool PendingChimeChanges
        {
            get => _pendingChimeChanges;
            set
            {
                if (_pendingChimeChanges == value) return;
                _pendingChimeChanges = value;
                OnPropertyChanged("PendingChimeChanges");
                OnPropertyChanged("PendingChanges");
            }
        }

        [Browsable(false)]
        public bool PendingTickToneChanges
        {
            get => _pendingTickToneChanges;
            set
            {
                if (_pendingTickToneChanges == value) return;
                _pendingTickToneChanges = value;
                OnPropertyChanged("PendingTickToneChanges");
                OnPropertyChanged("PendingChanges");
            }
        }

        [Browsable(false)]
        public bool PendingExternalDeviceChanges
        {
            get => _pendingExternalDeviceChanges;
            set
            {
                if (_pendingExternalDeviceChanges == value) return;
                _pendingExternalDeviceChanges = value;
                OnPropertyChanged("PendingExternalDeviceChanges");
                OnPropertyChanged("PendingChanges");
            }
        }

        [Browsable(false)]
        public bool PendingExternalSourceChanges
        {
            get => _pendingExternalSourceChanges;
            set
            {
                if (_pendingExternalSourceChanges == value) return;
                _pendingExternalSourceChanges = value;
                OnPropertyChanged("PendingExternalSourceChanges");
                OnPropertyChanged("PendingChanges");
            }
        }

        [Browsable(false)]
        public bool PendingFlowireChanges
        {
            get => _pendingFlowireChanges;
            set
            {
                if (_pendingFlowireChanges == value) return;
                _pendingFlowireChanges = value;
                OnPropertyChanged("PendingFlowireChanges");
                OnPropertyChanged("PendingChanges");
            }
        }

        /// <summary>
        /// Unlike the other flags it has no Browsable(false), so a property grid may show it.
        /// SystemConfiguration_PropertyChanged sets it from HasUnsavedChanges, which can also turn
        /// it back to false.
        /// </summary>
        public bool PendingDefaultConfigDataChanges
        {
            get => _pendingDefaultConfigDataChanges;
            set
            {
                if (_pendingDefaultConfigDataChanges == value) return;
                _pendingDefaultConfigDataChanges = value;
                OnPropertyChanged("PendingDefaultConfigDataChanges");
                OnPropertyChanged("PendingChanges");
            }
        }

        /// <summary>
        /// Ors all ten section flags. For example, with only the chime flag set this is true, and
        /// clearing that flag makes it false unless another flag is set.
        /// </summary>
        [Browsable(false)]
        public bool PendingChanges
        {
            get
            {
                return
                    (
                        _pendingAlarmChanges ||
                        _pendingChimeChanges ||
                        _pendingExternalDeviceChanges ||
                        _pendingExternalSourceChanges ||
                        _pendingLocalMuteChanges ||
                        _pendingMessageChanges ||
                        _pendingProgramChanges ||
                        _pendingTickToneChanges ||
                        _pendingDefaultConfigDataChanges ||
                        _pendingFlowireChanges
                    );
            }
        }
        #endregion

        #region Project Info Members

        /// <summary>
        /// The three project info values start empty and are filled from the "version", "created"
        /// and "modified" keys by OnreceiveSystemInfo.
        /// </summary>
        private string projectVersion = string.Empty;
        public string ProjectVersion
        {
            get => projectVersion;
            set { projectVersion = value; }
        }

        private string projectCreated = string.Empty;
        public string ProjectCreated
        {
            get => projectCreated;
            set { projectCreated = value; }
        }

        private string projectModified = string.Empty;
        public string ProjectModified
        {
            get => projectModified;
            set { projectModified = value; }
        }

        #endregion

        #region Firewall Filter View Model Members

        /// <summary>
        /// Created on first read with a null argument. GetFlowireInfoText reads its filter list, so
        /// the first read of FlowireInfoText also creates it.
        /// </summary>
        private FirewallFilterItemViewModel _firewallFilter;
        public FirewallFilterItemViewModel FirewallFilter
        {
            get
            {
                if (_firewallFilter == null)
                    _firewallFilter = new FirewallFilterItemViewModel(null);

                return _firewallFilter;
            }
        }

        #endregion

        /// <summary>
        /// Created on first read; Dispose disposes it only if it was ever created.
        /// </summary>
        private ProgramSequenceViewModel _programSequences;
        public ProgramSequenceViewModel ProgramSequences
        {
            get { return _programSequences ?? (_programSequences = new ProgramSequenceViewModel()); }
        }

        #region Alarm Commands

        private RelayCommand<string> _verifySequenceCommand;

        public RelayCommand<string> VerifySequenceCommand
        {
            get
            {
                return _verifySequenceCommand
                    ?? (_verifySequenceCommand = new RelayCommand<string>(ExecuteVerifySequenceCommand));
            }
        }

        private void ExecuteVerifySequenceCommand(string sequence)
        {
            // The script path is built from the process's current directory, which is not
            // necessarily the folder of the executable.
            var scriptPath = Path.Combine(Directory.GetCurrentDirectory(), "alarm_seq_sim.lua");

            // The result from TestSequence picks the status. True gives VerifiedOk and clears
            // SequenceVerificationFailed. False logs the output, gives VerifiedError and sets the
            // flag. The simulator output is shown in both cases, and AlarmSequence must not be
            // null.
            using (var simulator = new ZapAlarmSeqSim(scriptPath))
            {
                if (simulator.TestSequence(sequence, out var output))
                {
                    SequenceVerified = SequenceVerifyStatus.VerifiedOk;
                    AlarmSequence.SequenceVerificationFailed = false;

                    RadWindow.Alert(new DialogParameters
                    {
                        Owner = Application.Current.MainWindow,
                        Content = output,
                        Header = "Sequence Script Output"
                    });
                }
                else
                {
                    SiAuto.Main.LogError("VerifyAlarmSequence Error: {0}", output);
                    SequenceVerified = SequenceVerifyStatus.VerifiedError;
                    AlarmSequence.SequenceVerificationFailed = true;

                    RadWindow.Alert(new DialogParameters
                    {
                        Owner = Application.Current.MainWindow,
                        Content = output,
                        Header = "Sequence Script Error"
                    });
                }
            }
        }

        private RelayCommand<bool> _setLoopCommand;
        public RelayCommand<bool> SetLoopCommand => _setLoopCommand
                                                    ?? (_setLoopCommand = new RelayCommand<bool>(OnSetLoopCmd));

        private void OnSetLoopCmd(bool isChecked)
        {
            // Checked means endless: true stores Repeats 0 and false stores 1. If PaAlarm reports
            // the change as "Repeats", OnAlarmSequencePropertyChanged syncs IsLoopChecked and
            // marks the alarm pending.
            AlarmSequence.Repeats = isChecked ? 0 : 1;
        }

        private RelayCommand _addedNewAlarmCommand;

        /// <summary>
        /// Gets the AddedNewAlarmCommand.
        /// </summary>
        public RelayCommand AddedNewAlarmCommand
        {
            get
            {
                return _addedNewAlarmCommand
                    ?? (_addedNewAlarmCommand = new RelayCommand(ExecuteAddedNewAlarmCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the AddedNewAlarmCommand command is executed.
        /// </summary>
        private void ExecuteAddedNewAlarmCommand()
        {
            SiAuto.Main.LogMessage("Added New Alarm");
            // Insert mode keeps a removal of the new row from sending a delete, and makes the
            // first save call BeginEdit again. AlarmSequence must already be the new, non-null
            // alarm.
            _alarmInsertMode = true;
            PendingAlarmChanges = true;
            AlarmSequence.BeginEdit();
            // Asks for the next number of kind "alarmsignal". The reply registered under
            // next_alarmsignal fills this alarm's Feature and Name through
            // OnReceiveNextAlarmDirno.
            Messenger.Default.Send("alarmsignal", "getNextDirno");
        }

        private RelayCommand _editEndedAlarmCommand;

        /// <summary>
        /// Gets the EditEndedAlarmCommand.
        /// </summary>
        public RelayCommand EditEndedAlarmCommand
        {
            get
            {
                return _editEndedAlarmCommand
                    ?? (_editEndedAlarmCommand = new RelayCommand(ExecuteEditEndedAlarmCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the EditEndedAlarmCommand command is executed.
        /// </summary>
        private void ExecuteEditEndedAlarmCommand()
        {
            // Returns early after the user declined to save an unverified sequence, so insert mode
            // and the pending flag stay set. PrepareAlarmForSaving later clears the block and,
            // when the dialog had been declined, runs this method itself.
            if (_doNotExecuteEditEnded) return;
            _alarmInsertMode = false;
            PendingAlarmChanges = false;
            AlarmSequence.SequenceVerificationFailed = false;
            SequenceVerified = SequenceVerifyStatus.Unverified;
        }
        #endregion

        #region General Commands

        private RelayCommand _deletingCommand;

        /// <summary>
        /// Gets the DeletingCommand.
        /// </summary>
        public RelayCommand DeletingCommand
        {
            get
            {
                return _deletingCommand
                    ?? (_deletingCommand = new RelayCommand(ExecuteDeletingCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the DeletingCommand command is executed.
        /// </summary>
        private void ExecuteDeletingCommand()
        {
            // Only DeleteAlarmDirno reads this flag. Alarm removals without it, such as the
            // in-place replacement in OnReceiveAlarmSequence, send no delete.
            _deletingItem = true;
        }

        #endregion

        #region Message Commands

        private RelayCommand _addedNewMessageCommand;

        /// <summary>
        /// Gets the AddedNewMessageCommand.
        /// </summary>
        public RelayCommand AddedNewMessageCommand
        {
            get
            {
                return _addedNewMessageCommand
                    ?? (_addedNewMessageCommand = new RelayCommand(ExecuteAddedNewMessageCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the AddedNewMessageCommand command is executed.
        /// </summary>
        private void ExecuteAddedNewMessageCommand()
        {
            SiAuto.Main.LogMessage("Added New Message");
            // The new message is marked source_msg before editing starts, and SelectedMessage must
            // already be the new row. Two requests follow: the number reply sets UserName and
            // DisplayName, and the filename index reply sets FileIndex and refreshes the view.
            _messageInsertMode = true;
            PendingMessageChanges = true;
            SelectedMessage.Source = PaSource.source_msg;
            SelectedMessage.BeginEdit();
            Messenger.Default.Send("audio_message", "getNextDirno");
            Messenger.Default.Send("audio_message", "getNextFilenameIndex");
        }

        private RelayCommand _editEndedMessageCommand;

        /// <summary>
        /// Gets the EditEndedMessageCommand.
        /// </summary>
        public RelayCommand EditEndedMessageCommand
        {
            get
            {
                return _editEndedMessageCommand
                    ?? (_editEndedMessageCommand = new RelayCommand(ExecuteEditEndedMessageCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the EditEndedMessageCommand command is executed.
        /// </summary>
        private void ExecuteEditEndedMessageCommand()
        {
            // Ends insert mode and clears the pending flag without sending anything. Data is sent
            // only by SendMessageData, on an "AudioSource" property change.
            _messageInsertMode = false;
            PendingMessageChanges = false;
        }

        #endregion

        #region Chime Commands

        private RelayCommand _addedNewChimeCommand;

        /// <summary>
        /// Gets the AddedNewChimeCommand.
        /// </summary>
        public RelayCommand AddedNewChimeCommand
        {
            get
            {
                return _addedNewChimeCommand
                    ?? (_addedNewChimeCommand = new RelayCommand(ExecuteAddedNewChimeCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the AddedNewChimeCommand command is executed.
        /// </summary>
        private void ExecuteAddedNewChimeCommand()
        {
            SiAuto.Main.LogMessage("Added New Chime");
            // Same as for messages with source_chime and the "chime" kind: a number and a filename
            // index are both requested for the selected chime.
            _chimeInsertMode = true;
            PendingChimeChanges = true;
            SelectedChime.Source = PaSource.source_chime;
            SelectedChime.BeginEdit();
            Messenger.Default.Send("chime", "getNextDirno");
            Messenger.Default.Send("chime", "getNextFilenameIndex");
        }

        private RelayCommand _editEndedChimeCommand;

        /// <summary>
        /// Gets the EditEndedChimeCommand.
        /// </summary>
        public RelayCommand EditEndedChimeCommand
        {
            get
            {
                return _editEndedChimeCommand
                    ?? (_editEndedChimeCommand = new RelayCommand(ExecuteEditEndedChimeCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the EditEndedChimeCommand command is executed.
        /// </summary>
        private void ExecuteEditEndedChimeCommand()
        {
            // Ends chime insert mode without sending; SendChimeData is the only sending path.
            _chimeInsertMode = false;
            PendingChimeChanges = false;
        }
        #endregion

        #region Program Commands

        private RelayCommand _addedNewProgramCommand;

        /// <summary>
        /// Gets the AddedNewProgramCommand.
        /// </summary>
        public RelayCommand AddedNewProgramCommand
        {
            get
            {
                return _addedNewProgramCommand
                    ?? (_addedNewProgramCommand = new RelayCommand(ExecuteAddedNewProgramCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the AddedNewProgramCommand command is executed.
        /// </summary>
        private void ExecuteAddedNewProgramCommand()
        {
            SiAuto.Main.LogMessage("Added New Program");
            // Programs are marked source_program and only ask for a number; programs get no
            // filename index.
            _programInsertMode = true;
            PendingProgramChanges = true;
            SelectedProgram.Source = PaSource.source_program;
            SelectedProgram.BeginEdit();
            Messenger.Default.Send("audio_program", "getNextDirno");
        }

        private RelayCommand _editEndedProgramCommand;

        /// <summary>
        /// Gets the EditEndedProgramCommand.
        /// </summary>
        public RelayCommand EditEndedProgramCommand
        {
            get
            {
                return _editEndedProgramCommand
                    ?? (_editEndedProgramCommand = new RelayCommand(ExecuteEditEndedProgramCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the EditEndedProgramCommand command is executed.
        /// </summary>
        private void ExecuteEditEndedProgramCommand()
        {
            // Ends program insert mode without sending; SendProgramData is the only sending path.
            _programInsertMode = false;
            PendingProgramChanges = false;
        }

        #endregion

        #region Local Mute Commands

        private RelayCommand _addedNewLocalMuteCommand;

        /// <summary>
        /// Gets the AddedNewLocalMuteCommand.
        /// </summary>
        public RelayCommand AddedNewLocalMuteCommand
        {
            get
            {
                return _addedNewLocalMuteCommand
                    ?? (_addedNewLocalMuteCommand = new RelayCommand(ExecuteAddedNewLocalMuteCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the AddedNewLocalMuteCommand command is executed.
        /// </summary>
        private void ExecuteAddedNewLocalMuteCommand()
        {
            SiAuto.Main.LogMessage("Added New Local Mute");
            // Local mutes are marked local_mute and ask for a number of kind "call_event",
            // answered on the next_call_event token.
            _localMuteInsertMode = true;
            PendingLocalMuteChanges = true;
            SelectedLocalMute.Source = PaSource.local_mute;
            SelectedLocalMute.BeginEdit();
            Messenger.Default.Send("call_event", "getNextDirno");
        }

        private RelayCommand _editEndedLocalMuteCommand;

        /// <summary>
        /// Gets the EditEndedLocalMuteCommand.
        /// </summary>
        public RelayCommand EditEndedLocalMuteCommand
        {
            get
            {
                return _editEndedLocalMuteCommand
                    ?? (_editEndedLocalMuteCommand = new RelayCommand(ExecuteEditEndedLocalMuteCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the EditEndedLocalMuteCommand command is executed.
        /// </summary>
        private void ExecuteEditEndedLocalMuteCommand()
        {
            // Ends local mute insert mode without sending.
            _localMuteInsertMode = false;
            PendingLocalMuteChanges = false;
        }

        #endregion

        #region ExternalDevice Commands

        private RelayCommand _addedNewExternalDeviceCommand;

        /// <summary>
        /// Gets the AddedNewExternalDeviceCommand.
        /// </summary>
        public RelayCommand AddedNewExternalDeviceCommand
        {
            get
            {
                return _addedNewExternalDeviceCommand
                    ?? (_addedNewExternalDeviceCommand = new RelayCommand(ExecuteAddedNewExternalDeviceCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the AddedNewExternalDeviceCommand command is executed.
        /// </summary>
        private void ExecuteAddedNewExternalDeviceCommand()
        {
            SiAuto.Main.LogMessage("Added New External Device");
            // No Source is set for external devices. The reply on next_external_device sets
            // Username and DisplayName.
            _externalDeviceInsertMode = true;
            PendingExternalDeviceChanges = true;
            SelectedExternalDevice.BeginEdit();
            Messenger.Default.Send("external_device", "getNextDirno");
        }

        private RelayCommand _editEndedExternalDeviceCommand;

        /// <summary>
        /// Gets the EditEndedExternalDeviceCommand.
        /// </summary>
        public RelayCommand EditEndedExternalDeviceCommand
        {
            get
            {
                return _editEndedExternalDeviceCommand
                    ?? (_editEndedExternalDeviceCommand = new RelayCommand(ExecuteEditEndedExternalDeviceCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the EditEndedExternalDeviceCommand command is executed.
        /// </summary>
        private void ExecuteEditEndedExternalDeviceCommand()
        {
            // Ends external device insert mode without sending.
            _externalDeviceInsertMode = false;
            PendingExternalDeviceChanges = false;
        }

        #endregion

        #region ExternalSource Commands

        private RelayCommand _addedNewExternalSourceCommand;

        /// <summary>
        /// Gets the AddedNewExternalSourceCommand.
        /// </summary>
        public RelayCommand AddedNewExternalSourceCommand
        {
            get
            {
                return _addedNewExternalSourceCommand
                    ?? (_addedNewExternalSourceCommand = new RelayCommand(ExecuteAddedNewExternalSourceCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the AddedNewExternalSourceCommand command is executed.
        /// </summary>
        private void ExecuteAddedNewExternalSourceCommand()
        {
            SiAuto.Main.LogMessage("Added New External Source");
            // No number is requested. The user enters the Username, and
            // SelectedExternalSource_PropertyChanged checks it against _currentDirectoryNumbers
            // and the range before anything is sent.
            _externalSourceInsertMode = true;
            PendingExternalSourceChanges = true;
            SelectedExternalSource.BeginEdit();
        }

        private RelayCommand _editEndedExternalSourceCommand;

        /// <summary>
        /// Gets the EditEndedExternalSourceCommand.
        /// </summary>
        public RelayCommand EditEndedExternalSourceCommand
        {
            get
            {
                return _editEndedExternalSourceCommand
                    ?? (_editEndedExternalSourceCommand = new RelayCommand(ExecuteEditEndedExternalsSourceCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the EditEndedExternalsSourceCommand command is executed.
        /// </summary>
        private void ExecuteEditEndedExternalsSourceCommand()
        {
            // Ends insert mode, so later removals of external sources send deletes again.
            _externalSourceInsertMode = false;
            PendingExternalSourceChanges = false;
        }

        #endregion

        #region Flowire Commands

        private RelayCommand _addedNewFlowireCommand;

        /// <summary>
        /// Gets the AddedNewFlowireCommand.
        /// </summary>
        public RelayCommand AddedNewFlowireCommand
        {
            get
            {
                return _addedNewFlowireCommand
                    ?? (_addedNewFlowireCommand = new RelayCommand(ExecuteAddedNewFlowireCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the AddedNewFlowireCommand command is executed.
        /// </summary>
        private void ExecuteAddedNewFlowireCommand()
        {
            SiAuto.Main.LogMessage("Added New Flowire");
            // The reply on next_flowire sets Username and a DisplayName built from its "flow" part
            // and three digits.
            _flowireInsertMode = true;
            PendingFlowireChanges = true;
            SelectedFlowire.BeginEdit();
            Messenger.Default.Send("flowire", "getNextDirno");
        }

        private RelayCommand _editEndedFlowireCommand;

        /// <summary>
        /// Gets the EditEndedFlowireCommand.
        /// </summary>
        public RelayCommand EditEndedFlowireCommand
        {
            get
            {
                return _editEndedFlowireCommand
                    ?? (_editEndedFlowireCommand = new RelayCommand(ExecuteEditEndedFlowireCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the EditEndedFlowireCommand command is executed.
        /// </summary>
        private void ExecuteEditEndedFlowireCommand()
        {
            // Ends flowire insert mode without sending.
            _flowireInsertMode = false;
            PendingFlowireChanges = false;
        }

        #endregion

        private RelayCommand _editEndedDefaultConfigDataCommand;

        /// <summary>
        /// Gets the EditEndedDefaultConfigDataCommand.
        /// </summary>
        public RelayCommand EditEndedDefaultConfigDataCommand
        {
            get
            {
                return _editEndedDefaultConfigDataCommand
                    ?? (_editEndedDefaultConfigDataCommand = new RelayCommand(ExecuteEditEndedDefaultConfigDataCommand));
            }
        }

        /// <summary>
        /// Method to invoke when the EditEndedDefaultConfigDataCommand command is executed.
        /// </summary>
        private void ExecuteEditEndedDefaultConfigDataCommand()
        {
            // Only clears the flag. The next configuration edit sets it again from
            // HasUnsavedChanges.
            PendingDefaultConfigDataChanges = false;
        }

        #region Helper Functions

        private string GetFlowireInfoText()
        {
            // Returned when no firewall filter is named "ZAP".
            var defaultPort = "Flowires connect on TCP port 50004";

            // Looks for the first filter whose Name is exactly "ZAP" (case-sensitive Equals). It
            // formats Strings.SystemItemsView_FlowireInfoText with that filter's protocol in upper
            // case and its port.
            foreach (var filter in FirewallFilter.FirewallFilterSource)
                if (filter.Name.Equals("ZAP"))
                    return string.Format(Strings.SystemItemsView_FlowireInfoText, filter.Protocol.ToString().ToUpper(), filter.Port);

            return defaultPort;
        }

        #endregion

        #region Message Handling

        private void OnReceiveMessageParams(string action)
        {
            // Takes the first run of digits in the reply as the file index: for "file 12 a 7" the
            // match is "12". A reply with no digits, or no selected message, leaves FileIndex
            // unchanged. A run above uint.MaxValue makes uint.Parse throw.
            var match = Regex.Match(action, @"\d+");

            if (match.Success && SelectedMessage != null)
                SelectedMessage.FileIndex = uint.Parse(match.Value);
        }

        private void OnReceiveChimeParams(string action)
        {
            // Same parsing as OnReceiveMessageParams, applied to the selected chime.
            var match = Regex.Match(action, @"\d+");

            if (match.Success && SelectedChime != null)
                SelectedChime.FileIndex = uint.Parse(match.Value);
        }

        private void OnReceiveNextAlarmDirno(string action)
        {
            // The whole reply becomes the alarm's Feature, which is also the key the alarm view
            // sorts by and the value later sent for deletion.
            AlarmSequence.Feature = action;

            // Names the alarm from the last two characters when they are digits. "X0107" ends in
            // "07", TrimStart('0') makes it "7", and the name is "Alarm 7". An ending of "00"
            // gives "Alarm " with no number, and a reply not ending in two digits keeps the old
            // name.
            var match = Regex.Match(action, @"\d{2}$");

            if (match.Success)
                AlarmSequence.Name = "Alarm " + match.Value.TrimStart('0');

            // Refreshes the view so the Feature sort places the new row; AlarmListView must
            // already have been built.
            AlarmListView.View.Refresh();
        }

        private void OnReceiveNextMessageDirno(string action)
        {
            // Same two-digit naming as for alarms, written to UserName and DisplayName; "…12"
            // gives "Message 12". The message view is refreshed by the filename index handler, not
            // here.
            SelectedMessage.UserName = action;

            var match = Regex.Match(action, @"\d{2}$");

            if (match.Success)
                SelectedMessage.DisplayName = "Message " + match.Value.TrimStart('0');
        }

        private void OnReceiveNextMessageFilenameIndex(uint action)
        {
            // Sets the index of the new message and refreshes the message view, which is sorted by
            // UserName.
            SelectedMessage.FileIndex = action;

            MessageListView.View.Refresh();
        }

        private void SendMissingDebounceData(FlowireEndpoint endpoint)
        {
            // Sends the flowire's Username paired with its DoMissingDebounce value under the
            // setDoMissingDebounce token.
            var kv = new KeyValuePair<string, bool>(endpoint.Username, endpoint.DoMissingDebounce);
            Messenger.Default.Send(kv, "setDoMissingDebounce");
        }

        private void OnReceiveNextChimeDirno(string action)
        {
            // Same two-digit naming with "Chime"; the chime view is refreshed by the filename
            // index handler.
            SelectedChime.UserName = action;

            var match = Regex.Match(action, @"\d{2}$");
            if (match.Success)
                SelectedChime.DisplayName = "Chime " + match.Value.TrimStart('0');
        }

        private void OnReceiveNextChimeFilenameIndex(uint action)
        {
            // Sets the index of the new chime and refreshes the chime view.
            SelectedChime.FileIndex = action;

            ChimeListView.View.Refresh();
        }

        private void OnReceiveNextProgramDirno(string action)
        {
            // Same two-digit naming with "Program", followed by a refresh of the program view.
            SelectedProgram.UserName = action;

            var match = Regex.Match(action, @"\d{2}$");
            if (match.Success)
                SelectedProgram.DisplayName = "Program " + match.Value.TrimStart('0');

            ProgramListView.View.Refresh();
        }

        private void OnReceiveNextLocalMuteDirno(string action)
        {
            // Same two-digit naming with "Local Mute", followed by a refresh of the local mute
            // view.
            SelectedLocalMute.UserName = action;

            var match = Regex.Match(action, @"\d{2}$");
            if (match.Success)
                SelectedLocalMute.DisplayName = "Local Mute " + match.Value.TrimStart('0');

            LocalMuteListView.View.Refresh();
        }

        private void OnReceiveNextExternalEndpoint(string action)
        {
            // Same two-digit naming with "External Fault Source", written to Username and
            // DisplayName.
            SelectedExternalDevice.Username = action;

            var match = Regex.Match(action, @"\d{2}$");
            if (match.Success)
                SelectedExternalDevice.DisplayName = "External Fault Source " + match.Value.TrimStart('0');

            ExternalDeviceListView.View.Refresh();
        }

        private void OnReceiveNextFlowireEndpoint(string action)
        {
            var idx = 0;
            // Looks for "flow" followed by three digits anywhere in the reply: "x-flow012" gives
            // 12 and the name "Flowire 12". Without such a part idx stays 0 and the name is
            // "Flowire 0". Username always takes the whole reply.
            var match = Regex.Match(action, @"flow(\d{3})");
            if (match.Success)
            {
                idx = int.Parse(match.Groups[1].Value);
            }

            SelectedFlowire.Username = action;
            SelectedFlowire.DisplayName = $@"Flowire {idx}";

            FlowireListView.View.Refresh();
        }
        
        #endregion

        #region View Model Property Changed Handlers

        private void OnAlarmSequencePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change named "PaAlarm" is treated as the request to store the alarm. Repeats and
            // every other name only mark the alarm pending.
            if (e.PropertyName.Equals("PaAlarm"))
            {
                // A requested cancel re-enables edit-end handling and sends nothing.
                if (AlarmSequence.CancelRequested)
                {
                    _doNotExecuteEditEnded = false;
                    return;
                }

                // Only VerifiedOk reaches the default branch and saves without a question.
                switch (SequenceVerified)
                {
                    case SequenceVerifyStatus.Unverified:

                        // The decision is made in OnConfirmVerifySequenceClosed.
                        RadWindow.Confirm("Your Sequence is not verified. Continue?", OnConfirmVerifySequenceClosed);
                        break;
                    case SequenceVerifyStatus.VerifiedError:
                        // Refusing: edit-end handling is re-enabled, the backup is reset, and this
                        // Feature's stored sequence is requested again under requestAlarmSequence.
                        // That is the same request used when the alarm list is first loaded.
                        _doNotExecuteEditEnded = false;
                        AlarmSequence.ResetBackupData();

                        RadWindow.Alert(new DialogParameters
                        {
                            Owner = Application.Current.MainWindow,
                            Content = "Your Sequence contains errors and can not be saved!"
                        });

                        Messenger.Default.Send(_alarmSequence.Feature, "requestAlarmSequence");
                        break;
                    default:
                        PrepareAlarmForSaving();
                        break;
                }
            }
            else if (e.PropertyName.Equals("Repeats"))
            {
                // Keeps the loop checkbox in line with Repeats, whatever changed it.
                IsLoopChecked = _alarmSequence.Repeats == 0;
                PendingAlarmChanges = true;
            }
            else
            {
                // Other names are raised again under the same name on this view model so its
                // bindings update.
                OnPropertyChanged(e.PropertyName);
                PendingAlarmChanges = true;
            }
        }

        private void PrepareAlarmForSaving()
        {
            // Captured before ResetBackupData and the send run. A true value means an earlier
            // prompt was declined and ExecuteEditEndedAlarmCommand was blocked, so it is run here
            // once the block is lifted.
            var verificationCanceled = AlarmSequence.VerifySequenceDialogCanceled;
            // Must be cleared before ExecuteEditEndedAlarmCommand below, which otherwise returns
            // at once.
            _doNotExecuteEditEnded = false;

            AlarmSequence.ResetBackupData();
            SendAlarmSequence();

            if (verificationCanceled) ExecuteEditEndedAlarmCommand();
        }

        private void SelectedMessage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // "AudioSource" is treated as the commit and sends the message; any other name is
            // forwarded and marks messages pending. Sending does not clear the pending flag;
            // EditEndedMessageCommand or a new selection does.
            if (e.PropertyName.Equals("AudioSource"))
            {
                SendMessageData();
            }
            else
            {
                OnPropertyChanged(e.PropertyName);
                PendingMessageChanges = true;
            }
        }

        private void SelectedChime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same split for chimes: "AudioSource" sends, anything else forwards and marks chimes
            // pending.
            if (e.PropertyName.Equals("AudioSource"))
            {
                SendChimeData();
            }
            else
            {
                OnPropertyChanged(e.PropertyName);
                PendingChimeChanges = true;
            }
        }

        private void SelectedExternalDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // "ExternalEndpoint" sends the device; other names forward and mark devices pending.
            if (e.PropertyName.Equals("ExternalEndpoint"))
            {
                SendExternalEndpointData();
            }
            else
            {
                OnPropertyChanged(e.PropertyName);
                PendingExternalDeviceChanges = true;
            }
        }

        private void SelectedExternalSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ExternalSource"))
            {
                // Only a newly inserted source is checked; edits of existing ones are sent without
                // checking.
                if (_externalSourceInsertMode)
                {
                    // Rejects a Username already in _currentDirectoryNumbers or inside the range
                    // for _dirnoRangeIndex. It relies on the requestedDirnos reply having filled
                    // _currentDirectoryNumbers.
                    if (_currentDirectoryNumbers.Contains(SelectedExternalSource.Username) || CommonFunctions.DirnoIsInExigoRange(SelectedExternalSource.Username, _dirnoRangeIndex))
                    {
                        RadWindow.Alert(Strings.SystemItemsView_ExternalSourceDirnoRangeErrorMessage);
                        // Removing the row raises ExternalSources_CollectionChanged.
                        // DeleteExternalSourceDirno returns because insert mode is still set, so
                        // no delete is sent for a number that was never stored.
                        ExternalSourcesSource.Remove(SelectedExternalSource);
                        return;
                    }
                }
                SendExternalSourceData();
            }

            else
            {
                OnPropertyChanged(e.PropertyName);
                PendingExternalSourceChanges = true;
            }
        }

        private void SelectedFlowire_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // "Flowire" sends the flowire; other names forward and mark flowires pending.
            if (e.PropertyName.Equals("Flowire"))
            {
                SendFlowireData();
            }
            else
            {
                OnPropertyChanged(e.PropertyName);
                PendingFlowireChanges = true;
            }
        }

        private void SystemConfiguration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // "SystemConfig" sends the whole configuration; other names forward and copy
            // HasUnsavedChanges into the pending flag.
            if (e.PropertyName.Equals("SystemConfig"))
            {
                SendSystemConfiguration();
            }
            else
            {
                OnPropertyChanged(e.PropertyName);
                PendingDefaultConfigDataChanges = SystemConfiguration.HasUnsavedChanges;
            }
        }

        #endregion

        #region Alarm Helper Functions

        private void OnConfirmVerifySequenceClosed(object sender, WindowClosedEventArgs e)
        {
            // A dialog closed without Yes or No leaves everything as it is, including the alarm's
            // edit state.
            if (!e.DialogResult.HasValue) return;

            if (e.DialogResult.Value)
            {
                PrepareAlarmForSaving();
            }
            else
            {
                // No: the edit-ended command is blocked, the alarm records that the prompt was
                // declined, and editing is reopened so the user can verify first.
                _doNotExecuteEditEnded = true;
                AlarmSequence.VerifySequenceDialogCanceled = true;
                AlarmSequence.BeginEdit();
            }

        }

        private void SendAlarmSequence()
        {
            // Logs the status before it is reset below.
            SiAuto.Main.LogVerbose($"Sequence Verified Status: {SequenceVerified}");
            Messenger.Default.Send(AlarmSequence, "SetAlarmSequence");
            // Each send resets verification, so the next commit of this alarm must be verified
            // again or confirmed.
            SequenceVerified = SequenceVerifyStatus.Unverified;

            // BeginEdit again only after the first save of a new alarm. Then insert mode ends, so
            // DeleteAlarmDirno no longer returns at its insert-mode check.
            if (_alarmInsertMode) AlarmSequence.BeginEdit();
            _alarmInsertMode = false;
        }

        #endregion

        #region Message Helper Functions

        private void SendMessageData()
        {
            // Sends the selected message under SetMessageData. Right after an insert it calls
            // BeginEdit once more and ends insert mode, so later removals send deletes again.
            Messenger.Default.Send(SelectedMessage, "SetMessageData");
            if (_messageInsertMode) SelectedMessage.BeginEdit();
            _messageInsertMode = false;
        }

        private void SendChimeData()
        {
            // Same as SendMessageData with the SetChimeData token.
            Messenger.Default.Send(SelectedChime, "SetChimeData");
            if (_chimeInsertMode) SelectedChime.BeginEdit();
            _chimeInsertMode = false;
        }

        #endregion

        #region External Endpoint Helper Functions
        private void SendExternalEndpointData()
        {
            // Same pattern with the SetExternalEndpointData token.
            Messenger.Default.Send(SelectedExternalDevice, "SetExternalEndpointData");
            if (_externalDeviceInsertMode) SelectedExternalDevice.BeginEdit();
            _externalDeviceInsertMode = false;
        }

        private void SendExternalSourceData()
        {
            Messenger.Default.Send(SelectedExternalSource, "SetExternalSourceData");
            if (_externalSourceInsertMode)
            {
                // Records the new number so the duplicate check in
                // SelectedExternalSource_PropertyChanged rejects it for the next new source.
                _currentDirectoryNumbers.Add(SelectedExternalSource.Username);
                SelectedExternalSource.BeginEdit();
            }
            _externalSourceInsertMode = false;
        }

        #endregion

        #region Flowire Helper Functions

        private void SendFlowireData()
        {
            // Same pattern with the SetFlowireData token.
            Messenger.Default.Send(SelectedFlowire, "SetFlowireData");
            if (_flowireInsertMode) SelectedFlowire.BeginEdit();
            _flowireInsertMode = false;
        }
        #endregion

        #region Config Helper Functions

        private void SendSystemConfiguration()
        {
            // Sends the whole SystemConfig object. PendingDefaultConfigDataChanges is not changed
            // here.
            Messenger.Default.Send(SystemConfiguration, "SetSystemConfiguration");
        }

        #endregion

        #region Program Helper Functions

        private void SelectedProgram_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // "AudioSource" sends the program; other names forward and mark programs pending.
            if (e.PropertyName.Equals("AudioSource"))
            {
                SendProgramData();
            }
            else
            {
                OnPropertyChanged(e.PropertyName);
                PendingProgramChanges = true;
            }
        }

        private void SendProgramData()
        {
            Messenger.Default.Send(SelectedProgram, "SetProgramData");
            if (_programInsertMode) SelectedProgram.BeginEdit();
            _programInsertMode = false;

            // After sending, GetAudioSourceList is broadcast again, as
            // AudioSource_CollectionChanged does after a removal.
            Messenger.Default.Send(ViewModelMessage.GetAudioSourceList);
        }
        #endregion

        #region Local Mute Helper Functions

        private void SelectedLocalMute_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // "AudioSource" sends the local mute; other names forward and mark local mutes
            // pending.
            if (e.PropertyName.Equals("AudioSource"))
            {
                SendLocalMuteData();
            }
            else
            {
                OnPropertyChanged(e.PropertyName);
                PendingLocalMuteChanges = true;
            }
        }

        private void SendLocalMuteData()
        {
            // Same pattern with the SetLocalMuteData token.
            Messenger.Default.Send(SelectedLocalMute, "SetLocalMuteData");
            if (_localMuteInsertMode) SelectedLocalMute.BeginEdit();
            _localMuteInsertMode = false;
        }

        #endregion

        #region System Configuration Receive Methods

        private void OnReceiveAlarmSequence(PaAlarm action)
        {
            // Null replies are ignored. Otherwise the alarm becomes AlarmSequence through its
            // setter, which moves the change handler.
            if (action == null) return;

            AlarmSequence = action;
            IsLoopChecked = AlarmSequence.Repeats == 0;

            // An equal alarm is replaced in place under PaAlarm's equality. For [A,B,C] and a new
            // B' equal to B: idx is 1, Insert gives [A,B',B,C], and RemoveAt(2) gives [A,B',C].
            // The removal reaches DeleteAlarmDirno, which sends nothing unless _deletingItem is
            // set.
            if (_alarmSource.Contains(action))
            {
                var idx = _alarmSource.IndexOf(action);
                _alarmSource.Insert(idx, action);
                _alarmSource.RemoveAt(idx + 1);
            }
            else _alarmSource.Add(action);
        }

        private void OnReceiveAudioSourcesList(List<AudioSource> list)
        {
            // Create a view around the Alarms
            AlarmListView = new CollectionViewSource { Source = AlarmSource };
            // The alarm view sorts by Feature; the other audio views below sort by UserName.
            AlarmListView.SortDescriptions.Add(new SortDescription("Feature", ListSortDirection.Ascending));

            // Alarms are not copied from this list; only each alarm entry's UserName is used to
            // request the full PaAlarm. PaAlarm objects arriving on requestedAlarm are added by
            // OnReceiveAlarmSequence.
            var tmpList = list.FindAll(x => x.Source == PaSource.source_alarm);

            foreach (var audioSource in tmpList)
            {
                Messenger.Default.Send(audioSource.UserName, "requestAlarmSequence");
            }

            // Add events are ignored by AlarmSource_CollectionChanged, so alarms arriving before
            // or after this subscription are treated alike.
            AlarmSource.CollectionChanged += AlarmSource_CollectionChanged;

            // Messages, chimes and tick tones are copied into new MessageAudioSource objects with
            // DisplayName, UserName and Source only. FileIndex is fetched later, when an item is
            // selected.
            _messageSource = new ObservableCollection<MessageAudioSource>();

            tmpList = list.FindAll(x => x.Source == PaSource.source_msg);

            foreach (var audioSource in tmpList)
            {
                _messageSource.Add(new MessageAudioSource
                {
                    DisplayName = audioSource.DisplayName,
                    UserName = audioSource.UserName,
                    Source = audioSource.Source
                });
            }

            // MessageSource, ChimeSource, TickToneSource, ProgramSource and LocalMuteSource share
            // AudioSource_CollectionChanged, which sends deletes by UserName.
            MessageSource.CollectionChanged += AudioSource_CollectionChanged;

            // Create a view around the Messages
            MessageListView = new CollectionViewSource { Source = _messageSource };
            MessageListView.SortDescriptions.Add(new SortDescription("UserName", ListSortDirection.Ascending));

            _chimeSource = new ObservableCollection<MessageAudioSource>();

            tmpList = list.FindAll(x => x.Source == PaSource.source_chime);

            foreach (var audioSource in tmpList)
            {
                _chimeSource.Add(new MessageAudioSource
                {
                    DisplayName = audioSource.DisplayName,
                    UserName = audioSource.UserName,
                    Source = audioSource.Source
                });
            }

            ChimeSource.CollectionChanged += AudioSource_CollectionChanged;

            // Create a view around the Chimes
            ChimeListView = new CollectionViewSource { Source = _chimeSource };
            ChimeListView.SortDescriptions.Add(new SortDescription("UserName", ListSortDirection.Ascending));

            _tickToneSource = new ObservableCollection<MessageAudioSource>();

            tmpList = list.FindAll(x => x.Source == PaSource.source_tickt);

            foreach (var audioSource in tmpList)
            {
                _tickToneSource.Add(new MessageAudioSource
                {
                    DisplayName = audioSource.DisplayName,
                    UserName = audioSource.UserName,
                    Source = audioSource.Source
                });
            }

            TickToneSource.CollectionChanged += AudioSource_CollectionChanged;

            // Programs and local mutes are not copied: the new collections hold the same
            // AudioSource objects as the received list.
            _programSource = new ObservableCollection<AudioSource>(list.FindAll(x => x.Source == PaSource.source_program));

            ProgramSource.CollectionChanged += AudioSource_CollectionChanged;

            ProgramListView = new CollectionViewSource { Source = _programSource };
            ProgramListView.SortDescriptions.Add(new SortDescription("UserName", ListSortDirection.Ascending));

            _localMuteSource = new ObservableCollection<AudioSource>(list.FindAll(x => x.Source == PaSource.local_mute));

            LocalMuteSource.CollectionChanged += AudioSource_CollectionChanged;

            LocalMuteListView = new CollectionViewSource { Source = _localMuteSource };
            LocalMuteListView.SortDescriptions.Add(new SortDescription("UserName", ListSortDirection.Ascending));

            // Only the first list delivered to this instance is used. Later
            // GetAudioSourceList broadcasts are no longer handled here, so the lists and
            // views built above are not rebuilt.
            Messenger.Default.Unregister<List<AudioSource>>(this, "audioSourceList");
        }

        private void OnReceiveExternalEndpointSourcesList(List<ExternalEndpoint> list)
        {
            // The received objects are wrapped, not copied. The view sorts by Username, and the
            // handler unregisters so only the first list is used.
            _externalDeviceSource = new ObservableCollection<ExternalEndpoint>(list);

            ExternalDeviceSource.CollectionChanged += ExternalDevice_CollectionChanged;

            ExternalDeviceListView = new CollectionViewSource { Source = _externalDeviceSource };
            ExternalDeviceListView.SortDescriptions.Add(new SortDescription("Username", ListSortDirection.Ascending));

            Messenger.Default.Unregister<List<ExternalEndpoint>>(this, "externalEndpointsSourceList");
        }

        private void OnReceiveExternalSourcesList(List<ExternalSource> list)
        {
            // Same as for external devices; removals from this collection also free numbers in
            // _currentDirectoryNumbers.
            _externalSourcesSource = new ObservableCollection<ExternalSource>(list);

            ExternalSourcesSource.CollectionChanged += ExternalSources_CollectionChanged;

            ExternalSourceListView = new CollectionViewSource { Source = _externalSourcesSource };
            ExternalSourceListView.SortDescriptions.Add(new SortDescription("Username", ListSortDirection.Ascending));

            Messenger.Default.Unregister<List<ExternalSource>>(this, "externalSourcesList");
        }

        private void OnReceiveFlowireSourcesList(List<FlowireEndpoint> list)
        {
            // Same as for external devices; removals send under MessengerTokens.DeleteFlowire.
            flowireSource = new ObservableCollection<FlowireEndpoint>(list);

            FlowireSource.CollectionChanged += FlowireSource_CollectionChanged;

            FlowireListView = new CollectionViewSource { Source = flowireSource };
            FlowireListView.SortDescriptions.Add(new SortDescription("Username", ListSortDirection.Ascending));

            Messenger.Default.Unregister<List<FlowireEndpoint>>(this, MessengerTokens.FlowireSourceList);
        }

        private void OnreceiveSystemInfo(Dictionary<string, string> projectInfo)
        {
            // Only the keys "version", "created" and "modified" are read; any other key is
            // ignored, and a missing key leaves the old value.
            foreach (var o in projectInfo)
                switch (o.Key)
                {
                    case "version":
                        ProjectVersion = o.Value;
                        break;
                    case "created":
                        ProjectCreated = o.Value;
                        break;
                    case "modified":
                        ProjectModified = o.Value;
                        break;
                }
        }

        private void OnReceiveSystemConfiguration(SystemConfig action)
        {
            // Goes through the SystemConfiguration setter so the change handler moves to the new
            // object.
            SystemConfiguration = action;
        }

        private void OnReceiveViewModelMessage(ViewModelMessage message)
        {
            // Other ViewModelMessage values sent on firewallUpdate are ignored.
            if (message == ViewModelMessage.FireWallUpdated)
                OnPropertyChanged("FlowireInfoText");
        }

        private void OnReceiveDirnoList(List<string> directoryList)
        {
            // The list is kept by reference, so later Add and Remove calls here change the
            // sender's list object too.
            _currentDirectoryNumbers = directoryList;
        }

        #endregion

        #region Collection Changed Event Handlers

        private void AlarmSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removals act. Adds are ignored, and Replace, Move and Reset (as raised by
            // Clear) send nothing either.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    DeleteAlarmDirno(e.OldItems);
                    break;
            }
        }

        private void AudioSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A removal from any of the five audio collections sends deletes for the removed items
            // and then broadcasts GetAudioSourceList.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    DeleteDirno(e.OldItems);
                    Messenger.Default.Send(ViewModelMessage.GetAudioSourceList);
                    break;
            }
        }

        private void ExternalDevice_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals of external devices send deletes by Username unless device insert mode is
            // set.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    DeleteExternalDirno(e.OldItems);
                    break;
            }
        }

        private void ExternalSources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals of external sources send deletes and free the numbers, unless source insert
            // mode is set.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    DeleteExternalSourceDirno(e.OldItems);
                    break;
            }
        }

        private void FlowireSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals of flowires send deletes unless flowire insert mode is set.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    DeleteFlowireDirno(e.OldItems);
                    break;
            }
        }

        #endregion

        #region Delete Dirno Methods

        private void DeleteDirno(IEnumerable items)
        {
            // While any of the message, program, local mute or chime insert modes is set, nothing
            // is sent, whichever list raised the removal.
            if (_messageInsertMode || _programInsertMode || _localMuteInsertMode || _chimeInsertMode) return;

            foreach (var item in items)
            {
                // Items are cast to AudioSource whichever of the five collections raised the
                // event.
                var msgAudioSource = (AudioSource)item;
                // Items with no UserName, such as a new row whose number has not arrived, are
                // skipped.
                if (string.IsNullOrEmpty(msgAudioSource.UserName)) continue;

                SiAuto.Main.LogDebug("Delete Dirno {0}", msgAudioSource.UserName);
                Messenger.Default.Send(msgAudioSource.UserName, "deleteDirno");
            }
        }

        private void DeleteAlarmDirno(IEnumerable items)
        {
            // Sends only outside insert mode and only after DeletingCommand ran; deletes go by
            // Feature, not UserName.
            if (_alarmInsertMode) return;

            if (!_deletingItem) return;

            foreach (var item in items)
            {
                var msgAudioSource = (PaAlarm)item;
                if (string.IsNullOrEmpty(msgAudioSource.Feature)) continue;

                SiAuto.Main.LogDebug("Delete Dirno {0}", msgAudioSource.Feature);
                Messenger.Default.Send(msgAudioSource.Feature, "deleteDirno");
            }
            // Cleared only after the loop. An early return above leaves it set for the next
            // removal.
            _deletingItem = false;
        }

        private void DeleteExternalDirno(IEnumerable items)
        {
            // Sends each removed device's Username under deleteDirno unless device insert mode is
            // set; empty names are skipped.
            if (_externalDeviceInsertMode) return;

            foreach (var item in items)
            {
                var externalEndpoint = (ExternalEndpoint)item;
                if (string.IsNullOrEmpty(externalEndpoint.Username)) continue;

                SiAuto.Main.LogDebug("Delete Dirno {0}", externalEndpoint.Username);
                Messenger.Default.Send(externalEndpoint.Username, "deleteDirno");
            }
        }

        private void DeleteExternalSourceDirno(IEnumerable items)
        {
            if (_externalSourceInsertMode) return;

            foreach (var item in items)
            {
                var externalSource = (ExternalSource)item;
                if (string.IsNullOrEmpty(externalSource.Username)) continue;

                SiAuto.Main.LogDebug("Delete Dirno {0}", externalSource.Username);
                Messenger.Default.Send(externalSource.Username, "deleteDirno");
                // Frees the number so a new external source may use it again.
                _currentDirectoryNumbers.Remove(externalSource.Username);
            }
        }

        private void DeleteFlowireDirno(IEnumerable items)
        {
            // Flowire deletes go under MessengerTokens.DeleteFlowire rather than deleteDirno;
            // empty names are skipped.
            if (_flowireInsertMode) return;

            foreach (var item in items)
            {
                var flowireEndpoint = (FlowireEndpoint)item;
                if (string.IsNullOrEmpty(flowireEndpoint.Username)) continue;

                SiAuto.Main.LogDebug("Delete Dirno {0}", flowireEndpoint.Username);
                Messenger.Default.Send(flowireEndpoint.Username, MessengerTokens.DeleteFlowire);
            }
        }
        
        #endregion

        #region Filter Lambda Functions

        /// <summary>
        /// Each filter returns true when the object, read as an AudioSource, has the named Source;
        /// obj must be an AudioSource.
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

        private static bool LocalMuteFilter(object obj)
        {
            return (obj as AudioSource).Source == PaSource.local_mute;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// List collections stay null until their list arrives; the *Source properties return these
        /// fields.
        /// </summary>
        private ObservableCollection<MessageAudioSource> _messageSource;
        private ObservableCollection<AudioSource> _programSource;
        private ObservableCollection<AudioSource> _localMuteSource;
        private ObservableCollection<MessageAudioSource> _chimeSource;
        private ObservableCollection<MessageAudioSource> _tickToneSource;
        private ObservableCollection<ExternalEndpoint> _externalDeviceSource;
        private ObservableCollection<ExternalSource> _externalSourcesSource;
        private ObservableCollection<FlowireEndpoint> flowireSource;

        /// <summary>
        /// Backing fields of the current selections; each setter moves its PropertyChanged handler.
        /// </summary>
        private MessageAudioSource _selectedMessage;
        private MessageAudioSource _selectedChime;
        private AudioSource _selectedProgram;
        private AudioSource _selectedLocalMute;
        private PaAlarm _alarmSequence;
        private ExternalEndpoint _selectedExternalDevice;
        private ExternalSource _selectedExternalSource;
        private FlowireEndpoint _selectedFlowire;
        private SequenceVerifyStatus _sequenceVerified;

        /// <summary>
        /// Backing field of SystemConfiguration; Dispose detaches its handler when it is set.
        /// </summary>
        private SystemConfig _systemConfiguration;
        private bool _isLoopChecked;

        /// <summary>
        /// Backing fields of the Pending* properties, which PendingChanges ors together.
        /// </summary>
        private bool _pendingAlarmChanges;
        private bool _pendingProgramChanges;
        private bool _pendingMessageChanges;
        private bool _pendingLocalMuteChanges;
        private bool _pendingChimeChanges;
        private bool _pendingTickToneChanges;
        private bool _pendingExternalDeviceChanges;
        private bool _pendingExternalSourceChanges;
        private bool _pendingFlowireChanges;
        private bool _pendingDefaultConfigDataChanges;

        #endregion
    }

}
