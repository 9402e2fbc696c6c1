/*
 * Runs LAN searches and IP settings against three boards, one each of ET01, WF01 and ES01, whose
 * MACs and names are the constants here. Search runs one search with time 2 and checks that the
 * address list and the detailed info agree. Find, Subnet and SpareAddress build on it to pick a
 * board by MAC and a free address in its adapter's subnet. Some tests change a board's address or
 * DHCP mode, and one suspends the printer process with kill and /proc, resuming it in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using TORNETIA.SearchPrinter;
using Xunit;

namespace TORNETIA.Tests
{
    /// <summary>LAN search and IP settings against the boards of the stand-in printer.</summary>
    public class SearchTests
    {
        // The boards that stubs/netns.sh starts the stand-in printer with.
        internal const string Es01Name = "IC123456", Es01Mac = "00:C0:EB:12:34:56";
        internal const string Et01Mac = "00:11:22:33:44:55", Et01Serial = "ET0001";
        internal const string Wf01Mac = "00:11:22:33:44:66", Wf01Identify = "WF0001";

        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own IpSettings.
        /// </summary>
        private readonly IpSettings m_settings = new IpSettings();

        internal static SearchPrinterInfo[] Search(out int status)
        {
            SearchPrinter.SearchPrinter search = new SearchPrinter.SearchPrinter();
            string[] addresses = search.searchESCPOSPrinter(2, out status);
            SearchPrinterInfo[] found = search.getSearchedPrinterInfo();
            // The returned addresses and getSearchedPrinterInfo must list the same boards in the
            // same order.
            Assert.Equal(addresses, found.Select(f => f.IPAddress));
            return found;
        }

        internal static SearchPrinterInfo Find(string mac)
        {
            int status;
            // Single fails when the MAC is not found, or is found more than once.
            return Search(out status).Single(f => f.MACAddress == mac);
        }

        private static string Subnet(string address)
        {
            return address.Substring(0, address.LastIndexOf('.'));
        }

        /// <summary>An address of this machine's adapter that neither the PC nor a board uses.</summary>
        private static string SpareAddress()
        {
            int status;
            SearchPrinterInfo[] found = Search(out status);
            string local = found[0].LocalIPAddress;
            // Takes the last IPv4 address on any adapter that shares local's first three octets
            // and is neither local nor a board's address. Last throws when no such address is
            // left.
            return NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address).Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString())
                .Last(a => Subnet(a) == Subnet(local) && a != local && found.All(f => f.IPAddress != a));
        }

        [Fact]
        public void OneSearchFindsABoardOfEachKind()
        {
            int status;
            SearchPrinterInfo[] found = Search(out status);
            Assert.Equal(SearchPrinter.SearchPrinter.CMP_SUCCESS, status);
            // InterfaceType 0, 1 and 2 go with ET01, WF01 and ES01. UniqueName holds the serial,
            // the identify string or the name.
            Assert.Equal(new[] { "0 " + Et01Mac + " " + Et01Serial, "1 " + Wf01Mac + " " + Wf01Identify, "2 " + Es01Mac + " " + Es01Name },
                found.Select(f => f.InterfaceType + " " + f.MACAddress + " " + f.UniqueName));
            // Each board answers from an address of its own in the subnet of the adapter that found it.
            Assert.Equal(3, found.Select(f => f.IPAddress).Distinct().Count());
            Assert.All(found, f => Assert.Equal(Subnet(f.LocalIPAddress), Subnet(f.IPAddress)));
            Assert.All(found, f => Assert.NotEqual(f.LocalIPAddress, f.IPAddress));
        }

        [Fact]
        public void Es01SearchesAgainOnTheSameInstance()
        {
            IF1_ES01 es01 = new IF1_ES01();
            // Each check is started with a total receive timeout of 1.
            es01.setRecieveTotalTimeout(1);
            for (int i = 0; i < 2; i++)
            {
                // The second pass on the same object must start successfully again and find only
                // the ES01 board.
                Assert.Equal(IF1_ES01.IF1_ES01_SUCCESS, es01.startPrinterCheck());
                // Polls every 100 ms until the check ends, and calls endPrinterCheck before
                // reading the list.
                while (es01.isPrinterCheck())
                {
                    Thread.Sleep(100);
                }
                es01.endPrinterCheck();
                Assert.Equal(new[] { Es01Mac }, es01.getInfoList().Select(f => f.MACAddress));
            }
        }

        /// <summary>True when the thread of /proc/PID/task/TID is stopped; false too when it just ended.</summary>
        private static bool Stopped(string task)
        {
            try
            {
                string stat = File.ReadAllText(task + "/stat");
                // The state letter follows ") " after the command name, which may itself contain
                // parentheses, hence LastIndexOf. In Linux's proc stat, 'T' means stopped.
                return stat[stat.LastIndexOf(')') + 2] == 'T';
            }
            catch (IOException)
            {
                // A thread that has exited leaves no stat file, and the FileNotFound or
                // DirectoryNotFound exception raised is an IOException.
                return false;
            }
        }

        [Fact]
        public void SearchWithNoBoardOrAnIllegalTime()
        {
            int status;
            SearchPrinter.SearchPrinter search = new SearchPrinter.SearchPrinter();
            // Time 0 gives an empty list. Time 31 is refused too, though its list is not checked.
            Assert.Empty(search.searchESCPOSPrinter(0, out status));
            Assert.Equal(SearchPrinter.SearchPrinter.CMP_E_ILLEGAL, status);
            search.searchESCPOSPrinter(31, out status);
            Assert.Equal(SearchPrinter.SearchPrinter.CMP_E_ILLEGAL, status);
            // The stand-in stopped: no board answers. kill returns before all its threads have
            // stopped, and one woken by the search could still answer, so wait for every one.
            string pid = Environment.GetEnvironmentVariable("STANDIN_PRINTER_PID");
            // SIGSTOP suspends the process. WaitForExit waits only for the kill command itself.
            Process.Start("kill", "-STOP " + pid).WaitForExit();
            // The threads are listed again on each pass, so ones that have ended drop out.
            while (!Directory.GetDirectories("/proc/" + pid + "/task").All(Stopped))
            {
                Thread.Sleep(10);
            }
            try
            {
                Assert.Empty(search.searchESCPOSPrinter(1, out status));
                Assert.Equal(SearchPrinter.SearchPrinter.CMP_E_NO_LIST, status);
            }
            finally
            {
                // SIGCONT in finally lets the printer answer later tests even when an assertion
                // here fails.
                Process.Start("kill", "-CONT " + pid).WaitForExit();
            }
        }

        [Fact]
        public void IpSettingsOfEachKind()
        {
            int status;
            foreach (SearchPrinterInfo board in Search(out status))
            {
                IpSettingsInfo info = m_settings.GetIpSettingsInfo(board, out status);
                Assert.Equal(IpSettings.CMP_SUCCESS, status);
                Assert.Equal(board.IPAddress, info.IPAddress);
                Assert.Equal("255.255.255.0", info.IPMask);
                // ES01 cannot be read: its defaults, the gateway moved into the board's subnet.
                bool es01 = board.InterfaceType == IpSettings.IFTYPE_ES01;
                Assert.Equal(Subnet(board.IPAddress) + (es01 ? ".1" : ".254"), info.IPGate);
                Assert.Equal(es01 ? IpSettingsInfo.DHCP_UNSUPPORTED : IpSettingsInfo.DHCP_DISABLE, info.DHCPSupport);
            }
        }

        [Fact]
        public void StaticAddressSetByMacIsFoundThere()
        {
            foreach (string mac in new[] { Et01Mac, Es01Mac })
            {
                // A spare address is picked anew on each pass, since the one set for the first
                // board is then in use.
                string spare = SpareAddress();
                Assert.Equal(IpSettings.CMP_SUCCESS, m_settings.SetIPSettings(mac, false, spare, "255.255.255.0", Subnet(spare) + ".254"));
                // A fresh search must find the board at its new address.
                Assert.Equal(spare, Find(mac).IPAddress);
            }
        }

        [Fact]
        public void DhcpSetByMacAndAWiFiBoardChangesOnlyTheValuesGiven()
        {
            int status;
            // Address, mask and gateway are null when DHCP is turned on.
            Assert.Equal(IpSettings.CMP_SUCCESS, m_settings.SetIPSettings(Wf01Mac, true, null, null, null));
            SearchPrinterInfo board = Find(Wf01Mac);
            Assert.Equal(IpSettingsInfo.DHCP_ENABLE, m_settings.GetIpSettingsInfo(board, out status).DHCPSupport);
            // The PC's MAC for the adapter the board was found from: six two-digit pairs and five
            // separators make 17 characters.
            string pcMac = IF1_WF01.GetPhysicalAddress(board.LocalIPAddress);
            Assert.Equal(17, pcMac.Length);
            // The null values are left as they were and only DHCP is turned off, so the board
            // keeps its address.
            Assert.Equal(0, new IF1_WF01().setIPSettings(board.LocalIPAddress, pcMac, board.UniqueName, null, null, null, false));
            IpSettingsInfo info = m_settings.GetIpSettingsInfo(board, out status);
            Assert.Equal(IpSettingsInfo.DHCP_DISABLE, info.DHCPSupport);
            Assert.Equal(board.IPAddress, info.IPAddress);
        }

        [Fact]
        public void SetIPSettingsRefusesBadInput()
        {
            string mask = "255.255.255.0", gateway = "10.77.0.254";
            // In order: a MAC of five parts, a mask with a gap, the subnet's .0 and .255
            // addresses, a gateway outside the subnet, and DHCP for ES01, which does not support
            // DHCP.
            Assert.All(new[] {
                m_settings.SetIPSettings("00:11:22:33:44", false, "10.77.0.50", mask, gateway),
                m_settings.SetIPSettings(Et01Mac, false, "10.77.0.50", "255.0.255.0", gateway),
                m_settings.SetIPSettings(Et01Mac, false, "10.77.0.0", mask, gateway),
                m_settings.SetIPSettings(Et01Mac, false, "10.77.0.255", mask, gateway),
                m_settings.SetIPSettings(Et01Mac, false, "10.77.0.50", mask, "10.78.0.254"),
                m_settings.SetIPSettings(Es01Mac, true, null, null, null) },
                rc => Assert.Equal(IpSettings.CMP_E_ILLEGAL, rc));
            int status;
            // A MAC that no board has gives null and a timeout after the wait of 1.
            Assert.Null(m_settings.GetWiFiPrinterInfo("00:11:22:33:44:77", 1, out status));
            Assert.Equal(IpSettings.CMP_E_TIMEOUT, status);
        }

        [Fact]
        public void WiFiBoardLoginAndLogout()
        {
            SearchPrinterInfo board = Find(Wf01Mac);
            // The correct password logs in and a wrong one does not. Logout then succeeds.
            Assert.Equal(IpSettings.CMP_SUCCESS, m_settings.Login(board, "admin", "secret"));
            Assert.NotEqual(IpSettings.CMP_SUCCESS, m_settings.Login(board, "admin", "wrong"));
            Assert.Equal(IpSettings.CMP_SUCCESS, m_settings.Logout(board));
        }
    }
}
