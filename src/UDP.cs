using System;
using Tamir.IPLib.Packets;

namespace VLANClient
{
    /// <summary>
    /// UDP包辅助类
    /// </summary>
    static class UDP
    {
        /// <summary>
        /// 创建一个以太网/IPv4/UDP包，载荷为data；地址、端口和校验和由调用者设置
        /// </summary>
        public static UDPPacket BuildUDPPacket(byte[] data)
        {
            //以太网头14，IP头20，UDP头8
            byte[] bytes = new byte[14 + 20 + 8 + data.Length];
            Array.Copy(data, 0, bytes, 14 + 20 + 8, data.Length);
            // 14 is the Ethernet header length, where the IP header begins.
            UDPPacket udp = new UDPPacket(14, bytes);
            //链路层：协议
            udp.EthernetProtocol = 0x0800;
            udp.IPVersion = 4;
            udp.IPHeaderLength = 20;
            // The IP total length leaves out the Ethernet header, so 300 data bytes give 328.
            udp.IPTotalLength = 20 + 8 + data.Length;
            udp.UDPLength = 8 + data.Length;
            // 17 is UDP's IP protocol number.
            udp.IPProtocol = 17;
            udp.TimeToLive = 64;
            return udp;
        }
    }
}
