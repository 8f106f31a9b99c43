/*
 * Finds the first node in a NodeItem tree whose XPath exactly equals a given path. It searches
 * depth-first, checking each node before its children, and records in MaxDepth the deepest level
 * the walk reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAConfigModel.Models;

namespace PAConfigModel.Helpers
{
    public sealed class NodeItemFinder
    {
        private int _maxDepth;
        private int _currentDepth;

        public int MaxDepth => _maxDepth;

        public NodeItem FindMatchingNodes(NodeItem root, string path)
        {
            // The counters are reset on each call, so MaxDepth reflects only the latest search,
            // with the root counted as depth 1.
            _maxDepth = 0;
            _currentDepth = 1;

            NodeItem nodeItem = null;
            // The walk is lazy, so breaking at the first match stops it there, and MaxDepth covers
            // only the nodes visited before the match.
            foreach (var child in findMatchingNodes(root, xpath => xpath != null && xpath.Equals(path)))
            {
                nodeItem = child;
                break;
            }
            return nodeItem;
        }

        private IEnumerable<NodeItem> findMatchingNodes(NodeItem root, Predicate<string> predicate)
        {
            if (predicate?.Invoke(root.XPath) ?? false)
            {
                yield return root;
            }
            if (root.Items != null)
            {
                // Any node with a non-null Items list raises the depth by one while its children
                // are walked, even if the list is empty. For example, a root whose children all
                // have null Items gives MaxDepth 2.
                _currentDepth++;
                _maxDepth = Math.Max(_currentDepth, _maxDepth);
                foreach (var child in root.Items.Where(c => c != null))
                {
                    foreach (var match in findMatchingNodes(child, predicate))
                    {
                        yield return match;
                    }
                }
                _currentDepth--;
            }
        }

    }
}
