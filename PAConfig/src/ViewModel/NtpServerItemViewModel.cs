/*
 * Presents the hostnames of one NTP server entry for editing, and passes edits on through
 * messenger tokens. The constructor asks for the list by sending the server's XPath. The reply,
 * run on the UI thread, fills NtpHostnameSource and selects its first entry. A change to the
 * selected item's Hostname sets PendingChanges. When editing ends, the hostname is sent with the
 * server XPath, but only if it differs from its old value. Rows removed from the collection
 * outside insert mode each send a delete message keyed by an XPath predicate on the hostname.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace PAConfig.ViewModel
{
    public class NtpServerItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the XPath used in list requests, deletes and updates, and the header text.
        /// </summary>
        readonly NtpServerItem ntpServer;
        /// <summary>
        /// Set by the add command and cleared when editing ends or data is sent; while it is set,
        /// removals from the collection send no delete messages.
        /// </summary>
        bool ntpHostnameInsertMode;

        public NtpServerItemViewModel(NtpServerItem ntpServer)
        {
            this.ntpServer = ntpServer;

            // Registration comes before the request below so the reply on this token can be
            // caught; the handler is queued on the UI thread because it replaces a bound
            // collection.
            Messenger.Default.Register<List<NtpHostname>>(this, "requestedNtpHostnames", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveNtpHostnamesList(action)));
            Messenger.Default.Send(ntpServer.XPath, "requestNtpHostnames");
        }

        protected override void Dispose(bool disposing)
        {
            // Stops list replies from reaching this instance after disposal.
            Messenger.Default.Unregister<List<NtpHostname>>(this, "requestedNtpHostnames");
            // NtpHostnameSource is null until the list reply has arrived, so there may be no
            // handler to detach yet.
            if (NtpHostnameSource != null)
            {
                NtpHostnameSource.CollectionChanged -= NtpHostnameSource_CollectionChanged;
            }
            base.Dispose(disposing);
        }

        public const string NtpHostnameSourcePropertyName = "NtpHostnameSource";

        ObservableCollection<NtpHostname> _ntpHostnameSource;

        public ObservableCollection<NtpHostname> NtpHostnameSource
        {
            get
            {
                return _ntpHostnameSource;
            }

            set
            {
                if (_ntpHostnameSource == value)
                {
                    return;
                }

                _ntpHostnameSource = value;
                OnPropertyChanged(NtpHostnameSourcePropertyName);
            }
        }

        public const string SelectedNtpHostnamePropertyName = "SelectedNtpHostname";

        NtpHostname _selectedNtpHostname;

        public NtpHostname SelectedNtpHostname
        {
            get
            {
                return _selectedNtpHostname;
            }
            set
            {
                // The handler moves from the old item to the new one, so only the current
                // selection can set PendingChanges.
                if (_selectedNtpHostname != null)
                {
                    _selectedNtpHostname.PropertyChanged -= _selectedNtpHostname_PropertyChanged;
                }

                _selectedNtpHostname = value;

                if (_selectedNtpHostname != null)
                {
                    _selectedNtpHostname.PropertyChanged += _selectedNtpHostname_PropertyChanged;
                }

                OnPropertyChanged(SelectedNtpHostnamePropertyName);
            }
        }

        [Browsable(false)]
        public string RootHeader => ntpServer == null ? string.Empty : ntpServer.ConfigurationViewHeader;

        bool _pendingChanges;

        [Browsable(false)]
        public bool PendingChanges
        {
            get => _pendingChanges;
            set
            {
                if (_pendingChanges == value)
                    return;

                System.Diagnostics.Debug.WriteLine($"Setting PendingChanges={value}");

                _pendingChanges = value;

                OnPropertyChanged(nameof(PendingChanges));
            }
        }

        #region Commands

        RelayCommand _addedNewNtpHostnameCommand;

        public RelayCommand AddedNewNtpHostnameCommand
        {
            get
            {
                // Created on first access and cached for later calls.
                return _addedNewNtpHostnameCommand ?? (_addedNewNtpHostnameCommand = new RelayCommand(ExecuteAddedNewNtpHostnameCommand));
            }
        }

        void ExecuteAddedNewNtpHostnameCommand()
        {
            SiAuto.Main.LogMessage("Added New NtpHostname");
            ntpHostnameInsertMode = true;
        }

        #endregion

        RelayCommand _editEndedNtpHostnameCommand;
        public RelayCommand EditEndedNtpHostnameCommand
        {
            get
            {
                return _editEndedNtpHostnameCommand ?? (_editEndedNtpHostnameCommand = new RelayCommand(ExecuteEditEndedNtpHostnameCommand));
            }
        }

        void ExecuteEditEndedNtpHostnameCommand()
        {
            ntpHostnameInsertMode = false;
            // Cleared before sending, so the flag drops even when the hostname is unchanged and
            // nothing is sent.
            PendingChanges = false;

            SendNtpHostnameData();
        }

        void OnReceiveNtpHostnamesList(List<NtpHostname> hostnames)
        {
            // Each reply builds a new collection and attaches the removal handler to it.
            NtpHostnameSource = new ObservableCollection<NtpHostname>(hostnames);
            NtpHostnameSource.CollectionChanged += NtpHostnameSource_CollectionChanged;

            // Selecting the first hostname moves the PropertyChanged handler onto it.
            SelectedNtpHostname = (NtpHostname)_ntpHostnameSource.GetFirst();
        }

        void NtpHostnameSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Added rows send nothing from here; the selected hostname is sent when editing
                // ends.
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    DeleteNtpHostname(e.OldItems);
                    break;
            }
        }

        void DeleteNtpHostname(System.Collections.IEnumerable items)
        {
            // Removals while a row is being inserted send no delete message.
            if (ntpHostnameInsertMode)
            {
                return;
            }

            foreach (NtpHostname hostname in items)
            {
                // For example, an XPath of /cfg/ntp and a hostname of pool give
                // /cfg/ntp[hostname='pool']; the hostname is inserted as it stands.
                string xPath = $"{ntpServer.XPath}[hostname='{hostname.Hostname}']";
                Messenger.Default.Send(xPath, "deleteNtpHostname");
            }
        }

        void _selectedNtpHostname_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Hostname changes count; other property changes leave PendingChanges as it is.
            if (e.PropertyName.Equals("Hostname"))
            {
                PendingChanges = true;
            }
        }

        void SendNtpHostnameData()
        {
            if (ntpHostnameInsertMode)
            {
                ntpHostnameInsertMode = false;
            }

            // Compares against GetOldHostname, so editing a hostname and then typing back the
            // earlier value sends nothing; the message pairs the server XPath with the item
            // itself.
            if (!SelectedNtpHostname.Hostname.Equals(SelectedNtpHostname.GetOldHostname()))
            {
                var data = new KeyValuePair<string, NtpHostname>(ntpServer.XPath, SelectedNtpHostname);
                Messenger.Default.Send(data, "SetNtpHostnameData");
            }
        }
    }
}
