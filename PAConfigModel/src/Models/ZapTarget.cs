using System;

namespace PAConfigModel.Models
{
    /// <summary>
    /// Represents a Zap Target. (Device IP & Device Type)
    /// </summary>
    public class ZapTarget : IComparable, IEquatable<ZapTarget>
    {
        /// <summary>
        /// Device IP address
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// Device type
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// toString override.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return IpAddress + " : " + DeviceType;
        }

        /// <summary>
        /// Function overridden to return well formated IP address sorted Zap Targets
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            var otherZapt = obj as ZapTarget;
            if (otherZapt != null)
            {
                var ipOct3 = int.Parse(IpAddress.Split('.')[2]);
                var otherIpOct3 = int.Parse(otherZapt.IpAddress.Split('.')[2]);
                if (ipOct3 == otherIpOct3)
                {
                    var ipOct4 = int.Parse(IpAddress.Split('.')[3]);
                    var otherIpOct4 = int.Parse(otherZapt.IpAddress.Split('.')[3]);

                    return ipOct4.CompareTo(otherIpOct4);
                }
                return ipOct3.CompareTo(otherIpOct3);
            }

            // Comparing with a different type throws instead of returning an order.
            throw new ArgumentException("Object is not an ZapTarget");
        }

        /// <summary>
        /// Both the address and the device type must match exactly. A null argument or a null field
        /// throws.
        /// </summary>
        public bool Equals(ZapTarget other)
        {
            return IpAddress.Equals(other.IpAddress) && DeviceType.Equals(other.DeviceType);
        }
    }
}
