/*
 * Edits the MIB-2 system name, location and contact of one item, with a "custom" flag per field
 * choosing between the item's own value and a default. The default name is the item's RootHeader;
 * the location and contact defaults come from a global settings reply requested in the constructor
 * and received under "globalMib2". Turning a flag off writes the default name, or an empty
 * location or contact, into the item. Change notices from the item are forwarded to the view and
 * mark pending changes, except a "Mib2Item" notice, which fills an empty name with the default and
 * sends the item under "SetMib2ItemData".
 */
using System.Collections.Generic;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PAConfigData.Interfaces;
using PACommon;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;
using Telerik.Windows.Data;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Gurock.SmartInspect;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// This class contains properties and commands that the view can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class Mib2ItemViewModel : ViewModelBase
    {
        private readonly Mib2Item _mib2Item;
        /// <summary>
        /// A mutable struct held in a field, so its members are assigned in place; sysName is set
        /// once in the constructor and the other two come from the global reply.
        /// </summary>
        private DefaultValues _defaultValues = new DefaultValues();

        private bool _customSysName;
        /// <summary>
        /// Shown to the view as the default name; starts equal to the stored default but can be
        /// reassigned through DefaultSysName.
        /// </summary>
        private string _defaultSysName;

        private bool _customSysLocation;
        /// <summary>
        /// Global location from the reply; null until that reply arrives.
        /// </summary>
        private string _globalSysLocation;

        private bool _customSysContact;
        private string _globalSysContact;

        /// <summary>
        /// ViewModelconstructor for Mib2ItemViewModel.
        /// </summary>
        /// <param name="mib2Item"></param>
        public Mib2ItemViewModel(Mib2Item mib2Item)
        {
            // The reply handler only touches defaults and the Global properties, so it does not
            // depend on _mib2Item, which is assigned after the request is sent.
            Messenger.Default.Register<List<KeyValuePair<string, string>>>(
                this, "globalMib2", action => DispatcherHelper.CheckBeginInvokeOnUI(
                    () => { OnReceiveGlobalMib2Data(action); }));

            Messenger.Default.Send(ViewModelMessage.GetGlobalMib2Setting);
            _mib2Item = mib2Item;
            _defaultValues.sysName = _mib2Item.RootHeader;

            _defaultSysName = _mib2Item.RootHeader;

            // Initial flags: the name is custom when it differs from RootHeader, location and
            // contact when they are non-empty, e.g. an empty SysContact leaves CustomSysContact
            // false.
            if (!_mib2Item.SysName.Equals(_defaultValues.sysName))
            {
                _customSysName = true;
            }

            if (!string.IsNullOrEmpty(_mib2Item.SysLocation))
            {
                _customSysLocation = true;
            }

            if (!string.IsNullOrEmpty(_mib2Item.SysContact))
            {
                _customSysContact = true;
            }

            // Subscribed last, so the setup above raises no pending changes.
            _mib2Item.PropertyChanged += HandleMibPropertyChanged;
        }

        protected override void Dispose(bool disposing)
        {
            Messenger.Default.Unregister<List<KeyValuePair<string, string>>>(this, "globalMib2");
            _mib2Item.PropertyChanged -= HandleMibPropertyChanged;
            // Besides detaching, disposal also cleans up the item itself.
            _mib2Item.Cleanup();
            base.Dispose(disposing);
        }


        public Mib2Item MibItem => _mib2Item;

        #region Custom Sysname property

        /// <summary>
        /// Holds true if not default value
        /// </summary>
        public bool CustomSysName
        {
            get { return _customSysName; }
            set
            {
                // Returning on an equal value lets SetCustomFlags assign every flag without
                // marking pending changes unless a flag really changes.
                if (value.Equals(_customSysName))
                {
                    return;
                }

                _customSysName = value;
                if (!_customSysName)
                {
                    // Switching to default writes RootHeader back as the name.
                    _mib2Item.SysName = _defaultValues.sysName;
                }
                PendingChanges = true;
                OnPropertyChanged("CustomSysName");
            }
        }

        /// <summary>
        /// Systemname default value based on device type
        /// </summary>
        [Browsable(false)]
        public string DefaultSysName
        {
            get { return _defaultSysName; }
            set
            {
                _defaultSysName = value;
                OnPropertyChanged("DefaultSysName");
            }
        }


        #endregion

        #region Custom sysLocation property

        /// <summary>
        /// Holds true if custom value
        /// </summary>
        public bool CustomSysLocation
        {
            get { return _customSysLocation; }
            set
            {
                if (value.Equals(_customSysLocation))
                {
                    return;
                }

                _customSysLocation = value;
                if (!_customSysLocation)
                {
                    // An empty string is the non-custom location, matching the empty test in the
                    // constructor and in SetCustomFlags.
                    _mib2Item.SysLocation = string.Empty;
                }
                PendingChanges = true;
                OnPropertyChanged("CustomSysLocation");
            }
        }

        /// <summary>
        /// Default value for sysLocation, based on global devicegroup assignment
        /// </summary>
        [Browsable(false)]
        public string GlobalSysLocation
        {
            get { return _globalSysLocation; }
            set
            {
                _globalSysLocation = value;
                OnPropertyChanged("GlobalSysLocation");
            }
        }

        #endregion

        #region Custom sysContact property

        /// <summary>
        /// Holds true if custom value
        /// </summary>
        public bool CustomSysContact
        {
            get { return _customSysContact; }
            set
            {
                if (value.Equals(_customSysContact))
                {
                    return;
                }

                _customSysContact = value;

                if (!_customSysContact)
                {
                    _mib2Item.SysContact = string.Empty;
                }
                PendingChanges = true;

                OnPropertyChanged("CustomSysContact");
            }
        }

        /// <summary>
        /// Default value for sysContact, based on global devicegroup assignment
        /// </summary>
        [Browsable(false)]
        public string GlobalSysContact
        {
            get { return _globalSysContact; }
            set
            {
                _globalSysContact = value;
                OnPropertyChanged("GlobalSysContact");
            }
        }

        #endregion


        #region PendingChanges
        [Browsable(false)]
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
        private bool _pendingChanges;
        #endregion

        /// <summary>
        /// Empty when the item is null or has no header.
        /// </summary>
        [Browsable(false)]
        public string RootHeader => _mib2Item?.ConfigurationViewHeader ?? string.Empty;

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

        private void ExecuteEditEndedCommand()
        {
            // Flag setters set PendingChanges to true on change, so the flags are recomputed first
            // and the flag cleared last, leaving it false.
            SetCustomFlags();
            PendingChanges = false;
        }

        private void SetCustomFlags()
        {
            CustomSysName = !_mib2Item.SysName.Equals(_defaultValues.sysName);
            CustomSysLocation = !string.IsNullOrEmpty(_mib2Item.SysLocation);
            CustomSysContact = !string.IsNullOrEmpty(_mib2Item.SysContact);
        }

        #endregion
        #endregion

        private void HandleMibPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Mib2Item"))
            {
                // Unhooked while filling in the default name so any notice from that write does
                // not re-enter this handler and mark an edit; hooked again at the end.
                _mib2Item.PropertyChanged -= HandleMibPropertyChanged;
                if (string.IsNullOrEmpty(_mib2Item.SysName))
                {
                    _mib2Item.SysName = _defaultValues.sysName;
                }

                SiAuto.Main.LogObject(Level.Debug, "Mib2Item", _mib2Item);

                SendMib2Data();

                // Cleared after the send, since the sent item now matches what the view shows.
                PendingChanges = false;
                _mib2Item.PropertyChanged += HandleMibPropertyChanged;
            }
            else
            {
                // Forwards the item's property name unchanged so bindings through this view model
                // refresh.
                OnPropertyChanged(e.PropertyName);
                PendingChanges = true;
            }
        }

        private void SendMib2Data()
        {
            // Sends the item object itself, not a copy.
            Messenger.Default.Send(MibItem, "SetMib2ItemData");
        }

        private void OnReceiveGlobalMib2Data(List<KeyValuePair<string, string>> action)
        {
            foreach (var item in action)
            {
                // Keys other than these two are ignored, and a repeated key overwrites the earlier
                // value.
                switch (item.Key)
                {
                    case "sysLocation":
                        _defaultValues.sysLocation = item.Value;
                        GlobalSysLocation = item.Value;
                        break;
                    case "sysContact":
                        _defaultValues.sysContact = item.Value;
                        GlobalSysContact = item.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Default values for the three fields: the name from RootHeader, location and contact from
        /// the global reply.
        /// </summary>
        private struct DefaultValues
        {
            internal string sysName;
            internal string sysLocation;
            internal string sysContact;
        };
    }
}
