// Stand-in printer (a device), for runs and tests without the hardware. It answers what TORNETIA sends:
//   TCP 9100 on every address: the model-ID request (GS I 1) with the model ID it is started with, the
//     real-time status (DLE EOT 1) with one status byte, the settings reads (GS ( E functions 4, 6, 12)
//     from the settings it keeps, the settings-write handshake (function 1 answered with three bytes,
//     functions 3, 5, 11 kept while in setting mode, function 2 ends it), and raster (GS v 0) and gray
//     (GS ( z) images, which it takes in and drops.
//   UDP: the LAN boards it plays, each answering from its own address: ES01 (SLP on group 224.0.1.22,
//     port 427), ET01 (port 9300) and WF01 (port 9301), keeping the IP settings they are given.
// Usage: StandInPrinter [--model ID] [--es01 IP,NAME] [--et01 IP,MAC,SERIAL] [--wf01 IP,MAC,IDENTIFY,USER,PASSWORD]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace StandInPrinter
{
    class Board
    {
        public string Kind, Name, Mac, Ip, Mask = "255.255.255.0", Gate, Dhcp = "0", User, Password;
        public UdpClient Socket;

        /// <summary>Answers from ip from now on; an address this machine lacks keeps the old socket.</summary>
        public void Bind(string ip)
        {
            try
            {
                UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 0));
                if (Socket != null)
                {
                    Socket.Close();
                }
                Socket = socket;
            }
            catch (SocketException e)
            {
                Console.WriteLine(Kind + " " + Name + ": cannot answer from " + ip + ": " + e.Message);
            }
            Ip = ip;
        }

        public void Reply(string text, IPEndPoint to)
        {
            Reply(Encoding.UTF8.GetBytes(text), to);
        }

        public void Reply(byte[] packet, IPEndPoint to)
        {
            Socket.Send(packet, packet.Length, to);
        }

        /// <summary>Takes the IP settings that the request names.</summary>
        public void Apply(Dictionary<string, string> request)
        {
            string value;
            if (request.TryGetValue("DHCP", out value)) Dhcp = value;
            if (request.TryGetValue("SUBNET_MASK", out value)) Mask = value;
            if (request.TryGetValue("GATEWAY", out value)) Gate = value;
            if (request.TryGetValue("IP", out value)) Bind(value);
            Console.WriteLine(Kind + " " + Name + ": IP " + Ip + " mask " + Mask + " gateway " + Gate + " DHCP " + Dhcp);
        }
    }

    static class Program
    {
        static byte ModelId = 32;
        static readonly List<Board> Boards = new List<Board>();
        static readonly object Lock = new object();
        // The settings kept: memory switches (8 digits each), customized values, serial settings.
        static readonly Dictionary<int, string> MemorySwitch = new Dictionary<int, string>();
        static readonly Dictionary<int, int> Customize = new Dictionary<int, int>();
        static readonly Dictionary<int, string> Serial = new Dictionary<int, string> { { 1, "9600" }, { 2, "0" }, { 3, "0" }, { 4, "8" } };

        static int Main(string[] args)
        {
            for (int n = 1; n <= 8; n++)
            {
                MemorySwitch[n] = "00000000";
            }
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string[] v = args[i + 1].Split(',');
                switch (args[i])
                {
                    case "--model": ModelId = byte.Parse(v[0]); break;
                    case "--es01": AddBoard("ES01", v[0], v[1], null, null, null); break;
                    case "--et01": AddBoard("ET01", v[0], v[2], v[1], null, null); break;
                    case "--wf01": AddBoard("WF01", v[0], v[2], v[1], v[3], v[4]); break;
                    default:
                        Console.Error.WriteLine("usage: StandInPrinter [--model ID] [--es01 IP,NAME] [--et01 IP,MAC,SERIAL] [--wf01 IP,MAC,IDENTIFY,USER,PASSWORD]");
                        return 2;
                }
            }
            UdpClient es01 = Listen(427);
            es01.JoinMulticastGroup(IPAddress.Parse("224.0.1.22"));
            Run(() => BoardLoop(es01, Es01));
            UdpClient et01 = Listen(9300);
            Run(() => BoardLoop(et01, Et01));
            UdpClient wf01 = Listen(9301);
            Run(() => BoardLoop(wf01, Wf01));
            TcpListener listener = new TcpListener(IPAddress.Any, 9100);
            listener.Start();
            Console.WriteLine("StandInPrinter: model " + ModelId + ", " + Boards.Count + " board(s), ready");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Run(() => Serve(client));
            }
        }

        static void AddBoard(string kind, string ip, string name, string mac, string user, string password)
        {
            Board board = new Board { Kind = kind, Name = name, Mac = mac, User = user, Password = password };
            board.Gate = ip.Substring(0, ip.LastIndexOf('.')) + ".254";
            board.Bind(ip);
            Boards.Add(board);
        }

        static void Run(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        static UdpClient Listen(int port)
        {
            UdpClient udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            return udp;
        }

        static void BoardLoop(UdpClient udp, Action<Board, byte[], IPEndPoint> answer)
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] packet = udp.Receive(ref from);
                lock (Lock)
                {
                    foreach (Board board in Boards)
                    {
                        try
                        {
                            answer(board, packet, from);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(board.Kind + " " + board.Name + ": " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>SLP: a search is answered with the board's URL; a set-IP packet naming the board is taken.</summary>
        static void Es01(Board board, byte[] packet, IPEndPoint from)
        {
            if (board.Kind != "ES01" || packet.Length < 16 || packet[0] != 1 || packet[1] != 1)
            {
                return;
            }
            string text = Encoding.UTF8.GetString(packet, 16, packet.Length - 16);
            if (!text.Contains("x-seh-ip =="))
            {
                string url = "service:x-sehps://" + board.Ip + "/;x-seh-name=" + board.Name + ";x-seh-product=ES01;x-seh-mode=0;x-seh-ver=1.00;x-seh-nettype=wired;";
                byte[] urlBytes = Encoding.UTF8.GetBytes(url);
                byte[] reply = new byte[20 + urlBytes.Length];
                reply[0] = 1;                                   // SLP version
                reply[1] = 2;                                   // service reply
                reply[2] = (byte)(reply.Length >> 8);
                reply[3] = (byte)reply.Length;
                reply[6] = (byte)'e';
                reply[7] = (byte)'n';
                reply[15] = 1;                                  // one URL; error code (12, 13) stays 0
                reply[16] = reply[17] = 0xFF;                   // lifetime
                reply[18] = (byte)(urlBytes.Length >> 8);
                reply[19] = (byte)urlBytes.Length;
                Array.Copy(urlBytes, 0, reply, 20, urlBytes.Length);
                board.Reply(reply, from);
            }
            else if (SlpValue(text, "x-seh-name") == board.Name)
            {
                board.Apply(new Dictionary<string, string> {
                    { "IP", SlpValue(text, "x-seh-ip") }, { "SUBNET_MASK", SlpValue(text, "x-seh-ipmask") }, { "GATEWAY", SlpValue(text, "x-seh-ipgate") } });
            }
        }

        static string SlpValue(string text, string key)
        {
            return Regex.Match(text, key + " == ([^,]*)").Groups[1].Value.Trim();
        }

        /// <summary>ET01: found by a search, read and set by its MAC; replies end with PACKETEND.</summary>
        static void Et01(Board board, byte[] packet, IPEndPoint from)
        {
            Dictionary<string, string> request = Parse(packet);
            string cmd, mac;
            if (board.Kind != "ET01" || !request.TryGetValue("CMD", out cmd))
            {
                return;
            }
            bool mine = request.TryGetValue("MAC", out mac) && string.Compare(mac, board.Mac, true) == 0;
            if (cmd == "SETIP" && mine)
            {
                board.Apply(request);
            }
            if (cmd == "SEARCH" || mine)
            {
                board.Reply("DEV=ET01\nVER=1.00\nMAC=" + board.Mac + "\nENET_SPD=100\nDHCP=" + board.Dhcp + "\nIP=" + board.Ip + "\nSUBNET_MASK=" + board.Mask
                    + "\nGATEWAY=" + board.Gate + "\nPRNT_PORT=9100\nHOST_NAME=ET01-" + board.Name + "\nSERIAL_NUM=" + board.Name
                    + (cmd == "SEARCH" ? "" : "\nRESULT=0") + "\nPACKETEND=1\n", from);
            }
        }

        /// <summary>WF01: found by a search; login, logout, read and set by its Identify.</summary>
        static void Wf01(Board board, byte[] packet, IPEndPoint from)
        {
            Dictionary<string, string> request = Parse(packet);
            string cmd, identify, user, password;
            if (board.Kind != "WF01" || !request.TryGetValue("CMD", out cmd))
            {
                return;
            }
            if (cmd == "SEARCH")
            {
                board.Reply("Identify=" + board.Name + "\nMACAddress=" + board.Mac + "\nDeviceName=WF01\nBoardName=IF1_WF01\nNetworkType=1\nFirmwareVersion=1.0\nProtocolVersion=1.0\n", from);
                return;
            }
            if (!request.TryGetValue("Identify", out identify) || identify != board.Name)
            {
                return;
            }
            string result = "0";
            if (cmd == "LOGIN")
            {
                request.TryGetValue("USER", out user);
                request.TryGetValue("PASSWORD", out password);
                result = (user == board.User && password == board.Password) ? "0" : "1";
            }
            else if (cmd == "SETIP")
            {
                board.Apply(request);
            }
            board.Reply("Identify=" + board.Name + "\nMAC=" + board.Mac + "\nENET_SPD=36\nDHCP=" + board.Dhcp + "\nIP=" + board.Ip + "\nSUBNET_MASK=" + board.Mask
                + "\nGATEWAY=" + board.Gate + "\nRESULT=" + result + "\n", from);
        }

        static Dictionary<string, string> Parse(byte[] packet)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in Encoding.UTF8.GetString(packet).Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    values[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }
            return values;
        }

        /// <summary>One connection on port 9100, command after command, until it closes.</summary>
        static void Serve(TcpClient client)
        {
            bool setting = false;
            using (client)
            {
                Stream s = client.GetStream();
                try
                {
                    // Any byte that does not begin DLE EOT or a GS command is read and dropped, so
                    // text and ESC commands print nothing, unlike on a printer.
                    while (true)
                    {
                        int b = Next(s);
                        if (b == 0x10 && Next(s) == 0x04)
                        {
                            // The n byte is read and ignored, so every DLE EOT n gets the same
                            // single byte, where an ESC/POS printer answers n = 1, 2, 3 and 4 with
                            // different status bytes.
                            Next(s);
                            s.Write(new byte[] { 0x16 }, 0, 1);         // DLE EOT: online, no error
                        }
                        else if (b == 0x1D)
                        {
                            int c = Next(s);
                            if (c == 0x49)
                            {
                                int n = Next(s);
                                if (n == 1 || n == 0x31)
                                {
                                    s.Write(new byte[] { ModelId }, 0, 1);
                                }
                            }
                            else if (c == 0x76 && Next(s) == 0x30)
                            {
                                byte[] p = Read(s, 5);                  // m xL xH yL yH
                                // The image is read and dropped rather than printed. Its size is
                                // (xL + xH·256) bytes a row times (yL + yH·256) rows, so xL 48 and
                                // yL 100 give 4800 bytes, logged as 384 x 100.
                                Read(s, (p[1] + p[2] * 256) * (p[3] + p[4] * 256));
                                Console.WriteLine("raster image " + (p[1] + p[2] * 256) * 8 + " x " + (p[3] + p[4] * 256));
                            }
                            else if (c == 0x28)
                            {
                                int k = Next(s);
                                if (k == 0x7A)
                                {
                                    byte[] p = Read(s, 14);             // kind, size of the rest
                                    Read(s, BitConverter.ToInt32(p, 10));
                                    Console.WriteLine("gray image");
                                    continue;
                                }
                                byte[] length = Read(s, 2);             // pL pH: the other GS ( commands
                                byte[] data = Read(s, length[0] + length[1] * 256);
                                // Of the GS ( commands, only function E gets an answer. The others
                                // are read by their pL pH length and dropped, where a printer
                                // would act on them.
                                byte[] reply = (k == 0x45) ? Setting(data, ref setting) : null;
                                if (reply != null)
                                {
                                    s.Write(reply, 0, reply.Length);
                                }
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>GS ( E: the user setting commands; the answer, or null when there is none.</summary>
        static byte[] Setting(byte[] d, ref bool setting)
        {
            string text;
            int value;
            lock (Lock)
            {
                switch (d[0])
                {
                    case 1:
                        setting = true;
                        return new byte[] { 0x37, 0x20, 0x00 };
                    case 2:
                        setting = false;
                        // Settings written in setting mode change only the in-memory tables of
                        // this process and are gone when it exits, unlike a printer, which keeps
                        // them across power-off.
                        Console.WriteLine("settings written");
                        return null;
                    case 3:
                        for (int i = 1; setting && i + 8 < d.Length; i += 9)
                        {
                            MemorySwitch[d[i]] = Encoding.ASCII.GetString(d, i + 1, 8);
                        }
                        return null;
                    case 4:
                        return MemorySwitch.TryGetValue(d[1], out text) ? Encoding.ASCII.GetBytes("7!" + text + "\0") : null;
                    case 5:
                        for (int i = 1; setting && i + 2 < d.Length; i += 3)
                        {
                            Customize[d[i]] = d[i + 1] + d[i + 2] * 256;
                        }
                        return null;
                    case 6:
                        Customize.TryGetValue(d[1], out value);
                        return Encoding.ASCII.GetBytes("7'" + d[1] + "\x1F" + value + "\0");
                    case 11:
                        if (setting)
                        {
                            Serial[d[1]] = Encoding.ASCII.GetString(d, 2, d.Length - 2);
                        }
                        return null;
                    case 12:
                        return Serial.TryGetValue(d[1], out text) ? Encoding.ASCII.GetBytes("73" + d[1] + "\x1F" + text + "\0") : null;
                    default:
                        return null;
                }
            }
        }

        static int Next(Stream s)
        {
            int b = s.ReadByte();
            if (b < 0)
            {
                throw new EndOfStreamException();
            }
            return b;
        }

        static byte[] Read(Stream s, int count)
        {
            byte[] data = new byte[count];
            for (int done = 0, n; done < count; done += n)
            {
                if ((n = s.Read(data, done, count - done)) <= 0)
                {
                    throw new EndOfStreamException();
                }
            }
            return data;
        }
    }
}
