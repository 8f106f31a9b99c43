/*
 * Observable collection of NodeItems whose AddRange prepares each incoming node and then adds it.
 * Traverse runs NodeWorker with the given id, which stamps ReportId and calls
 * SetEventHandler(true). Entry, each node and exit are logged at debug level.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Gurock.SmartInspect;

namespace PAConfigModel.Models
{
    /// <summary>
    /// Custom NodeList Observable Collection class.
    /// </summary>
    public class NodeList : ObservableCollection<NodeItem>
    {
        public void AddRange(IEnumerable<NodeItem> range, Guid id)
        {
            SiAuto.Main.EnterMethod(Level.Debug, "AddRange");

            foreach (var node in range)
            {
                SiAuto.Main.LogObject(Level.Debug, "node", node);
                // Stamping happens before Add, so CollectionChanged handlers already see the
                // node's ReportId.
                node.Traverse(NodeWorker, id);
                Add(node);
            }

            SiAuto.Main.LeaveMethod(Level.Debug, "AddRange");
        }

        private static void NodeWorker(int depth, NodeItem node, Guid id)
        {
            node.ReportId = id;
            node.SetEventHandler(true);
        }
    }
}
