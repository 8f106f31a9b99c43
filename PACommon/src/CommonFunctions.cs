using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace PACommon
{
    /// <summary>
    /// Contains generic functions that can be used from different component in the EMT.
    /// Most of these functions relies on <c>XmlDocument.InnerXml</c> as substituteing 
    /// strings are much more difficult in XML document.
    /// </summary>
    public static class CommonFunctions
    {
        private const string ISO_DATE = "yyyy-MM-dd HH':'mm':'ss";

        /// <summary>
        /// Determine if a number is between two values inclusive.
        /// <example>
        /// <c>IsNumberValid(5,3,8)</c> will return true since 5 is between 3 and 8
        /// <c>IsNumberValid(9,3,8)</c> will return false since 9 is outside of 3 and 8
        /// </example>
        /// </summary>
        /// <param name="value">Number to judge</param>
        /// <param name="low">Low margin for valid number</param>
        /// <param name="high">High margin for valid number</param>
        /// <returns><see langword="True"/> if the value is between high and low (inclusive), otherwise <see langword="false"/>.</returns>
        public static bool IsNumberValid(int value, int low, int high)
        {
            if (high < low)
            {
                return false;
            }
            return value >= low &&  value <= high;
        }

        /// <summary>
        /// Checks if the there is a network connection to the given <paramref name="ipAddress"/> and if we can access the device
        /// using the specified <paramref name="credentials"/>.
        /// </summary>
        /// <param name="ipAddress">IP address to the device</param>
        /// <param name="credentials">Credential string. Format: user:password</param>
        /// <param name="errormsg">Error message</param>
        /// <returns><see langword="True"/> if the checks passes, otherwise <see langword="false"/>.</returns>
        public static bool httpAccess(string ipAddress, string credentials, out string errormsg)
        {
            errormsg = "Ok";

            if (string.IsNullOrEmpty(ipAddress) || string.IsNullOrEmpty(credentials))
            {
                return false;
            }

            byte[] byteCredentials = Encoding.Default.GetBytes(credentials);
            string credentialsBasic = Convert.ToBase64String(byteCredentials);

            // Ex: http://10.0.0.20/php/index.php
            var url = "http://" + ipAddress + "/php/index.php";
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.Headers["Authorization"] = "Basic " + credentialsBasic;
            req.Host = ipAddress;

            req.KeepAlive = false;

            req.Timeout = 1000;

            try
            {
                using (var response = (HttpWebResponse) req.GetResponse())
                using (var stream = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                }

                return true;
            }
            catch (WebException wex)
            {
                var status = wex.Status;
                errormsg = wex.Message;
            }
            return false;
        }

        /// <summary>
        /// Tests a string for emptiness.
        /// </summary>
        /// <param name="value">The string to be tested.</param>
        /// <returns><see langword="True"/> if string is <see langword="null"/>, empty or white space, otherwise <see langword="false"/>.</returns>
        /// <remarks>If this method returns <see langword="False"/> it does not guarantee that the <paramref name="value"/> is not <see langword="Null"/>.</remarks>
        public static bool IsStringMissing(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Checks if the value in the given <paramref name="dirno"/>-string is between 9001 and 9250.
        /// </summary>
        /// <param name="dirno">typically a username or display ID</param>
        /// <returns><see langword="True"/> if the <paramref name="dirno"/> value is valid, otherwise <see langword="false"/>.</returns>
        public static bool DirnoIsInExigoRange(string dirno, int dirnoIndex = 0)
        {
            const string strRegexActive = @"^0[1-2][1-5]\d\d\d*[0-4]$"; 

            if (Regex.Match(dirno, strRegexActive).Success)
            {
                return true;
            }

            int dirnoValue;
            if (Int32.TryParse(dirno, out dirnoValue))
            {
                if (IsNumberValid(dirnoValue, 9001, 9250))
                {
                    return true;
                }

                // Include server D
                if (Regex.IsMatch(dirno, $"^94[{dirnoIndex}](0[1-9]|[1-9]\\d)$"))
                {
                    return true;
                }
                if (Regex.IsMatch(dirno, $"^95[{dirnoIndex}](0[1-9]|[1-9]\\d)$"))
                {
                    return true;
                }
                if (Regex.IsMatch(dirno, $"^97[{dirnoIndex}](0[1-9]|[1-9]\\d)$"))
                {
                    return true;
                }
                if (Regex.IsMatch(dirno, $"^93[{dirnoIndex}](0[1-9]|[1-9]\\d)$"))
                {
                    return true;
                }

                if (Regex.IsMatch(dirno, $"^9(8|9)[{dirnoIndex}](0[1-9]|[1-9]\\d)$"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if the value is a valid IP address.
        /// </summary>
        /// <param name="value">IP address string.</param>
        /// <returns><see langword="True"/> if the string is a valid IP address, otherwise <see langword="false"/>.</returns>
        public static bool IsIpAddressStringValid(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                return false;
            }
            var regex = new Regex(@"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            return regex.Match(value).Success;
        }

        /// <summary>
        /// Checks if a given path exists.
        /// </summary>
        /// <param name="path">Path to make a check for.</param>
        /// <returns><see langword="True"/> if the path exists, otherwise <see langword="false"/>.</returns>
        public static bool PathExists(string path)
        {
            var info = new DirectoryInfo(path);
            return info.Exists;
        }

        /// <summary>
        /// Make a copy with the specified channel id from the text in the file <paramref name="sr"/>
        /// </summary>
        /// <param name="sr">File stream reader.</param>
        /// <param name="deviceId">New channel id</param>
        /// <param name="systemId">Channel count</param>
        /// <returns>A formatted XML anyxml string and previous dirno value</returns>
        public static Tuple<string, string> FormatEndpointConfigString(TextReader sr, int deviceId, int systemId)
        {
            return FormatEndpointConfigString(sr, deviceId, systemId, deviceId, true, false, false, 0);
        }

        /// <summary>
        /// Make a copy with the specified channel id from the text in the file <paramref name="sr"/>
        /// </summary>
        /// <param name="sr">File stream reader.</param>
        /// <param name="deviceId">New channel id</param>
        /// <param name="systemId">Channel count</param>
        /// <returns>A formatted XML anyxml string and previous dirno value</returns>
        public static Tuple<string, string> FormatEndpointConfigString(TextReader sr, int deviceId, int systemId, int dirnoIdx)
        {
            return FormatEndpointConfigString(sr, deviceId, systemId, deviceId, true, false, false, dirnoIdx);
        }

        /// <summary>
        /// Make a copy with the specified A/B state from the text in the file <paramref name="sr"/>
        /// </summary>
        /// <param name="sr">File stream reader.</param>
        /// <param name="deviceId">New channel id</param>
        /// <param name="systemId">Channel count</param>
        /// <param name="isABsystem">If A/B system A or B are selected</param>
        /// <returns>The formatted XML anyxml string and previous dirno value</returns>
        public static Tuple<string, string> FormatEndpointConfigString(TextReader sr, int deviceId, int systemId, bool isABsystem)
        {
            return FormatEndpointConfigString(sr, deviceId, systemId, deviceId, isABsystem, false, false, 0);
        }

        /// <summary>
        /// Make a copy with the specified A/B state from the text in the file <paramref name="sr"/>
        /// </summary>
        /// <param name="sr">File stream reader.</param>
        /// <param name="deviceId">New channel id</param>
        /// <param name="systemId">Channel count</param>
        /// <param name="isABsystem">If A/B system A or B are selected</param>
        /// <param name="backupAmplifier">If backup amps are enabled</param>
        /// <returns>The formatted XML anyxml string and previous dirno value</returns>
        public static Tuple<string, string> FormatEndpointConfigString(TextReader sr, int deviceId, int systemId, bool isABsystem, bool backupAmplifier)
        {
            return FormatEndpointConfigString(sr, deviceId, systemId, deviceId, isABsystem, backupAmplifier, 0);
        }

        /// <summary>
        /// Make a copy with the specified A/B state from the text in the file <paramref name="sr"/>
        /// </summary>
        /// <param name="sr">File stream reader.</param>
        /// <param name="deviceId">New channel id</param>
        /// <param name="systemId">Channel count</param>
        /// <param name="isABsystem">If A/B system A or B are selected</param>
        /// <param name="backupAmplifier">If backup amps are enabled</param>
        /// <returns>The formatted XML anyxml string and previous dirno value</returns>
        public static Tuple<string, string> FormatEndpointConfigString(TextReader sr, int deviceId, int systemId, int inheritId, bool isABsystem, bool backupAmplifier, int dirnoIdx)
        {
            return FormatEndpointConfigString(sr, deviceId, systemId, inheritId, isABsystem, backupAmplifier, false, dirnoIdx);
        }

        /// <summary>
        /// Make a copy with the specified A/B state from the text in the file <paramref name="sr"/>
        /// </summary>
        /// <param name="sr">File stream reader.</param>
        /// <param name="deviceId">New channel id</param>
        /// <param name="systemId">Channel count</param>
        /// <param name="isABsystem">If A/B system A or B are selected</param>
        /// <param name="backupAmplifier">If backup amps are enabled</param>
        /// <returns>The formatted XML anyxml string and previous dirno value</returns>
        public static Tuple<string, string> FormatEndpointConfigString(TextReader sr, int deviceId, int systemId, int inheritId, bool isABsystem, bool backupAmplifier, bool lowCostEna, int dirnoIdx)
        {
            var stringBuilder = new StringBuilder();

            string prevDirno = String.Empty;
            string line = "";
            string displayId = deviceId.ToString();
            if (backupAmplifier)
            {
                displayId += " Backup";
            }

            try
            {
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.Contains("<?xml version=\"1.0\" encoding=\"utf-16\"?>"))
                    {
                        continue;
                    }
                    if (!isABsystem && line.Contains("<display>"))
                    {
                        line = line.Replace("{%system_id}", "");
                        line = line.Replace("%device_id", "0");
                        line = string.Format(line, displayId);
                    }
                    else if (isABsystem & line.Contains("<display>"))
                    {
                        line = line.Replace("%system_id", "0");
                        line = line.Replace("%device_id", "1");
                        line = string.Format(line, (systemId % 2 == 0) ? "B" : "A", displayId);
                    }
                    else if (line.Contains("<endpoint>__config#"))
                    {
                        //PSC
                        line = line.Replace("%system_id", "0");
                        line = string.Format(line, (systemId % 2 == 0) ? "B" : "A");
                    }
                    else if (line.Contains("<username>") || line.Contains("<endpoint>"))
                    {
                        line = line.Replace("%system_id", "0");
                        line = line.Replace("%device_id", "1");
                        line = line.Replace("%dirno_idx", "2");
                        line = string.Format(line, systemId, deviceId, dirnoIdx);
                        var number = new Regex(">(\\d+)<");
                        if (string.IsNullOrEmpty(prevDirno))
                        {
                            prevDirno = number.Match(line).Groups[1].Value;
                        }
                    }
                    else if (line.Contains("<ab_inherit>") && inheritId > 0)
                    {
                        line = line.Replace("%system_id", "0");
                        line = line.Replace("%device_id", "1");
                        line = string.Format(line, systemId, inheritId);
                    }
                    else if (line.Contains("<system_id>"))
                    {
                        line = line.Replace("%system_id", "1");
                        line = string.Format(line, systemId, (systemId % 2 == 0) ? "B" : "A");
                    }
                    else if (line.Contains("<backup_disable>") & backupAmplifier)
                    {
                        line = "";
                    }
                    else if (line.Contains("<enable>") & backupAmplifier)
                    {
                        line = "";
                    }
                    else if (line.Contains("<backup_amplifier>"))
                    {
                        if (backupAmplifier && !lowCostEna)
                        {
                            // primary amplifiers
                            line = line.Replace("%backupList", "0");
                            line = string.Format(line,
                                "<active_amp><kid>gpo1</kid></active_amp><active_amp><kid>gpo2</kid></active_amp><active_amp><kid>gpo3</kid></active_amp><active_amp><kid>gpo4</kid></active_amp><active_amp><kid>gpo5</kid></active_amp><active_amp><kid>gpo6</kid></active_amp>");
                        }
                        else if (backupAmplifier & lowCostEna)
                        {
                            // primary amplifiers
                            line = line.Replace("%backupList", "0");
                            line = string.Format(line,
                                "<active_amp><kid>pri1</kid></active_amp><active_amp><kid>pri2</kid></active_amp><active_amp><kid>pri3</kid></active_amp><active_amp><kid>pri4</kid></active_amp><active_amp><kid>pri5</kid></active_amp><active_amp><kid>pri6</kid></active_amp><active_amp><kid>pri7</kid></active_amp><active_amp><kid>pri8</kid></active_amp><active_amp><kid>pri9</kid></active_amp><active_amp><kid>pri10</kid></active_amp><active_amp><kid>pri11</kid></active_amp><active_amp><kid>pri12</kid></active_amp><active_amp><kid>pri13</kid></active_amp><active_amp><kid>pri14</kid></active_amp><active_amp><kid>pri15</kid></active_amp><active_amp><kid>pri16</kid></active_amp>");
                        }
                        else
                        {
                            line = "";
                        }
                    }
                    else
                    {
                        if (line.Contains("%system_id") || line.Contains("%device_id"))
                        {
                            line = line.Replace("%system_id", "0");
                            line = line.Replace("%device_id", "1");
                            line = string.Format(line, systemId, deviceId);
                        }
                        if (line.Contains("%ip_address"))
                        {
                            line = line.Replace("%ip_address", "0");
                            line = string.Format(line, "0.0.0.0");
                        }
                    }
                    stringBuilder.Append(line.Replace("\\n", "\n"));
                }
                return new Tuple<string, string>(stringBuilder.ToString(), prevDirno);
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Make a copy with the specified zone number from the text in the file <paramref name="sr"/>
        /// </summary>
        /// <param name="sr">File stream reader.</param>
        /// <param name="zoneNumber">New zone number</param>
        /// <returns>The formatted XML string</returns>
        public static string FormatZoneConfigString(TextReader sr, int zoneNumber)
        {
            var stringBuilder = new StringBuilder();
            string line = "";
            while ((line = sr.ReadLine()) != null)
            {
                stringBuilder.Append(FormatZoneConfigString(line, zoneNumber));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Replace existing zone number with a new one for the <paramref name="fs"/>-string.
        /// </summary>
        /// <param name="fs">File content of an XML file.</param>
        /// <param name="zoneNumber">New zone number</param>
        /// <returns>The formatted XML string</returns>
        public static string FormatZoneConfigString(string fs, int zoneNumber)
        {
            var newZoneNumber = string.Format(fs, zoneNumber);
            return newZoneNumber;
        }

        /// <summary>
        /// Transform the input xml string to have a readable format (linebreaks and indentation).
        /// </summary>
        /// <param name="xmlString">XML string.</param>
        /// <returns>Formatted XML string.</returns>
        public static string PrettyPrintXmlString(string xmlString)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xmlString);

            using (var sw = new StringWriter())
            {
                doc.Save(sw);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Get the passwd ena domain string.
        /// </summary>
        /// <param name="dirnoXml">XML string containing the directory number list.</param>
        /// <param name="userNames">String list of all device id's in the system.</param>
        /// <param name="groupXml">XML string containing the group configuration.</param>
        /// <returns>The domain user configuration XML string.</returns>
        public static string GetDomainConfig(string dirnoXml, List<string> userNames, string groupXml)
        {
            var sb = new StringBuilder();

            sb.Append("<config>");
            sb.Append("<directory>");
            sb.Append(dirnoXml);
            sb.Append("</directory>");

            sb.Append("<groups>");
            sb.Append(groupXml);

            var innerSb = new StringBuilder();
            foreach (string i in userNames)
            {
                innerSb.Append("<group>" + i + "</group>");
            }

            sb.Append("<group><username>allGroups</username>" + innerSb + "</group>");
            sb.Append("</groups>");

            sb.Append("</config>");

            return sb.ToString();
        }

        /// <summary>
        /// Get the firewall string.
        /// </summary>
        /// <param name="name">Name of the item</param>
        /// <param name="protocol">Protocol (TCP/UDP/...)</param>
        /// <param name="iface">Interface (ETH0/ETH1,...)</param>
        /// <param name="lowPort">Port number (low)</param>
        /// <param name="highPort">Port number (high)</param>
        /// <returns>The firewall XML string.</returns>
        public static string GetFirewallFilterConfig(string name, string protocol, string iface, ushort lowPort, ushort highPort=0)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(protocol) || lowPort == 0)
            {
                throw new ArgumentException("Invalid argument");
            }

            var sb = new StringBuilder();

            sb.Append("<filter>");
            var port = string.Format("{0}{1}", lowPort, highPort > 0 ? string.Format(":{0}", highPort) : "");
            sb.Append("<port>" + port + "</port>");
            sb.Append("<name>" + name + "</name>");
            sb.Append("<protocol>" + protocol + "</protocol>");
            sb.Append("<filter_chain>INPUT</filter_chain>");
            var ifaceName = string.IsNullOrEmpty(iface) ? "none" : iface;
            sb.Append("<iface>" + ifaceName + "</iface>");
            sb.Append("</filter>");

            return sb.ToString();
        }


        /// <summary>
        /// Get the firewall string.
        /// </summary>
        /// <param name="snmpPort">The snmp port number</param>
        /// <param name="enableSSH">Enable SSH access</param>
        /// <param name="enableSnmp">Enable SNMP access</param>
        /// <returns>The firewall XML string.</returns>
        public static string GetFirewallConfig(ushort snmpPort, bool enableSSH, bool enableSnmp)
        {
            var sb = new StringBuilder();

            sb.Append("<os_ip>");
            sb.Append("<firewall>");

            sb.Append(GetFirewallFilterConfig("DIP", "tcp", "eth0", 50001)); //DIP
            sb.Append(GetFirewallFilterConfig("DIP Multicast", "udp", "eth0", 50001));
            sb.Append(GetFirewallFilterConfig("Demo", "tcp", "none", 50010));
            sb.Append(GetFirewallFilterConfig("Discovery", "udp", "eth0", 50002));
            sb.Append(GetFirewallFilterConfig("HTTP", "tcp", "eth0", 80));
            sb.Append(GetFirewallFilterConfig("HTTPS", "tcp", "eth0", 443));
            sb.Append(GetFirewallFilterConfig("Pulse", "udp", "eth0", 5062));
            sb.Append(GetFirewallFilterConfig("SIP", "udp", "eth0", 5060));
            sb.Append(GetFirewallFilterConfig("SNMP", "udp", enableSnmp ? "eth0" : "none", snmpPort));
            sb.Append(GetFirewallFilterConfig("SSH", "tcp", enableSSH ? "eth0" : "none", 22));
            sb.Append(GetFirewallFilterConfig("TFTP Server", "udp", "eth0", 69));
            sb.Append(GetFirewallFilterConfig("VoIP", "udp", "eth0", 61000, 61150));
            sb.Append(GetFirewallFilterConfig("ZAP", "tcp", "eth0", 50004));
            sb.Append(GetFirewallFilterConfig("ZapWeb", "tcp", "eth0", 8080));
            sb.Append(GetFirewallFilterConfig("mDNS", "udp", "eth0", 5353));
            sb.Append(GetFirewallFilterConfig("telnet", "tcp", "none", 23));

            sb.Append("</firewall>");
            sb.Append("</os_ip>");

            return sb.ToString();
        }

        /// <summary>
        /// Get the domain string for the exigo system.
        /// </summary>
        /// <param name="controllerIpAddressA">Controller IP address for primary server</param>
        /// <param name="controllerIpAddressB">Controller IP address for backup server</param>
        /// <param name="snmpPort">SNMP port number</param>
        /// <param name="enableSSH">Allow to enable SSH (Default is false)</param>
        /// <param name="enableSnmp">Allow to enable SNMP (Default is false)</param>
        /// <returns>The exigo profile domain string</returns>
        public static string GetDipServersProfile(string controllerIpAddressA, string controllerIpAddressB, ushort snmpPort, bool enableSSH=false, bool enableSnmp=false)
        {
            var sb = new StringBuilder();
            sb.Append("<profile>");
            sb.Append("<ref>_dip</ref>");
            sb.Append("<priority>-90</priority>");
            sb.Append("<schema>model_exigo_ena2</schema>");
            sb.Append("<config>");
            sb.Append("<servers>");
            sb.Append("<dip>");
            sb.Append("<server>" + controllerIpAddressA + "</server>");
            if (!string.IsNullOrEmpty(controllerIpAddressB))
            {
                sb.Append("<ab_system>A</ab_system>");
                sb.Append("</dip>");
                sb.Append("<dip>");
                sb.Append("<server>" + controllerIpAddressB + "</server>");
                sb.Append("<ab_system>B</ab_system>");
            }
            sb.Append("</dip>");
            sb.Append("</servers>");

            sb.Append(GetFirewallConfig(snmpPort, enableSSH, enableSnmp));

            sb.Append("</config>");
            sb.Append("<destination>allEndpoints</destination>");
            sb.Append("</profile>");
            return sb.ToString();
        }

        /// <summary>
        /// Get the avc config profile. This function is only used for files when we need to update many endpoints.
        /// When updating more than one endpoint, we need to do it like this, since doing a number of profile updates each call 
        /// would be substantially slower.
        /// </summary>
        /// <param name="zone">The zone to use for the AVC profile</param>
        /// <param name="destination">Specify custom destination</param>
        /// <param name="addDefaultAlgorithm">Add default algorithm</param>
        /// <param name="algorithm">Custom algorithm (when not using default)</param>
        /// <param name="receivers">Custom receivers</param>
        /// <returns>The avc profile config string.</returns>
        public static string GetAvcConfigProfile(string zone, string destination, bool addDefaultAlgorithm, string algorithm, string receivers)
        {
            if (string.IsNullOrEmpty(zone))
            {
                throw new ArgumentException("Zone parameter cannot be null");
            }
            var sb = new StringBuilder();
            sb.Append("<profile>");
            sb.Append("<ref>_avc" + zone + "</ref>");
            sb.Append("<priority>-90</priority>");
            sb.Append("<schema>model_exigo_turbine</schema>");
            if (!string.IsNullOrEmpty(destination))
            {
                var endpoints = destination.Split(';');
                foreach (string endpoint in endpoints)
                {
                    sb.Append("<destination>" + endpoint + "</destination>");
                }
            }
            sb.Append(GetAvcConfig(addDefaultAlgorithm, algorithm, receivers));
            sb.Append("</profile>");
            return sb.ToString();
        }


        /// <summary>
        /// Gets the xml for a AVC player config profile.
        /// </summary>
        /// <param name="destination">The destination</param>
        /// <param name="zone">The zone</param>
        /// <param name="debugInDisplay">Enable debuge view</param>
        /// <param name="strategy">The strategy</param>
        /// <returns></returns>
        public static string GetAvcPlayerConfigProfile(string destination, string zone, bool debugInDisplay, string strategy)
        {
            if ((string.IsNullOrEmpty(zone) || string.IsNullOrEmpty(strategy)))
            {
                throw new ArgumentException("Zone parameter cannot be null");
            }
            var sb = new StringBuilder();
            sb.Append("<profile>");
            sb.Append("<ref>_avcPlayer" + zone +"</ref>");
            sb.Append("<priority>-90</priority>");
            sb.Append("<schema>model_exigo_turbine</schema>");
            if (!string.IsNullOrEmpty(destination))
            {
                var endpoints = destination.Split(';');
                foreach (string endpoint in endpoints)
                {
                    sb.Append("<destination>" + endpoint + "</destination>");
                }
            }

            sb.Append("<config>");
            sb.Append("<audio>");
            sb.Append("<avc>");
            sb.Append("<avc_player>");
            sb.Append(string.Format("<debug_in_display>{0}</debug_in_display>", debugInDisplay));
            sb.Append("<remote_selection_strategy>" + strategy + "</remote_selection_strategy>");
            sb.Append("</avc_player>");
            sb.Append("</avc>");
            sb.Append("</audio>");
            sb.Append("</config>");
            sb.Append("</profile>");
            return sb.ToString();
        }

        /// <summary>
        /// Gets the AVC configuration.
        /// </summary>
        /// <param name="addDefaultAlgorithm">Switch to add the default Avc algorithm</param>
        /// <param name="algorithm">Optional Avc algorithm</param>
        /// <param name="receivers">Optional Audio receivers. Can also be a multicast IP address.</param>
        /// <returns>The avc config string.</returns>
        public static string GetAvcConfig(bool addDefaultAlgorithm, string algorithm, string receivers)
        {
            var sb = new StringBuilder();
            sb.Append("<config>");
            sb.Append("<audio>");
            sb.Append("<avc>");
            if (addDefaultAlgorithm)
            {
                sb.Append("<algorithm>");
                sb.Append("<adjust_mode>positive</adjust_mode>");
                sb.Append("<threshold>-4500</threshold>");
                sb.Append("<upper_threshold>-2000</upper_threshold>");
                sb.Append("<attack_rate>100</attack_rate>");
                sb.Append("<decay_rate>100</decay_rate>");
                sb.Append("<hysteresis>300</hysteresis>");
                sb.Append("<far_end_lockout_time>1</far_end_lockout_time>");
                sb.Append("</algorithm>");
            }
            else if (!string.IsNullOrEmpty(algorithm))
            {
                sb.Append(algorithm);
            }
            sb.Append(GetAvcTargetConfig(receivers));
            sb.Append("</avc>");
            sb.Append("</audio>");
            sb.Append("</config>");
            return sb.ToString();
        }

        /// <summary>
        /// Gets the avc target config string
        /// </summary>
        /// <param name="receivers">The string can either be a semi-colon separated 
        /// list of audio receivers or an IP-address for a multicast address.</param>
        /// <returns>The avc target string.</returns>
        public static string GetAvcTargetConfig(string receivers)
        {
            var sb = new StringBuilder();
            sb.Append("<avc_target>");
            sb.Append("<local>false</local>");
            if (!string.IsNullOrEmpty(receivers))
            {
                var endpoints = receivers.Split(';');
                foreach (string endpoint in endpoints)
                {
                    sb.Append("<audiodata_receivers>");
                    sb.Append("<hostname>" + endpoint + "</hostname>");
                    sb.Append("</audiodata_receivers>");
                }
            }
            sb.Append("</avc_target>");
            return sb.ToString();
        }

        /// <summary>
        /// Sets the endpoint address in Endpoint_generic.xml.
        /// </summary>
        /// <param name="avcRemotes">A semi-colon separated list of address of EMG or device serial numbers.</param>
        /// <param name="playerChannels">A semi-colon separated list of player channels (predefined).</param>
        /// <returns>The avc_player string.</returns>
        public static string GetAvcPlayerConfig(string avcRemotes, string playerChannels)
        {
            if (string.IsNullOrEmpty(avcRemotes) || string.IsNullOrEmpty(playerChannels))
            {
                throw new ArgumentException("Parameters cannot be null or empty");
            }

            var sb = new StringBuilder();

            sb.Append("<avc_player>");
            var remotes = avcRemotes.Split(';');
            foreach (string remote in remotes)
            {
                sb.Append("<avc_remotes>");
                sb.Append("<remote_id>" + remote + "</remote_id>");
                sb.Append("<multicast_address></multicast_address>");
                var channels = playerChannels.Split(';');
                foreach (string channel in channels)
                {
                    sb.Append("<audio_channels>");
                    sb.Append("<channel_id>" + channel + "</channel_id>");
                    sb.Append("</audio_channels>");
                }
                sb.Append("</avc_remotes>");
            }
            sb.Append("</avc_player>");
            return sb.ToString();
        }

        /// <summary>
        /// Sets the endpoint address in Endpoint_generic.xml string for use in PSC.
        /// </summary>
        /// <param name="serverIpAddressA">The IP address for server A</param>
        /// <param name="serverIpAddressB">The IP address for server B (optional)</param>
        /// <returns>The psc endpoint string.</returns>
        public static string GetPscEndpointXml(string serverIpAddressA, string serverIpAddressB)
        {
            var sb = new StringBuilder();
            sb.Append("<endpoints>");
            sb.Append("<endpoint>");
            sb.Append("<username>__config#A</username>");
            sb.Append("<config>");
            sb.Append("<ab_system>A</ab_system>");
            sb.Append("<os_ip>");
            sb.Append("<interfaces>");
            sb.Append("<iface>");
            sb.Append("<name>eth1</name>");
            sb.Append("<ipv4_cidr>" + serverIpAddressA + "</ipv4_cidr>");
            sb.Append("</iface>");
            sb.Append("</interfaces>");
            sb.Append("</os_ip>");
            sb.Append("</config>");
            sb.Append("<schema>model_exigo_esc1</schema>");
            sb.Append("<device_type>ESC1</device_type>");
            sb.Append("</endpoint>");
            sb.Append("<endpoint>");
            sb.Append("<username>__config#B</username>");
            sb.Append("<config>");
            sb.Append("<ab_system>B</ab_system>");
            sb.Append("<os_ip>");
            sb.Append("<interfaces>");
            sb.Append("<iface>");
            sb.Append("<name>eth1</name>");
            sb.Append("<ipv4_cidr>" + serverIpAddressB + "</ipv4_cidr>");
            sb.Append("</iface>");
            sb.Append("</interfaces>");
            sb.Append("</os_ip>");
            sb.Append("</config>");
            sb.Append("<schema>model_exigo_esc1</schema>");
            sb.Append("<device_type>ESC1</device_type>");
            sb.Append("</endpoint>");
            sb.Append("</endpoints>");

            return sb.ToString();
        }

        /// <summary>
        /// Get the Mib2 config string.
        /// </summary>
        /// <param name="sysName">The sysName value</param>
        /// <param name="sysLocation">The sysLocation value</param>
        /// <param name="sysContact">The sysContact value</param>
        /// <returns>The mib2 config XML string</returns>
        public static string GetMib2Config(string sysName, string sysLocation, string sysContact)
        {
            var sb = new StringBuilder();
            sb.Append("<mib_2_settings>");

            if (!string.IsNullOrWhiteSpace(sysName))
            {
                sb.Append("<sys_name>" + sysName + "</sys_name>");
            }
            if (!string.IsNullOrWhiteSpace(sysLocation))
            {
                sb.Append("<sys_location>" + sysLocation + "</sys_location>");
            }
            if (!string.IsNullOrWhiteSpace(sysContact))
            {
                sb.Append("<sys_contact>" + sysContact + "</sys_contact>");
            }
            sb.Append("</mib_2_settings>");

            return sb.ToString();
        }

        /// <summary>
        /// Get the Mib2 profile domain string.
        /// </summary>
        /// <param name="sysName">The sysName value.</param>
        /// <param name="sysLocation">The sysLocation value.</param>
        /// <param name="sysContact">The sysContact value.</param>
        /// <returns>The firewall domain string for Exigo profile</returns>
        public static string GetMib2Profile(string sysName, string sysLocation, string sysContact)
        {
            var sb = new StringBuilder();
            sb.Append("<profile>");
            sb.Append("<ref>_mib2</ref>");
            sb.Append("<priority>-90</priority>");
            sb.Append("<schema>model_exigo_ena2</schema>");
            sb.Append("<config>");
            sb.Append("<snmp_settings>");
            sb.Append(GetMib2Config(sysName, sysLocation, sysContact));
            sb.Append("</snmp_settings>");
            sb.Append("</config>");
            sb.Append("<destination>allEndpoints</destination>");
            sb.Append("</profile>");

            return sb.ToString();
        }

        /// <summary>
        /// Get a complete config string from the original file in C# string format.
        /// </summary>
        /// <param name="anyxml">Original contents of the XML file.</param>
        /// <param name="itemName">Config element name to be added.</param>
        /// <param name="configItem">Contents of the config element to be added.</param>
        /// <returns>Manipulated contents of the XML file with the added element.</returns>
        public static string InsertConfigItem(string anyxml, string itemName, string configItem)
        {
            var doc = new XmlDocument();
            doc.LoadXml(anyxml);

            foreach (XmlNode node in doc.FirstChild.ChildNodes)
            {
                //Endpoint_generic.xml has no config element
                if (node.Name == "config")
                {
                    var configurationItem = doc.CreateElement(itemName);
                    configurationItem.InnerXml = configItem;
                    node.AppendChild(configurationItem);
                }
            }

            string result = doc.InnerXml;

            doc = null;
            return result;
        }

        /// <summary>
        /// Generates a string of supported SNMP versions part of config region of xml file
        /// </summary>
        /// <param name="versions">Dictionary of supported SNMP versions</param>
        /// <returns>String with supported SNMP versions</returns>
        public static string GetSnmpVcConfig(Dictionary<string, bool> versions)
        {
            var sb = new StringBuilder();
            sb.Append("<version_control>");
            if (null != versions)
            {
                foreach (var snmpVersion in versions)
                {
                    if (!String.IsNullOrEmpty(snmpVersion.Key))
                    {
                        sb.Append(String.Format("<{0}>{1}</{2}>", snmpVersion.Key, snmpVersion.Value, snmpVersion.Key));
                    }
                }
            }
            sb.Append("</version_control>");

            return sb.ToString();
        }

        /// <summary>
        /// Generates a string with SNMP trap sttings part of config region of xml file
        /// </summary>
        /// <param name="trapReceiver">Trap Receiver address</param>
        /// <param name="informReceiver">Inform Receiver address</param>
        /// <param name="traps">Collection of traps and weither they are enabled or disabled</param>
        /// <returns>String with SNMP trap sttings</returns>
        public static string GetSnmpTrapConfig(string trapReceiver, string informReceiver, Dictionary<string, bool> traps)
        {
            var sb = new StringBuilder();
            sb.Append("<trap_settings>");
            if (!(string.IsNullOrEmpty(trapReceiver)))
            {
                sb.Append("<trap_address>" + trapReceiver + "</trap_address>");
            }
            if (!(string.IsNullOrEmpty(informReceiver)))
            {
                sb.Append("<inform_address>" + informReceiver + "</inform_address>");
            }
            
            if (null != traps)
            {
                sb.Append("<traps>");
                foreach (var trap in traps)
                {
                    if (!String.IsNullOrEmpty(trap.Key))
                    {
                        sb.Append(String.Format("<trap><name>{0}</name><enabled>{1}</enabled></trap>", trap.Key, trap.Value));
                    }
                }
                sb.Append("</traps>");
            }
            sb.Append("</trap_settings>");

            return sb.ToString();
        }

        /// <summary>
        /// Generates a string of Core access control SNMP settings part of config region of xml file
        /// </summary>
        /// <param name="snmpCommunity">Community name</param>
        /// <param name="snmpLevel">Access level (ro or rw)</param>
        /// <param name="snmpNmsIp">IP address of device that can query SNMP agent</param>
        /// <param name="snmpPort">Port number for SNMP communication</param>        
        /// <returns>String with core access control SNMP settings</returns>
        public static string GetSnmpAcConfig(string snmpCommunity, string snmpLevel, string snmpNmsIp, ushort? snmpPort)
        {
            var sb = new StringBuilder();
            sb.Append("<access_control>");
            if (!string.IsNullOrWhiteSpace(snmpCommunity))
            {
                sb.Append("<community>" + snmpCommunity + "</community>");
            }
            if (!string.IsNullOrWhiteSpace(snmpLevel))
            {
                sb.Append("<access>" + snmpLevel + "</access>");
            }
            if (!string.IsNullOrWhiteSpace(snmpNmsIp))
            {
                sb.Append("<nms_ip>" + snmpNmsIp + "</nms_ip>");
            }
            if (snmpPort.HasValue)
            {
                sb.Append(String.Format("<snmp_port>{0}</snmp_port>", snmpPort));
            }
            sb.Append("</access_control>");

            return sb.ToString();
        }

        /// <summary>
        /// Get the Core access control SNMP settings profile domain string.
        /// </summary>
        /// <param name="snmpCommunity">Community name</param>
        /// <param name="snmpLevel">Access level (ro or rw)</param>
        /// <param name="snmpNmsIp">IP address of device that can query SNMP agent</param>
        /// <param name="snmpPort">Port number for SNMP communication</param> 
        /// <param name="versions">Dictionary of supported SNMP versions</param>
        /// <param name="trapReceiver">Trap Receiver address</param>
        /// <param name="informReceiver">Inform Receiver address</param>
        /// <param name="traps">Collection of traps and weither they are enabled or disabled</param>
        /// <returns>The firewall domain string for Exigo profile</returns>
        public static string GetSnmpAcProfile(string snmpCommunity, string snmpLevel, string snmpNmsIp, ushort? snmpPort, Dictionary<string, bool> versions, string trapReceiver, string informReceiver, Dictionary<string, bool> traps)
        {
            var sb = new StringBuilder();
            sb.Append("<profile>");
            sb.Append("<ref>_snmpAC</ref>");
            sb.Append("<priority>-90</priority>");
            sb.Append("<schema>model_exigo_ena2</schema>");
            sb.Append("<config>");
            sb.Append(GetSnmpSettings(snmpCommunity,snmpLevel,snmpNmsIp,snmpPort,versions,trapReceiver,informReceiver,traps));
            sb.Append("</config>");
            sb.Append("<destination>allEndpoints</destination>");
            sb.Append("</profile>");

            return sb.ToString();
        }

        /// <summary>
        /// Get the Snmp settings string.
        /// </summary>
        /// <param name="snmpCommunity">Community name</param>
        /// <param name="snmpLevel">Access level (ro or rw)</param>
        /// <param name="snmpNmsIp">IP address of device that can query SNMP agent</param>
        /// <param name="snmpPort">Port number for SNMP communication</param> 
        /// <param name="versions">Dictionary of supported SNMP versions</param>
        /// <param name="trapReceiver">Trap Receiver address</param>
        /// <param name="informReceiver">Inform Receiver address</param>
        /// <param name="traps">Collection of traps and weither they are enabled or disabled</param>
        /// <returns>The Snmp settings XML string.</returns>
        public static string GetSnmpSettings(string snmpCommunity, string snmpLevel, string snmpNmsIp, ushort? snmpPort, Dictionary<string, bool> versions, string trapReceiver, string informReceiver, Dictionary<string, bool> traps)
        {
            var sb = new StringBuilder();
            sb.Append("<snmp_settings>");
            sb.Append(GetSnmpVcConfig(versions));
            sb.Append(GetSnmpAcConfig(snmpCommunity, snmpLevel, snmpNmsIp, snmpPort));
            sb.Append(GetSnmpTrapConfig(trapReceiver, informReceiver, traps));
            sb.Append("</snmp_settings>");

            return sb.ToString();
        }

        /// <summary>
        /// Get the ntp string.
        /// </summary>
        /// <param name="enabled">NTP enabled.</param>
        /// <param name="region">NTP region.</param>
        /// <param name="zone">NTP zone.</param>
        /// <param name="server1">The NTP primary server.</param>
        /// <param name="server2">The secondary NTP primaryserver.</param>
        /// <returns>The Ntp configuration XML string.</returns>
        public static string GetNtpConfig(bool enabled, string region, string zone, string server1, string server2)
        {
            var sb = new StringBuilder();

            sb.Append("<ntp>");
            sb.Append(string.Format("<enabled>{0}</enabled>", enabled));
            sb.Append("<region>" + region + "</region>");
            sb.Append("<zone>" + zone + "</zone>");
            if (!String.IsNullOrWhiteSpace(server1))
            {
                sb.Append("<server>");
                sb.Append("<hostname>" + server1 + "</hostname>");
                sb.Append("</server>");
            }
            if (!String.IsNullOrWhiteSpace(server2))
            {
                sb.Append("<server>");
                sb.Append("<hostname>" + server2 + "</hostname>");
                sb.Append("</server>");
            }
            sb.Append("</ntp>");

            return sb.ToString();
        }

        /// <summary>
        /// Get the Ntp profile domain config string.
        /// </summary>
        /// <param name="enabled">NTP enabled.</param>
        /// <param name="region">NTP region.</param>
        /// <param name="zone">NTP zone.</param>
        /// <param name="server1">The NTP primaryserver.</param>
        /// <param name="server2">The secondary NTP primaryserver.</param>
        /// <returns>The Ntp domain string for Exigo profile</returns>
        public static string GetNtpProfile(bool enabled, string region, string zone, string server1, string server2)
        {
            var sb = new StringBuilder();
            sb.Append("<profile>");
            sb.Append("<ref>_ntp</ref>");
            sb.Append("<priority>-90</priority>");
            sb.Append("<schema>model_exigo_ena2</schema>");
            sb.Append("<config>");
            sb.Append("<os_ip>");
            sb.Append(GetNtpConfig(enabled, region, zone, server1, server2));
            sb.Append("</os_ip>");
            sb.Append("</config>");
            sb.Append("<destination>allEndpoints</destination>");
            sb.Append("</profile>");

            return sb.ToString();
        }

        /// <summary>
        /// Get supported date formats from
        /// </summary>
        /// <returns>List of support date formats</returns>
        public static List<string> GetDateFormats()
        {
            return new List<string>() {
                "dd/mm/yyyy",
                "yyyy/mm/dd",
                "mm/dd/yy",
                "mm/dd/yyyy",
                "dd.mm.yyyy",
                "d.m.yyyy",
                "yyyy.mm.dd",
                "yyyy-mm-dd",
                "dd-mm-yyyy",
            };
        }

        /// <summary>
        /// Gets a list of the known ENA2200 amplifier modules
        /// </summary>
        /// <returns>ENA2200 amplifier modules</returns>
        public static List<string> GetAmplifiers()
        {
            return new List<string>() { "ENA2200 A1", "ENA2200 B1", "ENA2200 A2", "ENA2200 A3" };
        }

        /// <summary>
        /// Returns the current date and time formatted as "YYYY-MM-DD HH:MM:SS".
        /// </summary>
        /// <returns>
        /// The current date and time formatted as "YYYY-MM-DD HH:MM:SS".
        /// </returns>
        public static string GetCurrentDateTimeString()
        {
            return DateTime.Now.ToString(ISO_DATE);
        }

        /// <summary>
        /// Gets the line voltage values
        /// </summary>
        /// <returns>Collection of line voltage values</returns>
        public static List<string> GetLineVoltageValues()
        {
            return new List<string>() {
                "70 Volt",
                "100 Volt",
            };
        }

        /// <summary>
        /// Gets the clear selection values
        /// </summary>
        /// <returns>Collection of clear selection values</returns>
        public static List<string> GetClearSelectionValues()
        {
            return new List<string>() {
                "Never",
                "Always",
                "On Activity Start",
                "On Activity Stop",
            };
        }

        /// <summary>
        /// Gets the multicast rule values
        /// </summary>
        /// <returns>Collection of multicast rule values</returns>
        public static List<string> GetMulticastRuleValues()
        {
            return new List<string>() {
                "Multiplied unicast",
                "Multicast",
            };
        }

        /// <summary>
        /// Gets the missing reporting labels
        /// </summary>
        /// <returns>Collection of missing reporting labels</returns>
        public static List<string> GetMissingReportingLabels()
        {
            return new List<string>() {
                "In Both",
                "In Primary",
                "None",
            };
        }

        /// <summary>
        /// Gets the audio device mode labels
        /// </summary>
        /// <returns>Collection of audio device mode</returns>
        public static List<string> GetAudioDeviceModeLabels()
        {
            return new List<string>() {
                "Voice",
                "HD Audio",
            };
        }

        /// <summary>
        /// Gets the syslog mode labels
        /// </summary>
        /// <returns>Collection of syslog modes</returns>
        public static List<string> GetSyslogModeLabels()
        {
            return new List<string>() {
                "Minimum",
                "Detailed",
            };
        }

        /// <summary>
        /// Gets the AVC microphone type labels
        /// </summary>
        /// <returns>Collection of supported avc microphone type</returns>
        public static List<string> GetAvcMicrophoneTypeLabels()
        {
            return new List<string>() {
                "Analog Microphone (TKIS)",
                "Digital Electret Microphone (TCIS)",
            };
        }

        /// <summary>
        /// Gets the audio codec labels
        /// </summary>
        /// <returns>Collection of audio codec labels</returns>
        public static List<string> GetAudioCodecLabels()
        {
            return new List<string>() {
                "Default",
                "G.722",
            };
        }

        /// <summary>
        /// Gets the Line-in microphone type labels
        /// </summary>
        /// <returns>Collection of microphone type labels</returns>
        public static List<string> GetLineInTypeLabels()
        {
            return new List<string>() {
                "Microphone Input",
                "Line Input",
            };
        }

        /// <summary>
        /// Gets the impedance labels
        /// </summary>
        /// <returns>Collection impedance types</returns>
        public static List<string> GetImpedanceLabels()
        {
            return new List<string>() {
                "High Impedance",
                "600 ohm",
            };
        }

        /// <summary>
        /// Find the current commit version in the assembly
        /// </summary>
        /// <returns>Commit version</returns>
        public static string GetCommitVersion()
        {
            var metaAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyMetadataAttribute), false);
            if (metaAttributes == null)
            {
                return null;
            }

            var commitVersion = metaAttributes.Select(v => (AssemblyMetadataAttribute) v).FirstOrDefault(v => v.Key == "GIT_COMMIT");

            return commitVersion?.Value;
        }

        /// <summary>
        /// Get the version of the Server software
        /// </summary>
        /// <returns>Server version</returns>
        public static string GetZapVersion()
        {
            var version = string.Empty;
            var versionFileInfo = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                    @"Daltelix Syririx\Exigo",
                                                    GetEMTMainVersion(),
                                                    @"Schemas\ZAP_VERSION"));

            if (versionFileInfo.Exists)
            {
                using (var reader = versionFileInfo.OpenText())
                {
                    version = reader.ReadToEnd();
                }
            }
            return version;
        }

        /// <summary>
        /// Get the version of the ExigoMaintenance Tool
        /// </summary>
        /// <returns></returns>
        public static string GetEMTVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Get the version of the ExigoMaintenance Tool
        /// </summary>
        /// <returns>Maintenance tool main version (major.minor)</returns>
        public static string GetEMTMainVersion()
        {
            var emtVersion = Assembly.GetExecutingAssembly().GetName().Version;
            return String.Format("{0}.{1}",emtVersion.Major, emtVersion.Minor);

       }

        /// <summary>
        /// Get the line kid based on the given line number and device type
        /// </summary>
        /// <param name="deviceType">Device type</param>
        /// <param name="lineNumber">The syririx line number</param>
        /// <param name="kid">The generated kid</param>
        /// <returns><see langword="True"/> if the Kid was successfully generated, otherwise <see langword="false"/>.</returns>
        public static bool GetLineKid(int deviceType, int lineNumber, out string kid)
        {
            kid = string.Empty;
            switch (deviceType)
            {
                case 2: //Klinket
                case 3: //Ena2200S
                    if (lineNumber == 3) kid = "ch1";
                    if (lineNumber == 4) kid = "ch2";
                    break;

                case 5: //Line In KIT
                    if (lineNumber == 3) kid = "amp";
                    if (lineNumber == 4) kid = "ln_out";
                    if (lineNumber == 0) kid = "amp"; //Extended
                    break;

                case 1: //Processor
                default:
                    break;
            }
            return !string.IsNullOrEmpty(kid);
        }

        /// <summary>
        /// Checks if the provided username complies with the username pattern for programs.
        /// </summary>
        /// <param name="username">Username for a target with username field in its xml</param>
        /// <param name="dirnoIndex">The directory number index</param>
        /// <returns><see langword="True"/> if the username refers to a program username, otherwise <see langword="false"/>.</returns>
        public static bool IsUsernameProgram(string username, int dirnoIndex=0)
        {
            if (!string.IsNullOrEmpty(username))
            {
                var pattern = $"95{dirnoIndex}\\d{{2}}"; // username pattern
                var r = new Regex(pattern);
                return r.IsMatch(username);
            }
            return false;
        }


        /// <summary>
        /// Gets a string for configuring the (ENA2200) SC-C-I gpis available.
        /// </summary>
        /// <returns>XML string for configuring GPIs.</returns>
        public static string GetEnaSscCIConfig()
        {
            var sb = new StringBuilder();
            sb.Append("<gpis>");

            sb.Append("<gpi>");
            sb.Append("<kid>gpi1</kid>");
            sb.Append("<monitored>false</monitored>");
            sb.Append("<on_action/>");
            sb.Append("<off_action/>");
            sb.Append("<thresholds>");
            sb.Append("<limit_low_open>0.9</limit_low_open>");
            sb.Append("</thresholds>");
            sb.Append("</gpi>");

            sb.Append("<gpi>");
            sb.Append("<kid>gpi2</kid>");
            sb.Append("<monitored>false</monitored>");
            sb.Append("<on_action/>");
            sb.Append("<off_action/>");
            sb.Append("<thresholds>");
            sb.Append("<limit_low_open>0.9</limit_low_open>");
            sb.Append("</thresholds>");
            sb.Append("</gpi>");

            sb.Append("<gpi>");
            sb.Append("<kid>gpi3</kid>");
            sb.Append("<monitored>false</monitored>");
            sb.Append("<on_action/>");
            sb.Append("<off_action/>");
            sb.Append("<thresholds>");
            sb.Append("<limit_low_open>0.9</limit_low_open>");
            sb.Append("</thresholds>");
            sb.Append("</gpi>");

            sb.Append("<gpi>");
            sb.Append("<kid>gpi4</kid>");
            sb.Append("<monitored>false</monitored>");
            sb.Append("<on_action/>");
            sb.Append("<off_action/>");
            sb.Append("<thresholds>");
            sb.Append("<limit_low_open>0.9</limit_low_open>");
            sb.Append("</thresholds>");
            sb.Append("</gpi>");

            sb.Append("<gpi>");
            sb.Append("<kid>gpi5</kid>");
            sb.Append("<monitored>false</monitored>");
            sb.Append("<on_action/>");
            sb.Append("<off_action/>");
            sb.Append("<thresholds>");
            sb.Append("<limit_low_open>0.9</limit_low_open>");
            sb.Append("</thresholds>");
            sb.Append("</gpi>");

            sb.Append("<gpi>");
            sb.Append("<kid>gpi6</kid>");
            sb.Append("<monitored>false</monitored>");
            sb.Append("<on_action/>");
            sb.Append("<off_action/>");
            sb.Append("<thresholds>");
            sb.Append("<limit_low_open>0.9</limit_low_open>");
            sb.Append("</thresholds>");
            sb.Append("</gpi>");

            sb.Append("</gpis>");

            return sb.ToString();
        }

        /// <summary>
        /// Gets a string for configuring the (Klinkel) SC-C-I gpis available.
        /// </summary>
        /// <returns>XML string for configuring GPIs.</returns>
        public static string GetKitCIConfig()
        {
            var sb = new StringBuilder();
            sb.Append("<gpios>");

            sb.Append("<gpio>");
            sb.Append("<kid>gpio1</kid>");
            sb.Append("<gpio_type>gpi</gpio_type>");
            sb.Append("<monitored>false</monitored>");
            sb.Append("<on_action/>");
            sb.Append("<off_action/>");
            sb.Append("</gpio>");

            sb.Append("<gpio>");
            sb.Append("<kid>gpio2</kid>");
            sb.Append("<monitored>false</monitored>");
            sb.Append("<on_action/>");
            sb.Append("<off_action/>");
            sb.Append("</gpio>");

            sb.Append("<gpio>");
            sb.Append("<kid>gpio3</kid>");
            sb.Append("<monitored>false</monitored>");
            sb.Append("<on_action/>");
            sb.Append("<off_action/>");
            sb.Append("</gpio>");

            sb.Append("<gpio>");
            sb.Append("<kid>gpio4</kid>");
            sb.Append("<monitored>false</monitored>");
            sb.Append("<on_action/>");
            sb.Append("<off_action/>");
            sb.Append("</gpio>");

            sb.Append("<gpio>");
            sb.Append("<kid>gpio5</kid>");
            sb.Append("<monitored>false</monitored>");
            sb.Append("<on_action/>");
            sb.Append("<off_action/>");
            sb.Append("</gpio>");

            sb.Append("<gpio>");
            sb.Append("<kid>gpio6</kid>");
            sb.Append("<monitored>false</monitored>");
            sb.Append("<on_action/>");
            sb.Append("<off_action/>");
            sb.Append("</gpio>");

            sb.Append("</gpios>");

            return sb.ToString();
        }

        /// <summary>
        /// Get a string for configuring the (ENA2200) Line in inputs 
        /// </summary>
        /// <param name="ln1_username">Username to set for line-in 1</param>
        /// <param name="ln2_username">Username to set for line-in 2</param>
        /// <returns>XML string for defining target username for line-in</returns>
        public static string GetEnaSscLineInConfig(string ln1_username, string ln2_username)
        {
            var sb = new StringBuilder();
            sb.Append("<lines>");

            if (!string.IsNullOrEmpty(ln1_username))
            {
                sb.Append("<line>");
                sb.Append("<kid>ln1</kid>");
                sb.Append("<username>" + ln1_username + "</username>");
                sb.Append("<recorder>");
                sb.Append("<device>line_input</device>");
                sb.Append("</recorder>");
                sb.Append("<pilot_tone_sensing_enable>false</pilot_tone_sensing_enable>");
                sb.Append("<gain>0</gain>");
                sb.Append("<ph_mic_enable>false</ph_mic_enable>");
                sb.Append("<ph_mic_monitor_enable>false</ph_mic_monitor_enable>");
                sb.Append("<ph_mic_thresholds>");
                sb.Append("<current_connected_min>350</current_connected_min>");
                sb.Append("<voltage_connected_min>1300</voltage_connected_min>");
                sb.Append("</ph_mic_thresholds>");
                sb.Append("<impedance>high_imp</impedance>");
                sb.Append("</line>");
            }

            if (!string.IsNullOrEmpty(ln2_username))
            {
                sb.Append("<line>");
                sb.Append("<kid>ln2</kid>");
                sb.Append("<username>" + ln2_username + "</username>");
                sb.Append("<pilot_tone_sensing_enable>false</pilot_tone_sensing_enable>");
                sb.Append("<gain>0</gain>");
                sb.Append("<impedance>high_imp</impedance>");
                sb.Append("</line>");
            }
            sb.Append("</lines>");

            return sb.ToString();
        }

        /// <summary>
        /// Get a string for configuring the (Klinkel) Line in inputs 
        /// </summary>
        /// <param name="ln_username">Username to set for line-in kit</param>
        /// <returns>XML string for defining target username for line-in</returns>
        public static string GetKitLineInConfig(string ln_username)
        {
            var sb = new StringBuilder();
            sb.Append("<lines>");

            sb.Append("<line>");
            sb.Append("<kid>mic</kid>");
            sb.Append("<username>" + ln_username + "</username>");
            sb.Append("<recorder>");
            sb.Append("<gain>-16</gain>");
            sb.Append("</recorder>");
            sb.Append("<audio>");
            sb.Append("<agc>");
            sb.Append("<mode>disabled</mode>");
            sb.Append("</agc>");
            sb.Append("</audio>");
            sb.Append("</line>");

            sb.Append("</lines>");

            return sb.ToString();
        }

        /// <summary>
        /// Gets a string for configuring a line in any device type.
        /// </summary>
        /// <param name="mic">The target username of the microphone input.</param>
        /// <param name="ln_in">The target username of the line in input.</param>
        /// <returns>A xml formated string for linein configuration</returns>
        public static string GetExtendedKitLineInConfig(string mic, string ln_in)
        {
            var sb = new StringBuilder();
            sb.Append("<lines>");

            if (!string.IsNullOrEmpty(mic))
            {
                sb.Append("<line>");
                sb.Append("<kid>mic</kid>");
                sb.Append("<username>" + mic + "</username>");
                sb.Append("<recorder>");
                sb.Append("<device>mic_input</device>");
                sb.Append("<gain>-16</gain>");
                sb.Append("</recorder>");
                sb.Append("<audio>");
                sb.Append("<agc>");
                sb.Append("<mode>disabled</mode>");
                sb.Append("</agc>");
                sb.Append("</audio>");
                sb.Append("</line>");
            }

            if (!string.IsNullOrEmpty(ln_in))
            {
                sb.Append("<line>");
                sb.Append("<kid>ln_in</kid>");
                sb.Append("<username>" + ln_in + "</username>");
                sb.Append("<recorder>");
                sb.Append("<device>line_input</device>");
                sb.Append("<gain>-16</gain>");
                sb.Append("</recorder>");
                sb.Append("<audio>");
                sb.Append("<agc>");
                sb.Append("<mode>disabled</mode>");
                sb.Append("</agc>");
                sb.Append("</audio>");
                sb.Append("</line>");
            }

            sb.Append("</lines>");

            return sb.ToString();
        }

        /// <summary>
        /// Get line configuration xml
        /// </summary>
        /// <param name="kid">Line KID</param>
        /// <param name="username">Target username for the line</param>
        /// <param name="primaryZone">Primary zone name</param>
        /// <returns>XML string for defing line configuration</returns>
        public static string GetEnaChannelConfig(string kid, string username, string primaryZone)
        {
            var sb = new StringBuilder();
            sb.Append("<line>");

            sb.Append("<kid>" + kid + "</kid>");
            sb.Append("<username>" + username + "</username>");
            if (!String.IsNullOrEmpty(primaryZone))
            {
                sb.Append("<zone>" + primaryZone + "</zone>");
            }

            sb.Append("<auto_mute></auto_mute>");
            sb.Append("<lets></lets>"); //REV4
            sb.Append("<slm_thresholds>");
            sb.Append("<monitor_signal>");
            sb.Append("<kid>ground_fault</kid>");
            sb.Append("<level_min>245</level_min>");
            sb.Append("<level_max>255</level_max>");
            sb.Append("</monitor_signal>");
            sb.Append("<monitor_signal>");
            sb.Append("<kid>pilot_current</kid>");
            sb.Append("<level_min>245</level_min>");
            sb.Append("<level_max>255</level_max>");
            sb.Append("</monitor_signal>");
            sb.Append("<monitor_signal>");
            sb.Append("<kid>pilot_phase</kid>");
            sb.Append("<level_min>245</level_min>");
            sb.Append("<level_max>255</level_max>");
            sb.Append("</monitor_signal>");
            sb.Append("<monitor_signal>");
            sb.Append("<kid>pilot_voltage</kid>");
            sb.Append("<level_min>245</level_min>");
            sb.Append("<level_max>255</level_max>");
            sb.Append("</monitor_signal>");
            sb.Append("</slm_thresholds>");
            sb.Append("<monitoring_options></monitoring_options>"); //REV4
            sb.Append("</line>");

            return sb.ToString();
        }

        /// <summary>
        /// Get a list of the known ntp timezone regions.
        /// </summary>
        /// <returns>Ntp timezone regions.</returns>
        public static List<string> GetNtpRegions()
        {
            var regions = new List<string>() {
                "US",
                "Etc",
                "Asia",
                "Arctic",
                "Canada",
                "Brazil",
                "America",
                "Universal",
                "Antarctica",
                "Europe",
                "Australia",
                "Pacific",
                "Chile",
                "Indian",
                "Mexico",
                "Atlantic",
                "Africa",
            };

            regions.Sort();
            return regions;
        }


        /// <summary>
        /// Replace ' with " to make the xpath expression usable.
        /// </summary>
        /// <param name="xpath">The xpath string to sanitize.</param>
        /// <returns>The sanitized string.</returns>
        public static string SanitizeXpath(string xpath)
        {
            if (!string.IsNullOrEmpty(xpath))
            {
                return xpath.Replace('\'', '"');
            }
            return xpath;
        }


        /// <summary>
        /// Extension to capitalize the first letter in a string.
        /// </summary>
        /// <param name="s">The string to capitalize.</param>
        /// <returns>The string with the first letter capitalized.</returns>
        public static string FirstLetterToUpperCase(this string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                throw new ArgumentException("There is no first letter");
            }

            char[] a = s.ToCharArray();
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }

        /// <summary>
        /// Return a xml string of dir with the given parameters
        /// </summary>
        /// <param name="callNumber">Directory number to call</param>
        /// <param name="dirnoIndex">Directory number index</param>
        /// <param name="dirnoPrefix">Directory number prefix</param>
        /// <returns>Xml formated config string</returns>
        public static string GetActivCallDirno(int callNumber, int dirnoIndex, int dirnoPrefix = 98)
        {
            var sb = new StringBuilder();
            sb.Append("<dir>");
            sb.Append("<feature>action</feature>");
            sb.Append(string.Format("<username>{0}{1}{2:00}</username>", dirnoPrefix, dirnoIndex, callNumber));
            sb.Append(string.Format("<display>{0}{1}{2:00}</display>", dirnoPrefix, dirnoIndex, callNumber));

            sb.Append("<action>");
            sb.Append("<kid>1</kid>");
            sb.Append("<on_event>connect</on_event>");
            sb.Append("</action>");

            sb.Append("<action>");
            sb.Append("<kid>2</kid>");
            sb.Append("<on_event>disconnect</on_event>");
            sb.Append("</action>");

            sb.Append("</dir>");
            return sb.ToString();
        }

        /// <summary>
        /// Gets the kid based on the target username.
        /// </summary>
        /// <param name="username">The selected target username.</param>
        /// <returns>The generated kid or an empty string if unsuccessful</returns>
        public static string GetAgaKid(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return string.Empty;
            }

            var number = int.Parse(username.Substring(username.Length - 2));

            var kid = string.Empty;
            switch (number)
            {
                case 1:

                    kid = "aga_1AB";
                    break;
                case 2:
                    kid = "aga_1CD";
                    break;
                case 3:
                    kid = "aga_2AB";
                    break;
                case 4:
                    kid = "aga_2CD";
                    break;
                case 5:
                    kid = "aga_3AB";
                    break;
                case 6:
                    kid = "aga_3CD";
                    break;
                case 7:
                    kid = "aga_4AB";
                    break;
                case 8:
                    kid = "aga_4CD";
                    break;
                case 9:
                    kid = "aga_5AB";
                    break;
                case 10:
                    kid = "aga_5CD";
                    break;
                case 11:
                    kid = "aga_6AB";
                    break;
                case 12:
                    kid = "aga_6CD";
                    break;
                default:
                    break;
            }
            return kid;
        }
        /// <summary>
        /// Sets the server IP-address of a system by creating a local xml file with the following format.
        /// </summary>
        /// <param name="serverIpAddress">The Ip-address of the system server</param>
        /// <param name="ab_system_element">The system element to use</param>
        /// <returns>The dip profile string.</returns>
        public static string CreateServerProfileXml(
            string serverIpAddress,
            string ab_system_element)
        {
            var sb = new StringBuilder();

            sb.Append("<profile>");
            sb.Append("<ref>_dip</ref>");
            sb.Append("<schema>model_exigo_ena2</schema>");
            sb.Append("<priority>-90</priority>");
            sb.Append("<config>");
            sb.Append("<servers>");
            sb.Append("<dip>");
            sb.Append("<server>" + serverIpAddress + "</server>");
            if (!string.IsNullOrEmpty(ab_system_element))
            {
                sb.Append(ab_system_element);
            }
            sb.Append("</dip>");
            sb.Append("</servers>");
            sb.Append("</config>");
            sb.Append("<destination>allEndpoints</destination>");
            sb.Append("</profile>");
            return sb.ToString();
        }

        /// <summary>
        /// Generates the PSC endpoint xml string.
        /// </summary>
        /// <param name="serverIpAddress">Server controller ip-address</param>
        /// <param name="ab_system">The AB-system</param>
        /// <param name="ab_system_element">The system element to use</param>
        /// <returns>The endpoint string.</returns>
        public static string CreatePscEndpointXml(
            string serverIpAddress,
            string ab_system,
            string ab_system_element)
        {
            var sb = new StringBuilder();

            sb.Append("<endpoint>");
            sb.Append("<username>__config#" + ab_system + "</username>");
            sb.Append("<config>");
            sb.Append(ab_system_element);
            sb.Append("<os_ip>");
            sb.Append("<interfaces>");
            sb.Append("<iface>");
            sb.Append("<name>eth1</name>");
            sb.Append("<ipv4_cidr>" + serverIpAddress + "</ipv4_cidr>");
            sb.Append("</iface>");
            sb.Append("</interfaces>");
            sb.Append("</os_ip>");
            sb.Append("</config>");
            sb.Append("<schema>model_exigo_esc1</schema>");
            sb.Append("<device_type>ESC1</device_type>");
            sb.Append("</endpoint>");
            return sb.ToString();
        }


        /// <summary>
        /// Get trap collection with default names and set them to disabled.
        /// </summary>
        /// <returns>Collection of disabled traps</returns>
        public static Dictionary<string, bool> GetDefaultTraps()
        {
            return new Dictionary<string, bool> {
                {"Missing Amplifier Module",false },
                {"PSU Voltage Fault",false },
                {"Amplifier Shutdown",false },
                {"Speaker Line Monitoring Fault",false },
                {"Overtemperature",false },
                {"Amplifier Disabled",false },
                {"Fuse Broken",false },
                {"RCO Fault",false },
                {"RCI Fault",false },
                {"Line In Fault",false },
                {"Selected Line Voltage Fault",false },
                {"Cooling Fan Fault",false },
                {"LET Fault",false },
                {"AC Power Fault",false },
                {"DC Power Fault",false },
                {"Microphone Error",false },
                {"Missing EMBDR Module",false },
                {"Software Fault",false },
                {"ETH Port Disconnected",false },
		    };
        }

        /// <summary>
        /// Get the license feature based on the license hash
        /// </summary>
        /// <param name="feature">The license hash</param> 
        /// <returns>License Feature</returns>
        public static string GetLicenseDescription(string feature)
        {
            string desc = "";

            switch (feature)
            {
                // hash values
                case "alphanet": desc = "IP AlphaNet Lines"; break;
                case "sip_trunk": desc = "SIP Trunk Lines"; break;
                case "stations": desc = "IP Stations"; break;
                case "sip_stations": desc = "SIP Stations"; break;
                case "opc": desc = "OPC server"; break;
                case "billing": desc = "Billing"; break;
                case "crm5": desc = "CRM5 Stations"; break;
                case "voice": desc = "Voice support"; break;
                case "recall": desc = "ReCall"; break;
                case "softclients": desc = "SoftClient"; break;
                case "recording": desc = "Recording"; break;
                case "ipario": desc = "IP ARIO audio"; break;
                case "hq_audio": desc = "High Quality Audio"; break;
                case "ena": desc = "Amplifier Channels"; break;
                case "avc": desc = "Automatic Volume Control"; break;
                case "emt_monitoring": desc = "EMT Monitoring"; break;  
                case "if_enabled": desc = "InterFace Enabled"; break;
                case "icxcore_x64": desc = "Allow running on the x86-64"; break;

                // name
                default: desc = "Unknown"; break;
            }

            return desc;
        }
    }
}
