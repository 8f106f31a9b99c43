using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// The display (GUI) settings of a panel: the date format and the timeout in seconds after
    /// which the display returns to idle (0 is off). The values start from the node's stored
    /// leaves.
    /// </summary>
    public class GuiItem : LeafSettingsItem
    {
        private string _dateFormat;
        private int _timeout;

        public GuiItem(NodeItem parent) : base(parent) { }

        public GuiItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }

        public string DateFormat
        {
            get { Load(); return _dateFormat; }
            set { Load(); _dateFormat = value; RaisePropertyChanged("DateFormat"); }
        }

        public int Timeout
        {
            get { Load(); return _timeout; }
            set { Load(); _timeout = value; RaisePropertyChanged("Timeout"); }
        }

        protected override void LoadValues()
        {
            _dateFormat = DeviceProperty("date_format") as string;
            _timeout = Convert.ToInt32(DeviceProperty("timeout") ?? 0);
        }

        /// <summary>
        /// The GUI node with its date format (left out when unset) and timeout.
        /// </summary>
        public string GetConfigString()
        {
            var dateFormat = string.IsNullOrEmpty(DateFormat) ? string.Empty : $"<date_format>{DateFormat}</date_format>";
            return $"<gui>{dateFormat}<timeout>{Timeout}</timeout></gui>";
        }
    }
}
