namespace PAConfigModel.Models
{
    /// <summary>
    /// The system node, root of the configuration tree (/domain/config). All behaviour comes from NodeItem.
    /// </summary>
    public class SystemItem : NodeItem
    {
        public SystemItem(NodeItem parent) : base(parent) { }

        public SystemItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
