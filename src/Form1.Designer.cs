namespace VPN_Client
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.groupLogin = new System.Windows.Forms.GroupBox();
            this.linkForgotPW = new System.Windows.Forms.LinkLabel();
            this.pictureCross = new System.Windows.Forms.PictureBox();
            this.pictureLoginOK = new System.Windows.Forms.PictureBox();
            this.chkAutoConnect = new System.Windows.Forms.CheckBox();
            this.chkSave = new System.Windows.Forms.CheckBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupSettings = new System.Windows.Forms.GroupBox();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.cmbProtocol = new System.Windows.Forms.ComboBox();
            this.cmbServer = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnShowHide = new System.Windows.Forms.Button();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.menuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.timerResetRefresh = new System.Windows.Forms.Timer(this.components);
            this.tmrDelayConnect = new System.Windows.Forms.Timer(this.components);
            this.tmrTimeout = new System.Windows.Forms.Timer(this.components);
            this.rasDialer1 = new DotRas.RasDialer(this.components);
            this.rasPhoneBook1 = new DotRas.RasPhoneBook(this.components);
            this.rasConnectionWatcher1 = new DotRas.RasConnectionWatcher(this.components);
            this.tmrDelayLogin = new System.Windows.Forms.Timer(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupLogin.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureCross)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureLoginOK)).BeginInit();
            this.groupSettings.SuspendLayout();
            this.menuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rasConnectionWatcher1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // groupLogin
            // 
            this.groupLogin.Controls.Add(this.linkForgotPW);
            this.groupLogin.Controls.Add(this.pictureCross);
            this.groupLogin.Controls.Add(this.pictureLoginOK);
            this.groupLogin.Controls.Add(this.chkAutoConnect);
            this.groupLogin.Controls.Add(this.chkSave);
            this.groupLogin.Controls.Add(this.txtPassword);
            this.groupLogin.Controls.Add(this.txtUsername);
            this.groupLogin.Controls.Add(this.label2);
            this.groupLogin.Controls.Add(this.label1);
            this.groupLogin.Location = new System.Drawing.Point(12, 109);
            this.groupLogin.Name = "groupLogin";
            this.groupLogin.Size = new System.Drawing.Size(337, 108);
            this.groupLogin.TabIndex = 1;
            this.groupLogin.TabStop = false;
            this.groupLogin.Text = "Login";
            // 
            // linkForgotPW
            // 
            this.linkForgotPW.AutoSize = true;
            this.linkForgotPW.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.linkForgotPW.LinkColor = System.Drawing.Color.Blue;
            this.linkForgotPW.Location = new System.Drawing.Point(286, 55);
            this.linkForgotPW.Name = "linkForgotPW";
            this.linkForgotPW.Size = new System.Drawing.Size(43, 13);
            this.linkForgotPW.TabIndex = 7;
            this.linkForgotPW.TabStop = true;
            this.linkForgotPW.Text = "Forgot?";
            this.linkForgotPW.VisitedLinkColor = System.Drawing.Color.Blue;
            this.linkForgotPW.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkForgotPW_LinkClicked);
            // 
            // pictureCross
            // 
            this.pictureCross.Image = global::VPN_Client.Properties.Resources.cross;
            this.pictureCross.Location = new System.Drawing.Point(266, 54);
            this.pictureCross.Name = "pictureCross";
            this.pictureCross.Size = new System.Drawing.Size(18, 18);
            this.pictureCross.TabIndex = 7;
            this.pictureCross.TabStop = false;
            this.pictureCross.Visible = false;
            // 
            // pictureLoginOK
            // 
            this.pictureLoginOK.Image = global::VPN_Client.Properties.Resources.check;
            this.pictureLoginOK.Location = new System.Drawing.Point(266, 54);
            this.pictureLoginOK.Name = "pictureLoginOK";
            this.pictureLoginOK.Size = new System.Drawing.Size(18, 18);
            this.pictureLoginOK.TabIndex = 7;
            this.pictureLoginOK.TabStop = false;
            this.pictureLoginOK.Visible = false;
            // 
            // chkAutoConnect
            // 
            this.chkAutoConnect.AutoSize = true;
            this.chkAutoConnect.Enabled = false;
            this.chkAutoConnect.Location = new System.Drawing.Point(187, 78);
            this.chkAutoConnect.Name = "chkAutoConnect";
            this.chkAutoConnect.Size = new System.Drawing.Size(139, 17);
            this.chkAutoConnect.TabIndex = 5;
            this.chkAutoConnect.Text = "Autoconnect on Startup";
            this.chkAutoConnect.UseVisualStyleBackColor = true;
            // 
            // chkSave
            // 
            this.chkSave.AutoSize = true;
            this.chkSave.Location = new System.Drawing.Point(80, 78);
            this.chkSave.Name = "chkSave";
            this.chkSave.Size = new System.Drawing.Size(99, 17);
            this.chkSave.TabIndex = 4;
            this.chkSave.Text = "Save password";
            this.chkSave.UseVisualStyleBackColor = true;
            this.chkSave.CheckedChanged += new System.EventHandler(this.chkSave_CheckedChanged);
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(80, 52);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(181, 20);
            this.txtPassword.TabIndex = 3;
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtPassword.TextChanged += new System.EventHandler(this.txtPassword_TextChanged);
            this.txtPassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtPassword_KeyPress);
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(80, 25);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(246, 20);
            this.txtUsername.TabIndex = 2;
            this.txtUsername.TextChanged += new System.EventHandler(this.txtUsername_TextChanged);
            this.txtUsername.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtUsername_KeyPress);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Password:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 28);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Username:";
            // 
            // groupSettings
            // 
            this.groupSettings.Controls.Add(this.btnRefresh);
            this.groupSettings.Controls.Add(this.cmbProtocol);
            this.groupSettings.Controls.Add(this.cmbServer);
            this.groupSettings.Controls.Add(this.label3);
            this.groupSettings.Controls.Add(this.label4);
            this.groupSettings.Location = new System.Drawing.Point(12, 223);
            this.groupSettings.Name = "groupSettings";
            this.groupSettings.Size = new System.Drawing.Size(337, 82);
            this.groupSettings.TabIndex = 2;
            this.groupSettings.TabStop = false;
            this.groupSettings.Text = "Settings";
            this.groupSettings.Visible = false;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(254, 20);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(72, 23);
            this.btnRefresh.TabIndex = 6;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // cmbProtocol
            // 
            this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbProtocol.FormattingEnabled = true;
            this.cmbProtocol.Items.AddRange(new object[] {
            "OpenVPN 256-bit",
            "OpenVPN 256-bit (TCP)",
            "L2TP 128-bit",
            "PPTP 128-bit"});
            this.cmbProtocol.Location = new System.Drawing.Point(80, 49);
            this.cmbProtocol.Name = "cmbProtocol";
            this.cmbProtocol.Size = new System.Drawing.Size(246, 21);
            this.cmbProtocol.TabIndex = 5;
            // 
            // cmbServer
            // 
            this.cmbServer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbServer.FormattingEnabled = true;
            this.cmbServer.Items.AddRange(new object[] {
            "Closest to me"});
            this.cmbServer.Location = new System.Drawing.Point(80, 22);
            this.cmbServer.Name = "cmbServer";
            this.cmbServer.Size = new System.Drawing.Size(168, 21);
            this.cmbServer.TabIndex = 4;
            this.cmbServer.SelectedIndexChanged += new System.EventHandler(this.cmbServer_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 52);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(49, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Protocol:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 25);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(41, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "Server:";
            // 
            // btnConnect
            // 
            this.btnConnect.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnConnect.Enabled = false;
            this.btnConnect.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnConnect.Location = new System.Drawing.Point(21, 311);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(128, 23);
            this.btnConnect.TabIndex = 3;
            this.btnConnect.Text = "Connect";
            this.btnConnect.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnSave.Location = new System.Drawing.Point(155, 311);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(81, 23);
            this.btnSave.TabIndex = 4;
            this.btnSave.Text = "Save";
            this.btnSave.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.lblStatus.Location = new System.Drawing.Point(155, 12);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(187, 91);
            this.lblStatus.TabIndex = 5;
            this.lblStatus.Text = "Not Connected";
            // 
            // btnShowHide
            // 
            this.btnShowHide.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnShowHide.Location = new System.Drawing.Point(257, 311);
            this.btnShowHide.Name = "btnShowHide";
            this.btnShowHide.Size = new System.Drawing.Size(92, 23);
            this.btnShowHide.TabIndex = 6;
            this.btnShowHide.Text = "Show Settings";
            this.btnShowHide.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnShowHide.UseVisualStyleBackColor = true;
            this.btnShowHide.Click += new System.EventHandler(this.btnShowHide_Click);
            // 
            // notifyIcon
            // 
            this.notifyIcon.BalloonTipTitle = "NorreTo VPN Client";
            this.notifyIcon.ContextMenuStrip = this.menuStrip;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "NorreTo VPN Client";
            this.notifyIcon.Visible = true;
            this.notifyIcon.BalloonTipClicked += new System.EventHandler(this.notifyIcon_BalloonTipClicked);
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem1});
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(121, 54);
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            this.connectToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
            this.connectToolStripMenuItem.Text = "Connect";
            this.connectToolStripMenuItem.Click += new System.EventHandler(this.connectToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(117, 6);
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            this.exitToolStripMenuItem1.Size = new System.Drawing.Size(120, 22);
            this.exitToolStripMenuItem1.Text = "Exit";
            this.exitToolStripMenuItem1.Click += new System.EventHandler(this.exitToolStripMenuItem1_Click);
            // 
            // timerResetRefresh
            // 
            this.timerResetRefresh.Interval = 1500;
            this.timerResetRefresh.Tick += new System.EventHandler(this.timerResetRefresh_Tick);
            // 
            // tmrDelayConnect
            // 
            this.tmrDelayConnect.Interval = 1500;
            this.tmrDelayConnect.Tick += new System.EventHandler(this.tmrDelayConnect_Tick);
            // 
            // tmrTimeout
            // 
            this.tmrTimeout.Interval = 25000;
            this.tmrTimeout.Tick += new System.EventHandler(this.tmrTimeout_Tick);
            // 
            // rasDialer1
            // 
            this.rasDialer1.Credentials = null;
            this.rasDialer1.EapOptions = new DotRas.RasEapOptions(false, false, false);
            this.rasDialer1.Options = new DotRas.RasDialOptions(false, false, false, false, false, false, false, false, false, false, false);
            this.rasDialer1.StateChanged += new System.EventHandler<DotRas.StateChangedEventArgs>(this.rasDialer1_StateChanged);
            this.rasDialer1.DialCompleted += new System.EventHandler<DotRas.DialCompletedEventArgs>(this.rasDialer1_DialCompleted);
            // 
            // rasConnectionWatcher1
            // 
            this.rasConnectionWatcher1.Handle = null;
            this.rasConnectionWatcher1.Disconnected += new System.EventHandler<DotRas.RasConnectionEventArgs>(this.rasConnectionWatcher1_Disconnected);
            // 
            // tmrDelayLogin
            // 
            this.tmrDelayLogin.Interval = 500;
            this.tmrDelayLogin.Tick += new System.EventHandler(this.tmrDelayLogin_Tick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::VPN_Client.Properties.Resources.paypal;
            this.pictureBox1.Location = new System.Drawing.Point(21, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(128, 91);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(361, 343);
            this.Controls.Add(this.btnShowHide);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.groupSettings);
            this.Controls.Add(this.groupLogin);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnConnect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NorreTo VPN Client";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.groupLogin.ResumeLayout(false);
            this.groupLogin.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureCross)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureLoginOK)).EndInit();
            this.groupSettings.ResumeLayout(false);
            this.groupSettings.PerformLayout();
            this.menuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.rasConnectionWatcher1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox groupLogin;
        private System.Windows.Forms.CheckBox chkAutoConnect;
        private System.Windows.Forms.CheckBox chkSave;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupSettings;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnShowHide;
        private System.Windows.Forms.ComboBox cmbProtocol;
        private System.Windows.Forms.ComboBox cmbServer;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.LinkLabel linkForgotPW;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem1;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Timer timerResetRefresh;
        private System.Windows.Forms.Timer tmrDelayConnect;
        private System.Windows.Forms.Timer tmrTimeout;
        private DotRas.RasDialer rasDialer1;
        private DotRas.RasPhoneBook rasPhoneBook1;
        private DotRas.RasConnectionWatcher rasConnectionWatcher1;
        private System.Windows.Forms.PictureBox pictureLoginOK;
        private System.Windows.Forms.Timer tmrDelayLogin;
        private System.Windows.Forms.PictureBox pictureCross;
    }
}
