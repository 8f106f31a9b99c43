/*
 * Exposes a VsSystemMibItem for editing, together with grouped lists of endpoints and system
 * message types to choose from. The constructor subscribes to the item's changes and creates the
 * three selection collections. It then registers for the "endpointsSourceList" and
 * "systemMessageTypesList" replies and sends both requests. Each reply is handled on the UI thread
 * and wrapped in a grouped CollectionViewSource, and only then are the matching selection
 * collections' change events hooked. Item property changes are re-raised and set PendingChanges,
 * which EditEndedCommand clears; Cleanup removes every registration and handler.
 */
using System;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Windows.Data;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

using SiAuto = Gurock.SmartInspect.SiAuto;
using SiLevel = Gurock.SmartInspect.Level;

using PAConfigModel.Models;
using PACommon;

namespace PAConfig.ViewModel
{
    public class VsSystemMibItemViewModel : ViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the VsSystemMibItemViewModel class.
        /// </summary>
        public VsSystemMibItemViewModel(VsSystemMibItem systemMibItem)
        {
            _systemMibItem = systemMibItem;
            _systemMibItem.PropertyChanged += HandleSystemMibItemPropertyChanged;

            // These are created here rather than on list arrival, so bindings have a collection
            // from the start; their change handlers are attached only when the source lists
            // arrive.
            SelectedCallFilterEndpoints = new ObservableCollection<DeviceEndpoint>();
            SelectedFaultFilterEndpoints = new ObservableCollection<DeviceEndpoint>();
            SelectedSystemMessages = new ObservableCollection<MsgData>();

            // Registered before the requests below are sent so the replies find this recipient.
            // Delivery moves to the UI thread because the results feed bound views.
            Messenger.Default.Register<List<DeviceEndpoint>>(this, "endpointsSourceList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveEndpointsList(action));
            });

            Messenger.Default.Register<List<MsgData>>(this, "systemMessageTypesList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSystemMessageList(action));
            });

            Messenger.Default.Send(ViewModelMessage.GetEndpoints);
            Messenger.Default.Send(ViewModelMessage.GetSystemMessageTypes);
        }

        #endregion

        #region Destructor
        public override void Cleanup()
        {
            Messenger.Default.Unregister<List<DeviceEndpoint>>(this, "endpointsSourceList");
            Messenger.Default.Unregister<List<MsgData>>(this, "systemMessageTypesList");
            _systemMibItem.PropertyChanged -= HandleSystemMibItemPropertyChanged;
            // Removing a handler that was never added has no effect, so these lines hold even if
            // no list ever arrived.
            SelectedFaultFilterEndpoints.CollectionChanged -= SelectedFaultEndpointsCollectionChanged;
            SelectedCallFilterEndpoints.CollectionChanged -= SelectedCallEndpointsCollectionChanged;
            SelectedSystemMessages.CollectionChanged -= SelectedSystemMessagesCollectionChanged;

            base.Cleanup();
        }
        #endregion

        #region Private Members

        /// <summary>
        /// This is the model whose PropertyChanged drives PendingChanges; it is subscribed in the
        /// constructor and detached in Cleanup.
        /// </summary>
        private readonly VsSystemMibItem _systemMibItem;
        #endregion

        #region Public Class Properties

        private FilterScript _vssystemFaultFilterScript;
        public FilterScript VsSystemFaultFilterScript
        {
            get { return _vssystemFaultFilterScript; }
            set
            {
                _vssystemFaultFilterScript = value;
                RaisePropertyChanged(nameof(VsSystemFaultFilterScript));
            }
        }

        private FilterScript _vssystemCallFilterScript;
        public FilterScript VsSystemCallFilterScript
        {
            get { return _vssystemCallFilterScript; }
            set
            {
                _vssystemCallFilterScript = value;
                RaisePropertyChanged(nameof(VsSystemCallFilterScript));
            }
        }

        /// <summary>
        /// Each endpoints reply replaces this wholesale, and bound views re-read it on the change
        /// notification.
        /// </summary>
        private CollectionViewSource _endpoints;
        public CollectionViewSource Endpoints
        {
            get { return _endpoints; }
            set
            {
                _endpoints = value;
                RaisePropertyChanged(nameof(Endpoints));
            }
        }
        public ObservableCollection<DeviceEndpoint> SelectedFaultFilterEndpoints { get; set; }
        public ObservableCollection<DeviceEndpoint> SelectedCallFilterEndpoints { get; set; }

        private CollectionViewSource _systemMessageList;
        /// <summary>
        /// Unlike Endpoints, this setter raises no change notification; OnReceiveSystemMessageList
        /// raises it after building the view.
        /// </summary>
        public CollectionViewSource SystemMessageList
        {
            get { return _systemMessageList; }
            set { _systemMessageList = value; }
        }
        public ObservableCollection<MsgData> SelectedSystemMessages { get; set; }

        private bool _pendingChanges;
        /// <summary>
        /// Any changes to the device specific data has been set
        /// </summary>
        public bool PendingChanges
        {
            get { return _pendingChanges; }
            set
            {
                // The equality guard stops repeated edits from raising the same notification
                // again.
                if (_pendingChanges == value)
                    return;

                _pendingChanges = value;
                RaisePropertyChanged(nameof(PendingChanges));
            }
        }

        private RelayCommand _editEndedCommand;

        /// <summary>
        /// Gets the EditEndedCommand.
        /// </summary>
        public RelayCommand EditEndedCommand
        {
            get
            {
                return _editEndedCommand
                    ?? (_editEndedCommand = new RelayCommand(ExecuteEditEndedCommand));
            }
        }

        /// <summary>
        /// This only clears the flag; nothing is sent or saved here.
        /// </summary>
        private void ExecuteEditEndedCommand()
        {
            PendingChanges = false;
        }

        #endregion

        #region Action Handlers

        private void HandleSystemMibItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change named "VsSystemMibItem" is only logged at debug level with the whole item
            // through SmartInspect. It is neither re-raised nor counted as an edit.
            if( e.PropertyName.Equals("VsSystemMibItem") )
            {
                SiAuto.Main.LogObject(SiLevel.Debug, "VsSystemMibItem", _systemMibItem);
                return;
            }
            // Other names are re-raised unchanged so views bound under that name refresh, and any
            // such change marks the item as edited.
            RaisePropertyChanged(e.PropertyName);
            PendingChanges = true;
        }

        private void OnReceiveEndpointsList(List<DeviceEndpoint> list)
        {
            // Assigned to the backing field; the change notification for Endpoints is raised
            // once the grouping is set up.
            _endpoints = new CollectionViewSource { Source = list };
            // Groups entries by the value at the "Endpoint" property path of each list element.
            _endpoints.GroupDescriptions.Add(new PropertyGroupDescription("Endpoint"));
            RaisePropertyChanged(nameof(Endpoints));

            SelectedFaultFilterEndpoints.CollectionChanged += SelectedFaultEndpointsCollectionChanged;
            SelectedCallFilterEndpoints.CollectionChanged += SelectedCallEndpointsCollectionChanged;
        }

        private void OnReceiveSystemMessageList(List<MsgData> list)
        {
            // Same as above: SystemMessageList is notified once the grouping is set up.
            _systemMessageList = new CollectionViewSource { Source = list };
            // Grouping uses the "System Messages" property path on each MsgData element.
            _systemMessageList.GroupDescriptions.Add(new PropertyGroupDescription("System Messages"));
            RaisePropertyChanged(nameof(SystemMessageList));

            SelectedSystemMessages.CollectionChanged += SelectedSystemMessagesCollectionChanged;
        }

        /// <summary>
        /// Handle Fault Filter Endpoint selections changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedFaultEndpointsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handle Call Filter Endpoint selections changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedCallEndpointsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handle system message selections changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedSystemMessagesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }
        #endregion
    }
}
