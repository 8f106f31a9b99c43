/*
 * Manages one endpoint's backup amplifiers: the PRI16CO selection, the sixteen per-priority
 * control-output and amplifier views, confirm dialogs, and Messenger broadcasts of endpoint
 * settings. Incoming lists are wrapped in separate CollectionViewSource views per slot, and the
 * existing ActiveAmpsList entries are then mapped back onto the selected fields. A user change to
 * a CO slot goes through BackupCoNotifyUser, which either commits it with UpdateBackupCoValue or
 * rolls it back with RestoreSelection. Filters are re-applied on every getter read and after each
 * commit, all against the shared _endpointItem and the private backing fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PAConfig.Properties;

namespace PAConfig.ViewModel
{
#pragma warning disable 0067
    public partial class EndpointItemViewModel : ViewModelBase
    {
        #region Backup

        /// <summary>
        /// The Display metadata supplies the label, tooltip text, sort order 195 and group for this
        /// property when it is shown in an attribute-driven property listing.
        /// </summary>
        [Display(Name = "Control Output", Description = "Control Output of the amplifier that is backed up with priority 16. Backup amplifier will trigger selected control output and take over the speakers loop and zone configuration of this amplifier when it has a problem.", Order = 195, GroupName = "Backed up Amplifier Priority 16")]
        public string PRI16CO
        {
            // Returns the stored control-output string, which is null until a value is first set.
            get { return pri16CO; }
            set
            {
                // Only a real change to a non-null value touches the endpoint's active-amp list.
                // Setting null or the same value skips both UpdateActiveAmpLC calls but still
                // stores the value and raises the notification.
                if (pri16CO != value && value != null)
                {
                    // An earlier selection is released before the new one is registered, so the
                    // endpoint never keeps two entries for slot "pri16".
                    if (pri16CO != null)
                    {
                        // PRI16CO still returns the old string here, because pri16CO is only
                        // reassigned after both blocks. Assigning it earlier would make this
                        // release step target the new output.
                        EndpointItem ep = getEndpointFromCtrlOutputStr(PRI16CO);
                        // Passing null as the amplifier clears the old assignment. Only "CO1" to
                        // "CO3" map to "gpo1" to "gpo3"; any other result makes no call.
                        switch (getCOFromCtrlOutputStr(PRI16CO))
                        {
                            case "CO1":
                                _endpointItem.UpdateActiveAmpLC("pri16", null, 16, ep, "gpo1");
                                break;
                            case "CO2":
                                _endpointItem.UpdateActiveAmpLC("pri16", null, 16, ep, "gpo2");
                                break;
                            case "CO3":
                                _endpointItem.UpdateActiveAmpLC("pri16", null, 16, ep, "gpo3");
                                break;
                        }
                    }
                    {
                        // The new selection is parsed the same way, then registered with the
                        // currently chosen PRI16 amplifier at priority 16. For example, a value
                        // whose output part is "CO3" calls UpdateActiveAmpLC("pri16", PRI16, 16,
                        // ep, "gpo3").
                        EndpointItem ep = getEndpointFromCtrlOutputStr(value);
                        switch (getCOFromCtrlOutputStr(value))
                        {
                            case "CO1":
                                _endpointItem.UpdateActiveAmpLC("pri16", PRI16, 16, ep, "gpo1");
                                break;
                            case "CO2":
                                _endpointItem.UpdateActiveAmpLC("pri16", PRI16, 16, ep, "gpo2");
                                break;
                            case "CO3":
                                _endpointItem.UpdateActiveAmpLC("pri16", PRI16, 16, ep, "gpo3");
                                break;
                        }
                    }
                }
                // The field is written after the endpoint updates, which the old-value read above
                // depends on.
                pri16CO = value;

                // Other priority slots' control-output views are re-filtered only for a non-null
                // value, so their choices reflect what this slot now uses.
                if (value != null)
                {
                    this.TriggerFiltersOnCtrlOutputLists("CtrlOutputListPRI16");
                }
                // The notification is raised on every set, including unchanged or null values.
                OnPropertyChanged("PRI16CO");
            }
        }

        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI1
        {
            // Each read re-applies this slot's filter before returning the view. A binding
            // therefore always gets a freshly filtered list instead of one cached from an earlier
            // state.
            get 
            {
                this.SetCtrlOutputFilterPRI1();
                return ctrlOutputListPRI1; 
            }
            // The setter only swaps the stored view. It raises no notification and applies no
            // filter until the next read.
            set { ctrlOutputListPRI1 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI2
        {
            get 
            {
                // Same read-time filtering as slot 1, using the PRI2 filter.
                this.SetCtrlOutputFilterPRI2();
                return ctrlOutputListPRI2; 
            }
            set { ctrlOutputListPRI2 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI3
        {
            get 
            {
                this.SetCtrlOutputFilterPRI3();
                return ctrlOutputListPRI3; 
            }
            set { ctrlOutputListPRI3 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI4
        {
            get
            {
                this.SetCtrlOutputFilterPRI4();
                return ctrlOutputListPRI4;
            }
            set { ctrlOutputListPRI4 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI5
        {
            get
            {
                this.SetCtrlOutputFilterPRI5();
                return ctrlOutputListPRI5;
            }
            set { ctrlOutputListPRI5 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI6
        {
            get
            {
                this.SetCtrlOutputFilterPRI6();
                return ctrlOutputListPRI6;
            }
            set { ctrlOutputListPRI6 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI7
        {
            get
            {
                this.SetCtrlOutputFilterPRI7();
                return ctrlOutputListPRI7;
            }
            set { ctrlOutputListPRI7 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI8
        {
            get
            {
                this.SetCtrlOutputFilterPRI8();
                return ctrlOutputListPRI8;
            }
            set { ctrlOutputListPRI8 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI9
        {
            get
            {
                this.SetCtrlOutputFilterPRI9();
                return ctrlOutputListPRI9;
            }
            set { ctrlOutputListPRI9 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI10
        {
            get
            {
                // Slots 4 to 16 follow the identical pattern, each calling its own numbered filter
                // method.
                this.SetCtrlOutputFilterPRI10();
                return ctrlOutputListPRI10;
            }
            set { ctrlOutputListPRI10 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI11
        {
            get
            {
                this.SetCtrlOutputFilterPRI11();
                return ctrlOutputListPRI11;
            }
            set { ctrlOutputListPRI11 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI12
        {
            get
            {
                this.SetCtrlOutputFilterPRI12();
                return ctrlOutputListPRI12;
            }
            set { ctrlOutputListPRI12 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI13
        {
            get
            {
                this.SetCtrlOutputFilterPRI13();
                return ctrlOutputListPRI13;
            }
            set { ctrlOutputListPRI13 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI14
        {
            get
            {
                this.SetCtrlOutputFilterPRI14();
                return ctrlOutputListPRI14;
            }
            set { ctrlOutputListPRI14 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI15
        {
            get
            {
                this.SetCtrlOutputFilterPRI15();
                return ctrlOutputListPRI15;
            }
            set { ctrlOutputListPRI15 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource CtrlOutputListPRI16
        {
            get
            {
                this.SetCtrlOutputFilterPRI16();
                return ctrlOutputListPRI16;
            }
            set { ctrlOutputListPRI16 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI1
        {
            get 
            {
                // Amplifier views behave like the control-output views: the slot's amplifier
                // filter runs on every read, just before the view is returned.
                this.SetAmplifierFilterPRI1();
                return amplifierListPRI1; 
            }
            set { amplifierListPRI1 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI2
        {
            get 
            {
                // Same read-time filtering for the PRI2 amplifier view.
                this.SetAmplifierFilterPRI2();
                return amplifierListPRI2; 
            }
            set { amplifierListPRI2 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI3
        {
            get 
            {
                this.SetAmplifierFilterPRI3();
                return amplifierListPRI3; 
            }
            set { amplifierListPRI3 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI4
        {
            get
            {
                this.SetAmplifierFilterPRI4();
                return amplifierListPRI4;
            }
            set { amplifierListPRI4 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI5
        {
            get
            {
                this.SetAmplifierFilterPRI5();
                return amplifierListPRI5;
            }
            set { amplifierListPRI5 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI6
        {
            get
            {
                this.SetAmplifierFilterPRI6();
                return amplifierListPRI6;
            }
            set { amplifierListPRI6 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI7
        {
            get
            {
                this.SetAmplifierFilterPRI7();
                return amplifierListPRI7;
            }
            set { amplifierListPRI7 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI8
        {
            get
            {
                this.SetAmplifierFilterPRI8();
                return amplifierListPRI8;
            }
            set { amplifierListPRI8 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI9
        {
            get
            {
                this.SetAmplifierFilterPRI9();
                return amplifierListPRI9;
            }
            set { amplifierListPRI9 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI10
        {
            get
            {
                this.SetAmplifierFilterPRI10();
                return amplifierListPRI10;
            }
            set { amplifierListPRI10 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI11
        {
            get
            {
                this.SetAmplifierFilterPRI11();
                return amplifierListPRI11;
            }
            set { amplifierListPRI11 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI12
        {
            get
            {
                this.SetAmplifierFilterPRI12();
                return amplifierListPRI12;
            }
            set { amplifierListPRI12 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI13
        {
            get
            {
                this.SetAmplifierFilterPRI13();
                return amplifierListPRI13;
            }
            set { amplifierListPRI13 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI14
        {
            get
            {
                this.SetAmplifierFilterPRI14();
                return amplifierListPRI14;
            }
            set { amplifierListPRI14 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI15
        {
            get
            {
                this.SetAmplifierFilterPRI15();
                return amplifierListPRI15;
            }
            set { amplifierListPRI15 = value; }
        }
        [Browsable(false)]
        public CollectionViewSource AmplifierListPRI16
        {
            get
            {
                // The last of the sixteen amplifier views, filtered the same way as the others.
                this.SetAmplifierFilterPRI16();
                return amplifierListPRI16;
            }
            set { amplifierListPRI16 = value; }
        }

        #endregion

        #region Private functions

        private void RequestAudioDeviceModeCallBack(string receivedData)
        {
            // A null or empty reply is ignored, so the endpoint keeps its previous
            // AudioDeviceMode.
            if (!string.IsNullOrEmpty(receivedData))
            {
                _endpointItem.AudioDeviceMode = receivedData;
            }
        }

        /// <summary>
        /// Unlike the audio-mode callback, an empty reply here resets the flag to false instead of
        /// leaving it unchanged.
        /// </summary>
        private void RequestDelayMissingReportCallBack(string receivedData)
        {
            if (!string.IsNullOrEmpty(receivedData))
            {
                // bool.Parse accepts only "true" or "false" in any letter case, with surrounding
                // whitespace allowed; any other text throws a FormatException.
                _endpointItem.DoMissingDebounce = bool.Parse(receivedData);
            }
            else
            {
                _endpointItem.DoMissingDebounce = false;
            }
        }

        private void RequestAmpMasterVolumeCallBack(string receivedData)
        {
            int vol;
            // TryParse leaves non-numeric or null replies without effect. For example, "42" sets
            // the volume to 42, while "abc" keeps the old value.
            if (Int32.TryParse(receivedData, out vol))
            {
                // Writes the backing field directly, so this callback raises no property-change
                // notification.
                _masterVolume = vol;
            }
        }

        private void SyncInputCmdNotifyUser(bool setValue)
        {
            // A true argument picks the Unset message and false picks the Set message.
            string message = setValue ? Strings.EndpointPropertiesView_NotifyUnsetSyncInputCmd : Strings.EndpointPropertiesView_NotifySetSyncInputCmd;
            // The change is applied only in the Closed handler,
            // so _setSyncInputCmd must be assigned before this call.
            RadWindow.Confirm(new DialogParameters()
            {
                Content = message,
                Closed = OnSyncInputCmdConfirmClosed,
                Owner = Application.Current.MainWindow
            });
        }

        private void OnSyncInputCmdConfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // DialogResult is a nullable bool. Only an explicit confirmation applies the change; a
            // cancel, or closing the dialog without an answer, leaves every value as it was.
            if (e.DialogResult == true)
            {
                // Both the endpoint item and its device properties get the pending value, keeping
                // the two copies of the flag equal.
                _endpointItem.AbSyncInputCmd = this._setSyncInputCmd;
                ((NodeItem)_endpointItem).DeviceProperties.ab_double_send_cmd = _setSyncInputCmd;
                // Raised after the model update, so the view reads the committed value.
                OnPropertyChanged("SyncInputCmd");

                KeyValuePair<EndpointItem, bool> ep = new KeyValuePair<EndpointItem, bool>(_endpointItem, _setSyncInputCmd);
                // The message goes only to recipients registered for this KeyValuePair type under
                // the "setSyncInputCmd" token. It pairs the endpoint with the new flag.
                Messenger.Default.Send<KeyValuePair<EndpointItem, bool>>(ep, "setSyncInputCmd");
            }
        }

        private void SyncInputAudioNotifyUser(bool setValue)
        {
            // Mirrors SyncInputCmdNotifyUser: a true argument picks the Unset message. The change
            // itself is applied in the Closed handler from _setSyncInputAudio.
            string message = setValue ? Strings.EndpointPropertiesView_NotifyUnsetSyncInputAudio : Strings.EndpointPropertiesView_NotifySetSyncInputAudio;
            RadWindow.Confirm(new DialogParameters()
            {
                Content = message,
                Closed = OnSyncInputAudioComfirmClosed,
                Owner = Application.Current.MainWindow
            });
        }
        
        private void OnSyncInputAudioComfirmClosed(object sender, WindowClosedEventArgs e)
        {
            // Same rule as the command variant: nothing changes unless DialogResult is true.
            if (e.DialogResult == true)
            {
                _endpointItem.AbSyncInputAudio = this._setSyncInputAudio;
                ((NodeItem)_endpointItem).DeviceProperties.ab_double_send_audio = _setSyncInputAudio;
                OnPropertyChanged("SyncInputAudio");

                KeyValuePair<EndpointItem, bool> ep = new KeyValuePair<EndpointItem, bool>(_endpointItem, _setSyncInputAudio);
                // Broadcasts the endpoint and new audio flag under the "setSyncInputAudio" token.
                Messenger.Default.Send<KeyValuePair<EndpointItem, bool>>(ep, "setSyncInputAudio");
            }
        }

        private void SendMissingReportingData()
        {
            // Settings messages are keyed by the endpoint's UserName rather than by the endpoint
            // object used for the sync-input messages.
            KeyValuePair<string, string> ep =
                new KeyValuePair<string, string>(_endpointItem.UserName, _endpointItem.MissingReporting);
            // Delivered only to recipients registered for KeyValuePair<string, string> with the
            // "setMissingReportingOption" token.
            Messenger.Default.Send<KeyValuePair<string, string>>(ep, "setMissingReportingOption");      
        }

        //EM-480
        private void SendAudioDeviceModeData()
        {
            KeyValuePair<string, string> ep =
                new KeyValuePair<string, string>(_endpointItem.UserName, _endpointItem.AudioDeviceMode);
            // Same pattern as the missing-reporting message, under the "setAudioDeviceMode" token.
            Messenger.Default.Send<KeyValuePair<string, string>>(ep, "setAudioDeviceMode");
        }

        private void SendMissingDebounceData()
        {
            // The value is a bool here, so the Messenger registration must use
            // KeyValuePair<string, bool> to receive it.
            KeyValuePair<string, bool> ep =
                new KeyValuePair<string, bool>(_endpointItem.UserName, _endpointItem.DoMissingDebounce);

            Messenger.Default.Send<KeyValuePair<string, bool>>(ep, "setDoMissingDebounce");
        }

        private void SendSyslogModeData()
        {
            KeyValuePair<string, string> ep =
                new KeyValuePair<string, string>(_endpointItem.UserName, _endpointItem.SyslogMode);
            // Sends the current syslog mode under the "setSyslogMode" token.
            Messenger.Default.Send<KeyValuePair<string, string>>(ep, "setSyslogMode");
        }

        //EM-492
        private void SendSyslogDestinationData()
        {
            KeyValuePair<string, string> ep =
                new KeyValuePair<string, string>(_endpointItem.UserName, _endpointItem.SyslogDestination);
            // Sends the current syslog destination under the "setSyslogDestination" token.
            Messenger.Default.Send<KeyValuePair<string, string>>(ep, "setSyslogDestination");
        }

        #endregion

        #region Functions for backup

        /// <summary>
        /// The original selection is captured by the caller so it can be put back if the user
        /// declines.
        /// </summary>
        private void BackupCoNotifyUser(string propertyName, AmplifierEndpoint value, AmplifierEndpoint original)
        {
            // CheckBeginInvokeOnUI runs the block at once on the UI thread, or queues it to the UI
            // dispatcher from any other thread. The dialog therefore opens on the UI thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                RadWindow.Confirm(new DialogParameters()
                {
                    Content = Strings.EndpointPropertiesView_BackupCoNotifyUser,
                    Owner = Application.Current.MainWindow,
                    Closed = (sender, e) =>
                    {
                        // A false or missing DialogResult falls through to RestoreSelection.
                        if (e.DialogResult.HasValue)
                        {
                            if (e.DialogResult.Value)
                            {
                                // Commits the pending value. The return keeps the restore step
                                // below from undoing it.
                                UpdateBackupCoValue(propertyName, value);
                                return;
                            }
                        }

                        // Reached on cancel or dismissal, and puts the previous amplifier back
                        // into the slot.
                        RestoreSelection(propertyName, original);
                    }
                });
            });
        }

        private void RestoreSelection(string propertyName, AmplifierEndpoint value)
        {
            // Only the six CO names are handled. Any other name changes no field but still raises
            // its notification.
            switch (propertyName)
            {
                case "CO1":
                    // Writes the backing field directly, so no confirm flow or active-amp update
                    // runs again.
                    co1 = value;
                    break;
                case "CO2":
                    co2 = value;
                    break;
                case "CO3":
                    co3 = value;
                    break;
                case "CO4":
                    co4 = value;
                    break;
                case "CO5":
                    co5 = value;
                    break;
                case "CO6":
                    co6 = value;
                    break;
            }
            // Makes the bound control re-read the slot and show the restored amplifier instead of
            // the rejected choice.
            OnPropertyChanged(propertyName);
        }

        private void UpdateBackupCoValue(string propertyName, AmplifierEndpoint value)
        {
            string kid = string.Empty;
            // Fallback priority; every CO case replaces it with that slot's own priority property.
            int priority = 6;
            string listName = string.Empty;
            string ctrlOpListName = string.Empty;

            // Each case stores the amplifier and collects the matching output id, priority and
            // view name for the updates after the switch.
            switch (propertyName)
            {
                case "CO1":
                    // For example, "CO2" stores the value in co2, uses kid "gpo2" and priority
                    // CO2Priority, then re-filters "AmplifierListCO2".
                    co1 = value;
                    kid = "gpo1";
                    priority = CO1Priority;
                    listName = "AmplifierListCO1";
                    break;
                case "CO2":
                    co2 = value;
                    kid = "gpo2";
                    priority = CO2Priority;
                    listName = "AmplifierListCO2";
                    break;
                case "CO3":
                    co3 = value;
                    kid = "gpo3";
                    priority = CO3Priority;
                    listName = "AmplifierListCO3";
                    break;
                case "CO4":
                    co4 = value;
                    kid = "gpo4";
                    priority = CO4Priority;
                    listName = "AmplifierListCO4";
                    break;
                case "CO5":
                    co5 = value;
                    kid = "gpo5";
                    priority = CO5Priority;
                    listName = "AmplifierListCO5";
                    break;
                case "CO6":
                    co6 = value;
                    kid = "gpo6";
                    priority = CO6Priority;
                    listName = "AmplifierListCO6";
                    break;
                case "PRI1":
                    pri1 = value;
                    // The output id comes from the prefix of the slot's chosen control-output
                    // string. If no prefix matches, kid stays empty.
                    if (pri1CO.StartsWith("CO1"))
                    {
                        kid = "gpo1";
                    }
                    else if (pri1CO.StartsWith("CO2"))
                    {
                        kid = "gpo2";
                    }
                    else if (pri1CO.StartsWith("CO3"))
                    {
                        kid = "gpo3";
                    }
                    // PRI slots use their slot number as the priority.
                    priority = 1;
                    ctrlOpListName = "CtrlOutputListPRI1";
                    break;
                case "PRI2":
                    pri2 = value;
                    if (pri2CO.StartsWith("CO1"))
                    {
                        kid = "gpo1";
                    }
                    else if (pri2CO.StartsWith("CO2"))
                    {
                        kid = "gpo2";
                    }
                    else if (pri2CO.StartsWith("CO3"))
                    {
                        kid = "gpo3";
                    }
                    priority = 2;
                    ctrlOpListName = "CtrlOutputListPRI2";
                    break;
                case "PRI3":
                    pri3 = value;
                    if (pri3CO.StartsWith("CO1"))
                    {
                        kid = "gpo1";
                    }
                    else if (pri3CO.StartsWith("CO2"))
                    {
                        kid = "gpo2";
                    }
                    else if (pri3CO.StartsWith("CO3"))
                    {
                        kid = "gpo3";
                    }
                    priority = 3;
                    ctrlOpListName = "CtrlOutputListPRI3";
                    break;
            }

            // Raised before the endpoint and filter updates so the bound control shows the new
            // amplifier right away.
            OnPropertyChanged(propertyName);

            // "PRI" names fail this test and reach the next branch; names matching neither prefix
            // stop after the notification.
            if (propertyName.StartsWith("CO"))
            {
                // Only the CO path writes the assignment to the endpoint's active-amp list here.
                _endpointItem.UpdateActiveAmp(kid, value, priority);
                // Re-filters the other CO amplifier views so they reflect this new assignment.
                this.TriggerFiltersOnAmplifierListsByCO(listName);
            }
            else if (propertyName.StartsWith("PRI"))
            {
                this.TriggerFiltersOnAmplifierListsByPriority(listName);
                // Re-filters the control-output views for this priority slot.
                this.TriggerFiltersOnCtrlOutputLists(ctrlOpListName);
            }
        }

        private void OnAmplifierListReceived(List<AmplifierEndpoint> list)
        {
            // Each slot gets its own view over the same list object. The slots can then filter and
            // track a current item independently while sharing the data.
            amplifierListCO1 = new CollectionViewSource { Source = list };
            amplifierListCO2 = new CollectionViewSource { Source = list };
            amplifierListCO3 = new CollectionViewSource { Source = list };
            amplifierListCO4 = new CollectionViewSource { Source = list };
            amplifierListCO5 = new CollectionViewSource { Source = list };
            amplifierListCO6 = new CollectionViewSource { Source = list };

            // Must run after the views exist, because the selection lookup searches these new
            // views.
            this.SetBackupSelection();
        }

        private void OnLCAmplifierListReceived(List<AmplifierEndpoint> list)
        {
            // Sixteen separate views share one list, in the same way as the CO views.
            amplifierListPRI1 = new CollectionViewSource { Source = list };
            amplifierListPRI2 = new CollectionViewSource { Source = list };
            amplifierListPRI3 = new CollectionViewSource { Source = list };
            amplifierListPRI4 = new CollectionViewSource { Source = list };
            amplifierListPRI5 = new CollectionViewSource { Source = list };
            amplifierListPRI6 = new CollectionViewSource { Source = list };
            amplifierListPRI7 = new CollectionViewSource { Source = list };
            amplifierListPRI8 = new CollectionViewSource { Source = list };
            amplifierListPRI9 = new CollectionViewSource { Source = list };
            amplifierListPRI10 = new CollectionViewSource { Source = list };
            amplifierListPRI11 = new CollectionViewSource { Source = list };
            amplifierListPRI12 = new CollectionViewSource { Source = list };
            amplifierListPRI13 = new CollectionViewSource { Source = list };
            amplifierListPRI14 = new CollectionViewSource { Source = list };
            amplifierListPRI15 = new CollectionViewSource { Source = list };
            amplifierListPRI16 = new CollectionViewSource { Source = list };

            // Called after either LC list is replaced, so selections are recomputed against the
            // newest views.
            this.SetLCBackupSelection();
        }

        private void OnLCCtrlOutputListReceived(List<string> list)
        {
            // Control-output strings are shared across the sixteen priority slots, each slot with
            // its own view.
            ctrlOutputListPRI1 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI2 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI3 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI4 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI5 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI6 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI7 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI8 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI9 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI10 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI11 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI12 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI13 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI14 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI15 = new CollectionViewSource { Source = list };
            ctrlOutputListPRI16 = new CollectionViewSource { Source = list };

            // Same recomputation as after an amplifier list arrives.
            this.SetLCBackupSelection();
        }

        private void SetBackupSelection()
        {
            //set up selected items based on the loop
            foreach (ActiveAmp activeAmp in _endpointItem.ActiveAmpsList)
            {
                // Entries are matched by Kid. Kids other than "gpo1" to "gpo6" are ignored, and a
                // later entry with the same kid overrides an earlier one.
                switch (activeAmp.Kid)
                {
                    case "gpo1":
                        // Looks up the amplifier by user name in this slot's view.
                        AmplifierEndpoint co1ep = FindAmplifierInList(activeAmp.Username, amplifierListCO1);
                        // A slot is overwritten only when the amplifier is found, so a missing one
                        // leaves the previous selection in place.
                        if (co1ep != null)
                        {
                            this.co1 = co1ep;
                        }
                        // A null priority keeps the slot's current priority.
                        if (activeAmp.Priority.HasValue)
                        {
                            // Fields are written directly and this method raises no notifications.
                            this.co1Priority = activeAmp.Priority.Value;
                        }
                        break;
                    case "gpo2":
                        AmplifierEndpoint co2ep = FindAmplifierInList(activeAmp.Username, amplifierListCO2);
                        if (co2ep != null)
                        {
                            this.co2 = co2ep;
                        }
                        if (activeAmp.Priority.HasValue)
                        {
                            this.co2Priority = activeAmp.Priority.Value;
                        }
                        break;
                    case "gpo3":
                        AmplifierEndpoint co3ep = FindAmplifierInList(activeAmp.Username, amplifierListCO3);
                        if (co3ep != null)
                        {
                            this.co3 = co3ep;
                        }
                        if (activeAmp.Priority.HasValue)
                        {
                            this.co3Priority = activeAmp.Priority.Value;
                        }
                        break;
                    case "gpo4":
                        AmplifierEndpoint co4ep = FindAmplifierInList(activeAmp.Username, amplifierListCO4);
                        if (co4ep != null)
                        {
                            this.co4 = co4ep;
                        }
                        if (activeAmp.Priority.HasValue)
                        {
                            this.co4Priority = activeAmp.Priority.Value;
                        }
                        break;
                    case "gpo5":
                        AmplifierEndpoint co5ep = FindAmplifierInList(activeAmp.Username, amplifierListCO5);
                        if (co5ep != null)
                        {
                            this.co5 = co5ep;
                        }
                        if (activeAmp.Priority.HasValue)
                        {
                            this.co5Priority = activeAmp.Priority.Value;
                        }
                        break;
                    case "gpo6":
                        AmplifierEndpoint co6ep = FindAmplifierInList(activeAmp.Username, amplifierListCO6);
                        if (co6ep != null)
                        {
                            this.co6 = co6ep;
                        }
                        if (activeAmp.Priority.HasValue)
                        {
                            this.co6Priority = activeAmp.Priority.Value;
                        }
                        // With an empty ActiveAmpsList, the loop body never runs and all
                        // selections stay as they were.
                        break;
                }
            }
        }
        #endregion
    }
}
