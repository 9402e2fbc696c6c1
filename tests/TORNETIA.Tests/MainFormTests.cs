/*
 * Drives the main window through its real controls. Each test finds a control by its Name anywhere
 * in the form's tree, sets values or performs clicks, and reads the outcome back from labels, list
 * boxes and the picture box. Dialogs the form opens are answered by the action given to a Dialogs
 * scope, which is opened before the click that shows them. Tests that need the supported-printer
 * list wrap the form in a PrinterFolder, and files chosen in file dialogs live in a WorkFolder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TORNETIA.Tests
{
    /// <summary>The main window's actions through its own controls, against the stand-ins.</summary>
    public class MainFormTests
    {
        private static T Get<T>(Form form, string name) where T : Control
        {
            // The true argument searches nested containers as well. Single throws when no control,
            // or more than one, carries the name, so a renamed control fails here rather than
            // later.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void Click(Form form, string button)
        {
            // PerformClick runs the Click handlers before it returns, so a dialog the handler
            // shows has been answered and closed by then.
            Get<Button>(form, button).PerformClick();
        }

        private static string Result(Form form)
        {
            // The actions checked here report in this label as "Name: result", which the tests
            // compare whole.
            return Get<Label>(form, "lbl_Result").Text;
        }

        [Fact]
        public void OpensWithTheSupportedPrintersAndTheChosenOneTitlesTheMaintenancePage()
        {
            // The folder is opened before the form, so the definitions are in place whichever of
            // construction or Show reads them.
            using (new PrinterFolder())
            using (MainForm form = new MainForm())
            {
                // Show raises Load and creates the control handles before anything is read.
                form.Show();
                Assert.Equal(new[] { "Receipt-80" }, Get<ListBox>(form, "lb_Printer").Items.Cast<string>());
                // The maintenance page's label0 takes the name of the selected printer, here the
                // only one listed.
                Assert.Equal("Receipt-80", Get<Mainte_None>(form, "mainte_None").Controls["label0"].Text);
            }
        }

        [Fact]
        public void SerialSettingsChosenThroughTheDialog()
        {
            using (MainForm form = new MainForm())
            using (new Dialogs(dialog => Dialogs.All(dialog).OfType<Button>().Single(b => b.Text == "OK").PerformClick()))
            {
                form.Show();
                Click(form, "bt_Serial");
                Assert.Equal("COM1:", Get<Label>(form, "lbl_Port").Text);
            }
        }

        [Fact]
        public void LanPrinterFoundCheckedPrintedAndItsAddressSet()
        {
            using (new PrinterFolder())
            using (MainForm form = new MainForm())
            {
                form.Show();
                // A search reporting 0 fills lb_Found with one line per board found, three here.
                Click(form, "bt_Search");
                Assert.Equal("Search: 0", Result(form));
                ListBox found = Get<ListBox>(form, "lb_Found");
                Assert.Equal(3, found.Items.Count);
                // Picks the ET01 board's line by its MAC. Selecting alone, with no button, copies
                // its address into lbl_Port and its address and mask into the IP boxes.
                found.SelectedIndex = found.Items.Cast<string>().ToList().FindIndex(s => s.Contains(SearchTests.Et01Mac));
                // Each line of lb_Found starts with the board's address followed by a space.
                string address = ((string)found.SelectedItem).Split(' ')[0];
                Assert.Equal(address, Get<Label>(form, "lbl_Port").Text);
                Assert.Equal(new[] { address, "255.255.255.0" }, new[] { Get<TextBox>(form, "tb_IP").Text, Get<TextBox>(form, "tb_Mask").Text });

                Click(form, "bt_Check");
                Assert.Equal("Check: OK", Result(form));

                using (WorkFolder work = new WorkFolder())
                using (new Dialogs(dialog => Dialogs.ChooseFile(dialog, work.File("bands.png"))))
                {
                    // The file is written inside the Dialogs scope but before the click, so it
                    // exists when the callback chooses it.
                    PictureTests.Bands().Save(work.File("bands.png"), ImageFormat.Png);
                    Click(form, "bt_Image");
                }
                // Printing runs once in the default mode and once with cb_Gray checked, and both
                // must report OK.
                Click(form, "bt_Print");
                Assert.Equal("Print: OK", Result(form));
                Get<CheckBox>(form, "cb_Gray").Checked = true;
                Click(form, "bt_Print");
                Assert.Equal("Print: OK", Result(form));

                TextBox ip = Get<TextBox>(form, "tb_IP");
                // An empty text and an address of only three parts are both refused with the same
                // code.
                foreach (string refused in new[] { "", "10.77.0" })
                {
                    ip.Text = refused;
                    Click(form, "bt_SetIP");
                    Assert.Equal("Set IP: 1101", Result(form));
                }
                // Setting the board's own current address again is accepted and reports 0.
                ip.Text = address;
                Click(form, "bt_SetIP");
                Assert.Equal("Set IP: 0", Result(form));
            }
        }

        [Fact]
        public void PictureHatchedShownAndSavedAsChosen()
        {
            using (WorkFolder work = new WorkFolder())
            using (MainForm form = new MainForm())
            {
                form.Show();
                PictureTests.Bands().Save(work.File("bands.png"), ImageFormat.Png);
                using (new Dialogs(dialog => Dialogs.ChooseFile(dialog, work.File("bands.png"))))
                {
                    Click(form, "bt_Image");
                }
                // The image shown is the hatched result, held in 8-bit indexed format.
                Bitmap shown = (Bitmap)Get<PictureBox>(form, "pb_Image").Image;
                Assert.Equal(PixelFormat.Format8bppIndexed, shown.PixelFormat);
                // Hatched: the dark band black, the light one white.
                Assert.Equal(new[] { 0, 255 }, new[] { shown.GetPixel(8, 8).R, shown.GetPixel(56, 8).R }.Select(b => (int)b));
                // With cb_Gray clear the save writes a 1-bit file, and with it checked a 4-bit
                // one.
                using (new Dialogs(dialog => Dialogs.ChooseFile(dialog, work.File("one.bmp"))))
                {
                    Click(form, "bt_Save");
                }
                Get<CheckBox>(form, "cb_Gray").Checked = true;
                using (new Dialogs(dialog => Dialogs.ChooseFile(dialog, work.File("four.bmp"))))
                {
                    Click(form, "bt_Save");
                }
                // Offset 28 of a BMP file is the info header's bits-per-pixel field: 14 bytes of
                // file header plus 14 into the info header.
                Assert.Equal(1, BitConverter.ToInt16(File.ReadAllBytes(work.File("one.bmp")), 28));
                Assert.Equal(4, BitConverter.ToInt16(File.ReadAllBytes(work.File("four.bmp")), 28));
            }
        }

        [Fact]
        public void PlaceholderPagesKeepTheControlAndInitDataBringsBackTheTitle()
        {
            // Both placeholder pages are built and used without any form.
            PrinterControl printer = new PrinterControl();
            Mainte_None mainte = new Mainte_None();
            // Keeps the designer's title so the test can check that InitData puts it back.
            string title = mainte.Controls["label0"].Text;
            mainte.SetTitle("Receipt-80");
            Assert.Equal("Receipt-80", mainte.Controls["label0"].Text);
            // InitData resets label0 to that title and keeps the very same PrinterControl
            // instance.
            mainte.InitData(printer);
            Assert.Equal(title, mainte.Controls["label0"].Text);
            Assert.Same(printer, mainte.PrnCtrl);
            Set_None set = new Set_None();
            set.InitData(printer);
            Assert.Same(printer, set.PrnCtrl);
        }

        [Fact]
        public void StopWatchShowsTheTimeOnStopAndAddListStartsAgainFromZero()
        {
            StopWatch watch = new StopWatch();
            using (Dialogs dialogs = new Dialogs())
            {
                // With no action given, Dialogs only records each message in Seen as "title:
                // text". The time is parsed from the text after the first ": ".
                watch.Start();
                Thread.Sleep(300);
                // AddList comes after 300 ms. The next Start and Stop must show under 250 ms, so a
                // time still counting from the first Start fails.
                watch.AddList();
                watch.Start();
                watch.Stop();
                watch.Start();
                Thread.Sleep(100);
                watch.Stop();
                // shown[0] comes from the first Stop and shown[1] from the second.
                TimeSpan[] shown = dialogs.Seen.Select(s => TimeSpan.Parse(s.Substring(s.IndexOf(": ") + 2))).ToArray();
                Assert.InRange(shown[0].TotalMilliseconds, 0, 250);
                // The second measures the 100 ms sleep. The upper bound of 400 allows for
                // scheduling delay.
                Assert.InRange(shown[1].TotalMilliseconds, 100, 400);
            }
        }
    }
}
