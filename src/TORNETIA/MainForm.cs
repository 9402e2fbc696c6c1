/*
 * Event handlers of the main window. The user picks a supported model, then a port: a serial port
 * from the Serial dialog, or a printer found by the LAN search, whose IP settings can be read and
 * rewritten. The user can then check the printer's model and load, save or print a picture. One
 * PrinterControl is shared with the serial dialog and both panels, so whichever port was chosen
 * last is the one Check and Print open. Each of those handlers opens the port, does one exchange
 * and closes it again. A loaded picture is kept as 8bpp gray and turned into 1bpp or 4bpp only
 * when it is saved or printed, as the Gray box says.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TORNETIA.SearchPrinter;

namespace TORNETIA
{
    /// <summary>
    /// Main window: the supported printers, the port (serial settings or a printer found on the
    /// LAN with its IP settings), the model check and the picture to print.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>LAN search time in seconds.</summary>
        private const int SEARCH_TIME = 3;

        /// <summary>
        /// The only port object of the window; the panels and the serial dialog get this same
        /// instance, and lbl_Port shows its PortName.
        /// </summary>
        private PrinterControl m_PrnCtrl = new PrinterControl();
        private XSupportPrinter m_XSupport = new XSupportPrinter();
        private EditDataHatching m_Hatching = new EditDataHatching();
        /// <summary>
        /// Last search result, in the same order as lb_Found's items, so a list index picks its
        /// entry; empty until the first search.
        /// </summary>
        private SearchPrinterInfo[] m_Found = new SearchPrinterInfo[0];
        /// <summary>The picture after hatching, as an 8bpp gray bitmap.</summary>
        private Bitmap m_Bitmap;

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            m_XSupport.UpdateList();
            foreach (XPrinterInfo x in m_XSupport.xPrtInfoList)
            {
                lb_Printer.Items.Add(x.sPrinter);
            }
            set_None.InitData(m_PrnCtrl);
            mainte_None.InitData(m_PrnCtrl);
            // Selecting the first model raises lb_Printer_SelectedIndexChanged, so a model is
            // selected before any click; with no models Check returns early.
            if (lb_Printer.Items.Count > 0)
            {
                lb_Printer.SelectedIndex = 0;
            }
            lbl_Port.Text = m_PrnCtrl.PortName;
        }

        private void lb_Printer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Items were added in xPrtInfoList order, so the list index is the list position.
            m_XSupport.SelectedPrtInfo = m_XSupport.xPrtInfoList[lb_Printer.SelectedIndex];
            mainte_None.SetTitle(m_XSupport.SelectedPrtInfo.sPrinter);
        }

        private void bt_Serial_Click(object sender, EventArgs e)
        {
            using (SerialSetting dlg = new SerialSetting())
            {
                dlg.PrnCtrl = m_PrnCtrl;
                dlg.ShowDialog(this);
            }
            lbl_Port.Text = m_PrnCtrl.PortName;
        }

        private void bt_Search_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // Blocks the window for SEARCH_TIME seconds while the search runs; its status code
            // goes to lbl_Result.
            SearchPrinter.SearchPrinter search = new SearchPrinter.SearchPrinter();
            int status;
            search.searchESCPOSPrinter(SEARCH_TIME, out status);
            m_Found = search.getSearchedPrinterInfo();
            lb_Found.Items.Clear();
            foreach (SearchPrinterInfo info in m_Found)
            {
                lb_Found.Items.Add(info.IPAddress + "  " + info.MACAddress + "  " + info.UniqueName);
            }
            lbl_Result.Text = "Search: " + status;
            Cursor = Cursors.Default;
        }

        private void lb_Found_SelectedIndexChanged(object sender, EventArgs e)
        {
            SearchPrinterInfo info = m_Found[lb_Found.SelectedIndex];
            // An IP address as PortName makes PrinterControl.Open connect over TCP port 9100
            // instead of opening a serial port.
            m_PrnCtrl.PortName = info.IPAddress;
            lbl_Port.Text = m_PrnCtrl.PortName;
            int status;
            IpSettingsInfo ipInfo = new IpSettings().GetIpSettingsInfo(info, out status);
            tb_IP.Text = ipInfo.IPAddress;
            tb_Mask.Text = ipInfo.IPMask;
            tb_Gate.Text = ipInfo.IPGate;
            // Checked only when DHCP is reported on; the box is greyed out when the printer has no
            // DHCP at all.
            cb_DHCP.Checked = ipInfo.DHCPSupport == IpSettingsInfo.DHCP_ENABLE;
            cb_DHCP.Enabled = ipInfo.DHCPSupport != IpSettingsInfo.DHCP_UNSUPPORTED;
            lbl_Result.Text = "IP settings: " + status;
        }

        private void bt_SetIP_Click(object sender, EventArgs e)
        {
            if (lb_Found.SelectedIndex < 0)
            {
                return;
            }
            Cursor = Cursors.WaitCursor;
            SearchPrinterInfo info = m_Found[lb_Found.SelectedIndex];
            IpSettings settings = new IpSettings();
            // Starting at success lets printers that need no login go straight to SetIPSettings; a
            // failed login's code is shown instead.
            int rc = IpSettings.CMP_SUCCESS;
            if (IpSettings.needsLogin(info))
            {
                rc = settings.Login(info, tb_User.Text, tb_Password.Text);
            }
            if (rc == IpSettings.CMP_SUCCESS)
            {
                // The printer is addressed by its MAC address, so this works even when its current
                // IP is about to change.
                rc = settings.SetIPSettings(info.MACAddress, cb_DHCP.Checked, tb_IP.Text, tb_Mask.Text, tb_Gate.Text);
            }
            lbl_Result.Text = "Set IP: " + rc;
            Cursor = Cursors.Default;
        }

        private void bt_Check_Click(object sender, EventArgs e)
        {
            if (m_XSupport.SelectedPrtInfo == null)
            {
                return;
            }
            // Open returns 0 on success and leaves no port open on failure, so nothing needs
            // closing here.
            if (m_PrnCtrl.Open() != 0)
            {
                lbl_Result.Text = "Check: cannot open " + m_PrnCtrl.PortName;
                return;
            }
            bool rc = new CTS().CheckPrinterModelID(m_PrnCtrl, m_XSupport.SelectedPrtInfo.bModelId);
            // Closed at once so the port is free for the panels and for Print.
            m_PrnCtrl.Close();
            lbl_Result.Text = "Check: " + (rc ? "OK" : "NG");
        }

        private void bt_Image_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Pictures (*.bmp;*.png;*.jpg;*.gif)|*.bmp;*.png;*.jpg;*.gif|All files (*.*)|*.*";
                if (ofd.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                Bitmap hatched;
                using (Bitmap picture = new Bitmap(ofd.FileName))
                {
                    hatched = m_Hatching.HatchingFilter(picture);
                }
                // 8bpp gray: one byte a pixel, rows padded to 4 bytes.
                int stride = (hatched.Width + 3) / 4 * 4;
                byte[] gray = new byte[stride * hatched.Height];
                for (int y = 0; y < hatched.Height; y++)
                {
                    for (int x = 0; x < hatched.Width; x++)
                    {
                        // Brightness runs from 0 to 1, so white gives 255 and black gives 0.
                        gray[y * stride + x] = (byte)(hatched.GetPixel(x, y).GetBrightness() * 255);
                    }
                }
                m_Bitmap = BitImage.MakeBitmap(hatched.Width, hatched.Height, PixelFormat.Format8bppIndexed, gray);
                // The copy lives on in m_Bitmap, which must stay undisposed while pb_Image shows
                // it and Save or Print may still use it.
                hatched.Dispose();
                pb_Image.Image = m_Bitmap;
            }
        }

        private void bt_Save_Click(object sender, EventArgs e)
        {
            // Gray saves 16 gray levels (4bpp), otherwise black and white (1bpp).
            BitImage.SaveBitmap(m_Bitmap, cb_Gray.Checked ? PixelFormat.Format4bppIndexed : PixelFormat.Format1bppIndexed);
        }

        private void bt_Print_Click(object sender, EventArgs e)
        {
            if (m_Bitmap == null)
            {
                return;
            }
            byte[][] commands;
            if (cb_Gray.Checked)
            {
                // Header and 4bpp image data go as two blocks in one write call.
                commands = new byte[][] { new MakePrintingCommandHeader(m_Bitmap).Bytes, BitImage.ConvertBitmap8bppToByte4bpp(m_Bitmap) };
            }
            else
            {
                commands = new byte[][] { new MakePrintRasterCommandHeader(m_Bitmap, 0).Bytes, BitImage.ConvertBitmap8bppToByte1bpp(m_Bitmap, false) };
            }
            // && skips the write when Open fails; Close runs either way and does nothing if no
            // port is open.
            bool rc = m_PrnCtrl.Open() == 0 && new CTS().WritePrinterRawData(m_PrnCtrl, commands);
            m_PrnCtrl.Close();
            lbl_Result.Text = "Print: " + (rc ? "OK" : "NG");
        }
    }
}
