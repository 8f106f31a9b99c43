/*
 * Pairs a CallTypes value with a display name, both set through the constructor.
 */
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class CallType
    {
        public CallType(string name, CallTypes type) { Name = name; Type = type; }

        public string Name { get; set; }
        public CallTypes Type { get; set; }
    }
}
