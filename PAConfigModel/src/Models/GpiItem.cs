using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A general purpose input of an endpoint; the node that input actions are dropped on.
    /// A monitored input tells its states apart by voltage: below LowClosed it is shorted, from
    /// LowClosed closed, from LowOpen open and from LowNotConnected not connected, so the three
    /// lower limits must rise in that order. The values start from the node's stored leaves (its
    /// thresholds child for the limits).
    /// </summary>
    public class GpiItem : LeafSettingsItem
    {
        private bool _monitored;
        private double _lowClosed;
        private double _lowOpen = 0.9;
        private double _lowNotConnected = 1.2;
        private bool _hasMonitor = true;

        public GpiItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }

        public bool Monitored
        {
            get { Load(); return _monitored; }
            set { Load(); _monitored = value; RaisePropertyChanged("Monitored"); }
        }

        public double LowClosed
        {
            get { Load(); return _lowClosed; }
            set { Load(); _lowClosed = value; RaisePropertyChanged("LowClosed"); }
        }

        public double LowOpen
        {
            get { Load(); return _lowOpen; }
            set { Load(); _lowOpen = value; RaisePropertyChanged("LowOpen"); }
        }

        public double LowNotConnected
        {
            get { Load(); return _lowNotConnected; }
            set { Load(); _lowNotConnected = value; RaisePropertyChanged("LowNotConnected"); }
        }

        /// <summary>
        /// False for inputs that cannot be monitored (the editor hides the monitoring settings).
        /// </summary>
        public bool HasMonitor
        {
            get { return _hasMonitor; }
            set { _hasMonitor = value; RaisePropertyChanged("HasMonitor"); }
        }

        protected override void LoadValues()
        {
            _monitored = DeviceProperty("monitored") as bool? ?? false;
            var thresholds = Items.FirstOrDefault(i => i.XPath != null && i.XPath.EndsWith("/thresholds"));
            if (thresholds != null)
            {
                var limits = (IDictionary<string, object>)thresholds.DeviceProperties;
                _lowClosed = Limit(limits, "limit_low_closed", _lowClosed);
                _lowOpen = Limit(limits, "limit_low_open", _lowOpen);
                _lowNotConnected = Limit(limits, "limit_low_not_connected", _lowNotConnected);
            }
        }

        private static double Limit(IDictionary<string, object> limits, string name, double fallback)
        {
            object value;
            return limits.TryGetValue(name, out value) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : fallback;
        }

        public bool AreLowValuesValid()
        {
            return LowClosed >= 0 && LowClosed < LowOpen && LowOpen < LowNotConnected;
        }

        /// <summary>
        /// Compares the monitoring settings of two inputs of the same path.
        /// </summary>
        public override bool Equals(NodeItem other)
        {
            var gpi = other as GpiItem;
            return gpi != null && XPath == gpi.XPath && Monitored == gpi.Monitored
                && LowClosed == gpi.LowClosed && LowOpen == gpi.LowOpen && LowNotConnected == gpi.LowNotConnected;
        }

        /// <summary>
        /// The input's own settings, for its node: &lt;gpi&gt;&lt;monitored&gt;...
        /// </summary>
        public string GetConfigString()
        {
            return $"<gpi><monitored>{(Monitored ? "true" : "false")}</monitored></gpi>";
        }

        public string GetThresholdsXpath()
        {
            return XPath + "/thresholds";
        }

        /// <summary>
        /// The three lower limits, for the thresholds node of the input.
        /// </summary>
        public string GetThresholdsConfigString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "<thresholds><limit_low_closed>{0}</limit_low_closed><limit_low_open>{1}</limit_low_open><limit_low_not_connected>{2}</limit_low_not_connected></thresholds>",
                LowClosed, LowOpen, LowNotConnected);
        }
    }
}
