/*
 * Presents the PIN codes of one configuration entry. The list is requested by sending the entry's
 * XPath on a request token and received on the UI thread. Selecting a code clears PendingChanges
 * and moves the PropertyChanged handler onto that code. A change to its PinCode property sends the
 * whole item with the XPath at once, while any other property change only sets PendingChanges.
 * Adding a row gives the selected item the lowest free Kid from 1 to 20. Rows removed outside
 * insert mode each send a delete keyed by Kid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace PAConfig.ViewModel
{
    public class PinCodeItemViewModel : ViewModelBase
    {
        readonly PinCodeItem _pinCodeItem;
        /// <summary>
        /// Set by the add command and cleared when editing ends or data is sent; while it is set,
        /// removals are not reported.
        /// </summary>
        bool _pinCodeInsertMode;

        public PinCodeItemViewModel(PinCodeItem pinCodeItem)
        {
            _pinCodeItem = pinCodeItem;

            // Registration comes before the request so the reply on this token can be caught; the
            // list is applied on the UI thread because it replaces a bound collection.
            Messenger.Default.Register<List<PinCode>>(this, "requestedPinCodes", action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceivePinCodeList(action)));
            Messenger.Default.Send(_pinCodeItem.XPath, "requestPinCodes");
        }

        protected override void Dispose(bool disposing)
        {
            // Stops list replies from reaching this instance after disposal.
            Messenger.Default.Unregister<List<PinCode>>(this, "requestedPinCodes");
            // PinCodeSource is null until the list reply has arrived, so there may be no handler
            // to detach yet.
            if (PinCodeSource != null)
            {
                PinCodeSource.CollectionChanged -= PinCodeSource_CollectionChanged;
            }

            base.Dispose(disposing);
        }

        public const string PinCodeSourcePropertyName = "PinCodeSource";

        ObservableCollection<PinCode> _pinCodeSource;

        public ObservableCollection<PinCode> PinCodeSource
        {
            get
            {
                return _pinCodeSource;
            }

            set
            {
                if (_pinCodeSource == value)
                {
                    return;
                }

                _pinCodeSource = value;
                OnPropertyChanged(PinCodeSourcePropertyName);
            }
        }

        PinCode _selectedPinCode;

        public PinCode SelectedPinCode
        {
            get
            {
                return _selectedPinCode;
            }
            set
            {
                // The handler moves from the old item to the new one, so only the current
                // selection is watched.
                if (_selectedPinCode != null)
                {
                    _selectedPinCode.PropertyChanged -= _selectedPinCode_PropertyChanged;
                }

                _selectedPinCode = value;

                if (_selectedPinCode != null)
                {
                    _selectedPinCode.PropertyChanged += _selectedPinCode_PropertyChanged;
                }

                OnPropertyChanged(nameof(SelectedPinCode));
                // Any change of selection, including to null, clears PendingChanges.
                PendingChanges = false;
            }
        }

        [Browsable(false)]
        public string RootHeader => _pinCodeItem == null ? string.Empty : _pinCodeItem.ConfigurationViewHeader;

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

        RelayCommand _addedNewPinCodeCommand;

        public RelayCommand AddedNewPinCodeCommand
        {
            get
            {
                // Created on first access and cached for later calls.
                return _addedNewPinCodeCommand ?? (_addedNewPinCodeCommand = new RelayCommand(ExecuteAddedNewPinCodeCommand));
            }
        }

        void ExecuteAddedNewPinCodeCommand()
        {
            SiAuto.Main.LogMessage("Added New Pin Code");
            _pinCodeInsertMode = true;

            // Tries kids 1 through 20 in order. First throws InvalidOperationException when no
            // item has that Kid, and the first such kid is written to the selected item. With kids
            // 1, 2 and 4 present, 3 is chosen. If all twenty are taken, Kid is left as it was.
            foreach (var idx in Enumerable.Range(1, 20))
            {
                try
                {
                    PinCodeSource.First(x => x.Kid == (ushort)idx);
                }
                catch (InvalidOperationException)
                {
                    SelectedPinCode.Kid = (ushort)(idx);
                    return;
                }
            }
        }

        #endregion

        RelayCommand _editEndedPinCodeCommand;
        public RelayCommand EditEndedPinCodeCommand
        {
            get
            {
                return _editEndedPinCodeCommand ?? (_editEndedPinCodeCommand = new RelayCommand(ExecuteEditEndedPinCodeCommand));
            }
        }

        void ExecuteEditEndedPinCodeCommand()
        {
            _pinCodeInsertMode = false;
            // Nothing is sent here; PIN code values are sent as soon as their PinCode property
            // changes.
            PendingChanges = false;
        }

        void _selectedPinCode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A PinCode change is sent immediately instead of waiting for the edit to end.
            if (e.PropertyName.Equals("PinCode"))
            {
                SendPinCodeData();
            }
            else
            {
                PendingChanges = true;
            }
        }

        void OnReceivePinCodeList(List<PinCode> list)
        {
            // Each reply builds a new collection and attaches the removal handler to it.
            PinCodeSource = new ObservableCollection<PinCode>(list);
            PinCodeSource.CollectionChanged += PinCodeSource_CollectionChanged;

            // Selecting the first code moves the PropertyChanged handler onto it and clears
            // PendingChanges.
            SelectedPinCode = (PinCode)_pinCodeSource.GetFirst();
        }

        void PinCodeSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Added rows send nothing from here; their data goes out through SendPinCodeData
                // when PinCode changes.
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    DeletePinCode(e.OldItems);
                    break;
            }
        }

        void DeletePinCode(System.Collections.IEnumerable items)
        {
            // Removals while a row is being inserted send no delete message.
            if (_pinCodeInsertMode)
            {
                return;
            }

            foreach (PinCode hostname in items)
            {
                // Kid goes in unquoted, so a Kid of 3 gives the entry XPath followed by [kid=3].
                string xPath = $"{_pinCodeItem.XPath}[kid={hostname.Kid}]";
                Messenger.Default.Send(xPath, "deletePinCode");
            }
        }

        void SendPinCodeData()
        {
            if (_pinCodeInsertMode)
            {
                _pinCodeInsertMode = false;
            }

            // The selected item is sent with the entry XPath, with no comparison against an
            // earlier value.
            var data = new KeyValuePair<string, PinCode>(_pinCodeItem.XPath, SelectedPinCode);
            Messenger.Default.Send(data, "SetPinCodeData");
        }
    }
}
