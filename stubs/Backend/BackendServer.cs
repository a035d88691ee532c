// Stand-in of the real servers (Azure Service Bus, Azure Notification Hubs, the AppSender web backend,
// the RSS feed hosts) for local runs and tests.
//
// How to use it:
//   using var backend = BackendServer.Start();            // listens on 127.0.0.1, ephemeral port
//   HttpClient.DefaultProxy = backend.Proxy;              // HttpClient sends CONNECT host:443 to it
//   WebRequest.DefaultWebProxy = backend.Proxy;           // the same for WebClient / WebRequest
// (or HTTPS_PROXY=http://127.0.0.1:PORT in the environment of the process). The client must trust the
// backend's self-signed test certificate: SSL_CERT_FILE must name BackendServer.CertificateFile
// (backend-cert.pem) in the environment when the client process STARTS; setting it later has no effect.
// No certificate callback is needed. Every request handled is printed as one line on Log:
//   BACKEND <METHOD> <host><path+query> <body>
// The stored state (queue messages, notifications, registrations) can be read with Messages(),
// Notifications and Registrations. What each server does is in Services.cs.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace AlvaVel.Backend
{
    public record Notification(string Hub, string Format, string Body);

    public record Registration(string Hub, string Body);

    public sealed partial class BackendServer : IDisposable
    {
        readonly TcpListener listener;
        readonly X509Certificate2 certificate;
        readonly List<TcpClient> connections = new List<TcpClient>();
        readonly object gate = new object();

        public int Port { get; }
        public IWebProxy Proxy { get; }
        public TextWriter Log { get; set; } = Console.Out;

        public static string CertificateFile => Path.Combine(AppContext.BaseDirectory, "backend-cert.pem");
        static string KeyFile => Path.Combine(AppContext.BaseDirectory, "backend-key.pem");
        static string DataFolder => Path.Combine(AppContext.BaseDirectory, "data");

        BackendServer(int port)
        {
            // SslStream on Linux needs the key in a PKCS12-loaded certificate, not the PEM-loaded one.
            using (var pem = X509Certificate2.CreateFromPemFile(CertificateFile, KeyFile))
                certificate = X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Proxy = new WebProxy("http://127.0.0.1:" + Port);
        }

        public static BackendServer Start(int port = 0)
        {
            var server = new BackendServer(port);
            new Thread(server.AcceptLoop) { IsBackground = true, Name = "Backend accept" }.Start();
            return server;
        }

        public void Dispose()
        {
            listener.Stop();
            lock (gate)
            {
                foreach (var c in connections) c.Close();
                connections.Clear();
            }
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; } // listener stopped
                lock (gate) connections.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true, Name = "Backend connection" }.Start();
            }
        }

        // One client connection: a CONNECT tunnel with TLS and keep-alive requests inside, or a plain
        // proxy request, which gets 404.
        void Serve(TcpClient client)
        {
            try
            {
                Stream stream = client.GetStream();
                var request = ReadRequest(stream, "");
                if (request == null) return;
                if (request.Method != "CONNECT")
                {
                    Write(stream, Handled(request, () => Response.NotFound));
                    return;
                }
                string tunnelHost = request.Target.Split(':')[0].ToLowerInvariant();
                Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                var ssl = new SslStream(stream);
                ssl.AuthenticateAsServer(certificate, false, false);
                while ((request = ReadRequest(ssl, tunnelHost)) != null)
                {
                    Write(ssl, Handled(request, () => Handle(request)));
                    if (request.Header("Connection").Equals("close", StringComparison.OrdinalIgnoreCase)) break;
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException) { }
            catch (Exception e)
            {
                WriteLog("BACKEND ERROR " + e.GetType().Name + ": " + e.GetBaseException().Message);
            }
            finally
            {
                lock (gate) connections.Remove(client);
                client.Close();
            }
        }

        byte[] Handled(Request request, Func<Response> handler)
        {
            string body = request.Text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
            if (body.Length > 300) body = body.Substring(0, 300) + "...";
            string url = request.Target.StartsWith('/') ? request.Host + request.Target : request.Target;
            WriteLog(("BACKEND " + request.Method + " " + url + " " + body).TrimEnd());
            return handler().ToBytes();
        }

        void WriteLog(string line)
        {
            lock (gate) Log?.WriteLine(line);
        }

        static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        // Reads one HTTP/1.1 request (head and body); null at the end of the stream.
        static Request ReadRequest(Stream stream, string tunnelHost)
        {
            string line = ReadLine(stream);
            while (line == "") line = ReadLine(stream);
            if (line == null) return null;
            string[] parts = line.Split(' ');
            var request = new Request { Method = parts[0].ToUpperInvariant(), Target = parts.Length > 1 ? parts[1] : "/" };
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            string host = request.Header("Host");
            request.Host = (host != "" ? host.Split(':')[0] : tunnelHost).ToLowerInvariant();
            if (request.Header("Expect").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            var body = new MemoryStream();
            if (request.Header("Transfer-Encoding").Contains("chunked", StringComparison.OrdinalIgnoreCase))
            {
                int size;
                while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
                {
                    body.Write(ReadBytes(stream, size));
                    ReadLine(stream);
                }
                while (!string.IsNullOrEmpty(ReadLine(stream))) { } // trailers
            }
            else if (int.TryParse(request.Header("Content-Length"), out int length) && request.Method != "CONNECT")
            {
                body.Write(ReadBytes(stream, length));
            }
            request.Body = body.ToArray();
            return request;
        }

        static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0) return bytes.Count == 0 ? null : Encoding.Latin1.GetString(bytes.ToArray());
                bytes.Add((byte)b);
            }
            return Encoding.Latin1.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        static byte[] ReadBytes(Stream stream, int count)
        {
            var bytes = new byte[count];
            stream.ReadExactly(bytes, 0, count);
            return bytes;
        }

        sealed class Request
        {
            public string Method, Target, Host;
            public byte[] Body;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : "";
            public string Text => Encoding.UTF8.GetString(Body);
            public string Path => Target.Split('?')[0];
            public string Query => Target.Contains('?') ? Target.Substring(Target.IndexOf('?') + 1) : "";
        }

        sealed record Response(int Status, string ContentType, byte[] Body)
        {
            public static Response NotFound => Text(404, "Not Found");

            public static Response Text(int status, string text, string type = "text/plain; charset=utf-8") =>
                new Response(status, type, Encoding.UTF8.GetBytes(text));

            public byte[] ToBytes()
            {
                string reason = Status switch
                {
                    200 => "OK", 201 => "Created", 204 => "No Content", 400 => "Bad Request", 404 => "Not Found", _ => "Status"
                };
                string head = "HTTP/1.1 " + Status + " " + reason + "\r\nContent-Type: " + ContentType +
                              "\r\nContent-Length: " + Body.Length + "\r\n\r\n";
                return Encoding.ASCII.GetBytes(head).Concat(Body).ToArray();
            }
        }
    }
}
