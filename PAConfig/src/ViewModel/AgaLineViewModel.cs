/*
 * Wraps an AgaLineItem for a property editor, exposing its directory number, an optional st_ind
 * value, an output-line flag and its audio programs. Marking the line as an output line while it
 * still has programs asks the user to confirm. On confirmation the programs are removed and an
 * IsOutputLine PropertyChangedMessage is broadcast through the default Messenger; on refusal the
 * flag is reset. Any other change to the flag broadcasts the message at once. A delete command
 * removes the selected program.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using PAConfigModel.Models;
using PAConfig.Properties;
using Telerik.Windows.Controls;

namespace PAConfig.ViewModel
{
    public class AgaLineViewModel : ViewModelBase
    {
        private readonly AgaLineItem _nodeItem;

        private RelayCommand _deleteAudioProgram;

        public AgaLineViewModel(AgaLineItem nodeItem)
        {
            _nodeItem = nodeItem;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        [Display(Name = "Directory Number", Description = "The unique identifier (Directory Number) of the Line", AutoGenerateField = false)]
        public string Username
        {
            get { return _nodeItem.UserName; }
        }

        [Display(Name = "StInd", Description = "Line StInd", AutoGenerateField = false)]
        public string StInd
        {
            // DeviceProperties is checked as a dictionary first, so a line without st_ind shows an
            // empty string instead of reading a missing member.
            get { return ((IDictionary<string, object>)_nodeItem.DeviceProperties).ContainsKey("st_ind") ? _nodeItem.DeviceProperties.st_ind : ""; }
        }

        public bool IsOutputLine          
        { 
            get { return _nodeItem.IsOutputLine; }
            set
            {
                var previousValue = _nodeItem.IsOutputLine;

                // The model is written before any confirmation, so a refusal has to undo it in the
                // Closed handler.
                _nodeItem.IsOutputLine = value;

                // Only a true value with programs present asks for confirmation. False, or true on
                // a line with no programs, goes straight to the message.
                if (_nodeItem.IsOutputLine && AudioPrograms.Count > 0)
                {
                    RadWindow.Confirm(new DialogParameters
                    {
                        Header = Strings.SystemIdViewModel_ConfirmHeader,
                        Content = Strings.AgaLineViewModel_ConfirmOutputLineContent,
                        Owner = Application.Current.MainWindow,
                        Closed = OutputLineConfirmationClosed
                    });
                }
                else
                {
                    // The message carries the old and new flag, for example false then true for a
                    // line with no programs.
                    var msg = new PropertyChangedMessage<bool>(previousValue, _nodeItem.IsOutputLine, "IsOutputLine");
                    Messenger.Default.Send(msg);
                }

                RaisePropertyChanged("IsOutputLine");
            }
        }
        void OutputLineConfirmationClosed(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                // Programs are removed one at a time from the last index, so each RemoveAt raises
                // its own collection change.
                for (var i = AudioPrograms.Count - 1; i >= 0; i--)
                {
                    AudioPrograms.RemoveAt(i);
                }
                
                // The old value is given as false here, not the value captured in the setter.
                var msg = new PropertyChangedMessage<bool>(false, _nodeItem.IsOutputLine, "IsOutputLine");
                Messenger.Default.Send(msg);
            }
            else
            {
                // When DialogResult is false or null, the flag is reset and no message is sent, so
                // listeners are never told of the change.
                _nodeItem.IsOutputLine = false;
                RaisePropertyChanged("IsOutputLine");
            }
        }

        [Display(Name = "Audio Programs", AutoGenerateField = false)]
        public ObservableCollection<PaProgram> AudioPrograms
        {
            // This returns the model's own collection, so changes made through it change the
            // model.
            get { return _nodeItem.AudioPrograms; } 
        }

        [Browsable(false)]
        public PaProgram SelectedAudioProgram { get; set; }

        [Browsable(false)]
        public string RootHeader
        {
            get
            {
                return _nodeItem == null ? string.Empty : _nodeItem.ConfigurationViewHeader;
            }
        }

        public RelayCommand DeleteAudioProgram
        {
            // The command is created on first access and cached for later calls.
            get { return _deleteAudioProgram ?? (_deleteAudioProgram = new RelayCommand(ExecuteDeleteAudioProgram)); }
        }

        private void ExecuteDeleteAudioProgram()
        {
            // Nothing happens when no program is selected. After a removal the line's comment names
            // the programs left, as a removal through the program list does, and is cleared with
            // the last one.
            if (SelectedAudioProgram != null)
            {
                _nodeItem.AudioPrograms.Remove(SelectedAudioProgram);
                // For example, with three programs, removing one leaves two and the comment
                // becomes "Multiple Programs..."; with two, the remaining program's name is used.
                _nodeItem.UserComment = _nodeItem.AudioPrograms.Count == 0 ? string.Empty : _nodeItem.AudioPrograms.Count > 1 ? "Multiple Programs..." : _nodeItem.AudioPrograms[0].Name;
            }
        }
    }
}
