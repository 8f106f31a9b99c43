/*
 * Tree node holding a name, a parent link and a list of child nodes; AddChild creates a child
 * whose Parent points back to this node.
 */
using System.Collections.Generic;
using PAConfigData.Interfaces;

namespace PAConfigData
{
    public class Node : ITreeNode
    {
 

        private string _name;
        
        public Node()
        {
            Children = new List<Node>();
        }

        public Node Parent { get; set; }

        public List<Node> Children { get; private set; }

        /// <summary>
        /// Duplicate names are allowed, and each call appends a new node to the end of Children.
        /// </summary>
        public void AddChild(string name)
        {
            Children.Add(new Node { Name = name, Parent = this });
        }

        public override string ToString()
        {
            return Name;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;
                _name = value;
            }
        }
    }
}
