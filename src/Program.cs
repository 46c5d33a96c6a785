using System;
using Tamir.IPLib;

namespace VLANClient
{
    class Program
    {
        static int Main(string[] args)
        {
            // The device name and MAC are required. Misuse and DHCP failure both exit with code 1.
            if (args.Length < 2)
            {
                Console.WriteLine("用法：mono VLANClient.exe <网卡> <MAC> [请求的IP]");
                return 1;
            }
            string mac = args[1];
            Ethernet.Instance.NetworkDevice = new NetworkDevice(args[0]);
            Ethernet.Instance.Start();
            DHCPConfig config;
            try
            {
                config = DHCP.Instance.AutoGetIPConfig(args.Length > 2 ? args[2] : "0.0.0.0", mac);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Capture is stopped on failure too, before the process exits.
                Ethernet.Instance.Stop();
                return 1;
            }
            Console.WriteLine("IP：{0}", config.IP);
            Console.WriteLine("子网掩码：{0}", config.SubnetMask);
            Console.WriteLine("默认网关：{0}", config.DefaultGateway);
            Console.WriteLine("DNS：{0}", config.DNS);
            Console.WriteLine("DHCP服务器：{0}", config.DHCPServer);
            Console.WriteLine("租期：{0} 至 {1}", config.StartTime, config.EndTime);
            //应答对本机IP的ARP请求
            lock (ARP.Instance.IPMACS)
                ARP.Instance.IPMACS[config.IP] = mac;

            string line;
            // Each line is either "renew" or an IP whose MAC is looked up. End of input stops the
            // device and exits with 0.
            while ((line = Console.ReadLine()) != null)
            {
                if (line == "renew")
                {
                    // Renews the address got at startup. The config values printed above are not
                    // updated.
                    Console.WriteLine(DHCP.Instance.ContinueUse(config.IP, mac) ? "续租成功。" : "续租失败。");
                    continue;
                }
                try
                {
                    Console.WriteLine(ARP.Instance.GetMACAddress(config.IP, mac, line));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            Ethernet.Instance.Stop();
            return 0;
        }
    }
}
