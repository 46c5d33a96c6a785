// Tamir.IPLib 的替代品（见 README）：按名字打开一块网卡，收发原始帧交给 SharpPcap（libpcap）。
using System.Linq;
using PacketDotNet.Utils;
using SharpPcap;
using SharpPcap.LibPcap;
using Tamir.IPLib.Packets;

namespace Tamir.IPLib
{
    public static class SharpPcap
    {
        public delegate void PacketArrivalEvent(object sender, Packet packet);
    }

    /// <summary>
    /// 一块网卡
    /// </summary>
    public class NetworkDevice
    {
        private readonly LibPcapLiveDevice device;

        public NetworkDevice(string name)
        {
            device = LibPcapLiveDeviceList.Instance.First(d => d.Name == name);
            device.OnPacketArrival += Device_OnPacketArrival;
        }

        public event SharpPcap.PacketArrivalEvent PcapOnPacketArrival;

        public bool PcapOpened
        {
            get { return device.Opened; }
        }

        public void PcapOpen(bool promiscuous, int readTimeout)
        {
            device.Open(promiscuous ? DeviceModes.Promiscuous : DeviceModes.None, readTimeout);
        }

        public void PcapStartCapture()
        {
            device.StartCapture();
        }

        public void PcapStopCapture()
        {
            device.StopCapture();
        }

        public void PcapClose()
        {
            device.Close();
        }

        public void PcapSendPacket(Packet packet)
        {
            device.SendPacket(packet.Bytes);
        }

        private void Device_OnPacketArrival(object sender, PacketCapture e)
        {
            var handler = PcapOnPacketArrival;
            if (handler == null)
                return;
            byte[] data = e.GetPacket().Data;
            var eth = new PacketDotNet.EthernetPacket(new ByteArraySegment(data));
            Packet packet;
            if (eth.Type == PacketDotNet.EthernetType.Arp)
                packet = new ARPPacket(EthernetPacket.HeaderLength, data);
            else if (eth.PayloadPacket is PacketDotNet.IPv4Packet ip && ip.Protocol == PacketDotNet.ProtocolType.Udp)
                packet = new UDPPacket(EthernetPacket.HeaderLength, data);
            else
                packet = new Packet(data);
            handler(this, packet);
        }
    }
}
