/*
 * Plain data holder pairing a DomainValues value with a name.
 */
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class DomainStatus
    {
        public string Name { get; set; }
        public DomainValues Domain { get; set; }
    }
}
