namespace TORNETIA
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.lb_Printer = new System.Windows.Forms.ListBox();
            this.bt_Serial = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.lbl_Port = new System.Windows.Forms.Label();
            this.bt_Check = new System.Windows.Forms.Button();
            this.bt_Search = new System.Windows.Forms.Button();
            this.lb_Found = new System.Windows.Forms.ListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tb_IP = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tb_Mask = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tb_Gate = new System.Windows.Forms.TextBox();
            this.cb_DHCP = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tb_User = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tb_Password = new System.Windows.Forms.TextBox();
            this.bt_SetIP = new System.Windows.Forms.Button();
            this.bt_Image = new System.Windows.Forms.Button();
            this.cb_Gray = new System.Windows.Forms.CheckBox();
            this.bt_Save = new System.Windows.Forms.Button();
            this.bt_Print = new System.Windows.Forms.Button();
            this.pb_Image = new System.Windows.Forms.PictureBox();
            this.set_None = new TORNETIA.Set_None();
            this.mainte_None = new TORNETIA.Mainte_None();
            this.lbl_Result = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pb_Image)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(180, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Supported printers";
            // 
            // lb_Printer
            // 
            this.lb_Printer.Location = new System.Drawing.Point(12, 27);
            this.lb_Printer.Name = "lb_Printer";
            this.lb_Printer.Size = new System.Drawing.Size(180, 108);
            this.lb_Printer.TabIndex = 1;
            this.lb_Printer.SelectedIndexChanged += new System.EventHandler(this.lb_Printer_SelectedIndexChanged);
            // 
            // bt_Serial
            // 
            this.bt_Serial.Location = new System.Drawing.Point(204, 27);
            this.bt_Serial.Name = "bt_Serial";
            this.bt_Serial.Size = new System.Drawing.Size(90, 25);
            this.bt_Serial.TabIndex = 2;
            this.bt_Serial.Text = "Serial...";
            this.bt_Serial.UseVisualStyleBackColor = true;
            this.bt_Serial.Click += new System.EventHandler(this.bt_Serial_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(204, 59);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 15);
            this.label2.TabIndex = 3;
            this.label2.Text = "Port:";
            // 
            // lbl_Port
            // 
            this.lbl_Port.Location = new System.Drawing.Point(244, 59);
            this.lbl_Port.Name = "lbl_Port";
            this.lbl_Port.Size = new System.Drawing.Size(130, 15);
            this.lbl_Port.TabIndex = 4;
            this.lbl_Port.Text = "";
            // 
            // bt_Check
            // 
            this.bt_Check.Location = new System.Drawing.Point(204, 81);
            this.bt_Check.Name = "bt_Check";
            this.bt_Check.Size = new System.Drawing.Size(90, 25);
            this.bt_Check.TabIndex = 5;
            this.bt_Check.Text = "Check";
            this.bt_Check.UseVisualStyleBackColor = true;
            this.bt_Check.Click += new System.EventHandler(this.bt_Check_Click);
            // 
            // bt_Search
            // 
            this.bt_Search.Location = new System.Drawing.Point(12, 147);
            this.bt_Search.Name = "bt_Search";
            this.bt_Search.Size = new System.Drawing.Size(90, 25);
            this.bt_Search.TabIndex = 6;
            this.bt_Search.Text = "Search";
            this.bt_Search.UseVisualStyleBackColor = true;
            this.bt_Search.Click += new System.EventHandler(this.bt_Search_Click);
            // 
            // lb_Found
            // 
            this.lb_Found.Location = new System.Drawing.Point(12, 178);
            this.lb_Found.Name = "lb_Found";
            this.lb_Found.Size = new System.Drawing.Size(362, 82);
            this.lb_Found.TabIndex = 7;
            this.lb_Found.SelectedIndexChanged += new System.EventHandler(this.lb_Found_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(12, 271);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(90, 15);
            this.label3.TabIndex = 8;
            this.label3.Text = "IP address";
            // 
            // tb_IP
            // 
            this.tb_IP.Location = new System.Drawing.Point(108, 268);
            this.tb_IP.Name = "tb_IP";
            this.tb_IP.Size = new System.Drawing.Size(120, 20);
            this.tb_IP.TabIndex = 9;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(12, 297);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(90, 15);
            this.label4.TabIndex = 10;
            this.label4.Text = "Subnet mask";
            // 
            // tb_Mask
            // 
            this.tb_Mask.Location = new System.Drawing.Point(108, 294);
            this.tb_Mask.Name = "tb_Mask";
            this.tb_Mask.Size = new System.Drawing.Size(120, 20);
            this.tb_Mask.TabIndex = 11;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(12, 323);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(90, 15);
            this.label5.TabIndex = 12;
            this.label5.Text = "Gateway";
            // 
            // tb_Gate
            // 
            this.tb_Gate.Location = new System.Drawing.Point(108, 320);
            this.tb_Gate.Name = "tb_Gate";
            this.tb_Gate.Size = new System.Drawing.Size(120, 20);
            this.tb_Gate.TabIndex = 13;
            // 
            // cb_DHCP
            // 
            this.cb_DHCP.Location = new System.Drawing.Point(240, 270);
            this.cb_DHCP.Name = "cb_DHCP";
            this.cb_DHCP.Size = new System.Drawing.Size(80, 19);
            this.cb_DHCP.TabIndex = 14;
            this.cb_DHCP.Text = "DHCP";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(12, 349);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(90, 15);
            this.label6.TabIndex = 15;
            this.label6.Text = "User";
            // 
            // tb_User
            // 
            this.tb_User.Location = new System.Drawing.Point(108, 346);
            this.tb_User.Name = "tb_User";
            this.tb_User.Size = new System.Drawing.Size(120, 20);
            this.tb_User.TabIndex = 16;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(12, 375);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(90, 15);
            this.label7.TabIndex = 17;
            this.label7.Text = "Password";
            // 
            // tb_Password
            // 
            this.tb_Password.Location = new System.Drawing.Point(108, 372);
            this.tb_Password.Name = "tb_Password";
            this.tb_Password.Size = new System.Drawing.Size(120, 20);
            this.tb_Password.TabIndex = 18;
            this.tb_Password.UseSystemPasswordChar = true;
            // 
            // bt_SetIP
            // 
            this.bt_SetIP.Location = new System.Drawing.Point(240, 370);
            this.bt_SetIP.Name = "bt_SetIP";
            this.bt_SetIP.Size = new System.Drawing.Size(90, 25);
            this.bt_SetIP.TabIndex = 19;
            this.bt_SetIP.Text = "Set IP";
            this.bt_SetIP.UseVisualStyleBackColor = true;
            this.bt_SetIP.Click += new System.EventHandler(this.bt_SetIP_Click);
            // 
            // bt_Image
            // 
            this.bt_Image.Location = new System.Drawing.Point(390, 9);
            this.bt_Image.Name = "bt_Image";
            this.bt_Image.Size = new System.Drawing.Size(90, 25);
            this.bt_Image.TabIndex = 20;
            this.bt_Image.Text = "Image...";
            this.bt_Image.UseVisualStyleBackColor = true;
            this.bt_Image.Click += new System.EventHandler(this.bt_Image_Click);
            // 
            // cb_Gray
            // 
            this.cb_Gray.Location = new System.Drawing.Point(486, 12);
            this.cb_Gray.Name = "cb_Gray";
            this.cb_Gray.Size = new System.Drawing.Size(60, 19);
            this.cb_Gray.TabIndex = 21;
            this.cb_Gray.Text = "Gray";
            // 
            // bt_Save
            // 
            this.bt_Save.Location = new System.Drawing.Point(552, 9);
            this.bt_Save.Name = "bt_Save";
            this.bt_Save.Size = new System.Drawing.Size(90, 25);
            this.bt_Save.TabIndex = 22;
            this.bt_Save.Text = "Save...";
            this.bt_Save.UseVisualStyleBackColor = true;
            this.bt_Save.Click += new System.EventHandler(this.bt_Save_Click);
            // 
            // bt_Print
            // 
            this.bt_Print.Location = new System.Drawing.Point(648, 9);
            this.bt_Print.Name = "bt_Print";
            this.bt_Print.Size = new System.Drawing.Size(90, 25);
            this.bt_Print.TabIndex = 23;
            this.bt_Print.Text = "Print";
            this.bt_Print.UseVisualStyleBackColor = true;
            this.bt_Print.Click += new System.EventHandler(this.bt_Print_Click);
            // 
            // pb_Image
            // 
            this.pb_Image.Location = new System.Drawing.Point(390, 40);
            this.pb_Image.Name = "pb_Image";
            this.pb_Image.Size = new System.Drawing.Size(348, 355);
            this.pb_Image.TabIndex = 24;
            this.pb_Image.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pb_Image.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // 
            // set_None
            // 
            this.set_None.Location = new System.Drawing.Point(12, 405);
            this.set_None.Name = "set_None";
            this.set_None.Size = new System.Drawing.Size(362, 100);
            this.set_None.TabIndex = 25;
            // 
            // mainte_None
            // 
            this.mainte_None.Location = new System.Drawing.Point(390, 405);
            this.mainte_None.Name = "mainte_None";
            this.mainte_None.Size = new System.Drawing.Size(348, 100);
            this.mainte_None.TabIndex = 26;
            // 
            // lbl_Result
            // 
            this.lbl_Result.Location = new System.Drawing.Point(12, 514);
            this.lbl_Result.Name = "lbl_Result";
            this.lbl_Result.Size = new System.Drawing.Size(726, 15);
            this.lbl_Result.TabIndex = 27;
            this.lbl_Result.Text = "";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(750, 538);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lb_Printer);
            this.Controls.Add(this.bt_Serial);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lbl_Port);
            this.Controls.Add(this.bt_Check);
            this.Controls.Add(this.bt_Search);
            this.Controls.Add(this.lb_Found);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tb_IP);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.tb_Mask);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tb_Gate);
            this.Controls.Add(this.cb_DHCP);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.tb_User);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.tb_Password);
            this.Controls.Add(this.bt_SetIP);
            this.Controls.Add(this.bt_Image);
            this.Controls.Add(this.cb_Gray);
            this.Controls.Add(this.bt_Save);
            this.Controls.Add(this.bt_Print);
            this.Controls.Add(this.pb_Image);
            this.Controls.Add(this.set_None);
            this.Controls.Add(this.mainte_None);
            this.Controls.Add(this.lbl_Result);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "TORNETIA";
            this.Load += new System.EventHandler(this.MainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pb_Image)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox lb_Printer;
        private System.Windows.Forms.Button bt_Serial;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lbl_Port;
        private System.Windows.Forms.Button bt_Check;
        private System.Windows.Forms.Button bt_Search;
        private System.Windows.Forms.ListBox lb_Found;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tb_IP;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tb_Mask;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tb_Gate;
        private System.Windows.Forms.CheckBox cb_DHCP;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tb_User;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tb_Password;
        private System.Windows.Forms.Button bt_SetIP;
        private System.Windows.Forms.Button bt_Image;
        private System.Windows.Forms.CheckBox cb_Gray;
        private System.Windows.Forms.Button bt_Save;
        private System.Windows.Forms.Button bt_Print;
        private System.Windows.Forms.PictureBox pb_Image;
        private TORNETIA.Set_None set_None;
        private TORNETIA.Mainte_None mainte_None;
        private System.Windows.Forms.Label lbl_Result;
    }
}
