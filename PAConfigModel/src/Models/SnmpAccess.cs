/*
 * Plain data pair: a name and the SNMP access level it has.
 */
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class SnmpAccess
    {
        public string Name { get; set; }

        public SnmpAccessLevel Level { get; set; }
    }
}
