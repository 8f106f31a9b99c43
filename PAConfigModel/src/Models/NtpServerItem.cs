/*
 * A NodeItem subclass with no members beyond a constructor taking the parent.
 */
using PAConfigData;

namespace PAConfigModel.Models
{
    public class NtpServerItem : NodeItem
    {
        public NtpServerItem(NodeItem parent) : base(parent) { }


    }
}
