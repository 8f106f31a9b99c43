using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    /// <summary>
    /// Pairs a display name with a FaultPriority value for selection lists.
    /// </summary>
    public class FaultPriorityLevel
    {
        public string Name { get; set; }
        public FaultPriority Priority { get; set; }
    }
}
