/*
 * A data holder for a name, description, label and FaultPriority level. It has no logic.
 */
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class MsgData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public FaultPriority SysMsgLevel { get; set; }
        public string Label { get; set; }
    }
}
