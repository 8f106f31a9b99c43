/*
 * Treats two NodeItems as equal when their XPaths match from the first "/config/" onward, so
 * anything before that marker is ignored.
 */
using System.Collections.Generic;

namespace PAConfigModel.Models
{
    #region NodeItem Comparer
    internal class NodeItemComparer : IEqualityComparer<NodeItem>
    {
        public bool Equals(NodeItem x, NodeItem y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }

            // For example, "a/config/x" and "b/config/x" are equal. If either path lacks the
            // marker, the pair is unequal, even when both strings are identical.
            var xspaceIndex = x.XPath.IndexOf("/config/");
            var yspaceIndex = y.XPath.IndexOf("/config/");

            if (xspaceIndex == -1 || yspaceIndex == -1)
            {
                return false;
            }

            var xIndex = x.XPath.Substring(xspaceIndex);
            var yIndex = y.XPath.Substring(yspaceIndex);

            return (xIndex == yIndex);
        }

        /// <summary>
        /// Hashes by Header instead of XPath; a null item or null Header hashes to 0.
        /// </summary>
        public int GetHashCode(NodeItem obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return 0;
            }

            return obj.Header != null ? obj.Header.GetHashCode() : 0;
        }
    }
    #endregion
}
