using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
    /// </summary>
    public class SipTrunkItem : NodeItem
    {
        public SipTrunkItem(NodeItem parent) : base(parent) { }

        public SipTrunkItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
