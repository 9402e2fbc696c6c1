/*
 * Lets the user choose the serial port, baud rate, data bits, parity, stop bits and flow control
 * for PrnCtrl. The constructor fills the port and baud lists. Shown turns PrnCtrl's port name and
 * ComInfo into list selections, and OK_Click turns the selections back into those same fields.
 * PrnCtrl must be assigned before the form is shown, because Shown reads it at once.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace TORNETIA
{
    /// <summary>
    /// シリアル通信設定
    /// </summary>
    public class SerialSetting : Form
    {
        /// <summary>プリンタ制御インスタンス</summary>
        public PrinterControl PrnCtrl;

        /// <summary>
        /// Kept ascending, so filtering by a ceiling keeps a leading run of entries; a baud list
        /// index is then also an index into this table, which Shown and OK_Click both rely on.
        /// </summary>
        static int[] BaudTable = new int[]
            {1200,2400,4800,9600,19200,38400,57600,115200};

        private System.ComponentModel.IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private ComboBox cb_PortNo;
        private ComboBox cb_BaudRate;
        private ComboBox cb_DataBits;
        private ComboBox cb_StopBits;
        private ComboBox cb_Parity;
        private ComboBox cb_Flow;
        private Button OK;
        private Button Cancel;
        private ToolTip toolTip1;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SerialSetting()
        {
            //
            // Windows フォーム デザイナ サポートに必要です。
            //
            InitializeComponent();

            // ポート名
            foreach (string port in PrinterControl.EnumPorts())
            {
                // Only names with one of these two prefixes are offered, and they appear sorted
                // because InitializeComponent already set Sorted.
                if (port.StartsWith("COM") || port.StartsWith("CITIZEN COM"))
                {
                    cb_PortNo.Items.Add(port);
                }
            }

            // ボーレート
            int baud = 115200;

            foreach (int i in BaudTable)
            {
                // With the ceiling at 115200, every entry is added; a ceiling of 9600 would keep
                // indices 0 to 3 only.
                if (i <= baud)
                {
                    cb_BaudRate.Items.Add(i.ToString());
                }
            }
        }

        private void SerialSetting_Shown(object sender, EventArgs e)
        {
            // With no usable port there is nothing to choose, so the dialog closes before PrnCtrl
            // is read.
            if (cb_PortNo.Items.Count <= 0)
            {
                Close();
                return;
            }
            cb_PortNo.SelectedIndex = cb_PortNo.FindStringExact(PrnCtrl.PortName);
            if (cb_PortNo.SelectedIndex < 0)
            {
                // A stored name that is not listed falls back to the first port in sorted order.
                cb_PortNo.SelectedIndex = 0;
            }

            for (int i = 0; i < BaudTable.GetLength(0); i++)
            {
                if (BaudTable[i] == PrnCtrl.ComInfo.BaudRate)
                {
                    cb_BaudRate.SelectedIndex = i;
                    break;
                }
            }

            // Any width other than 8 selects index 0, which OK writes back as 7.
            cb_DataBits.SelectedIndex = (PrnCtrl.ComInfo.DataBits == 8) ? 1 : 0;

            // Values other than Odd and Even select index 0, which OK writes back as None.
            switch (PrnCtrl.ComInfo.Parity)
            {
                case Parity.Odd:
                    cb_Parity.SelectedIndex = 1;
                    break;
                case Parity.Even:
                    cb_Parity.SelectedIndex = 2;
                    break;
                default:
                    cb_Parity.SelectedIndex = 0;
                    break;
            }

            // Anything but Two selects index 0, which OK writes back as One.
            switch (PrnCtrl.ComInfo.StopBits)
            {
                case StopBits.Two:
                    cb_StopBits.SelectedIndex = 1;
                    break;
                default:
                    cb_StopBits.SelectedIndex = 0;
                    break;
            }

            // Any handshake but XOnXOff selects index 0, which OK writes back as RequestToSend.
            cb_Flow.SelectedIndex = (PrnCtrl.ComInfo.Handshake == Handshake.XOnXOff) ? 1 : 0;
        }

        private void OK_Click(object sender, EventArgs e)
        {
            // An item is selected here, because Shown either closed the empty form or selected an
            // item.
            PrnCtrl.PortName = cb_PortNo.SelectedItem.ToString();
            // A stored rate that is not in the table selects no item, and is then kept.
            if (cb_BaudRate.SelectedIndex >= 0)
            {
                PrnCtrl.ComInfo.BaudRate = BaudTable[cb_BaudRate.SelectedIndex];
            }
            PrnCtrl.ComInfo.DataBits = (cb_DataBits.SelectedIndex == 0) ? 7 : 8;

            switch (cb_Parity.SelectedIndex)
            {
                case 1:
                    PrnCtrl.ComInfo.Parity = Parity.Odd;
                    break;
                case 2:
                    PrnCtrl.ComInfo.Parity = Parity.Even;
                    break;
                default:
                    PrnCtrl.ComInfo.Parity = Parity.None;
                    break;
            }

            switch (cb_StopBits.SelectedIndex)
            {
                case 1:
                    PrnCtrl.ComInfo.StopBits = StopBits.Two;
                    break;
                default:
                    PrnCtrl.ComInfo.StopBits = StopBits.One;
                    break;
            }

            PrnCtrl.ComInfo.Handshake = (cb_Flow.SelectedIndex == 0) ? Handshake.RequestToSend : Handshake.XOnXOff;
            // The button's DialogResult.OK also lets a ShowDialog caller tell this path from
            // Cancel, which leaves PrnCtrl unchanged.
            Close();
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Windows フォーム デザイナで生成されたコード
        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Item texts come from resources, and their order must match the index mappings in Shown
        /// and OK_Click; AcceptButton and CancelButton bind Enter and Escape.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SerialSetting));
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            label6 = new Label();
            cb_PortNo = new ComboBox();
            cb_BaudRate = new ComboBox();
            cb_DataBits = new ComboBox();
            cb_StopBits = new ComboBox();
            cb_Parity = new ComboBox();
            cb_Flow = new ComboBox();
            OK = new Button();
            Cancel = new Button();
            toolTip1 = new ToolTip(components);
            SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // cb_PortNo
            // 
            resources.ApplyResources(cb_PortNo, "cb_PortNo");
            cb_PortNo.DropDownStyle = ComboBoxStyle.DropDownList;
            cb_PortNo.FormattingEnabled = true;
            cb_PortNo.Name = "cb_PortNo";
            cb_PortNo.Sorted = true;
            toolTip1.SetToolTip(cb_PortNo, resources.GetString("cb_PortNo.ToolTip"));
            // 
            // cb_BaudRate
            // 
            resources.ApplyResources(cb_BaudRate, "cb_BaudRate");
            cb_BaudRate.DropDownStyle = ComboBoxStyle.DropDownList;
            cb_BaudRate.FormattingEnabled = true;
            cb_BaudRate.Name = "cb_BaudRate";
            toolTip1.SetToolTip(cb_BaudRate, resources.GetString("cb_BaudRate.ToolTip"));
            // 
            // cb_DataBits
            // 
            resources.ApplyResources(cb_DataBits, "cb_DataBits");
            cb_DataBits.DropDownStyle = ComboBoxStyle.DropDownList;
            cb_DataBits.FormattingEnabled = true;
            cb_DataBits.Items.AddRange(new object[] { resources.GetString("cb_DataBits.Items"), resources.GetString("cb_DataBits.Items1") });
            cb_DataBits.Name = "cb_DataBits";
            toolTip1.SetToolTip(cb_DataBits, resources.GetString("cb_DataBits.ToolTip"));
            // 
            // cb_StopBits
            // 
            resources.ApplyResources(cb_StopBits, "cb_StopBits");
            cb_StopBits.DropDownStyle = ComboBoxStyle.DropDownList;
            cb_StopBits.FormattingEnabled = true;
            cb_StopBits.Items.AddRange(new object[] { resources.GetString("cb_StopBits.Items"), resources.GetString("cb_StopBits.Items1") });
            cb_StopBits.Name = "cb_StopBits";
            toolTip1.SetToolTip(cb_StopBits, resources.GetString("cb_StopBits.ToolTip"));
            // 
            // cb_Parity
            // 
            resources.ApplyResources(cb_Parity, "cb_Parity");
            cb_Parity.DropDownStyle = ComboBoxStyle.DropDownList;
            cb_Parity.FormattingEnabled = true;
            cb_Parity.Items.AddRange(new object[] { resources.GetString("cb_Parity.Items"), resources.GetString("cb_Parity.Items1"), resources.GetString("cb_Parity.Items2") });
            cb_Parity.Name = "cb_Parity";
            toolTip1.SetToolTip(cb_Parity, resources.GetString("cb_Parity.ToolTip"));
            // 
            // cb_Flow
            // 
            resources.ApplyResources(cb_Flow, "cb_Flow");
            cb_Flow.DropDownStyle = ComboBoxStyle.DropDownList;
            cb_Flow.FormattingEnabled = true;
            cb_Flow.Items.AddRange(new object[] { resources.GetString("cb_Flow.Items"), resources.GetString("cb_Flow.Items1") });
            cb_Flow.Name = "cb_Flow";
            toolTip1.SetToolTip(cb_Flow, resources.GetString("cb_Flow.ToolTip"));
            // 
            // OK
            // 
            resources.ApplyResources(OK, "OK");
            OK.DialogResult = DialogResult.OK;
            OK.Name = "OK";
            toolTip1.SetToolTip(OK, resources.GetString("OK.ToolTip"));
            OK.UseVisualStyleBackColor = true;
            OK.Click += new EventHandler(OK_Click);
            // 
            // Cancel
            // 
            resources.ApplyResources(Cancel, "Cancel");
            Cancel.DialogResult = DialogResult.Cancel;
            Cancel.Name = "Cancel";
            toolTip1.SetToolTip(Cancel, resources.GetString("Cancel.ToolTip"));
            Cancel.UseVisualStyleBackColor = true;
            Cancel.Click += new EventHandler(Cancel_Click);
            // 
            // SerialSetting
            // 
            AcceptButton = OK;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = Cancel;
            Controls.Add(Cancel);
            Controls.Add(OK);
            Controls.Add(cb_Flow);
            Controls.Add(cb_Parity);
            Controls.Add(cb_StopBits);
            Controls.Add(cb_DataBits);
            Controls.Add(cb_BaudRate);
            Controls.Add(cb_PortNo);
            Controls.Add(label6);
            Controls.Add(label5);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SerialSetting";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            Shown += new EventHandler(SerialSetting_Shown);
            ResumeLayout(false);
        }
        #endregion
    }
}
