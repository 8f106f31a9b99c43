using PAConfigModel.Models;
using System.Collections.Generic;

namespace PAConfig.ViewModel
{
    /// <summary>
    /// Two endpoints are equal only when both user name and display name match.
    /// </summary>
    class DeviceEndpointComparer : IEqualityComparer<DeviceEndpoint>
    {
        public bool Equals(DeviceEndpoint x, DeviceEndpoint y)
        {
            //Check whether the objects are the same object. 
            if (object.ReferenceEquals(x, y))
                return true;

            if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
                return false;

            // Comparison is case-sensitive and ordinal, and two null values in the same field
            // compare equal.
            return x.Username == y.Username && x.DisplayName == y.DisplayName;
        }

        public int GetHashCode(DeviceEndpoint obj)
        {
            if (obj is null)
                return 0;

            int hashUserName = obj.Username == null ? 0 : obj.Username.GetHashCode();

            //Get hash code for the DisplayName field if it is not null.
            int hashDisplayName = obj.DisplayName == null ? 0 : obj.DisplayName.GetHashCode();

            // XOR ignores field order, so ("a","b") and ("b","a") share a hash. Such pairs are
            // still unequal and only collide.
            return hashUserName ^ hashDisplayName;
        }
    }
}
