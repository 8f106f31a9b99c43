namespace PAConfigModel.Models
{
    /// <summary>
    /// An audio line of a device in the device-type groups; the node that audio programs are
    /// assigned to. All behaviour comes from NodeItem.
    /// </summary>
    public class LineItem : NodeItem
    {
        public LineItem(NodeItem parent) : base(parent) { }

        public LineItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
