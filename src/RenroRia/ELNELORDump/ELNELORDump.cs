using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace RenroRia.ELNELORDump
{
    /// <summary>
    /// Writes each outgoing buffer to a file under DumpPath named by the millisecond it was dumped in
    /// (buffers of the same millisecond follow one another in that file), but only when DumpMode
    /// under DumpSetting in CSJPOSLib.cfg is "1".
    /// </summary>
    class ELNELORDump
    {
        [DllImport("kernel32.dll")]
        static extern Int32 GetPrivateProfileString(
            string lpApplicationName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedstring,
            Int32 nSize,
            string lpFileName
        );

        // Config
        private const string CfgFileName = "./CSJPOSLib.cfg";
        private const string CfgSection = "DumpSetting";
        private const string CfgDumpMode = "DumpMode";
        private const string CfgDumpPath = "DumpPath";

        private const string DumpFileName = "DumpData{0}.prn";
        private bool DumpMode;
        private string DumpPath;

        public ELNELORDump()
        {
            DumpMode = false;
            DumpPath = ".\\";
            GetPrivateProfile();
        }

        ~ELNELORDump()
        {
        }

        /// <summary>
        /// Returns 0 when dumping is off and also when the write fails. It returns -1 only for null
        /// or empty data while dumping is on.
        /// </summary>
        public int Dump(byte[] data)
        {
            if (!DumpMode) return 0;
            if (data == null || data.Length == 0) return -1;

            // The file name holds the time to the millisecond. A dump whose time reads the same as
            // the one before it (the clock can step by about 15 ms) shares its name and is added
            // to the end of that file.
            string fileName = string.Format(DumpFileName, DateTime.Now.ToString("yyyyMMdd_HHmmssfff"));
            string path = DumpPath + fileName;
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write))
                {
                    if (data != null)
                        stream.Write(data, 0, data.Length);
                }
            }
            catch
            {
            }
            return 0;
        }
        public void SetMode(bool mode, string path)
        {
            DumpMode = mode;
            // Turning dumping off keeps the current DumpPath, and an empty path keeps ".\".
            if (!DumpMode) return;

            // add directory
            if (path == null || path.Length == 0) return;
            try
            {
                path = path.TrimEnd(Path.DirectorySeparatorChar);
                path = path + Path.DirectorySeparatorChar;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                DumpPath = path;
            }
            catch
            {
                // If the directory cannot be made, dumping is turned off.
                DumpMode = false;
            }
        }

        private void GetPrivateProfile()
        {
            if (!System.IO.File.Exists(CfgFileName))
            {
                return;
            }
            StringBuilder temp = new StringBuilder(256);
            GetPrivateProfileString(CfgSection, CfgDumpMode, "", temp, temp.Capacity, CfgFileName);
            string strDumpMode = temp.ToString();
            // DUMP出力モード
            if ("1".Equals(strDumpMode))
            {
                GetPrivateProfileString(CfgSection, CfgDumpPath, "", temp, temp.Capacity, CfgFileName);
                string strDumpPath = temp.ToString();
                this.SetMode(true, strDumpPath);
            }
        }
    }
}
