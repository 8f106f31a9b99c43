using System.ComponentModel;

namespace PAConfigModel.Models
{
    /// <summary>
    /// This class holds/represents on_event item and it's related attributes or items
    /// </summary>
    public class ActionCallEventItem : NodeItem
    {
        /// <summary>
        /// Creates a new instance of "on_event" item
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="header"></param>
        /// <param name="onEvent"></param>
        public ActionCallEventItem(NodeItem parent, string header, string onEvent) : base(parent, header)
        {
            // Private setter: the trigger event is fixed once the item is created.
            OnEvent = onEvent;
        }

        /// <summary>
        /// Holds info about when the call action will trigger
        /// </summary>
        [Browsable(false)]
        public string OnEvent { get; private set; }
    }
}
