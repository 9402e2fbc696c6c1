/*
 * Checks the logger and the dump writer as their cfg files set them up. Each test runs inside its
 * own WorkFolder, so the cfg files it writes are the ones found in the current folder, and the
 * logs and dumps land where the test can read them back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RenroRia.ELNELORLog;
using Xunit;

namespace TORNETIA.Tests
{
    /// <summary>ELNELORLog and ELNELORDump, set up from their cfg files through the profile reader.</summary>
    public class LogTests
    {
        /// <summary>
        /// The log file is named by weekday number, Sunday 0 to Saturday 6, so on a Wednesday it is
        /// CSJPLog_3.log.
        /// </summary>
        private static readonly string Today = string.Format("CSJPLog_{0}.log", (int)DateTime.Now.DayOfWeek);

        /// <summary>
        /// Writes a cfg with the given mode and a log folder under the work folder. It then logs
        /// one call and two results, one success and one error, and returns the day's file read as
        /// UTF-16.
        /// </summary>
        private static string Logged(WorkFolder work, int mode)
        {
            work.File("ELNELORLog.cfg", "[LogSetting]\nLogMode = " + mode + "\nLogPath=" + work.Path + "/log\n");
            ELNELORLog log = new ELNELORLog("");
            log.OutMethStart("Open", "COM1:", 9600);
            log.OutMethResult("Open", 0);
            log.OutMethResult("Write", 5, "timeout");
            return File.ReadAllText(Path.Combine(work.Path, "log", Today), Encoding.Unicode);
        }

        [Fact]
        public void NormalModeLogsCallsAndResultsToTheWeekdayFile()
        {
            using (WorkFolder work = new WorkFolder())
            {
                // Everything before "METHOD" on each line is cut off before comparing, so only the
                // logged call and results are checked.
                string[] lines = Logged(work, ELNELORLog.LOG_MODE_NORMAL).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(new[] { "METHOD call   Open(\"COM1:\", 9600)", "METHOD result Open() -> Success(0)", "METHOD result Write() -> Error(5), timeout" },
                    lines.Select(l => l.Substring(l.IndexOf("METHOD"))));
            }
        }

        [Fact]
        public void ErrorOnlyModeLogsOnlyFailures()
        {
            using (WorkFolder work = new WorkFolder())
            {
                string text = Logged(work, ELNELORLog.LOG_MODE_ERROR_ONLY);
                Assert.DoesNotContain("Open", text);
                Assert.Contains("METHOD result Write() -> Error(5), timeout", text);
            }
        }

        [Fact]
        public void LogPastItsMaxSizeDropsItsOldestLines()
        {
            using (WorkFolder work = new WorkFolder())
            {
                work.File("ELNELORLog.cfg", "[LogSetting]\nLogMode=1\nLogPath=" + work.Path + "\nLogMaxSize=1\n");
                // Each line is 100 UTF-16 characters, or 200 bytes. The 5300 lines come to
                // 1,060,000 bytes, just over the 1 MiB of 1,048,576 that the range check below
                // allows, so writing one more message must trim the oldest lines.
                string line = new string('x', 98) + "\r\n";
                File.WriteAllText(work.File(Today), "first\r\n" + string.Concat(Enumerable.Repeat(line, 5300)), Encoding.Unicode);
                new ELNELORLog("").OutMessage("newest");
                string text = File.ReadAllText(work.File(Today), Encoding.Unicode);
                Assert.DoesNotContain("first", text);
                Assert.EndsWith("newest\r\n", text);
                Assert.InRange(new FileInfo(work.File(Today)).Length, 900000, 1024 * 1024);
            }
        }

        [Fact]
        public void DumpModeDumpsWhatPrinterControlSends()
        {
            byte[] status = { 0x10, 0x04, 0x01 };
            using (WorkFolder work = new WorkFolder())
            {
                PrinterControl printer = PrinterTests.Open("127.0.0.1");
                Assert.Equal(0, printer.Write(status, status.Length));
                printer.Close();
                // Without a CSJPOSLib.cfg, writing to the printer must leave nothing in the work
                // folder.
                Assert.Empty(Directory.GetFiles(work.Path));

                work.File("CSJPOSLib.cfg", "[DumpSetting]\nDumpMode=1\nDumpPath=" + work.Path + "/dump\n");
                printer = PrinterTests.Open("127.0.0.1");
                // Back to back, so that several buffers fall in the same millisecond.
                byte[][] sent = Enumerable.Range(0, 50).Select(i => new byte[] { 0x1B, 0x40, (byte)i }).ToArray();
                foreach (byte[] buffer in sent)
                {
                    Assert.Equal(0, printer.Write(buffer, buffer.Length));
                }
                printer.Close();
                // The files are sorted by ordinal name and their contents joined. This matches the
                // 150 bytes sent only if the names sort in send order and no buffer's file
                // replaces another's.
                string[] files = Directory.GetFiles(Path.Combine(work.Path, "dump"), "DumpData*.prn").OrderBy(f => f, StringComparer.Ordinal).ToArray();
                Assert.Equal(sent.SelectMany(b => b), files.SelectMany(File.ReadAllBytes));
            }
        }
    }
}
