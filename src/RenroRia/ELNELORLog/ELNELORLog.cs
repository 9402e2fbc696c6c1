/*
 * Writes timestamped trace lines for method calls, results and property access to UTF-16 log
 * files, filtered by a mode that comes from an INI-style config at construction or from SetMode
 * later. SetMode sets three flags that every Out* method checks before it builds a message, so
 * normal and detail lines need mode 1 while error results still appear in mode 2. Each message
 * goes to LogWrite, which picks a file per weekday, empties it when its last write was on an
 * earlier date, and trims its oldest lines once the size cap would be passed. Writers of one file
 * path are serialized through a named system mutex, so several instances or processes can share
 * one log.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.Diagnostics;

namespace RenroRia.ELNELORLog
{
    public class ELNELORLog
    {
        /// <summary>
        /// True in modes 1 and 2 and false otherwise, including after a failed directory setup; the
        /// write paths in this class check the private flags instead.
        /// </summary>
        public bool bLogOn = false;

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
        private string CfgFileName = "./ELNELORLog.cfg";
        private const string CfgLogSection = "LogSetting";
        private const string CfgLogMode = "LogMode";
        private const string CfgLogPath = "LogPath";
        private const string CfgLogMaxSize = "LogMaxSize";

        // constant
        public const int LOG_MODE_OFF = 0;
        /// <summary>
        /// Mode numbers accepted by SetMode and by the LogMode config key; any other number is
        /// handled like LOG_MODE_OFF.
        /// </summary>
        public const int LOG_MODE_NORMAL = 1;
        public const int LOG_MODE_ERROR_ONLY = 2;

        /// <summary>
        /// Templates whose {0} receives the method or property name; the result and get/set
        /// templates end with a separator so the outcome text can be appended directly.
        /// </summary>
        private const string MsgStr = "call   {0}";
        private const string MsgEnd = "result {0}() -> ";
        private const string MsgMethStr = "METHOD call   {0}";
        private const string MsgMethEnd = "METHOD result {0}() -> ";
        private const string MsgPropSet = "PROPERTY set  {0} <- ";
        private const string MsgPropGet = "PROPERTY get  {0} -> ";

        /// <summary>
        /// Placeholder argument that ArgsToString prints without quotes, so a header reads "([See
        /// below])" ahead of a detail block.
        /// </summary>
        public const string ParamDetail = "[See below]";

        /// <summary>
        /// The {0} is filled with the weekday number 0 to 6, Sunday being 0, so one name yields at
        /// most seven rotating files, such as CSJPLog_3.log on Wednesdays.
        /// </summary>
        private string LogFileName = "CSJPLog_{0}.log";

        /// <summary>
        /// Used as a plain prefix of the file name, so it must end with a separator; SetMode
        /// ensures that for any path it accepts.
        /// </summary>
        private string LogPath = ".\\";

        /// <summary>
        /// Byte cap for one log file, 10 MB by default; zero turns trimming off.
        /// </summary>
        private long DeleteLogSize = 10 * 1024 * 1024;

        /// <summary>
        /// Normal call, get and success lines need this flag.
        /// </summary>
        private bool bOutNormal = false;

        /// <summary>
        /// The shown SetMode always sets this together with bOutNormal, so detail blocks appear
        /// only in mode 1.
        /// </summary>
        private bool bOutDetail = false;

        /// <summary>
        /// Error results (nonzero codes) need only this flag, which mode 2 keeps on.
        /// </summary>
        private bool bOutError = false;

        /// <summary>
        /// A null or empty name keeps ELNELORLog.cfg and CSJPLog_{0}.log; a name such as "Pos"
        /// gives ./Pos.cfg and Pos_{0}.log. The config is read last, so logging is already active
        /// after construction if the file asks for it.
        /// </summary>
        public ELNELORLog(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                CfgFileName = "./" + name + ".cfg";
                LogFileName = name + "_{0}.log";
            }
            GetPrivateProfile();
        }

        ~ELNELORLog()
        {
        }

        /// <summary>
        /// Mode 0 or an unknown number returns before the path is looked at, so LogPath keeps its
        /// earlier value; for modes 1 and 2 a null or empty path also keeps LogPath while leaving
        /// the mode on.
        /// </summary>
        public void SetMode(int mode, string path)
        {
            switch (mode)
            {
                case LOG_MODE_NORMAL:
                    bLogOn = true;
                    bOutNormal = true;
                    bOutDetail = true;
                    bOutError = true;
                    break;
                case LOG_MODE_ERROR_ONLY:
                    bLogOn = true;
                    bOutNormal = false;
                    bOutDetail = false;
                    bOutError = true;
                    break;
                case LOG_MODE_OFF:
                default:
                    bLogOn = false;
                    bOutNormal = false;
                    bOutDetail = false;
                    bOutError = false;
                    return;
            }

            // add directory
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                // Trailing separators are removed and exactly one is added, so "C:\Logs\\" and
                // "C:\Logs" both become "C:\Logs\"; only the platform separator character is
                // trimmed.
                path = path.TrimEnd(Path.DirectorySeparatorChar);
                path = path + Path.DirectorySeparatorChar;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // LogPath changes only once the directory exists, so a failure leaves the old path
                // in place.
                LogPath = path;
            }
            catch
            {
                // A failing path, for example one without create rights, switches every kind of
                // output off instead of writing to the old directory.
                bLogOn = false;
                bOutNormal = false;
                bOutDetail = false;
                bOutError = false;
            }
        }

        /// <summary>
        /// maxLogSize is in megabytes and is applied even when the mode is off; negative values
        /// keep the current cap and 0 disables trimming.
        /// </summary>
        public void SetMode(int mode, string path, int maxLogSize)
        {
            SetMode(mode, path);
            if (maxLogSize >= 0)
            {
                // The cast to long comes before the multiply, so 4096 gives 4,294,967,296 bytes
                // instead of overflowing int.
                DeleteLogSize = (long)maxLogSize * 1024 * 1024;
            }
        }

        /// <summary>
        /// OutMethStart("Open", "COM1", 9600) writes METHOD call   Open("COM1", 9600), in mode 1
        /// only.
        /// </summary>
        public void OutMethStart(string strName, params Object[] args)
        {
            if (!this.bOutNormal)
            {
                return;
            }
            string strMessage = string.Format(MsgMethStr, strName);
            strMessage += ArgsToString(args);
            LogWrite(strMessage);
        }
        public void OutMethStartDetail(string strName, string dataDetail, params Object[] args)
        {
            if (!this.bOutNormal)
            {
                return;
            }
            string strMessage = string.Format(MsgMethStr, strName);
            strMessage += ArgsToString(args);
            if (this.bOutDetail)
            {
                // When dataDetail is empty the two rule lines end up adjacent, because the line
                // break before the detail is added only for non-empty text.
                strMessage += "\r\n-----------------Parameter Detail----------------------";
                if (!string.IsNullOrEmpty(dataDetail))
                {
                    strMessage += "\r\n";
                }
                strMessage += dataDetail;
                strMessage += "\r\n-------------------------------------------------------";
            }
            LogWrite(strMessage);
        }
        /// <summary>
        /// Same header as the string variant but with the [See below] placeholder, followed by a
        /// hex dump of data; a null array gives an empty block.
        /// </summary>
        public void OutMethStartDetail(string strName, byte[] data)
        {
            if (!this.bOutNormal)
            {
                return;
            }
            string strMessage = string.Format(MsgMethStr, strName);
            strMessage += ArgsToString(ParamDetail);
            if (this.bOutDetail)
            {
                string strData = "";
                if (data != null)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < data.Length; i++)
                    {
                        sb.Append(data[i].ToString("X2"));
                        // Each byte is two uppercase hex digits, followed by a line break after
                        // every 32nd byte, two spaces after every other 8th byte, otherwise one
                        // space. Ten bytes 00 to 09 give "00 01 02 03 04 05 06 07  08 09 " with a
                        // trailing space.
                        if ((i & 31) == 31)
                        {
                            sb.Append("\r\n");
                        }
                        else if ((i & 7) == 7)
                        {
                            sb.Append("  ");
                        }
                        else
                        {
                            sb.Append(" ");
                        }
                    }
                    strData = sb.ToString();
                }
                strMessage += "\r\n-----------------Parameter Detail----------------------";
                if (!string.IsNullOrEmpty(strData))
                {
                    strMessage += "\r\n";
                }
                // A dump of exactly 32 bytes ends in a line break, which leaves a blank line
                // before the closing rule.
                strMessage += strData;
                strMessage += "\r\n-------------------------------------------------------";
            }
            LogWrite(strMessage);
        }

        public void OutMethResult(string strName, int resultCode)
        {
            OutMethResult(strName, resultCode, null);
        }
        /// <summary>
        /// Code 0 is logged only in mode 1; any other code is logged in modes 1 and 2.
        /// OutMethResult("Open", -5, "busy") writes METHOD result Open() -&gt; Error(-5), busy.
        /// </summary>
        public void OutMethResult(string strName, int resultCode, string resultMsg)
        {
            string strMessage = string.Format(MsgMethEnd, strName);
            if (resultCode == 0)
            {
                if (this.bOutNormal)
                {
                    strMessage += "Success(0)";
                    if (!string.IsNullOrEmpty(resultMsg))
                    {
                        strMessage += ", " + resultMsg;
                    }
                    LogWrite(strMessage);
                }
            }
            else
            {
                if (this.bOutError)
                {
                    strMessage += "Error(" + resultCode.ToString() + ")";
                    if (!string.IsNullOrEmpty(resultMsg))
                    {
                        strMessage += ", " + resultMsg;
                    }
                    LogWrite(strMessage);
                }
            }
        }
        /// <summary>
        /// resultMsg is appended as is, with no Success or Error wording, and only in mode 1.
        /// </summary>
        public void OutMethResult(string strName, string resultMsg)
        {
            string strMessage = string.Format(MsgMethEnd, strName);
            if (this.bOutNormal)
            {
                strMessage += resultMsg;
                LogWrite(strMessage);
            }
        }

        /// <summary>
        /// Writes PROPERTY get  Name -&gt; value, in mode 1 only.
        /// </summary>
        public void OutPropGet(string strName, string strMessage)
        {
            if (!this.bOutNormal)
            {
                return;
            }
            string strHead = string.Format(MsgPropGet, strName);
            LogWrite(strHead + strMessage);
        }

        /// <summary>
        /// The header is built before the mode check; code 0 gives PROPERTY set  Rate &lt;- 9600 :
        /// Success(0) in mode 1, while nonzero codes are written in modes 1 and 2.
        /// </summary>
        public void OutPropSet(string strName, string strMessage, int resultCode)
        {
            string strHead = string.Format(MsgPropSet, strName);
            strHead += strMessage;
            strHead += " : ";
            if (resultCode == 0)
            {
                if (this.bOutNormal)
                {
                    strHead += "Success(0)";
                    LogWrite(strHead);
                }
            }
            else
            {
                if (this.bOutError)
                {
                    strHead += "Error(" + resultCode.ToString() + ")";
                    LogWrite(strHead);
                }
            }
        }

        /// <summary>
        /// Free text written as given in mode 1; an empty string is dropped by LogWrite.
        /// </summary>
        public void OutMessage(string strMessage)
        {
            if (!this.bOutNormal)
            {
                return;
            }
            LogWrite(strMessage);
        }

        /// <summary>
        /// A call with two strings binds to this overload, so the second string is always an
        /// argument and never a name with a format in front; OutStart("Init", "x") writes call
        /// Init("x").
        /// </summary>
        public void OutStart(string strName, string arg)
        {
            OutStart(null, strName, arg);
        }
        public void OutStart(string strName, params Object[] args)
        {
            OutStart(null, strName, args);
        }
        /// <summary>
        /// strFormat receives only the name as {0}; null or empty falls back to "call   {0}". A
        /// format that refers to {1} or beyond makes string.Format throw, and nothing here catches
        /// that.
        /// </summary>
        public void OutStart(string strFormat, string strName, params Object[] args)
        {
            if (!this.bOutNormal)
            {
                return;
            }
            if (string.IsNullOrEmpty(strFormat)) strFormat = MsgStr;
            string strMessage = string.Format(strFormat, strName);
            strMessage += ArgsToString(args);
            LogWrite(strMessage);
        }
        /// <summary>
        /// Same layout as the string OutMethStartDetail, but with a caller-chosen header format.
        /// </summary>
        public void OutStartDetail(string strFormat, string strName, string dataDetail, params Object[] args)
        {
            if (!this.bOutNormal)
            {
                return;
            }
            if (string.IsNullOrEmpty(strFormat)) strFormat = MsgStr;
            string strMessage = string.Format(strFormat, strName);
            strMessage += ArgsToString(args);
            if (this.bOutDetail)
            {
                strMessage += "\r\n-----------------Parameter Detail----------------------";
                if (!string.IsNullOrEmpty(dataDetail))
                {
                    strMessage += "\r\n";
                }
                strMessage += dataDetail;
                strMessage += "\r\n-------------------------------------------------------";
            }
            LogWrite(strMessage);
        }
        /// <summary>
        /// Header and hex dump are built as in the byte[] OutMethStartDetail, with the format
        /// falling back as in OutStart.
        /// </summary>
        public void OutStartDetail(string strFormat, string strName, byte[] data)
        {
            if (!this.bOutNormal)
            {
                return;
            }
            if (string.IsNullOrEmpty(strFormat)) strFormat = MsgStr;
            string strMessage = string.Format(strFormat, strName);
            strMessage += ArgsToString(ParamDetail);
            if (this.bOutDetail)
            {
                string strData = "";
                if (data != null)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < data.Length; i++)
                    {
                        sb.Append(data[i].ToString("X2"));
                        if ((i & 31) == 31)
                        {
                            sb.Append("\r\n");
                        }
                        else if ((i & 7) == 7)
                        {
                            sb.Append("  ");
                        }
                        else
                        {
                            sb.Append(" ");
                        }
                    }
                    strData = sb.ToString();
                }
                strMessage += "\r\n-----------------Parameter Detail----------------------";
                if (!string.IsNullOrEmpty(strData))
                {
                    strMessage += "\r\n";
                }
                strMessage += strData;
                strMessage += "\r\n-------------------------------------------------------";
            }
            LogWrite(strMessage);
        }
        public void OutStartDetail(string strName, byte[][] datas)
        {
            OutStartDetail(null, strName, datas);
        }
        /// <summary>
        /// Each non-empty array's hex dump starts on its own line inside one shared block; null or
        /// empty arrays add nothing to it.
        /// </summary>
        public void OutStartDetail(string strFormat, string strName, byte[][] datas)
        {
            if (!this.bOutNormal)
            {
                return;
            }
            if (string.IsNullOrEmpty(strFormat)) strFormat = MsgStr;
            string strMessage = string.Format(strFormat, strName);
            strMessage += ArgsToString(ParamDetail);
            // The header line is written only together with the block, so unlike the other detail
            // variants this one writes nothing at all unless detail output is on and datas is
            // non-null.
            if (this.bOutDetail && datas != null)
            {
                strMessage += "\r\n-----------------Parameter Detail----------------------";
                foreach (byte[] data in datas)
                {
                    string strData = "";
                    if (data != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < data.Length; i++)
                        {
                            sb.Append(data[i].ToString("X2"));
                            if ((i & 31) == 31)
                            {
                                sb.Append("\r\n");
                            }
                            else if ((i & 7) == 7)
                            {
                                sb.Append("  ");
                            }
                            else
                            {
                                sb.Append(" ");
                            }
                        }
                        strData = sb.ToString();
                    }
                    if (!string.IsNullOrEmpty(strData))
                    {
                        strMessage += "\r\n";
                    }
                    strMessage += strData;
                }
                strMessage += "\r\n-------------------------------------------------------";
                LogWrite(strMessage);
            }
        }

        public void OutResult(string strName, int resultCode)
        {
            OutResult(null, strName, resultCode, null);
        }
        public void OutResult(string strFormat, string strName, int resultCode)
        {
            OutResult(strFormat, strName, resultCode, null);
        }
        public void OutResult(string strName, int resultCode, string resultMsg)
        {
            OutResult(null, strName, resultCode, resultMsg);
        }
        /// <summary>
        /// Works like OutMethResult, but the header format is chosen by the caller, with {0} as the
        /// name and "result {0}() -&gt; " as the fallback.
        /// </summary>
        public void OutResult(string strFormat, string strName, int resultCode, string resultMsg)
        {
            if (string.IsNullOrEmpty(strFormat)) strFormat = MsgEnd;
            string strMessage = string.Format(strFormat, strName);
            if (resultCode == 0)
            {
                if (this.bOutNormal)
                {
                    strMessage += "Success(0)";
                    if (!string.IsNullOrEmpty(resultMsg))
                    {
                        strMessage += ", " + resultMsg;
                    }
                    LogWrite(strMessage);
                }
            }
            else
            {
                if (this.bOutError)
                {
                    strMessage += "Error(" + resultCode.ToString() + ")";
                    if (!string.IsNullOrEmpty(resultMsg))
                    {
                        strMessage += ", " + resultMsg;
                    }
                    LogWrite(strMessage);
                }
            }
        }

        public void OutResult(string strName, string resultMsg)
        {
            OutResult(null, strName, resultMsg);
        }
        /// <summary>
        /// Raw result text after the header, written in mode 1 only.
        /// </summary>
        public void OutResult(string strFormat, string strName, string resultMsg)
        {
            if (string.IsNullOrEmpty(strFormat)) strFormat = MsgEnd;
            string strMessage = string.Format(strFormat, strName);
            if (this.bOutNormal)
            {
                strMessage += resultMsg;
                LogWrite(strMessage);
            }
        }

        /// <summary>
        /// Builds "(a, b, ...)": null items print as [null], strings are quoted unless they equal
        /// ParamDetail, other values use their ToString. ("COM1", 9600, null) gives ("COM1", 9600,
        /// [null]) and no items give (). The array itself must not be null, because its Length is
        /// read directly.
        /// </summary>
        private string ArgsToString(params object[] args)
        {
            string str = "(";
            for (int i = 0; i < args.Length; i++)
            {
                if (i > 0) str += ", ";
                if (args[i] == null)
                {
                    str += "[null]";
                }
                else if (args[i].GetType() == typeof(string))
                {
                    if (args[i].ToString() != ParamDetail)
                    {
                        str += "\"" + args[i] + "\"";
                    }
                    else
                    {
                        str += args[i];
                    }
                }
                else
                {
                    str += args[i];
                }
            }
            str += ")";
            return str;
        }

        /// <summary>
        /// Returns 0 on success and -1 for an empty message or for any failure while locking,
        /// sizing or writing; the callers in this class ignore the result.
        /// </summary>
        private int LogWrite
        (
            string msg
        )
        {
            string strOut = "";
            long strOutSize = 0;
            long logSize = 0;

            DateTime logTime = DateTime.Now;
            // The weekday number selects which of the rotating files is used.
            int weekNo = (int)logTime.DayOfWeek;

            int result = 0;

            if (string.IsNullOrEmpty(msg))
                return -1;

            // make output file name
            string newFileName = string.Format(this.LogFileName, weekNo.ToString());
            string logFile = this.LogPath + newFileName;
            // Each write opens its own handle and closes it, so threads do not share one.
            Mutex fileLock = null;
            try
            {
                // Backslashes are replaced because they are reserved in kernel object names;
                // naming the mutex after the full file path makes every writer of that file, in
                // any process, wait on the same lock.
                fileLock = new Mutex(false, logFile.Replace("\\", "_"));
                fileLock.WaitOne();
                // no logfile new create
                if (!System.IO.File.Exists(logFile))
                {
                    // Creating the empty file first gives FileInfo something to measure;
                    // Encoding.Unicode writes a UTF-16 byte order mark.
                    StreamWriter writer = new StreamWriter(logFile, false, Encoding.Unicode);
                    writer.Close();
                }

                string strTime = logTime.ToString("yyyy/MM/dd HH:mm:ss.fff");
                // Line layout is timestamp, process id, thread id, message, CRLF; the "/" in the
                // time format is the current culture's date separator.
                strOut = strTime + " " + GetProcessID() + " " + msg + "\r\n";
                FileInfo fileInfo = new FileInfo(logFile);

                // add day
                if (logTime.Date != fileInfo.LastWriteTime.Date)
                {
                    // A file last written on another date, such as last week's file for this
                    // weekday, is emptied, so each weekday file holds a single day.
                    StreamWriter writer = new StreamWriter(logFile, false, Encoding.Unicode);
                    writer.Close();
                    fileInfo = new FileInfo(logFile);
                }

                long fileSize = fileInfo.Length;
                // Sizes are counted in UTF-16 bytes, two per char, matching the encoding used to
                // write.
                strOutSize = Encoding.Unicode.GetByteCount(strOut);
                logSize = fileSize + strOutSize;

                // log over flow
                if (DeleteLogSize != 0 && logSize > DeleteLogSize)
                {
                    // Trimming is chosen when the file plus the new line would pass the cap;
                    // FileRenew then writes the new line itself.
                    FileRenew(logSize, strOut, logFile);
                }
                else
                {
                    System.IO.File.AppendAllText(logFile, strOut, Encoding.Unicode);
                }
            }
            catch
            {
                result = -1;
            }
            finally
            {
                // ReleaseMutex runs only once the mutex exists, and the inner catch keeps a failed
                // release from escaping the method.
                try
                {
                    if (fileLock != null)
                    {
                        fileLock.ReleaseMutex();
                        fileLock.Close();
                    }
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Reads LogMode, LogPath and LogMaxSize from the LogSetting section through a
        /// 256-character buffer, so longer values come back truncated. A missing file or a
        /// non-numeric LogMode leaves every flag off; a missing or non-numeric LogMaxSize keeps the
        /// 10 MB cap.
        /// </summary>
        private void GetPrivateProfile()
        {
            // The existence check resolves the relative config path against the current working
            // directory.
            if (!System.IO.File.Exists(CfgFileName))
            {
                return;
            }
            StringBuilder temp = new StringBuilder(256);
            GetPrivateProfileString(CfgLogSection, CfgLogMode, "", temp, temp.Capacity, CfgFileName);
            string strLogMode = temp.ToString();
            // LOG書き込みモード
            try
            {
                int logMode = int.Parse(strLogMode);
                GetPrivateProfileString(CfgLogSection, CfgLogPath, "", temp, temp.Capacity, CfgFileName);
                string strLogPath = temp.ToString();
                GetPrivateProfileString(CfgLogSection, CfgLogMaxSize, "", temp, temp.Capacity, CfgFileName);
                string strMaxSize = temp.ToString();
                try
                {
                    int maxLogSize = int.Parse(strMaxSize);
                    SetMode(logMode, strLogPath, maxLogSize);
                }
                catch
                {
                    SetMode(logMode, strLogPath);
                }
            }
            catch
            {
                // クラス使用失敗でOK
            }
        }

        /// <summary>
        /// Rewrites the file without its oldest lines, with newWords at the end. Lines are dropped
        /// until the removed bytes reach the overshoot plus a tenth of the cap, leaving at most
        /// about 90% of the cap. With a cap of 10,485,760 and logSize 10,485,900, at least 140 +
        /// 1,048,576 = 1,048,716 bytes are removed.
        /// </summary>
        private bool FileRenew(
            long logSize,
            string newWords,
            string path
        )
        {
            string[] newLine = { "\r\n" };
            int i = 0;
            long derateSize = 0;
            string strRes;
            string[] tempStr;

            // ReadAllLines also splits on the line breaks inside a message, so trimming works line
            // by line and a detail block can lose its first lines while its later lines stay.
            tempStr = System.IO.File.ReadAllLines(path);
            while (derateSize < logSize - DeleteLogSize + DeleteLogSize / 10)
            {
                derateSize += Encoding.Unicode.GetByteCount(tempStr[i] + "\r\n");
                i++;
            }

            // The kept lines are rejoined with CRLF and the whole file is written back as UTF-16.
            strRes = String.Join("\r\n", tempStr, i, tempStr.Length - i);
            strRes = strRes + "\r\n" + newWords;
            System.IO.File.WriteAllText(path, strRes, Encoding.Unicode);
            return true;
        }

        /// <summary>
        /// Returns the process id and the managed thread id padded to at least three digits;
        /// process 4312 and thread 7 give "4312 007". The Process object is released right after
        /// its Id is read.
        /// </summary>
        private string GetProcessID()
        {
            Process prs = Process.GetCurrentProcess();
            string id = prs.Id.ToString();
            prs.Close();
            prs.Dispose();
            id = id + Thread.CurrentThread.ManagedThreadId.ToString(" 000");
            return id;
        }
    }
}
