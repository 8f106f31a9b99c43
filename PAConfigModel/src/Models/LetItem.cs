/*
 * A NodeItem subclass with no members beyond a constructor taking the parent.
 */
using PAConfigData;

namespace PAConfigModel.Models
{

    public class LetItem : NodeItem
    {
        public LetItem(NodeItem parent) : base(parent) { }
    }
}
