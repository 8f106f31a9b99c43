using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// TODO
    /// </summary>
    public class GuiItem : NodeItem
    {
        public GuiItem(NodeItem parent) : base(parent) { }

        public GuiItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }
    }
}
