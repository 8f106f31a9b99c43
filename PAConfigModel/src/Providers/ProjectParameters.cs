/*
 * A plain holder of settings with no checks of its own: callers set the values and read them back
 * unchanged. Text settings without an initialiser start as null, numbers at 0 and switches off.
 */
namespace PAConfigData.Providers
{
    /// <summary>
    /// The choices of the new-project wizard that ConfigProjectService.CreateNewProject writes to
    /// config.xml and ConfigProjectFileService.AddDataAsync puts into the new database.
    /// </summary>
    public class ProjectParameters
    {
        public int SystemAid { get; set; }
        public int SystemBid { get; set; }
        public int DirnoRangeIndex { get; set; }
        public string IpAddressA { get; set; }
        public string IpAddressB { get; set; }
        /// <summary>
        /// The values a caller gets when it leaves these four unset.
        /// </summary>
        public string AudioDeviceMode { get; set; } = "Voice";
        public string RackMissingReporting { get; set; } = "in_primary";
        public string PanelsMissingReporting { get; set; } = "in_both";
        public string KitsMissingReporting { get; set; } = "in_both";

        /// <summary>
        /// SNMP and remote access settings. EnableSnmp and EnableSsh are plain flags, and nothing
        /// here ties the other SNMP values to them.
        /// </summary>
        public string Mib2SysName { get; set; }
        public string Mib2SysLocation { get; set; }
        public string Mib2SysContact { get; set; }
        public string SnmpAcCommunity { get; set; }
        public string SnmpAcLevel { get; set; }
        public string SnmpAcNmsIp { get; set; }
        /// <summary>
        /// 161 is the standard SNMP agent port and stays in use unless another port is set.
        /// </summary>
        public ushort SnmpPort { get; set; } = 161;
        public bool SnmpV1 { get; set; }
        public bool SnmpV2c { get; set; }
        public bool EnableSsh { get; set; }
        public bool EnableSnmp { get; set; }

        /// <summary>
        /// Time settings; the server and zone texts are kept even when NtpEnable is false.
        /// </summary>
        public bool NtpEnable { get; set; }
        public string NtpServer1 { get; set; }
        public string NtpServer2 { get; set; }
        public string NtpRegion { get; set; }
        public string NtpZone { get; set; }

        /// <summary>
        /// All monitoring switches start off.
        /// </summary>
        public bool RackEth1Monitoring { get; set; }
        public bool RackEth2Monitoring { get; set; }
        public bool RackACMonitoring { get; set; }
        public bool RackDCMonitoring { get; set; }
        public bool PanelEth1Monitoring { get; set; }
        public bool PanelEth2Monitoring { get; set; }
        public string AmplifierLineVoltage { get; set; }
        public bool ReportFaultsAsWarning { get; set; }

        public bool WiredControlInputs { get; set; }
        public bool WiredAudioInputs { get; set; }
        public string AlphaComIpAddress { get; set; }
        public string AlphaComName { get; set; }

        /// <summary>
        /// Counts of items to create; 0 means none, and a negative number is not rejected here.
        /// </summary>
        public int NumberOfZones { get; set; }
        public int NumberOfAudioMessages { get; set; }
        public int NumberOfAudioPrograms { get; set; }
        public int NumberOfLocalMutes { get; set; }
        public int NumberOfChimes { get; set; }
        public int NumberOfExternalFaultSources { get; set; }
        public int NumberOfFlowires { get; set; }
        public int NumberOfActionCalls { get; set; }
    }
}
