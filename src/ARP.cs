using System;
using System.Collections.Generic;
using Tamir.IPLib.Packets;
using System.Threading;

namespace VLANClient
{
    /// <summary>
    /// 处理ARP数据包
    /// </summary>
    class ARP
    {
        /// <summary>
        /// 单例
        /// </summary>
        public static readonly ARP Instance = new ARP();

        private Dictionary<string,string> _IPMACS;
        /// <summary>
        /// 存放IP、MAC的数据
        /// </summary>
        public Dictionary<string, string> IPMACS
        {
            get { return _IPMACS; }
        }
        private ARP()
        {
            _IPMACS = new Dictionary<string, string>();
            Ethernet.Instance.Register(typeof(ARPPacket), new ArpPacketArrivedDelegate(ArpPacketArrived));
        }
        delegate void ArpPacketArrivedDelegate(ARPPacket arp);

        private void ArpPacketArrived(ARPPacket arp)
        {
            try
            {
                if (arp.ARPOperation == ARPFields_Fields.ARP_OP_REQ_CODE)//请求
                {
                    lock (IPMACS)
                    if (IPMACS.ContainsKey(arp.ARPTargetProtoAddress))//记录中有这个IP的MAC
                    {
                        string ip = arp.ARPTargetProtoAddress;
                        string mac = IPMACS[arp.ARPTargetProtoAddress];
                        var arpresp = BulidResponse(ip, mac, arp.ARPSenderProtoAddress, arp.ARPSenderHwAddress);
                        Ethernet.Instance.Send(arpresp);
                    }
                }
                else if (arp.ARPOperation == ARPFields_Fields.ARP_OP_REP_CODE)//回复
                {
                    lock (IPMACS)
                        IPMACS[arp.ARPSenderProtoAddress] = arp.ARPSenderHwAddress;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 获取指定IP的MAC地址
        /// </summary>
        /// <param name="localIP">本地IP</param>
        /// <param name="localMAC">本地MAC</param>
        /// <param name="destIP">目标IP</param>
        /// <returns></returns>
        public string GetMACAddress(string localIP, string localMAC, string destIP)
        {
            try
            {
                for (int i = 0; i < 5; ++i)
                {
                    lock (IPMACS)
                    if (IPMACS.ContainsKey(destIP))
                        return IPMACS[destIP];
                    var request = BuildRequest(localIP, localMAC, destIP, "FF-FF-FF-FF-FF-FF");
                    Ethernet.Instance.Send(request);
                    Thread.Sleep(200);
                }
                //最后一个请求的应答在等待期间才到
                lock (IPMACS)
                if (IPMACS.ContainsKey(destIP))
                    return IPMACS[destIP];
            }
            catch
            {
            }
            //超时扔异常
            throw new Exception(string.Format("获取IP‘{0}’的MAC地址失败。", destIP));
        }

        /// <summary>
        /// 创建一个ARP请求包
        /// </summary>
        public static ARPPacket BuildRequest(string localIP, string localMAC, string destIP, string dstMAC)
        {
            //14数据链路层头(EthernetPacket头)，60刚好让整个packet长度等于42
            ARPPacket arp = new ARPPacket(14, new byte[60]);
            //硬件地址长度
            arp.ARPHwLength = 6;
            //硬件地址类型
            arp.ARPHwType = ARPFields_Fields.ARP_ETH_ADDR_CODE;
            //协议地址长度
            arp.ARPProtocolLength = 4;
            //协议类型
            arp.ARPProtocolType = ARPFields_Fields.ARP_IP_ADDR_CODE;
            //源硬件地址
            arp.ARPSenderHwAddress = localMAC;
            //源协议地址
            arp.ARPSenderProtoAddress = localIP;
            //链路层：源地址
            arp.SourceHwAddress = localMAC;
            //链路层：协议
            arp.EthernetProtocol = 0x0806;
            //ARP协议：操作
            arp.ARPOperation = ARPFields_Fields.ARP_OP_REQ_CODE;
            //目的硬件地址
            arp.ARPTargetHwAddress = "00:00:00:00:00:00";//解析MAC地址，只能使用全零
            //目的协议地址
            arp.ARPTargetProtoAddress = destIP;
            //链路层：目的地址
            arp.DestinationHwAddress = dstMAC;
            //返回
            return arp;
        }
        /// <summary>
        /// 创建一个ARP应答包
        /// </summary>
        public static ARPPacket BulidResponse(string localIP, string localMAC, string dstIP, string dstMAC)
        {
            ARPPacket arp = new ARPPacket(14, new byte[60]);
            //硬件地址长度
            arp.ARPHwLength = 6;
            //硬件地址类型
            arp.ARPHwType = ARPFields_Fields.ARP_ETH_ADDR_CODE;
            //协议地址长度
            arp.ARPProtocolLength = 4;
            //协议类型
            arp.ARPProtocolType = ARPFields_Fields.ARP_IP_ADDR_CODE;
            //链路层：源地址
            arp.SourceHwAddress = localMAC;
            //链路层：目的地址
            arp.DestinationHwAddress = dstMAC;
            //链路层：协议
            arp.EthernetProtocol = 0x0806;
            //ARP协议：操作
            arp.ARPOperation = ARPFields_Fields.ARP_OP_REP_CODE;
            //源硬件地址
            arp.ARPSenderHwAddress = localMAC;
            //源协议地址
            arp.ARPSenderProtoAddress = localIP;
            //目的硬件地址
            arp.ARPTargetHwAddress = dstMAC;
            //目的协议地址
            arp.ARPTargetProtoAddress = dstIP;
            //返回
            return arp;
        }
    }
}
