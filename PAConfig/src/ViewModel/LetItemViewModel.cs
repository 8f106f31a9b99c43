/*
 * Shows the LET entries of one configuration item as a grid of fixed size. Like the interface
 * editor, it registers for the "requestedLets" reply and then sends its XPath under "requestLets".
 * The reply is padded with a default entry for every Kid from 1 to Constants.MaxNumberOfLets that
 * the list lacks, sorted by Kid, and the first entry is selected. Edits to the selected entry set
 * PendingChanges or, on a "Let" notice, send the entry under "SetLetData"; removals from the
 * collection send one "deleteLet" XPath per item unless insert mode is on, which
 * AddedNewLetCommand sets and an edit end or a send clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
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
    public class LetItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of the XPath and root header; set once in the constructor.
        /// </summary>
        private readonly LetItem _letItem;

        #region LetInsertMode

        /// <summary>
        /// True from AddedNewLetCommand until EditEndedLetCommand or the next SendLetData; while
        /// true, removals are not forwarded as deletes.
        /// </summary>
        private bool _letInsertMode;
        #endregion

        #region LetSource

        /// <summary>
        /// Name of LetSource property for MVVM.
        /// </summary>
        public const string LetSourcePropertyName = "LetSource";

        /// <summary>
        /// Null until the first list reply; each reply assigns a new collection through the setter.
        /// </summary>
        private ObservableCollection<Let> _letSource;

        /// <summary>
        /// The source of the Let to be displayed in the grid.
        /// </summary>
        public ObservableCollection<Let> LetSource
        {
            get { return _letSource; }
            set
            {
                if (_letSource == value)
                {
                    return;
                }
                _letSource = value;
                OnPropertyChanged(LetSourcePropertyName);
            }
        }
        #endregion
        #region SelectedLet

        /// <summary>
        /// Name of SelectedLet property for MVVM.
        /// </summary>
        public const string SelectedLetPropertyName = "SelectedLet";

        private Let _selectedLet;

        /// <summary>
        /// Holds the selected Let item in the list.
        /// </summary>
        public Let SelectedLet
        {
            get { return _selectedLet; }
            set
            {
                if (_selectedLet != null)
                {
                    // Unhooks the old entry so only the current selection sends data or marks
                    // edits.
                    _selectedLet.PropertyChanged -= _selectedLet_PropertyChanged;
                }
                _selectedLet = value;
                if (_selectedLet != null)
                {
                    _selectedLet.PropertyChanged += _selectedLet_PropertyChanged;
                }
                OnPropertyChanged(SelectedLetPropertyName);
            }
        }
        #endregion

        /// <summary>
        /// ViewModelconstructor for LetItemViewModel.
        /// </summary>
        /// <param name="letItem"></param>
        public LetItemViewModel(LetItem letItem)
        {
            _letItem = letItem;
            // Registered before the request is sent; the callback is marshalled onto the UI thread
            // because it replaces the bound collection.
            Messenger.Default.Register<List<Let>>(this, "requestedLets",
                action => DispatcherHelper.
                    CheckBeginInvokeOnUI(() =>
                    {
                        OnReceiveLetList(action);
                    }));

            Messenger.Default.Send(_letItem.XPath, "requestLets");
        }

        protected override void Dispose(bool disposing)
        {
            Messenger.Default.Unregister<List<Let>>(this, "requestedLets");
            // LetSource is null until the list reply has arrived, so there may be no handler to
            // detach yet.
            if (LetSource != null)
            {
                LetSource.CollectionChanged -= LetSource_CollectionChanged;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The label of the configuration element in the tree.
        /// </summary>
        [Browsable(false)]
        public string RootHeader => _letItem.RootHeader;

        #region PendingChanges

        /// <summary>
        /// Unsaved change tracker for view editorial changes
        /// </summary>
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
        #region Command handling

        #region AddedNewLet

        private RelayCommand _addedNewLetCommand;

        /// <summary>
        /// Gets the AddedNew which determines the LetId.
        /// </summary>
        public RelayCommand AddedNewLetCommand
        {
            get { return _addedNewLetCommand ?? (_addedNewLetCommand = new RelayCommand(ExecuteAddedNewLetCommand)); }
        }

        void ExecuteAddedNewLetCommand()
        {
            SiAuto.Main.LogMessage("Added New Let");
            _letInsertMode = true;

            // Finds the lowest Kid from 1 upward that no entry uses: First throws
            // InvalidOperationException when nothing matches, and that free id goes to
            // SelectedLet, e.g. Kids 1, 2 and 4 give 3. When all ids are used, nothing is
            // assigned.
            foreach (var idx in Enumerable.Range(1, Constants.MaxNumberOfLets))
            {
                try
                {
                    LetSource.First(x => x.Kid == idx);
                }
                catch (InvalidOperationException)
                {
                    SelectedLet.Kid = (ushort)idx;
                    return;
                }
            }
        }
        #endregion
        #region EditEndedLet

        private RelayCommand _editEndedLetCommand;

        /// <summary>
        /// Gets the EditEndedLet which calls a method whenever editing ends.
        /// </summary>
        public RelayCommand EditEndedLetCommand
        {
            get { return _editEndedLetCommand ?? (_editEndedLetCommand = new RelayCommand(ExecuteEditEndedLetCommand)); }
        }

        void ExecuteEditEndedLetCommand()
        {
            // Ending an edit leaves insert mode and drops the pending flag; nothing is sent here.
            _letInsertMode = false;
            PendingChanges = false;
        }
        #endregion
        #endregion

        private void OnReceiveLetList(List<Let> list)
        {
            // Takes a one-digit channel from the XPath, e.g. "line[kid='ch2']" gives ", Channel
            // 2"; two digits or no match give an empty suffix.
            var match = Regex.Match(_letItem.XPath, @"line\[kid='ch(\d)'\]");

            string channel = match.Success ? ", Channel " + match.Groups[1].Value : string.Empty;

            for (int i = 1; i <= Constants.MaxNumberOfLets; i++)
            {
                var defaultLet = GetDefaultLet(i, channel);

                // Adds only defaults that Contains reports as missing, so Let's equality decides
                // which entries count as present.
                if (!list.Contains(defaultLet))
                {
                    list.Add(defaultLet);
                }
            }

            // Sorted by Kid so the padded defaults sit among the received entries; the removal
            // handler is attached to the new collection.
            LetSource = new ObservableCollection<Let>(list.OrderBy(x => x.Kid));
            _letSource.CollectionChanged += LetSource_CollectionChanged;

            SelectedLet = _letSource.GetFirst() as Let;
        }

        private static Let GetDefaultLet(int i, string channel)
        {
            // A default entry is disabled with FailedCounter 5, e.g. "LET 3, Channel 2" for Kid 3
            // on channel 2.
            return new Let
            {
                Kid = (ushort)i,
                FailedCounter = 5,
                Enabled = false,
                Description = string.Format("LET {0}{1}", i, channel)
            };
        }
        private void LetSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removals are handled; adds, replaces and moves are ignored.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    DeleteLet(e.OldItems);
                    break;
            }
        }
        private void DeleteLet(System.Collections.IEnumerable items)
        {
            // Insert mode must be cleared before removals reach the model again.
            if (_letInsertMode)
            {
                // don't process deletions on item insert (message coming from accept edit
                // would just delete the item just inserted)
                return;
            }

            foreach (var item in items)
            {
                // E.g. XPath "/a/let" and Kid 4 give "/a/let[kid=4]"; one message is sent per
                // removed item.
                var xpath = string.Format("{0}[kid={1}]", _letItem.XPath, ((Let)item).Kid);
                Messenger.Default.Send(xpath, "deleteLet");
            }
        }
        private void _selectedLet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A "Let" notice acts as a commit and sends the entry; every other property name
            // counts as an unsaved edit.
            if (e.PropertyName.Equals("Let"))
            {
                SendLetData();
            }
            else
            {
                PendingChanges = true;
            }
        }
        private void SendLetData()
        {
            // A send ends insert mode, so later removals are forwarded again.
            if (_letInsertMode)
            {
                _letInsertMode = false;
            }

            // Sends the selected entry object itself, keyed by this item's XPath.
            var interfaceData = new KeyValuePair<string, Let>(_letItem.XPath, SelectedLet);
            Messenger.Default.Send(interfaceData, "SetLetData");
        }
    }
}
