/*
 * Presents the power sources available for one PowerSourceItem and pushes the user's edits out
 * through the MVVM Light messenger. The constructor registers for a "requestedPowerSources" reply
 * and then sends the item's XPath on "requestPowerSources". The reply is handled on the UI thread,
 * labelled, wrapped in a collection view, and its first entry is selected. The view model watches
 * the selected PowerSource: a change to its PowerSource property is sent at once under
 * "SetPowerSourceData", while other changes set PendingChanges. When FromProfile turns on, the
 * monitored flag is also fetched from the profile configuration. Dispose unregisters from the
 * messenger and detaches from the selection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PAConfig.ViewModel;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace PAConfig.ViewModel
{
    public class PowerSourceItemViewModel : ViewModelBase
    {
        #region Fields

        private PowerSourceItem _powerSourceItem;
        public const string PowerSourcesSourcePropertyName = "PowerSourcesSource";
        private ICollectionView _powerSourcesSource;
        public const string SelectedPowerSourcePropertyName = "SelectedPowerSource";
        private PowerSource _selectedPowerSource;
        private bool _pendingChanges;

        private RelayCommand _editEndedCommand;

        #endregion

        #region Constructor
        public PowerSourceItemViewModel(PowerSourceItem item)
        {
            _powerSourceItem = item;

            // Registration comes before the request is sent, so a reply delivered during that Send
            // is not missed. The handler runs on the UI thread, directly if already there and
            // otherwise queued.
            Messenger.Default.Register<List<PowerSource>>(this, "requestedPowerSources", (action) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                    {
                        OnReceivePowerSourceList(action);
                    });
            });

            Messenger.Default.Send(_powerSourceItem.XPath, "requestPowerSources");
        }

        protected override void Dispose(bool disposing)
        {
            Messenger.Default.Unregister<List<PowerSource>>(this, "requestedPowerSources");

            if (_selectedPowerSource != null)
            {
                _selectedPowerSource.PropertyChanged -= SelectedPowerSource_PropertyChanged;
            }

            base.Dispose(disposing);
        }

        #endregion

        public ICollectionView PowerSourcesSource => _powerSourcesSource;

        /// <summary>
        /// Moves the PropertyChanged subscription from the old selection to the new one, so only
        /// the current source is watched, and resets PendingChanges because a fresh selection has
        /// no edits.
        /// </summary>
        public PowerSource SelectedPowerSource
        {
            get => _selectedPowerSource;
            set
            {

                if (_selectedPowerSource != null)
                {
                    _selectedPowerSource.PropertyChanged -= SelectedPowerSource_PropertyChanged;
                }
                _selectedPowerSource = value;

                if (_selectedPowerSource != null)
                {
                    _selectedPowerSource.PropertyChanged += SelectedPowerSource_PropertyChanged;
                }

                OnPropertyChanged(SelectedPowerSourcePropertyName);

                PendingChanges = false;

            }
        }

        public string RootHeader => _powerSourceItem == null ? string.Empty : _powerSourceItem.ConfigurationViewHeader;

        public bool PendingChanges
        {
            get => _pendingChanges;

            set
            {
                // Assigning the value it already holds raises no notification.
                if (_pendingChanges == value)
                { return; }

                _pendingChanges = value;
                OnPropertyChanged("PendingChanges");
            }
        }
        #region Commands

        public RelayCommand EditEndedCommand
        {
            get
            {
                return _editEndedCommand
                   ?? (_editEndedCommand = new RelayCommand(ExecuteEditEndedCommand));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Only clears the flag; data is sent from SelectedPowerSource_PropertyChanged, not from
        /// here.
        /// </summary>
        private void ExecuteEditEndedCommand()
        {
            PendingChanges = false;
        }
        #endregion

        #region Message Handlers

        private void SelectedPowerSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A PowerSource change is sent immediately and does not mark PendingChanges.
            if (e.PropertyName.Equals("PowerSource"))
            {
                SendPowerSourceData();
            }
            else
            {
                PendingChanges = true;
                if (e.PropertyName.Equals("FromProfile"))
                {
                    if (SelectedPowerSource.FromProfile)
                    {
                        // For a source with PowerSourceID "ac_power" the request path ends in
                        // power_source[kid='ac_power']/monitored; the answer comes back through
                        // RequestConfigDataCallBack.
                        var path = "/config_endpoints/profile_set[creator='emt']/profile[ref='_gui']/config/power_sources/power_source";
                        var msg = new NotificationMessageAction<string>(
                        $"{path}[kid='{SelectedPowerSource.PowerSourceID}']/monitored", RequestConfigDataCallBack);

                        Messenger.Default.Send(msg, "RequestConfigData");

                    }
                }
            }
        }

        private void SendPowerSourceData()
        {
            KeyValuePair<string, PowerSource> powerSource = new KeyValuePair<string, PowerSource>(_powerSourceItem.XPath, SelectedPowerSource);
            Messenger.Default.Send(powerSource, "SetPowerSourceData");
        }

        /// <summary>
        /// An empty result leaves Monitored unchanged; otherwise the text goes through bool.Parse,
        /// so it must read as true or false, case ignored.
        /// </summary>
        private void RequestConfigDataCallBack(string result)
        {
            if (result.Length == 0)
            {
                return;
            }

            SelectedPowerSource.Monitored = bool.Parse(result);
        }
        #endregion
        /// <summary>
        /// The two known IDs get fixed labels and any other ID is shown as its own text, so
        /// "dc_power" becomes "Power supply, DC". Each source also takes IsEditable from the item.
        /// </summary>
        private void OnReceivePowerSourceList(List<PowerSource> list)
        {
            foreach (var p in list)
            {
                if (p.PowerSourceID == "ac_power")
                {
                    p.PowerSourceDescription = "Power supply, AC";
                }
                else if (p.PowerSourceID == "dc_power")
                {
                    p.PowerSourceDescription = "Power supply, DC";
                }
                else
                {
                    p.PowerSourceDescription = p.PowerSourceID;
                }
                p.IsEditable = _powerSourceItem.IsEditable;
            }

            var result = new QueryableCollectionView(new ObservableCollection<PowerSource>(list));
            // The field is replaced and PropertyChanged is raised for PowerSourcesSource; the
            // selection set below does raise its own notification.
            _powerSourcesSource = result;
            OnPropertyChanged(PowerSourcesSourcePropertyName);

          // Selecting the first entry through the setter attaches the change handler to it and
          // resets PendingChanges.
          SelectedPowerSource =  (PowerSource)_powerSourcesSource.SourceCollection.GetFirst();
        }
    }
}
