namespace PAConfigModel.Models
{
    /// <summary>
    /// The power sources node of a device; its entries are edited as PowerSource items. All behaviour comes from NodeItem.
    /// </summary>
    public class PowerSourceItem : NodeItem
    {
        public PowerSourceItem(NodeItem parent) : base(parent) { }

        public PowerSourceItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
