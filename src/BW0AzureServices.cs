/*
 * Sends text messages to Service Bus queues or topics and raw push notifications to notification
 * hubs over the REST interface, each request authorized by a shared access signature built
 * locally. CreateServiceBusMSG reads the serial number and debug switch from BW8utilitys
 * preferences, picks a namespace and credentials from the queue name, and posts one message. All
 * senders get their token from GetSasToken, which reads the instance fields connectionString and
 * serviceNameSpace, so those fields must hold the target's values at the moment it is called. The
 * notification senders swap those fields in just for the token and restore them right after.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Threading.Tasks;

namespace AlvaVel
{
    class BW0AzureServices
    {
        public string SharedAccessKeyName { get; set; }
        public string SharedAccessKey { get; set; }

        private readonly string _queueName = "geo1";

        private readonly string _connectionString = "Endpoint=sb://debugbus.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<debug-bus-key>";
        /// <summary>
        /// connectionString and serviceNameSpace are the working pair read by GetSasToken;
        /// CreateServiceBusMSG overwrites them and they keep those values for later calls on the
        /// same instance.
        /// </summary>
        private string connectionString = "Endpoint=sb://debugbus.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<debug-bus-key>";
        private string queueName = "geo1";
        private string serviceNameSpace = "debugbus";
        private string subscriptionName = "GeoDeviceMonitor";
        private HttpClient httpClient;

        // queue tasks message ServiceBus
        public async Task<bool> CreateServiceBusMSG(string IncommingMSG, string QueueName)
        {
            // A new utility instance per call, so its lock is not shared with any other caller.
            BW8utilitys _utils = new BW8utilitys();
            Boolean SendSwitch = true;

            // Both values come from shared preferences and are null when the key was never saved.
            var SRNummer = await _utils.Vretrieveset("SRNummer");
            var DebSw = await _utils.Vretrieveset("DebugSwitch");

            // Debugmeldung zur Verfügung abschicken
            if (QueueName.Contains("debug"))
            {
                // When either value is null the message is still sent, unprefixed, with whatever
                // connectionString and serviceNameSpace the instance already holds: the debugbus
                // initial values or those left by an earlier call.
                if (SRNummer != null && DebSw != null)
                {
                    // Any stored value containing the character 1 turns debug sending on, so "1"
                    // and "10" both do.
                    if (DebSw.Contains("1"))
                    {
                        SendSwitch = true;
                        IncommingMSG = SRNummer + ": " + IncommingMSG;

                        serviceNameSpace = "debugbus";
                        connectionString = "Endpoint=sb://debugbus.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<debug-bus-key>";
                    }
                    else
                    {
                        SendSwitch = false;
                    }
                }
            }
            else
            {
                // geo1....
                connectionString = "Endpoint=sb://topicbus.servicebus.windows.net/;SharedAccessKeyName=SenderListner;SharedAccessKey=<geo-topic-key>;EntityPath=geo1";
                serviceNameSpace = "topicbus";
            }

            // Checked after the debug branch, so a name containing both "debug" and "emergency"
            // ends with the emergency credentials, though SendSwitch may already have been set
            // false above.
            if (QueueName.Contains("emergency"))
            {
                connectionString = "Endpoint=sb://topicbus.servicebus.windows.net/;SharedAccessKeyName=SendListner;SharedAccessKey=<emergency-topic-key>;EntityPath=emergency";
                serviceNameSpace = "topicbus";
            }

            // With SendSwitch false nothing is posted and the method falls through to return true.
            if (SendSwitch)
            {
                try
                {
                    // DateTime.Now is local time, rendered in the current culture's format, before
                    // the incoming text.
                    var messageString = $"{DateTime.Now}:" + IncommingMSG;

                    var serviceBusPath = "https://" + serviceNameSpace + ".servicebus.windows.net/" + QueueName + "/messages?timeout=60";
                    var mediaType = "application/atom+xml;type=entry;charset=utf-8";
                    // A new HttpClient is made on every send and released when the send is done.
                    using var httpClient = new HttpClient();
                    // The client waits up to five minutes, while the timeout=60 query value is the
                    // server-side limit in seconds.
                    httpClient.Timeout = TimeSpan.FromMinutes(5);
                    // TimeToLive of 30 seconds lets the broker expire the message if nobody
                    // receives it in that time.
                    var brokerProperties = "{ \"State\":\"Active\",\"TimeToLive\":30}";
                    // Must run after the branches above, because the token is signed for the
                    // namespace and key currently in the fields; its resource is the same host and
                    // queue as the post URL.
                    var generatedSasToken = GetSasToken(QueueName);
                    httpClient.DefaultRequestHeaders.Clear();
                    httpClient.DefaultRequestHeaders.Add("Authorization", generatedSasToken);
                    httpClient.DefaultRequestHeaders.Add("BrokerProperties", brokerProperties);
                    httpClient.DefaultRequestHeaders.Add("Priority", "High");

                    var data = new StringContent(messageString, Encoding.UTF8);
                    // Content-Type is a content header, so it is set on the body.
                    data.Headers.ContentType = MediaTypeHeaderValue.Parse(mediaType);

                    {
                        var resp = await httpClient.PostAsync(serviceBusPath, data);
                        var result = await resp.Content.ReadAsStringAsync();
                        // Any non-2xx status, such as 401 for a bad token or 404 for an unknown
                        // queue, reports failure.
                        if (!resp.IsSuccessStatusCode)
                        {
                            return false;
                        }
                    }
                }
                catch (HttpRequestException)
                {
                    return false;
                }
                catch
                {
                    return false;
                }


            }


            // False when the post failed or was refused; a skipped debug message counts as done.
            return true;
        }

        /// <summary>
        /// Builds a Service Bus shared access signature for one entity on the current
        /// serviceNameSpace, using the key name and key parsed out of connectionString.
        /// </summary>
        private string GetSasToken(string resourceName)
        {
            // Each ';'-separated part must contain '=', and the split stops at the first '=' so
            // padding '=' in a base64 key stays in the value; a repeated key name makes
            // ToDictionary throw.
            var rawValues = connectionString.Split(';')
                .Select(element => element.Split(new[] { '=' }, 2))
                .ToDictionary(parts => parts[0], parts => parts[1]);

            // These public properties are overwritten on every token, so after a notification send
            // they hold the hub's key, not the queue's.
            SharedAccessKeyName = rawValues["SharedAccessKeyName"];
            SharedAccessKey = rawValues["SharedAccessKey"];
            var targetUri = "https://" + serviceNameSpace + ".servicebus.windows.net/" + resourceName;

            // Expiry in whole seconds since the Unix epoch, 20 minutes ahead; the int cast holds
            // until the year 2038.
            var expiresOn = (int)(DateTime.UtcNow.AddMinutes(20) - new DateTime(1970, 1, 1)).TotalSeconds;
            var signature = GetSignature(targetUri, SharedAccessKey, expiresOn);
            // The URI and signature are URL-encoded because both can contain characters that are
            // special in a query string, such as ':', '/', '+' and '='.
            return string.Format("SharedAccessSignature sr={0}&sig={1}&se={2}&skn={3}",
                                 WebUtility.UrlEncode(targetUri), WebUtility.UrlEncode(signature), expiresOn, SharedAccessKeyName);
        }

        /// <summary>
        /// Returns the base64 HMAC-SHA256 of the URL-encoded resource URI and the expiry joined by
        /// a newline, keyed with the UTF-8 bytes of the key text.
        /// </summary>
        private static string GetSignature(
            string url,
            string key,
            int expiresOn)
        {
            // The signed text must match the sr and se values in the token exactly, so the same
            // encoding of the same URI is used in both places.
            var encodedUrl = WebUtility.UrlEncode(url) + "\n" + expiresOn;

            var utf8encoding = new UTF8Encoding();
            var secretKeyBytes = utf8encoding.GetBytes(key);
            var encodedUrlBytes = utf8encoding.GetBytes(encodedUrl);
            using (var hmac = new HMACSHA256(secretKeyBytes))
            {
                return Convert.ToBase64String(hmac.ComputeHash(encodedUrlBytes));
            }
        }

        /// <summary>
        /// Pushes the same text to four notification hubs: Windows and Android, each in the paid
        /// and free edition. Returns false if any of the four throws or is refused.
        /// </summary>
        public async Task<bool> SendRawNotificationAsync(string toast)
        {

            string connStlive = "Endpoint=sb://newshub.servicebus.windows.net/;SharedAccessKeyName=ListUndSend2018;SharedAccessKey=<news-hub-key>";

            string AconnStr = "Endpoint=sb://androidhub.servicebus.windows.net/;SharedAccessKeyName=Listen2018;SharedAccessKey=<android-hub-key>";

            string connStrf = "Endpoint=sb://freehub.servicebus.windows.net/;SharedAccessKeyName=ListenundSend;SharedAccessKey=<free-hub-key>";
            string AConnStrf = "Endpoint=sb://androidfreehub.servicebus.windows.net/;SharedAccessKeyName=ListSend2018;SharedAccessKey=<android-free-hub-key>";

            var brokerconn = new BW8ConnectionStringUtility(connStlive);
            var abrokerconn = new BW8ConnectionStringUtility(AconnStr);
            var brokerconnf = new BW8ConnectionStringUtility(connStrf);
            var abrokerconnf = new BW8ConnectionStringUtility(AConnStrf);

             // Set by any hub that throws or answers with a non-success status; the four sends run
             // in turn and one failure does not stop the later ones.
             Boolean errFlag = false;

            String uri = "https://newshub.servicebus.windows.net/newshub/messages/?api-version=2015-04";
            String Auri = "https://androidhub.servicebus.windows.net/androidhub/messages/?api-version=2015-04";
            
            String Furi = "https://freehub.servicebus.windows.net/freehub/messages/?api-version=2015-04";
            String Aurif = "https://androidfreehub.servicebus.windows.net/androidfreehub/messages/?api-version=2015-04";

            // Windows
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // The queue settings are saved and restored around the token call, with no
                    // await in between, so a later CreateServiceBusMSG fallback still finds them.
                    var cS = connectionString;
                    var sN = serviceNameSpace;
                    connectionString = connStlive;
                    serviceNameSpace = "newshub";
                    var generatedSasToken = GetSasToken("newshub");
                    serviceNameSpace = sN;
                    connectionString = cS;
                    var request = new HttpRequestMessage(HttpMethod.Post, uri);
                    request.Content = new StringContent(toast);
                    request.Headers.Add("Authorization", generatedSasToken);
                    request.Headers.Add("ServiceBusNotification-Format", "windows");

                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    // The windows format with wns/raw sends the text as an uninterpreted octet
                    // payload rather than a toast template.
                    request.Headers.Add("X-WNS-Type", "wns/raw");
                    var response = await httpClient.SendAsync(request);
                    var result = await response.Content.ReadAsStringAsync();
                    // An HTTP error status sets errFlag, as exceptions do.
                    if (!response.IsSuccessStatusCode)
                    {
                        errFlag = true;
                    }
                }
            }
            catch
            {
                errFlag = true;
            }

            // Windows free
            try
            {
                // Same steps as the Windows block, against freehub with its own key.
                using (var httpClient = new HttpClient())
                {
                    var cS = connectionString;
                    var sN = serviceNameSpace;
                    connectionString = connStrf;
                    serviceNameSpace = "freehub";
                    var generatedSasToken = GetSasToken("freehub");
                    serviceNameSpace = sN;
                    connectionString = cS;
                    var request = new HttpRequestMessage(HttpMethod.Post, Furi);
                    request.Content = new StringContent(toast);
                    request.Headers.Add("Authorization", generatedSasToken);
                    request.Headers.Add("ServiceBusNotification-Format", "windows");

                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    request.Headers.Add("X-WNS-Type", "wns/raw");
                    var response = await httpClient.SendAsync(request);
                    var result = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        errFlag = true;
                    }
                }
            }
            catch
            {
                errFlag = true;
            }

            // Android
            try
            {
                // Android hubs get the gcm format, which expects a JSON body whose data object is
                // handed to the app.
                using (var httpClient = new HttpClient())
                {
                    var cS = connectionString;
                    var sN = serviceNameSpace;
                    connectionString = AconnStr;
                    serviceNameSpace = "androidhub";
                    var generatedSasToken = GetSasToken("androidhub");
                    serviceNameSpace = sN;
                    connectionString = cS;
                    // The toast text is escaped as a JSON string, so a quote or backslash in it
                    // keeps the payload valid.
                    var payload = "{\"data\":{\"message\":\"" + HttpUtility.JavaScriptStringEncode(toast) + "\"}}";

                    var request = new HttpRequestMessage(HttpMethod.Post, Auri);

                    request.Content = new StringContent(payload);
                    request.Headers.Add("Authorization", generatedSasToken);
                    request.Headers.Add("ServiceBusNotification-Format", "gcm");

                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    var response = await httpClient.SendAsync(request);
                    var result = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        errFlag = true;
                    }
                }
            }
            catch
            {
                errFlag = true;
            }

            // Android free
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var cS = connectionString;
                    var sN = serviceNameSpace;
                    connectionString = AConnStrf;
                    serviceNameSpace = "androidfreehub";
                    var generatedSasToken = GetSasToken("androidfreehub");
                    serviceNameSpace = sN;
                    connectionString = cS;
                    // Same JSON wrapping as the Android block, so both Android hubs receive
                    // identical payloads.
                    var payload = "{\"data\":{\"message\":\"" + HttpUtility.JavaScriptStringEncode(toast) + "\"}}";

                    var request = new HttpRequestMessage(HttpMethod.Post, Aurif);

                    request.Content = new StringContent(payload);
                    request.Headers.Add("Authorization", generatedSasToken);
                    request.Headers.Add("ServiceBusNotification-Format", "gcm");

                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    var response = await httpClient.SendAsync(request);
                    var result = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        errFlag = true;
                    }
                }
            }
            catch
            {
                errFlag = true;
            }

            // True only when all four sends completed with a success status.
            if (errFlag == true)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// The same send as SendRawNotificationAsync, to the two paid hubs only: Windows and
        /// Android. Returns false if either throws or is refused.
        /// </summary>
        public async Task<bool> SendRawNotificationPremiumAsync(string toast)
        {
            string connStlive = "Endpoint=sb://newshub.servicebus.windows.net/;SharedAccessKeyName=ListUndSend2018;SharedAccessKey=<news-hub-key>";
            string AconnStr = "Endpoint=sb://androidhub.servicebus.windows.net/;SharedAccessKeyName=Listen2018;SharedAccessKey=<android-hub-key>";

            // Both sends are awaited in turn before combining, so the Android send still happens
            // when the Windows one fails.
            bool wFlag = await SendToHubAsync("newshub", connStlive, "windows", toast);
            bool aFlag = await SendToHubAsync("androidhub", AconnStr, "gcm", "{\"data\":{\"message\":\"" + HttpUtility.JavaScriptStringEncode(toast) + "\"}}");
            return wFlag && aFlag;
        }

        /// <summary>
        /// Posts one notification to one hub, signed like the sends above; false if it throws or
        /// the hub refuses it.
        /// </summary>
        private async Task<bool> SendToHubAsync(string hub, string hubConnectionString, string format, string payload)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var cS = connectionString;
                    var sN = serviceNameSpace;
                    connectionString = hubConnectionString;
                    serviceNameSpace = hub;
                    // Same save, swap and restore of the shared fields as in
                    // SendRawNotificationAsync, so the queue settings survive.
                    var generatedSasToken = GetSasToken(hub);
                    serviceNameSpace = sN;
                    connectionString = cS;
                    // The hub name serves as both namespace host and hub path, so it only fits
                    // hubs where the two are equal.
                    var request = new HttpRequestMessage(HttpMethod.Post, "https://" + hub + ".servicebus.windows.net/" + hub + "/messages/?api-version=2015-04");
                    request.Content = new StringContent(payload);
                    request.Headers.Add("Authorization", generatedSasToken);
                    request.Headers.Add("ServiceBusNotification-Format", format);
                    // Any format other than "windows" is posted as JSON, as gcm requires.
                    if (format == "windows")
                    {
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        request.Headers.Add("X-WNS-Type", "wns/raw");
                    }
                    else
                    {
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    }
                    var response = await httpClient.SendAsync(request);
                    var result = await response.Content.ReadAsStringAsync();
                    // The response body is read before the status is checked, so a failure while
                    // reading it also returns false through the catch.
                    return response.IsSuccessStatusCode;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
