using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
    /// </summary>
    public class SipDeviceItem : NodeItem
    {
        public SipDeviceItem(NodeItem parent) : base(parent) { }

        public SipDeviceItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
