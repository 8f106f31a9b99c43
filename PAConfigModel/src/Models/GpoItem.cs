/*
 * Holds one output's settings, each in a field whose setter raises PropertyChanged.
 * GetConfigString turns them into the text of the gpo node. Equals compares the path and the
 * settings, and Clone returns a memberwise copy.
 */
using System;
using System.Globalization;
using System.Text;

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
        private double? _limitHigh;
        private double? _limitLow;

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

        public double? LimitHigh
        {
            get { return _limitHigh; }
            set { _limitHigh = value; RaisePropertyChanged("LimitHigh"); }
        }

        public double? LimitLow
        {
            get { return _limitLow; }
            set { _limitLow = value; RaisePropertyChanged("LimitLow"); }
        }

        /// <summary>
        /// MemberwiseClone copies every field. The strings are immutable and the limits are
        /// nullable values, so setting one of these properties on the copy leaves the original
        /// unchanged.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Compares the output settings of two outputs of the same path.
        /// </summary>
        public override bool Equals(NodeItem other)
        {
            // Kid is not compared, so two outputs at one path with the same delay, modes and
            // limits count as equal whatever their kids.
            var gpo = other as GpoItem;
            return gpo != null && XPath == gpo.XPath && GpoDelay == gpo.GpoDelay && IdleMode == gpo.IdleMode
                && FailMode == gpo.FailMode && LimitHigh == gpo.LimitHigh && LimitLow == gpo.LimitLow;
        }

        /// <summary>
        /// The output's settings for its node; an empty fail mode and unset limits are left out.
        /// </summary>
        public string GetConfigString()
        {
            // Example: Kid k1, IdleMode off, an empty FailMode, GpoDelay 5, LimitHigh 2.5 and no
            // LimitLow give
            // <gpo><kid>k1</kid><idle_mode>off</idle_mode><delay>5</delay><limit_high>2.5</limit_high></gpo>.
            // Kid and idle mode are written even when null, as empty elements.
            var sb = new StringBuilder("<gpo>");
            sb.Append($"<kid>{Kid}</kid><idle_mode>{IdleMode}</idle_mode>");
            if (!string.IsNullOrEmpty(FailMode))
            {
                sb.Append($"<fail_mode>{FailMode}</fail_mode>");
            }
            sb.Append($"<delay>{GpoDelay}</delay>");
            if (LimitHigh.HasValue)
            {
                // The invariant culture keeps the decimal point, so 2.5 is never written as 2,5
                // under a culture that uses a decimal comma.
                sb.Append(string.Format(CultureInfo.InvariantCulture, "<limit_high>{0}</limit_high>", LimitHigh));
            }
            if (LimitLow.HasValue)
            {
                sb.Append(string.Format(CultureInfo.InvariantCulture, "<limit_low>{0}</limit_low>", LimitLow));
            }
            sb.Append("</gpo>");
            return sb.ToString();
        }
    }
}
