// Replacement for the DotRas library, written from the VPN client's calls (only the members it uses).
// Windows' remote access service behind it is a plain stand-in: the phone book is a text file, and dialling an entry
// logs in to the VPN server stand-in at the entry's address over TCP (port 1701 for L2TP, 1723 for PPTP),
// sending "username<TAB>password[<TAB>pre-shared key]" and reading "OK <client address>" or "AUTH_FAILED".
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DotRas
{
    public enum RasPhoneBookType { User, AllUsers }
    public enum RasVpnStrategy { Default, PptpOnly, PptpFirst, L2tpOnly, L2tpFirst }
    public enum RasDeviceType { Vpn }
    public enum RasPreSharedKey { Client }
    public enum RasProjectionType { IP }

    public class RasHandle { }

    public class RasEapOptions
    {
        public RasEapOptions(params bool[] flags) { Flags = flags; }
        public bool[] Flags { get; internal set; }
    }

    public class RasDialOptions
    {
        public RasDialOptions(params bool[] flags) { Flags = flags; }
        public bool[] Flags { get; internal set; }
    }

    public class RasDevice
    {
        static readonly string[] names = { "WAN Miniport (L2TP)", "WAN Miniport (PPTP)" };

        public string Name { get; internal set; }

        /// <summary>
        /// The device list here is fixed to the two names above and deviceType is ignored, whereas
        /// DotRas looks the name up among the devices Windows has installed; a name matching
        /// neither gives null.
        /// </summary>
        public static RasDevice GetDeviceByName(string name, RasDeviceType deviceType, bool exactMatchOnly)
        {
            foreach (string n in names)
            {
                if (exactMatchOnly ? n == name : n.Contains(name)) { return new RasDevice { Name = n }; }
            }
            return null;
        }
    }

    public class RasNetworkProtocols { public bool Ipx { get; set; } }

    public class RasEntryOptions
    {
        public bool SecureFileAndPrint { get; set; }
        public bool SecureClientForMSNet { get; set; }
        public bool RemoteDefaultGateway { get; set; }
        public bool UsePreSharedKey { get; set; }
    }

    public class RasEntry
    {
        internal RasPhoneBook Owner;
        internal string PreSharedKey = "";

        public string Name { get; internal set; }
        public string PhoneNumber { get; internal set; }
        public RasVpnStrategy VpnStrategy { get; internal set; }
        public RasDevice Device { get; internal set; }
        public RasNetworkProtocols NetworkProtocols { get; internal set; }
        public RasEntryOptions Options { get; internal set; }

        public static RasEntry CreateVpnEntry(string name, string serverAddress, RasVpnStrategy strategy, RasDevice device)
        {
            return new RasEntry { Name = name, PhoneNumber = serverAddress, VpnStrategy = strategy, Device = device, NetworkProtocols = new RasNetworkProtocols(), Options = new RasEntryOptions() };
        }

        /// <summary>
        /// Here the key is kept on the entry, written to the phone book text file, and true is
        /// always returned, whereas DotRas hands the credentials to Windows' remote access service.
        /// </summary>
        public bool UpdateCredentials(RasPreSharedKey key, string value)
        {
            PreSharedKey = value;
            if (Owner != null) { Owner.Entries.Save(); }
            return true;
        }
    }

    // The entries of one phone book file, kept in it as "[name]" followed by "key=value" lines.
    public class RasEntryCollection
    {
        readonly RasPhoneBook owner;
        readonly string path;
        readonly List<RasEntry> entries = new List<RasEntry>();

        internal RasEntryCollection(RasPhoneBook owner, string path)
        {
            this.owner = owner;
            this.path = path;
            RasEntry entry = null;
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                if (line.StartsWith("["))
                {
                    entry = RasEntry.CreateVpnEntry(line.Trim('[', ']'), "", RasVpnStrategy.Default, null);
                    entry.Owner = owner;
                    entries.Add(entry);
                }
                else if (entry != null && line.Contains("="))
                {
                    string value = line.Substring(line.IndexOf('=') + 1);
                    switch (line.Substring(0, line.IndexOf('=')))
                    {
                        case "PhoneNumber": entry.PhoneNumber = value; break;
                        case "VpnStrategy": entry.VpnStrategy = (RasVpnStrategy)Enum.Parse(typeof(RasVpnStrategy), value); break;
                        case "Device": entry.Device = RasDevice.GetDeviceByName(value, RasDeviceType.Vpn, true); break;
                        case "PreSharedKey": entry.PreSharedKey = value; break;
                    }
                }
            }
        }

        internal RasEntry this[string name]
        {
            get { return entries.Find(e => e.Name == name); }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public bool Remove(string name)
        {
            bool removed = entries.RemoveAll(e => e.Name == name) > 0;
            Save();
            return removed;
        }

        public void Add(RasEntry entry)
        {
            if (Contains(entry.Name)) { throw new ArgumentException("The phone book already holds an entry named " + entry.Name); }
            entry.Owner = owner;
            entries.Add(entry);
            Save();
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (StreamWriter writer = new StreamWriter(path))
            {
                foreach (RasEntry e in entries)
                {
                    writer.WriteLine("[" + e.Name + "]");
                    writer.WriteLine("PhoneNumber=" + e.PhoneNumber);
                    writer.WriteLine("VpnStrategy=" + e.VpnStrategy);
                    writer.WriteLine("Device=" + (e.Device == null ? "" : e.Device.Name));
                    writer.WriteLine("PreSharedKey=" + e.PreSharedKey);
                }
            }
        }
    }

    public class RasPhoneBook : Component
    {
        public RasPhoneBook(IContainer container)
        {
            container.Add(this);
        }

        public RasEntryCollection Entries { get; internal set; }

        public static string GetPhoneBookPath(RasPhoneBookType phoneBookType)
        {
            Environment.SpecialFolder folder = phoneBookType == RasPhoneBookType.User ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.CommonApplicationData;
            return Path.Combine(Environment.GetFolderPath(folder), "Microsoft", "Network", "Connections", "Pbk", "rasphone.pbk");
        }

        public void Open()
        {
            Entries = new RasEntryCollection(this, GetPhoneBookPath(RasPhoneBookType.User));
        }
    }

    public class RasIPInfo
    {
        public IPAddress IPAddress { get; internal set; }
        public IPAddress ServerIPAddress { get; internal set; }
    }

    // A dialled connection: the open log-in connection to the server stand-in.
    public class RasConnection
    {
        static readonly Dictionary<RasHandle, RasConnection> active = new Dictionary<RasHandle, RasConnection>();

        readonly TcpClient client;
        readonly RasIPInfo info;

        internal RasConnection(TcpClient client, RasIPInfo info)
        {
            this.client = client;
            this.info = info;
        }

        internal static void Add(RasHandle handle, RasConnection connection)
        {
            lock (active) { active[handle] = connection; }
        }

        public static RasConnection GetActiveConnectionByHandle(RasHandle handle)
        {
            lock (active)
            {
                RasConnection connection;
                active.TryGetValue(handle, out connection);
                return connection;
            }
        }

        public object GetProjectionInfo(RasProjectionType projectionType)
        {
            return info;
        }

        public void HangUp()
        {
            // Shutdown first: on Linux, closing alone leaves the socket open while the watcher's read is blocked on it.
            try { client.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            client.Close();
        }

        // Blocks until the connection ends, by HangUp or from the server's side.
        internal void WaitForEnd(RasHandle handle)
        {
            try
            {
                while (client.GetStream().Read(new byte[256], 0, 256) > 0) { }
            }
            catch (Exception) { }
            client.Close();
            lock (active) { active.Remove(handle); }
        }
    }

    public class StateChangedEventArgs : EventArgs { }

    public class RasConnectionEventArgs : EventArgs { }

    public class DialCompletedEventArgs : AsyncCompletedEventArgs
    {
        public DialCompletedEventArgs(Exception error, bool cancelled, bool timedOut, bool connected) : base(error, cancelled, null)
        {
            TimedOut = timedOut;
            Connected = connected;
        }

        public bool TimedOut { get; internal set; }
        public bool Connected { get; internal set; }
    }

    public class RasDialException : Exception
    {
        public RasDialException(string message) : base(message) { }
    }

    public class RasDialer : Component
    {
        TcpClient dialling;

        public RasDialer(IContainer container)
        {
            container.Add(this);
        }

        public string EntryName { get; set; }
        public string PhoneBookPath { get; set; }
        public NetworkCredential Credentials { get; set; }
        public RasEapOptions EapOptions { get; set; }
        public RasDialOptions Options { get; set; }
        public bool IsBusy { get { return dialling != null; } }

        /// <summary>
        /// StateChanged is never raised in this stub, while DotRas raises it as each dialling step
        /// proceeds.
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<DialCompletedEventArgs> DialCompleted;

        public RasHandle DialAsync()
        {
            RasEntry entry = new RasEntryCollection(null, PhoneBookPath)[EntryName];
            if (entry == null) { throw new ArgumentException("The phone book holds no entry named " + EntryName); }
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            RasHandle handle = new RasHandle();
            // Connecting and the wait for the log-in answer are each held to a fixed 15 seconds
            // here; DotRas's RasDialer takes its limit from a Timeout property, which this stub
            // does not have.
            TcpClient client = new TcpClient { ReceiveTimeout = 15000 };
            dialling = client;
            string login = Credentials.UserName + "\t" + Credentials.Password + (entry.VpnStrategy == RasVpnStrategy.L2tpOnly ? "\t" + entry.PreSharedKey : "");
            new Thread(delegate()
            {
                DialCompletedEventArgs result;
                try
                {
                    // Only L2tpOnly picks 1701; every other strategy, L2tpFirst included, goes
                    // straight to 1723 with no fallback, whereas Windows tries the other protocol
                    // when the first fails under the First strategies.
                    if (!client.ConnectAsync(entry.PhoneNumber, entry.VpnStrategy == RasVpnStrategy.L2tpOnly ? 1701 : 1723).Wait(15000)) { throw new TimeoutException(); }
                    StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                    writer.Write(login + "\n");
                    string answer = new StreamReader(client.GetStream()).ReadLine() ?? "";
                    if (answer.StartsWith("OK "))
                    {
                        client.ReceiveTimeout = 0;
                        RasIPInfo info = new RasIPInfo { IPAddress = IPAddress.Parse(answer.Substring(3).Trim()), ServerIPAddress = IPAddress.Parse(entry.PhoneNumber) };
                        RasConnection.Add(handle, new RasConnection(client, info));
                        result = new DialCompletedEventArgs(null, false, false, true);
                    }
                    else
                    {
                        client.Close();
                        result = new DialCompletedEventArgs(new RasDialException("The remote connection was denied because the user name and password combination you provided is not recognized, or the selected authentication protocol is not permitted on the remote access server."), false, false, false);
                    }
                }
                catch (Exception ex)
                {
                    client.Close();
                    bool cancelled = dialling != client;
                    bool timedOut = !cancelled && (ex is TimeoutException || ex is IOException);
                    result = new DialCompletedEventArgs(cancelled || timedOut ? null : ex, cancelled, timedOut, false);
                }
                context.Post(delegate
                {
                    if (dialling == client) { dialling = null; }
                    if (DialCompleted != null) { DialCompleted(this, result); }
                }, null);
            }) { IsBackground = true }.Start();
            return handle;
        }

        public void DialAsyncCancel()
        {
            TcpClient client = dialling;
            dialling = null;
            if (client != null) { client.Close(); }
        }
    }

    public class RasConnectionWatcher : Component, ISupportInitialize
    {
        bool enableRaisingEvents;

        public RasConnectionWatcher(IContainer container)
        {
            container.Add(this);
        }

        public RasHandle Handle { get; set; }

        public event EventHandler<RasConnectionEventArgs> Disconnected;

        /// <summary>
        /// Only the connection behind Handle is watched, and only if it is active at the moment
        /// this is set to true; with no Handle nothing is watched, whereas DotRas then watches
        /// every connection.
        /// </summary>
        public bool EnableRaisingEvents
        {
            get { return enableRaisingEvents; }
            set
            {
                enableRaisingEvents = value;
                RasHandle handle = Handle;
                RasConnection connection = value && handle != null ? RasConnection.GetActiveConnectionByHandle(handle) : null;
                if (connection == null) { return; }
                SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
                new Thread(delegate()
                {
                    connection.WaitForEnd(handle);
                    context.Post(delegate
                    {
                        if (enableRaisingEvents && Disconnected != null) { Disconnected(this, new RasConnectionEventArgs()); }
                    }, null);
                }) { IsBackground = true }.Start();
            }
        }

        public void BeginInit() { }

        public void EndInit() { }
    }
}
