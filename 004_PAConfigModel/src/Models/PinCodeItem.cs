using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
    /// </summary>
    public class PinCodeItem : NodeItem
    {
        public PinCodeItem(NodeItem parent) : base(parent) { }

        public PinCodeItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
