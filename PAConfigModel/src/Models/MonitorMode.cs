/*
 * Pairs a Name string with a MonitoringMode value. It holds no logic.
 */
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class MonitorMode
    {
        public string Name { get; set; }
        public MonitoringMode Mode { get; set; }
    }
}
