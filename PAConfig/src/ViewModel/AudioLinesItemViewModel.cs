/*
 * Edits the audio line settings of one configuration tree item by trading data with other parts of
 * the program over the MVVM Light messenger. The constructor registers for
 * "requestedAudioLinesData" replies before it sends its XPath request, so a reply delivered during
 * that send still reaches this instance. A received reply is cloned, given device-specific
 * visibility flags and watched for property changes. An "AudioLines" change sends a clone back
 * keyed by the item's XPath, and any other change marks pending edits. Dispose unregisters the
 * reply handler and unhooks the change handler.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Telerik.Windows.Controls;
using PAConfigModel.Models;

namespace PAConfig.ViewModel
{
    public class AudioLinesItemViewModel : ViewModelBase
    {
        public AudioLinesItemViewModel(AudioLinesItem item)
        {
            _audioLinesItem = item;
            // Messenger callbacks may arrive off the UI thread; CheckBeginInvokeOnUI runs the
            // handler directly when already on the UI thread and queues it to the dispatcher
            // otherwise.
            Messenger.Default.Register<AudioLines>(this, "requestedAudioLinesData",
                action => DispatcherHelper.CheckBeginInvokeOnUI(() => OnReceiveAudioLines(action)));

            // The request path may belong to an inherited endpoint rather than this item; see
            // ConstructXpathForRequest.
            Messenger.Default.Send<string>(ConstructXpathForRequest(), "requestAudioLinesData");
        }

        override protected void Dispose(bool disposing)
        {
            Messenger.Default.Unregister<AudioLines>(this, "requestedAudioLinesData");
            if (_audioLinesData != null)
            {
                _audioLinesData.PropertyChanged -= AudioLinesData_PropertyChanged;
            }
            base.Dispose(disposing);
        }

        readonly AudioLinesItem _audioLinesItem;

        public AudioLines AudioLinesData
        {
            get { return _audioLinesData; }
            set
            {
                // Detaching from the previous object before swapping means an object that is no
                // longer shown stops marking this view model as changed; the setter itself raises
                // no notification.
                if (_audioLinesData != null) { _audioLinesData.PropertyChanged -= AudioLinesData_PropertyChanged; }
                _audioLinesData = value;
                if (_audioLinesData != null) { _audioLinesData.PropertyChanged += AudioLinesData_PropertyChanged; }
            }
        }

        private const string profilePath = "/config_endpoints/profile_set[creator='emt']/profile[ref='_monitoring']/config/lines/line_voltage";

        public string RootHeader => _audioLinesItem != null ? _audioLinesItem.ConfigurationViewHeader : string.Empty;
        public bool PendingChanges
        {
            get { return _pendingChanges; }
            set
            {
                // Assigning the current value returns early, so bindings only hear about real
                // transitions.
                if (_pendingChanges == value)
                {
                    return;
                }
                _pendingChanges = value;
                OnPropertyChanged("PendingChanges");
            }
        }
        private bool _pendingChanges;
        [System.ComponentModel.Browsable(false)]
        public bool IsEditable => _audioLinesItem.IsEditable;
        #region Commands

        public RelayCommand EditEndedCommand
        {
            get
            {
                return _editEndedCommand ?? (_editEndedCommand = new RelayCommand(ExecuteEditEndedCommand));
            }
        }

        // ReSharper disable once MemberHidesStaticFromOuterClass
        RelayCommand _editEndedCommand;
        private PAConfigModel.Models.AudioLines _audioLinesData;

        private void ExecuteEditEndedCommand()
        {
            // Ending an edit clears the flag that AudioLinesData_PropertyChanged sets on every
            // change other than "AudioLines".
            PendingChanges = false;
        }

        #endregion Commands

        #region Messages

        private void OnReceiveAudioLines(AudioLines receivedData)
        {
            // The view model keeps the result of Clone rather than the object that was passed
            // through the messenger, and assigning it through the property hooks the change
            // handler.
            AudioLinesData = (AudioLines)receivedData.Clone();
            // One-channel mode is shown for three device types, but outputs-enabled only for
            // ENA2100AC; the comparisons are exact and case-sensitive.
            AudioLinesData.OneChannelModeVisible = _audioLinesItem.EndpointDeviceType.Equals("ENA2100AC") ||
                                                   _audioLinesItem.EndpointDeviceType.Equals("ENA2200-AC2") ||
                                                   _audioLinesItem.EndpointDeviceType.Equals("ENA2400-AC2");
            AudioLinesData.OutputsEnabledVisible = _audioLinesItem.EndpointDeviceType.Equals("ENA2100AC");
        }

        #endregion Messages

        private void AudioLinesData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // "AudioLines" acts as a signal to push the data out and does not set PendingChanges;
            // every other property name does.
            if (e.PropertyName.Equals("AudioLines"))
            {
                SendAudioLinesData();
            }
            else
            {
                PendingChanges = true;
                // Only switching FromProfile on asks for the profile's line voltage; switching it
                // off only marks pending changes.
                if (e.PropertyName.Equals("FromProfile") && AudioLinesData.FromProfile)
                {
                    // Whoever handles "RequestConfigData" answers through
                    // RequestConfigDataCallBack with the value read at profilePath, which is
                    // written into LineVoltage.
                    var message = new NotificationMessageAction<string>(profilePath, RequestConfigDataCallBack);
                    Messenger.Default.Send(message, "RequestConfigData");
                }
            }
        }

        private void RequestConfigDataCallBack(string result)
        {
            AudioLinesData.LineVoltage = result;
        }

        private void SendAudioLinesData()
        {
            // The key is this item's own XPath, not the possibly inherited path used for the
            // request, so saved data goes to this item even when it was loaded from another
            // endpoint.
            var audioLinesDataKvp = new KeyValuePair<string, AudioLines>(_audioLinesItem.XPath,
                (AudioLines)AudioLinesData.Clone());
            Messenger.Default.Send(audioLinesDataKvp, "SetAudioLinesData");
        }

        private string ConstructXpathForRequest()
        {
            // Example: the parent endpoint has InheritFrom "A" and a sibling endpoint with Header
            // "A" has XPath "/x/ep", giving "/x/ep/lines". The first matching sibling wins, and if
            // none matches the item's own XPath is kept.
            string path = _audioLinesItem.XPath;
            if (_audioLinesItem.Parent is EndpointItem)
            {
                var audioItem = _audioLinesItem.Parent as EndpointItem;
                if (audioItem.InheritFrom != null)
                {
                    foreach (NodeItem item in audioItem.Parent.Items)
                    {
                        if (item is EndpointItem && audioItem.InheritFrom == ((EndpointItem)item).Header)
                        {
                            path = ((EndpointItem)item).XPath + "/lines";
                            break;
                        }
                    }
                }
            }
            return path;
        }
    }
}
