// Test harness: runs the client's Form1 as Program does, on one UI thread with a message loop,
// with the site stand-in (and its VPN server endpoints) running on this machine.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace VPN_Client.Tests
{
    public class Client : IDisposable
    {
        const string Settings = @"HKEY_LOCAL_MACHINE\Software\NORRETO";
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        static Control ui;
        protected Form1 Form;

        [DllImport("__Internal")]
        static extern int mono_runtime_set_main_args(int argc, string[] argv);

        static Client()
        {
            // Form1 finds openvpn\ beside its program (Application.StartupPath, from the command line under Mono).
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            mono_runtime_set_main_args(1, new[] { Path.Combine(folder, "VPN_Client.exe") });
            Site.Start(Path.Combine(folder, "site.txt"), "http://127.0.0.1:18080/");
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
            // The UI thread must not touch this class's statics before this constructor ends.
            ManualResetEvent ready = new ManualResetEvent(false);
            Control control = null;
            Thread thread = new Thread(delegate()
            {
                Application.EnableVisualStyles();
                // Mono can deliver a mouse message to a closed form: print, rather than show, what the loop throws.
                Application.ThreadException += (sender, e) => Console.WriteLine(e.Exception.GetType().Name + ": " + e.Exception.Message);
                control = new Control();
                control.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            ui = control;
        }

        // Saved settings as name, value pairs; the site setting points at the stand-in.
        protected void Start(params string[] settings)
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\NORRETO", false);
            Registry.SetValue(Settings, "site", "http://127.0.0.1:18080");
            for (int i = 0; i < settings.Length; i += 2) { Registry.SetValue(Settings, settings[i], settings[i + 1]); }
            Form = On(delegate { Form1 form = new Form1(); form.Show(); return form; });
        }

        protected static T On<T>(Func<T> f) { return (T)ui.Invoke(f); }

        protected static void On(Action a) { ui.Invoke(a); }

        protected T Get<T>(string field) { return (T)typeof(Form1).GetField(field, Private).GetValue(Form); }

        protected string Text(string control) { return On(() => Get<Control>(control).Text); }

        protected void Type(string control, string text) { On(delegate { Get<Control>(control).Text = text; }); }

        protected void Click(string handler) { On(delegate { typeof(Form1).GetMethod(handler, Private).Invoke(Form, new object[] { null, EventArgs.Empty }); }); }

        protected string Balloon { get { return On(() => Get<NotifyIcon>("notifyIcon").BalloonTipText); } }

        protected static string Setting(string name) { return Registry.GetValue(Settings, name, null) as string; }

        protected void Choose(string combo, string item)
        {
            On(delegate
            {
                ComboBox box = Get<ComboBox>(combo);
                box.SelectedIndex = box.FindString(item);
            });
        }

        protected void LogIn(string user, string password)
        {
            Type("txtUsername", user);
            Type("txtPassword", password);
            Until(() => On(() => Get<PictureBox>("pictureLoginOK").Visible || Get<PictureBox>("pictureCross").Visible), "the login check");
        }

        protected static void Until(Func<bool> condition, string what)
        {
            for (DateTime end = DateTime.Now.AddSeconds(30); DateTime.Now < end; Thread.Sleep(100))
            {
                if (condition()) { return; }
            }
            Assert.Fail("Timed out waiting for " + what);
        }

        // Waits for the message box that the client shows, closes it and returns its text (Mono's MessageBoxForm).
        protected static string CloseMessageBox()
        {
            Form box = null;
            Until(() => (box = On(() => Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"))) != null, "a message box");
            return On(delegate { string text = (string)box.GetType().GetField("msgbox_text", Private).GetValue(box); box.Close(); return text; });
        }

        // Logs in to a VPN server stand-in's endpoint; the connection is held until closed, or null when refused.
        protected static TcpClient Hold(string ip, int port, string login)
        {
            TcpClient client = new TcpClient(ip, port);
            new StreamWriter(client.GetStream()) { AutoFlush = true }.Write(login + "\n");
            if (new StreamReader(client.GetStream()).ReadLine().StartsWith("OK ")) { return client; }
            client.Close();
            return null;
        }

        // Holds the login once the server takes it: once any earlier connection of that user has ended.
        protected static TcpClient HoldWhenFree(string ip, int port, string login)
        {
            TcpClient client = null;
            Until(() => (client = Hold(ip, port, login)) != null, "the login on " + ip + ":" + port);
            return client;
        }

        public void Dispose()
        {
            On(delegate
            {
                if (!Form.IsDisposed)
                {
                    Form.closingFromMenu = true;
                    Form.Close();
                }
            });
            // Whatever the test connected is ended before the next test logs in.
            foreach (string ip in new[] { "127.0.0.2", "127.0.0.4" })
            {
                HoldWhenFree(ip, 1194, "alice\tsecret1").Close();
            }
        }
    }
}
