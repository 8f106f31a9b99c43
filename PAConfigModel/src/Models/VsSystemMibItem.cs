namespace PAConfigModel.Models
{
    /// <summary>
    /// The system MIB (fault and call filter scripts) node of a device. All behaviour comes from NodeItem.
    /// </summary>
    public class VsSystemMibItem : NodeItem
    {
        public VsSystemMibItem(NodeItem parent) : base(parent) { }

        public VsSystemMibItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
