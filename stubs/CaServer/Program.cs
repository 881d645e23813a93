// Stand-in for the vendor's CA web service, https://ca.certservice.example/rest/<endpoint>, that
// RenroLor's WebConnect posts to (the real service cannot be had): an HTTPS server with Basic
// authentication that answers each form post with a JSON object. The endpoints' work is in
// CaService.cs.
//
// Usage: mono CaServer.exe <data folder> [--port N] [--hosts]
//   The folder keeps the stand-in CA (ca.pfx, and ca.pem to make trusted: cert-sync --user ca.pem),
//   the TLS certificate for www.vendor.example (tls.pfx), the accepted account (account, one line
//   "user:password"), the update packages (files/<version>.<ext>) and the record of calls (calls.log).
//   The port is 443 unless given (0 picks a free one). --hosts adds a line pointing
//   ca.certservice.example at this machine's localhost address to /etc/hosts, and removes it on exit.
//   Prints "listening <port>" when ready; stops when its standard input closes or on Ctrl+C.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;

namespace CaServer
{
    public static class Program
    {
        private const string HostName = "ca.certservice.example";
        private const string HostsFile = "/etc/hosts";
        private static string hostsLine;

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: CaServer.exe <data folder> [--port N] [--hosts]");
                return 2;
            }
            int i = Array.IndexOf(args, "--port");
            int port = i > 0 ? int.Parse(args[i + 1]) : 443;
            var service = new CaService(args[0]);

            IPAddress address = Dns.GetHostAddresses("localhost").First(a => a.AddressFamily == AddressFamily.InterNetwork);
            var listener = new TcpListener(address, port);
            listener.Start();
            if (args.Contains("--hosts"))
                AddHostsEntry(address);
            var accept = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(client, service));
                }
            });
            accept.IsBackground = true;
            accept.Start();
            Console.WriteLine("listening " + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.CancelKeyPress += (s, e) => RemoveHostsEntry();

            while (Console.In.ReadLine() != null) { }
            RemoveHostsEntry();
            listener.Stop();
            return 0;
        }

        private static void AddHostsEntry(IPAddress address)
        {
            string text = File.ReadAllText(HostsFile);
            hostsLine = address + " " + HostName + " # CaServer stand-in";
            File.AppendAllText(HostsFile, (text.Length == 0 || text.EndsWith("\n") ? "" : "\n") + hostsLine + "\n");
        }

        private static void RemoveHostsEntry()
        {
            if (hostsLine == null)
                return;
            var lines = File.ReadAllLines(HostsFile).Where(l => l != hostsLine);
            File.WriteAllText(HostsFile, string.Join("\n", lines) + "\n");
            hostsLine = null;
        }

        /// <summary>
        /// One TLS connection: HTTP/1.1 requests with Content-Length bodies, kept alive until the
        /// client closes it.
        /// </summary>
        private static void Serve(TcpClient client, CaService service)
        {
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(service.TlsCertificate, false, SslProtocols.Tls12, false);
                    string requestLine;
                    while (!string.IsNullOrEmpty(requestLine = ReadLine(ssl)))
                    {
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        for (string h; !string.IsNullOrEmpty(h = ReadLine(ssl));)
                        {
                            int colon = h.IndexOf(':');
                            if (colon > 0)
                                headers[h.Substring(0, colon).Trim()] = h.Substring(colon + 1).Trim();
                        }
                        string value;
                        if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                            Write(ssl, "HTTP/1.1 100 Continue\r\n\r\n");
                        int length = headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0;
                        var body = new byte[length];
                        for (int read = 0, n; read < length; read += n)
                            if ((n = ssl.Read(body, read, length - read)) <= 0)
                                return;

                        string[] parts = requestLine.Split(' ');
                        headers.TryGetValue("Authorization", out value);
                        int status;
                        byte[] reply = Encoding.UTF8.GetBytes(service.Handle(parts[0], parts.Length > 1 ? parts[1] : "", value, Encoding.UTF8.GetString(body), out status));
                        Write(ssl, "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 401 ? " Unauthorized" : " Not Found") + "\r\n"
                            + (status == 401 ? "WWW-Authenticate: Basic realm=\"ca\"\r\n" : "")
                            + "Content-Type: application/json; charset=utf-8\r\nContent-Length: " + reply.Length + "\r\n\r\n");
                        ssl.Write(reply);
                        ssl.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                    return line.Count == 0 ? null : Encoding.ASCII.GetString(line.ToArray());
                line.Add((byte)b);
            }
            return Encoding.ASCII.GetString(line.ToArray()).TrimEnd('\r');
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
