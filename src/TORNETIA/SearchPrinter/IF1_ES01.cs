/*
 * Searches the local network for devices by multicasting a service request from every local IPv4
 * interface and collecting the replies. It can also multicast a request that sets one device's IP
 * settings. startPrinterCheck opens one UDP socket per local IPv4 address, starts a receive thread
 * and then a send thread that repeats the request, and returns once the first send has happened or
 * failed. The two threads share the sockets, the volatile run flags and the two result lists;
 * whichever thread stops first clears both request flags, so the other stops too, and the receive
 * thread also ends on its own after the total timeout. Callers then poll isPrinterCheck, call
 * endPrinterCheck to join the threads and close the sockets, and read the results through
 * getIPAddressList or getInfoList.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Management;
using System.Collections;

namespace TORNETIA.SearchPrinter
{
    /// <summary>プリンタを検索するクラス</summary>
    internal class IF1_ES01
    {
        /// <summary>
        /// Status codes returned by startPrinterCheck, endPrinterCheck and setIPSettings and
        /// reported through the list getters' status output; 0 is success, 1 marks a receive run in
        /// progress, and every error code is 1100 or above.
        /// </summary>
        public const int IF1_ES01_SUCCESS = 0;				/* 正常終了								*/
        public const int IF1_ES01_START = 1;				/* 処理中									*/
        public const int IF1_ES01_xRTHREAD = 1100;			/* スレッド起動エラー					*/
        public const int IF1_ES01_E_NOLIST = 1500;			/* 情報None								*/
        public const int IF1_ES01_E_NOIPADDR = 1501;		/* IPアドレス不正（全て0)				*/
        public const int IF1_ES01_ERROR = 2000;				/* 一般エラー								*/
        public const int IF1_ES01_ERROR_0 = 2001;			/* 一般エラー								*/
        public const int IF1_ES01_ERROR_1 = 2002;			/* Send()時にエラーが発生			*/
        public const int IF1_ES01_ERROR_2 = 2003;			/* Recv()時にエラーが発生			*/

        /// <summary>
        /// Destination port of every request, for both the search and setIPSettings; the local
        /// sockets bind to port 0, so their own port is chosen by the system.
        /// </summary>
        private const int SLP_PORT_NUMBER = 427;			/* UDPポート番号							*/
        /// <summary>
        /// The send thread sleeps this long between rounds, so within the default 10-second receive
        /// window the request goes out roughly nine times.
        /// </summary>
        private const int RETRY_INTERVAL_ES01 = 1200;			/* リトライ周期（ミリ秒）				*/
        private const int RECV_TIMEOUT_ES01 = 1500;				/* 受信タイムアウト（ミリ秒）				*/
        private const int SEND_TIMEOUT_ES01 = 1000;			/* 送信タイムアウト（ミリ秒）				*/
        /// <summary>
        /// Seconds; 10 becomes 10 × 1000 = 10000 ms in isRecieveTimeUp.
        /// </summary>
        private const int RECV_TOTAL_TIMEOUT_ES01 = 10;		/* 全体通信タイムアウト（秒）			*/
        private const int RECV_THREAD_TIMEOUT_ES01 = 2000;	/* スレッド 受信タイムアウト（ミリ秒）*/
        private const int SEND_THREAD_TIMEOUT_ES01 = 2000;	/* スレッド 送信タイムアウト（ミリ秒）*/

        /// <summary>
        /// Replies shorter than this are dropped; the URL length sits in bytes 18 and 19 and the
        /// URL text starts at this offset.
        /// </summary>
        private const int SLPV1_RECV_HEADER_SIZE = 20;		/* 受信ヘッダーサイズ					*/

        /// <summary>
        /// Receive window in seconds, counted from startRecieveTimer rather than from thread start.
        /// </summary>
        public int m_recieveTotalTimeout = RECV_TOTAL_TIMEOUT_ES01;   //受信タイマ(スレッド間共用)
        private Thread m_recvThred;                 // recv 用スレッド
        private Thread m_sendThred;                 // send 用スレッド

        /// <summary>受信タイマ(スレッド間共用)</summary>
        /// <param name="timeout"></param>
        public void setRecieveTotalTimeout(int timeout)
        {
            this.m_recieveTotalTimeout = timeout;
        }
        /// <summary>受信タイマ(スレッド間共用)</summary>
        public int getRecieveTotalTimeout()
        {
            return this.m_recieveTotalTimeout;
        }

        /// <summary>
        /// Snapshot of the settings handed to both threads at start; as a struct it is boxed
        /// separately for each Thread.Start, so each thread reads its own copy.
        /// </summary>
        private struct ThreadParam
        {
            public int recieveTotalTimeout;
            public int recvPort;
            public int sendPort;
            public int recvTimeout;
            public int sendTimeout;
            public int sendInterval;
            public byte[] requestPacketData;
        }

        // スレッド間通信用
        private static long m_startTime;
        private int m_recvPort;
        private int m_sendPort;
        private int m_recvTimeout;
        private int m_sendTimeout;
        private int m_sendInterval;
        /// <summary>
        /// Both hold one of the status codes and start as IF1_ES01_ERROR, so the list getters
        /// report an error until a search has both sent and received.
        /// </summary>
        private int m_recieveThreadErrorState;
        private int m_sendThreadErrorState;
        private volatile bool m_bSendUDPPacket;  // 送信スレッドが sendTo を発行した場合に true とする。
        private volatile bool m_bMoveReceieve;         // recv スレッドが活性中は true とする
        private volatile bool m_bMoveSend;         // send スレッドが活性中は true とする
        private volatile bool m_bRequestReceieve;      // recv スレッドを中止させる場合に false にする
        private volatile bool m_bRequestSend;      // send スレッドを中止させる場合に false にする
        private List<string> m_IPAddressList = new List<string>();
        private List<IF1_ES01_Info> m_InfoList = new List<IF1_ES01_Info>();
        /// <summary>
        /// One socket per local IPv4 address, shared by both threads; built by startPrinterCheck,
        /// then closed and set to null by endPrinterCheck.
        /// </summary>
        private UdpClient[] m_udp;

        public IF1_ES01()
        {
            m_bRequestReceieve = false;
            m_bMoveReceieve = false;
            m_bRequestSend = false;
            m_bMoveSend = false;
            m_bSendUDPPacket = false;

            this.m_recieveTotalTimeout = RECV_TOTAL_TIMEOUT_ES01;
            m_recvTimeout = RECV_TIMEOUT_ES01;
            m_sendTimeout = SEND_TIMEOUT_ES01;
            m_sendInterval = RETRY_INTERVAL_ES01;
            m_startTime = 0;
            m_recvPort = m_sendPort = SLP_PORT_NUMBER;

            //前回の結果だけをクリア
            m_recieveThreadErrorState = IF1_ES01_ERROR;
            m_sendThreadErrorState = IF1_ES01_ERROR;
            this.m_IPAddressList = new List<string>();
            this.m_InfoList = new List<IF1_ES01_Info>();
        }

        /// <summary>プリンタのIPアドレス 一覧取得</summary>
        public string[] getIPAddressList()
        {
            int refStatus;
            return getIPAddressList(out refStatus);
        }
        /// <summary>プリンタのIPアドレス 一覧取得</summary>
        public string[] getIPAddressList(out int status)
        {
            status = IF1_ES01_SUCCESS;
            // An empty result is told apart by status: IF1_ES01_E_NOLIST when both threads last
            // ended in success, meaning the search ran and no device answered, otherwise
            // IF1_ES01_ERROR.
            if (m_IPAddressList == null || m_IPAddressList.Count == 0)
            {
                if ((m_sendThreadErrorState == IF1_ES01_SUCCESS) && (m_recieveThreadErrorState == IF1_ES01_SUCCESS))
                {
                    status = IF1_ES01_E_NOLIST;
                }
                else
                {
                    status = IF1_ES01_ERROR;
                }
                return new string[] { };
            }
            return m_IPAddressList.ToArray();
        }
        /// <summary>プリンタの情報 一覧を取得</summary>
        public IF1_ES01_Info[] getInfoList()
        {
            int refStatus;
            return getInfoList(out refStatus);
        }
        /// <summary>プリンタの情報 一覧を取得</summary>
        public IF1_ES01_Info[] getInfoList(out int status)
        {
            status = IF1_ES01_SUCCESS;
            // Same status rule as getIPAddressList; the two lists are filled together, so they
            // have the same count.
            if (m_InfoList == null || m_InfoList.Count == 0)
            {
                if ((m_sendThreadErrorState == IF1_ES01_SUCCESS) && (m_recieveThreadErrorState == IF1_ES01_SUCCESS))
                {
                    status = IF1_ES01_E_NOLIST;
                }
                else
                {
                    status = IF1_ES01_ERROR;
                }
                return new IF1_ES01_Info[] { };
            }
            return m_InfoList.ToArray();
        }
        /// <summary>
        /// RequestPacket取得
        /// service:x-sehps://
        /// </summary>
        private byte[] getRequestPacket()
        {
            byte[] bytes = Encoding.UTF8.GetBytes("service:x-sehps://");
            // For the 18-byte service string the packet is 34 bytes: a 16-byte header whose bytes
            // 2 and 3 hold 0 and 34 as the big-endian total length and whose bytes 14 and 15 hold
            // 0 and 18 as the string length, followed by the string.
            int packetLength = bytes.Length + 16;
            byte[] packet = new byte[packetLength];
            packet[0] = 1;                      // SLP Protocol
            packet[1] = 1;                      // Message Type
            packet[2] = (byte)(packetLength >> 8);
            packet[3] = (byte)packetLength;
            packet[4] = 0;                              		// Flag
            packet[5] = 0;                              		// Flag
            packet[6] = (byte)'e';
            packet[7] = (byte)'n';                      		// Language
            packet[8] = 0;                              		// Character Code
            packet[9] = 0;                              		// Character Code
            packet[10] = 0;                              		// Character Code
            packet[11] = 0;                              		// Multi-PVLC
            packet[12] = 0;                              		// addr
            packet[13] = 0;                              		// addr
            packet[14] = (byte)(bytes.Length >> 8);
            packet[15] = (byte)bytes.Length;
            Array.Copy(bytes, 0, packet, 16, bytes.Length);

            return packet;
        }
        /// <summary>情報抽出</summary>
        private static string extract(string Url, string Key)
        {
            // Returns the text between "Key=" and the next semicolon or the end of Url; for Key
            // x-seh-mode in "x-seh-name=IC123456;x-seh-mode=A;" the result is "A". An empty or
            // null Key, or a key that is absent, yields an empty string.
            if ((Key == "") || (Key == null))
            {
                return "";
            }
            int iStart = Url.IndexOf(Key + "=");
            if (iStart == -1)
            {
                return "";
            }
            iStart += Key.Length + 1;
            int iEnd = Url.IndexOf(";", iStart);
            if (iEnd == -1)
            {
                iEnd = Url.Length;
            }
            return Url.Substring(iStart, iEnd - iStart);
        }
        /// <summary>応答パケットチェック</summary>
        private static bool match(byte[] packet)
        {
            // Accepts only a packet of at least 20 bytes with version byte 1, message type 2, a
            // zero error code in bytes 12 and 13, and a URL length in bytes 18 and 19 that fits
            // after the header; a 30-byte packet, for example, may declare at most 10 URL bytes.
            if (packet == null || packet.Length < SLPV1_RECV_HEADER_SIZE)
            {
                return false;
            }
            if ((packet[0] != 1) ||					// SLP Protocol
                    (packet[1] != 2) ||					// Message Type
                    (packet[12] != 0) ||				// Error code
                    (packet[13] != 0))					// Error code
            {
                return false;
            }

            // URLを取得する
            int urlLength = packet[18] << 8 | packet[19];
            if (urlLength > packet.Length - SLPV1_RECV_HEADER_SIZE)
            {
                return false;
            }
            byte[] urlBuffer = new byte[urlLength];
            Array.Copy(packet, SLPV1_RECV_HEADER_SIZE, urlBuffer, 0, urlLength);
            string url = Encoding.UTF8.GetString(urlBuffer);

            if (!url.EndsWith(";"))
            {
                url += ";";
            }
            return true;
        }
        /// <summary>情報更新</summary>
        private static IF1_ES01_Info getInfo(string ipAddress, byte[] packet)
        {
            IF1_ES01_Info info = new IF1_ES01_Info();
            // URLを取得する
            int urlLength = Math.Min(packet[18] << 8 | packet[19], packet.Length - SLPV1_RECV_HEADER_SIZE);
            byte[] urlBuffer = new byte[urlLength];
            Array.Copy(packet, SLPV1_RECV_HEADER_SIZE, urlBuffer, 0, urlLength);
            string url = Encoding.UTF8.GetString(urlBuffer);

            info.IPAddress = ipAddress;
            // DeviceName and Product are both read from the x-seh-product key.
            info.DeviceName = extract(url, "x-seh-product");
            info.Name = extract(url, "x-seh-name");
            info.Mode = extract(url, "x-seh-mode");

            info.Version = extract(url, "x-seh-ver");
            info.NetType = extract(url, "x-seh-nettype");
            info.Product = extract(url, "x-seh-product");
            info.MACAddress = "";
            // An 8-character name starting with IC yields a MAC address: for IC123456 the builder
            // holds 00:C0:EB:123456, the insert at 11 makes 00:C0:EB:12:3456 and the insert at 14
            // makes 00:C0:EB:12:34:56. Any other name leaves MACAddress empty.
            if (info.Name != null && info.Name.Length == 8 && info.Name.StartsWith("IC"))
            {
                StringBuilder MAC = new StringBuilder("00:C0:EB:");
                MAC.Append(info.Name.Substring(2));
                MAC.Insert(11, ":");
                MAC.Insert(14, ":");
                info.MACAddress = MAC.ToString();
            }
            return info;
        }

        /// <summary>送信メイン処理</summary>
        private void SendThread(object param)
        {
            // Starts as a send error, so the thread reports IF1_ES01_ERROR_1 unless at least one
            // Send returns.
            m_sendThreadErrorState = IF1_ES01_ERROR_1;
            m_bMoveSend = true;
            m_bSendUDPPacket = false;

            ThreadParam tParam = (ThreadParam)param;
            int sendPort = tParam.sendPort;
            byte[] requestPacket = tParam.requestPacketData;

            DebugWriteLine("IF1_ES01 Send/start" + "  m_bRequestSend:" + m_bRequestSend.ToString());
            try
            {
                while (m_bRequestSend)
                {
                    // 受信スレッドが失敗している場合は、送信しても無駄なので中断する
                    if (m_udp == null || m_bMoveReceieve == false)
                    {
                        break;
                    }
                    foreach (var udp in m_udp)
                    {
                        if (udp != null)
                        {
                            foreach (string remoteHost in getMulticastAddress())
                            {
                                DebugWriteLine("IF1_ES01 Send/udp.Send() remoteHost:" + remoteHost + ":"
                                        + sendPort.ToString());
                                // Each round sends the request from every socket to every
                                // multicast group; the byte count returned is only logged.
                                int sendByte = udp.Send(requestPacket, requestPacket.Length, remoteHost, sendPort);

                                DebugWriteLine("IF1_ES01 Send/udp.Send() return code:" + sendByte.ToString());
                                // Any one returned Send sets success and releases the wait in
                                // startPrinterCheck; a later exception sets the error state back
                                // to IF1_ES01_ERROR_1.
                                m_sendThreadErrorState = IF1_ES01_SUCCESS;
                                m_bSendUDPPacket = true;
                            }
                        }
                    }
                    // 次の送信まで時間待ち
                    Thread.Sleep(tParam.sendInterval);
                }
            }
            catch (ArgumentNullException e)
            {
                DebugWriteLine("IF1_ES01 Send/ArgumentNullException:" + e.Message);
                m_sendThreadErrorState = IF1_ES01_ERROR_1;
            }
            catch (ObjectDisposedException e)
            {
                DebugWriteLine("IF1_ES01 Send/ObjectDisposedException:" + e.Message);
                m_sendThreadErrorState = IF1_ES01_ERROR_1;
            }
            catch (InvalidOperationException e)
            {
                DebugWriteLine("IF1_ES01 Send/InvalidOperationException:" + e.Message);
                m_sendThreadErrorState = IF1_ES01_ERROR_1;
            }
            catch (SocketException e)
            {
                DebugWriteLine("IF1_ES01 Send/SocketException:" + e.Message);
                m_sendThreadErrorState = IF1_ES01_ERROR_1;
            }
            catch (Exception e)
            {
                DebugWriteLine("IF1_ES01 Send/Exception:" + e.Message);
                m_sendThreadErrorState = IF1_ES01_ERROR_1;
            }
            finally
            {
                // Setting the sent flag here ends the wait in startPrinterCheck even when nothing
                // was sent. Clearing the receive request stops the receive thread whenever this
                // thread stops, whether by request, by break or by exception.
                m_bSendUDPPacket = true;
                m_bRequestReceieve = false;
                m_bRequestSend = false;
                m_bMoveSend = false;
                DebugWriteLine("IF1_ES01 Send/end");
            }
        }
        /// <summary>受信メイン処理</summary>
        private void RecvThread(object param)
        {
            // START marks a receive run in progress; it turns to SUCCESS after the first pass that
            // finds a non-null socket.
            m_recieveThreadErrorState = IF1_ES01_START;
            m_bMoveReceieve = true;

            ThreadParam tParam = (ThreadParam)param;

            DebugWriteLine("IF1_ES01 Recv/start " + "  m_bRequestReceieve:" + m_bRequestReceieve.ToString());
            try
            {
                while (m_bRequestReceieve)   // sendTo 送信後 解析が終わるまで
                {
                    foreach (var udp in m_udp)
                    {
                        // Drains every datagram already queued on the socket before moving on;
                        // checking Available first keeps Receive from blocking on an empty socket.
                        while (udp != null && udp.Available != 0)
                        {
                            IPEndPoint endPoint = null;
                            byte[] recvBuffer = udp.Receive(ref endPoint);
                            DebugWriteLine("IF1_ES01 Recv/recvBuffer.Length:" + recvBuffer.Length.ToString() + "  udp.Available():"
                                        + udp.Available.ToString() + "  LocalEndPoint:" + udp.Client.LocalEndPoint.ToString());

                            if ((recvBuffer.Length >= SLPV1_RECV_HEADER_SIZE) && match(recvBuffer))
                            {
                                string addr = endPoint.Address.ToString();
                                DebugWriteLine("IF1_ES01 Recv/SEH Address:[" + endPoint.Address + ":" + endPoint.Port + "]");
                                // Replies are kept per sender address: the first valid reply from
                                // an address adds it to both lists, and later replies from that
                                // address, even on another interface, are ignored, which keeps the
                                // two lists index-aligned.
                                if (m_IPAddressList.Count == 0 || !m_IPAddressList.Contains(addr))
                                {
                                    m_IPAddressList.Add(addr);
                                    {
                                        IF1_ES01_Info info = getInfo(addr, recvBuffer);
                                        // Records the local address of the socket that received
                                        // the reply, which tells the caller the interface through
                                        // which the device answered.
                                        info.LocalIPAddress = ((IPEndPoint)udp.Client.LocalEndPoint).Address.ToString();
                                        this.m_InfoList.Add(info);
                                    }
                                }
                            }
                        }
                        if (udp != null)
                        {
                            m_recieveThreadErrorState = IF1_ES01_SUCCESS;
                        }
                    }
                    // The total timeout is checked after each pass over all sockets; it cannot
                    // fire before startRecieveTimer has set the start time.
                    if (isRecieveTimeUp(tParam.recieveTotalTimeout))
                    {
                        DebugWriteLine("IF1_ES01 Recv/recvTimeout:" + tParam.recieveTotalTimeout.ToString());
                        break;
                    }
                    // Polls every 200 ms, so a stop request or timeout takes effect within about
                    // one sleep plus one drain.
                    Thread.Sleep(200);
                }
            }
            catch (ObjectDisposedException e)
            {
                DebugWriteLine("IF1_ES01 Recv/ObjectDisposedException:" + e.Message);
                m_recieveThreadErrorState = IF1_ES01_ERROR_2;
            }
            catch (SocketException e)
            {
                DebugWriteLine("IF1_ES01 Recv/SocketException:" + e.Message);
                m_recieveThreadErrorState = IF1_ES01_ERROR_2;
            }
            catch (Exception e)
            {
                DebugWriteLine("IF1_ES01 Recv/Exception:" + e.Message);
                m_recieveThreadErrorState = IF1_ES01_ERROR_2;
            }
            finally
            {
                // Clearing the send request here stops the send thread, whose loop also quits once
                // m_bMoveReceieve is false.
                m_bRequestReceieve = false;
                m_bRequestSend = false;
                m_bMoveReceieve = false;
                DebugWriteLine("IF1_ES01 Recv/end:");
            }
        }
        /// <summary>
        /// Writes the first length bytes as 0x-prefixed two-digit hex, each followed by a comma, so
        /// {1, 255} gives 0x01,0xff,; length must not exceed the array length.
        /// </summary>
        public static void debugHexDump(byte[] array, int length)
        {
            string dispDebugString = "";
            for (int i = 0; i < length; i++)
            {
                dispDebugString += string.Format("0x{0:x2}", array[i]) + ",";
            }
            DebugWriteLine(dispDebugString);
        }
        /// <summary>プリンタ情報取得</summary>
        public int startPrinterCheck()
        {
            // Stays IF1_ES01_ERROR for the early returns taken when no IPv4 interface is found or
            // a socket cannot be created.
            int funcStatus = IF1_ES01_ERROR;
            // Results of the previous search are dropped first, so the getters return empty lists
            // from this point until new replies arrive.
            m_IPAddressList.Clear();
            m_InfoList.Clear();

            try
            {
                // Existing sockets are reused; endPrinterCheck sets m_udp to null, so the first
                // search after it binds to the current interface list.
                if (m_udp == null || m_udp[0] == null)
                {
                    var localIPv4List = getLocalIPv4Address();
                    if (localIPv4List.Length == 0)
                    {
                        DebugWriteLine("IF1_ES01 Error:No NIC !!!!");
                        return funcStatus;
                    }
                    m_udp = new UdpClient[localIPv4List.Length];
                    int i = 0;
                    foreach (string a in localIPv4List)
                    {
                        // Port 0 lets the system pick a free port on each interface; the receive
                        // thread reads replies from these same sockets.
                        var endPoint = new IPEndPoint(IPAddress.Parse(a), 0);
                        m_udp[i] = new UdpClient(endPoint);
                        m_udp[i].DontFragment = true;
                        m_udp[i].EnableBroadcast = true;
                        m_udp[i].Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        i++;
                    }
                }
            }
            catch (Exception e)
            {
                DebugWriteLine("IF1_ES01 new System.Net.Sockets.UdpClient(" + m_recvPort.ToString() + ")" + e.Message);
                return funcStatus;
            }

            var tParam = new ThreadParam();
            // Settings are captured now, so a later setRecieveTotalTimeout call applies only to
            // the next search.
            tParam.recieveTotalTimeout = this.m_recieveTotalTimeout;
            tParam.recvPort = m_recvPort;
            tParam.sendPort = m_sendPort;
            tParam.recvTimeout = m_recvTimeout;
            tParam.sendTimeout = m_sendTimeout;
            tParam.sendInterval = m_sendInterval;
            tParam.requestPacketData = getRequestPacket();

            //= 受信スレッド =============================
            // The last search's start time would time the new receive thread out before
            // startRecieveTimer runs; zero keeps it waiting until then.
            m_startTime = 0;
            m_bRequestReceieve = false;
            m_recvThred = new Thread(new ParameterizedThreadStart(RecvThread));
            m_recvThred.IsBackground = true;
            m_recvThred.SetApartmentState(ApartmentState.STA);
            m_bRequestReceieve = true;
            // m_bMoveReceieve is set here, not only by the thread, so a receive thread that starts
            // later than the 10 ms sleep below does not make the send thread give up.
            m_bMoveReceieve = true;
            m_recvThred.Start(tParam);

            // 受信を送信より先に実行する(ローカルでの応答情報を取りこぼすため)
            Thread.Sleep(10);

            //= 送信スレッド =============================
            m_bRequestSend = false;
            m_sendThred = new Thread(new ParameterizedThreadStart(SendThread));
            m_sendThred.IsBackground = true;
            m_sendThred.SetApartmentState(ApartmentState.STA);
            // The flag is set before Start so the loop runs on its first check. The last search's
            // sent flag is cleared, so the wait below lasts until this thread has sent.
            m_bRequestSend = true;
            m_bSendUDPPacket = false;
            m_sendThred.Start(tParam);

            //
            startRecieveTimer();    // 受信タイマースタート

            // 送信スレッドが送信するか、終了するまで待つ
            while (!m_bSendUDPPacket)
            {
                Thread.Sleep(100);
            }
            // IF1_ES01_SUCCESS once any send returned, otherwise IF1_ES01_ERROR_1 from a send
            // thread that ended without sending.
            funcStatus = m_sendThreadErrorState;
            // 異常終了なら受信を即座に止める
            if (funcStatus != IF1_ES01_SUCCESS)
            {
                m_bRequestReceieve = false;
            }
            return funcStatus;
        }

        /// <summary>
        /// True while either thread is marked active; endPrinterCheck clears both marks even when a
        /// join times out.
        /// </summary>
        public bool isPrinterCheck()
        {
            return m_bMoveReceieve || m_bMoveSend;
        }

        /// <summary>プリンタ検索の終了</summary>
        public int endPrinterCheck()
        {
            // Returns the receive thread's last state: SUCCESS, START if no pass over a socket
            // completed, ERROR_2 after an exception, or ERROR when no search has run since
            // construction.
            int funcStatus = m_recieveThreadErrorState;
            if (m_sendThred != null)
            {
                try
                {
                    // Clearing the request flag lets the loop end at its next check; Join waits at
                    // most 2000 ms, and the thread is marked stopped afterwards either way.
                    m_bRequestSend = false;
                    m_sendThred.Join(SEND_THREAD_TIMEOUT_ES01);
                }
                catch (System.ArgumentOutOfRangeException e)
                {
                    DebugWriteLine("IF1_ES01 m_sendThred.join()" + e.Message);
                }
                catch (System.Threading.ThreadStateException e)
                {
                    DebugWriteLine("IF1_ES01 m_sendThred.join()" + e.Message);
                }
                finally
                {
                    m_bMoveSend = false;
                }
            }
            if (m_recvThred != null)
            {
                try
                {
                    // The send thread's finally clears this flag too, but only if that thread
                    // ended within its join.
                    m_bRequestReceieve = false;
                    m_recvThred.Join(RECV_THREAD_TIMEOUT_ES01);
                }
                catch (System.ArgumentOutOfRangeException e)
                {
                    DebugWriteLine("IF1_ES01 m_recvThred.join():" + e.Message);
                }
                catch (System.Threading.ThreadStateException e)
                {
                    DebugWriteLine("IF1_ES01 m_recvThred.join():" + e.Message);
                }
                finally
                {
                    m_bMoveReceieve = false;
                }
            }
            if (m_udp != null)
            {
                foreach (var udp in m_udp)
                {
                    if (udp != null)
                    {
                        // Sockets are closed only after both joins have returned or timed out.
                        udp.Close();
                    }
                }
                // Set to null so the next startPrinterCheck builds new sockets.
                m_udp = null;
            }
            return funcStatus;
        }

        /// <summary>受信真理時間のスタート</summary>
        private void startRecieveTimer()
        {
            // TickCount is in milliseconds; a zero start time counts as not started.
            m_startTime = Environment.TickCount;
        }
        /// <summary>受信タイムアウト</summary>
        private bool isRecieveTimeUp(int timeout)
        {
            // With a start of 5000 and a timeout of 10 seconds this turns true once TickCount
            // reaches 15000.
            return (m_startTime == 0) ? false : (Environment.TickCount >= (m_startTime + timeout * 1000));
        }

        /// <summary>送信先IPアドレス 取得</summary>
        private static string[] getMulticastAddress()
        {
            // Both the search and setIPSettings send to this one IPv4 multicast group.
            return new string[] { "224.0.1.22" };
        }

        /// <summary>
        /// Asks WMI for IP-enabled adapter configurations and keeps each adapter's first address
        /// when both it and the first subnet entry parse to 4 bytes. An adapter whose first address
        /// is IPv6 is skipped, and one whose arrays are missing or unparsable is logged and
        /// skipped.
        /// </summary>
        private static string[] getLocalIPv4Address()
        {
            var ret = new System.Collections.ArrayList { };

            var query = new ManagementObjectSearcher("select * from Win32_NetworkAdapterConfiguration where IPEnabled = True");
            foreach (ManagementObject n in query.Get())
            {
                try
                {
                    string[] IPSubnet = (string[])n["IPSubnet"];
                    string[] IPAddress = (string[])n["IPAddress"];
                    IPAddress IPSubnetBinary = System.Net.IPAddress.Parse(IPSubnet[0]);
                    IPAddress IPAddressBinary = System.Net.IPAddress.Parse(IPAddress[0]);
                    byte[] SubnetBytes = IPSubnetBinary.GetAddressBytes();
                    byte[] AddressBytes = IPAddressBinary.GetAddressBytes();
                    if ((SubnetBytes.Length == 4) && (AddressBytes.Length == 4))
                    {
                        ret.Add(IPAddressBinary.ToString());
                    }
                }
                catch (Exception e)
                {
                    DebugWriteLine("IF1_ES01 getLocalIPv4Address Exception:" + e.Message);
                }
            }
            return (string[])ret.ToArray(typeof(string));
        }


        /// <summary>デバッグ出力</summary>
        private static void DebugWriteLine(string message)
        {
        }
        /// <summary>
        /// Uses the same 16-byte header as getRequestPacket; the body is the service string
        /// followed by the new address, name, mask and gateway as key == value pairs separated by
        /// commas, and its byte length goes into bytes 14 and 15.
        /// </summary>
        private byte[] makeSetIpAddressPacket(String uniqueName, String ipAddress, String ipMask, String ipGate)
        {
            byte[] dataBinary = Encoding.UTF8.GetBytes("service:x-sehps://x-seh-ip == "
                                + ipAddress + ", x-seh-name == "
                                + uniqueName + ",x-seh-ipmask == "
                                + ipMask + ",x-seh-ipgate == "
                                + ipGate);
            int packetLength = dataBinary.Length + 16;
            byte[] packet = new byte[packetLength];
            packet[0] = 1;                      // SLP Protocol
            packet[1] = 1;                      // Message Type
            packet[2] = (byte)(packetLength >> 8);
            packet[3] = (byte)packetLength;
            packet[4] = 0;                              		// Flag
            packet[5] = 0;                              		// Flag
            packet[6] = (byte)'e';
            packet[7] = (byte)'n';                      		// Language
            packet[8] = 0;                              		// Character Code
            packet[9] = 0;                              		// Character Code
            packet[10] = 0;                              		// Character Code
            packet[11] = 0;                              		// Multi-PVLC
            packet[12] = 0;                              		// addr
            packet[13] = 0;                              		// addr
            packet[14] = (byte)(dataBinary.Length >> 8);
            packet[15] = (byte)dataBinary.Length;
            Array.Copy(dataBinary, 0, packet, 16, dataBinary.Length);
            return packet;
        }
        /// <summary>
        /// Sends one set request from a temporary socket bound to localHost and closes the socket
        /// in finally. Any exception returns IF1_ES01_ERROR and also sets m_sendThreadErrorState to
        /// IF1_ES01_ERROR_1, which the list getters read.
        /// </summary>
        public int setIPSettings(String localHost, String uniqueName, String ipAddress, String ipMask, String ipGate)
        {
            DebugWriteLine("IF1_ES01 setIPSettings:Start");
            int returnCode = IF1_ES01_ERROR;
            UdpClient UDPClient = null;
            try
            {
                // ------------ ソケットの作成 ------------
                UDPClient = new UdpClient( new IPEndPoint(IPAddress.Parse(localHost), 0));
                UDPClient.DontFragment = true;
                UDPClient.EnableBroadcast = true;
                UDPClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // ------------ 送信処理 ------------
                byte[] buffer = makeSetIpAddressPacket(uniqueName, ipAddress, ipMask, ipGate);

                foreach (string remoteHost in getMulticastAddress())
                {
                    int sendByte = UDPClient.Send(buffer, buffer.Length, remoteHost, SLP_PORT_NUMBER);
                    // Success needs the whole packet sent to one group; a short send moves on to
                    // the next group, and with a single group the result stays IF1_ES01_ERROR.
                    if (buffer.Length == sendByte)
                    {
                        returnCode = IF1_ES01_SUCCESS;
                        break;
                    }
                }
            }
            catch (ArgumentNullException e)
            {
                DebugWriteLine("IF1_ES01 Send/ArgumentNullException:" + e.Message);
                m_sendThreadErrorState = IF1_ES01_ERROR_1;
            }
            catch (ObjectDisposedException e)
            {
                DebugWriteLine("IF1_ES01 Send/ObjectDisposedException:" + e.Message);
                m_sendThreadErrorState = IF1_ES01_ERROR_1;
            }
            catch (InvalidOperationException e)
            {
                DebugWriteLine("IF1_ES01 Send/InvalidOperationException:" + e.Message);
                m_sendThreadErrorState = IF1_ES01_ERROR_1;
            }
            catch (SocketException e)
            {
                DebugWriteLine("IF1_ES01 Send/SocketException:" + e.Message);
                m_sendThreadErrorState = IF1_ES01_ERROR_1;
            }
            catch (Exception e)
            {
                DebugWriteLine("IF1_ES01 Send/Exception:" + e.Message);
                m_sendThreadErrorState = IF1_ES01_ERROR_1;
            }
            finally
            {
                if (UDPClient != null)
                {
                    UDPClient.Close();
                    UDPClient = null;
                }
                DebugWriteLine("IF1_ES01 Send/end");
            }
            DebugWriteLine("IF1_ES01 setIPSettings:End");
            return returnCode;
        }
        /// <summary>
        /// Runs setIPSettings on a new thread and blocks in Join until it finishes; result,
        /// captured by the lambda, carries the return code back.
        /// </summary>
        public int setIPSettingsThread(String localHost, String uniqueName, String ipAddress, String ipMask, String ipGate)
        {
            int result = IF1_ES01_ERROR;
            System.Threading.Thread th = new System.Threading.Thread(() =>
            {
                result = this.setIPSettings(localHost, uniqueName, ipAddress, ipMask, ipGate);
            });
            th.Start();
            th.Join();
            return result;
        }
    }
}

namespace TORNETIA.SearchPrinter
{
    /// <summary>
    /// One device per reply: fields come from the reply's URL keys, plus the replying address and
    /// the local interface that received it; any unset field stays an empty string.
    /// </summary>
    internal class IF1_ES01_Info
    {
        public String IPAddress = "";
        public String MACAddress = "";
        public String DeviceName = "";
        public String Name = "";
        public String Mode = "";
        public String Version = "";
        public String NetType = "";
        public String Product = "";
        public String LocalIPAddress = "";
    }
}
