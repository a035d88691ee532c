// Stand-in for the Azure Notification Hubs Android binding (WindowsAzure.Messaging), which is not served:
// Register makes the Notification Hubs REST registration call for a GCM token.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Android.Content;

namespace WindowsAzure.Messaging
{
    public class NotificationHub : Java.Lang.Object
    {
        readonly string hubPath, endpoint, keyName, key;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            hubPath = notificationHubPath;
            var parts = connectionString.Split(';').Where(p => p.Contains('=')).ToDictionary(p => p.Split('=', 2)[0], p => p.Split('=', 2)[1]);
            endpoint = "https" + parts["Endpoint"].Substring(2);
            keyName = parts["SharedAccessKeyName"];
            key = parts["SharedAccessKey"];
        }

        public Registration Register(string pnsHandle, params string[] tags)
        {
            var resource = endpoint + hubPath;
            var expiry = DateTimeOffset.UtcNow.AddMinutes(20).ToUnixTimeSeconds();
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key));
            var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(WebUtility.UrlEncode(resource) + "\n" + expiry)));
            var body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><entry xmlns=\"http://www.w3.org/2005/Atom\"><content type=\"application/xml\">" +
                "<GcmRegistrationDescription xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://schemas.microsoft.com/netservices/2010/10/servicebus/connect\">" +
                (tags.Length > 0 ? "<Tags>" + string.Join(",", tags) + "</Tags>" : "") + "<GcmRegistrationId>" + pnsHandle + "</GcmRegistrationId>" +
                "</GcmRegistrationDescription></content></entry>";
            var request = new HttpRequestMessage(HttpMethod.Post, resource + "/registrations/?api-version=2015-01")
            {
                Content = new StringContent(body, Encoding.UTF8, "application/atom+xml")
            };
            request.Headers.TryAddWithoutValidation("Authorization", "SharedAccessSignature sr=" + WebUtility.UrlEncode(resource) +
                "&sig=" + WebUtility.UrlEncode(signature) + "&se=" + expiry + "&skn=" + keyName);
            using var client = new HttpClient();
            client.SendAsync(request).Result.EnsureSuccessStatusCode();
            // The returned registration carries only the handle: the service's reply, with its
            // registration id and tags, is not read, unlike the binding's Registration.
            return new Registration { PNSHandle = pnsHandle };
        }
    }

    public class Registration : Java.Lang.Object
    {
        public string PNSHandle { get; internal set; }
    }
}
