// Stand-in for the app's catalogue web service (the app guide's short links and the catalogue
// API), for running the app here: a small HTTP server on loopback that the app reaches as its
// proxy (http_proxy), serving the feeds, short links and icons of a data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CatalogServer
{
    public sealed class Server
    {
        private const string SessionCookie = "WNWSESSION";
        private const string CataloguePath = "/wnw4p2/v1.0/portals/";
        private readonly TcpListener listener;
        private readonly string data;
        private readonly TextWriter log;

        private Server(int port, string dataFolder, TextWriter log)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            data = dataFolder;
            this.log = log;
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Serves on 127.0.0.1 (port 0 picks a free one) until stopped, logging each request.
        /// </summary>
        public static Server Start(int port, string dataFolder, TextWriter log)
        {
            var server = new Server(port, dataFolder, log);
            server.listener.Start();
            Task.Run(server.Accept);
            return server;
        }

        public void Stop()
        {
            listener.Stop();
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>
        /// One request a connection: a proxy's absolute address or a plain path with its Host.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                if (request.Length != 3)
                    return;
                string host;
                Uri address = new Uri(request[1].StartsWith("/", StringComparison.Ordinal)
                    ? "http://" + (headers.TryGetValue("Host", out host) ? host : "localhost") + request[1] : request[1]);
                string cookies;
                if (!headers.TryGetValue("Cookie", out cookies))
                    cookies = "";

                string portal = Portal(address.AbsolutePath);
                string file = portal != null ? Path.Combine(data, "feeds", portal + ".xml")
                    : address.AbsolutePath.StartsWith("/icons/", StringComparison.Ordinal) ? Path.Combine(data, "icons", Path.GetFileName(address.AbsolutePath))
                    : null;
                var answer = new StringBuilder();
                byte[] body;
                if (file == null || !File.Exists(file))
                {
                    body = Encoding.ASCII.GetBytes("Not found");
                    answer.Append("HTTP/1.1 404 Not Found\r\nContent-Type: text/plain\r\n");
                }
                else
                {
                    body = File.ReadAllBytes(file);
                    answer.Append("HTTP/1.1 200 OK\r\nContent-Type: " + (portal != null ? "text/xml; charset=utf-8" : "image/png") + "\r\n");
                    // A catalogue answer to a request without a session starts one.
                    if (portal != null && !cookies.Contains(SessionCookie + "="))
                        answer.Append("Set-Cookie: " + SessionCookie + "=" + Guid.NewGuid().ToString("N").Substring(0, 16) + "; Path=/\r\n")
                              .Append("Set-Cookie: WNWPORTAL=" + portal + "; Path=/\r\n");
                }
                answer.Append("Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                lock (log)
                {
                    log.WriteLine(request[0] + " " + address + " cookies: " + (cookies.Length > 0 ? cookies : "none") + " -> " + answer.ToString(9, 3));
                    log.Flush();
                }
                byte[] head = Encoding.ASCII.GetBytes(answer.ToString());
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>
        /// The portal whose catalogue a path asks for: /wnw4p2/v1.0/portals/{portal}/catalogue,
        /// or a short link of links.txt ("PATH PORTAL" lines).
        /// </summary>
        private string Portal(string path)
        {
            if (path.StartsWith(CataloguePath, StringComparison.Ordinal) && path.EndsWith("/catalogue", StringComparison.Ordinal))
            {
                string portal = path.Substring(CataloguePath.Length, path.Length - CataloguePath.Length - "/catalogue".Length);
                return portal.Contains('/') ? null : portal;
            }
            foreach (string line in File.ReadAllLines(Path.Combine(data, "links.txt")))
            {
                string[] parts = line.Split(' ');
                if (parts.Length == 2 && parts[0] == path)
                    return parts[1];
            }
            return null;
        }
    }
}
