using Gurock.SmartInspect;
using GalaSoft.MvvmLight;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PAConfig.Helpers;
using PAConfig.Properties;
using PACommon;
using PAConfigData.Interfaces;
using PAConfigModel.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using static PAConfig.EnumerableExtensions;
using Telerik.Windows.Controls;
using PAConfig.Controls;
using System.Windows;



namespace PAConfig.ViewModel
{
    /// <summary>
    /// This class is inherits from ViewModelBase. It provides properties for zones selected.
    /// It also handles the complete flow of zone handling, endpoint changes and deletions.
    /// It receives messages from views and sends messages to other viewmodels to update their states.
    /// </summary>
    public partial class ZoneViewModel : ViewModelBase
    {
        private ObservableCollection<Zone> _zones = null;
        private ValueWrapper<bool> keepSync = new ValueWrapper<bool>(true);
        private bool ZoneSyncCanceled;
        private bool renameInProgress;

        /// <summary>
        /// Initializes a new instance of the ZoneViewModel class.
        /// </summary>
        public ZoneViewModel()
        {
            // Every handler is marshalled onto the UI thread, so message senders on other threads
            // never touch the zone collection directly.
            Messenger.Default.Register<ZoneList>(this, "initZoneList", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveZoneList(action)));
            Messenger.Default.Register<ViewModelMessage>(this, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveViewModelMessage(action)));
            Messenger.Default.Register<KeyValuePair<string, string>>(this, "deleteZoneMember", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveDeleteZoneMember(action)));
            Messenger.Default.Register<PropertyChangedMessage<IProject>>(this, action => DispatcherHelper.CheckBeginInvokeOnUI(
                () => OnProjectChanged(action.PropertyName, action.NewValue)));
            Messenger.Default.Register<PropertyChangedMessage<bool>>(this, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnBoolPropertyChanged(action.PropertyName, action.NewValue)));
            Messenger.Default.Register<string>(this, MessengerTokens.UnselectInZoneViewModel, action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveUnselectInZoneViewModel(action)));
            Messenger.Default.Register<KeyValuePair<string, string>>(this, "setPrimaryZone", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveSetPrimaryZone(action)));
            Messenger.Default.Register<bool>(this, MessengerTokens.SetRenameInProgress, action => DispatcherHelper.CheckBeginInvokeOnUI(() => SetRenameInProgress(action)));
            Messenger.Default.Register<string>(this, "next_group", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNextGroupDirno(action)));
            _showConnectingLines = Settings.Default.ShowConnectingLines;
            _numberOfZonesToAdd = 1;
        }

        /// <summary>
        /// Unregisters all messages and detaches from the zone list.
        /// </summary>
        public override void Cleanup()
        {
            Messenger.Default.Unregister<ZoneList>(this, "initZoneList");
            Messenger.Default.Unregister<ViewModelMessage>(this);
            Messenger.Default.Unregister<KeyValuePair<string, string>>(this, "deleteZoneMember");
            Messenger.Default.Unregister<PropertyChangedMessage<IProject>>(this);
            Messenger.Default.Unregister<PropertyChangedMessage<bool>>(this);
            Messenger.Default.Unregister<string>(this, MessengerTokens.UnselectInZoneViewModel);
            Messenger.Default.Unregister<KeyValuePair<string, string>>(this, "setPrimaryZone");
            Messenger.Default.Unregister<bool>(this, MessengerTokens.SetRenameInProgress);
            Messenger.Default.Unregister<string>(this, "next_group");
            if (Zones != null)
            {
                Zones.CollectionChanged -= OnZonesCollectionChanged;
            }
            base.Cleanup();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the zones.
        /// </summary>
        /// <value>
        /// The zones.
        /// </value>
        public ObservableCollection<Zone> Zones
        {
            get
            {
                return _zones;
            }
            set
            {
                _zones = value;
                if (_zones != null)
                {
                    IsDragDropEnabled = true;
                }
                RaisePropertyChanged("Zones");
            }
        }


        /// <summary>
        /// The <see cref="SelectedZone" /> property's name.
        /// </summary>
        public const string SelectedZonePropertyName = "SelectedZone";

        private Zone _selectedZone = null;

        /// <summary>
        /// Gets or sets the selected zone.
        /// </summary>
        /// <value>
        /// The selected zone.
        /// </value>
        public Zone SelectedZone
        {
            get
            {
                return _selectedZone;
            }
            set
            {
                var oldValue = _selectedZone;
                _selectedZone = value;
                // The last argument asks for broadcast only when there is a zone.
                this.RaisePropertyChanged(SelectedZonePropertyName, oldValue, _selectedZone, _selectedZone != null ? true : false);
            }
        }

        /// <summary>
        /// The <see cref="SelectedEndpoint" /> property's name.
        /// </summary>
        public const string SelectedEndpointPropertyName = "SelectedEndpoint";

        private Endpoint _selectedEndpoint = null;

        /// <summary>
        /// Gets or sets the selected endpoint.
        /// </summary>
        /// <value>
        /// The selected endpoint.
        /// </value>
        public Endpoint SelectedEndpoint
        {
            get
            {
                return _selectedEndpoint;
            }
            set
            {
                // An unchanged value returns early, so the message and the empty username are not
                // sent again.
                if (value == _selectedEndpoint)
                    return;
                var oldValue = _selectedEndpoint;
                _selectedEndpoint = value;
                this.RaisePropertyChanged(SelectedEndpointPropertyName, oldValue, _selectedEndpoint, _selectedEndpoint != null ? true : false);
                if (_selectedEndpoint == null)
                    Messenger.Default.Send<string>(string.Empty, MessengerTokens.DataPropertySelectedEndpointUsername);
            }
        }

        /// <summary>
        /// The <see cref="SelectedZoneItem" /> property's name.
        /// </summary>
        public const string SelectedZoneItemPropertyName = "SelectedZoneItem";

        private object _selectedZoneItem;

        /// <summary>
        /// Gets or sets the selected zone item.
        /// </summary>
        /// <value>
        /// The selected zone item.
        /// </value>
        public object SelectedZoneItem
        {
            get
            {
                return _selectedZoneItem;
            }
            set
            {
                // A value that is neither a Zone nor an Endpoint, such as null, is stored but
                // leaves SelectedZone and SelectedEndpoint as they were. This is why NullSelection
                // clears them separately.
                if (value is Zone)
                {
                    SelectedEndpoint = null;
                    SelectedZone = value as Zone;
                }
                else if (value is Endpoint)
                {
                    SelectedZone = null;
                    SelectedEndpoint = value as Endpoint;
                }
                _selectedZoneItem = value;
                RaisePropertyChanged(SelectedZoneItemPropertyName);
            }
        }

        private bool _isDragDropEnabled = false;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is drag drop enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is drag drop enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsDragDropEnabled
        {
            get { return _isDragDropEnabled; }
            set
            {
                _isDragDropEnabled = value;
                RaisePropertyChanged("IsDragDropEnabled");
            }
        }

        private bool _showConnectingLines = false;

        /// <summary>
        /// Gets or sets a value indicating whether [show connecting lines].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show connecting lines]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowConnectingLines
        {
            get { return _showConnectingLines; }
            set
            {
                _showConnectingLines = value;
                RaisePropertyChanged("ShowConnectingLines");
            }
        }

        private double _numberOfZonesToAdd;

        /// <summary>
        /// Gets or sets the number of zones to add.
        /// </summary>
        /// <value>
        /// The number of zones to add.
        /// </value>
        public double NumberOfZonesToAdd
        {
            get { return _numberOfZonesToAdd; }
            set
            {
                _numberOfZonesToAdd = value;
                RaisePropertyChanged("NumberOfZonesToAdd");
            }
        }

        /// <summary>
        /// Gets the maximum zones to add.
        /// </summary>
        /// <value>
        /// The maximum zones to add.
        /// </value>
        public double MaxZonesToAdd
        {
            get
            {
                return 250 - Zones.Count;
            }
        }
        #endregion Properties

        #region Commands

        private RelayCommand _resetCommand;

        /// <summary>
        /// Gets the reset command.
        /// </summary>
        /// <value>
        /// The reset command.
        /// </value>
        public RelayCommand ResetCommand
        {
            get { return _resetCommand ?? (_resetCommand = new RelayCommand(() => OnResetZone())); }
        }

        /// <summary>
        /// Gets the delete endpoint command.
        /// </summary>
        /// <value>
        /// The delete endpoint command.
        /// </value>
        private RelayCommand _deleteEndpointCommand;
        public RelayCommand DeleteEndpointCommand
        {
            get { return _deleteEndpointCommand ?? (_deleteEndpointCommand = new RelayCommand(() => OnDeleteEndpoint())); }
        }


        private RelayCommand _deleteZoneCommand;

        /// <summary>
        /// Gets the delete zone command.
        /// </summary>
        /// <value>
        /// The delete zone command.
        /// </value>
        public RelayCommand DeleteZoneCommand
        {
            get { return _deleteZoneCommand ?? (_deleteZoneCommand = new RelayCommand(() => OnDeleteZone())); }
        }

        private RelayCommand _deleteCommand;

        public RelayCommand DeleteCommand
        {
            get { return _deleteCommand ?? (_deleteCommand = new RelayCommand(() => OnDelete())); }
        }

        private RelayCommand _addZoneCommand;

        /// <summary>
        /// Gets the add zone command.
        /// </summary>
        /// <value>
        /// The add zone command.
        /// </value>
        public RelayCommand AddZoneCommand
        {
            get { return _addZoneCommand ?? (_addZoneCommand = new RelayCommand(() => OnAddZone(),() => CanAddMultipleZones(0))); }
        }

        private RelayCommand<double> _addMultipleZonesCommand;

        /// <summary>
        /// Gets the add multiple zones command.
        /// </summary>
        /// <value>
        /// The add multiple zones command.
        /// </value>
        public RelayCommand<double> AddMultipleZonesCommand
        {
            get { return _addMultipleZonesCommand ?? (_addMultipleZonesCommand = new RelayCommand<double>(zones => OnAddMultipleZonesCommand(zones), z=> CanAddMultipleZones(z))); }
        }

        #endregion Commands

        /// <summary>
        /// Called when [bool property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        private void OnBoolPropertyChanged(string propertyName, bool value)
        {
            Gurock.SmartInspect.SiAuto.Main.EnterMethod(Level.Debug, this, "OnBoolPropertyChanged");
            try
            {
                switch (propertyName)
                {
                    case "ShowConnectingLines":
                        ShowConnectingLines = value;
                        break;
                }
            }
            finally
            {
                Gurock.SmartInspect.SiAuto.Main.LeaveMethod(Level.Debug, this, "OnBoolPropertyChanged");
            }
        }

        /// <summary>
        /// Called when [receive set primary zone].
        /// </summary>
        /// <param name="action">The action.</param>
        private void OnReceiveSetPrimaryZone(KeyValuePair<string, string> action)
        {
            Gurock.SmartInspect.SiAuto.Main.EnterMethod(this, "OnReceiveSetPrimaryZone");
            var username = action.Key;
            var token = action.Value;
            Gurock.SmartInspect.SiAuto.Main.LogObject(Level.Debug, "Received Primary Zone data", action);
            // Every endpoint with this username in every zone receives the token as its primary
            // zone.
            foreach (var zone in Zones.Where(x => x.Endpoints.Count(e => e.Username == username) > 0))
            {
                foreach (var endpoint in zone.Endpoints.Where(e => e.Username == username))
                {
                    Gurock.SmartInspect.SiAuto.Main.LogDebug("Set Primary Zone {0} on endpoint {1}", token, endpoint.Username);
                    endpoint.PrimaryZone = token;
                }
            }
            Gurock.SmartInspect.SiAuto.Main.LeaveMethod(this, "OnReceiveSetPrimaryZone");
        }

        /// <summary>
        /// Resets zone configuration of all endpoints in the selected zones.
        /// </summary>
        private void OnResetZone()
        {
            var message = Properties.Strings.ZoneViewModel_OnResetZone;
            Gurock.SmartInspect.SiAuto.Main.LogMessage("OnResetZone. Text: '{0}'", message);
            RadWindow.Confirm(message, OnResetConfirmClosed);
        }

        /// <summary>
        /// Called when [reset confirm closed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="WindowClosedEventArgs" /> instance containing the event data.</param>
        private void OnResetConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            Gurock.SmartInspect.SiAuto.Main.LogMessage("Confirm Reset DialogResult: {0}", e.DialogResult);
            if (e.DialogResult == true)
            {
                // Only zones marked Selected are emptied. The zones themselves stay in the list.
                foreach (var zone in Zones.Where(x => x.Selected))
                {
                    Gurock.SmartInspect.SiAuto.Main.LogObject(Level.Debug,"Reset Zone", zone);

                    var count = zone.Endpoints.Count;
                    for (int i = 0; i < count; i++)
                    { 
                        // Always take index 0 because DeleteEndpoint removes that endpoint from
                        // this zone, which shifts the rest forward. The count is captured
                        // beforehand so the loop runs once per original member.
                        var endpoint = zone.Endpoints[0]; endpoint.Selected = true; DeleteEndpoint(endpoint, zone.UserName);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all currently selected endpoints in all zones
        /// </summary>
        private void OnDeleteEndpoint()
        {
            var endpoints = Zones.SelectMany(z => z.Endpoints).Where(x => x.Selected).ToArray();
            // Each deletion uses the name of the zone that the endpoint is actually in.
            foreach (var endpoint in endpoints)
            {
                var fromZone = GetEndpointZone(endpoint);
                // Both flags are reset for each endpoint, so a choice made in the dialog for one
                // synced pair never carries over to the next endpoint.
                keepSync.Value = true;
                ZoneSyncCanceled = false;
                var syncedEndpoint = GetSyncedEndpoint(endpoint);
                // The prompt only appears when the partner exists and is not itself selected. A
                // selected partner is deleted in its own pass through the loop.
                if (endpoint.SyncZones && syncedEndpoint != null && !syncedEndpoint.Selected)
                {
                    // The dialog content gets the keepSync wrapper itself, so whatever the dialog
                    // writes into it decides below whether the synced partner is also deleted. The
                    // Closed handler sets ZoneSyncCanceled when the user declines.
                    RadWindow.Confirm(new DialogParameters()
                    {
                        Closed = OnDeleteSyncedEndpointConfirmClosed,
                        Owner = Application.Current.MainWindow,
                        Content = new ZoneSyncSelector(endpoint.DisplayName, syncedEndpoint.DisplayName, keepSync),
                        ContentStyle = Application.Current.Resources["CustomRadConfirmStyle"] as Style
                    });
                }

                if (!ZoneSyncCanceled)
                {
                    DeleteEndpoint(endpoint, fromZone?.UserName);
                    // When no dialog is shown, keepSync stays true from the reset above, so a
                    // found partner is removed as well. A null partner is ignored by
                    // DeleteEndpoint.
                    if (keepSync.Value)
                        DeleteEndpoint(syncedEndpoint, GetEndpointZone(syncedEndpoint)?.UserName);
                }
            }
        }

        private void DeleteEndpoint(Endpoint endpoint, string fromZone)
        {
            if (endpoint == null)
                return;

            foreach (var zone in Zones.Where(zone => zone.UserName == fromZone))
            {
                var comparer = new EndpointSelectedComparer();
                // Membership is tested with EndpointSelectedComparer, but Remove uses the
                // collection's own equality, so both must agree for the removal to take effect.
                if (zone.Endpoints != null && zone.Endpoints.Contains(endpoint, comparer))
                {
                    Gurock.SmartInspect.SiAuto.Main.LogDebug("Delete {0} from Zone {1}", endpoint.Username, zone.UserName);
                    zone.Endpoints.Remove(endpoint);
                }
            }

            //Don't do this for HWD/NIH devices, the key figure is the line position
            if (endpoint.EndpointType == typeof(SipDeviceItem))
                return;

            var affectedZones = GetEndpointZones(endpoint);
            // If the endpoint is left in exactly one zone, that zone becomes its primary zone and
            // other views are told through "updatePrimaryZone". With zero or several zones, the
            // primary zone is left unchanged.
            if (affectedZones.Count == 1)
            {
                var eIndex = affectedZones[0].Endpoints.IndexOf(endpoint);
                if (eIndex != -1)
                {
                    affectedZones[0].Endpoints[eIndex].PrimaryZone = affectedZones[0].UserName;
                    var k = new KeyValuePair<string, object>(affectedZones[0].UserName, affectedZones[0].Endpoints[eIndex]);
                    Messenger.Default.Send<KeyValuePair<string, object>>(k, "updatePrimaryZone");
                }
            }

        }

        private List<Zone> GetEndpointZones(Endpoint endpoint)
        {
            List<Zone> zones = new List<Zone>();
            foreach (var zone in Zones)
            {
                if (zone.Endpoints != null && zone.Endpoints.IndexOf(endpoint) >= 0)
                    zones.Add(zone);
            }

            return zones;
        }

        private Zone GetEndpointZone(Endpoint endpoint)
        {
            if (endpoint == null)
                return null;
            return Zones.FirstOrDefault(zone => zone.Endpoints != null && zone.Endpoints.Any(e => ReferenceEquals(e, endpoint)));
        }

        private void OnDeleteSyncedEndpointConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // Only an explicit false result cancels. A dialog closed with no result leaves
            // ZoneSyncCanceled false, so the deletion goes ahead.
            if (e.DialogResult.HasValue)
                if (e.DialogResult.Value == false)
                    ZoneSyncCanceled = true;
        }

        private Endpoint GetSyncedEndpoint(Endpoint endpoint)
        {
            // Returns the first endpoint in any zone whose Username matches SyncedLine, or null if
            // there is none.
            foreach (var zone in Zones)
                foreach (var e in from e in zone.Endpoints where e.Username == endpoint.SyncedLine select e)
                {
                    return e;
                }


            return null;
        }

        /// <summary>
        /// Asks for confirmation and deletes the currently selected zones.
        /// </summary>
        private void OnDeleteZone()
        {
            var message = Properties.Strings.ZoneViewModel_OnDeleteZones;
            Gurock.SmartInspect.SiAuto.Main.LogMessage("OnDeleteZone. Text: '{0}'", message);
            RadWindow.Confirm(message, OnDeleteZoneConfirmClosed);
        }

        /// <summary>
        /// Deletes the current zones
        /// </summary>
        private void OnDelete()
        {
            var affectedZones = Zones.Where(x => x.Selected);
            var affectedEndpoints = Zones.SelectMany(z => z.Endpoints).Where(x => x.Selected);

            // Selected zones take precedence: when any zone is selected, selected endpoints are
            // not deleted separately in this call.
            if (affectedZones.Count() > 0)
                DeleteZoneCommand.Execute(null);
            else if (affectedEndpoints.Count() > 0)
                DeleteEndpointCommand.Execute(null);
        }

        /// <summary>
        /// Requests a new default zone name from the group view model
        /// </summary>
        private static void OnAddZone()
        {
            // The reply arrives asynchronously under the "next_group" token and is handled by
            // OnReceiveNextGroupDirno, which creates the zone.
            Messenger.Default.Send<string>("group", "getNextDirno");
        }

        /// <summary>
        /// Requests a new zone with nextNumber and inserts it at the correct position in the zone list
        /// </summary>
        /// <param name="nextNumber"> Zone goup number used to create the zone </param>
        private void OnReceiveNextGroupDirno(string nextNumber)
        {
            // The number must parse as an integer, and so must every existing zone UserName
            // compared below. Otherwise Int32.Parse throws.
            int n = Int32.Parse(nextNumber);
            // The display number is offset by 9000, for example "9005" gives "Zone 5".
            var displayName = string.Format("Zone {0}", n - 9000);
            var newZone = new Zone(nextNumber, displayName)
                 {
                    Endpoints = new EndpointCollection(), 
                    Enabled = true,
                    IsBasicZone = true
                };

            // A zone that the list already considers equal is not added twice.
            if (Zones.Contains(newZone))
                return;
            //Insert the new group at the correct position
            var wasInserted = false;
            // Inserting before the first zone with a higher number keeps the list in ascending
            // order. For example, with 9001 and 9003 present, 9002 goes in at index 1. If no zone
            // has a higher number, it is appended.
            for (int i = 0; i < Zones.Count; i++)
            {
                if (Int32.Parse(Zones[i].UserName) > n)
                {
                    Zones.Insert(i, newZone);
                    wasInserted = true;
                    break;
                }
            }
            if (!wasInserted)
                Zones.Add(newZone);

            // EndpointsLoaded is set only after the zone is in the list, so the "addZone" message
            // from the collection change fires first.
            newZone.EndpointsLoaded = true;
        }

        /// <summary>
        /// Called when [add multiple zones command].
        /// </summary>
        /// <param name="numberofZones">The numberof zones.</param>
        private void OnAddMultipleZonesCommand(double numberofZones)
        {
            Gurock.SmartInspect.SiAuto.Main.LogDouble(Level.Debug, "Add number of Zones", numberofZones);
            // The count is a double, so a fractional value rounds up. For example, 2.5 sends three
            // requests, for i = 0, 1 and 2.
            for(int i = 0; i < numberofZones; i++)
            {
                OnAddZone();
            }
            // After a batch, the input goes back to its default of one zone.
            NumberOfZonesToAdd = 1;
        }

        /// <summary>
        /// Determines whether this instance can add multiple zones the specified z.
        /// </summary>
        /// <param name="z">The z.</param>
        /// <returns>
        ///   <c>true</c> if this instance can add multiple zones the specified z; otherwise, <c>false</c>.
        /// </returns>
        private bool CanAddMultipleZones(double z)
        {
            // The argument is ignored. Adding is allowed whenever a list exists and holds fewer
            // than 250 zones. MaxZonesToAdd uses the same limit, for example 250 - 240 = 10.
            return Zones == null ? false : Zones.Count < 250 ? true : false;
        }

        /// <summary>
        /// Zones the delete confirm closed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="WindowClosedEventArgs" /> instance containing the event data.</param>
        private void OnDeleteZoneConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            Gurock.SmartInspect.SiAuto.Main.LogMessage("Confirm Delete Zone DialogResult: {0}", e.DialogResult);
            if (e.DialogResult == true)
            {
                // Where enumerates in list order, so deleteIndex fills in ascending order. That is
                // what makes the backward removal below correct.
                var selectedZones = Zones.Where(x => x.Selected);
                var deleteIndex = new int[selectedZones.Count()];
                int i = 0;
                // Starts past the last index so that any selected zone's index replaces it.
                var firstSelected = Zones.Count();
                foreach (var zone in selectedZones)
                {
                    Gurock.SmartInspect.SiAuto.Main.LogDebug("Delete zone {0}", zone.UserName);
                    deleteIndex[i] = Zones.IndexOf(zone);
                    if (deleteIndex[i] < firstSelected)
                        firstSelected = deleteIndex[i];
                    i++;
                    // EndpointsLoaded is cleared before the zone leaves the list, so the zone is
                    // already marked unloaded when the "deleteZone" message for it is sent.
                    zone.EndpointsLoaded = false;
                }

                // Removes items starting at the end of the selectedItems list and moving backwards through the collection
                for (int j = deleteIndex.Length - 1; j >= 0; j--)
                    Zones.RemoveAt(deleteIndex[j]);

                // Selection moves to the zone just before the first deleted one, or to the new
                // first zone. For example, deleting indices 2 and 3 from five zones selects the
                // zone at index 1.
                if (Zones.Count > 0)
                {
                    if (firstSelected > 0)
                        SelectedZoneItem = Zones[firstSelected - 1];
                    else
                        SelectedZoneItem = Zones[0];
                }
            }
        }

        /// <summary>
        /// Consumer for zonelist after creation.
        /// </summary>
        /// <param name="list">The list.</param>
        private void OnReceiveZoneList(ZoneList list)
        {
            // The handler is detached before Clear, so clearing the old list raises no Reset
            // handling here.
            if (Zones != null)
            {
                Zones.CollectionChanged -= OnZonesCollectionChanged;
                Zones.Clear();
                Zones = null;
            }

            // Assigning through the setter also turns drag and drop back on.
            Zones = list;
            // The handler is attached after assignment, so zones already in the received list
            // produce no "addZone" messages.
            Zones.CollectionChanged += OnZonesCollectionChanged;
        }

        /// <summary>
        /// Called when [zones collection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnZonesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    ItemsAdded(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    ItemsRemoved(e.OldItems);
                    break;
                // A replace is handled as a removal followed by an add, so listeners see both
                // messages.
                case NotifyCollectionChangedAction.Replace:
                    ItemsRemoved(e.OldItems);
                    ItemsAdded(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    Gurock.SmartInspect.SiAuto.Main.LogDebug("Zone Collection Reset");
                    ResetZone();
                    break;
            }
            // Raised on every change because MaxZonesToAdd is computed from the current count.
            RaisePropertyChanged("MaxZonesToAdd");
        }

        /// <summary>
        /// Items removed.
        /// </summary>
        /// <param name="list">The list.</param>
        private static void ItemsRemoved(IEnumerable list)
        {
            foreach (Zone item in list)
            {
                Gurock.SmartInspect.SiAuto.Main.LogObject(Level.Debug, "Delete Zone", item);
                Messenger.Default.Send<Zone>(item, "deleteZone");

            }
        }

        /// <summary>
        /// Called when [items added].
        /// </summary>
        /// <param name="list">The list.</param>
        private static void ItemsAdded(IList list)
        {
            foreach (Zone item in list)
            {
                Gurock.SmartInspect.SiAuto.Main.LogObject(Level.Debug,"Add Zone", item);
                Messenger.Default.Send<Zone>(item, "addZone");

            }
        }

        /// <summary>
        /// Called when [receive view model message].
        /// </summary>
        /// <param name="message">The message.</param>
        private void OnReceiveViewModelMessage(ViewModelMessage message)
        {
            switch (message)
            {
                case ViewModelMessage.ClearData:
                    NullSelection();
                    EmptyZonesList();
                    break;

                case ViewModelMessage.GetZoneList:
                    // The "as" cast sends null when the list is not a ZoneList.
                    Messenger.Default.Send<ZoneList>(Zones as ZoneList, "zoneList");
                    break;
            }
        }

        /// <summary>
        /// Empties the zones list.
        /// </summary>
        private void EmptyZonesList()
        {
            if (Zones != null)
            {
                // The handler is detached first, so nulling the endpoints and dropping the list
                // send no zone messages.
                Zones.CollectionChanged -= OnZonesCollectionChanged;
                foreach (var item in Zones)
                {
                    item.EndpointsLoaded = false;
                    item.Endpoints = null;
                }
            }
            Zones = null;
        }

        /// <summary>
        /// The zone list was emptied at once: no zone or member stays selected.
        /// </summary>
        private void ResetZone()
        {
            NullSelection();
        }

        /// <summary>
        /// Nulls the selection.
        /// </summary>
        private void NullSelection()
        {
            SelectedEndpoint = null;
            SelectedZoneItem = null;
            SelectedZone = null;
        }

        /// <summary>
        /// Called when [receive delete zone member].
        /// </summary>
        /// <param name="data">The data.</param>
        private void OnReceiveDeleteZoneMember(KeyValuePair<string, string> data)
        {
            // A null key means the endpoint is removed from every zone that holds it. Otherwise,
            // only the named zone is searched.
            if (data.Key == null)
            {
                foreach (var z in Zones)
                {
                    var endpoint = z.Endpoints.FirstOrDefault(x => x.Username == data.Value);
                    if (endpoint != null)
                    {
                        // The endpoint is deselected before removal so it does not remain marked
                        // as selected.
                        endpoint.Selected = false; 
                        z.Endpoints.Remove(endpoint);
                    }
                }
                return;
            }
            else
            {
                var zone = Zones.FirstOrDefault(x => x.UserName == data.Key);
                if (zone == null)
                    return;

                var endpoint = zone.Endpoints.FirstOrDefault(x => x.Username == data.Value);
                if (endpoint == null)
                    return;

                endpoint.Selected = false; 
                zone.Endpoints.Remove(endpoint);
            }
        }

        /// <summary>
        /// Called when [project changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="newProject">The new project.</param>
        private void OnProjectChanged(string propertyName, IProject newProject)
        {
            Gurock.SmartInspect.SiAuto.Main.EnterMethod(Level.Debug, this, "OnProjectChanged");
            // A project change raised by a rename keeps the current zone list and selection.
            if (propertyName == "SelectedProject" && !renameInProgress)
            {
                IsDragDropEnabled = false;
                NullSelection();
                EmptyZonesList();
            }
            Gurock.SmartInspect.SiAuto.Main.LeaveMethod(Level.Debug, this, "OnProjectChanged");
        }

        /// <summary>
        /// Called when [receive unselect in zone view model].
        /// </summary>
        /// <param name="username">The username.</param>
        private void OnReceiveUnselectInZoneViewModel(string username)
        {
            // If we recieve a token of the current selected endpoint, unselect it
            if (SelectedEndpoint != null && username.Equals(SelectedEndpoint.Username))
            {
                SelectedEndpoint = null;
            }
        }

        /// <summary>
        /// Sets the rename in progress.
        /// </summary>
        /// <param name="value"></param>
        private void SetRenameInProgress(bool value)
        {
            renameInProgress = value;
        }
    }
}
