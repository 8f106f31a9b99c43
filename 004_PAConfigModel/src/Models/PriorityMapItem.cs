using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
    /// </summary>
    public class PriorityMapItem : NodeItem
    {
        public PriorityMapItem(NodeItem parent) : base(parent) { }

        public PriorityMapItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
