// Stand-in of the real servers (Azure Service Bus, Azure Notification Hubs, the AppSender web backend,
// the RSS feed hosts) for local runs and tests: what each server does with a request, and what it keeps.
using System.Security;
using System.Xml;
using System.Xml.Linq;

namespace AlvaVel.Backend
{
    public sealed partial class BackendServer
    {
        readonly Dictionary<string, Queue<(string Body, string Type)>> queues = new Dictionary<string, Queue<(string, string)>>();
        readonly List<Notification> notifications = new List<Notification>();
        readonly List<Registration> registrations = new List<Registration>();
        readonly Dictionary<string, Position> positions = new Dictionary<string, Position>();
        int registrationCount;

        record Position(string Lalitude, string Longitude, string Allow, string Date);

        /// <summary>Bodies of the messages waiting in a Service Bus queue, oldest first (a copy).</summary>
        public List<string> Messages(string serviceNamespace, string entity)
        {
            lock (gate) return Queue(serviceNamespace, entity).Select(m => m.Body).ToList();
        }

        public List<Notification> Notifications { get { lock (gate) return notifications.ToList(); } }

        public List<Registration> Registrations { get { lock (gate) return registrations.ToList(); } }

        Queue<(string Body, string Type)> Queue(string serviceNamespace, string entity)
        {
            string key = (serviceNamespace + "/" + entity).ToLowerInvariant();
            if (!queues.TryGetValue(key, out var queue)) queues[key] = queue = new Queue<(string, string)>();
            return queue;
        }

        Response Handle(Request r)
        {
            if (r.Host.EndsWith(".servicebus.windows.net") || r.Host.EndsWith(".servicebus.example"))
                return ServiceBus(r.Host.Split('.')[0], r);
            if (r.Host == "www.app-backend.example")
                return AppSender(r);
            return DataFile(r);
        }

        // The queues the app's namespaces hold; a send to another entity is refused (404), as on Azure.
        static readonly string[] Entities = { "geo1", "emergency", "debug" };

        // Service Bus (REST send and receive-and-delete) and Notification Hubs (send, registration),
        // namespace = first label of the host. A POST to /{x}/messages with the
        // ServiceBusNotification-Format header is a hub notification, without it a queue message.
        Response ServiceBus(string ns, Request r)
        {
            string[] p = r.Path.Trim('/').Split('/');
            if (r.Method == "POST" && p.Length == 2 && p[1] == "messages")
            {
                string format = r.Header("ServiceBusNotification-Format");
                if (format == "" && !Entities.Contains(p[0].ToLowerInvariant())) return Response.Text(404, "MessagingEntityNotFound");
                lock (gate)
                {
                    if (format != "") notifications.Add(new Notification(p[0], format, r.Text));
                    else Queue(ns, p[0]).Enqueue((r.Text, r.Header("Content-Type")));
                }
                return Response.Text(201, "");
            }
            if (r.Method == "DELETE" && p.Length == 3 && p[1] == "messages" && p[2] == "head")
            {
                lock (gate)
                {
                    var queue = Queue(ns, p[0]);
                    if (queue.Count == 0) return Response.Text(204, "");
                    var (body, type) = queue.Dequeue();
                    return Response.Text(200, body, type != "" ? type : "text/plain; charset=utf-8");
                }
            }
            if (r.Method == "POST" && p.Length == 2 && p[1] == "registrations")
                return Register(p[0], r);
            return Response.NotFound;
        }

        // Creates a registration: the Atom entry holds a GcmRegistrationDescription (or
        // FcmV1RegistrationDescription); the answer echoes it with an ETag and a new RegistrationId.
        Response Register(string hub, Request r)
        {
            XElement description = null;
            try
            {
                description = XDocument.Parse(r.Text).Descendants()
                    .FirstOrDefault(e => e.Name.LocalName.EndsWith("RegistrationDescription"));
            }
            catch (XmlException) { }
            if (description == null) return Response.Text(400, "No RegistrationDescription in the request.");
            string id;
            lock (gate)
            {
                registrations.Add(new Registration(hub, r.Text));
                id = (++registrationCount).ToString();
            }
            XNamespace xn = description.Name.Namespace;
            description.Elements().Where(e => e.Name.LocalName is "ETag" or "ExpirationTime" or "RegistrationId").Remove();
            description.AddFirst(new XElement(xn + "ETag", "1"),
                                 new XElement(xn + "ExpirationTime", "9999-12-31T23:59:59.9999999Z"),
                                 new XElement(xn + "RegistrationId", id));
            return Response.Text(200, description.Document.ToString(), "application/atom+xml;type=entry;charset=utf-8");
        }

        // AppSender: default.aspx stores a device's last position, requester.aspx answers with it in the
        // tag form the app parses (searching from index 1, so the tags never start at index 0).
        Response AppSender(Request r)
        {
            var q = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in r.Query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) q[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            if (!q.TryGetValue("DeviceID", out string device)) return Response.NotFound;
            string page = r.Path.ToLowerInvariant();
            if (r.Method == "POST" && page == "/appsender/default.aspx")
            {
                var position = new Position(q.GetValueOrDefault("Lalitude", "0"), q.GetValueOrDefault("Longitude", "0"),
                                            q.GetValueOrDefault("Allow", "1"), DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                lock (gate) positions[device] = position;
                return Response.Text(200, "OK");
            }
            if (r.Method == "GET" && page == "/appsender/requester.aspx")
            {
                Position p;
                lock (gate) positions.TryGetValue(device, out p);
                string entry = p == null || p.Allow == "0"
                    ? "<Lalitude>0</Lalitude><Longitude>0</Longitude><Date>KEIN EINTRAG</Date>"
                    : "<Lalitude>" + SecurityElement.Escape(p.Lalitude) + "</Lalitude><Longitude>" +
                      SecurityElement.Escape(p.Longitude) + "</Longitude><Date>" + p.Date + "</Date>";
                return Response.Text(200, "<?xml version=\"1.0\"?><Result><DeviceID>" + SecurityElement.Escape(device) +
                                          "</DeviceID>" + entry + "</Result>", "text/xml; charset=utf-8");
            }
            return Response.NotFound;
        }

        // Feeds and pictures: GET https://{host}{path}[?{query}] is served from the file
        // data/{host}{path}[_{query}], where '?', '&' and '=' in path and query are replaced by '_', e.g.
        // https://www.emergency-app.example/index.php/allgemeines/29-eilnachricht?format=feed&type=rss
        //   -> data/www.emergency-app.example/index.php/allgemeines/29-eilnachricht_format_feed_type_rss
        // .png files are image/png, .html text/html, all others (the feeds) application/rss+xml.
        Response DataFile(Request r)
        {
            string name = r.Target.Replace('?', '_').Replace('&', '_').Replace('=', '_').TrimStart('/');
            string file = Path.Combine(DataFolder, r.Host, name);
            if (r.Method != "GET" || name.Contains("..") || r.Host == "" || !File.Exists(file)) return Response.NotFound;
            string type = file.EndsWith(".png") ? "image/png"
                        : file.EndsWith(".html") ? "text/html; charset=utf-8"
                        : "application/rss+xml; charset=utf-8";
            return new Response(200, type, File.ReadAllBytes(file));
        }
    }
}
