using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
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
