using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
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
