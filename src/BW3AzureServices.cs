/*
 * Sends text to Azure Service Bus queues or topics and to notification hubs through their REST
 * interfaces. It also reads and writes string settings in Android shared preferences.
 * CreateServiceBusMSG reads two settings through BW3utilitys and picks a namespace and connection
 * string from the queue name. It then posts the message with a token from GetSasToken, which takes
 * the key name and key from the connectionString field and signs the resource URI with
 * GetSignature. SendRawNotificationAsync reuses GetSasToken by swapping the connectionString and
 * serviceNameSpace fields for each hub, so every send reads those two fields as shared state.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Text;
using System.Web;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Android.App;

using AlvaVel;

namespace AlvaVel
{
    internal class BW3AzureServices
    {
        private System.Net.Http.HttpClient httpClient;
        /// <summary>
        /// Set as a side effect each time GetSasToken parses a connection string, so they hold the
        /// key name and key from the most recent token.
        /// </summary>
        public string SharedAccessKeyName { get; set; }
        public string SharedAccessKey { get; set; }
        private readonly string _queueName = "geo1";
        private readonly string _connectionString = "Endpoint=sb://geobusns.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<shared-access-key>";
        /// <summary>
        /// GetSasToken signs with this field and serviceNameSpace. CreateServiceBusMSG overwrites
        /// both for non-debug queues, and the new values stay in place for later calls on the same
        /// instance.
        /// </summary>
        private string connectionString = "Endpoint=sb://geobusns.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<shared-access-key>";
        private string queueName = "geo1";
        private string serviceNameSpace = "geobusns";
        private string subscriptionName = "GeoDeviceMonitor";

        /// <summary>
        /// Returns false when the request fails or is refused, true when it is sent or skipped.
        /// Queue names containing "debug" are sent only when DebugSwitch contains "1", and then
        /// the SRNummer setting is prefixed to the message. If either setting is missing, the
        /// debug message is sent without a prefix.
        /// </summary>
        public async Task<bool> CreateServiceBusMSG(string IncommingMSG, string QueueName)
        {
            BW3utilitys _utils = new BW3utilitys();
            bool SendSwitch = true;
            // Both settings come back null when the key was never saved. They are read before the
            // queue name is checked, so every call touches shared preferences.
            string SRNummer = await _utils.Vretrieveset("SRNummer");
            string DebugSwitch = await _utils.Vretrieveset("DebugSwitch");
           
            // A null QueueName throws here, outside the try, so the exception reaches the caller
            // instead of becoming false.
            if(QueueName.Contains("debug"))
            {
                if(SRNummer != null && DebugSwitch != null)
                { 
                    if (DebugSwitch.Contains("1"))
                    {
                        SendSwitch = true;
                        IncommingMSG = SRNummer + ": " + IncommingMSG;
                    }
                    else
                    {
                        SendSwitch = false;
                    }
                }
            }
            else
            {
                // Any queue name without "debug" switches to the topic namespace. The debug path
                // keeps whatever the fields hold: the initial values, or those an earlier
                // non-debug call stored.
                connectionString = "Endpoint=sb://topicns.servicebus.windows.net/;SharedAccessKeyName=SenderListner;SharedAccessKey=<shared-access-key>;EntityPath=geo1";
                serviceNameSpace = "topicns";
            }
            
            // This is checked after the debug test, so a name containing both "debug" and
            // "emergency" still gets the emergency connection. The URI below still uses QueueName
            // as the entity path.
            if (QueueName.Contains("emergency"))
            {
                connectionString = "Endpoint=sb://topicns.servicebus.windows.net/;SharedAccessKeyName=SendListner;SharedAccessKey=<shared-access-key>;EntityPath=emergency";
                serviceNameSpace = "topicns";
            }
            
            //to get the Sas Token we require resource url & your access key

            if (SendSwitch == true)
            {
                try
                {
                    // The local time, in the current culture's default format, is followed by a
                    // colon and then the text, for example "time:SR: text" when a debug prefix was
                    // added.
                    string Msg = string.Format("{0}:",DateTime.Now) + IncommingMSG;
                    // timeout=60 is the server-side wait in seconds; the client timeout set below
                    // is five minutes.
                    string uri = "https://" + serviceNameSpace + ".servicebus.windows.net/" + QueueName + "/messages?timeout=60";
                    string contentType = "application/atom+xml;type=entry;charset=utf-8";

                    using var httpClient = new HttpClient();
                    httpClient.Timeout = TimeSpan.FromMinutes(5);
                    // BrokerProperties carries message properties for the REST send. TimeToLive is
                    // in seconds, so the message expires after 30 seconds unread.
                    string brokerProperties = "{ \"State\":\"Active\",\"TimeToLive\":30}";
                    // The token is built from the current fields, so it must come after the
                    // namespace selection above or it would be signed for the wrong namespace.
                    var SaSToken = GetSasToken(QueueName);
                    httpClient.DefaultRequestHeaders.Clear();
                    httpClient.DefaultRequestHeaders.Add("Authorization", SaSToken);
                    httpClient.DefaultRequestHeaders.Add("BrokerProperties", brokerProperties);
                    httpClient.DefaultRequestHeaders.Add("Priority", "High");

                    var content = new StringContent(Msg, Encoding.UTF8);
                    // Content-Type is a content header, so it is set on the body.
                    content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                    // An error status or an exception makes the result false.
                    var response = await httpClient.PostAsync(uri, content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode) { return false; }
                }
                catch (HttpRequestException)
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }
        string GetSasToken(string resourceName)
        {
            var serviceNamespaceConnectionString = connectionString;
            // Each part is split at its first '=' only, because Base64 keys can end in '='. A part
            // without '=', such as an empty one after a trailing semicolon, throws, and a repeated
            // key name throws in ToDictionary.
            var dictionary =
                serviceNamespaceConnectionString.Split(';')
                .ToDictionary(k => k.Split(new char[] { '=' }, 2)[0],
                             v => v.Split(new char[] { '=' }, 2)[1]);

            // Only these two keys are read. Endpoint and EntityPath are ignored, since the
            // namespace and resource come from serviceNameSpace and resourceName. A missing key
            // throws KeyNotFoundException.
            SharedAccessKeyName = dictionary["SharedAccessKeyName"];
            SharedAccessKey = dictionary["SharedAccessKey"];

            string resourceUri = "https://" + serviceNameSpace + ".servicebus.windows.net/" + resourceName;
            // Expiry is in Unix seconds, twenty minutes ahead: if now is 1,700,000,000 seconds
            // after 1970, the token expires at 1,700,001,200.
            int expiry = (int)DateTime.UtcNow.AddMinutes(20).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            string signature = GetSignature(resourceUri, SharedAccessKey, expiry);
            // The signature is Base64 and can contain '+', '/' and '=', so it is URL-encoded along
            // with the resource URI.
            return string.Format("SharedAccessSignature sr={0}&sig={1}&se={2}&skn={3}",
                WebUtility.UrlEncode(resourceUri),
                WebUtility.UrlEncode(signature),
                expiry,
                SharedAccessKeyName);
        }

        /// <summary>
        /// Computes HMAC-SHA256 over the URL-encoded URI, a newline and the expiry, keyed with the
        /// UTF-8 bytes of the key string as given rather than Base64-decoded. The token must carry
        /// the same URI and expiry for the signature to match.
        /// </summary>
        static string GetSignature(string url, string key, int expiry)
        {
            string stringToSign = WebUtility.UrlEncode(url) + "\n" + expiry;
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] keyByte = encoding.GetBytes(key);
            byte[] messageBytes = encoding.GetBytes(stringToSign);
            using (var hmacsha256 = new HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                return Convert.ToBase64String(hashmessage);
            }
        }
        
        /// <summary>
        /// Posts the text to four notification hubs: two as raw WNS and two as GCM JSON. Each hub
        /// has its own try, so one failure does not stop the others. Returns false if any attempt
        /// threw or was refused.
        /// </summary>
        public async Task<bool> SendRawNotificationAsync(String toast)
        {
            string Iconnstr="Endpoint=sb://hubone.servicebus.windows.net/;SharedAccessKeyName=ListUndSend2018;SharedAccessKey=<shared-access-key>";
            string AconnStr = "Endpoint=sb://hubthree.servicebus.windows.net/;SharedAccessKeyName=Listen2018;SharedAccessKey=<shared-access-key>";
            string connStrf = "Endpoint=sb://hubtwo.servicebus.windows.net/;SharedAccessKeyName=ListenundSend;SharedAccessKey=<shared-access-key>";
            string AConnStrf = "Endpoint=sb://hubfour.servicebus.windows.net/;SharedAccessKeyName=ListSend2018;SharedAccessKey=<shared-access-key>";
            var Iconn = new Common.ConnectionStringUtility(Iconnstr);
            var Aconn = new Common.ConnectionStringUtility(AconnStr);
            var conn = new Common.ConnectionStringUtility(connStrf);
            var Aconnf = new Common.ConnectionStringUtility(AConnStrf);
            bool errFlag = false;
            string Iuri = "https://hubone.servicebus.windows.net/hubone/messages/?api-version=2015-04";
            string Auri = "https://hubthree.servicebus.windows.net/hubthree/messages/?api-version=2015-04";
            string Furi = "https://hubtwo.servicebus.windows.net/hubtwo/messages/?api-version=2015-04";
            string Aurif = "https://hubfour.servicebus.windows.net/hubfour/messages/?api-version=2015-04";
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // The fields are swapped so GetSasToken signs with this hub's key and
                    // namespace, then put back. If GetSasToken throws, the restore lines are
                    // skipped and the fields keep the hub values.
                    var tConnectionString=connectionString;
                    var tserviceNameSpace = serviceNameSpace;
                    connectionString = Iconnstr;
                    serviceNameSpace = "hubone";
                    var SaSTokeni = GetSasToken("hubone");
                    serviceNameSpace = tserviceNameSpace;
                    connectionString = tConnectionString;
                    // The "windows" format with wns/raw and octet-stream sends the text unchanged
                    // as a raw payload to WNS registrations.
                    var requesti = new HttpRequestMessage(HttpMethod.Post, Iuri);
                    requesti.Content = new StringContent(toast);
                    requesti.Headers.Add("Authorization", SaSTokeni);
                    requesti.Headers.Add("ServiceBusNotification-Format", "windows");
                   
                    requesti.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    requesti.Headers.Add("X-WNS-Type", "wns/raw");
                    var response = await httpClient.SendAsync(requesti);
                    var result = await response.Content.ReadAsStringAsync();
                    // A non-success status code sets errFlag.
                    if (!response.IsSuccessStatusCode) { errFlag = true;  }
                }
            }
            catch
            {
                errFlag = true;
            }
            // Same raw WNS request to the second hub. errFlag only ever becomes true, so a later
            // success does not clear an earlier failure.
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var tConnectionString = connectionString;
                    var tserviceNameSpace = serviceNameSpace;
                    connectionString = connStrf;
                    serviceNameSpace = "hubtwo";
                    var SaSToken = GetSasToken("hubtwo");
                    serviceNameSpace = tserviceNameSpace;
                    connectionString = tConnectionString;
                    var request = new HttpRequestMessage(HttpMethod.Post, Furi);
                    request.Content = new StringContent(toast);
                    request.Headers.Add("Authorization", SaSToken);
                    request.Headers.Add("ServiceBusNotification-Format", "windows");
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    request.Headers.Add("X-WNS-Type", "wns/raw");
                    var response = await httpClient.SendAsync(request);
                    var result = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode) { errFlag = true; }
                }
            }
            catch
            {
                errFlag = true;
            }

            try
            {
                using (var httpClient = new HttpClient())
                {
                    var tConnectionString = connectionString;
                    var tserviceNameSpace = serviceNameSpace;
                    connectionString = AconnStr;
                    serviceNameSpace = "hubthree";
                    var SaSToken = GetSasToken("hubthree");
                    serviceNameSpace = tserviceNameSpace;
                    connectionString = tConnectionString;
                    // The text is escaped as a JSON string, so a quote or backslash keeps it valid.
                    string SToast = @"{""data"":{""message"":""" + HttpUtility.JavaScriptStringEncode(toast) + @"""}}";
                    var request = new HttpRequestMessage(HttpMethod.Post, Auri);
                    // For a toast of say "hi" the body is {"data":{"message":"say \"hi\""}}.
                    request.Content = new StringContent(SToast);
                    request.Headers.Add("Authorization", SaSToken);
                    // The "gcm" format delivers this JSON as the GCM payload, with the text under
                    // data.message.
                    request.Headers.Add("ServiceBusNotification-Format", "gcm");
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    var response = await httpClient.SendAsync(request);
                    var result = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode) { errFlag = true;  }
                }
            }
            catch
            {
                errFlag = true;
            }
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var tConnectionString = connectionString;
                    var tserviceNameSpace = serviceNameSpace;
                    connectionString = AConnStrf;
                    serviceNameSpace = "hubfour";
                    var SaSToken = GetSasToken("hubfour");
                    serviceNameSpace = tserviceNameSpace;
                    connectionString = tConnectionString;
                    // Same JSON payload and GCM format for the fourth hub, with the fields swapped
                    // the same way as above.
                    string SToast = @"{""data"":{""message"":""" + HttpUtility.JavaScriptStringEncode(toast) + @"""}}";
                    var request = new HttpRequestMessage(HttpMethod.Post, Aurif);
                    request.Content = new StringContent(SToast);
                    request.Headers.Add("Authorization", SaSToken);
                    request.Headers.Add("ServiceBusNotification-Format", "gcm");
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    var response = await httpClient.SendAsync(request);
                    var result = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode) { errFlag = true; }
                }
            }
            catch
            {
                errFlag = true;
            }
            // True only when all four requests completed with a success status.
            if(errFlag) { return false; }
            return true;
        }

    }
    /// <summary>
    /// Stores string settings in the shared preferences file NEUSP, opened in multi-process mode.
    /// Each read and write runs on a thread-pool task so callers can await it.
    /// </summary>
    class BW3utilitys
    {
        /// <summary>
        /// Serializes writes made through this instance only. Each BW3utilitys has its own lock,
        /// and reads take none.
        /// </summary>
        private object thisLock = new object();

        public async Task<bool> Vsaveset(string VarName, string value)
        {
            return await Task.Run(() => {
                lock (thisLock)
                {
                    // A fresh editor is taken on every call, and the value is written under
                    // VarName, replacing any earlier value for that key.
                    var localprefsEdit = Application.Context.GetSharedPreferences("NEUSP", Android.Content.FileCreationMode.MultiProcess).Edit();
                    localprefsEdit.PutString(VarName, value);
                    localprefsEdit.Apply();
                    localprefsEdit.Commit();
                    localprefsEdit.Dispose();
                    return true;
                }
            });
        }

        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task.Run(() => {
                // Returns null when VarName was never stored, which is how CreateServiceBusMSG
                // tells that a setting is missing and sends without the debug prefix.
                var somevalue = Application.Context.GetSharedPreferences("NEUSP", Android.Content.FileCreationMode.MultiProcess).GetString(VarName, null);
                return somevalue;
            });
        }
    }
}
