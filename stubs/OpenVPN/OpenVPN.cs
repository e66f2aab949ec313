// Replacement for the OpenVPN management library, written from the VPN client's calls (only the members it uses).
// It starts the OpenVPN program it is given with a management interface on a free local port and drives it through
// OpenVPN's management protocol: state notifications, hold release, the "Auth" username and password, SIGTERM.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using OpenVPN.States;

namespace OpenVPN.States
{
    public enum VPNConnectionState { Initializing, Connecting, Connected, AuthFailed, Disconnected }

    public class StateSnapshot
    {
        public StateSnapshot(VPNConnectionState connectionState) { ConnectionState = connectionState; }
        public VPNConnectionState ConnectionState { get; private set; }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(StateSnapshot newState) { NewState = newState; }
        public StateSnapshot NewState { get; private set; }
    }

    public class State
    {
        public event EventHandler<StateChangedEventArgs> StateChanged;

        internal void Change(VPNConnectionState newState)
        {
            if (StateChanged != null) { StateChanged(this, new StateChangedEventArgs(new StateSnapshot(newState))); }
        }
    }
}

namespace OpenVPN
{
    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(string message) { Message = message; }
        public string Message { get; private set; }
    }

    public class NeedLoginAndPasswordEventArgs : EventArgs
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class UserSpaceConnection
    {
        readonly string binPath, configPath, logPath;
        readonly EventHandler<LogEventArgs> log;
        Process process;
        StreamWriter management;

        public UserSpaceConnection(string binPath, string configPath, string logPath, EventHandler<LogEventArgs> earlyLogEvent, int earlyLogLevel, bool smartCard)
        {
            if (!File.Exists(binPath)) { throw new FileNotFoundException("The OpenVPN program was not found.", binPath); }
            if (!File.Exists(configPath)) { throw new FileNotFoundException("The configuration file was not found.", configPath); }
            this.binPath = binPath;
            this.configPath = configPath;
            this.logPath = logPath;
            log = earlyLogEvent;
            State = new State();
        }

        public State State { get; private set; }
        public string IP { get; private set; }
        public string Host { get; private set; }
        public event EventHandler<NeedLoginAndPasswordEventArgs> NeedLoginAndPassword;

        public void Connect()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string arguments = string.Format("--config \"{0}\" --management 127.0.0.1 {1} --management-query-passwords --management-hold --log \"{2}\"", configPath, port, logPath);
            process = Process.Start(new ProcessStartInfo(binPath, arguments) { UseShellExecute = false, CreateNoWindow = true });
            new Thread(() => Manage(port)) { IsBackground = true }.Start();
        }

        public void Disconnect()
        {
            if (management != null) { Send("signal SIGTERM"); }
            else if (!process.HasExited) { process.Kill(); }
        }

        void Send(string command)
        {
            lock (this) { management.Write(command + "\n"); }
        }

        static string Quote(string value)
        {
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        void Manage(int port)
        {
            State.Change(VPNConnectionState.Initializing);
            try
            {
                TcpClient client = new TcpClient();
                while (!client.Connected)
                {
                    try { client.Connect(IPAddress.Loopback, port); }
                    catch (SocketException) { if (process.WaitForExit(100)) { throw; } }
                }
                StreamReader reader = new StreamReader(client.GetStream());
                management = new StreamWriter(client.GetStream()) { AutoFlush = true };
                Send("state on");
                Send("hold release");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith(">PASSWORD:Need 'Auth'"))
                    {
                        NeedLoginAndPasswordEventArgs login = new NeedLoginAndPasswordEventArgs();
                        if (NeedLoginAndPassword != null) { NeedLoginAndPassword(this, login); }
                        if (login.UserName != null)
                        {
                            Send("username \"Auth\" " + Quote(login.UserName));
                            Send("password \"Auth\" " + Quote(login.Password));
                        }
                    }
                    else if (line.StartsWith(">PASSWORD:Verification Failed"))
                    {
                        State.Change(VPNConnectionState.AuthFailed);
                    }
                    else if (line.StartsWith(">STATE:"))
                    {
                        string[] fields = line.Substring(7).Split(',');
                        if (fields.Length > 4 && fields[1] == "CONNECTED" && fields[2] == "SUCCESS")
                        {
                            IP = fields[3];
                            Host = fields[4];
                            State.Change(VPNConnectionState.Connected);
                        }
                        else { State.Change(VPNConnectionState.Connecting); }
                    }
                    else if (log != null) { log(this, new LogEventArgs(line)); }
                }
            }
            catch (Exception ex)
            {
                if (log != null) { log(this, new LogEventArgs(ex.Message)); }
            }
            State.Change(VPNConnectionState.Disconnected);
        }
    }
}
