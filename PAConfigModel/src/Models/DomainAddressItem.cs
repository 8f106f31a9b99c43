/*
 * Tree node holding a multicast base address and rule as plain strings.
 */
namespace PAConfigModel.Models
{
    public class DomainAddressItem : NodeItem
    {
        public DomainAddressItem(NodeItem parent) : base(parent) { }
        public string MultiCastBaseAddress { get; set; }
        public string MultiCastRule { get; set; }
    }
}
