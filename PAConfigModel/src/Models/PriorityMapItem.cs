using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// How the call priorities of a SIP trunk map onto the system's priority classes: the lowest
    /// priority of each class, rising from emergency over urgent and normal to non urgent. The
    /// values start from the node's stored leaves.
    /// </summary>
    public class PriorityMapItem : LeafSettingsItem
    {
        private int _emergencyLowLimit;
        private int _urgentLowLimit;
        private int _normalLowLimit;
        private int _nonUrgentLowLimit;

        public PriorityMapItem(NodeItem parent) : base(parent) { }

        public PriorityMapItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }

        public int EmergencyLowLimit
        {
            get { Load(); return _emergencyLowLimit; }
            set { Load(); _emergencyLowLimit = value; RaisePropertyChanged("EmergencyLowLimit"); }
        }

        public int UrgentLowLimit
        {
            get { Load(); return _urgentLowLimit; }
            set { Load(); _urgentLowLimit = value; RaisePropertyChanged("UrgentLowLimit"); }
        }

        public int NormalLowLimit
        {
            get { Load(); return _normalLowLimit; }
            set { Load(); _normalLowLimit = value; RaisePropertyChanged("NormalLowLimit"); }
        }

        public int NonUrgentLowLimit
        {
            get { Load(); return _nonUrgentLowLimit; }
            set { Load(); _nonUrgentLowLimit = value; RaisePropertyChanged("NonUrgentLowLimit"); }
        }

        protected override void LoadValues()
        {
            _emergencyLowLimit = Convert.ToInt32(DeviceProperty("emergency") ?? 0);
            _urgentLowLimit = Convert.ToInt32(DeviceProperty("urgent") ?? 0);
            _normalLowLimit = Convert.ToInt32(DeviceProperty("normal") ?? 0);
            _nonUrgentLowLimit = Convert.ToInt32(DeviceProperty("non_urgent") ?? 0);
        }

        /// <summary>
        /// The priority map node with the lowest priority of each class.
        /// </summary>
        public string GetConfigString()
        {
            return $"<priority_map><emergency>{EmergencyLowLimit}</emergency><urgent>{UrgentLowLimit}</urgent>" +
                   $"<normal>{NormalLowLimit}</normal><non_urgent>{NonUrgentLowLimit}</non_urgent></priority_map>";
        }
    }
}
