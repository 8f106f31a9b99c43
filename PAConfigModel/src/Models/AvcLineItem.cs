/*
 * Tree node for a line whose values are read from the dynamic DeviceProperties object, treating it
 * as a string-keyed dictionary to test whether a key exists before reading it.
 */
using PAConfigData.Enums;
using System.Collections.Generic;

namespace PAConfigModel.Models
{
    public class AvcLineItem : NodeItem
    {
        private string _avcDeviceType;

        public AvcLineItem(NodeItem parent) : base(parent) { }

        #region Public Properties

        public string Username
        {
            get
            {
                // Missing keys fall back to defaults: empty string here, 0 for VolMaster and null
                // for PrimaryZone.
                return ((IDictionary<string, object>)DeviceProperties).ContainsKey("username") ? (string)DeviceProperties.username : string.Empty;
            }
        }

        public int VolMaster
        {
            get
            {
                return ((IDictionary<string, object>)DeviceProperties).ContainsKey("vol_master") ? (int)DeviceProperties.vol_master : 0;
            }
            set
            {
                // Assigning through the dynamic object adds the vol_master key if absent, so later
                // reads return it instead of 0.
                DeviceProperties.vol_master = value;
                RaisePropertyChanged("VolMaster");
            }
        }

        public string PrimaryZone
        {
            get
            {
                return ((IDictionary<string, object>)DeviceProperties).ContainsKey("zone") ? (string)DeviceProperties.zone : null;
            }
        }

        public string AvcDeviceType
        {
            get { return _avcDeviceType; }
            set
            {
                _avcDeviceType = value;
                RaisePropertyChanged("AvcDeviceType");
            }
        }

        #endregion Public Properties
    }
}
