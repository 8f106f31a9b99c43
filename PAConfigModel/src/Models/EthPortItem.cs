namespace PAConfigModel.Models
{
    /// <summary>
    /// The Ethernet switch node of a device; its ports are edited as EthPort items. All behaviour comes from NodeItem.
    /// </summary>
    public class EthPortItem : NodeItem
    {
        public EthPortItem(NodeItem parent) : base(parent) { }

        public EthPortItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
