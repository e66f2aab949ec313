// Stand-in for the provider's site and its VPN servers, on this machine, from one data file (site.txt).
// The site: GET /getvpn (the server list), POST /checkpass (u, p), GET /getconf?proto=udp|tcp&host=H (an OpenVPN
// client config) and GET /forgot, on the address given (http://127.0.0.1:8080/ by default).
// The VPN servers' log-in endpoints: for each available server, TCP on its ip at 1194 (OpenVPN), 1701 (L2TP) and
// 1723 (PPTP). A caller sends "username<TAB>password" (with "<TAB>pre-shared key" on 1701) and gets
// "OK <client address>" while the connection stays open, or "AUTH_FAILED". A user holds one connection at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class Site
{
    static readonly Dictionary<string, string> users = new Dictionary<string, string>();
    static readonly List<string[]> servers = new List<string[]>();
    static readonly HashSet<string> connected = new HashSet<string>();
    static string key = "";
    static int lastClient = 1;

    static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "site.txt", args.Length > 1 ? args[1] : "http://127.0.0.1:8080/");
        Console.WriteLine("Site stand-in running; press Ctrl+C to stop.");
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(string dataFile, string prefix)
    {
        foreach (string line in File.ReadAllLines(dataFile))
        {
            string[] words = line.Split(' ');
            if (words[0] == "user") { users[words[1]] = words[2]; }
            else if (words[0] == "key") { key = words[1]; }
            else if (words[0] == "server") { servers.Add(words); }
        }
        foreach (string[] server in servers)
        {
            if (server[4] != "true") { continue; }
            foreach (int port in new[] { 1194, 1701, 1723 })
            {
                TcpListener listener = new TcpListener(IPAddress.Parse(server[3]), port);
                listener.Start();
                Run(delegate { while (true) { TcpClient client = listener.AcceptTcpClient(); Run(() => LogIn(client, port)); } });
            }
        }
        HttpListener http = new HttpListener();
        http.Prefixes.Add(prefix);
        http.Start();
        Run(delegate { while (true) { HttpListenerContext context = http.GetContext(); Run(() => Serve(context)); } });
    }

    static void Run(ThreadStart work)
    {
        new Thread(work) { IsBackground = true }.Start();
    }

    static void LogIn(TcpClient client, int port)
    {
        using (client)
        {
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            string[] login = (new StreamReader(client.GetStream()).ReadLine() ?? "").Split('\t');
            string user = login[0];
            string password;
            lock (connected)
            {
                bool ok = login.Length > 1 && users.TryGetValue(user, out password) && password == login[1]
                    && (port != 1701 || (login.Length > 2 && login[2] == key)) && connected.Add(user);
                if (!ok)
                {
                    writer.Write("AUTH_FAILED\n");
                    return;
                }
                writer.Write("OK 10.8.0." + ++lastClient + "\n");
            }
            try { while (client.GetStream().Read(new byte[256], 0, 256) > 0) { } }
            catch (IOException) { }
            lock (connected) { connected.Remove(user); }
        }
    }

    static void Serve(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string type = "text/xml", body;
        int status = 200;
        if (request.Url.AbsolutePath == "/getvpn")
        {
            StringBuilder xml = new StringBuilder("<servers>");
            foreach (string[] s in servers)
            {
                xml.Append("<server><name>" + s[1] + "</name><host>" + s[2] + "</host><ip>" + s[3] + "</ip><available>" + s[4] + "</available></server>");
            }
            body = xml.Append("</servers>").ToString();
        }
        else if (request.Url.AbsolutePath == "/checkpass" && request.HttpMethod == "POST")
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in new StreamReader(request.InputStream).ReadToEnd().Split('&'))
            {
                string[] kv = pair.Split('=');
                if (kv.Length == 2) { form[kv[0]] = Uri.UnescapeDataString(kv[1].Replace('+', ' ')); }
            }
            string password;
            bool success = form.ContainsKey("u") && form.ContainsKey("p") && users.TryGetValue(form["u"], out password) && password == form["p"];
            body = "<checkpass><success>" + (success ? "true" : "false") + "</success></checkpass>";
        }
        else if (request.Url.AbsolutePath == "/getconf" && servers.Exists(s => s[2] == request.QueryString["host"]))
        {
            string[] server = servers.Find(s => s[2] == request.QueryString["host"]);
            type = "text/plain";
            body = "client\ndev tun\nproto " + (request.QueryString["proto"] == "tcp" ? "tcp" : "udp") + "\nremote " + server[3] + " 1194\nauth-user-pass\nauth-retry interact\n";
        }
        else if (request.Url.AbsolutePath == "/forgot")
        {
            type = "text/html";
            body = "<html><body><h1>Forgot your password?</h1><p>Write to the provider's support to have it reset.</p></body></html>";
        }
        else
        {
            status = 404;
            type = "text/plain";
            body = "Not found";
        }
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = type;
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
