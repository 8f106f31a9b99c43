/*
 * Holds one device's display name, user name, IP address, node flag and channel list, and raises
 * PropertyChanged when the address, flag or list is reassigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PAConfigModel.Models
{
    public class AvcDevice : INotifyPropertyChanged, IEquatable<AvcDevice>
    {
        private string _ipAddress;
        private bool _avcNode;
        private List<string> _channels;

        public AvcDevice()
        {
            // Channels starts as an empty list, so callers can add to it without a null check.
            _channels = new List<string>();
        }

        /// <summary>
        /// A property grid shows Name but won't let it be edited; Name and UserName raise no change
        /// notification.
        /// </summary>
        [ReadOnly(true)]
        public string Name { get; set; }

        [Browsable(false)]
        public string UserName { get; set; }

        public string IpAddress
        {
            get { return _ipAddress; }
            // PropertyChanged is raised on every assignment, even when the value is unchanged.
            set
            {
                _ipAddress = value;
                OnPropertyChanged(nameof(IpAddress));
            }
        }

        public bool AvcNode
        {
            get { return _avcNode; }
            set
            {
                _avcNode = value;
                OnPropertyChanged(nameof(AvcNode));
            }
        }

        public List<string> Channels
        {
            get { return _channels; }
            // Only replacing the list notifies; adding or removing channels inside it raises
            // nothing.
            set
            {
                _channels = value;
                OnPropertyChanged(nameof(Channels));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Two devices are equal when their UserName strings match ordinally, whatever their
        /// address or channels.
        /// </summary>
        public bool Equals(AvcDevice other)
        {
            return UserName.Equals(other.UserName);
        }
    }
}
