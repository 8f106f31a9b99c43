using PAConfigData.Enums;

namespace PAConfigModel.Models
{
#pragma warning disable CA1040
    /// <summary>
    /// Links a numeric priority with its fault priority level.
    /// </summary>
    public class PaPriority
    {
        public int Priority
        {
            get;
            set;
        }

        public FaultPriorityLevel Level
        {
            get;
            set;
        }
    }
#pragma warning restore CA1040
}
