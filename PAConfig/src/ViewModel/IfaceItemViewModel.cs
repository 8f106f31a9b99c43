/*
 * Loads the network interface entries of one configuration item over the messenger and lets the
 * view edit them one entry at a time. The constructor registers for the "requestedIfaces" reply
 * before it sends the item's XPath under "requestIfaces", so a reply that is sent at once is still
 * received. OnReceiveIfaceList sets each entry's description, wraps the list in a
 * QueryableCollectionView and selects the first entry. Edits to the selected entry either mark
 * pending changes or, on an "Iface" notice, are sent back under "SetIfaceData" and, for eth1 on
 * two known paths, also reported under "SetPscIp".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PAConfigData.Enums;
using PAConfigData.Interfaces;
using PAConfigModel.Models;
using Gurock.SmartInspect;
using PACommon;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;
using Telerik.Windows.Data;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// ViewModelclass for Dmax interfaces editing
    /// </summary>
    public class IfaceItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of the XPath, parent header and root node used for requests and description
        /// rules; set once in the constructor.
        /// </summary>
        private readonly IfaceItem _ifaceItem;
        /// <summary>
        /// Snapshot of the selected entry, taken on selection and after each send; its IpAddress is
        /// the "previous" address in the "SetPscIp" message.
        /// </summary>
        private Iface _unmodifiedIface;

        #region IfaceSource

        /// <summary>
        /// Name of IfaceSource property for MVVM.
        /// </summary>
        public const string IfaceSourcePropertyName = "IfaceSource";

        /// <summary>
        /// Stays null until the first list reply arrives, and each later reply replaces it.
        /// </summary>
        private ICollectionView _ifaceSource;
        #endregion

        #region SelectedIface

        private Iface _selectedIface;

        #endregion

        private bool _pendingChanges;

        /// <summary>
        /// ViewModelconstructor for IfaceItemViewModel.
        /// </summary>
        /// <param name="ifaceItem"></param>
        public IfaceItemViewModel(IfaceItem ifaceItem)
        {
            _ifaceItem = ifaceItem;
            // The callback is marshalled onto the UI thread because it replaces a bound collection
            // and the reply may come from another thread.
            Messenger.Default.Register<List<Iface>>(this, "requestedIfaces",
                action => DispatcherHelper.
                    CheckBeginInvokeOnUI(() =>
                    {
                        OnReceiveIfaceList(action);
                    }));

            Messenger.Default.Send(_ifaceItem.XPath, "requestIfaces");
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches from the entry so its later change notices no longer reach a disposed view
            // model.
            if (_selectedIface != null)
            {
                _selectedIface.PropertyChanged -= SelectedIfacePropertyChanged;
                _selectedIface = null;
            }
            Messenger.Default.Unregister<List<Iface>>(this, "requestedIfaces");
            base.Dispose(disposing);
        }

        /// <summary>
        /// List with Iface (Ethernet) entries for editing.
        /// </summary>
        public ICollectionView IfaceSource => _ifaceSource;

        /// <summary>
        /// Selected Iface (Ethernet) entry from list.
        /// </summary>
        public Iface SelectedIface
        {
            get
            {
                return _selectedIface;
            }
            set
            {
                // Unhooks the old entry so only the current selection drives PendingChanges and
                // sending.
                if (_selectedIface != null)
                {
                    _selectedIface.PropertyChanged -= SelectedIfacePropertyChanged;
                }

                _selectedIface = value;

                if (_selectedIface != null)
                {
                    // The clone is taken before subscribing and is the baseline for the address
                    // reported as previous.
                    _unmodifiedIface = (Iface)_selectedIface.Clone();
                    _selectedIface.PropertyChanged += SelectedIfacePropertyChanged;
                }

                OnPropertyChanged("SelectedIface");

                // Any new selection clears the flag, even if the old entry had edits that were
                // never sent.
                PendingChanges = false;
            }
        }

        /// <summary>
        /// The label of the configuration element in the tree.
        /// </summary>
        public string RootHeader => _ifaceItem == null ? string.Empty : _ifaceItem.ConfigurationViewHeader;
        /// <summary>
        /// Unsaved change tracker for view editorial changes
        /// </summary>
        public bool PendingChanges
        {
            get { return _pendingChanges; }
            set
            {
                if (_pendingChanges == value)
                {
                    return;
                }
                _pendingChanges = value;
                OnPropertyChanged("PendingChanges");
            }
        }

        #region Command handling

        #region EditEnded

        private RelayCommand _editEndedCommand;

        /// <summary>
        /// Gets the EditEnded which calls a method to close editing.
        /// </summary>
        public RelayCommand EditEndedCommand
        {
            get { return _editEndedCommand ?? (_editEndedCommand = new RelayCommand(ExecuteEditEndedCommand)); }
        }

        void ExecuteEditEndedCommand()
        {
            // Ending an edit only clears the flag; nothing is sent from here.
            PendingChanges = false;
        }
        #endregion
        #endregion

        private void SelectedIfacePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An "Iface" notice acts as a commit and sends the entry; every other property name
            // counts as an unsaved edit.
            if (e.PropertyName.Equals("Iface"))
            {
                SendIfaceData();
            }
            else
            {
                PendingChanges = true;
            }
        }

        private void SendIfaceData()
        {
            var interfaceData = new KeyValuePair<string, Iface>(_ifaceItem.XPath, (Iface) SelectedIface.Clone());
            Messenger.Default.Send(interfaceData, "SetIfaceData");

            string previousIpAddress = _unmodifiedIface.IpAddress.Split('/')[0];
            string currentIpAddress = SelectedIface.IpAddress.Split('/')[0];
            
            if (_ifaceItem.XPath.Equals("/config/os_ip/interfaces/iface"))
            {
                if (SelectedIface.IfaceName.Equals("eth1"))
                {
                    var pscData = new KeyValuePair<string, string>("A",$"{previousIpAddress};{SelectedIface.IpAddress}");
                    Messenger.Default.Send(pscData, "SetPscIp");
                }
            }
            else if(_ifaceItem.XPath.Equals("/config_endpoints/endpoints/endpoint[username='__config#B']/config/os_ip/interfaces/iface"))
            {
                if (SelectedIface.IfaceName.Equals("eth1"))
                {
                    var pscData = new KeyValuePair<string, string>("B", $"{previousIpAddress};{SelectedIface.IpAddress}");
                    Messenger.Default.Send(pscData, "SetPscIp");
                }
            }

            // Re-baselines so the next send reports this address as the previous one.
            _unmodifiedIface = (Iface)SelectedIface.Clone();
        }

        private void OnReceiveIfaceList(List<Iface> list)
        {
            foreach (var iface in list)
            {
                // Under a "Domain Address" parent only eth0 and eth1 get labels and other names
                // keep their description; on an ESC1 device only eth0 is relabelled; otherwise the
                // description is the name.
                if (_ifaceItem.Parent.Header.StartsWith("Domain Address"))
                {
                    if (iface.IfaceName.Equals("eth0"))
                    {
                        iface.IfaceDescription = "Service port";
                    }
                    if (iface.IfaceName.Equals("eth1"))
                    {
                        iface.IfaceDescription = "Network port";
                    }
                }
                else if (_ifaceItem.RootNodeItem != null &&(_ifaceItem.RootNodeItem.DeviceType != null && _ifaceItem.RootNodeItem.DeviceType.Equals("ESC1") ))
                {
                    if (iface.IfaceName.Equals("eth0"))
                    {
                        iface.IfaceDescription = "SSC port";
                    }
                }
                else
                {
                    iface.IfaceDescription = iface.IfaceName;
                }
            }

            var ifaces = new ObservableCollection<Iface>(list);
            _ifaceSource = new QueryableCollectionView(ifaces);
            OnPropertyChanged(IfaceSourcePropertyName);
            // Going through the setter snapshots the first entry, subscribes to it and resets
            // PendingChanges.
            SelectedIface = _ifaceSource.SourceCollection.GetFirst() as Iface;
        }
    }
}
