/*
 * Tree node tagged with a DeviceGroupType that is settable without change notification.
 */
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class DeviceGroupItem : NodeItem
    {
        public DeviceGroupItem(NodeItem parent) : base(parent) { }

        public DeviceGroupType DeviceGroupType { get; set; }
    }
}
