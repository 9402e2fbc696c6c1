// Stand-in for the vendor's USB port library (TORNETIA.PortDll), which exists for Windows only.
// It lists the machine's USB printer device nodes: lp0, lp1, ... in /dev/usb (or the folder in
// PORTDLL_USB_DIR) are the ports USB001, USB002, ...
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TORNETIA
{
    internal static class PortDll
    {
        /// <summary>
        /// Gives the number of USB printer ports with their port names, device paths and
        /// descriptions (one a line), port numbers and active flags. A printer that is
        /// unplugged has no node, so every listed port is active.
        /// </summary>
        public static uint PPU_GetUsbPrintDeviceList(out StringBuilder names, out StringBuilder paths, out StringBuilder descriptions, out uint[] prtNum, out uint[] prtActive)
        {
            names = new StringBuilder();
            paths = new StringBuilder();
            descriptions = new StringBuilder();
            List<uint> numbers = new List<uint>();
            string folder = Environment.GetEnvironmentVariable("PORTDLL_USB_DIR") ?? "/dev/usb";
            if (Directory.Exists(folder))
            {
                foreach (string path in Directory.GetFiles(folder, "lp*"))
                {
                    uint n;
                    if (!uint.TryParse(Path.GetFileName(path).Substring(2), out n))
                    {
                        continue;
                    }
                    numbers.Add(n + 1);
                    names.AppendLine(string.Format("USB{0:000}", n + 1));
                    paths.AppendLine(path);
                    descriptions.AppendLine("USB printer port");
                }
            }
            prtNum = numbers.ToArray();
            prtActive = new uint[prtNum.Length];
            for (int i = 0; i < prtActive.Length; i++)
            {
                prtActive[i] = 1;
            }
            return (uint)prtNum.Length;
        }
    }
}
