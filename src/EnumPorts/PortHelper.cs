/*
 * Wraps Windows print spooler calls from winspool.drv to list ports, look up one port by name,
 * read level-2 printer details, and find which installed printers use a given port. Port listing
 * calls EnumPorts twice: once to learn the buffer size, then again to fill an unmanaged buffer
 * whose entries are copied into managed structs before the buffer is freed. Printer lookups open a
 * handle, size and fill a buffer with GetPrinter, then close the handle. IsUsbPrinterLinked
 * instead asks an external helper for the USB print devices and checks the active flag for the
 * port's number.
 */
using TORNETIA.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Text;

namespace EnumPorts
{
    public class PortHelper
    {
        /// <summary>
        /// Field order must match the native level-2 port record, because PtrToStructure maps
        /// fields in sequence; string fields marshal as ANSI pointers by default, which fits the
        /// EnumPortsA entry point.
        /// </summary>
        public struct PORT_INFO_2
        {
            public string pPortName;
            public string pMonitorName;
            public string pDescription;
            public PortType fPortType;
            internal int Reserved;
        }
        /// <summary>
        /// Bits can combine, so a port reporting 0x3 is both write and read.
        /// </summary>
        [Flags]
        public enum PortType
        {
            write = 0x1,
            read = 0x2,
            redirected = 0x4,
            net_attached = 0x8
        }

        [DllImport("winspool.drv", EntryPoint = "EnumPortsA", SetLastError = true)]
        static extern int EnumPorts(string pName, int Level, IntPtr lpbPorts, int cbBuf, ref int pcbNeeded, ref int pcReturned);
        public static PORT_INFO_2[] GetAvailablePorts()
        {
            return GetAvailablePorts("");
        }

        /// <summary>
        /// Returns null when the second EnumPorts call fails, and an empty array when it succeeds
        /// with zero ports.
        /// </summary>
        public static PORT_INFO_2[] GetAvailablePorts(string servername)
        {
            int cbNeeded = 0;
            int cbReturned = 0;
            IntPtr ptrPorts = IntPtr.Zero;
            PORT_INFO_2[] pi1 = null;

            // get required buffer size
            EnumPorts(servername, 2, ptrPorts, cbNeeded, ref cbNeeded, ref cbReturned);

            try
            {
                // The size comes from the first call, which fails on purpose with a zero-length
                // buffer and only reports cbNeeded.
                ptrPorts = Marshal.AllocHGlobal(cbNeeded + 1);

                int iResult = EnumPorts(servername, 2, ptrPorts, cbNeeded, ref cbNeeded, ref cbReturned);

                // A nonzero result means success; on failure pi1 stays null.
                if (iResult != 0)
                {
                    IntPtr ptrTemp = ptrPorts;
                    pi1 = new PORT_INFO_2[cbReturned];
                    for (int i = 0; i < cbReturned; i++)
                    {
                        pi1[i] = (PORT_INFO_2)Marshal.PtrToStructure(ptrTemp, typeof(PORT_INFO_2));
                        // Entries sit back to back at the start of the buffer, so each step moves
                        // by the marshaled struct size: three pointers plus two ints, 32 bytes in
                        // a 64-bit process or 20 in a 32-bit one.
                        ptrTemp = (IntPtr)(ptrTemp.ToInt64() + Marshal.SizeOf(typeof(PORT_INFO_2)));
                    }
                }

                return pi1;
            }
            finally
            {
                // Runs even if marshaling throws, so the buffer is released on every path.
                if (ptrPorts != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptrPorts);
                    ptrPorts = IntPtr.Zero;
                }
            }
        }

        public static PORT_INFO_2 GetPortInfo2(string portname)
        {
            return GetPortInfo2("", portname);
        }
        public static PORT_INFO_2 GetPortInfo2(string servername, string portname)
        {
            // A server whose ports cannot be listed gives null, which counts as no port.
            foreach (PORT_INFO_2 pi2 in GetAvailablePorts(servername) ?? new PORT_INFO_2[0])
            {
                // Comparison is exact and case-sensitive.
                if (pi2.pPortName == portname)
                {
                    return pi2;
                }
            }
            // When no port matches, the result is a default struct with null strings and no type
            // bits, so callers can test pPortName for null.
            return new PORT_INFO_2();
        }



        public struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public uint DesiredAccess;
        }

        /// <summary>
        /// Field order must match the native level-2 printer record, since PtrToStructure fills it
        /// in sequence.
        /// </summary>
        public struct PRINTER_INFO_2
        {
            public string pServerName;
            public string pPrinterName;
            public string pShareName;
            public string pPortName;
            public string pDriverName;
            public string pComment;
            public string pLocation;
            public IntPtr pDevMode;
            public string pSepFile;
            public string pPrintProcessor;
            public string pDatatype;
            public string pParameters;
            public IntPtr pSecurityDescriptor;
            public UInt32 Attributes;
            public UInt32 Priority;
            public UInt32 DefaultPriority;
            public UInt32 StartTime;
            public UInt32 UntilTime;
            public UInt32 Status;
            public UInt32 cJobs;
            public UInt32 AveragePPM;
        }

        public static uint PRINTER_ALL_ACCESS = 0x000F000C;

        [DllImport("winspool.drv", EntryPoint = "OpenPrinter", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool OpenPrinter(string pPrinterName, out IntPtr hPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true)]
        static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "GetPrinter", SetLastError = true)]
        static extern bool GetPrinter(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, Int32 cbBuf, out Int32 pcbNeeded);

        [DllImport("winspool.drv", EntryPoint = "SetPrinter", SetLastError = true)]
        static extern bool SetPrinter(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, Int32 command);

        /// <summary>
        /// 指定されたプリンタのプリンタ情報を取得します
        /// </summary>
        /// <param name="printerName">プリンタ名</param>
        /// <returns>プリンタ情報を返します</returns>
        public static PRINTER_INFO_2 GetPrinterInfo(string printerName)
        {
            // Failure to open throws with the last Win32 error, before any buffer is allocated.
            if (!OpenPrinter(printerName, out IntPtr printerHandle, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            PRINTER_INFO_2 printerInfo2 = new PRINTER_INFO_2();
            IntPtr bufPtr = IntPtr.Zero;

            try
            {
                // This call passes no buffer and its false result is expected; it only reports the
                // required size in needed.
                GetPrinter(printerHandle, 2, IntPtr.Zero, 0, out int needed);
                // A size of zero or less means the printer could not be queried, so it throws with
                // a resource message.
                if (needed <= 0)
                {
                    throw new Exception(Resources.Failure_Memory);
                }

                bufPtr = Marshal.AllocHGlobal(needed);
                if (!GetPrinter(printerHandle, 2, bufPtr, needed, out needed))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                printerInfo2 = (PRINTER_INFO_2)Marshal.PtrToStructure(bufPtr, typeof(PRINTER_INFO_2));
            }
            finally
            {
                // Runs even when an earlier step throws, so the handle is always closed and the
                // buffer released.
                ClosePrinter(printerHandle);
                Marshal.FreeHGlobal(bufPtr);
            }

            return printerInfo2;
        }


        // 指定したポートで使われているプリンタ名（配列）を返す
        public static List<string> GetPrinterName(string portName)
        {
            List<string> names = new List<string>();
            PRINTER_INFO_2[] printerInfo = GetPrinterInfo();
            for (int i = 0; i < printerInfo.Length; i++)
            {
            	// For example, two printers both on port USB001 are both returned, in the
            	// installed-printer order.
            	if (printerInfo[i].pPortName.Equals(portName))
                {
                    names.Add(printerInfo[i].pPrinterName);
                }
            }

            return names;
        }

        // プリンタ情報の取得
        public static PRINTER_INFO_2[] GetPrinterInfo()
        {
            // The array is sized to the installed count; if any single lookup throws, the
            // exception propagates and no partial array is returned.
            PRINTER_INFO_2[] printers = new PRINTER_INFO_2[PrinterSettings.InstalledPrinters.Count];
            int i = 0;

            foreach (string printerName in PrinterSettings.InstalledPrinters)
            {
                printers[i++] = GetPrinterInfo(printerName);
            }

            return printers;
        }

        /// <summary>
        /// USBポートのプリンタが有効かどうか確認する
        /// </summary>
        /// <param name="portName">ポート名</param>
        /// <returns>true…リンク中</returns>
        public static bool IsUsbPrinterLinked(string portName)
        {
            // Only names of exactly six characters that start with USB pass, for example USB001.
            if (!portName.StartsWith("USB") || (portName.Length != 6))
            {
                return false;
            }

            // The three-character suffix is parsed as a number, so USB001 gives 1; a non-numeric
            // suffix makes uint.Parse throw.
            uint num = uint.Parse(portName.Substring(3));

            // USBポートのリストを取得
            uint count = TORNETIA.PortDll.PPU_GetUsbPrintDeviceList(out StringBuilder _, out StringBuilder _, out StringBuilder _, out uint[] g_prtNum, out uint[] g_prtActive);
            // The helper's number and active arrays are parallel, so entry i of each describes the
            // same device.
            for (int i = 0; i < count; i++)
            {
                if (num == g_prtNum[i])
                {
                    if (g_prtActive[i] != 0)
                    {
                        return true;
                    }
                }
            }

            // Reached when no entry has the port's number, or every matching entry reports
            // inactive.
            return false;
        }

    }
}
