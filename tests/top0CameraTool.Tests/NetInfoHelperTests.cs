/*
 * Checks the address validators behind the IP config page. Each theory row must be refused by at
 * least one of the MAC, IPv4, mask or gateway checks, and one consistent static setting must pass
 * all four.
 */
using quavoza.top0CameraTool.TOP0CommonTools;
using Xunit;

namespace quavoza.top0CameraTool.Tests
{
    public class NetInfoHelperTests
    {
        /// <summary>
        /// Each row changes one field from an otherwise valid setting, so the row should fail only
        /// because of its marked fault.
        /// </summary>
        [Theory]
        [InlineData("DC:6D:B2:01:02", "192.168.1.20", "255.255.255.0", "192.168.1.1")]   // short MAC
        [InlineData("DC:6D:B2:01:02:GG", "192.168.1.20", "255.255.255.0", "192.168.1.1")] // not hex
        [InlineData("DC:6D:B2:01:02:03", "192.168.1.256", "255.255.255.0", "192.168.1.1")] // octet past 255
        [InlineData("DC:6D:B2:01:02:03", "192.168.1", "255.255.255.0", "192.168.1.1")]     // three octets
        [InlineData("DC:6D:B2:01:02:03", "192.168.1.20", "255.0.255.0", "192.168.1.1")]    // ones not contiguous
        [InlineData("DC:6D:B2:01:02:03", "192.168.1.20", "0.0.0.0", "192.168.1.1")]        // no network
        [InlineData("DC:6D:B2:01:02:03", "192.168.1.20", "255.255.255.0", "192.168.2.1")]  // gateway in another segment
        public void RefusesWhatTheIPConfigPageMustRefuse(string mac, string ip, string mask, string gateway)
        {
            // The four checks are joined with && so the assertion holds if any one refuses, but it
            // does not show which check refused.
            Assert.False(NetInfoHelper.isMACAddr(mac) && NetInfoHelper.isIPv4Addr(ip) && NetInfoHelper.isMaskAddr(mask)
                && NetInfoHelper.CheckIPMaskGateway(mask, gateway, ip));
        }

        [Fact]
        public void PassesAStaticSettingInOneSegment()
        {
            Assert.True(NetInfoHelper.isMACAddr("dc-6d-b2-01-02-03"));
            Assert.True(NetInfoHelper.isIPv4Addr("10.1.200.7"));
            Assert.True(NetInfoHelper.isMaskAddr("255.255.0.0"));
            Assert.True(NetInfoHelper.CheckIPMaskGateway("255.255.0.0", "10.1.0.1", "10.1.200.7"));
        }
    }
}
