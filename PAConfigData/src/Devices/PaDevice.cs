/*
 * Models a device component whose XML form keeps its type id, image, group and ordering as simple
 * elements. The data, commentdata and directorydata elements are carried as raw XML nodes.
 * Settings for adding several copies of a device at once are kept only in memory and raise
 * PropertyChanged for bound views. Clone gives a copy whose XML nodes are deep-copied, so edits to
 * one device's node trees do not reach the other.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using PAConfigData.Component;
using PAConfigData.Enums;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PAConfigData.Devices
{
    [Serializable, XmlRoot("device")]
    public class PaDevice: PaComponent, ICloneable, INotifyPropertyChanged
    {
        private string _name;
        private bool _addMultipleDevices;
        private int _addNumberOfDevices;
        private ComponentCategory _category;
        public PaDevice()
        {
            _category = ComponentCategory.Device;
            // The field is already false here, so this call returns early. The next line sets the
            // count to 2 directly.
            AddMultipleDevices = false;
            AddNumberOfDevices = 2;
        }
        [XmlIgnore]
        public override string Name { get { return _name; } set { _name = value; } }
        [XmlElement("devicetype_id")]
        public string DeviceTypeId { get; set; }
        [XmlAnyElement("data")]
        public XmlNode ConfigData { get; set; }
        [XmlAnyElement("commentdata")]
        public XmlNode CommentData { get; set; }
        [XmlAnyElement("directorydata")]
        public XmlNode DirectoryData { get; set; }
        [XmlElement("image")]
        public string DeviceImage { get; set; }
        [XmlElement("device_group")]
        public string DeviceGroup { get; set; }
        [XmlElement("allow_adding_multiple")]
        public bool AllowAddingMultipleDevices { get; set; }
        [XmlElement("sort_order")]
        public int? SortOrder { get; set; }
        [XmlIgnore]
        public bool AddMultipleDevices
        {
            get { return _addMultipleDevices; }
            set
            {
                if (_addMultipleDevices == value) return;
                _addMultipleDevices = value;
                // Switching multiple-device mode off resets the count to its default of 2.
                if (!_addMultipleDevices)
                    AddNumberOfDevices = 2;
                OnPropertyChanged("AddMultipleDevices");
            }
        }
        [XmlIgnore]
        public int AddNumberOfDevices
        {
            get { return _addNumberOfDevices; }
            set
            {
                // The value is stored before the check, so a value such as 120 stays in the field,
                // the ValidationException is raised and no notification follows. Any value of 99
                // or less is accepted, including zero or negative counts.
                _addNumberOfDevices = value;
                if (_addNumberOfDevices > 99)
                    throw new ValidationException("Max 99 allowed");
                OnPropertyChanged("AddNumberOfDevices");
            }
        }

        [XmlIgnore]
        public string Controller { get; set; }
        [XmlIgnore]
        public string Inherit { get; set; }
        [XmlIgnore]
        public bool? WiredControlInputs { get; set; }
        [XmlIgnore]
        public bool? WiredAudioInputs { get; set; }
        [XmlIgnore]
        public bool? BackupAmplifier { get; set; }
        [XmlIgnore]
        public bool? SyncZones { get; set; }
        [XmlElement("allowed_as_backup_amp")]
        public bool? AllowedAsBackupAmp { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public override ComponentCategory Category
        {
            get { return _category; }
            set { _category = value; }
        }

        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// MemberwiseClone copies every field, including the PropertyChanged subscriber list, by
        /// value or by reference. Only the three XmlNode properties are then replaced with deep
        /// copies via CloneNode(true), and a null node stays null.
        /// </summary>
        public object Clone()
        {
            var c = (PaDevice)MemberwiseClone();
            if (CommentData != null)
                c.CommentData = CommentData.CloneNode(true);
            if (DirectoryData != null)
                c.DirectoryData = DirectoryData.CloneNode(true);
            if (ConfigData != null)
                c.ConfigData = ConfigData.CloneNode(true);
            return c;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
