/*
 * Loads a list of firewall filters over the MVVM Light messenger, keeps it sorted by name and
 * tracks edits to the selected filter. The constructor registers for the
 * "requestedFirewallFilters" reply, then sends a request keyed by either the global profile path
 * or the device item's XPath. Each reply replaces the list and re-selects. Property changes on the
 * selected filter either send it back under "SetFirewallFilterData" or set PendingChanges;
 * switching FromProfile on also fetches profile values and copies them in. Dispose drops both the
 * messenger registration and the selection's handler.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PAConfigModel.Models;
using PACommon;
using PAConfigData.Enums;

namespace PAConfig.ViewModel
{
    public class FirewallFilterItemViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        private readonly FirewallFilterItem firewallFilterItem;
        /// <summary>
        /// Global profile filter node, used as the request key and send target when no device item
        /// was given.
        /// </summary>
        private const string filterProfilePath = "/config_endpoints/profile_set[creator='emt']/profile[ref='_dip']/config/os_ip/firewall/filter";

        #region properties

        public const string FirewallFilterSourcePropertyName = "FirewallFilterSource";
        private ObservableCollection<FirewallFilter> firewallFilterSource;

        public ObservableCollection<FirewallFilter> FirewallFilterSource
        {
            get => firewallFilterSource;
            set
            {
                if (firewallFilterSource == value)
                    return;

                firewallFilterSource = value;
                OnPropertyChanged(FirewallFilterSourcePropertyName);
            }
        }

        public const string SelectedFirewallFilterPropertyName = "SelectedFirewallFilter";
        private FirewallFilter _selectedFirewallFilter;

        public FirewallFilter SelectedFirewallFilter
        {
            get =>  _selectedFirewallFilter;
            set
            {
                // The old selection is unhooked before the new one is hooked, so only the current
                // filter can set PendingChanges or trigger a send.
                if (_selectedFirewallFilter == value)
                    return;
                if (_selectedFirewallFilter != null)
                {
                    _selectedFirewallFilter.PropertyChanged -= selectedFirewallFilter_PropertyChanged;
                }

                _selectedFirewallFilter = value;

                if (_selectedFirewallFilter != null)
                {
                    _selectedFirewallFilter.PropertyChanged += selectedFirewallFilter_PropertyChanged;
                }

                OnPropertyChanged(SelectedFirewallFilterPropertyName);
            }
        }

        [Browsable(false)]
        public string RootHeader
        {
            get
            {
                if (firewallFilterItem == null)
                    return string.Empty;

                return firewallFilterItem.ConfigurationViewHeader;
            }
        }

        private bool pendingChanges;
        [Browsable(false)]
        public bool PendingChanges {
            get => pendingChanges;
            set
            {
                if (pendingChanges == value)
                    return;

                pendingChanges = value;

                OnPropertyChanged("PendingChanges");
            }
        }


        /// <summary>
        /// GlobalFilter is true only when constructed without an item; DeviceFilter is always its
        /// opposite.
        /// </summary>
        public bool GlobalFilter => firewallFilterItem == null;

        public bool DeviceFilter => firewallFilterItem != null;

        #endregion
        #region commands

        public IEnumerable<IPProtocol> IpProtocolTypeValues => IPProtocol.GetValues(typeof(IPProtocol)).Cast<IPProtocol>();

        public IEnumerable<FirewallInterface> InterfaceTypeValues => FirewallInterface.GetValues(typeof(FirewallInterface)).Cast<FirewallInterface>();

        private RelayCommand editEndedFirewallFilterCommand;

        public RelayCommand EditEndedFirewallFilterCommand
            => editEndedFirewallFilterCommand ?? (editEndedFirewallFilterCommand = new RelayCommand(ExecuteEditEndedFirewallFilterCommand));

        /// <summary>
        /// Ending an edit clears the pending flag and broadcasts FireWallUpdated under the
        /// "firewallUpdate" token.
        /// </summary>
        private void ExecuteEditEndedFirewallFilterCommand()
        {
            PendingChanges = false;
            Messenger.Default.Send(ViewModelMessage.FireWallUpdated, "firewallUpdate");
        }

        #endregion

        public FirewallFilterItemViewModel(FirewallFilterItem firewallFilter = null)
        {
            firewallFilterItem = firewallFilter;
            
            // Registering before sending means a reply delivered during the Send call is not
            // missed; CheckBeginInvokeOnUI runs the handler on the UI thread.
            Messenger.Default.Register<List<FirewallFilter>>(this, "requestedFirewallFilters", action => DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                OnReceiveFirewallFiltersList(action);
            }));
            Messenger.Default.Send(firewallFilterItem == null ? filterProfilePath : firewallFilter.XPath, "requestFirewallFilters");
        }


        protected override void Dispose(bool disposing)
        {
            // The messenger keeps this registration until it is removed, so it is dropped here
            // along with the selection's handler.
            Messenger.Default.Unregister<List<FirewallFilter>>(this, "requestedFirewallFilters");

            if (_selectedFirewallFilter != null)
            {
                _selectedFirewallFilter.PropertyChanged -= selectedFirewallFilter_PropertyChanged;
            }
            base.Dispose(disposing);
        }

        private void OnReceiveFirewallFiltersList(List<FirewallFilter> firewallFilters)
        {
            // The list is rebuilt sorted by Name, and the selection is taken from the new
            // collection through the SelectedFirewallFilter setter so its handler is rewired.
            FirewallFilterSource = new ObservableCollection<FirewallFilter>(firewallFilters.OrderBy(o => o.Name));
            SelectedFirewallFilter = (FirewallFilter)firewallFilterSource.GetFirst();
        }

        private void selectedFirewallFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A "FirewallFilter" notification pushes the whole filter out; any other property name
            // counts as a local edit.
            if (e.PropertyName.Equals("FirewallFilter"))
            {
                SendFirewallFilterData();
            }
            else
            {
                PendingChanges = true;

                if (e.PropertyName.Equals("FromProfile") && SelectedFirewallFilter.FromProfile)
                {
                    // The selected filter's name goes into the XPath predicate, and the answer
                    // comes back through RequestConfigDataCallBack.
                    NotificationMessageAction<string> requestFirewallFilterData = new NotificationMessageAction<string>($"/config_endpoints/profile_set[creator='emt']/profile[ref='_dip']/config/os_ip/firewall/filter[name='{SelectedFirewallFilter.Name}']", RequestConfigDataCallBack);
                    Messenger.Default.Send(requestFirewallFilterData, "RequestConfigData");
                }
            }
        }


        private void RequestConfigDataCallBack(string result)
        {
            // An empty answer applies nothing and leaves PendingChanges set.
            if (result.Length == 0) return;

            // The answer is '|'-separated key:value fields. For example, "port:1000:2000" splits
            // into three parts, breaks out of the switch and sets Port to "1000:2000", while
            // "port:80" sets Port to "80" directly.
            string[] fields = result.Split('|');
            foreach (string field in fields)
            {
                string[] data = field.Split(':');
                switch (data[0])
                {
                    case "port":
                    {
                        if (data.Length == 2)
                        {
                            SelectedFirewallFilter.Port = data[1];
                            continue;
                        }

                        break;
                    }
                    case "protocol":
                        // The value is parsed as an enum member name.
                        SelectedFirewallFilter.Protocol = (IPProtocol)IPProtocol.Parse(typeof(IPProtocol), data[1]);
                        continue;
                    case "iface":
                        SelectedFirewallFilter.Iface = (FirewallInterface)FirewallInterface.Parse(typeof(FirewallInterface), data[1]);
                        continue;
                    // Unknown keys are ignored.
                    default:
                        continue;
                }

                // Reached only by port fields that do not have exactly two parts; a range must
                // have exactly three.
                if (data.Length != 3) continue;

                SelectedFirewallFilter.Port = $"{data[1]}:{data[2]}";
            }
            // After copying, the flag follows IsChanged, so profile values that match the filter's
            // original state can clear it.
            PendingChanges = SelectedFirewallFilter.IsChanged;
        }

        private void SendFirewallFilterData()
        {
            // The target path is chosen the same way as in the constructor's request.
            KeyValuePair<string, FirewallFilter> firewallFilterData = new KeyValuePair<string, FirewallFilter>(firewallFilterItem == null ? filterProfilePath : firewallFilterItem.XPath, SelectedFirewallFilter);
            Messenger.Default.Send(firewallFilterData, "SetFirewallFilterData");
        }
    }
}
