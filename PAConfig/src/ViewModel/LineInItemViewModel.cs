/*
 * Wraps one LineInItem for an editing view and tracks whether the user has changed it since a
 * snapshot, so the edits can be committed or reverted. The constructor clears fields that three
 * device types do not use, clones the item as the snapshot and subscribes to its PropertyChanged,
 * so any later edit other than IsExpanded sets PendingChanges. Finish compares the live item with
 * the snapshot. It either sends a LineInKid change through the MVVM Light messenger or writes the
 * other changed values into DeviceProperties, and then takes a new snapshot. Cancel copies the
 * snapshot values back, and Cleanup detaches the handler from the item.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using PAConfigModel.Models;
using GalaSoft.MvvmLight.CommandWpf;
using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;

namespace PAConfig.ViewModel
{
    public class LineInItemViewModel : ViewModelBase
    {
        #region Fields
        private readonly LineInItem _lineInItem;
        /// <summary>
        /// Snapshot cloned at construction and again after each Finish; Finish diffs against it and
        /// Cancel restores from it.
        /// </summary>
        private LineInItem _originalValues;

        [Browsable(false)] private bool _pendingChanged;

        private RelayCommand _finishCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _deleteAudioProgram;
        #endregion

        #region Constructor
        public LineInItemViewModel(LineInItem item)
        {
            _lineInItem = item;

            // For these three types Impedance and PilotToneSensing are cleared before the snapshot
            // is cloned and before the handler is attached, so the snapshot matches and the
            // clearing itself does not count as an edit. IsLineInputConfigurable is false for the
            // same three types.
            if ( _lineInItem.EndpointDeviceType.Equals("ENA2100AC") || _lineInItem.EndpointDeviceType.Equals("ENA2200-AC2") || _lineInItem.EndpointDeviceType.Equals("ENA2400-AC2"))
            {
                _lineInItem.Impedance = null;
                _lineInItem.PilotToneSensing = null; 
            }

            _originalValues = (LineInItem)_lineInItem.Clone();
            _lineInItem.PropertyChanged += _lineInItem_PropertyChanged;
        }

        /// <summary>
        /// Detaches the handler so edits to the item no longer reach this view model.
        /// </summary>
        public override void Cleanup()
        {
            _lineInItem.PropertyChanged -= _lineInItem_PropertyChanged;
            base.Cleanup();
        }

        #endregion

        #region Properties

        public LineInItem LineItem => _lineInItem;

        /// <summary>
        /// Raises a notification on every set, even when the value does not change; Finish and
        /// Cancel are enabled only while it is true.
        /// </summary>
        public bool PendingChanges
        {
            get => _pendingChanged;
            set
            {
                _pendingChanged = value;
                RaisePropertyChanged("PendingChanges");
            }
        }

        [Browsable(false)]
        public string RootHeader => _lineInItem == null ? string.Empty : _lineInItem.ConfigurationViewHeader;

        /// <summary>
        /// True only for the seven listed endpoint types; string Equals is exact and
        /// case-sensitive, so any other spelling counts as not rack.
        /// </summary>
        [Browsable(false)]
        public bool RackDevice => LineItem.EndpointDeviceType.Equals("ESC1") ||
                                  LineItem.EndpointDeviceType.Equals("ENA2200") ||
                                  LineItem.EndpointDeviceType.Equals("ENA2400") ||
                                  LineItem.EndpointDeviceType.Equals("ENA2400AC") ||
                                  LineItem.EndpointDeviceType.Equals("ENA2100AC") ||
                                  LineItem.EndpointDeviceType.Equals("ENA2200-AC2") ||
                                  LineItem.EndpointDeviceType.Equals("ENA2400-AC2");

        [Browsable(false)]
        public bool NotRackDevice => !RackDevice;

        [Browsable(false)]
        public bool IsLineInputConfigurable
        {
            get { return !LineItem.EndpointDeviceType.Equals("ENA2100AC") && !LineItem.EndpointDeviceType.Equals("ENA2200-AC2") && !LineItem.EndpointDeviceType.Equals("ENA2400-AC2"); }
        }
        #endregion

        #region Commands

        public RelayCommand FinishCommand
        {
            get
            {
                return _finishCommand
                   ?? (_finishCommand = new RelayCommand(ExecuteFinishCommand, CanExecuteFinishCommand));
            }
        }

        /// <summary>
        /// Order matters: SendConfigData diffs against the old snapshot, so the snapshot is retaken
        /// only after it, and the flag is cleared last.
        /// </summary>
        private void ExecuteFinishCommand()
        {
            SendConfigData();
            _originalValues = (LineInItem)_lineInItem.Clone();
            PendingChanges = false;
        }

        /// <summary>
        /// The CommandWpf RelayCommand requeries through CommandManager, so the command's enabled
        /// state follows PendingChanges without an explicit notification.
        /// </summary>
        private bool CanExecuteFinishCommand() { return PendingChanges; }


        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand
                   ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand, CanExecuteCancelCommand));
            }
        }

        /// <summary>
        /// Restores the six editable fields from the snapshot. Any PropertyChanged these
        /// assignments raise runs the handler and sets PendingChanges to true, so the flag is
        /// cleared last.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            LineItem.LineInKid = _originalValues.LineInKid;
            LineItem.Gain = _originalValues.Gain;
            LineItem.Impedance = _originalValues.Impedance;
            LineItem.PhantomMic = _originalValues.PhantomMic;
            LineItem.PhantomMicMonitoring = _originalValues.PhantomMicMonitoring;
            LineItem.PilotToneSensing = _originalValues.PilotToneSensing;
            PendingChanges = false;
        }

        private bool CanExecuteCancelCommand() { return PendingChanges; }

        public RelayCommand DeleteAudioProgram
        {
            get
            {
                return _deleteAudioProgram
                   ?? (_deleteAudioProgram = new RelayCommand(ExecuteDeleteAudioProgram));
            }
        }

        /// <summary>
        /// Does nothing when no program is selected; the removal is not compared with the snapshot,
        /// so Cancel does not bring the program back.
        /// </summary>
        private void ExecuteDeleteAudioProgram()
        {
            if (LineItem.SelectedAudioProgram != null)
            {
                _lineInItem.AudioPrograms.Remove(LineItem.SelectedAudioProgram);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// A changed LineInKid takes precedence: a clone of the item, plus the snapshot's
        /// DirectoryNumber and LineInKid, goes out under the token "SetLineInKid", and no other
        /// field is written. Otherwise each changed value is copied into DeviceProperties; for
        /// example, if only Gain differs from the snapshot and Impedance is null, only gain is
        /// written.
        /// </summary>
        private void SendConfigData()
        {
            if (!LineItem.LineInKid.Equals(_originalValues.LineInKid))
            {
                Tuple<LineInItem, string, string> tuple = new Tuple<LineInItem, string, string>((LineInItem)LineItem.Clone(), _originalValues.DirectoryNumber, _originalValues.LineInKid);
                Messenger.Default.Send(tuple, "SetLineInKid");
            }
            else
            {
                // A null Impedance, as set in the constructor for the three AC device types, is
                // never written.
                if (LineItem.Impedance != null && !LineItem.Impedance.Equals(_originalValues.Impedance))
                {
                    _lineInItem.DeviceProperties.impedance = LineItem.Impedance;
                }

                if (!LineItem.Gain.Equals(_originalValues.Gain))
                {
                    _lineInItem.DeviceProperties.gain = LineItem.Gain;
                }

                if (LineItem.PilotToneSensing != null)
                {
                    if (!LineItem.PilotToneSensing.Equals(_originalValues.PilotToneSensing))
                    {
                        _lineInItem.DeviceProperties.pilot_tone_sensing_enable = LineItem.PilotToneSensing;
                    }
                }

                // The phantom fields are written only when both PhantomMic and
                // PhantomMicMonitoring are non-null; if either is null, neither is written.
                if (LineItem.PhantomMic != null)
                {
                    if (LineItem.PhantomMicMonitoring != null)
                    {
                        if (!LineItem.PhantomMic.Equals(_originalValues.PhantomMic))
                        {
                            _lineInItem.DeviceProperties.ph_mic_enable = LineItem.PhantomMic;
                        }

                        if (!LineItem.PhantomMicMonitoring.Equals(_originalValues.PhantomMicMonitoring))
                        {
                            _lineInItem.DeviceProperties.ph_mic_monitor_enable = LineItem.PhantomMicMonitoring;
                        }
                    }
                }
            }
        }

        #endregion

        #region EventHandlers

        void _lineInItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Expanding or collapsing the item in the view raises IsExpanded, which is not an
            // edit, so it is ignored.
            if (e.PropertyName.Equals("IsExpanded")) { return; }

            PendingChanges = true;
        }
        #endregion

    }
}
