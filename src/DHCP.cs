using System;
using System.Text;
using Tamir.IPLib.Packets;
using System.Threading;

namespace VLANClient
{
    class DHCPConfig
    {
        public string IP { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public string DNS { get; set; }
        /// <summary>
        /// 提供分配信息的DHCP服务器
        /// </summary>
        public string DHCPServer { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }
    }
    /// <summary>
    /// DHCP包辅助类
    /// </summary>
    class DHCP
    {
        public static readonly DHCP Instance = new DHCP();
        /// <summary>
        /// 事务ID
        /// </summary>
        private int xid;
        private AutoResetEvent offerWaiter;
        private AutoResetEvent ackWaiter;
        private DHCPConfig curConfig;
        public DHCPConfig CurrentDHCPConfig
        {
            get { return curConfig; }
        }
        private DHCP()
        {
            offerWaiter = new AutoResetEvent(false);
            ackWaiter = new AutoResetEvent(false);
            //处理数据包
            Ethernet.Instance.Register(typeof(DHCPPacket), new DHCPPacketArrivedDelegate(OnDHCPPacketArrived));
        }
        delegate void DHCPPacketArrivedDelegate(DHCPPacket dhcp);
        private void OnDHCPPacketArrived(DHCPPacket dhcp)
        {
            System.Diagnostics.Debug.WriteLine(dhcp);
            if (dhcp.XID != xid)
                return;//不是回复给我的包
            switch (dhcp.MsgType)
            {
                case DHCPMsgType.DHCPOFFER:
                    {
                        curConfig = new DHCPConfig();
                        curConfig.IP = dhcp.YourIP;
                        //开始时间
                        curConfig.StartTime = DateTime.Now;
                        if (dhcp.Options.ContainsKey(DHCPOptions.SubnetMask))
                        {//子网掩码
                            curConfig.SubnetMask = GetIPFormBytes(dhcp.Options[DHCPOptions.SubnetMask]);
                        }
                        if (dhcp.Options.ContainsKey(DHCPOptions.Router))
                        {//默认网关
                            curConfig.DefaultGateway = GetIPFormBytes(dhcp.Options[DHCPOptions.Router]);
                        }
                        if (dhcp.Options.ContainsKey(DHCPOptions.DomainNameServer))
                        {//域名服务器
                            curConfig.DNS = GetIPFormBytes(dhcp.Options[DHCPOptions.DomainNameServer]);
                        }
                        if (dhcp.Options.ContainsKey(DHCPOptions.ServerIdentifier))
                        {//DHCP服务器
                            curConfig.DHCPServer = GetIPFormBytes(dhcp.Options[DHCPOptions.ServerIdentifier]);
                        }
                        if (dhcp.Options.ContainsKey(DHCPOptions.IPAddressLeaseTime))
                        {//IP租期
                            int t = ArrayHelper.extractInteger(dhcp.Options[DHCPOptions.IPAddressLeaseTime], 0, 4);
                            curConfig.EndTime = DateTime.Now.AddSeconds(t);
                        }
                        offerWaiter.Set();
                        break;
                    }
                case DHCPMsgType.DHCPACK:
                    {
                        ackWaiter.Set();
                        break;
                    }
                default:
                    break;
            }
        }
        public DHCPConfig AutoGetIPConfig(string localIP, string localMAC)
        {
            Random r = new Random();
            xid = r.Next();
            //广播DHCPPacket请求我们要的IP
            DHCPPacket requestIP = new DHCPPacket();
            requestIP.ClientIP = "0.0.0.0";
            requestIP.ClientHwAddress = localMAC;
            requestIP.MsgType = DHCPMsgType.DHCPDISCOVER;
            requestIP.XID = xid;
            requestIP.OP = DHCPOP.BootRequest;
            requestIP.Options[DHCPOptions.RequestedIPAddress] = GetIPBytes(localIP);
            requestIP.Options[(DHCPOptions)116] = new byte[] { 1 };//自动配置选项
            requestIP.Options[DHCPOptions.ClientIdentifier] = GetMACBytes(localMAC);
            requestIP.Options[DHCPOptions.Router] = new byte[4];
            requestIP.Options[DHCPOptions.DomainNameServer] = new byte[8];
            requestIP.Options[DHCPOptions.NetBIOSoverTCPIPNameServer] = new byte[8];
            var datarip = requestIP.ToBytesArray();
            //UDP协议
            var udpripPacket = UDP.BuildUDPPacket(datarip);
            udpripPacket.SourceAddress = "0.0.0.0";
            udpripPacket.DestinationAddress = "255.255.255.255";
            udpripPacket.SourceHwAddress = localMAC;
            udpripPacket.DestinationHwAddress = "FF-FF-FF-FF-FF-FF";
            udpripPacket.SourcePort = 68;
            udpripPacket.DestinationPort = 67;
            udpripPacket.ComputeIPChecksum();
            udpripPacket.ComputeUDPChecksum();

            //发送数据报
            for (int i = 0; i < 5; i++)
            {
                xid = requestIP.XID;//ContinueUse换了事务ID，重发DHCPDISCOVER时换回来
                Ethernet.Instance.Send(udpripPacket);

                if (offerWaiter.WaitOne(1000, false))
                {
                    if (ContinueUse(curConfig.IP, localMAC))
                    {
                        return curConfig;
                    }
                }
            }
            throw new Exception("自动获取IP失败。");
        }

        /// <summary>
        /// （必须在AutoGetIPConfig返回后）对指定IP获取（续租）ACK，建议重复5次
        /// </summary>
        /// <param name="localIP">请求的IP</param>
        /// <param name="localMAC">本地MAC</param>
        /// <returns></returns>
        public bool ContinueUse(string localIP,string localMAC)
        {
            Random r = new Random();
            xid = r.Next();
            //广播DHCPPacket请求我们要的IP
            DHCPPacket requestIP = new DHCPPacket();
            requestIP.ClientIP = "0.0.0.0";
            requestIP.ClientHwAddress = localMAC;
            requestIP.MsgType = DHCPMsgType.DHCPREQUEST;
            requestIP.XID = xid;
            requestIP.OP = DHCPOP.BootRequest;
            requestIP.Options[DHCPOptions.RequestedIPAddress] = GetIPBytes(localIP);
            requestIP.Options[(DHCPOptions)116] = new byte[] { 1 };//自动配置选项
            requestIP.Options[DHCPOptions.ClientIdentifier] = GetMACBytes(localMAC);
            requestIP.Options[DHCPOptions.Router] = new byte[4];
            requestIP.Options[DHCPOptions.DomainNameServer] = new byte[8];
            requestIP.Options[DHCPOptions.NetBIOSoverTCPIPNameServer] = new byte[8];
            var datarip = requestIP.ToBytesArray();
            //UDP协议
            var udpripPacket = UDP.BuildUDPPacket(datarip);
            udpripPacket.SourceAddress = "0.0.0.0";
            udpripPacket.DestinationAddress = "255.255.255.255";
            udpripPacket.SourceHwAddress =localMAC;
            udpripPacket.DestinationHwAddress = "FF-FF-FF-FF-FF-FF";
            udpripPacket.SourcePort = 68;
            udpripPacket.DestinationPort = 67;
            udpripPacket.ComputeIPChecksum();
            udpripPacket.ComputeUDPChecksum();

            //发送数据报
            for (int i = 0; i < 5; i++)
            {
                Ethernet.Instance.Send(udpripPacket);

                if (ackWaiter.WaitOne(1000, false))
                {
                    return true;
                }
            }
            return false;
        }
        #region
        public static byte[] GetMACBytes(string strMac)
        {
            byte[] data = new byte[6];
            string mac = strMac.Replace("-", "").Replace(":", "");
            for (int i = 0; i < 6; i++)
            {
                string hex = mac.Substring(i * 2, 2);
                data[i] = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
            }
            return data;
        }

        public static byte[] GetIPBytes(string strIP)
        {
            System.Net.IPAddress ip = null;
            if (System.Net.IPAddress.TryParse(strIP, out ip))
            {
                return BitConverter.GetBytes((int)ip.Address);
            }
            else
            {
                return new byte[4];
            }
        }

        public static string GetIPFormBytes(byte[] buf)
        {
            //选项中可能有多个地址（如两个DNS），取第一个
            byte[] first = new byte[4];
            Array.Copy(buf, first, 4);
            System.Net.IPAddress ip = new System.Net.IPAddress(first);
            return ip.ToString();
        }
        #endregion
    }
}
