/*
 * Checks the port helpers against the spooler's port list, and checks the serial settings dialog.
 * PortHelper lists ports, gives one port's details, lists the printers on a port and looks a
 * printer up by name. An unknown port or server yields an entry with a null name, while an unknown
 * printer throws Win32Exception. USB linking is judged from device nodes in the folder named by
 * PORTDLL_USB_DIR. The dialog tests fill a PrinterControl, show SerialSetting modally, change its
 * combo boxes from the Dialogs callback and read back what OK saved.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using EnumPorts;
using Xunit;

namespace TORNETIA.Tests
{
    /// <summary>
    /// Ports and printers of the spooler (stubs/spooler.ini through the Windows API stand-in, its
    /// printers in CUPS), USB device nodes, and the serial settings dialog.
    /// </summary>
    public class PortTests
    {
        [Fact]
        public void SpoolerPortsAndTheirPrinters()
        {
            // The list mixes serial, parallel and USB ports.
            Assert.Equal(new[] { "COM1:", "COM2:", "LPT1:", "USB001" }, PortHelper.GetAvailablePorts().Select(p => p.pPortName));
            Assert.Equal("Virtual printer port for USB", PortHelper.GetPortInfo2("USB001").pDescription);
            // An unknown port gives an empty entry with a null name rather than an exception,
            // unlike GetPrinterInfo below.
            Assert.Null(PortHelper.GetPortInfo2("COM9:").pPortName);
            // A server whose ports cannot be listed knows no port either.
            Assert.Null(PortHelper.GetPortInfo2("\\\\OTHER", "COM1:").pPortName);
            Assert.Equal(new[] { "Receipt_COM1" }, PortHelper.GetPrinterName("COM1:"));
            // A port without a printer gives an empty list, not null.
            Assert.Empty(PortHelper.GetPrinterName("LPT1:"));
            Assert.Equal("USB001", PortHelper.GetPrinterInfo("Receipt_USB").pPortName);
            Assert.Throws<Win32Exception>(() => PortHelper.GetPrinterInfo("No printer"));
        }

        [Fact]
        public void UsbPrinterLinkedByItsDeviceNode()
        {
            using (WorkFolder work = new WorkFolder())
            {
                // Creates an empty node named lp1 in the folder.
                work.File("lp1", "");
                // Environment variables are process-wide, so this one is cleared in finally to
                // keep it out of later tests.
                Environment.SetEnvironmentVariable("PORTDLL_USB_DIR", work.Path);
                try
                {
                    // With only lp1 present, USB002 is linked and USB001 is not. USB02 and COM002
                    // are not linked either, despite their similar numbers.
                    Assert.True(PortHelper.IsUsbPrinterLinked("USB002"));
                    Assert.False(PortHelper.IsUsbPrinterLinked("USB001"));
                    Assert.False(PortHelper.IsUsbPrinterLinked("USB02"));
                    Assert.False(PortHelper.IsUsbPrinterLinked("COM002"));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PORTDLL_USB_DIR", null);
                }
            }
        }

        [Fact]
        public void SerialSettingShowsAndSavesThePortSettings()
        {
            PrinterControl printer = new PrinterControl();
            // Every setting is moved off its default, so the dialog's display of each can be seen
            // in shown.
            printer.PortName = "COM2:";
            printer.ComInfo.BaudRate = 19200;
            printer.ComInfo.DataBits = 7;
            printer.ComInfo.Parity = Parity.Even;
            printer.ComInfo.StopBits = StopBits.Two;
            printer.ComInfo.Handshake = Handshake.XOnXOff;
            string shown = null;
            using (SerialSetting dialog = new SerialSetting())
            using (new Dialogs(form =>
            {
                // Sorted by Top, the combos are port, rate, data bits, stop bits, parity and
                // handshake, the order of the expected string.
                ComboBox[] combos = Dialogs.All(form).OfType<ComboBox>().OrderBy(c => c.Top).ToArray();
                shown = string.Join(" ", combos.Select(c => c.Text)) + " | " + string.Join(" ", combos[0].Items.Cast<string>());
                // Port index 0 is COM1: and parity index 1 is Odd. The other values must pass
                // through unchanged.
                combos[0].SelectedIndex = 0;
                combos[4].SelectedIndex = 1;
                Dialogs.All(form).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            }))
            {
                dialog.PrnCtrl = printer;
                // ShowDialog blocks until the callback's OK click closes the dialog.
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
            }
            Assert.Equal("COM2: 19200 7 2 Even XON/XOFF | COM1: COM2:", shown);
            Assert.Equal("COM1:", printer.PortName);
            Assert.Equal(Parity.Odd, printer.ComInfo.Parity);
            Assert.Equal(new object[] { 19200, 7, StopBits.Two, Handshake.XOnXOff },
                new object[] { printer.ComInfo.BaudRate, printer.ComInfo.DataBits, printer.ComInfo.StopBits, printer.ComInfo.Handshake });
            // A stored rate that is not in the list shows no rate; OK keeps it and saves the rest.
            printer.ComInfo.BaudRate = 14400;
            using (SerialSetting dialog = new SerialSetting())
            using (new Dialogs(form =>
            {
                // Index 1 of the data-bits list is 8, which the last assertion reads back next to
                // the kept rate.
                Dialogs.All(form).OfType<ComboBox>().OrderBy(c => c.Top).ElementAt(2).SelectedIndex = 1;
                Dialogs.All(form).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            }))
            {
                dialog.PrnCtrl = printer;
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
            }
            Assert.Equal(new[] { 14400, 8 }, new[] { printer.ComInfo.BaudRate, printer.ComInfo.DataBits });
        }
    }
}
