using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
    /// </summary>
    public class RecorderItem : NodeItem
    {
        public RecorderItem(NodeItem parent) : base(parent) { }

        public RecorderItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
