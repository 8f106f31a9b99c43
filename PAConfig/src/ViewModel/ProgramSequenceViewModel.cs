/*
 * Lists program sequences and edits the selected one, and talks to the rest of the program only
 * through the default messenger. On construction it registers for the sequence list, the audio
 * source list and the next sequence number, handles each on the UI thread, and requests the first
 * two. The selected sequence is held in an edit transaction: selecting it begins an edit, Cancel
 * or a new selection cancels it, and Finish ends it. When the sequence raises a "ProgramSequence"
 * notification, a clone is sent out. Removing a stored sequence from the list sends its
 * SequenceUserName for deletion, while a newly added, unsent sequence is tracked by insertMode.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Gurock.SmartInspect;
using PAConfig.Properties;
using PAConfigData.Enums;
using PAConfigModel.Models;
using PACommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace PAConfig.ViewModel
{
    public class ProgramSequenceViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        /// <summary>
        /// Set while the selected sequence has just been added and not yet sent. While it is set,
        /// Cancel removes that sequence from the list, and DeleteSequenceDirno sends no delete
        /// message for any removal.
        /// </summary>
        private bool insertMode;
        /// <summary>
        /// Set on every audio source list after the first and never cleared. Pruning of the
        /// selected sequence therefore starts with the second list received.
        /// </summary>
        private bool sourceUpdated;

        public ProgramSequenceViewModel()
        {
            Messenger.Default.Register<List<ProgramSequence>>(this, "programSequencesList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                    {
                        OnReceiveProgramSequencesList(action);
                    });
            });

            // Registering before sending the request lets a reply sent back during this Send call
            // reach the handler.
            Messenger.Default.Send(ViewModelMessage.GetProgramSequences);

            Messenger.Default.Register<List<AudioSource>>(this, "audioSourceList", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                    {
                        OnReceiveAudioSourcesList(action);
                    });
            });

            Messenger.Default.Send(ViewModelMessage.GetAudioSourceList);

            Messenger.Default.Register<string>(this, "next_sequence", action =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                    {
                        OnReceiveNextProgramSequence(action);
                    });
            });
        }

        /// <summary>
        /// Detaches the messenger registrations and every handler that the selection setter and the
        /// list handler attach, so none of them keeps calling into this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Messenger.Default.Unregister<List<ProgramSequence>>(this, "programSequencesList");
            Messenger.Default.Unregister<List<AudioSource>>(this, "audioSourceList");
            Messenger.Default.Unregister<string>(this, "next_sequence");
            if (ProgramSequenceSource != null)
            {
                ProgramSequenceSource.CollectionChanged -= ProgramSequenceSource_CollectionChanged;
            }

            if (SelectedProgramSequence != null)
            {
                _selectedProgramSequence.PropertyChanged -= SelectedProgramSequence_PropertyChanged;
                _selectedProgramSequence.AudioPrograms.CollectionChanged -= _selectedProgramSequence.AudioPrograms_CollectionChanged;
            }

            base.Dispose(disposing);
        }

        public ObservableCollection<ProgramSequence> ProgramSequenceSource
        {
            get { return _programSequenceSource; }
            set
            {
                if (_programSequenceSource == value)
                {
                    return;
                }
                _programSequenceSource = value;
                OnPropertyChanged("ProgramSequenceSource");
            }
        }
        private ObservableCollection<ProgramSequence> _programSequenceSource;

        public CollectionViewSource ProgramSequenceListView { get; set; }

        public ProgramSequence SelectedProgramSequence
        {
            get { return _selectedProgramSequence; }
            set
            {
                if (_selectedProgramSequence == value)
                {
                    return;
                }

                // Leaving a sequence discards its uncommitted edits and clears insertMode. An
                // added but unfinished sequence therefore stays in the list once another one is
                // selected, because only Cancel removes it.
                if (_selectedProgramSequence != null)
                {
                    _selectedProgramSequence.CancelEdit();
                    insertMode = false;
                    _selectedProgramSequence.PropertyChanged -= SelectedProgramSequence_PropertyChanged;
                    _selectedProgramSequence.AudioPrograms.CollectionChanged -= _selectedProgramSequence.AudioPrograms_CollectionChanged;
                }

                _selectedProgramSequence = value;

                if (_selectedProgramSequence != null)
                {
                    // The sequence's own AudioPrograms handler and this view model's property
                    // handler are attached only while the sequence is selected.
                    _selectedProgramSequence.AudioPrograms.CollectionChanged += _selectedProgramSequence.AudioPrograms_CollectionChanged;
                    _selectedProgramSequence.PropertyChanged += SelectedProgramSequence_PropertyChanged;
                }

                OnPropertyChanged("SelectedProgramSequence");
                // Editing begins after the notification. The dirty flag is cleared so that a fresh
                // selection has nothing to finish or cancel.
                _selectedProgramSequence?.BeginEdit();
                PendingChanges = false;
            }
        }
        private ProgramSequence _selectedProgramSequence;


        public CollectionViewSource AudioSources { get; set; }

        public bool PendingChanges
        {
            get => pendingChanges;
            set
            {
                if (pendingChanges == value)
                {
                    return;
                }
                pendingChanges = value;
                OnPropertyChanged("PendingChanges");
            }
        }
        private bool pendingChanges;

        #region FinishCommand
        private RelayCommand _finishCommand;

        public RelayCommand FinishCommand
        {
            get
            {
                return _finishCommand
                    ?? (_finishCommand = new RelayCommand(ExecuteFinishCommand,
                    CanExecuteFinishCommand));
            }
        }

        private void ExecuteFinishCommand()
        {
            // Only the edit is ended here. Sending the data and clearing the dirty flag happen in
            // SelectedProgramSequence_PropertyChanged, when the sequence raises a
            // "ProgramSequence" notification.
            SelectedProgramSequence.EndEdit();
        }

        private bool CanExecuteFinishCommand()
        {
            // Finish needs unsent edits, a non-empty display name and at least one audio program.
            // A sequence must be selected for this check.
            return (PendingChanges && SelectedProgramSequence.DisplayName.Length > 0 && SelectedProgramSequence.AudioPrograms.Count > 0);
        }
        #endregion

        #region CancelCommand
        private RelayCommand _cancelCommand;

        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand,
                    CanExecuteCancelCommand));
            }
        }

        private void ExecuteCancelCommand()
        {
            SelectedProgramSequence.CancelEdit();
            // Remove fires ProgramSequenceSource_CollectionChanged. Because insertMode is still
            // true at that point, no delete is sent for the added sequence, so clearing insertMode
            // must stay after the removal.
            if (insertMode)
            {
                ProgramSequenceSource.Remove(SelectedProgramSequence);
            }

            PendingChanges = false;
            insertMode = false;

            // Starts a new edit so the next change can be cancelled again. The null check covers
            // an empty selection.
            SelectedProgramSequence?.BeginEdit();
        }

        private bool CanExecuteCancelCommand()
        {
            return PendingChanges;
        }
        #endregion

        #region AddCommand
        private RelayCommand _addCommand;

        public RelayCommand AddCommand
        {
            get
            {
                return _addCommand
                    ?? (_addCommand = new RelayCommand(ExecuteAddCommand));
            }
        }

        private void ExecuteAddCommand()
        {
            // create a new instanbce
            ProgramSequenceSource.Add(new ProgramSequence { DisplayName = "", SequenceNumber = 0, AudioPrograms = new ObservableCollection<AudioSource>() });
            // Selecting the new item runs the setter, which clears insertMode, so insertMode is
            // set only afterwards. The next sequence number is requested right after this; the
            // reply arrives on "next_sequence" and gives the new item its name and number.
            SelectedProgramSequence = ProgramSequenceSource[ProgramSequenceSource.Count - 1];
            insertMode = true;

            // Get DIRNO
            Messenger.Default.Send("sequence", "getNextDirno");
        }
        #endregion

        #region DeleteCommand
        private RelayCommand _deleteCommand;

        public RelayCommand DeleteCommand
        {
            get
            {
                return _deleteCommand
                    ?? (_deleteCommand = new RelayCommand(ExecuteDeleteCommand));
            }
        }

        private void ExecuteDeleteCommand()
        {
            // The removal happens only in the dialog callback, after the user confirms.
            RadWindow.Confirm(Strings.DirectoryEditor_DeleteCurrentItem, OnDeleteConfirmClosed);
        }

        private void OnDeleteConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // A dialog closed with no result counts as a refusal, since DialogResult is
            // a nullable bool.
            if (e.DialogResult == true)
            {
                // This removal fires ProgramSequenceSource_CollectionChanged, which sends the
                // delete message unless insertMode is set.
                ProgramSequenceSource.Remove(SelectedProgramSequence);
            }
        }
        #endregion

        private void SetAudioSourceFilter()
        {
            AudioSources.View.Filter = programFilter;
        }

        private static bool programFilter(object obj)
        {
            // Only program-type sources pass the filter, so the grouped list offers just those.
            return (obj as AudioSource).Source == PaSource.source_program;
        }

        private void SelectedProgramSequence_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A "ProgramSequence" notification is the commit signal: a clone is sent and a new
            // edit begins. Any other property marks the editor dirty and is raised again under the
            // same name on this view model.
            if (e.PropertyName.Equals("ProgramSequence"))
            {
                SendProgramSequenceData();
                SelectedProgramSequence?.BeginEdit();
            }
            else
            {
                PendingChanges = true;
                OnPropertyChanged(e.PropertyName);
            }
        }

        private void SendProgramSequenceData()
        {
            // Receivers get a clone rather than the instance still under edit. Clearing insertMode
            // here means a later removal of this sequence sends a delete message.
            Messenger.Default.Send((ProgramSequence)SelectedProgramSequence?.Clone(), "SetProgramSequenceData");
            insertMode = false;
            PendingChanges = false;
        }

        private void OnReceiveProgramSequencesList(List<ProgramSequence> list)
        {
            // The backing field is set directly, so no ProgramSequenceSource notification is
            // raised; only ProgramSequenceListView is announced. Each received list gets its own
            // CollectionChanged handler.
            _programSequenceSource = new ObservableCollection<ProgramSequence>(list);
            ProgramSequenceSource.CollectionChanged += ProgramSequenceSource_CollectionChanged;

            ProgramSequenceListView = new CollectionViewSource { Source = _programSequenceSource };
            // The list view sorts by SequenceNumber, so a number assigned later takes effect only
            // after the Refresh in OnReceiveNextProgramSequence.
            ProgramSequenceListView.SortDescriptions.Add(new SortDescription("SequenceNumber", ListSortDirection.Ascending));
            OnPropertyChanged("ProgramSequenceListView");

            // Selecting the first item starts its edit and leaves insertMode and PendingChanges
            // false.
            SelectedProgramSequence = (ProgramSequence)_programSequenceSource.GetFirst();
        }

        private void ProgramSequenceSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Only removals are handled; adds and other changes are ignored.
                case NotifyCollectionChangedAction.Remove:
                    DeleteSequenceDirno(e.OldItems);
                    break;
            }
        }

        private void DeleteSequenceDirno(System.Collections.IList items)
        {
            // Removing a freshly added, unsent sequence must not send a delete message.
            if (insertMode) { return; }

            foreach (ProgramSequence item in items)
            {
                // SequenceUserName is the value sent for deletion. Items with a null or empty
                // value are skipped.
                string dirno = item.SequenceUserName;

                if (!string.IsNullOrEmpty(dirno))
                {
                    SiAuto.Main.LogDebug("Delete Dirno {0}", dirno);
                    Messenger.Default.Send(dirno, MessengerTokens.DeleteSequence);
                }
            }
        }

        private void OnReceiveNextProgramSequence(string action)
        {
            int sequence = 0;
            // The regex matches the first occurrence anywhere in the string. For example,
            // "sequence_7" gives DisplayName "Sequence 7" and SequenceNumber 7, and a string
            // without the pattern gives "Sequence 0" and 0.
            Match match = Regex.Match(action, @"sequence_(\d+)");
            if (match.Success)
            {
                sequence = int.Parse(match.Groups[1].Value);
            }

            if (SelectedProgramSequence != null)
            {
                SelectedProgramSequence.DisplayName = $"Sequence {sequence}";
                SelectedProgramSequence.SequenceNumber = (uint)sequence;
            }

            // Re-sorts the list after the number of the selected sequence has changed.
            ProgramSequenceListView.View.Refresh();

        }

        private void OnReceiveAudioSourcesList(List<AudioSource> list)
        {
            // The first list creates the view with grouping by Source and the program filter.
            // Later lists only replace its source and turn on the pruning below.
            if (AudioSources == null)
            {
                AudioSources = new CollectionViewSource { Source = list };
                AudioSources.GroupDescriptions.Add(new PropertyGroupDescription("Source"));
                SetAudioSourceFilter();
            }
            else
            {
                AudioSources.Source = list;
                sourceUpdated = true;
            }

            AudioSources.View.Refresh();

            if (!sourceUpdated)
            {
                return;
            }

            if (SelectedProgramSequence == null)
            {
                return;
            }

            /* Here we have to examine if the update caused one or more
                 * audio programs deleted. Deleted audio programs should be
                 * deleted also from the active program sequence
                 */


            int index = -1;
            List<int> badIndices = new List<int>();
            foreach (AudioSource audioProgram in SelectedProgramSequence.AudioPrograms)
            {
                index++;
                // Contains uses the equality of AudioSource, so an audio program counts as deleted
                // when no entry of the new list equals it.
                if (!list.Contains(audioProgram))
                {
                    badIndices.Add(index);
                }
            }

            // Do not track events while removing deleted programs
            _selectedProgramSequence.AudioPrograms.CollectionChanged -= _selectedProgramSequence.AudioPrograms_CollectionChanged;

            // Remove from the end to the beginning
            badIndices.Reverse();
            // Removing from the end keeps the remaining indices valid. With bad indices 1 and 3,
            // removing 3 first leaves index 1 in place, whereas removing 1 first would shift the
            // item at 3 down to 2.
            foreach (int i in badIndices)
            {
                SelectedProgramSequence.AudioPrograms.RemoveAt(i);
            }

            // The handler is reattached so that later edits are tracked again. The pruning done
            // above is never seen by it.
            _selectedProgramSequence.AudioPrograms.CollectionChanged += _selectedProgramSequence.AudioPrograms_CollectionChanged;
        }


    }
}
