/*
 * Drives the client's main form end to end through the harness in Client: each test writes saved
 * settings, opens a fresh form on the UI thread, then types, picks combo items and calls click
 * handlers by name while polling labels, balloon text and registry values. Connections go to local
 * servers by OpenVPN over UDP or TCP and by L2TP, and some tests hold a login open themselves to
 * make the server refuse the client. Dispose in the base class runs after every test and waits
 * until both server addresses take the login again, so no test starts while an earlier connection
 * is still up.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using DotRas;
using Microsoft.Win32;
using OpenVPN.States;
using Xunit;

namespace VPN_Client.Tests
{
    public class Form1Tests : Client
    {
        /// <summary>
        /// Both held-elsewhere tests expect this same balloon, whether the client connects by
        /// OpenVPN or by L2TP.
        /// </summary>
        const string WrongPassword = "The username and password combination you provided is incorrect, or you are already connected elsewhere.";

        /// <summary>
        /// Order matters: the protocol is picked before the login check, and the server only once
        /// the check has settled, so the click finds Connect enabled.
        /// </summary>
        void Connect(string protocol, string server)
        {
            Start();
            Choose("cmbProtocol", protocol);
            LogIn("alice", "secret1");
            Choose("cmbServer", server);
            Click("btnConnect_Click");
        }

        /// <summary>
        /// The status label carries more lines after "Connected", such as the protocol and IP, so
        /// only its start is compared.
        /// </summary>
        void UntilConnected()
        {
            Until(() => Text("lblStatus").StartsWith("Connected"), "Connected");
        }

        // Ready to connect again: the status and the button are both back.
        void UntilNotConnected()
        {
            // Waiting on the label alone is not enough: the button text is checked too, so the
            // next click connects rather than disconnects.
            Until(() => Text("lblStatus") == "Not Connected" && Text("btnConnect") == "Connect", "Not Connected");
        }

        [Fact]
        public void Start_RestoresSavedSettings_AndEmptiesAnUnreadablePassword()
        {
            // The password is stored as SimpleAES output, so the form must decrypt it; protocol
            // "1" selects the TCP item, as the next assertions show.
            Start("username", "alice", "password", new SimpleAES().EncryptToString("secret1"), "protocol", "1", "server", "lon.norreto", "save", "1");
            Assert.Equal("alice", Text("txtUsername"));
            Assert.Equal("secret1", Text("txtPassword"));
            Assert.Equal("OpenVPN 256-bit (TCP)", Text("cmbProtocol"));
            Assert.StartsWith("London (", Text("cmbServer"));
            Assert.True(On(() => Get<CheckBox>("chkSave").Checked));
            // Closes this form and waits for the servers to be free; the next Start deletes the
            // whole settings key, so nothing saved here carries over.
            Dispose();

            // The stored password is not SimpleAES output, so it cannot be decrypted and the field
            // stays empty; with no server setting the combo falls back to its first item.
            Start("username", "alice", "password", "not made by SimpleAES");
            Assert.Equal("", Text("txtPassword"));
            Assert.Equal("Closest to me", Text("cmbServer"));
        }

        [Fact]
        public void ServerList_ListsTheSitesServers_AndPausesRefresh()
        {
            Start();
            Assert.False(On(() => Get<Button>("btnRefresh").Enabled));
            // The items are copied on the UI thread, since the combo belongs to that thread.
            string[] items = On(() => { ComboBox box = Get<ComboBox>("cmbServer"); string[] all = new string[box.Items.Count]; box.Items.CopyTo(all, 0); return all; });
            // Four items: the "Closest to me" entry and three servers, one of them marked full.
            Assert.Equal(4, items.Length);
            Assert.Equal("Closest to me", items[0]);
            Assert.Contains(items, i => i.StartsWith("Tokyo (") && i.EndsWith(" ms) (full)"));
            Assert.Contains(items, i => i.StartsWith("London (") && i.EndsWith(" ms)"));
            // Refresh is disabled right after the list loads and comes back on its own later, well
            // within Until's 30 seconds.
            Until(() => On(() => Get<Button>("btnRefresh").Enabled), "Refresh to come back");
        }

        [Fact]
        public void LoginCheck_ShowsCheckOrCross_AndSendsNothingWithoutUsername()
        {
            Start();
            // With the username still empty, typing a password must not start the delayed login
            // check.
            Type("txtPassword", "secret1");
            Assert.False(On(() => Get<Timer>("tmrDelayLogin").Enabled));

            LogIn("alice", "secret1");
            Assert.True(On(() => Get<PictureBox>("pictureLoginOK").Visible));
            Assert.True(On(() => Get<Button>("btnConnect").Enabled));

            LogIn("alice", "wrong");
            Assert.True(On(() => Get<PictureBox>("pictureCross").Visible));
            Assert.False(On(() => Get<Button>("btnConnect").Enabled));

            // Pointing the form at a local port that refuses connections makes the next login
            // check fail, so the client shows a message box instead of a check or a cross.
            On(delegate { Form.site = "http://127.0.0.1:1"; });
            Type("txtPassword", "secret1");
            Assert.Equal("Could not verify your login, you must be connected to the internet in order to use this program.", CloseMessageBox());
        }

        [Fact]
        public void ChoosingAFullServer_DisablesConnect()
        {
            Start();
            LogIn("alice", "secret1");
            Choose("cmbServer", "Tokyo");
            Assert.False(On(() => Get<Button>("btnConnect").Enabled));
            Choose("cmbServer", "London");
            Assert.True(On(() => Get<Button>("btnConnect").Enabled));
        }

        [Fact]
        public void Save_StoresTheLogin_EncryptsThePassword_AndSetsAutoconnect()
        {
            Start();
            LogIn("alice", "secret1");
            On(delegate { Get<CheckBox>("chkSave").Checked = true; Get<CheckBox>("chkAutoConnect").Checked = true; });
            Click("btnSave_Click");
            Assert.Equal("alice", Setting("username"));
            // The stored password must differ from the plain text yet decrypt back to it.
            Assert.NotEqual("secret1", Setting("password"));
            Assert.Equal("secret1", new SimpleAES().DecryptString(Setting("password")));
            Assert.Equal("1", Setting("autoconnect"));
            // Autoconnect also writes a value under the machine's Run key, which the harness
            // creates when the class starts.
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").GetValue("NorreTo VPN Client"));

            // Saving with Save unchecked keeps the username but empties the password and turns
            // autoconnect off.
            On(delegate { Get<CheckBox>("chkSave").Checked = false; });
            Click("btnSave_Click");
            Assert.Equal("", Setting("password"));
            Assert.Equal("0", Setting("autoconnect"));
        }

        [Fact]
        public void Tray_HidesOnClose_RestoresOnDoubleClick_AndExitCloses()
        {
            Start();
            // Closing from the window only hides the form; it stays undisposed, and a balloon says
            // where it went.
            On(() => Form.Close());
            Assert.False(On(() => Form.IsDisposed));
            Assert.StartsWith("The VPN Client has been hidden", Balloon);
            // Clicking the balloon stores a setting so that this balloon is not shown again.
            Click("notifyIcon_BalloonTipClicked");
            Assert.Equal("1", Setting("hideballoon"));

            Click("notifyIcon_DoubleClick");
            Assert.True(On(() => Form.Visible && Form.WindowState == FormWindowState.Normal));

            // Exit from the tray menu is the one path that really closes and disposes the form.
            Click("exitToolStripMenuItem1_Click");
            Assert.True(On(() => Form.IsDisposed));
        }

        [Fact]
        public void ShowHideSettings_TogglesTheGroupAndTheHeight()
        {
            Start();
            int height = On(() => Form.Height);
            Click("btnShowHide_Click");
            Assert.True(On(() => Get<GroupBox>("groupSettings").Visible));
            Assert.True(On(() => Form.Height) > height);
            Assert.Equal("Hide Settings", Text("btnShowHide"));
            Click("btnShowHide_Click");
            Assert.False(On(() => Get<GroupBox>("groupSettings").Visible));
            // Hiding the settings must give back exactly the height the form had before.
            Assert.Equal(height, On(() => Form.Height));
        }

        [Fact]
        public void OpenVpn_ConnectsToTheChosenServer_AndDisconnects()
        {
            Connect("OpenVPN 256-bit", "London");
            UntilConnected();
            // The assigned address comes from 10.8.0.x, and London's server address is 127.0.0.4.
            Assert.Contains("Protocol: OpenVPN 256-bit\nIP: 10.8.0.", Text("lblStatus"));
            Assert.EndsWith("Server IP: 127.0.0.4", Text("lblStatus"));
            Assert.Equal("Disconnect", On(() => Get<ToolStripMenuItem>("connectToolStripMenuItem").Text));

            Click("btnConnect_Click");
            UntilNotConnected();

            // With the configuration file held open the download fails, and the client stops there.
            using (File.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "openvpn", "conf", "server.ovpn"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // The file is opened with FileShare.None, so the client cannot take the downloaded
                // configuration; it must stop before starting its timeout timer.
                Click("btnConnect_Click");
                Until(() => Balloon == "Could not download server configuration, please try again later", "the download's failure");
                Assert.False(On(() => Get<Timer>("tmrTimeout").Enabled));
            }
        }

        [Fact]
        public void OpenVpn_LoginHeldElsewhere_EndsInWrongPassword()
        {
            // Holding the same login on London's OpenVPN port makes the server refuse the client's
            // login for as long as this connection stays open.
            using (TcpClient elsewhere = HoldWhenFree("127.0.0.4", 1194, "alice\tsecret1"))
            {
                Connect("OpenVPN 256-bit", "London");
                // The state is checked as well as the balloon, so the assertion below runs only
                // once the client has fully dropped back.
                Until(() => Balloon == WrongPassword && On(() => Form.state) == VPNConnectionState.Disconnected, "the wrong password");
                Assert.Equal("Not Connected", Text("lblStatus"));
            }
        }

        [Fact]
        public void ClosestToMe_TakesTheFirstAvailableServer_AndAFullServerIsRefused()
        {
            Connect("OpenVPN 256-bit (TCP)", "Closest to me");
            UntilConnected();
            // Index 0 is "Closest to me"; the loop skips full servers and so names the first
            // server that can be used.
            string first = On(() => { ComboBox box = Get<ComboBox>("cmbServer"); int i = 1; while (box.Items[i].ToString().EndsWith("(full)")) { i++; } return box.Items[i].ToString(); });
            Assert.Contains("Server: " + first + "\n", Text("lblStatus"));
            Click("connectToolStripMenuItem_Click");
            UntilNotConnected();

            Choose("cmbServer", "Tokyo");
            Click("connectToolStripMenuItem_Click");
            // A server marked full is refused at once, and the status never leaves Not Connected.
            Until(() => Balloon == "The server you selected is full, please try another server.", "the refusal");
            Assert.Equal("Not Connected", Text("lblStatus"));

            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "openvpn", "openvpn.exe");
            // With the OpenVPN program renamed the client cannot start it; the finally block puts
            // it back for later tests.
            File.Move(program, program + ".gone");
            try
            {
                Choose("cmbServer", "London");
                Click("connectToolStripMenuItem_Click");
                Assert.Equal("Could not start OpenVPN - please make sure it is not already running.", CloseMessageBox());
                UntilNotConnected();
            }
            finally { File.Move(program + ".gone", program); }
        }

        [Fact]
        public void ExitWhileConnectedByTcp_EndsTheConnection()
        {
            Connect("OpenVPN 256-bit (TCP)", "Amsterdam");
            UntilConnected();
            Assert.Null(Hold("127.0.0.2", 1194, "alice\tsecret1"));
            Click("exitToolStripMenuItem1_Click");
            // Succeeding here shows that exiting ended the client's connection, since the server
            // takes the login again only then.
            HoldWhenFree("127.0.0.2", 1194, "alice\tsecret1").Close();
        }

        [Fact]
        public void Autoconnect_ConnectsAtStart()
        {
            // Protocol "0" is the first protocol item; with autoconnect on, the form connects
            // without any click.
            Start("username", "alice", "password", new SimpleAES().EncryptToString("secret1"), "protocol", "0", "server", "lon.norreto", "save", "1", "autoconnect", "1");
            UntilConnected();
            Assert.StartsWith("London (", Text("cmbServer"));
        }

        [Fact]
        public void L2tp_ConnectsAndDisconnects()
        {
            Connect("L2TP 128-bit", "London");
            UntilConnected();
            Assert.Contains("Protocol: L2TP 128-bit\nIP: 10.8.0.", Text("lblStatus"));
            Assert.EndsWith("Server IP: 127.0.0.4", Text("lblStatus"));

            Click("btnConnect_Click");
            UntilNotConnected();

            Click("btnConnect_Click");
            UntilConnected();
            Click("exitToolStripMenuItem1_Click");
            // Exiting while connected by L2TP must also remove the client's entry from the user's
            // RAS phonebook.
            Assert.DoesNotContain("[NORRETO VPN]", File.ReadAllText(RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User)));
        }

        [Fact]
        public void L2tp_LoginHeldElsewhere_EndsInWrongPassword()
        {
            // L2TP logins carry a third tab-separated field after the user and password, and go to
            // port 1701 instead of 1194.
            using (TcpClient elsewhere = HoldWhenFree("127.0.0.4", 1701, "alice\tsecret1\tYOUR_L2TP_PRESHARED_KEY"))
            {
                Connect("L2TP 128-bit", "London");
                Until(() => Balloon == WrongPassword, "the wrong password");
                Assert.Equal("Not Connected", Text("lblStatus"));
            }
        }
    }
}
