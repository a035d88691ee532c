/*
 * Sends text to Azure Service Bus entities and notification hubs over their REST interfaces,
 * signing each request with a shared access signature built from a connection string.
 * CreateServiceBusMSG picks the namespace and connection string from the queue name and two stored
 * settings, then posts one message. SendRawNotificationAsync posts the same text to four hubs in
 * turn. Both paths get their token from GetSasToken, which reads the instance fields
 * connectionString and serviceNameSpace, so those fields must hold the target's values at the
 * moment it is called.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;

namespace AlvaVel.Services
{
    class EVMERIOAzureServices
    {
        readonly string _queueName = "geo1";
	    readonly string _connectionString = "Endpoint=sb://euschwerservicebus.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<SERVICEBUS_DEBUG_KEY>";

        /// <summary>
        /// GetSasToken parses this string for the key name and key. CreateServiceBusMSG overwrites
        /// it for non-debug and emergency queues, and the new value stays on the instance for later
        /// calls.
        /// </summary>
        string connectionString = "Endpoint=sb://euschwerservicebus.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<SERVICEBUS_DEBUG_KEY>";
        string queueName = "geo1";
        string subscriptionName = "GeoDeviceMonitor";
        /// <summary>
        /// Used both as the host prefix of the post URI and in the token's resource URI. It must
        /// change together with connectionString, or the token is signed for a different namespace
        /// than the one posted to.
        /// </summary>
        string serviceNameSpace = "euschwerservicebus";
        HttpClient httpClient;

        /// <summary>
        /// Both properties are overwritten by every GetSasToken call with the values parsed from
        /// the current connection string, so they reflect the last token built.
        /// </summary>
        public string SharedAccessKeyName { get; set; }
        public string SharedAccessKey { get; set; }

        public async Task<bool> CreateServiceBusMSG(string IncommingMSG,string QueueName)
        {
            BWLUSutilitys _utils = new BWLUSutilitys();

            // Defaults for settings that were never stored, since Vretrieveset returns null for a
            // missing key.
            string SRNummer = "UNKNOWN";
            string DebugSwitch = "0";
            Boolean SendSwitch = true;

            string srn = await _utils.Vretrieveset("SRNummer");
            if (srn != null)
            SRNummer = srn;

            string dbgsw = await _utils.Vretrieveset("DebugSwitch");
            if (dbgsw != null)
            DebugSwitch = dbgsw;

            // A queue name containing "debug" is sent only when the DebugSwitch setting contains
            // "1". It then goes to the debug namespace with the SRNummer value in front, e.g.
            // "UNKNOWN: text" when no serial is stored. Any other name switches the instance to
            // the topic namespace.
            if (QueueName.Contains("debug"))
            {
                if (SRNummer != null && DebugSwitch != null)
                {
                    if (DebugSwitch.Contains("1"))
                    {
                        SendSwitch = true;
                        IncommingMSG = SRNummer + ": " + IncommingMSG;
                        serviceNameSpace = "euschwerservicebus";
                        connectionString = "Endpoint=sb://euschwerservicebus.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<SERVICEBUS_DEBUG_KEY>";
                    }
                    else
                        SendSwitch = false;
                }				
            }               	
            else
            {
                connectionString = "Endpoint=sb://euschwertopic.servicebus.windows.net/;SharedAccessKeyName=SenderListner;SharedAccessKey=<SERVICEBUS_GEO_KEY>;EntityPath=geo1";
                serviceNameSpace = "euschwertopic";
            }

            // This check runs after the debug/topic choice, so it overrides the connection string
            // picked above. If the name also contains "debug", the DebugSwitch test still decides
            // whether anything is sent.
            if (QueueName.Contains("emergency"))
            {
                connectionString = "Endpoint=sb://euschwertopic.servicebus.windows.net/;SharedAccessKeyName=SendListner;SharedAccessKey=<SERVICEBUS_EMERGENCY_KEY>;EntityPath=emergency";
                serviceNameSpace = "euschwertopic";
            }
            // The method returns false when the send fails or is refused, and true when the
            // message was sent or skipped.
            if (SendSwitch)
            {
                try
                {
                    // define the entity path
                    string entityPath = $"{QueueName}/messages?timeout=60";
                    // The body is the local time, formatted with the current culture, then a colon
                    // and the message. The message already carries the serial prefix on the debug
                    // path.
                    string IM = string.Format("{0}:", DateTime.Now) + IncommingMSG;
                    // set a post uri
                    var postUri = $"https://{serviceNameSpace}.servicebus.windows.net/{entityPath}";

                    string contentType = "application/atom+xml;type=entry;charset=utf-8";

                    // A new client is created for each message and disposed when the try block
                    // ends. This local, not the httpClient field, makes the post.
                    using var httpClient = new HttpClient();
                    httpClient.Timeout = TimeSpan.FromMinutes(5);

                    // Service Bus reads the BrokerProperties JSON header, and TimeToLive there is
                    // in seconds. A message nobody receives expires after 30 seconds.
                    string TimerValues = "{ \"State\":\"Active\",\"TimeToLive\":30}";


                    // The token uses the queue name as resource, against whatever connectionString
                    // and serviceNameSpace were set above. A malformed connection string throws
                    // inside GetSasToken, and the general catch below turns that into false.
                    string SASSToken = GetSasToken(QueueName);

                    // The header set is cleared first.
                    httpClient.DefaultRequestHeaders.Clear();
                    // These go on DefaultRequestHeaders of a client that makes a single request,
                    // so they apply only to this post.
                    httpClient.DefaultRequestHeaders.Add("Authorization", SASSToken);
                    httpClient.DefaultRequestHeaders.Add("BrokerProperties", TimerValues);
                    httpClient.DefaultRequestHeaders.Add("Priority", "High");


                    StringContent content = new StringContent(IM, Encoding.UTF8);
                    // Content-Type is a content header, so it is set on the body.
                    content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);

                    // execute the task
                    var response = await httpClient.PostAsync(postUri, content);

                    // The response body is read, but only the status code decides the result.
                    var responseString = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        return false;
                }
                catch (HttpRequestException)
                {                   
                    return false;
                }
                catch
                {                                      
                    // Any other exception, such as the client's five-minute timeout or a parse
                    // error while building the token, also ends in false rather than escaping to
                    // the caller.
                    return false;
                }
            }                                       
            return true;
        }

        /// <summary>
        /// Builds the Authorization value for the URI formed from the current serviceNameSpace and
        /// resourceName, valid for 20 minutes.
        /// </summary>
        private string GetSasToken(string resourceName)
        {
            // Each ';'-separated part is split at its first '=' only, so base64 key values ending
            // in '=' stay whole. Every part must contain '=' and no name may repeat, or this line
            // throws. An empty part, as after a trailing ';', has no '='.
            var dict = connectionString.Split(';').ToDictionary(i => i.Split(new[] { '=' }, 2)[0], i => i.Split(new[] { '=' }, 2)[1]);
            SharedAccessKeyName = dict["SharedAccessKeyName"];
            SharedAccessKey = dict["SharedAccessKey"];

            var uri = $"https://{serviceNameSpace}.servicebus.windows.net/{resourceName}";

            DateTime date = DateTime.UtcNow.AddMinutes(20);
            // Expiry is 20 minutes ahead in UTC, as whole seconds since the Unix epoch. If UtcNow
            // is T seconds past the epoch, se is T + 1200, with any fraction dropped by the int
            // cast.
            var expiresOnUnixEpoch = (int)date.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            // GetSignature signs this expiry, so the signed "se" value and the token's agree.
            var signature = GetSignature(uri, SharedAccessKey, expiresOnUnixEpoch);

            // sr is the URL-encoded resource URI, sig the URL-encoded base64 signature, se the
            // expiry and skn the key name. The string is used as the header value unchanged.
            return $"SharedAccessSignature sr={WebUtility.UrlEncode(uri)}&sig={WebUtility.UrlEncode(signature)}&se={expiresOnUnixEpoch}&skn={SharedAccessKeyName}";
        }


        /// <summary>
        /// Computes HMAC-SHA256 over "&lt;url-encoded uri&gt;\n&lt;expiry&gt;", keyed with the
        /// UTF-8 bytes of the key string as written rather than base64-decoded. The hash is
        /// returned as base64.
        /// </summary>
        static string GetSignature(string url, string key, int expiresOnUnixEpoch)
        {
            // generate a signature for the token's life time

            // generate the string to hash 
            var stringToSign = WebUtility.UrlEncode(url) + "\n" + expiresOnUnixEpoch;

            // generate the bytes 
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] keyBytes = encoding.GetBytes(key);
            byte[] tokenBytes = encoding.GetBytes(stringToSign);

            // hash with SHA256
            using (var hmacsha256 = new HMACSHA256(keyBytes))
            {
                // hash token bytes and base64 encode
                return Convert.ToBase64String(hmacsha256.ComputeHash(tokenBytes));
            }
        }

     

            /// <summary>
            /// The same payload is sent to four notification hubs: premium and free as WNS raw, and
            /// the two Android hubs as GCM JSON. Each send has its own try block, so one failure
            /// does not stop the others. The method returns false if any send throws or is refused.
            /// </summary>
            public async Task<bool> SendRawNotificationAsync(string toast)
            {

            //GeneraleNotifikationsSender
            string connStr = "Endpoint=sb://newseuschwerpremium.servicebus.windows.net/;SharedAccessKeyName=ListUndSend2018;SharedAccessKey=<HUB_PREMIUM_KEY>";
            string AconnStr = "Endpoint=sb://euschwerbandroid.servicebus.windows.net/;SharedAccessKeyName=Listen2018;SharedAccessKey=<HUB_ANDROID_KEY>";
            string connStrf = "Endpoint=sb://euschwerfree.servicebus.windows.net/;SharedAccessKeyName=ListenundSend;SharedAccessKey=<HUB_FREE_KEY>";
            string AConnStrf = "Endpoint=sb://euschwerbandroidfree.servicebus.windows.net/;SharedAccessKeyName=ListSend2018;SharedAccessKey=<HUB_ANDROID_FREE_KEY>";


            // Only the Endpoint of each parsed string is used, to build the post URIs. The signing
            // key is parsed again from the same strings inside GetSasToken.
            EVMERIOConnectionStringUtility connectionStringBuilder = new EVMERIOConnectionStringUtility(connStr);
            EVMERIOConnectionStringUtility AconnectionStringBuilder = new EVMERIOConnectionStringUtility(AconnStr);

            EVMERIOConnectionStringUtility connectionStringBuilderf = new EVMERIOConnectionStringUtility(connStrf);
            EVMERIOConnectionStringUtility AconnectionStringBuilderf = new EVMERIOConnectionStringUtility(AConnStrf);


            // Any failed or refused send sets this flag, and nothing clears it. One failure
            // therefore makes the result false even when the other sends succeed.
            bool errFlag = false;

            string uri = $"{connectionStringBuilder.Endpoint}newseuschwerpremium/messages/?api-version=2015-04";
            string Auri = $"{AconnectionStringBuilder.Endpoint}euschwerbandroid/messages/?api-version=2015-04";

            string Furi = $"{connectionStringBuilderf.Endpoint}euschwerfree/messages/?api-version=2015-04";
            string Aurif = $"{AconnectionStringBuilderf.Endpoint}euschwerbandroidfree/messages/?api-version=2015-04";

            try
            {
                using (var httpClient = new HttpClient())
                {
                    // The shared fields are saved, pointed at this hub for GetSasToken, then
                    // restored right after. This way CreateServiceBusMSG on the same instance
                    // still sees its own values. The token's resource is the namespace URI plus
                    // the hub name, which matches the post URI without its messages path.
                    string tconnectionString = connectionString;
                    string tserviceNameSpace = serviceNameSpace;


                    connectionString= connStr;
                    serviceNameSpace = "newseuschwerpremium";
                    string tokenWindows = GetSasToken("newseuschwerpremium");

                    serviceNameSpace = tserviceNameSpace;
                    connectionString = tconnectionString;

                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
                    requestMessage.Content = new StringContent(toast);
                    requestMessage.Headers.Add("Authorization", tokenWindows);
                    requestMessage.Headers.Add("ServiceBusNotification-Format", "windows");

                    // A raw WNS notification carries the toast text as its payload unchanged. The
                    // body is therefore sent as octet-stream, with X-WNS-Type set to wns/raw.
                    requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    requestMessage.Headers.Add("X-WNS-Type", "wns/raw");

                    // The four sends run one after another, and each block awaits its response
                    // before the next one starts.
                    var response = await httpClient.SendAsync(requestMessage);
                    var responseString = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        errFlag = true;
                    }
                }
            }
            catch (Exception)
            {
                errFlag = true;
            }



            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Same save, swap and restore as the premium block, here for the free Windows
                    // hub.
                    string tconnectionString = connectionString;
                    string tserviceNameSpace = serviceNameSpace;


                    connectionString= connStrf;
                    serviceNameSpace = "euschwerfree";
                    string tokenWindows = GetSasToken("euschwerfree");

                    serviceNameSpace = tserviceNameSpace;
                    connectionString = tconnectionString;

                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, Furi);
                    requestMessage.Content = new StringContent(toast);
                    requestMessage.Headers.Add("Authorization", tokenWindows);
                    requestMessage.Headers.Add("ServiceBusNotification-Format", "windows");

                    requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    requestMessage.Headers.Add("X-WNS-Type", "wns/raw");

                    var response = await httpClient.SendAsync(requestMessage);
                    var responseString = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        errFlag = true;
                    }
                }
            }
            catch (Exception)
            {
                errFlag = true;
            }

            try
            {
                using (var httpClient = new HttpClient())
                {
                    string tconnectionString = connectionString;
                    string tserviceNameSpace = serviceNameSpace;

                    // Same swap for the paid Android hub. Android hubs get a GCM-format JSON body
                    // instead of the raw text.
                    connectionString= AconnStr;
                    serviceNameSpace = "euschwerbandroid";
                    string tokenAndroid = GetSasToken("euschwerbandroid");

                    serviceNameSpace = tserviceNameSpace;
                    connectionString = tconnectionString;
                    // The toast text is escaped as a JSON string, so a quote or backslash in it
                    // keeps the payload valid.
                    string payloadA = "{\"data\":{\"message\":\"" + HttpUtility.JavaScriptStringEncode(toast) + "\"}}";

                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, Auri);
                    requestMessage.Content = new StringContent(payloadA);
                    requestMessage.Headers.Add("Authorization", tokenAndroid);
                    requestMessage.Headers.Add("ServiceBusNotification-Format", "gcm");

                    requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    var response = await httpClient.SendAsync(requestMessage);
                    var responseString = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        errFlag = true;
                    }
                }
            }
            catch (Exception)
            {
                errFlag = true;
            }

            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Same pattern for the free Android hub, with the same escaped JSON payload as
                    // the block above.
                    string tconnectionString = connectionString;
                    string tserviceNameSpace = serviceNameSpace;

                    connectionString= AConnStrf;
                    serviceNameSpace = "euschwerbandroidfree";
                    string tokenAndroid = GetSasToken("euschwerbandroidfree");

                    serviceNameSpace = tserviceNameSpace;
                    connectionString = tconnectionString;
                    string payloadA = "{\"data\":{\"message\":\"" + HttpUtility.JavaScriptStringEncode(toast) + "\"}}";

                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, Aurif);
                    requestMessage.Content = new StringContent(payloadA);
                    requestMessage.Headers.Add("Authorization", tokenAndroid);
                    requestMessage.Headers.Add("ServiceBusNotification-Format", "gcm");

                    requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    var response = await httpClient.SendAsync(requestMessage);
                    var responseString = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        errFlag = true;
                    }
                }
            }
            catch (Exception)
            {
                errFlag = true;
            }



            // True only when all four blocks got a success status. Any exception or refused send
            // in any block gives false.
            if (errFlag)
                {
                return false;
                }
            else 
                {
                return true;
                };
    }
}
}
