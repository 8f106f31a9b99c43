/*
 * Observable collection of endpoints kept in CompareTo order when added through this class.
 */
using System.Collections.ObjectModel;

namespace PAConfigModel.Models
{
    public class EndpointCollection : ObservableCollection<Endpoint>
    {
        public new void Add(Endpoint newEndpoint)
        {
            // Inserts before the first greater item, after any equal ones; reaching Count appends,
            // which covers an empty list.
            for (int i = 0; i <= this.Count; i++)
            {
                if (i == this.Count)
                {
                    base.Add(newEndpoint);
                    break;
                }
                else if (newEndpoint.CompareTo(this[i]) < 0)
                {
                    this.Insert(i, newEndpoint);
                    break;
                }
            }
        }
    }
}
