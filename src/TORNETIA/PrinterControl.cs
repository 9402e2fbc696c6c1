using EnumPorts;
using RenroRia.ELNELORDump;
using RenroRia.ELNELORLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace TORNETIA
{
    /// <summary>
    /// 開いているポートの種類
    /// </summary>
    public enum PortType
    {
        COM,
        LPT,
        LAN
    }

    /// <summary>
    /// プリンタ制御: every printer job runs through this port. A COM port is opened with ComInfo's
    /// settings; a PortName that is an IP address opens the LAN printer on TCP port 9100.
    /// </summary>
    public class PrinterControl
    {
        /// <summary>シリアル通信設定</summary>
        public class ComSettings
        {
            public int BaudRate = 9600;
            public int DataBits = 8;
            public Parity Parity = Parity.None;
            public StopBits StopBits = StopBits.One;
            public Handshake Handshake = Handshake.RequestToSend;
        }

        private const int LAN_PORT_NUMBER = 9100;
        private const int CONNECT_TIMEOUT = 3000;
        /// <summary>
        /// Milliseconds RecvWait(type, ms) waits when the open port is not of the given type.
        /// </summary>
        private const int RECV_WAIT_DEFAULT = 100;

        public string PortName = "";
        public ComSettings ComInfo = new ComSettings();
        /// <summary>Kind of the port opened last.</summary>
        public PortType Type;

        private SerialPort m_serial;
        private TcpClient m_tcp;
        private ELNELORLog m_log = new ELNELORLog("");
        private ELNELORDump m_dump = new ELNELORDump();
        private Form m_progressDialog;
        private ProgressBar m_progressBar;

        /// <summary>
        /// Names of the spooler's ports; none gives an empty array.
        /// </summary>
        public static string[] EnumPorts()
        {
            List<string> names = new List<string>();
            PortHelper.PORT_INFO_2[] ports = PortHelper.GetAvailablePorts();
            if (ports != null)
            {
                foreach (PortHelper.PORT_INFO_2 port in ports)
                {
                    names.Add(port.pPortName);
                }
            }
            return names.ToArray();
        }

        /// <summary>
        /// Opens PortName; 0 when it is open.
        /// </summary>
        public int Open()
        {
            m_log.OutMethStart("Open", PortName);
            Close();
            int rc = 0;
            string msg = null;
            try
            {
                IPAddress address;
                if (IPAddress.TryParse(PortName, out address))
                {
                    TcpClient tcp = new TcpClient(address.AddressFamily);
                    // Wait throws for a refused connection; false is a connection that never came.
                    if (!tcp.ConnectAsync(address, LAN_PORT_NUMBER).Wait(CONNECT_TIMEOUT))
                    {
                        tcp.Close();
                        throw new TimeoutException();
                    }
                    m_tcp = tcp;
                    Type = PortType.LAN;
                }
                else
                {
                    // The spooler names ports as "COM1:", SerialPort wants "COM1".
                    m_serial = new SerialPort(PortName.TrimEnd(':'), ComInfo.BaudRate, ComInfo.Parity, ComInfo.DataBits, ComInfo.StopBits);
                    m_serial.Handshake = ComInfo.Handshake;
                    m_serial.Open();
                    Type = PortType.COM;
                }
            }
            catch (Exception e)
            {
                m_serial = null;
                rc = -1;
                msg = e.GetBaseException().Message;
            }
            m_log.OutMethResult("Open", rc, msg);
            return rc;
        }

        public void Close()
        {
            if (m_tcp != null)
            {
                m_tcp.Close();
                m_tcp = null;
                m_log.OutMethResult("Close", 0);
            }
            if (m_serial != null)
            {
                m_serial.Close();
                m_serial = null;
                m_log.OutMethResult("Close", 0);
            }
        }

        /// <summary>
        /// Sends the first len bytes of data; 0 once every byte went out, -1 otherwise.
        /// </summary>
        public int Write(byte[] data, int len)
        {
            m_log.OutMethStartDetail("Write", data);
            int rc = -1;
            string msg = null;
            try
            {
                if (m_tcp != null)
                {
                    m_tcp.GetStream().Write(data, 0, len);
                    rc = 0;
                }
                else if (m_serial != null)
                {
                    m_serial.Write(data, 0, len);
                    rc = 0;
                }
                if (rc == 0)
                {
                    byte[] sent = new byte[len];
                    Array.Copy(data, sent, len);
                    m_dump.Dump(sent);
                }
            }
            catch (Exception e)
            {
                msg = e.Message;
            }
            m_log.OutMethResult("Write", rc, msg);
            return rc;
        }

        /// <summary>
        /// Reads up to count bytes of what has arrived, without waiting.
        /// </summary>
        public int Read(int count, out byte[] buff, out int readed)
        {
            int rc = 0;
            string msg = null;
            buff = new byte[count];
            readed = 0;
            try
            {
                int size = Math.Min(count, Available());
                if (size > 0)
                {
                    readed = (m_tcp != null) ? m_tcp.GetStream().Read(buff, 0, size) : m_serial.Read(buff, 0, size);
                }
            }
            catch (Exception e)
            {
                rc = -1;
                msg = e.Message;
            }
            m_log.OutMethResult("Read", rc, readed.ToString() + " byte" + (msg == null ? "" : ", " + msg));
            return rc;
        }

        /// <summary>
        /// Reads all that has arrived, without waiting.
        /// </summary>
        public int Read(out byte[] buff, out int readed)
        {
            return Read(Available(), out buff, out readed);
        }

        /// <summary>
        /// Waits up to ms milliseconds for reply bytes to arrive.
        /// </summary>
        public void RecvWait(int ms)
        {
            int start = Environment.TickCount;
            while (Available() == 0 && Environment.TickCount - start < ms)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Waits ms only when the open port is of the given type, else the default wait.
        /// </summary>
        public void RecvWait(PortType type, int ms)
        {
            RecvWait(type == Type ? ms : RECV_WAIT_DEFAULT);
        }

        private int Available()
        {
            try
            {
                if (m_tcp != null)
                {
                    return m_tcp.Available;
                }
                if (m_serial != null)
                {
                    return m_serial.BytesToRead;
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Shows the progress dialog of a multi-command exchange with the number of its steps.
        /// </summary>
        public void ProgressDialog_Open(int steps)
        {
            ProgressDialog_Close();
            m_progressBar = new ProgressBar();
            m_progressBar.Maximum = steps;
            m_progressBar.Step = 1;
            m_progressBar.Dock = DockStyle.Fill;
            m_progressDialog = new Form();
            m_progressDialog.Text = PortName;
            m_progressDialog.ClientSize = new Size(300, 24);
            m_progressDialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            m_progressDialog.ControlBox = false;
            m_progressDialog.ShowInTaskbar = false;
            m_progressDialog.StartPosition = FormStartPosition.CenterScreen;
            m_progressDialog.Controls.Add(m_progressBar);
            m_progressDialog.Show();
        }

        public void ProgressDialog_AddStep()
        {
            if (m_progressBar != null)
            {
                m_progressBar.PerformStep();
                m_progressBar.Update();
            }
        }

        public void ProgressDialog_Close()
        {
            if (m_progressDialog != null)
            {
                m_progressDialog.Close();
                m_progressDialog = null;
                m_progressBar = null;
            }
        }
    }
}
