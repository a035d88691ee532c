/*
 * Sends text to Azure Service Bus queues and notification hubs over their REST interfaces, signing
 * each request with a shared access signature built from a connection string. CreateServiceBusMSG
 * picks a connection string and namespace from the queue name and two stored settings, puts them
 * into the connectionString and serviceNameSpace fields, and posts one message. GetSasToken reads
 * those same fields, so they must hold the right values before it is called.
 * SendRawNotificationAsync swaps each hub's values into those fields just long enough to get a
 * token, restores them, and then posts the toast. GetSignature computes the HMAC-SHA256 that each
 * token carries.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace AlvaVel.Services
{
    class FENSAVELAzureServices
    {
             

        private readonly string _queueName = "geo1";
        private readonly string _connectionString = "Endpoint=sb://alphabus.servicebus.example/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<shared-access-key>";
        /// <summary>
        /// connectionString and serviceNameSpace are mutable state shared by CreateServiceBusMSG,
        /// GetSasToken and SendRawNotificationAsync, and GetSasToken signs with whatever they hold
        /// when it runs.
        /// </summary>
        string connectionString = "Endpoint=sb://alphabus.servicebus.example/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<shared-access-key>";
         
      

        string queueName = "geo1";
        string serviceNameSpace = "alphabus";

       
        string subscriptionName = "GeoDeviceMonitor";

        /// <summary>
        /// Both properties are overwritten from connectionString on every GetSasToken call.
        /// </summary>
        public string SharedAccessKeyName { get; set; }
        public string SharedAccessKey { get; set; }
        HttpClient httpClient;
        /// <summary>
        /// Returns false when the send fails or is refused, true when it is sent or skipped. The
        /// connection fields chosen here stay set on the instance after the call returns.
        /// </summary>
        public async Task<bool> CreateServiceBusMSG(String IncommingMSG, String QueueName)
        {

            BWLUSutilitys _utils = new BWLUSutilitys();

            // These defaults apply when a setting reads back null: the message prefix is "UNKNOWN"
            // and the debug switch is off.
            String SRNummer = "UNKNOWN";
            String DebugSwitch = "0";

            bool SendSwitch = true;

            var rSRNummer = await _utils.Vretrieveset("SRNummer");
            if (rSRNummer != null)
            {
                SRNummer = rSRNummer;
            }

            var rDebugSwitch = await _utils.Vretrieveset("DebugSwitch");
            if (rDebugSwitch != null)
            {
                DebugSwitch = rDebugSwitch;
            }


            // Contains is case-sensitive, so "debug" must appear in lowercase somewhere in
            // QueueName, and such messages go out only when the stored switch allows it.
            if (QueueName.Contains("debug"))
            { 
            // Both variables start non-null and are only replaced by non-null values, so this test
            // always passes.
            if ((SRNummer != null) && (DebugSwitch != null))
            {
                // Any value containing a 1 turns sending on, for example "1" or "10". In that case
                // "hello" with SRNummer "A7" becomes "A7: hello".
                if (DebugSwitch.Contains("1"))
                {
                    SendSwitch = true;
                    IncommingMSG = SRNummer + ": " + IncommingMSG;

                    serviceNameSpace = "alphabus";
                    connectionString = "Endpoint=sb://alphabus.servicebus.example/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<shared-access-key>";

                }
                else
                {
                    SendSwitch = false;
                }
            }
            }
            else
            {
                // Queues without "debug" in their name are signed against the other namespace,
                // using its own key name.
                connectionString = "Endpoint=sb://betabus.servicebus.example/;SharedAccessKeyName=SenderListner;SharedAccessKey=<shared-access-key>;EntityPath=geo1";
                serviceNameSpace = "betabus";
            }

            // This check runs after the debug choice and overrides it: a queue named
            // "debug-emergency" with the switch on gets the prefix, but it is sent with the
            // emergency connection string and namespace.
            if (QueueName.Contains("emergency"))
            {
                connectionString = "Endpoint=sb://betabus.servicebus.example/;SharedAccessKeyName=SendListner;SharedAccessKey=<shared-access-key>;EntityPath=emergency";
                serviceNameSpace = "betabus";
            }


            if (SendSwitch)
            {
                try
                {


                    // The body is the local time's default string, a colon and then the message,
                    // for example "<time>:A7: hello".
                    var messageString = String.Format("{0}:", DateTime.Now) + IncommingMSG;
                    var uri = "https://" + serviceNameSpace + ".servicebus.example/" + QueueName + "/messages?timeout=60";

                
                    String contentType = "application/atom+xml;type=entry;charset=utf-8";

                    using var httpClient = new HttpClient();
                    // The five-minute client timeout covers the whole request and is separate from
                    // the timeout=60 query parameter in the URI.
                    httpClient.Timeout = TimeSpan.FromMinutes(5);
                    string brokerProperties = "{ \"State\":\"Active\",\"TimeToLive\":30}";

                    // The token is signed for the namespace-and-queue URI without the /messages
                    // suffix, using the connection string chosen above, and it expires 20 minutes
                    // from now.
                    var SASToken = GetSasToken(QueueName);

                    // A new client is made on every call, and its headers are cleared before the
                    // new token is added.
                    httpClient.DefaultRequestHeaders.Clear();
                    httpClient.DefaultRequestHeaders.Add("Authorization", SASToken);
                    httpClient.DefaultRequestHeaders.Add("BrokerProperties", brokerProperties);
                    httpClient.DefaultRequestHeaders.Add("Priority", "High");
                    var content = new StringContent(messageString, Encoding.UTF8);
                    // Content-Type is a content header, so it is set on the body.
                    content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                    var response = await httpClient.PostAsync(uri, content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        return false;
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
            
            return true;
        }
        /// <summary>
        /// Builds an Authorization header value from the current connectionString and
        /// serviceNameSpace fields. It parses out the key name and key, signs the resource URI with
        /// an expiry 20 minutes ahead, and leaves the key name and key in the public properties.
        /// </summary>
        private string GetSasToken(string resourceName)
        {
            int expireTimeInSeconds;
            string signature;

            // Each ';'-separated part is split at its first '=' only, so a key ending in "=="
            // stays whole: "SharedAccessKey=abc==" maps "SharedAccessKey" to "abc==". A repeated
            // key, or a part with no '=', makes this line throw.
            var connectionStringDict = connectionString.Split(';')
                .ToDictionary(x => x.Split(new char[] { '=' }, 2)[0], x => x.Split(new char[] { '=' }, 2)[1]);
            // A connection string that lacks either key throws KeyNotFoundException here.
            SharedAccessKeyName = connectionStringDict["SharedAccessKeyName"];
            SharedAccessKey = connectionStringDict["SharedAccessKey"];
            var resourceUri = "https://" + serviceNameSpace + ".servicebus.example/" + resourceName;
            var expiresOnDate = DateTime.UtcNow;
            expiresOnDate = expiresOnDate.AddMinutes(20);
            // The expiry is in whole seconds since the Unix epoch. If the current time is
            // 1,700,000,000 seconds, se is 1,700,001,200.
            expireTimeInSeconds = (int)expiresOnDate.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            signature = GetSignature(resourceUri, SharedAccessKey, expireTimeInSeconds);

            // The result has the form "SharedAccessSignature sr=<encoded URI>&sig=<encoded
            // signature>&se=<seconds>&skn=<key name>". The signature is URL-encoded because Base64
            // can contain '+', '/' and '='.
            return string.Format("SharedAccessSignature sr={0}&sig={1}&se={2}&skn={3}", System.Net.WebUtility.UrlEncode(resourceUri), System.Net.WebUtility.UrlEncode(signature), expireTimeInSeconds, SharedAccessKeyName);
        }
        /// <summary>
        /// Returns the Base64 HMAC-SHA256 of the URL-encoded resource URI, a newline and the expiry
        /// seconds. The HMAC is keyed with the UTF-8 bytes of the key string as written, not
        /// Base64-decoded. GetSasToken passes the same URI and expiry that it puts into sr and se.
        /// </summary>
        private static string GetSignature(string url, string key, int expireTimeInSeconds)
        {
            var stringToSign = System.Net.WebUtility.UrlEncode(url) + "\n" + expireTimeInSeconds;
            var utf8 = new UTF8Encoding();
            var encodedKey = utf8.GetBytes(key);
            var encodedSignKey = utf8.GetBytes(stringToSign);

            using (var hmac = new HMACSHA256(encodedKey))
                return Convert.ToBase64String(hmac.ComputeHash(encodedSignKey));
        }
        /// <summary>
        /// Posts the same toast to four hubs in turn: two as raw Windows notifications and two as
        /// gcm data messages. It returns false if any of the four attempts threw or was refused.
        /// </summary>
        public async Task<bool> SendRawNotificationAsync(string toast)
        {
            string PconnStr = "Endpoint=sb://gammahub.servicebus.example/;SharedAccessKeyName=ListUndSend2018;SharedAccessKey=<shared-access-key>";
            string AconnStr = "Endpoint=sb://deltahub.servicebus.example/;SharedAccessKeyName=Listen2018;SharedAccessKey=<shared-access-key>";

            string connStrf="Endpoint=sb://epsilonhub.servicebus.example/;SharedAccessKeyName=ListenundSend;SharedAccessKey=<shared-access-key>";
            string AConnStrf = "Endpoint=sb://zetahub.servicebus.example/;SharedAccessKeyName=ListSend2018;SharedAccessKey=<shared-access-key>";

            EVMERIOConnectionStringUtility _connectionString = new EVMERIOConnectionStringUtility(PconnStr);
            EVMERIOConnectionStringUtility _AconnStr = new EVMERIOConnectionStringUtility(AconnStr);

            EVMERIOConnectionStringUtility _connectionStrf = new EVMERIOConnectionStringUtility(connStrf);
            EVMERIOConnectionStringUtility _AConnStrf = new EVMERIOConnectionStringUtility(AConnStrf);

            bool errFlag = false;
            // Each hub URL uses the hub's own name as its path, and GetSasToken gets the same
            // name, so the token's resource URI is this URL without the /messages part.
            string _url = "https://gammahub.servicebus.example/" + "gammahub" + "/messages/?api-version=2015-04";

            string _Aurl = "https://deltahub.servicebus.example/" + "deltahub" + "/messages/?api-version=2015-04";

            string _furl = "https://epsilonhub.servicebus.example/" + "epsilonhub" + "/messages/?api-version=2015-04";
            string _Afurl = "https://zetahub.servicebus.example/" + "zetahub" + "/messages/?api-version=2015-04";


            try
            {
                using (var httpClient = new HttpClient())
                {
                    // The hub's connection string and namespace sit in the shared fields only for
                    // the GetSasToken call, so later CreateServiceBusMSG calls still see the
                    // earlier values. If GetSasToken throws, the catch skips the restore and the
                    // hub values stay in the fields.
                    string tconnectionString = connectionString;
                    string tserviceNameSpace = serviceNameSpace;

                    connectionString = PconnStr;
                    serviceNameSpace = "gammahub";

                    string sasToken = GetSasToken("gammahub");
                    serviceNameSpace = tserviceNameSpace;
                    connectionString = tconnectionString;

                    var request = new HttpRequestMessage(HttpMethod.Post, _url);
                    // In the Windows raw format, the toast is sent unchanged as an octet-stream
                    // body.
                    request.Content = new StringContent(toast);
                    request.Headers.Add("Authorization", sasToken);
                    request.Headers.Add("ServiceBusNotification-Format", "windows");
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    request.Headers.Add("X-WNS-Type", "wns/raw");


                    // HTTP error status codes do not throw here; they set errFlag as exceptions do.
                    var response = await httpClient.SendAsync(request);
                    await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        errFlag = true;
                    }
                }
            }catch
            {
                errFlag = true;
            }
            // Each hub has its own try, so a failure on one hub only sets errFlag and the
            // remaining hubs are still tried.
            try
            {
                    using (var httpClient = new HttpClient())
                    {
                        string tconnectionString = connectionString;
                        string tserviceNameSpace = serviceNameSpace;

                    connectionString = connStrf;
                    serviceNameSpace = "epsilonhub";

                    string sasToken = GetSasToken("epsilonhub");
                    serviceNameSpace = tserviceNameSpace;
                    connectionString = tconnectionString;

                    var request = new HttpRequestMessage(HttpMethod.Post, _furl);
                        request.Content = new StringContent(toast);
                        request.Headers.Add("Authorization", sasToken);
                        request.Headers.Add("ServiceBusNotification-Format", "windows");
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        request.Headers.Add("X-WNS-Type", "wns/raw");

                        // send the notification message to a given notification hub
                        var response = await httpClient.SendAsync(request);
                    // read response content
                    await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        errFlag = true;
                    }

                }
                }catch
                {
                    errFlag = true;
                }
                try
                {
                    using (var httpClient = new HttpClient())
                    {
                    
                   
                        string tconnectionString = connectionString;
                        string tserviceNameSpace = serviceNameSpace;

                    connectionString = AconnStr;
                    serviceNameSpace = "deltahub";

                    string sasToken = GetSasToken("deltahub");
                    serviceNameSpace = tserviceNameSpace;
                    connectionString = tconnectionString;

                    // The toast is escaped as a JSON string value and wrapped in a data object, so
                    // say "hi" is sent as {"data":{"message":"say \"hi\""}}.
                    var notif = "{\"data\":{\"message\":\"" + HttpUtility.JavaScriptStringEncode(toast) + "\"}}";
                        // Android
                        var request = new HttpRequestMessage(HttpMethod.Post, _Aurl);
                        request.Content = new StringContent(notif);
                        request.Headers.Add("Authorization", sasToken);
                        request.Headers.Add("ServiceBusNotification-Format", "gcm");
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        var response = await httpClient.SendAsync(request);
                        await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            errFlag = true;
                        }
                    }
                }catch
                {
                    errFlag = true;
                }
                try
                {
                using (var httpClient = new HttpClient())
                {

                    
                    
                            string tconnectionString = connectionString;
                            string tserviceNameSpace = serviceNameSpace;

                        connectionString = AConnStrf;
                        serviceNameSpace = "zetahub";

                        string sasToken = GetSasToken("zetahub");
                        serviceNameSpace = tserviceNameSpace;
                        connectionString = tconnectionString;

                        // This sends the same gcm payload as the previous request, signed with
                        // this hub's connection string.
                        var notif = "{\"data\":{\"message\":\"" + HttpUtility.JavaScriptStringEncode(toast) + "\"}}";
                        // Android
                        var request = new HttpRequestMessage(HttpMethod.Post, _Afurl);
                        request.Content = new StringContent(notif);
                        request.Headers.Add("Authorization", sasToken);
                        request.Headers.Add("ServiceBusNotification-Format", "gcm");
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        var response = await httpClient.SendAsync(request);
                        await response.Content.ReadAsStringAsync();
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
                if (errFlag)
                {
                    return false;
                }
                return true;
            
        }




    }
}
