/*
 * Treats two AudioSource objects as equal when their UserName strings match, and hashes on
 * UserName alone so that equal objects always share a hash code; null objects are handled before
 * any member access.
 */
using PAConfigModel.Models;
using System.Collections.Generic;

namespace PAConfig.ViewModel
{
    class AudioSourceComparer : IEqualityComparer<AudioSource>
    {
        public bool Equals(AudioSource x, AudioSource y)
        {
            //Check whether the objects are the same object. 
            if (object.ReferenceEquals(x, y))
                return true;

            if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
                return false;

            return x.UserName == y.UserName;
        }

        public int GetHashCode(AudioSource obj)
        {
            if (obj is null)
                return 0;

            // Two null UserNames compare equal in Equals, so both must hash to the same value,
            // here 0.
            int hashUserName = obj.UserName == null ? 0 : obj.UserName.GetHashCode();

            return hashUserName;
        }
    }
}
