using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    /// <summary>
    /// Represents a Zap destination. (Server IP & Device Type)
    /// </summary>
    public class ZapDestination
    {
        /// <summary>
        /// Pairs a server name with its server type.
        /// </summary>
        public ZapDestination(string Name, ZapServerType Type)
        {
            this.Name = Name;
            this.Type = Type;
        }

        public string Name { get; set; }

        public ZapServerType Type { get; set; }
    }
}
