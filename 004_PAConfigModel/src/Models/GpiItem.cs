namespace PAConfigModel.Models
{
    /// <summary>
    /// A general purpose input of an endpoint; the node that input actions are dropped on.
    /// </summary>
    public class GpiItem : NodeItem
    {
        public GpiItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
