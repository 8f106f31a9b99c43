using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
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
