using System;
using System.Collections.Generic;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// Orders directory entries as GetListData gives them ("a|b|name:number") by the directory
    /// number after the last ':', ascending; entries whose number does not parse compare as text.
    /// </summary>
    class DirnoComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            var xNumber = x?.Substring(x.LastIndexOf(':') + 1);
            var yNumber = y?.Substring(y.LastIndexOf(':') + 1);
            if (long.TryParse(xNumber, out long xValue) && long.TryParse(yNumber, out long yValue))
                return xValue.CompareTo(yValue);

            return string.CompareOrdinal(xNumber, yNumber);
        }
    }
}
