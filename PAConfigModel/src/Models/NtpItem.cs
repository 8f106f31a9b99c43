using GalaSoft.MvvmLight;
using PAConfigData;
using System;
using System.Linq;
using System.Text;

namespace PAConfigModel.Models
{
    /// <summary>
    /// Time-server settings: whether it is on and which region and zone are used.
    /// </summary>
    public class NtpItem : NodeItem, ICloneable
    {
        public NtpItem(NodeItem parent) : base(parent) { }

        /// <summary>
        /// Returns false for null and for any node that is not an NtpItem, itself included.
        /// </summary>
        public override bool Equals(NodeItem otherItem)
        {
            var same = false;
            if (otherItem is NtpItem)
            {

                NtpItem node = otherItem as NtpItem;

                same = Enabled == node.Enabled &&
                       Region == node.Region &&
                       Zone == node.Zone;


            }
            return same;
        }

        /// <summary>
        /// Return a shallow copy of this object.
        /// </summary>
        /// <returns>
        /// Returns a shallow copy of this object.
        /// </returns>
        public new Object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// returns the string representation of this object in PacketAlert Config format.
        /// </summary>
        /// <returns></returns>
        public string GetConfigString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("<ntp>");
            // Enabled is written as "True" or "False" since nothing is lowercased here, unlike
            // monitoring options; null region or zone give empty elements.
            sb.Append(string.Format("<enabled>{0}</enabled>", enabled));
            sb.Append(string.Format("<region>{0}</region>", region));
            sb.Append(string.Format("<zone>{0}</zone>", zone));
            sb.Append("</ntp>");
            return sb.ToString();
        }

        #region enabled Property

        /// <summary>
        /// The <see cref="Enabled" /> property's name.
        /// </summary>
        public const string EnabledPropertyName = "Enabled";

        bool enabled;

        /// <summary>
        /// Sets and gets the enabled property.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                if (this.enabled == value)
                {
                    return;
                }

                this.enabled = value;
                this.RaisePropertyChanged(EnabledPropertyName);
            }
        }
        #endregion

        #region Region Property

        /// <summary>
        /// The <see cref="Region" /> property's name.
        /// </summary>
        public const string RegionPropertyName = "Region";

        string region;

        /// <summary>
        /// Sets and gets the region property.
        /// </summary>
        public string Region
        {
            get
            {
                return this.region;
            }

            set
            {
                if (this.region == value)
                {
                    return;
                }

                this.region = value;
                this.RaisePropertyChanged(RegionPropertyName);
            }
        }
        #endregion

        #region Zone Property

        /// <summary>
        /// The <see cref="Zone" /> property's name.
        /// </summary>
        public const string ZonePropertyName = "Zone";

        string zone;

        /// <summary>
        /// Sets and gets the zone property.
        /// </summary>
        public string Zone
        {
            get
            {
                return this.zone;
            }

            set
            {
                if (this.zone == value)
                {
                    return;
                }

                this.zone = value;
                this.RaisePropertyChanged(ZonePropertyName);
            }

        }
        #endregion
    }
}
