using System;
using Xunit;

namespace VLANClient.Tests
{
    [Collection("测试网络")]
    public class DHCPTests
    {
        const string MAC = "02:00:00:00:00:11";

        [Fact]
        public void 从DHCP服务器获取配置()
        {
            var config = DHCP.Instance.AutoGetIPConfig("0.0.0.0", MAC);

            int last = int.Parse(config.IP.Substring("10.77.0.".Length));
            Assert.StartsWith("10.77.0.", config.IP);
            // dnsmasq on the test network is expected to lease .50 to .99.
            Assert.InRange(last, 50, 99);
            Assert.Equal("255.255.255.0", config.SubnetMask);
            Assert.Equal("10.77.0.1", config.DefaultGateway);
            Assert.Equal("10.77.0.1", config.DNS);
            Assert.Equal("10.77.0.1", config.DHCPServer);
            // 43200 seconds is 12 hours, allowed off by one second.
            Assert.InRange((config.EndTime - config.StartTime).TotalSeconds, 43200 - 1, 43200 + 1);

            //服务器收不到第一轮的5个DHCPREQUEST（每个318字节），重发DHCPDISCOVER后仍能得到配置
            int exitCode;
            // Bit 2000 of the UDP header is DHCP byte 242, which holds the type value 3 when
            // option 53 comes first. Five requests of 318 bytes make 1590, which stays under the
            // 1700-byte quota, so the sixth passes.
            TestNetwork.Run("nft \"add table ip lost; add chain ip lost in { type filter hook input priority 0; };" +
                " add rule ip lost in udp dport 67 @th,2000,8 3 quota until 1700 bytes drop\"", out exitCode);
            Assert.Equal(0, exitCode);
            try
            {
                Assert.Equal(config.IP, DHCP.Instance.AutoGetIPConfig("0.0.0.0", MAC).IP);
            }
            finally
            {
                // The table is deleted in finally so that later tests do not lose requests.
                TestNetwork.Run("nft delete table ip lost", out exitCode);
            }
        }

        [Fact]
        public void 续租得到确认而范围外的地址被拒()
        {
            var config = DHCP.Instance.AutoGetIPConfig("0.0.0.0", MAC);

            Assert.True(DHCP.Instance.ContinueUse(config.IP, MAC));
            // .200 lies outside the .50 to .99 pool, so the server refuses it.
            Assert.False(DHCP.Instance.ContinueUse("10.77.0.200", MAC));
        }
    }
}
