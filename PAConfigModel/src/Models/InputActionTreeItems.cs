namespace PAConfigModel.Models
{
    // The tree node kinds that the inherited input-action search (ComponentViewModel
    // FindInheritedInputActionItem) walks: dial pads and call elements with their controls and
    // modes, and the input-action type groups above them when grouping by type is on. All
    // behaviour comes from NodeItem.

    public class DialPadItem : NodeItem
    {
        public DialPadItem(NodeItem parent) : base(parent) { }

        public DialPadItem(NodeItem parent, string header, string path) : base(parent, header, path) { }
    }

    public class ControlItem : NodeItem
    {
        public ControlItem(NodeItem parent) : base(parent) { }

        public ControlItem(NodeItem parent, string header, string path) : base(parent, header, path) { }
    }

    public class CallItem : NodeItem
    {
        public CallItem(NodeItem parent) : base(parent) { }

        public CallItem(NodeItem parent, string header, string path) : base(parent, header, path) { }
    }

    public class CallElementItem : NodeItem
    {
        public CallElementItem(NodeItem parent) : base(parent) { }

        public CallElementItem(NodeItem parent, string header, string path) : base(parent, header, path) { }
    }

    public class ModeItem : NodeItem
    {
        public ModeItem(NodeItem parent) : base(parent) { }

        public ModeItem(NodeItem parent, string header, string path) : base(parent, header, path) { }
    }

    public class InputActionTypeItem : NodeItem
    {
        public InputActionTypeItem(NodeItem parent) : base(parent) { }

        public InputActionTypeItem(NodeItem parent, string header, string path) : base(parent, header, path) { }
    }
}
