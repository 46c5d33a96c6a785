using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace VLANClient
{
    /// <summary>
    /// DHCP数据报
    /// </summary>
    public class DHCPPacket
    {
        /*
        DHCPPacket格式：

         0                   1                   2                   3
         0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1
        +---------------+---------------+---------------+---------------+
        |       OP      |     HTYPE     |     HLEN      |     HOPS      |
        +---------------+---------------+---------------+---------------+
        |                            XID                                 |
        +---------------+---------------+---------------+---------------+
        |           SECS                |            FLAGS              |
        +---------------+---------------+---------------+---------------+
        |                            CIADDR                              |
        +---------------+---------------+---------------+---------------+
        |                            YIADDR                              |
        +---------------+---------------+---------------+---------------+
        |                            SIADDR                              |
        +---------------+---------------+---------------+---------------+
        |                            GIADDR                              |
        +---------------+---------------+---------------+---------------+
        |                                                               |
        |                            CHADDR (16)                        |
        |                                                               |
        |                                                               |
        +---------------+---------------+---------------+---------------+
        |                                                               |
        |                            SNAME (64)                         |
        +---------------+---------------+---------------+---------------+
        |                                                               |
        |                            FILE (128)                         |
        +---------------+---------------+---------------+---------------+
        |                                                               |
        |                            OPTIONS                            |
        +---------------+---------------+---------------+---------------+

         */
        #region 字段
        /// <summary>
        /// Client发出此信息为DHCPRequest，server发出的信息为DHCPReply
        /// </summary>
        private byte D_op;
        /// <summary>
        /// 硬件地址类型，1代表 10M ethernet.
        /// </summary>
        private byte D_htype;
        /// <summary>
        /// DHCP客户端硬件地址长度，以太网 (10M) 是6
        /// </summary>
        private byte D_hlen;
        /// <summary>
        /// 用于DHCP中继时使用。
        /// </summary>
        private byte D_hops;
        /// <summary>
        /// 客户端标识，要求4个字节
        /// </summary>
        private byte[] D_xid;
        /// <summary>
        /// 启动DHCP请求时所经过的时间
        /// </summary>
        private byte[] D_secs;
        /// <summary>
        /// 主要用来表示DHCP客服端是以broadcast或unicast方式送出需求（如果flags=0则为以unicast方式传送）
        /// </summary>
        private byte[] D_flags;
        /// <summary>
        /// 客户放已经配置好的ip地址
        /// </summary>
        private byte[] D_ciaddr;
        /// <summary>
        /// 你自己的ip地址。  这是服务器回复给客户端的IP地址。
        /// </summary>
        private byte[] D_yiaddr;
        /// <summary>
        /// 服务器的IP地址
        /// </summary>
        private byte[] D_siaddr;
        /// <summary>
        /// 中继代理 IP 地址
        /// </summary>
        private byte[] D_giaddr;
        /// <summary>
        /// 客户端的MAC
        /// </summary>
        private byte[] D_chaddr;
        /// <summary>
        /// 可选的server host name
        /// </summary>
        private byte[] D_sname;
        /// <summary>
        /// Boot file name
        /// An optional fully qualified directory-path name
        /// </summary>
        private byte[] D_file;
        /// <summary>
        /// http://zh.wikipedia.org/wiki/魔数_(程序设计)
        /// 99,130,83,99, in hex = 0x63,0x82,0x53,0x63
        /// </summary>
        private byte[] M_Cookie;

        /// <summary>
        /// 选项
        /// </summary>
        private Dictionary<DHCPOptions, byte[]> D_Options;
        #endregion

        public DHCPPacket()
        {
            //htype=1表示10M以太网
            D_htype = 1;
            //以太网地址长度
            D_hlen = 6;
            D_xid = new byte[4];
            D_secs = new byte[2];
            D_flags = new byte[2];
            D_ciaddr = new byte[4];//指dhcp client的IP地址
            D_yiaddr = new byte[4];//指dhcp server 分配给dhcp client的ip 地址。
            D_siaddr = new byte[4];//server的  IP地址
            D_giaddr = new byte[4];
            D_chaddr = new byte[16];
            D_sname = new byte[64];
            D_file = new byte[128];

            M_Cookie = new byte[4];
            D_Options = new Dictionary<DHCPOptions, byte[]>();
            MagicCookie = 0x63825363;
        }

        #region 属性访问
        /// <summary>
        /// Client发出此信息为DHCPRequest，server发出的信息为DHCPReply
        /// </summary>
        public DHCPOP OP
        {
            get { return (DHCPOP)D_op; }
            set { D_op = (byte)value; }
        }

        /// <summary>
        /// 硬件地址类型，1代表 10M ethernet.
        /// </summary>
        public int HType
        {
            get { return D_htype; }
            set { D_htype = (byte)value; }
        }

        /// <summary>
        /// DHCP客户端硬件地址长度，以太网 (10M) 是6
        /// </summary>
        public int HLen
        {
            get { return D_hlen; }
            set { D_hlen = (byte)value; }
        }

        /// <summary>
        /// 用于DHCP中继时使用。
        /// </summary>
        public int HOps
        {
            get { return D_hops; }
            set { D_hops = (byte)value; }
        }

        /// <summary>
        /// 客户端标识，要求4个字节
        /// </summary>
        public int XID
        {
            get { return ArrayHelper.extractInteger(D_xid, 0, 4); }
            set { ArrayHelper.insertInt32(D_xid, value, 0); }
        }

        /// <summary>
        /// 启动DHCP请求时所经过的时间
        /// </summary>
        public int Seconds
        {
            get
            {
                return ArrayHelper.extractInteger(D_secs, 0, 2);
            }
            set
            {
                D_secs = ArrayHelper.toBytes(value, 2);
            }
        }

        /// <summary>
        /// 主要用来表示DHCP客服端是以broadcast或unicast方式送出需求（如果flags=0则为以unicast方式传送）
        /// </summary>
        public int Flags
        {
            get
            {
                return ArrayHelper.extractInteger(D_flags, 0, 2);
            }
            set
            {
                D_flags = ArrayHelper.toBytes(value, 2);
            }
        }

        /// <summary>
        /// 客户端已经配置好的ip地址
        /// </summary>
        public string ClientIP
        {
            get { return new IPAddress(D_ciaddr).ToString(); }
            set
            {
                D_ciaddr = BitConverter.GetBytes((uint)IPAddress.Parse(value).Address);
            }
        }
        /// <summary>
        /// 你自己的ip地址。  这是服务器回复给客户端的IP地址。
        /// </summary>
        public string YourIP
        {
            get { return new IPAddress(D_yiaddr).ToString(); }
            set
            {
                D_yiaddr = BitConverter.GetBytes((uint)IPAddress.Parse(value).Address);
            }
        }
        /// <summary>
        /// 获取或设置服务器的IP地址
        /// </summary>
        public string ServerIP
        {
            get { return new IPAddress(D_siaddr).ToString(); }
            set
            {
                D_siaddr = BitConverter.GetBytes((uint)IPAddress.Parse(value).Address);
            }
        }

        /// <summary>
        /// 中继代理 IP 地址
        /// </summary>
        public string RelayAgentIP
        {
            get { return new IPAddress(D_giaddr).ToString(); }
            set
            {
                D_giaddr = BitConverter.GetBytes((uint)IPAddress.Parse(value).Address);
            }
        }

        /// <summary>
        /// 获取或设置客户端的MAC
        /// </summary>
        public string ClientHwAddress
        {
            get { return BitConverter.ToString(D_chaddr, 0, 6); }
            set
            {
                byte[] data = new byte[6];
                string mac = value.Replace("-", "").Replace(":", "");
                for (int i = 0; i < 6; i++)
                {
                    string hex = mac.Substring(i * 2, 2);
                    data[i] = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
                }
                Array.Copy(data, D_chaddr, 6);
            }
        }

        /// <summary>
        /// 获取或设置可选的server host name
        /// </summary>
        public string ServerName
        {
            get
            {
                return Encoding.Default.GetString(D_sname);
            }
            set
            {
                byte[] data = Encoding.Default.GetBytes(value);
                Array.Copy(data, D_sname, data.Length);
            }
        }
        /// <summary>
        /// 获取或设置Boot file name
        /// An optional fully qualified directory-path name
        /// </summary>
        public string BootFilename
        {
            get
            {
                return Encoding.Default.GetString(D_file);
            }
            set
            {
                byte[] data = Encoding.Default.GetBytes(value);
                Array.Copy(data, D_file, data.Length);
            }
        }
        public int MagicCookie
        {
            get { return ArrayHelper.extractInteger(M_Cookie, 0, 4); }
            set { M_Cookie = ArrayHelper.toBytes(value, 4); }
        }

        /// <summary>
        /// 可选项字段，用来可选地向DHCP客户端传送配置信息
        /// 使用这个方法时，注意4个字节的头部MagicCookie
        /// </summary>
        public Dictionary<DHCPOptions, byte[]> Options
        {
            get { return D_Options; }
        }
        #endregion

        /// <summary>
        /// 从DHCP可选字段中获取DHCP类型
        /// </summary>
        public DHCPMsgType MsgType
        {
            get
            {
                if (D_Options.ContainsKey(DHCPOptions.DHCPMessageTYPE))
                {
                    byte[] data = D_Options[DHCPOptions.DHCPMessageTYPE];
                    return (DHCPMsgType)data[0];
                }
                return 0;
            }
            set
            {
                byte[] data = new byte[] { (byte)value };
                D_Options[DHCPOptions.DHCPMessageTYPE] = data;
            }
        }

        public static DHCPPacket Parse(byte[] data)
        {
            MemoryStream ms = new MemoryStream(data);
            BinaryReader br = new BinaryReader(ms);
            DHCPPacket p = new DHCPPacket();
            p.D_op = br.ReadByte();
            p.D_htype = br.ReadByte();
            p.D_hlen = br.ReadByte();
            p.D_hops = br.ReadByte();
            p.D_xid = br.ReadBytes(4);
            p.D_secs = br.ReadBytes(2);
            p.D_flags = br.ReadBytes(2);
            p.D_ciaddr = br.ReadBytes(4);
            p.D_yiaddr = br.ReadBytes(4);
            p.D_siaddr = br.ReadBytes(4);
            p.D_giaddr = br.ReadBytes(4);
            p.D_chaddr = br.ReadBytes(16);
            p.D_sname = br.ReadBytes(64);
            p.D_file = br.ReadBytes(128);
            p.M_Cookie = br.ReadBytes(4);

            byte[] section = br.ReadBytes(data.Length - 240);
            for (int i = 0; i < section.Length; i++)
            {
                byte o = section[i];
                if (o == 0xff)
                    break; //end of option
                if (o == 0)
                    continue; //pad option, no length byte

                byte len = section[i + 1];
                byte[] dta = new byte[len];
                Array.Copy(section, i + 2, dta, 0, len);
                p.D_Options[(DHCPOptions)o] = dta;

                //current option flag and length; the loop moves on to the next option.
                i += 1 + len;
            }
            br.Close();
            ms.Dispose();
            return p;
        }

        /// <summary>
        /// 转换成byte数组
        /// </summary>
        /// <returns></returns>
        public byte[] ToBytesArray()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(D_op);
            bw.Write(D_htype);
            bw.Write(D_hlen);
            bw.Write(D_hops);
            bw.Write(D_xid);
            bw.Write(D_secs);
            bw.Write(D_flags);

            bw.Write(D_ciaddr);
            bw.Write(D_yiaddr);
            bw.Write(D_siaddr);
            bw.Write(D_giaddr);
            bw.Write(D_chaddr);
            bw.Write(D_sname);
            bw.Write(D_file);

            bw.Write(M_Cookie);
            foreach (DHCPOptions o in D_Options.Keys)
            {
                byte[] value = D_Options[o];
                bw.Write((byte)o);
                bw.Write((byte)value.Length);
                bw.Write(value);
            }
            bw.Write((byte)0xff);
            bw.Write(new byte[3]);
            var data = ms.ToArray();
            bw.Close();
            ms.Dispose();
            return data;
        }
        public override string ToString()
        {
            return string.Format("Type={0}, MAC={1}, XID={2},YourIP={3}", MsgType, ClientHwAddress, XID, YourIP);
        }
    }
}
