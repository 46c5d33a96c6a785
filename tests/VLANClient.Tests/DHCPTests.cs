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
            Assert.InRange(last, 50, 99);
            Assert.Equal("255.255.255.0", config.SubnetMask);
            Assert.Equal("10.77.0.1", config.DefaultGateway);
            Assert.Equal("10.77.0.1", config.DNS);
            Assert.Equal("10.77.0.1", config.DHCPServer);
            Assert.InRange((config.EndTime - config.StartTime).TotalSeconds, 43200 - 1, 43200 + 1);
        }

        [Fact]
        public void 续租得到确认而范围外的地址被拒()
        {
            var config = DHCP.Instance.AutoGetIPConfig("0.0.0.0", MAC);

            Assert.True(DHCP.Instance.ContinueUse(config.IP, MAC));
            Assert.False(DHCP.Instance.ContinueUse("10.77.0.200", MAC));
        }
    }
}
