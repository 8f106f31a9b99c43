using System;
using System.Collections.ObjectModel;

namespace PAConfigModel.Models
{
    /// <summary>
    /// Represents a list of music zones.
    /// </summary>
    public class ZoneList : ObservableCollection<Zone>, ICloneable
    {
        /// <summary>
        /// Shallow copy of the collection object; the zones themselves are not cloned.
        /// </summary>
        public object Clone()
        {
            var clone = new ZoneList();
            foreach (var zone in this)
                clone.Add(zone);
            return clone;
        }
    }
}
