namespace PAConfigModel.Models
{
    /// <summary>
    /// The PIN codes node of a device; its entries are edited as PinCode items. All behaviour comes from NodeItem.
    /// </summary>
    public class PinCodeItem : NodeItem
    {
        public PinCodeItem(NodeItem parent) : base(parent) { }

        public PinCodeItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
