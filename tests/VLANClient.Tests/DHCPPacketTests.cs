using System.Linq;
using Xunit;

namespace VLANClient.Tests
{
    public class DHCPPacketTests
    {
        [Fact]
        public void 字段和选项经ToBytesArray与Parse原样往返()
        {
            var p = new DHCPPacket();
            p.OP = DHCPOP.BootRequest;
            p.XID = 0x12345678;
            // 0x8000 is the DHCP broadcast flag bit.
            p.Flags = 0x8000;
            p.ClientIP = "10.0.0.1";
            p.YourIP = "10.0.0.2";
            p.ServerIP = "10.0.0.3";
            p.RelayAgentIP = "10.0.0.4";
            p.ClientHwAddress = "02:00:00:00:00:01";
            p.MsgType = DHCPMsgType.DHCPOFFER;
            p.Options[DHCPOptions.IPAddressLeaseTime] = ArrayHelper.toBytes(43200, 4);
            p.Options[DHCPOptions.DomainNameServer] = new byte[] { 10, 0, 0, 5, 10, 0, 0, 6 };

            byte[] data = p.ToBytesArray();
            //236字节定长部分，MagicCookie，三个选项，结束符和3字节填充
            Assert.Equal(236 + 4 + 3 + 6 + 10 + 1 + 3, data.Length);
            // Bytes 16 to 23 hold YourIP and then ServerIP.
            Assert.Equal(new byte[] { 10, 0, 0, 2, 10, 0, 0, 3 }, data.Skip(16).Take(8));
            Assert.Equal(new byte[] { 0x63, 0x82, 0x53, 0x63 }, data.Skip(236).Take(4));

            var q = DHCPPacket.Parse(data);
            Assert.Equal(DHCPOP.BootRequest, q.OP);
            Assert.Equal(0x12345678, q.XID);
            Assert.Equal(0x8000, q.Flags);
            Assert.Equal("10.0.0.1", q.ClientIP);
            Assert.Equal("10.0.0.2", q.YourIP);
            Assert.Equal("10.0.0.3", q.ServerIP);
            Assert.Equal("10.0.0.4", q.RelayAgentIP);
            // The address is set with colons but read back with dashes.
            Assert.Equal("02-00-00-00-00-01", q.ClientHwAddress);
            Assert.Equal(DHCPMsgType.DHCPOFFER, q.MsgType);
            Assert.Equal(0x63825363, q.MagicCookie);
            Assert.Equal(43200, ArrayHelper.extractInteger(q.Options[DHCPOptions.IPAddressLeaseTime], 0, 4));
            Assert.Equal(p.Options[DHCPOptions.DomainNameServer], q.Options[DHCPOptions.DomainNameServer]);
            // XID is printed in decimal, since 0x12345678 is 305419896.
            Assert.Equal("Type=DHCPOFFER, MAC=02-00-00-00-00-01, XID=305419896,YourIP=10.0.0.2", q.ToString());
        }
    }
}
