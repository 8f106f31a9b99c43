using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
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
