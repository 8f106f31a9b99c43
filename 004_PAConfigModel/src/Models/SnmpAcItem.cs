using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
    /// </summary>
    public class SnmpAcItem : NodeItem
    {
        public SnmpAcItem(NodeItem parent) : base(parent) { }

        public SnmpAcItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
