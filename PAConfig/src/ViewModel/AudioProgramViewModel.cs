/*
 * Drives a dialog that assigns an audio program source to a node item. The default constructor
 * registers for program details, the source list and the dirno range index, then broadcasts
 * requests for the list and the index. The two-argument constructor chains to it and then installs
 * a filter on _programs, so it relies on the list reply having set _programs by then. Selecting a
 * program asks for its details by user name. Finish closes the window, takes the program number
 * from the feature's two trailing digits, asks for confirmation if the program already has an
 * endpoint, then moves it onto the item. Cleanup unregisters all three handlers.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Telerik.Windows.Controls;
using System.Collections.Generic;
using PAConfigModel.Models;
using PACommon;
using PAConfigData.Programs;
using PAConfigData.Enums;
using Gurock.SmartInspect;
using PAConfig.Properties;

namespace PAConfig.ViewModel
{
    public class AudioProgramViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        readonly NodeItem _item;
        private PAConfigData.Programs.AudioProgram _programData;
        /// <summary>
        /// The same index is used to build PaProgram values for both filtering and assignment, so
        /// both compare against the same range.
        /// </summary>
        private int _dirnoRangeIndex;
        
        /// <summary>
        /// Set from the dropped item; in this class it is only logged.
        /// </summary>
        public PAConfigData.Programs.AudioProgram ApplyProgram { get; set; }
        public CollectionViewSource Programs
        {
            get => _programs; 
            set
            {
                _programs = value;
            }
        }
        public AudioSource SelectedProgram
        {
            get => _selectedProgram;
            set
            {
                _selectedProgram = value;
                if (_selectedProgram != null)
                {
                    // The reply lands in _programData through OnReceiveProgramData. Clearing the
                    // selection sends nothing, and the previous _programData is kept.
                    Messenger.Default.Send(_selectedProgram.UserName, "requestProgram");
                }
                RaisePropertyChanged("SelectedProgram");
            }
        }
        CollectionViewSource _programs;
        AudioSource _selectedProgram;

        public AudioProgramViewModel()
        {
            Messenger.Default.Register<PAConfigData.Programs.AudioProgram>(this, "requestedProgram",
                action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveProgramData(action)));
            Messenger.Default.Register<List<AudioSource>>(this, "audioSourceList",
                action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAudioSourcesList(action)));
            Messenger.Default.Send(ViewModelMessage.GetAudioSourceList);

            Messenger.Default.Register<int>(this, "dirnoRangeIndex",
                idx => DispatcherHelper.CheckBeginInvokeOnUI(() => _dirnoRangeIndex = idx));
            Messenger.Default.Send(ViewModelMessage.GetDirnoRangeIndex);
        }

        public AudioProgramViewModel(
            NodeItem item, 
            PAConfigData.Programs.AudioProgram droppedItem) 
            : this()
        {
            _item = item;
            ApplyProgram = droppedItem;
            // The filter hides programs already assigned to the item.
            _programs.View.Filter = programFilter;
        }

        public override void Cleanup()
        {
            Messenger.Default.Unregister<PAConfigData.Programs.AudioProgram>(this, "requestedProgram");
            Messenger.Default.Unregister<List<AudioSource>>(this, "audioSourceList");
            Messenger.Default.Unregister<int>(this, "dirnoRangeIndex");
            base.Cleanup();
        }

        #region Commands

        public RelayCommand<UserControl> FinishCommand
        {
            get
            {
                return _finishCommand ??
                       (_finishCommand =
                           new RelayCommand<UserControl>(OnFinishCmd, CanFinish));
            }
        }

        public RelayCommand<UserControl> CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand<UserControl>(OnCancelCmd));
            }
        }

        // ReSharper disable once MemberHidesStaticFromOuterClass
        private RelayCommand<UserControl> _finishCommand;
        // ReSharper disable once MemberHidesStaticFromOuterClass
        private RelayCommand<UserControl> _cancelCommand;

        #endregion Commands

        #region Messages

        private void OnReceiveAudioSourcesList(List<AudioSource> list )
        {
            // Only sources of kind source_program are kept, so grouping by Source yields a single
            // group.
            _programs = new CollectionViewSource()
            {
                Source = list.FindAll(x => x.Source == PaSource.source_program)
            };
            _programs.GroupDescriptions.Add(new PropertyGroupDescription("Source"));
        }
        private bool programFilter(object obj)
        {
            var item = obj as AudioSource;
            // Example: UserName "PRG07" matches "07", giving 7, and the source is hidden if the
            // item already holds a PaProgram built from its DisplayName, 7 and the current range
            // index. Names without two trailing digits are always shown.
            var match = System.Text.RegularExpressions.Regex.Match(item.UserName, @"\d{2}$");
            if (match.Success)
            {
                int programNumber = Int32.Parse(match.Value);
                return !_item.AudioPrograms.Contains(new PaProgram(item.DisplayName, programNumber, _dirnoRangeIndex));
            }
            return true;
        }
        private void OnReceiveProgramData(PAConfigData.Programs.AudioProgram action)
        {
            _programData = action;
        }
        #endregion Messages

        #region Command Functions
        private bool CanFinish(UserControl arg)
        {
            // Finish stays disabled until a program is selected.
            return SelectedProgram != null;
        }
        private void OnFinishCmd(UserControl control)
        {
            SiAuto.Main.LogObject(Level.Debug, "_item", _item);
            SiAuto.Main.LogObject(Level.Debug, "ApplyProgram", ApplyProgram);
            if (SelectedProgram == null)
            {
                return;
            }
            // The window closes before the feature is parsed, so a feature without two trailing
            // digits closes the dialog without changing anything.
            CloseWindow(control);

            // Extract the program number from the feature of the PA Program
            var match = System.Text.RegularExpressions.Regex.Match(_programData.Feature, @"\d{2}$");
            if (match.Success)
            {
                int programNumber = Int32.Parse(match.Value);
                // A non-empty Endpoint means the program already sits on another line. The
                // confirmation runs asynchronously and configures only when DialogResult is true,
                // not when it is false or null.
                if (!string.IsNullOrEmpty(_programData.Endpoint))
                {
                    RadWindow.Confirm(string.Format("{0} is already configured on another audio line,\nand it will be removed from that line.\nContinue?", _programData.Name),
                    new EventHandler<WindowClosedEventArgs>(delegate (object sender, WindowClosedEventArgs e)
                    {
                        var r = e.DialogResult;
                        if (r == true)
                        {
                            ConfigureAudioProgram(programNumber);
                        }
                    }));
                }
                else
                {
                    ConfigureAudioProgram(programNumber);
                }
            }
        }

        private void ConfigureAudioProgram(int programNumber)
        {
            // Any existing single program is cleared before the list is updated.
            if (_item.AudioProgram != null)
            {
                // Clear the single program first; RemoveProgramFromLines then removes this program's
                // username from any other line.
                _item.SetAudioProgram(null);
            }
            var program = new PaProgram(_programData.Name, programNumber, _dirnoRangeIndex);
            Messenger.Default.Send(program.GetProgramUsername(), MessengerTokens.RemoveProgramFromLines);

            // When the setting is on, programs accumulate on the line; when it is off, the list is
            // emptied first so it holds exactly the new program.
            if (Settings.Default.AllowMultipleProgramsOnInputLine)
            {
                _item.AudioPrograms.Add(program);
            }
            else
            {
                _item.ClearAudioPrograms();
                _item.AudioPrograms.Add(program);
            }
            // Example: with two programs on the line the comment becomes "Multiple Programs...",
            // and with one it becomes that program's name.
            _item.UserComment = _item.AudioPrograms.Count > 1 ? "Multiple Programs..." : program.Name;
        }

        private static void OnCancelCmd(UserControl control)
        {
            CloseWindow(control);
        }

        private static void CloseWindow(UserControl control)
        {
            // ReSharper disable once MergeConditionalExpression
            var window = control.Parent is RadWindow ? control.Parent as RadWindow : null;
            window?.Close();
        }

        #endregion
    }
}
