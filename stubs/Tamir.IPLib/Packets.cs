// Tamir.IPLib 的替代品（见 README）：帧的字节就是 Bytes，各报头字段经 PacketDotNet 直接读写这些字节。
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using PacketDotNet;
using PacketDotNet.Utils;

namespace Tamir.IPLib.Packets
{
    /// <summary>
    /// 一个以太网帧
    /// </summary>
    public class Packet
    {
        public Packet(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; private set; }
    }

    /// <summary>
    /// 以太网头部；MAC 写作 "02-00-00-00-00-01"，也认 "02:00:00:00:00:01"
    /// </summary>
    public class EthernetPacket : Packet
    {
        public const int HeaderLength = 14;

        private readonly PacketDotNet.EthernetPacket eth;

        public EthernetPacket(byte[] bytes) : base(bytes)
        {
            eth = new PacketDotNet.EthernetPacket(new ByteArraySegment(bytes));
        }

        public string SourceHwAddress
        {
            get { return ToMAC(eth.SourceHardwareAddress); }
            set { eth.SourceHardwareAddress = ParseMAC(value); }
        }

        public string DestinationHwAddress
        {
            get { return ToMAC(eth.DestinationHardwareAddress); }
            set { eth.DestinationHardwareAddress = ParseMAC(value); }
        }

        public int EthernetProtocol
        {
            get { return (int)eth.Type; }
            set { eth.Type = (EthernetType)value; }
        }

        internal static string ToMAC(PhysicalAddress mac)
        {
            return BitConverter.ToString(mac.GetAddressBytes());
        }

        internal static PhysicalAddress ParseMAC(string mac)
        {
            return new PhysicalAddress(mac.Split('-', ':').Select(b => Convert.ToByte(b, 16)).ToArray());
        }
    }

    public static class ARPFields_Fields
    {
        public const int ARP_OP_REQ_CODE = 1;
        public const int ARP_OP_REP_CODE = 2;
        public const int ARP_ETH_ADDR_CODE = 1;
        public const int ARP_IP_ADDR_CODE = 0x0800;
    }

    /// <summary>
    /// 以太网上的 ARP 包
    /// </summary>
    public class ARPPacket : EthernetPacket
    {
        private readonly ArpPacket arp;

        public ARPPacket(int lLen, byte[] bytes) : base(bytes)
        {
            arp = new ArpPacket(new ByteArraySegment(bytes, lLen, bytes.Length - lLen));
        }

        public int ARPOperation
        {
            get { return (int)arp.Operation; }
            set { arp.Operation = (ArpOperation)value; }
        }

        public int ARPHwType
        {
            get { return (int)arp.HardwareAddressType; }
            set { arp.HardwareAddressType = (LinkLayers)value; }
        }

        public int ARPProtocolType
        {
            get { return (int)arp.ProtocolAddressType; }
            set { arp.ProtocolAddressType = (EthernetType)value; }
        }

        public int ARPHwLength
        {
            get { return arp.HardwareAddressLength; }
            set { arp.HardwareAddressLength = value; }
        }

        public int ARPProtocolLength
        {
            get { return arp.ProtocolAddressLength; }
            set { arp.ProtocolAddressLength = value; }
        }

        public string ARPSenderHwAddress
        {
            get { return ToMAC(arp.SenderHardwareAddress); }
            set { arp.SenderHardwareAddress = ParseMAC(value); }
        }

        public string ARPTargetHwAddress
        {
            get { return ToMAC(arp.TargetHardwareAddress); }
            set { arp.TargetHardwareAddress = ParseMAC(value); }
        }

        public string ARPSenderProtoAddress
        {
            get { return arp.SenderProtocolAddress.ToString(); }
            set { arp.SenderProtocolAddress = IPAddress.Parse(value); }
        }

        public string ARPTargetProtoAddress
        {
            get { return arp.TargetProtocolAddress.ToString(); }
            set { arp.TargetProtocolAddress = IPAddress.Parse(value); }
        }
    }

    /// <summary>
    /// 以太网上的 IPv4/UDP 包；IP 头部在 Bytes 里随时会改，所以每次都重新读
    /// </summary>
    public class UDPPacket : EthernetPacket
    {
        private readonly int lLen;

        public UDPPacket(int lLen, byte[] bytes) : base(bytes)
        {
            this.lLen = lLen;
        }

        private IPv4Packet IP
        {
            get { return new IPv4Packet(new ByteArraySegment(Bytes, lLen, Bytes.Length - lLen)); }
        }

        private UdpPacket UDP
        {
            get
            {
                var ip = IP;
                int headerLength = ip.HeaderLength * 4;
                return new UdpPacket(new ByteArraySegment(Bytes, lLen + headerLength, ip.TotalLength - headerLength), ip);
            }
        }

        public int IPVersion
        {
            get { return (int)IP.Version; }
            set { IP.Version = (PacketDotNet.IPVersion)value; }
        }

        /// <summary>
        /// IP 头部的字节数
        /// </summary>
        public int IPHeaderLength
        {
            get { return IP.HeaderLength * 4; }
            set { IP.HeaderLength = value / 4; }
        }

        public int IPTotalLength
        {
            get { return IP.TotalLength; }
            set { IP.TotalLength = value; }
        }

        public int IPProtocol
        {
            get { return (int)IP.Protocol; }
            set { IP.Protocol = (ProtocolType)value; }
        }

        public int TimeToLive
        {
            get { return IP.TimeToLive; }
            set { IP.TimeToLive = value; }
        }

        public string SourceAddress
        {
            get { return IP.SourceAddress.ToString(); }
            set { IP.SourceAddress = IPAddress.Parse(value); }
        }

        public string DestinationAddress
        {
            get { return IP.DestinationAddress.ToString(); }
            set { IP.DestinationAddress = IPAddress.Parse(value); }
        }

        public int SourcePort
        {
            get { return UDP.SourcePort; }
            set { UDP.SourcePort = (ushort)value; }
        }

        public int DestinationPort
        {
            get { return UDP.DestinationPort; }
            set { UDP.DestinationPort = (ushort)value; }
        }

        /// <summary>
        /// UDP 头部的长度字段（PacketDotNet 只给读）
        /// </summary>
        public int UDPLength
        {
            get { return UDP.Length; }
            set
            {
                int offset = lLen + IPHeaderLength + 4;
                Bytes[offset] = (byte)(value >> 8);
                Bytes[offset + 1] = (byte)value;
            }
        }

        public byte[] UDPData
        {
            get
            {
                //PacketDotNet 会把 DHCP 载荷解析成包，PayloadData 就成了 null，所以直接取 UDP 头部之后的字节
                var udp = UDP;
                return udp.HeaderSegment.NextSegment(udp.Length - udp.HeaderSegment.Length).ActualBytes();
            }
        }

        public void ComputeIPChecksum()
        {
            IP.UpdateIPChecksum();
        }

        public void ComputeUDPChecksum()
        {
            UDP.UpdateUdpChecksum();
        }
    }
}
