/*
 * Basic endpoint holding a user name and display name in plain backing fields with no change
 * notification; both stay null until assigned. Base of the amplifier endpoint types.
 */
using PAConfigModel.Interfaces;

namespace PAConfigModel.Models
{
    public class DeviceEndpoint : IEndpointEMT, IEndpoint
    {
        #region Private Fields

        private string _username;
        private string _displayName;

        #endregion Private Fields

        #region Public Properties

        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        #endregion Public Properties
    }
}
