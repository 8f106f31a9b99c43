/*
 * A node item type that passes its parent and header unchanged to NodeItem.
 */
using System;

namespace PAConfigModel.Models
{
    public class EventRuleItem : NodeItem
    {
        public EventRuleItem(NodeItem parent, String header) : base(parent, header) { }
    }
}
