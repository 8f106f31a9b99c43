/*
 * Exposes one AVC line item's values for editing, reading and writing straight through the wrapped
 * item. Display attributes give each property a caption and a description. Changing the microphone
 * type stores it on the item and then broadcasts the new device model, keyed by the digits of the
 * endpoint's directory number.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Telerik.Windows.Controls;
using PAConfigModel.Models;

namespace PAConfig.ViewModel
{
    public class AvcLineItemViewModel : ViewModelBase
    {
        public AvcLineItemViewModel(AvcLineItem lineItem)
        {
            _lineItem = lineItem;
        }

        /// <summary>
        /// Dispose only forwards to the base, since this class holds no messenger registrations or
        /// event hooks.
        /// </summary>
        override protected void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        readonly AvcLineItem _lineItem;

        [Display(Name = "Directory Number", Description = "The unique identifier (Directory Number) of the Line")]
        public string Username => _lineItem.Username;

        /// <summary>
        /// The setter writes the value straight to VolMaster with no range check and raises a
        /// notification even when the value is unchanged.
        /// </summary>
        [Display(Name = "Master Volume", Description = "Master Volume in decibels\nMinimum=-40, Maximum=2")]
        public int MasterVolume
        {
            get => _lineItem.VolMaster;
            set
            {
                _lineItem.VolMaster = value;
                RaisePropertyChanged(nameof(MasterVolume));
            }
        }

        [Display(Name = "Primary Zone", Description = "The (basic) PA zone the line belongs to")]
        public string PrimaryZone => _lineItem.PrimaryZone;

        [Display(Name = "Microphone Type", Description = "The type of microphone connected to this line.\nAnalog or Electret (digital) microphone.")]
        public string AvcMicrophoneType
        {
            get => _lineItem.AvcDeviceType;
            set
            {
                // Setting the same type returns early, so no broadcast or notification is sent.
                if( value == _lineItem.AvcDeviceType )
                    return;

                _lineItem.AvcDeviceType = value;

                // The model is broadcast before the change notification is raised.
                SendAvcDeviceModelData(_lineItem.AvcDeviceType);

                RaisePropertyChanged(nameof(AvcMicrophoneType));
            }
        }

        [Browsable(false)]
        public string RootHeader => _lineItem != null ? _lineItem.ConfigurationViewHeader : string.Empty;

        void SendAvcDeviceModelData(string deviceModel)
        {
            // Example: an endpoint username "ep123456" gives the key "123456", and the first run
            // of six or more digits is used. If there is no such run nothing is sent, though the
            // new type is still stored.
            Match match = Regex.Match(_lineItem.GetEndpointUsername(), @"\d{6,}");

            if(match.Success)
            {
                var deviceModelDataKvp = new KeyValuePair<string, string>(match.Value, deviceModel);
                Messenger.Default.Send(deviceModelDataKvp, "setDeviceModel");
            }
        }

    }
}
