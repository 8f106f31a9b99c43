/*
 * Tree node with no state of its own beyond NodeItem.
 */
namespace PAConfigModel.Models
{
    public class AudioLinesItem : NodeItem
    {
        public AudioLinesItem(NodeItem parent) : base(parent) { }
    }
}
