/*
 * Logs a user in, picks a server and connects a VPN, either through an OpenVPN child process
 * (protocol indices 0 and 1) or through Windows RAS via DotRas (index 2 L2TP, index 3 PPTP).
 * Settings live as strings in one registry key, read through readSetting, where "fail" marks a
 * missing value. Load restores settings and downloads the server list; each server is pinged
 * asynchronously, and every reply rebuilds the combo box sorted by ping. Credential edits start a
 * delayed server-side login check that enables Connect. Connecting goes through tmrDelayConnect,
 * and the outcome arrives through RAS or OpenVPN events that end in a connected branch or in
 * VPNDisconnected. The captions of btnConnect ("Connect"/"Disconnect") and btnSave
 * ("Save"/"Cancel") double as state that decides what the shared handlers do.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using OpenVPN;
using OpenVPN.States;
using System.IO;
using System.Net.NetworkInformation;
using System.Net;
using System.Threading;
using DotRas;
using Microsoft.Win32;
using System.Diagnostics;

namespace VPN_Client
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// When true, closing the window hides it without the tray balloon; loaded from the
        /// "hideballoon" setting or set by clicking that balloon.
        /// </summary>
        public bool hideBalloon = false;
        /// <summary>
        /// Set when VPNDisconnected shows a specific reason, so the next call without a reason
        /// (such as the OpenVPN Disconnected state that follows a forced teardown) shows no second,
        /// generic balloon; that call clears it again.
        /// </summary>
        public bool hidedisconnect = false;
        /// <summary>
        /// Only a real exit sets this (the Exit menu item, or a failed server-list download);
        /// otherwise FormClosing cancels the close and hides the form.
        /// </summary>
        public bool closingFromMenu;
        /// <summary>
        /// True when "Closest to me" (index 0) was chosen. tmrDelayConnect_Tick replaces that
        /// selection with a concrete server, so this flag tells btnSave_Click to store an empty
        /// server and tells VPNDisconnected to put index 0 back.
        /// </summary>
        public bool closesttome = true;
        /// <summary>
        /// Host of the server to reselect after the list is rebuilt; null makes RefreshServList
        /// select index 0.
        /// </summary>
        public string lastselected;
        /// <summary>
        /// Ping of lastselected, carried across a refresh so the reselected server keeps its sort
        /// position instead of dropping to the 999 placeholder until a new reply arrives.
        /// </summary>
        public long lastping = 0;
        /// <summary>
        /// Length of the last verified or connected password; together with lastusername it picks
        /// the short 100 ms login-check delay. Only the length is compared, not the text.
        /// </summary>
        public int passlength = 0;
        public string lastusername;
        /// <summary>
        /// Last OpenVPN connection state acted on; StateChanged ignores events that repeat it.
        /// </summary>
        public OpenVPN.States.VPNConnectionState state = OpenVPN.States.VPNConnectionState.Disconnected;
        /// <summary>
        /// Current OpenVPN session, replaced on each OpenVPN connect and null before the first one.
        /// </summary>
        public UserSpaceConnection openvpn;
        /// <summary>
        /// RAS connection handle returned by DialAsync, used to hang up and to watch for drops; set
        /// to null after a hang-up.
        /// </summary>
        public static RasHandle handle = null;
        /// <summary>
        /// Reset before each OpenVPN connect. The first credential request gets the text boxes; a
        /// second request in the same attempt is treated as a rejected login.
        /// </summary>
        public bool triedlogin = false;
        /// <summary>
        /// Base address that the paths /getvpn, /getconf, /checkpass and /forgot are appended to;
        /// the "site" setting overrides it in Form1_Load.
        /// </summary>
        public string site = "https://www.norreto";

        /// <summary>
        /// Servers from the last download. Each entry's index is its position in cmbServer,
        /// starting at 1 because position 0 is "Closest to me", and this is how every selection
        /// maps back to a server.
        /// </summary>
        List<server> serverlist = new List<server>();
        public Form1()
        {
            
            InitializeComponent();
        }


        /// <summary>
        /// Restores saved settings into the controls, downloads the server list, and starts an
        /// autoconnect when that option is saved.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // 284 is the collapsed height with the settings group hidden; btnShowHide_Click
            // switches between 284 and 375.
            this.Height = 284;

            string sv = readSetting("server");
            // The site override has to be applied before btnRefresh_Click below, because the list
            // is downloaded from site.
            if (readSetting("site") != "fail") { site = readSetting("site"); }

            String password = "";
            if (readSetting("username") != "fail" && readSetting("username") != "")
            {
                txtUsername.Text = readSetting("username");
                lastusername = txtUsername.Text;
            }
            else
            {
                txtUsername.Focus();
            }
            if (readSetting("passlength") != "fail")
            {
                // Stored as a decimal string by btnSave_Click; it feeds the fast re-check path in
                // the TextChanged handlers.
                passlength = Convert.ToInt32(readSetting("passlength"));
            }
            if (readSetting("password") != "fail" && readSetting("password") != "")
            {
                password = readSetting("password");
            }

            if (txtUsername.Text != "")
            {
                txtPassword.Focus();
            }
            // The protocol is stored as the combo index: 0 and 1 are OpenVPN, 2 and 3 are RAS.
            if (readSetting("protocol") != "fail")
            {
                cmbProtocol.SelectedIndex = Convert.ToInt32(readSetting("protocol"));
            }
            else
            {
                cmbProtocol.SelectedIndex = 0;
            }
            if (readSetting("save") == "1")
            {
                chkSave.Checked = true;
            }
            if (readSetting("hideballoon") == "1")
            {
                hideBalloon = true;
            }
            // password stays "" when nothing is stored. Any decryption exception leaves the box
            // empty.
            if (password != "fail")
            {
                try
                {
                    SimpleAES aes = new SimpleAES();
                    // Assigning Text fires txtPassword_TextChanged. With a saved username this
                    // starts tmrDelayLogin, and because passlength and lastusername were restored
                    // above, a matching saved password is checked after 100 ms.
                    txtPassword.Text = aes.DecryptString(password);
                }
                catch
                {
                    txtPassword.Text = "";
                }
            }
            // A saved host becomes lastselected, so the refresh below reselects it once the list
            // is rebuilt.
            if (sv != "fail" && sv != "")
            {
                lastselected = sv;
                closesttome = false;
            }
            else
            {
                cmbServer.SelectedIndex = 0;
                closesttome = true;
            }
            // Downloads and pings the server list; if the download fails, the application exits.
            btnRefresh_Click(sender, e);
            // Autoconnect starts hidden: ShowInTaskbar is cleared and the window minimized
            // (Form1_Resize then hides it), and the connect itself still waits for
            // tmrDelayConnect.
            if (readSetting("autoconnect") == "1")
            {
                chkAutoConnect.Checked = true;
                ShowInTaskbar = false;
                WindowState = FormWindowState.Minimized;
                btnConnect_Click(sender, e);
            }
        }

        /// <summary>
        /// The button caption is the toggle state: "Show Settings" reveals the group and grows the
        /// form to 375, and the other caption reverses this.
        /// </summary>
        private void btnShowHide_Click(object sender, EventArgs e)
        {

            if (btnShowHide.Text == "Show Settings")
            {
                groupSettings.Visible = true;
                this.Height = 375;
                btnShowHide.Text = "Hide Settings";
            }
            else
            {
                groupSettings.Visible = false;
                this.Height = 284;
                btnShowHide.Text = "Show Settings";
            }
        }

        /// <summary>
        /// Opens the password-reset page with the shell's default handler.
        /// </summary>
        private void linkForgotPW_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(site + "/forgot");
        }

        /// <summary>
        /// Unless closingFromMenu is set, closing only minimizes the window to the tray. On a real
        /// exit it saves settings through btnSave_Click and then tears down any live connection for
        /// the selected protocol.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!closingFromMenu)
            {
                // Cancel the Closing event
                e.Cancel = true;
                WindowState = FormWindowState.Minimized;
                if (!hideBalloon)
                { // Show system tray icon balloon popup

                    notifyIcon.BalloonTipText = "The VPN Client has been hidden, if you want to exit please right click the icon and choose Exit.\n\nClick here to always hide this tooltip.";
                    notifyIcon.ShowBalloonTip(500);
                }
            }
            else
            {
                // If btnSave still reads "Cancel" (a connect in progress), this call cancels the
                // attempt instead of saving.
                btnSave_Click(sender, e);
                if (cmbProtocol.SelectedIndex != 0 && cmbProtocol.SelectedIndex != 1)
                {

                    if (btnConnect.Text == "Disconnect")
                    {
                        btnConnect.Text = "Disconnecting...";
                        btnConnect.Enabled = false;
                        this.connectToolStripMenuItem.Text = "Disconnecting...";
                        this.connectToolStripMenuItem.Enabled = false;
                        // handle comes from the DialAsync call in tmrDelayConnect_Tick; after
                        // hanging up, the phonebook entry created there is removed, and any
                        // failure to remove it is ignored.
                        RasConnection conn = RasConnection.GetActiveConnectionByHandle(handle);
                        conn.HangUp();
                        handle = null;

                        rasPhoneBook1.Open();
                        try
                        {
                            rasPhoneBook1.Entries.Remove("NORRETO VPN");
                        }
                        catch
                        { }
                        rasPhoneBook1.Dispose();
                    }
                }
                else if (cmbProtocol.SelectedIndex == 0 || cmbProtocol.SelectedIndex == 1)
                {
                    // OpenVPN path: errors from Disconnect are swallowed so that exit continues.
                    if (btnConnect.Text == "Disconnect")
                    {
                        try
                        {
                            openvpn.Disconnect();
                        }
                        catch
                        { }
                        btnConnect.Text = "Disconnecting...";
                        btnConnect.Enabled = false;
                        this.connectToolStripMenuItem.Text = "Disconnecting...";
                        this.connectToolStripMenuItem.Enabled = false;

                    }
                }
            }

        }

        /// <summary>
        /// Stops the connect timeout and asks the OpenVPN session to disconnect, ignoring any
        /// exception. The UI reset follows through the Disconnected state in StateChanged.
        /// </summary>
        void DisconnectOVPN()
        {
            tmrTimeout.Enabled = false;
            try
            {
                openvpn.Disconnect();
            }
            catch
            { }
        }

        /// <summary>
        /// Single place that returns the UI to idle. A non-empty reason is shown and sets
        /// hidedisconnect. An empty reason shows the generic balloon unless hidedisconnect is set,
        /// then clears it. Example: tmrTimeout_Tick calls this with its message, then
        /// DisconnectOVPN; the later Disconnected state calls this with no reason and stays silent.
        /// </summary>
        void VPNDisconnected(string why = "")
        {
            tmrTimeout.Enabled = false;
            if (why != "")
            {
                hidedisconnect = true;
                notifyIcon.BalloonTipText = why;
                notifyIcon.ShowBalloonTip(500);
            }
            else
            {
                if (!hidedisconnect)
                {
                    notifyIcon.BalloonTipText = "Disconnected from server.";
                    notifyIcon.ShowBalloonTip(500);
                }

                hidedisconnect = false;
            }
            lblStatus.Text = "Not Connected";
            // The connect replaced the "Closest to me" selection with the concrete server it
            // picked, so index 0 is restored here.
            if (closesttome) { cmbServer.SelectedIndex = 0; }
            txtUsername.Enabled = true;
            txtPassword.Enabled = true;
            btnConnect.Text = "Connect";
            lblStatus.Text = "Not Connected";
            this.connectToolStripMenuItem.Text = "Connect";
            this.connectToolStripMenuItem.Enabled = true;
            btnSave.Text = "Save";
            btnSave.Enabled = true;
            btnConnect.Enabled = true;
            chkAutoConnect.Enabled = true;
            chkSave.Enabled = true;
            cmbServer.Enabled = true;
            cmbProtocol.Enabled = true;
        }
        /// <summary>
        /// Brings the window back from the tray.
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
            TopLevel = true;

        }

        /// <summary>
        /// A minimized window is hidden completely, leaving only the tray icon; double-clicking
        /// that icon restores it.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {

                ShowInTaskbar = false;
                Hide();
            }
            else
            {
                ShowInTaskbar = true;
            }
        }

        /// <summary>
        /// The flag must be set before Close so FormClosing performs the real shutdown instead of
        /// hiding the form.
        /// </summary>
        private void exitToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            closingFromMenu = true;
            this.Close();
        }


        /// <summary>
        /// Returns the named value as a string, or "fail" when the value is absent (the GetValue
        /// default). It also returns "fail" when the key is absent, because GetValue then returns
        /// null and ToString throws, and on any other exception. A stored literal "fail" cannot be
        /// told apart from a missing value.
        /// </summary>
        public string readSetting(string setting)
        {
            try
            {
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\NORRETO", setting, "fail").ToString();
            }
            catch
            {
                return "fail";
            }
        }
        /// <summary>
        /// SetValue creates the key if needed and stores a string value; exceptions are not caught
        /// here.
        /// </summary>
        public void writeSetting(string setting, string value)
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\NORRETO", setting, value);
        }

        /// <summary>
        /// The caption chooses the action. "Save" persists username, protocol, password length,
        /// server and, when chkSave is checked, the encrypted password and autoconnect choice.
        /// "Cancel" (set while connecting) aborts the attempt. Also called on exit and after a
        /// successful connect, with the caption reset to "Save" first.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (btnSave.Text == "Save")
            {
                writeSetting("username", txtUsername.Text);
                writeSetting("protocol", cmbProtocol.SelectedIndex.ToString());
                writeSetting("passlength", txtPassword.TextLength.ToString());
                string serverhost = "";
                // Maps the combo selection back to its server host through the stored index.
                serverlist.ForEach(delegate(server p)
                {
                    if (cmbServer.SelectedIndex == p.index)
                    {
                        serverhost = p.host;
                    }
                });
                // "Closest to me" is saved as an empty server, so the next Form1_Load selects
                // index 0.
                if (closesttome || cmbServer.SelectedIndex == 0)
                {
                    writeSetting("server", "");
                }
                else
                {
                    writeSetting("server", serverhost);
                }
                if (chkSave.Checked)
                {
                    SimpleAES aes = new SimpleAES();

                    if (txtPassword.Text.Length != 0)
                    { writeSetting("password", aes.EncryptToString(txtPassword.Text)); }
                    else { writeSetting("password", ""); }
                    writeSetting("save", "1");

                    // The Run entry holds the executable path, so the program starts at logon and
                    // Form1_Load's autoconnect branch connects. DeleteValue with false does not
                    // throw when the entry is absent.
                    if (chkAutoConnect.Checked)
                    {
                        RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                        registryKey.SetValue("NorreTo VPN Client", Application.ExecutablePath);
                        writeSetting("autoconnect", "1");
                    }
                    else
                    {
                        RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                        registryKey.DeleteValue("NorreTo VPN Client", false);
                        writeSetting("autoconnect", "0");
                    }
                }
                else
                {
                    // Without a saved password, autoconnect is turned off as well, since
                    // autoconnect needs stored credentials.
                    writeSetting("password", "");
                    writeSetting("save", "0");
                    writeSetting("autoconnect", "0");
                }
            }
            else
            {
                // RAS path: cancelling the pending dial makes DialCompleted report, which resets
                // the UI. If the cancel throws, the method just returns.
                if (cmbProtocol.SelectedIndex != 0 && cmbProtocol.SelectedIndex != 1)
                {
                    tmrTimeout.Enabled = false;
                    try
                    {
                        rasDialer1.DialAsyncCancel();
                    }
                    catch
                    {
                        return;
                    }

                }
                else
                {
                    tmrTimeout.Enabled = false;
                    DisconnectOVPN();
                }
            }
        }

        /// <summary>
        /// Autoconnect is only allowed together with a saved password; unchecking save also clears
        /// autoconnect.
        /// </summary>
        private void chkSave_CheckedChanged(object sender, EventArgs e)
        {
            if (chkSave.Checked) { chkAutoConnect.Enabled = true; }
            else
            {
                chkAutoConnect.Enabled = false;
                chkAutoConnect.Checked = false;
            }

        }

        /// <summary>
        /// The balloon is identified by its text; only the hide notice from FormClosing stores the
        /// "never show again" setting.
        /// </summary>
        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            if (notifyIcon.BalloonTipText == "The VPN Client has been hidden, if you want to exit please right click the icon and choose Exit.\n\nClick here to always hide this tooltip.")
            {
                writeSetting("hideballoon", "1");
                hideBalloon = true;
            }
        }

        /// <summary>
        /// With "Disconnect" showing, it tears down the live connection. The UI reset comes later,
        /// from rasConnectionWatcher1_Disconnected or from the OpenVPN Disconnected state.
        /// Otherwise it locks all inputs and starts a connect.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            if (btnConnect.Text == "Disconnect")
            {
                if (cmbProtocol.SelectedIndex != 0 && cmbProtocol.SelectedIndex != 1)
                {
                    btnConnect.Text = "Disconnecting...";
                    btnConnect.Enabled = false;
                    this.connectToolStripMenuItem.Text = "Disconnecting...";
                    this.connectToolStripMenuItem.Enabled = false;
                    // Hang-up errors are ignored; handle is cleared either way.
                    RasConnection conn = RasConnection.GetActiveConnectionByHandle(handle);
                    try
                    {
                        conn.HangUp();
                    }
                    catch { }
                    handle = null;

                }
                else
                {
                    openvpn.Disconnect();
                }
            }
            else
            {
                btnConnect.Enabled = false;
                btnConnect.Text = "Connecting...";
                lblStatus.Text = "Connecting to server...";
                this.connectToolStripMenuItem.Text = "Connecting...";
                this.connectToolStripMenuItem.Enabled = false;
                // "Cancel" stays disabled until tmrDelayConnect_Tick enables it, once a server has
                // been picked.
                btnSave.Text = "Cancel";
                btnSave.Enabled = false;
                txtUsername.Enabled = false;
                txtPassword.Enabled = false;
                cmbServer.Enabled = false;
                cmbProtocol.Enabled = false;
                chkAutoConnect.Enabled = false;
                chkSave.Enabled = false;
                // Re-pings the servers; the 1500 ms tmrDelayConnect delay gives replies time to
                // arrive and reorder the list before the closest server is chosen.
                btnRefresh_Click(sender, e);
                tmrDelayConnect.Enabled = true;
            }
        }
        /// <summary>
        /// Handles each asynchronous ping reply and rebuilds the combo, so each reply triggers one
        /// rebuild.
        /// </summary>
        private void Ping_Complete(object sender, PingCompletedEventArgs e)
        {
            // A failed ping (null reply) or a 0 ms round trip leaves the server's existing ping
            // (999 or the carried value).
            if (e.Reply != null && e.Reply.RoundtripTime != 0)
            {
                serverlist.ForEach(delegate(server p)
                {
                    // Replies are matched to servers by comparing the replying address text with
                    // the stored ip.
                    if (p.ip == e.Reply.Address.ToString())
                    {
                        p.ping = e.Reply.RoundtripTime;
                    }
                });
            }
            RefreshServList();
        }

        /// <summary>
        /// Remembers the current selection's host and ping, then replaces the list from site +
        /// "/getvpn" and pings every server.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (cmbServer.SelectedIndex != 0)
            {
                serverlist.ForEach(delegate(server p)
                {
                    if (p.index == cmbServer.SelectedIndex)
                    {
                        lastselected = p.host;
                        lastping = p.ping;
                    }
                });
            }
            else
            {
                lastselected = null;
            }
            serverlist.Clear();
            // Re-enabled after 1500 ms by timerResetRefresh_Tick, which limits how often refreshes
            // can run.
            btnRefresh.Enabled = false;

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // Synchronous download on the UI thread.
                xmlDoc.Load(site + "/getvpn");
            }
            catch
            {
                MessageBox.Show("Could not download the server list, you must be connected to the internet in order to use this program.");
                // closingFromMenu is set so that FormClosing lets the exit proceed instead of
                // hiding the window.
                closingFromMenu = true;
                Application.Exit();
            }

            XmlNodeList nodes = xmlDoc.SelectNodes("//server");

            foreach (XmlNode node in nodes)
            {
                server toAdd = new server();
                // Each server element's first four child nodes are read by position: name, host,
                // ip, then availability, which counts as available only when it is exactly "true".
                toAdd.name = node.ChildNodes[0].InnerText;
                toAdd.host = node.ChildNodes[1].InnerText;
                toAdd.ip = node.ChildNodes[2].InnerText;
                if (node.ChildNodes[3].InnerText == "true")
                {
                    toAdd.available = true;
                }
                else
                {
                    toAdd.available = false;
                }
                if (lastping != 0 && lastselected == toAdd.host)
                {
                    toAdd.ping = lastping;
                }
                else
                {
                    // The 999 placeholder sorts unmeasured servers after measured ones; for
                    // example, pings 40 and 999 put the 40 ms server first.
                    toAdd.ping = 999;
                }
                serverlist.Add(toAdd);
                // One Ping per server, with TTL 50, don't-fragment, a 5000 ms timeout and a fixed
                // ASCII payload. The AutoResetEvent is passed only as the user token and is never
                // waited on.
                Ping pingSender = new Ping();
                pingSender.PingCompleted += new PingCompletedEventHandler(Ping_Complete);
                AutoResetEvent waiter = new AutoResetEvent(false);
                byte[] buffer = Encoding.ASCII.GetBytes("................................");
                PingOptions options = new PingOptions(50, true);
                pingSender.SendAsync(node.ChildNodes[2].InnerText, 5000, buffer, options, waiter);
            }
            // Shows the list at once with placeholder pings; Ping_Complete rebuilds it as replies
            // arrive.
            RefreshServList();
            timerResetRefresh.Enabled = true;
        }
        /// <summary>
        /// One-shot: it stops itself and re-enables Refresh.
        /// </summary>
        private void timerResetRefresh_Tick(object sender, EventArgs e)
        {
            timerResetRefresh.Enabled = false;
            btnRefresh.Enabled = true;
        }
        /// <summary>
        /// Rebuilds the combo: "Closest to me" first, then servers ascending by ping, with each
        /// server's index rewritten to its new position. Example: pings 80 and 35 give 35 at index
        /// 1 and 80 at index 2. Setting SelectedIndex fires cmbServer_SelectedIndexChanged, which
        /// re-evaluates the Connect button.
        /// </summary>
        public void RefreshServList()
        {
            cmbServer.Items.Clear();
            cmbServer.Items.Add("Closest to me");
            serverlist.Sort((p1, p2) => p1.ping.CompareTo(p2.ping));
            serverlist.ForEach(delegate(server p)
            {
                int index;
                if (!p.available)
                {
                    index = cmbServer.Items.Add(p.name + " (" + p.ping + " ms) (full)");
                    p.index = index;
                }
                else
                {
                    index = cmbServer.Items.Add(p.name + " (" + p.ping + " ms)");
                    p.index = index;
                }
                // Reselects the remembered server by host, because its position may have changed
                // after sorting.
                if (p.host == lastselected)
                {
                    cmbServer.SelectedIndex = index;
                }
            });
            if (lastselected == null) { cmbServer.SelectedIndex = 0; }
        }




        /// <summary>
        /// Handles the result of a RAS dial, checked in order: timeout, error, connected, and
        /// otherwise (for example a cancel) a silent reset.
        /// </summary>
        private void rasDialer1_DialCompleted(object sender, DialCompletedEventArgs e)
        {
            if (e.TimedOut)
            {
                VPNDisconnected("The connection to the server timed out.");
            }
            else if (e.Error != null)
            {
                // On an error the window is brought back so the user sees the message; the
                // credential case is recognised by searching the error text.
                WindowState = System.Windows.Forms.FormWindowState.Normal;
                ShowInTaskbar = true;
                if (e.Error.ToString().IndexOf("user name and password combination you provided is not recognized") != -1)
                {
                    VPNDisconnected("The username and password combination you provided is incorrect, or you are already connected elsewhere.");
                }
                else
                {
                    VPNDisconnected("");
                }
            }
            else if (e.Connected)
            {
                // Records the credentials that worked, so later edits matching them get the 100 ms
                // re-check.
                passlength = txtPassword.TextLength;
                lastusername = txtUsername.Text;
                RasConnection conn = RasConnection.GetActiveConnectionByHandle(handle);
                // The IP projection supplies both the client and the server addresses shown in the
                // status label.
                RasIPInfo ip = (RasIPInfo)conn.GetProjectionInfo(RasProjectionType.IP);
                lblStatus.Text = "Connected\n\nServer: " + cmbServer.Text + "\nProtocol: " + cmbProtocol.Text + "\nIP: " + ip.IPAddress + "\nServer IP: " + ip.ServerIPAddress;
                WindowState = FormWindowState.Minimized;
                ShowInTaskbar = false;
                notifyIcon.BalloonTipText = "Connected to " + cmbServer.Text + " via " + cmbProtocol.Text;
                notifyIcon.ShowBalloonTip(500);
                tmrTimeout.Enabled = false;
                btnConnect.Text = "Disconnect";
                tmrTimeout.Enabled = false;
                btnSave.Enabled = false;
                this.connectToolStripMenuItem.Text = "Disconnect";
                this.connectToolStripMenuItem.Enabled = true;
                btnSave.Text = "Save";
                // With the caption reset to "Save", this persists settings, including the concrete
                // server the connect chose.
                btnSave_Click(sender, e);
                btnConnect.Enabled = true;
                // Watching the handle means any later drop, including a user hang-up, reaches
                // rasConnectionWatcher1_Disconnected, which resets the UI.
                rasConnectionWatcher1.Handle = handle;
                rasConnectionWatcher1.EnableRaisingEvents = true;
                
                
                
            }
            else if (!e.Connected)
            {
                VPNDisconnected("");
            }
        }

        private void rasDialer1_StateChanged(object sender, DotRas.StateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Resets the UI once per drop, then stops watching until the next successful dial re-arms
        /// the watcher.
        /// </summary>
        private void rasConnectionWatcher1_Disconnected(object sender, RasConnectionEventArgs e)
        {
            VPNDisconnected("");
            rasConnectionWatcher1.EnableRaisingEvents = false;                        
        }

        /// <summary>
        /// Any edit hides both status icons and disables Connect. When both boxes are filled, the
        /// timer is restarted (disable, then enable), so one check runs only after typing pauses
        /// for 750 ms, or 100 ms when the username and password length match the last verified
        /// pair.
        /// </summary>
        private void txtPassword_TextChanged(object sender, EventArgs e)
        {
            pictureCross.Visible = false;
            btnConnect.Enabled = false;
            pictureLoginOK.Visible = false;
            if (txtUsername.TextLength != 0 && txtPassword.TextLength != 0)
            {
                if (txtPassword.TextLength == passlength && txtUsername.Text == lastusername)
                {
                    tmrDelayLogin.Interval = 100;
                }
                else
                {
                    tmrDelayLogin.Interval = 750;
                }
                tmrDelayLogin.Enabled = false;
                tmrDelayLogin.Enabled = true;
            }
        }
        /// <summary>
        /// Same logic as txtPassword_TextChanged, for edits to the username.
        /// </summary>
        private void txtUsername_TextChanged(object sender, EventArgs e)
        {
            pictureCross.Visible = false;
            btnConnect.Enabled = false;
            pictureLoginOK.Visible = false;
            if (txtUsername.TextLength != 0 && txtPassword.TextLength != 0)
            {
                if (txtPassword.TextLength == passlength && txtUsername.Text == lastusername)
                {
                    tmrDelayLogin.Interval = 100;
                }
                else
                {
                    tmrDelayLogin.Interval = 750;
                }
                tmrDelayLogin.Enabled = false;
                tmrDelayLogin.Enabled = true;
            }
        }

        /// <summary>
        /// Enter starts a connect only while Connect is enabled and idle; Handled suppresses the
        /// default key handling.
        /// </summary>
        private void txtUsername_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                if (btnConnect.Enabled && btnConnect.Text == "Connect")
                {
                    e.Handled = true;
                    btnConnect_Click(sender, e);
                }
            }
        }

        private void txtPassword_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                if (btnConnect.Enabled && btnConnect.Text == "Connect")
                {
                    e.Handled = true;
                    btnConnect_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Passed to UserSpaceConnection as its log handler; log lines are discarded.
        /// </summary>
        private void addLog(object sender, LogEventArgs e)
        {
        }

        /// <summary>
        /// Raised by the OpenVPN library, so UI work is marshalled with BeginInvoke. The state
        /// field ensures each new state is handled once; Connected, AuthFailed and Disconnected are
        /// acted on.
        /// </summary>
        public void StateChanged(object sender, OpenVPN.States.StateChangedEventArgs e)
        {
            if (e.NewState.ConnectionState != state)
            {
                state = e.NewState.ConnectionState; //So the function isnt being fired multiple times at the same time
                if (e.NewState.ConnectionState == VPNConnectionState.Connected)
                {
                    MethodInvoker m = delegate
                    {
                        OVPNConnected(sender, e);
                    }; //Stupid non-Java-like threading...
                    this.BeginInvoke(m);
                }
                else if (e.NewState.ConnectionState == VPNConnectionState.AuthFailed)
                {
                    MethodInvoker m = delegate
                    {
                        VPNDisconnected("There was an error connecting to the server.  The server may be full or unavailable - please try a different server.");
                        tmrTimeout.Enabled = false;
                    }; //Stupid non-Java-like threading...
                    this.BeginInvoke(m);
                }
                else if (e.NewState.ConnectionState == VPNConnectionState.Disconnected)
                {
                    // The Disconnected state may arrive on the UI thread itself, so it is handled
                    // directly when no invoke is needed.
                    if (this.InvokeRequired)
                    {
                        MethodInvoker m = delegate
                        {
                            VPNDisconnected();
                            tmrTimeout.Enabled = false;
                        }; //Stupid non-Java-like threading...
                        this.BeginInvoke(m);
                    }
                    else
                    {
                        tmrTimeout.Enabled = false;
                        VPNDisconnected();
                    }
                }
            }
        }
        /// <summary>
        /// OpenVPN counterpart of the connected branch of rasDialer1_DialCompleted: it records the
        /// credentials, shows the addresses, minimizes to the tray and saves settings.
        /// </summary>
        public void OVPNConnected(object sender, OpenVPN.States.StateChangedEventArgs e)
        {

            passlength = txtPassword.TextLength;
            lastusername = txtUsername.Text;
            lblStatus.Text = "Connected\n\nServer: " + cmbServer.Text + "\nProtocol: " + cmbProtocol.Text + "\nIP: " + openvpn.IP + "\nServer IP: " + openvpn.Host;
            WindowState = System.Windows.Forms.FormWindowState.Minimized;
            ShowInTaskbar = false;
            notifyIcon.BalloonTipText = "Connected to " + cmbServer.Text + " via " + cmbProtocol.Text;
            notifyIcon.ShowBalloonTip(500);
            btnConnect.Text = "Disconnect";
            tmrTimeout.Enabled = false;
            this.connectToolStripMenuItem.Text = "Disconnect";
            this.connectToolStripMenuItem.Enabled = true;
            btnSave.Enabled = false;
            btnSave.Text = "Save";
            btnSave_Click(sender, e);
            btnConnect.Enabled = true;
            
        }
        /// <summary>
        /// The first request in an attempt receives the typed credentials. A second request means
        /// they were rejected: the error message is queued before the disconnect, so it sets
        /// hidedisconnect and the later Disconnected state stays silent. Null credentials are
        /// returned.
        /// </summary>
        private void needLoginAndPassword(object sender, NeedLoginAndPasswordEventArgs e)
        {
            if (!triedlogin)
            {
                triedlogin = true;
                e.UserName = txtUsername.Text;
                e.Password = txtPassword.Text;
            }
            else
            {
                MethodInvoker m = delegate
                {
                    OVPNPWError();
                }; //Stupid non-Java-like threading...
                this.BeginInvoke(m);

                MethodInvoker f = delegate
                {
                    DisconnectOVPN();
                }; //Stupid non-Java-like threading...
                this.BeginInvoke(f);

                e.UserName = null;
                e.Password = null;
            }
        }
        private void OVPNPWError()
        {
            VPNDisconnected("The username and password combination you provided is incorrect, or you are already connected elsewhere.");
        }
        /// <summary>
        /// One-shot connect step. It resolves "Closest to me" to a concrete server, checks
        /// availability, then starts OpenVPN or a RAS dial for the selected protocol and arms the
        /// 25-second timeout.
        /// </summary>
        private void tmrDelayConnect_Tick(object sender, EventArgs e)
        {
            tmrDelayConnect.Enabled = false;
            btnSave.Enabled = true;
            String ipconnect = "";
            int index = 0;
            if (cmbServer.SelectedIndex == 0)
            { //if "Closest to me" was selected
                closesttome = true;
                int i = 1;
                bool avail = false;
                // Walks from index 1 (the fastest server) until it finds an available one,
                // selecting each so that cmbServer.Text later names the real server. Example:
                // index 1 full and index 2 available gives index 2. Reaching Items.Count means
                // every server is full.
                while (!avail)
                { //Loops through all servers until one isnt full
                    if (i == cmbServer.Items.Count)
                    {
                        VPNDisconnected("All servers are full, please try again later.");
                        return;
                    }
                    cmbServer.SelectedIndex = i;
                    index = i;
                    serverlist.ForEach(delegate(server p)
                    {
                        if (p.index == i)
                        {
                            if (p.available)
                            {
                                avail = true;
                            }
                        }
                    });
                    i++;
                }
                serverlist.ForEach(delegate(server p)
                {
                    if (p.index == index)
                    {
                        ipconnect = p.ip;
                    }
                });
            }
            else
            { //some server chosen not firstly
                closesttome = false;
                serverlist.ForEach(delegate(server p)
                {
                    if (p.index == cmbServer.SelectedIndex)
                    {
                        ipconnect = p.ip;
                    }
                });
            }
            // Availability is checked again by ip, which also covers a full server chosen by hand.
            bool available = false;
            serverlist.ForEach(delegate(server p)
            {
                if (p.ip == ipconnect)
                {
                    if (p.available)
                    {
                        available = true;
                    }
                }
            });
            if (!available)
            {
                VPNDisconnected("The server you selected is full, please try another server.");
                return;
            }
            bool downloadfailed = false;
            switch (cmbProtocol.SelectedIndex)
            {
                // Downloads the UDP configuration for the chosen host to a fixed file under the
                // application folder; on failure the UI is reset and the connect stops.
                case 0: //OpenVPN 256 bit UDP
                    WebClient wc = new WebClient();
                    triedlogin = false;	
                    serverlist.ForEach(delegate(server p)
                    {
                            if (p.index == cmbServer.SelectedIndex)
                            {
                                try
                                {
                                    wc.DownloadFile(site + "/getconf?proto=udp&host=" + Uri.EscapeDataString(p.host), Application.StartupPath + @"\openvpn\conf\server.ovpn");
                                }
                                catch
                                {
                                    VPNDisconnected("Could not download server configuration, please try again later");
                                    downloadfailed = true;
                                }
                            }
                        });
                    if (downloadfailed)
                        return;
                    // Kills every process named openvpn, so only the session started below is
                    // running.
                    foreach (Process proc in Process.GetProcesses())
                    {
                        if (proc.ProcessName == "openvpn")
                            proc.Kill();
                    }
                    try
                    {
                        openvpn = new UserSpaceConnection(Application.StartupPath + @"\openvpn\openvpn.exe", Application.StartupPath + @"\openvpn\conf\server.ovpn", Application.StartupPath + @"\openvpn.log", new EventHandler<LogEventArgs>(addLog), 15, false);
                    }
                    catch
                    {
                        MessageBox.Show("Could not start OpenVPN - please make sure it is not already running.");
                        VPNDisconnected("");
                        return;
                    }
                    // The state and credential handlers are attached to the new session;
                    // StateChanged and needLoginAndPassword drive the rest of the attempt.
                    openvpn.Connect();
                    openvpn.State.StateChanged += new EventHandler<OpenVPN.States.StateChangedEventArgs>(StateChanged);
                    openvpn.NeedLoginAndPassword += new EventHandler<NeedLoginAndPasswordEventArgs>(needLoginAndPassword);
                    break;
                // Identical to case 0 except that it requests the TCP configuration.
                case 1: // OpenVPN 256 bit TCP
                    WebClient wcc = new WebClient();
                    triedlogin = false;
                    serverlist.ForEach(delegate(server p)
                    {
                        if (p.index == cmbServer.SelectedIndex)
                        {
                            try
                            {
                                wcc.DownloadFile(site + "/getconf?proto=tcp&host=" + Uri.EscapeDataString(p.host), Application.StartupPath + @"\openvpn\conf\server.ovpn");
                            }
                            catch
                            {
                                VPNDisconnected("Could not download server configuration, please try again later");
                                downloadfailed = true;
                            }
                        }
                    });
                    if (downloadfailed)
                        return;
                    foreach (Process proc in Process.GetProcesses())
                    {
                        if (proc.ProcessName == "openvpn")
                            proc.Kill();
                    }
                    try
                    {
                        openvpn = new UserSpaceConnection(Application.StartupPath + @"\openvpn\openvpn.exe", Application.StartupPath + @"\openvpn\conf\server.ovpn", Application.StartupPath + @"\openvpn.log", new EventHandler<LogEventArgs>(addLog), 15, false);
                    }
                    catch
                    {
                        MessageBox.Show("Could not start OpenVPN - please make sure it is not already running.");
                        VPNDisconnected("");
                        return;
                    }
                    openvpn.Connect();
                    openvpn.State.StateChanged += new EventHandler<OpenVPN.States.StateChangedEventArgs>(StateChanged);
                    openvpn.NeedLoginAndPassword += new EventHandler<NeedLoginAndPasswordEventArgs>(needLoginAndPassword);
                    break;
                // Replaces any existing phonebook entry with this name, then creates an L2TP entry
                // to the server ip that routes default traffic through the VPN and uses a
                // pre-shared key. It dials asynchronously with the typed credentials and keeps the
                // handle for hang-up and watching.
                case 2: //L2TP
                    rasPhoneBook1.Open();
                    if (rasPhoneBook1.Entries.Contains("NORRETO VPN"))
                    {
                        try
                        {
                            rasPhoneBook1.Entries.Remove("NORRETO VPN");
                        }
                        catch
                        {
                            MessageBox.Show("Could not reset the VPN Adapter, please make sure you are not already connected.");
                            VPNDisconnected("");
                            rasPhoneBook1.Dispose();
                            return;
                        }
                    }
                    RasEntry entry = RasEntry.CreateVpnEntry("NORRETO VPN", ipconnect, RasVpnStrategy.L2tpOnly, RasDevice.GetDeviceByName("(L2TP)", RasDeviceType.Vpn, false));
                    entry.NetworkProtocols.Ipx = false;
                    entry.Options.SecureFileAndPrint = true;
                    entry.Options.SecureClientForMSNet = true;
                    entry.Options.RemoteDefaultGateway = true;
                    entry.Options.UsePreSharedKey = true;
                    rasPhoneBook1.Entries.Add(entry);
                    entry.UpdateCredentials(RasPreSharedKey.Client, "YOUR_L2TP_PRESHARED_KEY");
                    rasDialer1.EntryName = "NORRETO VPN";
                    rasDialer1.PhoneBookPath = RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User);
                    rasDialer1.Credentials = new System.Net.NetworkCredential(txtUsername.Text, txtPassword.Text);
                    handle = rasDialer1.DialAsync();
                    rasPhoneBook1.Dispose();
                    break;
                // Same as the L2TP case but with a PPTP-only entry and no pre-shared key.
                case 3: //PPTP
                    rasPhoneBook1.Open();
                    if (rasPhoneBook1.Entries.Contains("NORRETO VPN"))
                    {
                        try
                        {
                            rasPhoneBook1.Entries.Remove("NORRETO VPN");
                        }
                        catch
                        {
                            MessageBox.Show("Could not reset the VPN Adapter, please make sure you are not already connected.");
                            VPNDisconnected("");
                            rasPhoneBook1.Dispose();
                            return;
                        }
                    }
                    RasEntry entry1 = RasEntry.CreateVpnEntry("NORRETO VPN", ipconnect, RasVpnStrategy.PptpOnly, RasDevice.GetDeviceByName("(PPTP)", RasDeviceType.Vpn, false));
                    entry1.NetworkProtocols.Ipx = false;
                    entry1.Options.SecureFileAndPrint = true;
                    entry1.Options.SecureClientForMSNet = true;
                    entry1.Options.RemoteDefaultGateway = true;
                    rasPhoneBook1.Entries.Add(entry1);
                    rasDialer1.EntryName = "NORRETO VPN";
                    rasDialer1.PhoneBookPath = RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User);
                    rasDialer1.Credentials = new System.Net.NetworkCredential(txtUsername.Text, txtPassword.Text);
                    handle = rasDialer1.DialAsync();
                    rasPhoneBook1.Dispose();
                    break;
                default:
                    break;
            }
            // Safety net: success or any VPNDisconnected turns this timer off before it fires.
            tmrTimeout.Enabled = true;
        }

        /// <summary>
        /// Forwards to btnConnect_Click, so the tray item follows the same caption logic.
        /// </summary>
        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            btnConnect_Click(sender, e);
        }

        /// <summary>
        /// Resets the UI with the timeout message first (which sets hidedisconnect), then tears
        /// down: OpenVPN is disconnected, showing "Disconnecting..." until its Disconnected state
        /// resets the UI again; a RAS dial still in progress is cancelled.
        /// </summary>
        private void tmrTimeout_Tick(object sender, EventArgs e)
        {
            tmrTimeout.Enabled = false;
            VPNDisconnected("Timeout connecting to server - this server may be full, please try another server.");
            if (cmbProtocol.SelectedIndex == 0 || cmbProtocol.SelectedIndex == 1)
            {
                btnConnect.Text = "Disconnecting...";
                btnConnect.Enabled = false;
                this.connectToolStripMenuItem.Text = "Disconnecting...";
                this.connectToolStripMenuItem.Enabled = false;
                DisconnectOVPN();

            }
            else
            {
                if (rasDialer1.IsBusy)
                {
                    rasDialer1.DialAsyncCancel();
                }
            }
        }

        /// <summary>
        /// Connect is enabled only when the login check passed (check icon visible) and the chosen
        /// server is available; a full server disables it. Nothing changes unless the button reads
        /// "Connect".
        /// </summary>
        private void cmbServer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbServer.SelectedIndex != 0)
            {
                serverlist.ForEach(delegate(server p)
                {
                    if (cmbServer.SelectedIndex == p.index)
                    {
                        if (!p.available)
                        {
                            if (btnConnect.Text == "Connect")
                            {
                                btnConnect.Enabled = false;
                            }
                        }
                        else
                        {
                            if (btnConnect.Text == "Connect")
                            {
                                if (this.pictureLoginOK.Visible == true) { btnConnect.Enabled = true; }
                            }
                        }
                    }
                });
            }
            else
            {
                if (btnConnect.Text == "Connect")
                {
                    if (this.pictureLoginOK.Visible == true) { btnConnect.Enabled = true; }
                }
            }
        }

        /// <summary>
        /// One-shot login check. It posts the escaped username and password as form data to site +
        /// "/checkpass" over HTTP/1.0, synchronously on the UI thread, and reads an XML reply in
        /// which a success element equal to "true" means valid.
        /// </summary>
        private void tmrDelayLogin_Tick(object sender, EventArgs e)
        {
            tmrDelayLogin.Enabled = false;

            String postData = "u=" + Uri.EscapeDataString(txtUsername.Text) + "&p=" + Uri.EscapeDataString(txtPassword.Text);
            
            String url = site + "/checkpass";
            HttpWebRequest objApiHttp = (HttpWebRequest)HttpWebRequest.Create(url);
            objApiHttp.KeepAlive = false;
            objApiHttp.ProtocolVersion = HttpVersion.Version10;
            objApiHttp.Method = "POST";
            byte[] postBytes = Encoding.ASCII.GetBytes(postData);
            objApiHttp.ContentType = "application/x-www-form-urlencoded";
            objApiHttp.ContentLength = postBytes.Length; 
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            try
            {
                Stream dataStream = objApiHttp.GetRequestStream();
                dataStream.Write(postBytes, 0, postBytes.Length); 
                dataStream.Close();
                using (HttpWebResponse objApiWebResp = (HttpWebResponse)objApiHttp.GetResponse())
                using (StreamReader reader = new StreamReader(objApiWebResp.GetResponseStream()))
                {
                    xmlDoc.LoadXml(reader.ReadToEnd());
                }
            }
            catch
            {
                // On a network or parse failure, Connect stays disabled because the TextChanged
                // handler already disabled it.
                MessageBox.Show("Could not verify your login, you must be connected to the internet in order to use this program.");
                return;
            }

            XmlNode node = xmlDoc.SelectSingleNode("//success");
            if (node != null && node.InnerText == "true")
            {
                // Only passlength is updated here; lastusername changes only after a successful
                // connect.
                passlength = txtPassword.TextLength;
                pictureLoginOK.Visible = true;
                if (btnConnect.Text == "Connect")
                {
                    btnConnect.Enabled = true;
                }
            }
            else
            {
                pictureLoginOK.Visible = false;
                pictureCross.Visible = true;
                btnConnect.Enabled = false;
            }
        }

                
    }
    
}
