using System.Linq;
using System.Windows.Forms;
using TORNETIA.Properties;
using Xunit;

namespace TORNETIA.Tests
{
    /// <summary>CTS over a real PrinterControl to the stand-in printer (model 32, stubs/netns.sh).</summary>
    public class PrinterTests
    {
        private const string StandIn = "127.0.0.1";
        private static readonly byte[] ReadSwitch2 = { 0x1D, 0x28, 0x45, 0x02, 0x00, 0x04, 0x02 };
        private static readonly byte[] ReadSwitch3 = { 0x1D, 0x28, 0x45, 0x02, 0x00, 0x04, 0x03 };
        private static readonly byte[] ReadValue4 = { 0x1D, 0x28, 0x45, 0x02, 0x00, 0x06, 0x04 };
        private static readonly byte[] ReadValue5 = { 0x1D, 0x28, 0x45, 0x02, 0x00, 0x06, 0x05 };
        private static readonly byte[] ReadSerial1 = { 0x1D, 0x28, 0x45, 0x02, 0x00, 0x0C, 0x01 };
        private static readonly byte[] Unanswered = { 0x1D, 0x28, 0x45, 0x02, 0x00, 0x63, 0x01 };
        private static readonly byte[][] WriteSwitch3AndValue5 = {
            new byte[] { 0x1D, 0x28, 0x45, 0x0A, 0x00, 0x03, 0x03, 0x31, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30 },
            new byte[] { 0x1D, 0x28, 0x45, 0x04, 0x00, 0x05, 0x05, 0x2A, 0x01 } };

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own CTS.
        /// </summary>
        private readonly CTS m_cts = new CTS();

        internal static PrinterControl Open(string address)
        {
            PrinterControl printer = new PrinterControl();
            printer.PortName = address;
            // Open returns 0 on success, and any other value fails the test here.
            Assert.Equal(0, printer.Open());
            return printer;
        }

        [Fact]
        public void ModelIdIsReadAndChecked()
        {
            PrinterControl printer = Open(StandIn);
            byte id;
            Assert.True(m_cts.ReadPrinterModelID(printer, out id));
            Assert.Equal(32, id);
            using (Dialogs dialogs = new Dialogs())
            {
                // A matching id passes without a message, while a wrong one shows the Bad_ID
                // warning.
                Assert.True(m_cts.CheckPrinterModelID(printer, 32));
                Assert.Empty(dialogs.Seen);
                Assert.False(m_cts.CheckPrinterModelID(printer, 33));
                Assert.Equal(new[] { Resources.MBTitle_Warning + ": " + Resources.Bad_ID }, dialogs.Seen);
            }
            printer.Close();
        }

        [Fact]
        public void NoReplyFailsTheChecksAndTheSettingsWrite()
        {
            using (new SilentPrinter())
            using (Dialogs dialogs = new Dialogs())
            {
                PrinterControl printer = Open(SilentPrinter.Address);
                byte id, status;
                Assert.False(m_cts.ReadPrinterModelID(printer, out id));
                // With no reply, the check shows Failure_ID instead of Bad_ID.
                Assert.False(m_cts.CheckPrinterModelID(printer, 32));
                Assert.Equal(new[] { Resources.MBTitle_Warning + ": " + Resources.Failure_ID }, dialogs.Seen);
                Assert.False(m_cts.GetRealtimeStatus(printer, out status));
                Assert.False(m_cts.WritePrinterSettingData(printer, WriteSwitch3AndValue5));
                printer.Close();
            }
        }

        [Fact]
        public void StatusAndReady()
        {
            PrinterControl printer = Open(StandIn);
            byte status;
            Assert.True(m_cts.GetRealtimeStatus(printer, out status));
            Assert.Equal(0x16, status);
            Assert.True(m_cts.WaitPrinterReady(printer));
            printer.Close();
        }

        [Fact]
        public void ReadPrinterDataGivesAResultPerSettingAndStepsTheProgress()
        {
            PrinterControl printer = Open(StandIn);
            int[] data;
            bool[] results;
            // The dialog is opened for four steps, one per command passed below. Single fails if
            // any other ProgressBar is open.
            printer.ProgressDialog_Open(4);
            ProgressBar bar = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<ProgressBar>()).Single();
            Assert.True(m_cts.ReadPrinterData(printer, new[] { ReadSwitch2, ReadValue4, Unanswered, ReadSerial1 }, out data, out results));
            // The bar is stepped once per command, answered or not.
            Assert.Equal(4, bar.Value);
            printer.ProgressDialog_Close();
            printer.Close();
            // The flag command stands for eight settings; the unanswered one is marked false.
            Assert.Equal(new[] { true, true, true, true, true, true, true, true, true, false, true }, results);
            // data has ten entries to the eleven results: the unanswered command adds no value.
            // The flags come as characters stored as ints ('0' is 48), ReadValue4 gives 0 and
            // ReadSerial1 gives 9600.
            Assert.Equal(new[] { '0', '0', '0', '0', '0', '0', '0', '0', 0, 9600 }, data);
        }

        [Fact]
        public void WrittenSettingsAreReadBack()
        {
            PrinterControl printer = Open(StandIn);
            // Writes the ASCII flags "11000000" and the value bytes 0x2A, 0x01.
            Assert.True(m_cts.WritePrinterSettingData(printer, WriteSwitch3AndValue5));
            int[] data;
            bool[] results;
            Assert.True(m_cts.ReadPrinterData(printer, new[] { ReadSwitch3, ReadValue5 }, out data, out results));
            printer.Close();
            // Flags come last to first.
            Assert.Equal(new[] { '0', '0', '0', '0', '0', '0', '1', '1', 298 }, data);
        }

        [Fact]
        public void RawDataIsTheSettingBlockAndStopsAtTheFirstFailedWrite()
        {
            // The block is the start bytes, then each command in order, then the end bytes.
            byte[] block = m_cts.GetPrinterSettingData(WriteSwitch3AndValue5);
            byte[] start = { 0x1D, 0x28, 0x45, 0x03, 0x00, 0x01, 0x49, 0x4E };
            byte[] end = { 0x1D, 0x28, 0x45, 0x04, 0x00, 0x02, 0x4F, 0x55, 0x54 };
            Assert.Equal(start.Concat(WriteSwitch3AndValue5[0]).Concat(WriteSwitch3AndValue5[1]).Concat(end), block);

            PrinterControl printer = Open(StandIn);
            // The whole block goes out as one raw piece.
            Assert.True(m_cts.WritePrinterRawData(printer, new[] { block }));
            printer.Close();
            using (WorkFolder work = new WorkFolder())
            {
                // The config sets LogMode and a LogPath in the work folder. The log file name
                // below takes the day-of-week number, with Sunday as 0.
                work.File("ELNELORLog.cfg", "[LogSetting]\nLogMode=1\nLogPath=" + work.Path + "\n");
                PrinterControl closed = new PrinterControl();
                // Three pieces go to a printer that was never opened. The first write fails and no
                // further write is made, so the log holds exactly one Write call, with Error(-1).
                Assert.False(m_cts.WritePrinterRawData(closed, new[] { start, block, end }));
                string log = System.IO.File.ReadAllText(work.File(string.Format("CSJPLog_{0}.log", (int)System.DateTime.Now.DayOfWeek)));
                Assert.Single(log.Split('\n').Where(line => line.Contains("METHOD call   Write")));
                Assert.Contains("METHOD result Write() -> Error(-1)", log);
            }
        }
    }
}
