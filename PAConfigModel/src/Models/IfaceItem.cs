/*
 * A NodeItem subclass with no members beyond a constructor taking the parent.
 */
using PAConfigData;

namespace PAConfigModel.Models
{
    public class IfaceItem : NodeItem
    {
        public IfaceItem(NodeItem parent) : base(parent) { }
    }
}
