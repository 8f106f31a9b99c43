/*
 * Presents the ethernet ports of one configuration item for selection and editing. The constructor
 * registers for a port list on the "requestedEthPorts" token and then requests it with the item's
 * XPath. The reply is moved to the UI thread, wrapped in a collection view, and its first entry is
 * selected. Changes on the selected port either send the port back on "SetEthPortData" or set
 * PendingChanges. Turning FromProfile on also queries the embedded profile for that port's
 * monitored value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

using Telerik.Windows.Controls;
using Telerik.Windows.Data;

using PAConfigModel.Models;
using PACommon;

namespace PAConfig.ViewModel
{
    public class EthPortItemViewModel : ViewModelBase
    {
        #region Public EthPort Members
        public const string EthPortSourcePropertyName = "EthPortSource";

        private ICollectionView _ethPortSource;

        public ICollectionView EthPortSource
        {
            get
            {
                return _ethPortSource;
            }
        }

        public const string SelectedEthPortPropertyName = "SelectedEthPort";

        private EthPort _selectedEthPort;

        /// <summary>
        /// Gets or sets the selected ethernet port.
        /// </summary>
        public EthPort SelectedEthPort
        {
            get
            {
                return _selectedEthPort;
            }
            set
            {
                // Detach from the previous port first, otherwise edits to a port that is no longer
                // selected would still set PendingChanges or send data for this item.
                if (_selectedEthPort != null)
                {
                    _selectedEthPort.PropertyChanged -= SelectedEthPort_PropertyChanged;
                }

                _selectedEthPort = value;

                if (_selectedEthPort != null)
                {
                    _selectedEthPort.PropertyChanged += SelectedEthPort_PropertyChanged;
                }

                OnPropertyChanged(SelectedEthPortPropertyName);
                // A new selection starts clean, so switching ports drops the pending flag even if
                // the previous port was edited.
                PendingChanges = false;
            }
        }

        public string RootHeader
        {
            get
            {
                if (_ethPortItem == null)
                {
                    return string.Empty;
                }

                return _ethPortItem.ConfigurationViewHeader;
            }
        }
        #endregion

        #region Public Class Members
        private bool _pendingChanges;
        /// <summary>
        /// Any changes to the device specific data has been set
        /// </summary>
        public bool PendingChanges
        {
            get { return _pendingChanges; }
            set
            {
                if (_pendingChanges == value) return;

                _pendingChanges = value;
                OnPropertyChanged(nameof(PendingChanges));
            }
        }
        #endregion

        #region Private Class Members
        #region EditEndedCommand
        private RelayCommand _editEndedCommand;

        /// <summary>
        /// Gets the EditEndedCommand.
        /// </summary>
        public RelayCommand EditEndedCommand
        {
            get
            {
                return _editEndedCommand
                    ?? (_editEndedCommand = new RelayCommand(
                    ExecuteEditEndedCommand));
            }
        }

        private void ExecuteEditEndedCommand()
        {
            // Ending an edit only clears the flag; nothing is sent or reverted here.
            PendingChanges = false;
        }
        #endregion

        private PAConfigModel.Models.EthPortItem _ethPortItem;
        #endregion

        #region Public Class Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ethPortItem"></param>
        public EthPortItemViewModel(EthPortItem ethPortItem)
        {
            _ethPortItem = ethPortItem;

            // Registration happens before the request below so that a reply delivered during Send
            // reaches this instance. The list is handed to the UI thread because it feeds a bound
            // collection view.
            Messenger.Default.Register<List<EthPort>>(this, "requestedEthPorts", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveIfaceList(action));
            });

            Messenger.Default.Send(_ethPortItem.XPath, "requestEthPorts");
        }

        protected override void Dispose(bool disposing)
        {
            // Stops list deliveries to a disposed instance; only the token registered in the
            // constructor is removed.
            Messenger.Default.Unregister<List<EthPort>>(this, "requestedEthPorts");
            base.Dispose(disposing);
        }
        #endregion

        #region Action Handlers
        /// <summary>
        /// Handles ethernet port selections that were 
        /// explicitly initiated by the user.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedEthPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change named "EthPort" is forwarded to the receiver at once; every other property
            // name marks the item as edited.
            if (e.PropertyName.Equals("EthPort"))
            {
                SendEthPortData();
            }
            else
            {
                PendingChanges = true;

                // Only a switch of FromProfile to true triggers the lookup; turning it off just
                // leaves PendingChanges set.
                if (e.PropertyName.Equals("FromProfile") && SelectedEthPort.FromProfile)
                {
                    // Takes the endpoint username of six or more digits from the item XPath, e.g.
                    // "...endpoint[username='123456']..." gives "123456"; without a match no
                    // request is made.
                    var inUsernameRegex = new Regex("endpoint\\[username='(\\d{6,})'\\]", RegexOptions.IgnoreCase);
                    Match usernameMatch = inUsernameRegex.Match(_ethPortItem.XPath);
                    if (usernameMatch.Success)
                    {                        
                        string embdProfile = GetProfilePath(usernameMatch);

                        //make a request for the monitored status associated to this interface
                        var request = new NotificationMessageAction<string>(
                            $"{embdProfile}[port_id='{SelectedEthPort.PortId}']/monitored",
                            RequestConfigDataCallBack);
                        // The answer returns through RequestConfigDataCallBack, which writes it
                        // into the selected port.
                        Messenger.Default.Send(request, "RequestConfigData");
                    }
                }
            }
        }

        /// <summary>
        /// Return the embedded profile path based on the type of endpoint
        /// </summary>
        /// <param name="usernameMatch">The endpoint username</param>
        /// <returns>the string for an xpath that points to the embedded ethernet profile for the selected ep</returns>
        private static string GetProfilePath(Match usernameMatch)
        {
            string profileXpath;

            string username = usernameMatch.Groups[1].Value;
            // A username whose third digit is 1 or 5, e.g. "125000", selects the
            // _defaultCallPanels profile; others, e.g. "123456", get the _gui profile. Either path
            // ends at the port list, and the caller appends the port_id filter.
            var test = new Regex("^\\d{2}[15]\\d+", RegexOptions.IgnoreCase);
            if (test.Match(username).Success)
            {
                profileXpath = "/config_endpoints/profile_set[creator='emt']/profile[ref='_defaultCallPanels']/config/os_ip/eth_switch/port";
            }
            else
            {
                profileXpath = "/config_endpoints/profile_set[creator='emt']/profile[ref='_gui']/config/os_ip/eth_switch/port";
            }

            return profileXpath;
        }

        private void RequestConfigDataCallBack(string result)
        {
            // An empty answer leaves Monitored unchanged; otherwise Boolean.Parse accepts only
            // "true" or "false" in any case, with surrounding whitespace, and throws
            // FormatException for anything else.
            if (result.Length == 0)
            {
                return;
            }

            SelectedEthPort.Monitored = Boolean.Parse(result);
        }

        private void SendEthPortData()
        {
            // The key is the item's XPath and the value is the selected port object itself.
            KeyValuePair<string, EthPort> message = new KeyValuePair<string, EthPort>(_ethPortItem.XPath, SelectedEthPort);
            Messenger.Default.Send(message, "SetEthPortData");
        }

        private void OnReceiveIfaceList(List<EthPort> list)
        {
            // Each reply replaces the whole source with a new collection and view.
            var ethPorts = new ObservableCollection<EthPort>(list);
            _ethPortSource = new QueryableCollectionView(ethPorts);
            OnPropertyChanged(EthPortSourcePropertyName);
            // Selecting through the setter subscribes to that port and clears PendingChanges.
            SelectedEthPort = (EthPort)_ethPortSource.SourceCollection.GetFirst();
        }
        #endregion
    }
}
