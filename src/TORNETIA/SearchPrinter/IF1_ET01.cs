using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

namespace TORNETIA.SearchPrinter
{
    /// <summary>
    /// Every field starts as an empty string, so an unfilled value reads as "" rather than null.
    /// </summary>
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

    /// <summary>
    /// Every field likewise defaults to an empty string until it is set.
    /// </summary>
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
