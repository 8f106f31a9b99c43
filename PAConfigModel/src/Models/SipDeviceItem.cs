using System;
using System.Text;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A device reached over a SIP trunk: its directory entry (/domain/config/directory/dir[...])
    /// with directory number, display name and the system it is assigned to. The values start
    /// from the node's stored leaves.
    /// </summary>
    public class SipDeviceItem : LeafSettingsItem
    {
        private string _userName;
        private string _displayName;
        private string _abSystem;

        public SipDeviceItem(NodeItem parent) : base(parent) { }

        public SipDeviceItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }

        public string UserName
        {
            get { Load(); return _userName; }
            set { Load(); _userName = value; RaisePropertyChanged("UserName"); }
        }

        public string DisplayName
        {
            get { Load(); return _displayName; }
            set { Load(); _displayName = value; RaisePropertyChanged("DisplayName"); }
        }

        /// <summary>
        /// The system (A or B) the device is assigned to; null or empty for both.
        /// </summary>
        public string AbSystem
        {
            get { Load(); return _abSystem; }
            set { Load(); _abSystem = value; RaisePropertyChanged("AbSystem"); }
        }

        protected override void LoadValues()
        {
            _userName = DeviceProperty("username")?.ToString();
            _displayName = DeviceProperty("display") as string ?? Header;
            _abSystem = DeviceProperty("ab_system") as string;
        }

        /// <summary>
        /// The device's directory entry; ab_system is written only when set.
        /// </summary>
        public string GetConfigString()
        {
            var sb = new StringBuilder("<dir>");
            sb.Append($"<username>{UserName}</username><display>{System.Security.SecurityElement.Escape(DisplayName)}</display>");
            if (!string.IsNullOrEmpty(AbSystem))
            {
                sb.Append($"<ab_system>{AbSystem}</ab_system>");
            }
            sb.Append("</dir>");
            return sb.ToString();
        }
    }
}
