using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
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
