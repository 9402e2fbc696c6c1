using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices.ComTypes;

namespace TORNETIA.SearchPrinter
{
    /// <summary>
    /// Plain data holder for one interface board found by the search; every field starts at 0 or an
    /// empty string, so an unfilled field reads as zero or empty rather than null.
    /// </summary>
    internal class IF1_WF01_Info
    {
        //IF1에 대한 정보
        public int NetworkType = 0;               //(1=Wireless 0=Wire)
        public int SoftwareBus = 0;               //(NoBus 0, LanBus 1, DebugBus 2, MirrorBus 3)
        /// <summary>
        /// Codes are powers of two, so a board reporting several kinds is expected to OR them
        /// together here.
        /// </summary>
        public int IsUds = 0;                      //(SerialUds 1,  SpiUds 2,  EtherUds 4,  DebugUds 8, DynamixelUds 16, 32,  ADPacketUds 64, CanUds 128)
        public int NPort = 0;                      //(One Port 0x1,        Two Port 0x2,  FourPort 0x4)
        public int StorageMode = 0;               //InMemory=0")  InFile=1
        public string IPAddress = "";
        public string MACAddress = "";
        public string DeviceName = "";            //LanBus, DebugBus, SerialUds, EtherUds, ADPacketUds, CanUds
        public string BoardName = "";             //1)LanBus(MPU VERSION), MoBus, Dynamixel 2)DebugBus(ZIGBEE VERSION) 3)EtherUds  4)ADPacketUds  5)CanUds, SerialUds
        public string Description = "";
        public string FirmwareVersion = "";       //Printf("FirmwareVersion=%d.%d", bModuleID, bModuleVersion); 
        public string ProtocolVersion = "";       //sprintf(sProtocolVersion, "%d.%d", ptMe->m_ptOpt->m_bProtocolID, ptMe->m_ptOpt->m_bProtocolVersion);    v1.0
        /// <summary>
        /// Holds whichever address the connection type uses, so its format changes with NetworkType
        /// and SoftwareBus.
        /// </summary>
        public string Identify = "";              //IP주소값(Ether P2P), XBee HighAddress + LowAdress(Wireless P2P), Debug수행시 0x0000 + 0x0000(Wireless Mesh) 
        public string LocalIPAddress = "";
        public IF1_WF01_Info()
        {
        }
    }
    //키워드별 계측기 정보
    internal class IF1_WF01_Info2
    {
        //계측기에 대한 정보
        public string MAC = "";
        /// <summary>
        /// Kept as the hex text the device reports, not converted to a number.
        /// </summary>
        public string ENET_SPD = "";//Hex
        public string DHCP = "";
        public string IP = "";
        public string SUBNET_MASK = "";
        public string GATEWAY = "";
        public string DNS_SERVER = "";
        public string MANUAL_DNS_SERVER = "";
        public string DHCP_SERVER = "";
        /// <summary>
        /// Hex text as well, like ENET_SPD.
        /// </summary>
        public string DHCP_LEASE_TIME = "";//Hex
    }
}
