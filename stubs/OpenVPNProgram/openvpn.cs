// Stand-in for the OpenVPN program (openvpn.exe beside the VPN client). It takes OpenVPN's options --config,
// --management <ip> <port>, --management-query-passwords, --management-hold and --log, serves the management
// interface, asks for the "Auth" login after "hold release", and logs in to the VPN server stand-in named by the
// config's "remote <ip> <port>" line by sending "username<TAB>password" and reading "OK <client address>" or
// "AUTH_FAILED". No tunnel is made. A wrong login is asked for again, as "auth-retry interact" does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

static class OpenVPNProgram
{
    static StreamWriter management, log;
    static TcpClient client, server;

    static void Send(string line)
    {
        lock (management)
        {
            try { management.Write(line + "\n"); } catch (IOException) { }
        }
    }

    static void Log(string line)
    {
        lock (log) { log.WriteLine(DateTime.Now.ToString("ddd MMM d HH:mm:ss yyyy") + " " + line); }
    }

    static string Time()
    {
        return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
    }

    // The value of `username "Auth" "value"`: the last argument, unquoted.
    static string Argument(string command)
    {
        string rest = command.Substring(command.IndexOf("\"Auth\"") + 6).Trim();
        if (!rest.StartsWith("\"")) { return rest; }
        return rest.Substring(1, rest.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
    }

    static int Main(string[] args)
    {
        Dictionary<string, string[]> options = new Dictionary<string, string[]>();
        for (int i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith("--")) { continue; }
            List<string> values = new List<string>();
            for (int j = i + 1; j < args.Length && !args[j].StartsWith("--"); j++) { values.Add(args[j]); }
            options[args[i]] = values.ToArray();
        }
        log = new StreamWriter(options.ContainsKey("--log") ? options["--log"][0] : "openvpn.log") { AutoFlush = true };
        string[] remote = null;
        foreach (string line in File.ReadAllLines(options["--config"][0]))
        {
            string[] words = line.Trim().Split(' ');
            if (words[0] == "remote" && words.Length > 2) { remote = words; }
            if (words[0] == "proto" && words.Length > 1) { Log("Protocol: " + words[1]); }
        }
        TcpListener listener = new TcpListener(IPAddress.Parse(options["--management"][0]), int.Parse(options["--management"][1]));
        listener.Start();
        Log("MANAGEMENT: TCP Socket listening on " + listener.LocalEndpoint);
        client = listener.AcceptTcpClient();
        listener.Stop();
        management = new StreamWriter(client.GetStream()) { AutoFlush = true };
        StreamReader reader = new StreamReader(client.GetStream());
        Send(">INFO:OpenVPN Management Interface Version 1 -- type 'help' for more info");
        // The hold and the password query come whether or not --management-hold and
        // --management-query-passwords were given, and whether or not the config has
        // auth-user-pass, whereas OpenVPN holds and asks through the management interface only
        // when they are set.
        Send(">HOLD:Waiting for hold release:0");
        string command, username = "";
        while ((command = reader.ReadLine()) != null && command != "signal SIGTERM")
        {
            if (command == "state on") { Send("SUCCESS: real-time state notification set to ON"); }
            else if (command == "hold release")
            {
                Send("SUCCESS: hold release succeeded");
                Send(">PASSWORD:Need 'Auth' username/password");
            }
            else if (command.StartsWith("username \"Auth\""))
            {
                username = Argument(command);
                Send("SUCCESS: 'Auth' username entered, but not yet verified");
            }
            else if (command.StartsWith("password \"Auth\""))
            {
                Send("SUCCESS: 'Auth' password entered, but not yet verified");
                Login(remote, username, Argument(command));
            }
            else { Send("ERROR: unknown command, enter 'help' for more options"); }
        }
        if (command != null) { Send("SUCCESS: signal SIGTERM thrown"); }
        Exit(command == null ? "management-exit" : "SIGTERM");
        return 0;
    }

    static void Login(string[] remote, string username, string password)
    {
        Send(">STATE:" + Time() + ",AUTH,,,");
        try
        {
            server = new TcpClient(remote[1], int.Parse(remote[2]));
            StreamWriter writer = new StreamWriter(server.GetStream()) { AutoFlush = true };
            writer.Write(username + "\t" + password + "\n");
            string answer = new StreamReader(server.GetStream()).ReadLine() ?? "";
            if (!answer.StartsWith("OK "))
            {
                server.Close();
                Log("AUTH: Received control message: AUTH_FAILED");
                Send(">PASSWORD:Verification Failed: 'Auth'");
                Send(">PASSWORD:Need 'Auth' username/password");
                return;
            }
            Log("Initialization Sequence Completed");
            Send(">STATE:" + Time() + ",CONNECTED,SUCCESS," + answer.Substring(3).Trim() + "," + remote[1]);
            new System.Threading.Thread(delegate()
            {
                try { while (server.GetStream().Read(new byte[256], 0, 256) > 0) { } } catch (Exception) { }
                Exit("connection-reset");
            }) { IsBackground = true }.Start();
        }
        catch (Exception ex)
        {
            // A failed connection is only logged and not retried, whereas OpenVPN by default keeps
            // retrying the remote.
            Log("TCP/UDP: connection to " + remote[1] + ":" + remote[2] + " failed: " + ex.Message);
        }
    }

    static void Exit(string reason)
    {
        Log("SIGTERM[" + reason + "] received, process exiting");
        Send(">STATE:" + Time() + ",EXITING," + reason + ",,");
        // Mono waits at exit for threads blocked on a socket: close both first.
        if (server != null) { server.Close(); }
        client.Close();
        Environment.Exit(0);
    }
}
