// Stand-in for WMI (System.Management), which Mono does not implement. It answers only the
// Win32_NetworkAdapterConfiguration query of IF1_ES01 from System.Net.NetworkInformation: one
// object per up, non-loopback adapter with IPv4, holding its IPAddress and IPSubnet arrays.
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private string m_query;

        public ManagementObjectSearcher(string query)
        {
            m_query = query;
        }

        public ManagementObjectCollection Get()
        {
            // Any query that does not name Win32_NetworkAdapterConfiguration throws here, where
            // WMI would run it. The rest of the query, such as a WHERE clause, is ignored.
            if (m_query.IndexOf("Win32_NetworkAdapterConfiguration", StringComparison.OrdinalIgnoreCase) < 0)
            {
                throw new NotSupportedException(m_query);
            }
            ManagementObjectCollection result = new ManagementObjectCollection();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                List<string> addresses = new List<string>();
                List<string> subnets = new List<string>();
                foreach (UnicastIPAddressInformation a in nic.GetIPProperties().UnicastAddresses)
                {
                    if (a.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        addresses.Add(a.Address.ToString());
                        subnets.Add(a.IPv4Mask.ToString());
                    }
                }
                if (addresses.Count > 0)
                {
                    ManagementObject adapter = new ManagementObject();
                    adapter["IPAddress"] = addresses.ToArray();
                    adapter["IPSubnet"] = subnets.ToArray();
                    result.Add(adapter);
                }
            }
            return result;
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    /// <summary>Property values by name.</summary>
    public class ManagementObject : Dictionary<string, object>
    {
    }
}
