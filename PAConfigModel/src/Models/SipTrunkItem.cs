using System;
using System.Text;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A SIP trunk (/domain/config/sip_trunks/sip_trunk[id=...]): its id, display name (the
    /// header), host, whether monitoring is off, the system it is assigned to (ab_system, none for
    /// both) and, for a trunk to another system, that system's controller A id. The values start
    /// from the node's stored leaves.
    /// </summary>
    public class SipTrunkItem : LeafSettingsItem
    {
        private string _endpointInfo;
        private string _fullDeviceName;
        private string _abSystem;
        private string _trunkId;
        private string _host;
        private bool _disableMonitoring;
        private string _exigoAcontrollerId;

        public SipTrunkItem(NodeItem parent, string header, string imageUri)
            : base(parent, header)
        {
            ImageUri = imageUri;
        }

        public SipTrunkItem(NodeItem parent, string header, string path, string imageUri)
            : base(parent, header, path)
        {
            ImageUri = imageUri;
        }

        public string ImageUri { get; set; }

        /// <summary>
        /// The trunk's device information, "name;description;image" as the library's comment
        /// gives it (the parts after the name may be missing); the header when it is not set.
        /// </summary>
        public string EndpointInfo
        {
            get { return _endpointInfo ?? Header ?? string.Empty; }
            set
            {
                _endpointInfo = value;
                var parts = (value ?? string.Empty).Split(';');
                _fullDeviceName = parts[0];
                DeviceDescription = parts.Length > 1 ? parts[1] : null;
                if (parts.Length > 2)
                {
                    ImageUri = parts[2];
                }
            }
        }

        /// <summary>
        /// The device name from EndpointInfo; "SIP Trunk" when it is not set.
        /// </summary>
        public string FullDeviceName => string.IsNullOrEmpty(_fullDeviceName) ? "SIP Trunk" : _fullDeviceName;

        public string DeviceDescription { get; private set; }

        /// <summary>
        /// The system (A or B) the trunk is assigned to; null or empty for both.
        /// </summary>
        public string AbSystem
        {
            get { Load(); return _abSystem; }
            set { Load(); _abSystem = value; RaisePropertyChanged("AbSystem"); }
        }

        public string TrunkId
        {
            get { Load(); return _trunkId; }
            set { Load(); _trunkId = value; RaisePropertyChanged("TrunkId"); }
        }

        public string Host
        {
            get { Load(); return _host; }
            set { Load(); _host = value; RaisePropertyChanged("Host"); }
        }

        public bool DisableMonitoring
        {
            get { Load(); return _disableMonitoring; }
            set { Load(); _disableMonitoring = value; RaisePropertyChanged("DisableMonitoring"); }
        }

        /// <summary>
        /// "0" for a trunk on controller A, the other system's trunk id for one on controller B,
        /// null when it is not set.
        /// </summary>
        public string ExigoAcontrollerId
        {
            get { Load(); return _exigoAcontrollerId; }
            set { Load(); _exigoAcontrollerId = value; RaisePropertyChanged("ExigoAcontrollerId"); }
        }

        protected override void LoadValues()
        {
            _trunkId = DeviceProperty("id")?.ToString();
            _host = DeviceProperty("host") as string;
            _disableMonitoring = DeviceProperty("disable_monitoring") as bool? ?? false;
            _exigoAcontrollerId = DeviceProperty("exigo_a_controller")?.ToString();
            _abSystem = DeviceProperty("ab_system") as string;
        }

        /// <summary>
        /// The trunk's sip_trunk element; ab_system and exigo_a_controller are written only when
        /// set.
        /// </summary>
        public string GetConfigString()
        {
            var sb = new StringBuilder("<sip_trunk>");
            sb.Append($"<id>{TrunkId}</id><display>{System.Security.SecurityElement.Escape(Header)}</display><host>{Host}</host>");
            sb.Append($"<disable_monitoring>{(DisableMonitoring ? "true" : "false")}</disable_monitoring>");
            if (!string.IsNullOrEmpty(AbSystem))
            {
                sb.Append($"<ab_system>{AbSystem}</ab_system>");
            }
            if (!string.IsNullOrEmpty(ExigoAcontrollerId))
            {
                sb.Append($"<exigo_a_controller>{ExigoAcontrollerId}</exigo_a_controller>");
            }
            sb.Append("</sip_trunk>");
            return sb.ToString();
        }
    }
}
