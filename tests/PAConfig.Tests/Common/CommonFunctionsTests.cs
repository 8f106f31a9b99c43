using System;
using System.IO;
using System.Xml;
using PACommon;
using Xunit;

namespace PAConfig.Tests.Common
{
    public class CommonFunctionsTests
    {
        // The template text as the endpoint files hold it: {%system_id}/{%device_id} placeholders.
        private const string EndpointTemplate =
            "<?xml version=\"1.0\" encoding=\"utf-16\"?>\n" +
            "<endpoint_data>\n" +
            "<display>{%system_id} {%device_id}</display>\n" +
            "<username>0{%system_id}{%device_id}01</username>\n" +
            "<ab_inherit>0{%system_id}{%device_id}</ab_inherit>\n" +
            "<system_id>{%system_id}{%system_id}</system_id>\n" +
            "<backup_amplifier>{%backupList}</backup_amplifier>\n" +
            "<ip>{%ip_address}</ip>\n" +
            "</endpoint_data>";

        [Fact]
        public void EndpointTemplateGetsIdsOfTheNewDevice()
        {
            var result = CommonFunctions.FormatEndpointConfigString(new StringReader(EndpointTemplate), 3, 1, 2, true, true, false, 0);

            Assert.NotNull(result);
            var xml = result.Item1;
            Assert.Contains("<display>A 3 Backup</display>", xml);
            Assert.Contains("<username>01301</username>", xml);
            Assert.Contains("<ab_inherit>012</ab_inherit>", xml);
            Assert.Contains("<kid>gpo6</kid>", xml);
            Assert.Contains("<ip>0.0.0.0</ip>", xml);
            Assert.DoesNotContain("utf-16", xml);
            Assert.Equal("01301", result.Item2);

            var single = CommonFunctions.FormatEndpointConfigString(new StringReader(EndpointTemplate), 4, 2, false).Item1;
            Assert.Contains("<display> 4</display>", single);
            Assert.DoesNotContain("backup_amplifier", single);
            Assert.Null(CommonFunctions.FormatEndpointConfigString(new StringReader("<display>{5}</display>"), 1, 1, false));
        }

        [Fact]
        public void ServerProfileListsBothControllersOfAnAbSystem()
        {
            var doc = new XmlDocument();
            doc.LoadXml(CommonFunctions.GetDipServersProfile("10.0.0.1", "10.0.0.2", 161, enableSnmp: true));

            var servers = doc.SelectNodes("/profile/config/servers/dip");
            Assert.Equal(2, servers.Count);
            Assert.Equal("B", servers[1]["ab_system"].InnerText);
            Assert.Equal("eth0", doc.SelectSingleNode("//filter[name='SNMP']/iface").InnerText);
            Assert.Equal("none", doc.SelectSingleNode("//filter[name='SSH']/iface").InnerText);
            Assert.Equal("61000:61150", doc.SelectSingleNode("//filter[name='VoIP']/port").InnerText);

            doc.LoadXml(CommonFunctions.GetDipServersProfile("10.0.0.1", null, 161));
            Assert.Equal(1, doc.SelectNodes("/profile/config/servers/dip").Count);
            Assert.Null(doc.SelectSingleNode("//ab_system"));
        }

        [Fact]
        public void FirewallFilterRefusesAMissingNameOrPort()
        {
            Assert.Throws<ArgumentException>(() => CommonFunctions.GetFirewallFilterConfig("", "tcp", "eth0", 22));
            Assert.Throws<ArgumentException>(() => CommonFunctions.GetFirewallFilterConfig("SSH", "tcp", "eth0", 0));
            Assert.Contains("<iface>none</iface>", CommonFunctions.GetFirewallFilterConfig("SSH", "tcp", null, 22));
        }

        [Fact]
        public void InsertConfigItemAddsTheElementOnlyWhereAConfigExists()
        {
            var withConfig = CommonFunctions.InsertConfigItem("<endpoint><config><a/></config></endpoint>", "ntp", "<enabled>true</enabled>");
            Assert.Equal("<endpoint><config><a /><ntp><enabled>true</enabled></ntp></config></endpoint>", withConfig);

            var generic = CommonFunctions.InsertConfigItem("<endpoint><username>1</username></endpoint>", "ntp", "<x/>");
            Assert.DoesNotContain("ntp", generic);
        }

        [Theory]
        [InlineData("9001", 0, true)]
        [InlineData("9251", 0, false)]
        [InlineData("95101", 1, true)]
        [InlineData("95101", 2, false)]
        [InlineData("021304", 0, true)]
        [InlineData("abc", 0, false)]
        public void DirnoRangeFollowsTheDirnoIndex(string dirno, int index, bool expected)
        {
            Assert.Equal(expected, CommonFunctions.DirnoIsInExigoRange(dirno, index));
        }

        [Fact]
        public void ValidatorsAndKidsFollowTheirRules()
        {
            Assert.True(CommonFunctions.IsIpAddressStringValid("192.0.2.255"));
            Assert.False(CommonFunctions.IsIpAddressStringValid("192.0.2.256"));
            Assert.False(CommonFunctions.IsIpAddressStringValid(" "));

            Assert.True(CommonFunctions.GetLineKid(5, 4, out var kid));
            Assert.Equal("ln_out", kid);
            Assert.False(CommonFunctions.GetLineKid(1, 3, out _));

            Assert.Equal("aga_6CD", CommonFunctions.GetAgaKid("9312"));
            Assert.Equal(string.Empty, CommonFunctions.GetAgaKid("9313"));
            Assert.True(CommonFunctions.IsUsernameProgram("95203", 2));
            Assert.False(CommonFunctions.IsUsernameProgram("95203", 1));
            Assert.Equal("//a[b=\"c\"]", CommonFunctions.SanitizeXpath("//a[b='c']"));
        }

        [Fact]
        public void MainVersionIsMajorDotMinorOfTheCommonAssembly()
        {
            var version = typeof(CommonFunctions).Assembly.GetName().Version;
            Assert.Equal($"{version.Major}.{version.Minor}", CommonFunctions.GetEMTMainVersion());
        }
    }
}
