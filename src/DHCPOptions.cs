namespace VLANClient
{
    /// <summary>
    /// DHCP选项（RFC 2132）
    /// </summary>
    public enum DHCPOptions : byte
    {
        SubnetMask = 1,
        Router = 3,
        DomainNameServer = 6,
        NetBIOSoverTCPIPNameServer = 44,
        RequestedIPAddress = 50,
        IPAddressLeaseTime = 51,
        /// <summary>
        /// These values are the option codes written on the wire, so renumbering them breaks
        /// encoding and parsing.
        /// </summary>
        DHCPMessageTYPE = 53,
        ServerIdentifier = 54,
        ClientIdentifier = 61
    }

    /// <summary>
    /// DHCP消息类型（选项53）
    /// </summary>
    public enum DHCPMsgType : byte
    {
        DHCPDISCOVER = 1,
        DHCPOFFER = 2,
        DHCPREQUEST = 3,
        /// <summary>
        /// The value follows the message type numbers of option 53, so it is 5 and not 4.
        /// </summary>
        DHCPACK = 5
    }

    /// <summary>
    /// DHCP报文的OP字段
    /// </summary>
    public enum DHCPOP : byte
    {
        BootRequest = 1
    }
}
