/*
 * On tree expansion, relabels the first three control input/output children of a 1670 analog
 * amplifier node with their predefined fault roles; creating a new node changes nothing.
 */
using System.Linq;
using PAConfigModel.Interfaces;
using PAConfigModel.Models;

namespace PAConfigModel.Product
{
    internal class Product_tkis_1670 : IProduct
    {
        public void onNew(NodeItem item)
        {
        }

        public void onViewExpand(NodeItem item)
        {
            // Both the child count of at least three and the header text must match, and only the
            // first child whose header contains "Control In/Outputs" is searched.
            if (item.Items.Count >= 3 && item.Header.Contains("1670 Analog Amplifier"))
            {
                var nodeItem = item.Items.FirstOrDefault(v => v.Header.Contains("Control In/Outputs"));
                if (nodeItem != null)
                    foreach (NodeItem c in nodeItem.Items)
                    {
                        // Headers must match exactly, so a header already renamed is left alone on
                        // later expansions.
                        if (c.Header == "CIO_1")
                        {
                            c.Header = "CIO1 - Predefined - Line Fault";
                        }
                        else if (c.Header == "CIO_2")
                        {
                            c.Header = "CIO2 - Predefined - Earth Fault";
                        }
                        else if (c.Header == "CIO_3")
                        {
                            c.Header = "CIO3 - Predefined - Amp Fault";
                        }
                    }
            }
        }
    }
}
