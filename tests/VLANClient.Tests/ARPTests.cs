using System;
using System.Text.RegularExpressions;
using Xunit;

namespace VLANClient.Tests
{
    [Collection("测试网络")]
    public class ARPTests
    {
        [Fact]
        public void 解析出vlan1的MAC且无人持有的地址失败()
        {
            int exitCode;
            string link = TestNetwork.Run("ip link show vlan1", out exitCode);
            // ip link prints lowercase with colons, while GetMACAddress returns uppercase with
            // dashes.
            string vlan1 = Regex.Match(link, "link/ether (\\S+)").Groups[1].Value.Replace(':', '-').ToUpperInvariant();

            Assert.Equal(vlan1, ARP.Instance.GetMACAddress("10.77.0.20", "02:00:00:00:00:21", "10.77.0.1"));
            // A successful lookup is also cached in IPMACS.
            Assert.Equal(vlan1, ARP.Instance.IPMACS["10.77.0.1"]);
            var ex = Assert.Throws<Exception>(() => ARP.Instance.GetMACAddress("10.77.0.20", "02:00:00:00:00:21", "10.77.0.250"));
            Assert.Equal("获取IP‘10.77.0.250’的MAC地址失败。", ex.Message);
        }

        [Fact]
        public void 应答对IPMACS中地址的ARP请求()
        {
            // The lock is taken here just as Program takes it around this table.
            lock (ARP.Instance.IPMACS)
                ARP.Instance.IPMACS["10.77.0.30"] = "02-00-00-00-00-22";

            int exitCode;
            string output = TestNetwork.Run("arping -c 1 -I vlan1 10.77.0.30", out exitCode);

            Assert.Equal(0, exitCode);
            Assert.Contains("from 02:00:00:00:00:22 (10.77.0.30)", output);
        }
    }
}
