using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A general purpose output of an endpoint, identified by its kid, with the settings that its
    /// output action gives it.
    /// </summary>
    public class GpoItem : NodeItem, ICloneable
    {
        private string _kid;
        private uint _gpoDelay;
        private string _idleMode;
        private string _failMode;
        private int? _limitHigh;
        private int? _limitLow;

        public GpoItem(NodeItem parent, string header, string path)
            : base(parent, header, path)
        {
        }

        public string Kid
        {
            get { return _kid; }
            set { _kid = value; RaisePropertyChanged("Kid"); }
        }

        public uint GpoDelay
        {
            get { return _gpoDelay; }
            set { _gpoDelay = value; RaisePropertyChanged("GpoDelay"); }
        }

        public string IdleMode
        {
            get { return _idleMode; }
            set { _idleMode = value; RaisePropertyChanged("IdleMode"); }
        }

        public string FailMode
        {
            get { return _failMode; }
            set { _failMode = value; RaisePropertyChanged("FailMode"); }
        }

        public int? LimitHigh
        {
            get { return _limitHigh; }
            set { _limitHigh = value; RaisePropertyChanged("LimitHigh"); }
        }

        public int? LimitLow
        {
            get { return _limitLow; }
            set { _limitLow = value; RaisePropertyChanged("LimitLow"); }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
