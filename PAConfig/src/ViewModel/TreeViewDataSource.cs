using System;
using System.Linq;
using PAConfigModel.Models;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// The component tree's items (ComponentViewModel.Nodes). Setting LuaSource, the node list
    /// the repository builds, replaces them with its nodes, stamped with the view model's report id.
    /// </summary>
    public class TreeViewDataSource : NodeList
    {
        private readonly Guid _id;
        private NodeList _luaSource;

        public TreeViewDataSource(Guid id)
        {
            _id = id;
        }

        public NodeList LuaSource
        {
            get { return _luaSource; }
            set
            {
                _luaSource = value;
                Clear();
                if (value != null)
                {
                    AddRange(value.ToList(), _id);
                }
            }
        }
    }
}
