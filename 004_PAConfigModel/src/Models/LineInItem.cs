using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
    /// </summary>
    public class LineInItem : NodeItem
    {
        public LineInItem(NodeItem parent) : base(parent) { }

        public LineInItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
