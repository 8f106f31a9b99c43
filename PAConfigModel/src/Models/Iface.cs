/*
 * Keeps an interface's editable fields in a struct that Backup, Restore and DropBackup copy as a
 * whole to roll back an edit. It checks the address through IDataErrorInfo. The indexer first
 * checks the a.b.c.d/n form with CidrRegex. When ValidateAddress is itself well formed, it then
 * compares the two networks with SameNetwork, which turns both addresses into 32-bit numbers with
 * ToUInt.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Text.RegularExpressions;

namespace PAConfigModel.Models
{
    /// <summary>
    /// A network interface of a device: its name (eth0, eth1 ...), IPv4 address with prefix
    /// length (a.b.c.d/n) and whether it uses DHCP. ValidateAddress is the controller's address
    /// (a.b.c.d/n); a static address must lie in that network, so the device stays reachable.
    /// EndEdit reports "Iface" so the editor stores the interface.
    /// </summary>
    public class Iface : EditableEntry, IDataErrorInfo, ICloneable
    {
        private static readonly Regex CidrRegex = new Regex(@"^((25[0-5]|2[0-4]\d|[01]?\d{1,2})\.){3}(25[0-5]|2[0-4]\d|[01]?\d{1,2})/(3[0-2]|[012]?\d)$");

        struct IfaceData
        {
            internal string ifaceName;
            internal string description;
            internal string ipAddress;
            internal bool useDhcp;
        }
        private IfaceData ifaceData;
        private IfaceData backupData;

        public Iface() : base("Iface")
        {
            ifaceData.ipAddress = "";
        }

        [Browsable(false)]
        public string IfaceName
        {
            get => ifaceData.ifaceName;
            set
            {
                ifaceData.ifaceName = value;
                OnPropertyChanged(nameof(IfaceName));
            }
        }

        [Display(Name = "Interface"), ReadOnly(true)]
        public string IfaceDescription
        {
            // With no description set, the interface name is shown instead.
            get => ifaceData.description ?? ifaceData.ifaceName;
            set
            {
                ifaceData.description = value;
                OnPropertyChanged(nameof(IfaceDescription));
            }
        }

        [Display(Name = "IP Address")]
        public string IpAddress
        {
            get => ifaceData.ipAddress;
            set
            {
                ifaceData.ipAddress = value;
                OnPropertyChanged(nameof(IpAddress));
            }
        }

        [Display(Name = "Use DHCP")]
        public bool UseDhcp
        {
            get => ifaceData.useDhcp;
            set
            {
                ifaceData.useDhcp = value;
                OnPropertyChanged(nameof(UseDhcp));
            }
        }

        [Browsable(false)]
        public string ValidateAddress { get; set; }

        [Browsable(false)]
        public bool PendingChanges => InTxn && !ifaceData.Equals(backupData);

        #region IDataErrorInfo

        [Browsable(false)]
        public string Error => this[nameof(IpAddress)];

        public string this[string columnName]
        {
            get
            {
                // Only the address column is checked, and it is not checked at all while DHCP is
                // on.
                if (columnName != nameof(IpAddress) || UseDhcp)
                {
                    return null;
                }
                if (string.IsNullOrEmpty(IpAddress) || !CidrRegex.IsMatch(IpAddress))
                {
                    return "Enter the address as a.b.c.d/n";
                }
                // A missing or malformed ValidateAddress skips the network check rather than
                // failing it.
                if (!string.IsNullOrEmpty(ValidateAddress) && CidrRegex.IsMatch(ValidateAddress) && !SameNetwork(IpAddress, ValidateAddress))
                {
                    return "The address is not in the network of " + ValidateAddress;
                }
                return null;
            }
        }

        /// <summary>
        /// True when address lies in the network of reference (both a.b.c.d/n; the prefix length
        /// of reference counts).
        /// </summary>
        private static bool SameNetwork(string address, string reference)
        {
            var prefix = int.Parse(reference.Split('/')[1]);
            var mask = prefix == 0 ? 0u : uint.MaxValue << (32 - prefix);
            return (ToUInt(address) & mask) == (ToUInt(reference) & mask);
        }

        private static uint ToUInt(string cidr)
        {
            var bytes = IPAddress.Parse(cidr.Split('/')[0]).GetAddressBytes();
            // Puts the first octet in the top byte, so masking follows the written address. For
            // first octets of 128 and up the int shift goes negative, but the cast to uint keeps
            // the bits.
            return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        #endregion

        public object Clone() => CloneUnheard();

        protected override void Backup() => backupData = ifaceData;

        protected override void Restore()
        {
            ifaceData = backupData;
            IfaceName = ifaceData.ifaceName;
            IfaceDescription = ifaceData.description;
            IpAddress = ifaceData.ipAddress;
            UseDhcp = ifaceData.useDhcp;
        }

        protected override void DropBackup() => backupData = new IfaceData();
    }
}
