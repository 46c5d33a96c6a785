using System;
using System.Collections.Generic;
using Tamir.IPLib;
using Tamir.IPLib.Packets;

namespace VLANClient
{
    /// <summary>
    /// 真正操作网卡的类
    /// </summary>
    class Ethernet
    {
        public static readonly Ethernet Instance = new Ethernet();

        Dictionary<Type, Delegate> callbacks = new Dictionary<Type, Delegate>();
        public NetworkDevice NetworkDevice
        {
            get;
            set;
        }
        /// <summary>
        /// 隐蔽默认构造方法
        /// </summary>
        private Ethernet()
        {
        }
        public void Register(Type packetType, Delegate packetArriveCallback)
        {
            lock (callbacks)
                callbacks[packetType] = packetArriveCallback;
        }
        public void UnRegister(Type packetType)
        {
            lock (callbacks)
                callbacks.Remove(packetType);
        }
        public void Start()
        {
            Stop();
            if (!NetworkDevice.PcapOpened)
            {
                NetworkDevice.PcapOpen(true, 1);//开启混杂模式，打开时限为1秒
                NetworkDevice.PcapOnPacketArrival += new SharpPcap.PacketArrivalEvent(NetworkDevice_PcapOnPacketArrival);
                NetworkDevice.PcapStartCapture();
            }
        }
        public void Stop()
        {
            if (NetworkDevice.PcapOpened)
            {
                NetworkDevice.PcapStopCapture();
                NetworkDevice.PcapOnPacketArrival -= new SharpPcap.PacketArrivalEvent(NetworkDevice_PcapOnPacketArrival);
                NetworkDevice.PcapClose();
            }
        }
        private void NetworkDevice_PcapOnPacketArrival(object sender, Packet packet)
        {
            try
            {
                if (packet is UDPPacket)
                {
                    var udp = packet as UDPPacket;
                    if ((udp.SourcePort == 67 && udp.DestinationPort == 68) ||
                        (udp.SourcePort == 68 && udp.DestinationPort == 67))//DHCP包
                    {
                        //DHCP包
                        var dhcp = DHCPPacket.Parse(udp.UDPData);
                        lock (callbacks)
                        if (callbacks.ContainsKey(dhcp.GetType()))
                        {
                            var @delegate = callbacks[dhcp.GetType()];

                            @delegate.DynamicInvoke(dhcp);
                        }
                        return;
                    }
                }
                lock (callbacks)
                if (callbacks.ContainsKey(packet.GetType()))
                {
                    var @delegate = callbacks[packet.GetType()];
                    @delegate.DynamicInvoke(packet);
                }
            }
            catch
            {
            }
        }
        public void Send(Packet packet)
        {
            if (NetworkDevice.PcapOpened)
            {
                try
                {
                    NetworkDevice.PcapSendPacket(packet);
                }
                catch
                {
                }
            }
        }
    }
}
