using System.Collections.Generic;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// Orders SIP trunk ids by their number, so "10" follows "9".
    /// </summary>
    class SipTrunkItemComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return int.Parse(x).CompareTo(int.Parse(y));
        }
    }
}
