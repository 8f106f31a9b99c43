using System.Text.RegularExpressions;

namespace PAConfigModel.Models
{
    /// <summary>
    /// This class holds/represents Internal and External group call action item and it's related attributes or items
    /// </summary>
    public class ActionCallItem : NodeItem
    {
        private int _dirnoIdx;

        /// <summary>
        /// Creates a new instance of "ActionCallItem", for either internal or external call action.
        /// Mainly created as "dir" nodes, instance has UserName property
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="header"></param>
        /// <param name="dirnoIndex"></param>
        public ActionCallItem(NodeItem parent, string header, int dirnoIndex) : base(parent, header)
        {
            _dirnoIdx = dirnoIndex;
        }

        /// <summary>
        /// UserName property
        /// </summary>
        public string UserName => GetUserName();
                
        /// <summary>
        /// Finds the "username" within the "dir" block.
        /// Used by DndGroup node (2nd level)
        /// </summary>
        private string GetUserName()
        {
            // Matches a five-digit username starting 98 or 99 followed by the dirno index; with
            // index 3, "dir[username='99312']" yields 99312. An index above 9 makes the username
            // longer than five digits.
            var regex = Regex.Match(XPath, @"dir\[username='(9[89]" + _dirnoIdx.ToString() + @"\d{2})'\]");
            if (regex.Success) return regex.Groups[1].Value;
            // Null when the XPath holds no matching dir entry.
            return null;
        }
    }
}
