using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices.ComTypes;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;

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

namespace TORNETIA.SearchPrinter
{
    /// <summary>
    /// Search and requests of the IF1 boards that talk KEY=VALUE text lines over UDP (IF1_ET01,
    /// IF1_WF01). As in IF1_ES01, a search runs a receive and a send thread: the request goes from
    /// each local IPv4 adapter to that adapter's broadcast address on the board's port, and the
    /// replies fill the lists until the search time is up.
    /// </summary>
    internal abstract class IF1_Board<TInfo> where TInfo : class
    {
        public const int IF1_SUCCESS = 0;				/* 正常終了								*/
        public const int IF1_START = 1;				/* 処理中									*/
        public const int IF1_E_NOLIST = 1500;			/* 情報None								*/
        public const int IF1_ERROR = 2000;				/* 一般エラー（拒否）					*/
        public const int IF1_ERROR_1 = 2002;			/* Send()時にエラーが発生			*/
        public const int IF1_ERROR_2 = 2003;			/* Recv()時にエラー、応答なし		*/

        private const int RETRY_INTERVAL = 1200;		/* リトライ周期（ミリ秒）				*/
        private const int RECV_TIMEOUT = 1500;			/* 要求の応答待ち（ミリ秒）			*/
        private const int THREAD_TIMEOUT = 2000;		/* スレッド終了待ち（ミリ秒）		*/

        private readonly int m_port;
        private int m_recieveTotalTimeout = 10;         // 検索時間（秒）
        private int m_startTime;
        private Thread m_recvThred;
        private Thread m_sendThred;
        private volatile bool m_bRequest;               // 両スレッドを中止させる場合に false にする
        private volatile bool m_bMoveReceieve;
        private volatile bool m_bMoveSend;
        private volatile bool m_bSendUDPPacket;
        private int m_recieveThreadErrorState = IF1_ERROR;
        private int m_sendThreadErrorState = IF1_ERROR;
        private List<string> m_IPAddressList = new List<string>();
        private List<TInfo> m_InfoList = new List<TInfo>();
        private UdpClient[] m_udp;
        private string[] m_broadcast;

        protected IF1_Board(int port)
        {
            m_port = port;
        }

        /// <summary>Search request sent from the adapter with localIP.</summary>
        protected abstract string getSearchRequest(string localIP);

        /// <summary>The board found by a reply, or null when the reply is not a search reply.</summary>
        protected abstract TInfo getInfo(Dictionary<string, string> reply, string ipAddress, string localIPAddress);

        public void setRecieveTotalTimeout(int timeout)
        {
            m_recieveTotalTimeout = timeout;
        }

        /// <summary>プリンタ情報取得: returns once the first request went out.</summary>
        public int startPrinterCheck()
        {
            m_IPAddressList.Clear();
            m_InfoList.Clear();
            try
            {
                List<string[]> adapters = getLocalAdapters();
                if (adapters.Count == 0)
                {
                    return IF1_ERROR;
                }
                m_udp = new UdpClient[adapters.Count];
                m_broadcast = new string[adapters.Count];
                for (int i = 0; i < adapters.Count; i++)
                {
                    m_udp[i] = openSocket(adapters[i][0]);
                    m_broadcast[i] = adapters[i][1];
                }
            }
            catch (Exception)
            {
                endPrinterCheck();
                return IF1_ERROR;
            }
            m_startTime = Environment.TickCount;
            m_bSendUDPPacket = false;
            m_bRequest = m_bMoveReceieve = m_bMoveSend = true;
            m_recvThred = new Thread(RecvThread);
            m_recvThred.IsBackground = true;
            m_recvThred.Start();
            m_sendThred = new Thread(SendThread);
            m_sendThred.IsBackground = true;
            m_sendThred.Start();
            while (!m_bSendUDPPacket)
            {
                Thread.Sleep(100);
            }
            if (m_sendThreadErrorState != IF1_SUCCESS)
            {
                m_bRequest = false;
            }
            return m_sendThreadErrorState;
        }

        public bool isPrinterCheck()
        {
            return m_bMoveReceieve || m_bMoveSend;
        }

        /// <summary>プリンタ検索の終了</summary>
        public int endPrinterCheck()
        {
            int funcStatus = m_recieveThreadErrorState;
            m_bRequest = false;
            if (m_sendThred != null)
            {
                m_sendThred.Join(THREAD_TIMEOUT);
            }
            if (m_recvThred != null)
            {
                m_recvThred.Join(THREAD_TIMEOUT);
            }
            m_bMoveSend = m_bMoveReceieve = false;
            if (m_udp != null)
            {
                foreach (UdpClient udp in m_udp)
                {
                    if (udp != null)
                    {
                        udp.Close();
                    }
                }
                m_udp = null;
            }
            return funcStatus;
        }

        /// <summary>
        /// プリンタのIPアドレス 一覧取得: an empty list is E_NOLIST when both threads ended
        /// cleanly, else ERROR.
        /// </summary>
        public string[] getIPAddressList(out int status)
        {
            status = IF1_SUCCESS;
            if (m_IPAddressList.Count == 0)
            {
                bool clean = m_sendThreadErrorState == IF1_SUCCESS && m_recieveThreadErrorState == IF1_SUCCESS;
                status = clean ? IF1_E_NOLIST : IF1_ERROR;
            }
            return m_IPAddressList.ToArray();
        }

        /// <summary>プリンタの情報 一覧を取得</summary>
        public TInfo[] getInfoList()
        {
            return m_InfoList.ToArray();
        }

        private void SendThread()
        {
            m_sendThreadErrorState = IF1_ERROR_1;
            try
            {
                while (m_bRequest)
                {
                    for (int i = 0; i < m_udp.Length; i++)
                    {
                        string localIP = ((IPEndPoint)m_udp[i].Client.LocalEndPoint).Address.ToString();
                        byte[] packet = Encoding.UTF8.GetBytes(getSearchRequest(localIP));
                        m_udp[i].Send(packet, packet.Length, m_broadcast[i], m_port);
                    }
                    m_sendThreadErrorState = IF1_SUCCESS;
                    m_bSendUDPPacket = true;
                    // 次の送信まで時間待ち
                    for (int wait = 0; wait < RETRY_INTERVAL && m_bRequest; wait += 100)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception)
            {
                m_sendThreadErrorState = IF1_ERROR_1;
            }
            finally
            {
                m_bSendUDPPacket = true;
                m_bRequest = false;
                m_bMoveSend = false;
            }
        }

        private void RecvThread()
        {
            m_recieveThreadErrorState = IF1_START;
            try
            {
                while (m_bRequest && Environment.TickCount - m_startTime < m_recieveTotalTimeout * 1000)
                {
                    foreach (UdpClient udp in m_udp)
                    {
                        while (udp.Available != 0)
                        {
                            IPEndPoint endPoint = null;
                            byte[] recvBuffer = udp.Receive(ref endPoint);
                            string addr = endPoint.Address.ToString();
                            string localIP = ((IPEndPoint)udp.Client.LocalEndPoint).Address.ToString();
                            TInfo info = getInfo(parse(recvBuffer), addr, localIP);
                            // Each address is recorded once, so both lists line up by index.
                            if (info != null && !m_IPAddressList.Contains(addr))
                            {
                                m_IPAddressList.Add(addr);
                                m_InfoList.Add(info);
                            }
                        }
                    }
                    m_recieveThreadErrorState = IF1_SUCCESS;
                    Thread.Sleep(200);
                }
            }
            catch (Exception)
            {
                m_recieveThreadErrorState = IF1_ERROR_2;
            }
            finally
            {
                m_bRequest = false;
                m_bMoveReceieve = false;
            }
        }

        /// <summary>
        /// Sends one request from the adapter with localIP and gives the first reply whose key
        /// holds value: status SUCCESS when it says RESULT=0, ERROR when the board refused,
        /// ERROR_2 (and null) when no reply came.
        /// </summary>
        protected Dictionary<string, string> request(string localIP, string body, string key, string value, out int status)
        {
            status = IF1_ERROR;
            try
            {
                string broadcast = null;
                foreach (string[] adapter in getLocalAdapters())
                {
                    if (adapter[0] == localIP)
                    {
                        broadcast = adapter[1];
                    }
                }
                if (broadcast == null)
                {
                    return null;
                }
                using (UdpClient udp = openSocket(localIP))
                {
                    byte[] packet = Encoding.UTF8.GetBytes(body);
                    status = IF1_ERROR_1;
                    udp.Send(packet, packet.Length, broadcast, m_port);
                    status = IF1_ERROR_2;
                    for (int start = Environment.TickCount; Environment.TickCount - start < RECV_TIMEOUT; )
                    {
                        if (udp.Available == 0)
                        {
                            Thread.Sleep(10);
                            continue;
                        }
                        IPEndPoint endPoint = null;
                        Dictionary<string, string> reply = parse(udp.Receive(ref endPoint));
                        string text;
                        if (reply.TryGetValue(key, out text) && string.Compare(text, value, true) == 0 && reply.TryGetValue("RESULT", out text))
                        {
                            status = (text == "0") ? IF1_SUCCESS : IF1_ERROR;
                            return reply;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>KEY=VALUE lines of the given pairs; a null or empty value is left out.</summary>
        protected static string makeBody(params string[] pairs)
        {
            StringBuilder body = new StringBuilder();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                if (!string.IsNullOrEmpty(pairs[i + 1]))
                {
                    body.Append(pairs[i]).Append('=').Append(pairs[i + 1]).Append('\n');
                }
            }
            return body.ToString();
        }

        private static Dictionary<string, string> parse(byte[] packet)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in Encoding.UTF8.GetString(packet).Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    values[line.Substring(0, eq)] = line.Substring(eq + 1).TrimEnd('\r');
                }
            }
            return values;
        }

        /// <summary>
        /// Sets each public field of info that the reply names; a value that does not fit the
        /// field is skipped. A null reply leaves info as it is.
        /// </summary>
        protected static T fill<T>(T info, Dictionary<string, string> reply)
        {
            if (reply != null)
            {
                foreach (FieldInfo field in typeof(T).GetFields())
                {
                    string text;
                    int number;
                    if (!reply.TryGetValue(field.Name, out text))
                    {
                        continue;
                    }
                    if (field.FieldType == typeof(string))
                    {
                        field.SetValue(info, text);
                    }
                    else if (int.TryParse(text, out number))
                    {
                        field.SetValue(info, number);
                    }
                }
            }
            return info;
        }

        private static UdpClient openSocket(string localIP)
        {
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(localIP), 0));
            udp.EnableBroadcast = true;
            return udp;
        }

        /// <summary>
        /// The first IPv4 address and the broadcast address of each up, non-loopback adapter.
        /// </summary>
        private static List<string[]> getLocalAdapters()
        {
            List<string[]> adapters = new List<string[]>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation a in nic.GetIPProperties().UnicastAddresses)
                {
                    if (a.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        byte[] address = a.Address.GetAddressBytes();
                        byte[] mask = a.IPv4Mask.GetAddressBytes();
                        for (int i = 0; i < 4; i++)
                        {
                            address[i] |= (byte)~mask[i];
                        }
                        adapters.Add(new string[] { a.Address.ToString(), new IPAddress(address).ToString() });
                        break;
                    }
                }
            }
            return adapters;
        }
    }

    /// <summary>
    /// IF1_WF01 board: searched, read and set by its Identify (UniqueName); every request carries
    /// the PC's MAC address. Login and Logout are answered as accepted or refused.
    /// </summary>
    internal class IF1_WF01 : IF1_Board<IF1_WF01_Info>
    {
        private const int WF01_PORT_NUMBER = 9301;

        public IF1_WF01() : base(WF01_PORT_NUMBER)
        {
        }

        protected override string getSearchRequest(string localIP)
        {
            return makeBody("CMD", "SEARCH", "PCMAC", GetPhysicalAddress(localIP));
        }

        protected override IF1_WF01_Info getInfo(Dictionary<string, string> reply, string ipAddress, string localIPAddress)
        {
            if (!reply.ContainsKey("Identify"))
            {
                return null;
            }
            IF1_WF01_Info info = fill(new IF1_WF01_Info(), reply);
            info.IPAddress = ipAddress;
            info.LocalIPAddress = localIPAddress;
            return info;
        }

        /// <summary>
        /// MAC address of the local adapter holding localIP, as 00:11:22:33:44:55; "" when none.
        /// </summary>
        public static string GetPhysicalAddress(string localIP)
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation a in nic.GetIPProperties().UnicastAddresses)
                {
                    if (a.Address.ToString() == localIP)
                    {
                        byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                        return (mac.Length == 0) ? "" : BitConverter.ToString(mac).Replace('-', ':');
                    }
                }
            }
            return "";
        }

        public int Login(string localIP, string pcMac, string uniqueName, string user, string password)
        {
            int status;
            request(localIP, makeBody("CMD", "LOGIN", "PCMAC", pcMac, "Identify", uniqueName, "USER", user, "PASSWORD", password), "Identify", uniqueName, out status);
            return status;
        }

        public int Logout(string localIP, string pcMac, string uniqueName)
        {
            int status;
            request(localIP, makeBody("CMD", "LOGOUT", "PCMAC", pcMac, "Identify", uniqueName), "Identify", uniqueName, out status);
            return status;
        }

        public IF1_WF01_Info2 getInfo2(string localIP, string pcMac, string uniqueName, out int status)
        {
            return fill(new IF1_WF01_Info2(), request(localIP, makeBody("CMD", "GETINFO", "PCMAC", pcMac, "Identify", uniqueName), "Identify", uniqueName, out status));
        }

        /// <summary>
        /// Only the values given are sent, and the board changes only those.
        /// </summary>
        public int setIPSettings(string localIP, string pcMac, string uniqueName, string ipAddress, string ipMask, string ipGate, bool dhcp)
        {
            int status;
            request(localIP, makeBody("CMD", "SETIP", "PCMAC", pcMac, "Identify", uniqueName, "DHCP", dhcp ? "1" : "0",
                "IP", ipAddress, "SUBNET_MASK", ipMask, "GATEWAY", ipGate), "Identify", uniqueName, out status);
            return status;
        }
    }
}
