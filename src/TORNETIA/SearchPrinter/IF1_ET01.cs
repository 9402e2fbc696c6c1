/*
 * Holds the result records for an IF1_ET01 board and the IF1_ET01 class, which passes port 9300 to
 * its base class IF1_Board. IF1_ET01 supplies the search request body and turns a reply dictionary
 * into an IF1_ET01_Info. getInfo2 and setIPSettings send GETINFO and SETIP bodies through the base
 * class's request method, keyed by the board's MAC address.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

namespace TORNETIA.SearchPrinter
{
    class IF1_ET01_Info
    {
        public IF1_ET01_Info()
        {
        }
        public String IPAddress = "";
        public String MACAddress = "";
        public String DeviceName = "";
        public String Version = "";
        public String ConfiguredIPAddress = "";

        public String HostName = "";
        public String SerialNumber = "";
        public String LocalIPAddress = "";
    };

    internal class IF1_ET01_Info2
    {
        public IF1_ET01_Info2()
        {
        }
        public String DEV = "";
        public String VER = "";
        public String MAC = "";
        public String ENET_SPD = "";
        public String DHCP = "";
        public String IP = "";
        public String SUBNET_MASK = "";
        public String GATEWAY = "";
        public String IP_DFLT = "";
        public String SNMP_SERVER = "";
        public String SNMP_COMMUNITY = "";
        public String SNMP_PORT = "";
        public String SNMP_USER = "";
        public String SNMP_PASSWORD = "";
        public String PRNT_PORT = "";
        public String PRNT_RCV_TMO = "";
        public String MANUFACTURER = "";
        public String HOST_NAME = "";
        public String SERIAL_NUM = "";
        public String PACKETEND = "";
    };
}

namespace TORNETIA.SearchPrinter
{
    /// <summary>
    /// IF1_ET01 board: searched, read and set by its MAC address. Its replies carry the
    /// IF1_ET01_Info2 keys and end with PACKETEND.
    /// </summary>
    internal class IF1_ET01 : IF1_Board<IF1_ET01_Info>
    {
        private const int ET01_PORT_NUMBER = 9300;

        public IF1_ET01() : base(ET01_PORT_NUMBER)
        {
        }

        /// <summary>
        /// Every interface gets the same SEARCH body; localIP is not used.
        /// </summary>
        protected override string getSearchRequest(string localIP)
        {
            return makeBody("CMD", "SEARCH");
        }

        protected override IF1_ET01_Info getInfo(System.Collections.Generic.Dictionary<string, string> reply, string ipAddress, string localIPAddress)
        {
            // A reply without the PACKETEND key yields null; otherwise every key is first copied
            // into an IF1_ET01_Info2, and a subset of it is mapped onto IF1_ET01_Info.
            if (!reply.ContainsKey("PACKETEND"))
            {
                return null;
            }
            IF1_ET01_Info2 info2 = fill(new IF1_ET01_Info2(), reply);
            IF1_ET01_Info info = new IF1_ET01_Info();
            info.IPAddress = ipAddress;
            info.MACAddress = info2.MAC;
            info.DeviceName = info2.DEV;
            info.Version = info2.VER;
            // ConfiguredIPAddress comes from the board's IP key, while IPAddress is the address
            // the reply came from, so the two can differ.
            info.ConfiguredIPAddress = info2.IP;
            info.HostName = info2.HOST_NAME;
            info.SerialNumber = info2.SERIAL_NUM;
            info.LocalIPAddress = localIPAddress;
            return info;
        }

        public IF1_ET01_Info2 getInfo2(string localIP, string macAddress, string uniqueName, out int status)
        {
            // uniqueName goes out as SERIAL_NUM, and the MAC key and address are passed to request
            // along with the body.
            return fill(new IF1_ET01_Info2(), request(localIP, makeBody("CMD", "GETINFO", "MAC", macAddress, "SERIAL_NUM", uniqueName), "MAC", macAddress, out status));
        }

        public int setIPSettings(string localIP, string macAddress, string ipAddress, string ipMask, string ipGate, bool dhcp)
        {
            int status;
            // dhcp is sent as 1 or 0; the reply content is discarded and only the status from
            // request is returned.
            request(localIP, makeBody("CMD", "SETIP", "MAC", macAddress, "DHCP", dhcp ? "1" : "0",
                "IP", ipAddress, "SUBNET_MASK", ipMask, "GATEWAY", ipGate), "MAC", macAddress, out status);
            return status;
        }
    }
}
