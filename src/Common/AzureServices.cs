/*
 * Sends text messages to Azure Service Bus entities over its HTTP interface, and fans a
 * notification out to four notification hubs (two Windows raw, two Android JSON). Both paths
 * authenticate with a SAS token built by GetSasToken, which reads the shared connectionString and
 * serviceNameSpace fields. The send methods therefore set those fields before asking for a token:
 * CreateServiceBusMSG rewrites them for non-debug and emergency names, while
 * SendRawNotificationAsync swaps them per hub and restores them. ConnectionStringUtility
 * separately splits a connection string into endpoint, key name and key value.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Text;
using System.Web;
using System.Linq;
using AlvaVel.Helpers;
using xForms = global::Xamarin.Forms;

namespace AlvaVel.Common
{
    /// <summary>
    /// Holds mutable connection state, so token generation and sending on one instance depend on
    /// the order of calls; concurrent calls on the same instance share these fields.
    /// </summary>
    class AzureServices
    {
        private readonly string _queueName = "geo1";
        private readonly string
            _connectionString = "Endpoint=sb://euschwerservicebus.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;" +
                                "SharedAccessKey=<shared-access-key>";
       
        
        /// <summary>
        /// Read by GetSasToken for the key name and key value, so it must describe the namespace in
        /// serviceNameSpace at the moment a token is built.
        /// </summary>
        private string connectionString =
            "Endpoint=sb://euschwerservicebus.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;" +
            "SharedAccessKey=<shared-access-key>";

        private string queueName = "geo1";
        /// <summary>
        /// Host prefix for both the request URL and the signed resource URI; it has to match
        /// connectionString or the signature is made with the wrong key.
        /// </summary>
        private string serviceNameSpace = "euschwerservicebus";
        private string subscriptionName = "GeoDeviceMonitor";

        /// <summary>
        /// Overwritten by each GetSasToken call with the values parsed from the current
        /// connectionString, so they reflect the last token built.
        /// </summary>
        public string SharedAccessKeyName { get; set; }
        public string SharedAccessKey { get; set; }
        private HttpClient httpClient;

        /// <summary>
        /// QueueName picks both the path and the credentials. Names containing "debug" use the geo
        /// namespace, names containing "emergency" use the emergency entity, and all others use the
        /// topic namespace. Returns false when the send fails or the service refuses it.
        /// </summary>
        public async Task<bool> CreateServiceBusMSG(string IncommingMSG, string QueueName)
        {
            utilitys _utils = new utilitys();
            bool SendSwitch = true;

            // check if debug and if the debug is off.
            string SRTemp = await _utils.Vretrieveset("SRNummer");

            // Both settings are awaited before branching, even though only names containing
            // "debug" use them.
            string DebSwitchTemp = await _utils.Vretrieveset("DebugSwitch");

            if (QueueName.Contains("debug"))
            {
                // If either setting is null the message is still sent, unprefixed, because
                // SendSwitch starts out true.
                if (SRTemp != null && DebSwitchTemp != null)
                {
                    if (DebSwitchTemp.Contains("1"))
                    {
                        SendSwitch = true;
                        // With SRNummer "42" and message "hi", the body becomes "42: hi" before
                        // the timestamp is added.
                        IncommingMSG = SRTemp + ": " + IncommingMSG;
                    }
                    else
                    {
                        SendSwitch = false;
                    }
                }

            }
            else
            {
               
                // These field writes persist after the call, so a later debug send on the same
                // instance also uses this namespace and key.
                connectionString = "Endpoint=sb://euschwertopic.servicebus.windows.net/;SharedAccessKeyName=SenderListner;SharedAccessKey=<shared-access-key>;EntityPath=geo1";
                serviceNameSpace = "euschwertopic";

            }

            // override for emergency messages
            if (QueueName.Contains("emergency"))
            {

                
                // Comes after the debug/else branch so it takes precedence; a name containing both
                // "debug" and "emergency" is gated by the debug switch but uses these credentials.
                connectionString = "Endpoint=sb://euschwertopic.servicebus.windows.net/;SharedAccessKeyName=SendListner;" +
                                    "SharedAccessKey=<shared-access-key>;EntityPath=emergency";
                serviceNameSpace = "euschwertopic";

            }

            // When the debug switch is off nothing is posted and the method still returns true
            // below.
            if (SendSwitch)
            {
               
                try
                {
                   
                    // Uses local time in the current culture's format; the body is that text, a
                    // colon with no space, then the message.
                    var timeStamp = string.Format("{0}:", DateTime.Now);
                    var strmess = timeStamp + IncommingMSG;
                   
                    // With QueueName "geo1" the path is "/geo1/messages?timeout=60" on the host
                    // named by serviceNameSpace.
                    var url = "https://" + serviceNameSpace + ".servicebus.windows.net/" + QueueName + "/messages?timeout=60";
                    
                    var atompub = "application/atom+xml;type=entry;charset=utf-8";

                    // Instantiate the HTTP client object, released when the send is done
                    using var httpClient = new HttpClient();
                    // The client-side limit of five minutes is longer than the sixty seconds
                    // passed to the service in the query.
                    httpClient.Timeout = TimeSpan.FromMinutes(5);

                    // Configure the HTTP request headers
                    var brokerProperties = "{ \"State\":\"Active\",\"TimeToLive\":30}";

                    // Signs the entity URI without "/messages", and must run after the namespace
                    // and connection string above are settled.
                    var SasToken = GetSasToken(QueueName);
                    httpClient.DefaultRequestHeaders.Clear();
                    httpClient.DefaultRequestHeaders.Add("Authorization", SasToken);
                    httpClient.DefaultRequestHeaders.Add("BrokerProperties", brokerProperties);
                    httpClient.DefaultRequestHeaders.Add("Priority", "High");
                    
                        
                        



                    // Construct the body of the message to be sent
                    var stringContent = new StringContent(strmess, Encoding.UTF8);
                    // Content-Type is a content header, so it is set on the body.
                    stringContent.Headers.ContentType = MediaTypeHeaderValue.Parse(atompub);

                    // Send the HTTP POST request
                    var httpResponseMessage = await httpClient.PostAsync(url, stringContent);

                    // An error status means that nothing was queued.
                    var responseBody = await httpResponseMessage.Content.ReadAsStringAsync();
                    // A non-success status is reported as false; the response body is not
                    // inspected.
                    if (!httpResponseMessage.IsSuccessStatusCode)
                    {
                        return false;
                    }
                   
                }
                catch (HttpRequestException e)
                {
                    // A network failure returns false, and so does any other exception below.
                    return false;
                }
                catch
                {
                    return false;
                }

            }

            // Reached both after a successful post and when the debug switch suppressed sending.
            return true;

        }

        // https://docs.microsoft.com/en-us/azure/service-bus-messaging/service-bus-sas
        private string GetSasToken(string resourceName)
        {
            // Each ';'-separated part is split at its first '=' only, so base64 '=' padding stays
            // inside the key value; a part with no '=' or a repeated name throws, and a missing
            // key name or key throws on lookup below.
            var connectionStringValues = connectionString.Split(';')
                .ToDictionary(i => i.Split(new[] { '=' }, 2)[0], i => i.Split(new[] { '=' }, 2)[1]);
            SharedAccessKeyName = connectionStringValues["SharedAccessKeyName"];
            SharedAccessKey = connectionStringValues["SharedAccessKey"];


            // The signed resource is scheme, namespace host and entity path, matching the start of
            // the URL the request is posted to.
            var targetUri = "https://" + serviceNameSpace + ".servicebus.windows.net/" + resourceName;

            var expiresOnDate = DateTime.UtcNow;
            expiresOnDate = expiresOnDate.AddMinutes(20);
            // Seconds since 1970-01-01 measured on the UTC clock, twenty minutes ahead; adding
            // twenty minutes raises the value by 1200.
            var expiresOn = (int)expiresOnDate.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            var signature = GetSignature(targetUri, SharedAccessKey, expiresOn);
            // The signature is URL-encoded because base64 may contain '+', '/' and '='; the expiry
            // here is the same integer that was signed.
            var sasToken = string.Format("SharedAccessSignature sr={0}&sig={1}&se={2}&skn={3}",
                WebUtility.UrlEncode(targetUri), WebUtility.UrlEncode(signature), expiresOn, SharedAccessKeyName);

            return sasToken;
        }

        // returns the hash of the url.
        private static string GetSignature(string url, string key, int expiresOn)
        {
            // The expiry is the "se" value of the token from GetSasToken, so both agree.
            var encodedUri = WebUtility.UrlEncode(url);
            var stringToSign = encodedUri + "\n" + expiresOn;
            var keybytes = Encoding.UTF8.GetBytes(key);
            var stringToSignBytes = Encoding.UTF8.GetBytes(stringToSign);

            // The key's UTF-8 bytes are the HMAC-SHA256 key, and the 32-byte hash is returned as
            // base64.
            using (var hmac = new HMACSHA256(keybytes))
            {
                return Convert.ToBase64String(hmac.ComputeHash(stringToSignBytes));
            }
        }


        /// <summary>
        /// Posts the same toast to four hubs in turn, each in its own try block, so a failure in
        /// one does not stop the others.
        /// </summary>
        public async Task<bool> SendRawNotificationAsync(String toast)
        {
            // Parse connection string.
            string connStr = "Endpoint=sb://newseuschwerpremium.servicebus.windows.net/;SharedAccessKeyName=ListUndSend2018;SharedAccessKey=<shared-access-key>";
            string AconnStr = "Endpoint=sb://euschwerbandroid.servicebus.windows.net/;SharedAccessKeyName=Listen2018;" +
                                "SharedAccessKey=<shared-access-key>";
            string connStrf = "Endpoint=sb://euschwerfree.servicebus.windows.net/;SharedAccessKeyName=ListenundSend;" +
                                "SharedAccessKey=<shared-access-key>";
            string AConnStrf = "Endpoint=sb://euschwerbandroidfree.servicebus.windows.net/;SharedAccessKeyName=ListSend2018;" +
                                "SharedAccessKey=<shared-access-key>";
            
           
            var connStrTool = new ConnectionStringUtility(connStr);
            var AconnStrTool = new ConnectionStringUtility(AconnStr);
            var connStrToolf = new ConnectionStringUtility(connStrf);
            var AconnStrToolf = new ConnectionStringUtility(AConnStrf);

            // Set by any failed or refused send; it is checked only after all four attempts.
            bool errFlag = false;

            // The hub path repeats the namespace name, and the token for each hub is built for
            // that same name so the signed URI matches.
            string uri = "https://newseuschwerpremium.servicebus.windows.net/newseuschwerpremium/messages/?api-version=2015-04";
            string Auri = "https://euschwerbandroid.servicebus.windows.net/euschwerbandroid/messages/?api-version=2015-04";

            string Furi = "https://euschwerfree.servicebus.windows.net/euschwerfree/messages/?api-version=2015-04";
            string Aurif = "https://euschwerbandroidfree.servicebus.windows.net/euschwerbandroidfree/messages/?api-version=2015-04";

            HttpClient httpClient;
            HttpResponseMessage response;

            try
            {

                using (httpClient = new HttpClient())
                {
                    // GetSasToken only reads the fields, so they are saved, pointed at this hub,
                    // used once, then put back.
                    string ContxconnectionString = connectionString;
                    string ContxserviceNameSpace = serviceNameSpace;
                    connectionString = connStr;
                    serviceNameSpace = "newseuschwerpremium";

                    // Construct SAS token from connString for newseuschwerpremium.
                    string sastokensent = GetSasToken("newseuschwerpremium");

                    // Restoring after the token is built leaves CreateServiceBusMSG's namespace
                    // state unchanged by this method on the normal path.
                    serviceNameSpace = ContxserviceNameSpace;
                    connectionString = ContxconnectionString;

                    // Once connectionString is swtiched back.

                    // Create and send HTTP POST.
                    var httpRequest = new HttpRequestMessage(HttpMethod.Post, uri);
                    // Windows hubs get the toast unmodified as a raw octet-stream body, marked by
                    // the "windows" format and "wns/raw" type headers.
                    httpRequest.Content = new StringContent(toast);
                    httpRequest.Headers.Add("Authorization", sastokensent);
                    httpRequest.Headers.Add("ServiceBusNotification-Format", "windows");
                    httpRequest.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                    httpRequest.Headers.Add("X-WNS-Type", "wns/raw");
                   

                    // The body is read but unused; only the status code decides errFlag.
                    response = await httpClient.SendAsync(httpRequest);
                    var content = await response.Content.ReadAsStringAsync();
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


            try
            {

                // Same pattern as the first hub, with the second Windows namespace, key and URI.
                using (httpClient = new HttpClient())
                {
                    string ContxconnectionString = connectionString;
                    string ContxserviceNameSpace = serviceNameSpace;
                    connectionString = connStrf;
                    serviceNameSpace = "euschwerfree";

                    // Construct SAS token from connString for euschwerfree.
                    string sastokensentf = GetSasToken("euschwerfree");

                    serviceNameSpace = ContxserviceNameSpace;
                    connectionString = ContxconnectionString;

                    // Once connectionString is switched back.

                    // Create and send HTTP POST.
                    var httpRequest = new HttpRequestMessage(HttpMethod.Post, Furi);
                    httpRequest.Content = new StringContent(toast);
                    httpRequest.Headers.Add("Authorization", sastokensentf);
                    httpRequest.Headers.Add("ServiceBusNotification-Format", "windows");
                    httpRequest.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                    httpRequest.Headers.Add("X-WNS-Type", "wns/raw");
                   
                    response = await httpClient.SendAsync(httpRequest);
                    var content = await response.Content.ReadAsStringAsync();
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


            
            // Create Android notification body.
            try
            {

                // Android hubs use the same swap-and-restore token steps, but with a JSON body.
                using (httpClient = new HttpClient())
                {

                    string ContxconnectionString = connectionString;
                    string ContxserviceNameSpace = serviceNameSpace;
                    connectionString = AconnStr;
                    serviceNameSpace = "euschwerbandroid";

                    // Construct SAS token from connString for euschwerbandroid.
                    string sastokensent = GetSasToken("euschwerbandroid");

                    serviceNameSpace = ContxserviceNameSpace;
                    connectionString = ContxconnectionString;

                    // The toast is escaped as a JSON string, so quotes or backslashes keep the payload valid.
                    var toastText = "{\"data\":{\"message\":\"" + HttpUtility.JavaScriptStringEncode(toast) + "\"}}";
                    // Create and send HTTP POST.
                    var httpRequest = new HttpRequestMessage(HttpMethod.Post, Auri);
                    // For toast "Hi" the body is {"data":{"message":"Hi"}}.
                    httpRequest.Content = new StringContent(toastText);
                    httpRequest.Headers.Add("Authorization", sastokensent);
                    // The "gcm" format header together with the JSON content type marks this as an
                    // Android payload.
                    httpRequest.Headers.Add("ServiceBusNotification-Format", "gcm");
                    httpRequest.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                  

                    response = await httpClient.SendAsync(httpRequest);
                    var content = await response.Content.ReadAsStringAsync();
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


           // Free version now
           try
            {

                // Repeats the Android send for the second Android namespace, key and URI.
                using (httpClient = new HttpClient())
                {

                    string ContxconnectionString = connectionString;
                    string ContxserviceNameSpace = serviceNameSpace;
                    connectionString = AConnStrf;
                    serviceNameSpace = "euschwerbandroidfree";

                    // Construct SAS token from connString for euschwerbandroidfree.
                    string sastokensentf = GetSasToken("euschwerbandroidfree");

                    serviceNameSpace = ContxserviceNameSpace;
                    connectionString = ContxconnectionString;

                    var toastText = "{\"data\":{\"message\":\"" + HttpUtility.JavaScriptStringEncode(toast) + "\"}}";
                    // Create and send HTTP POST.
                    var httpRequest = new HttpRequestMessage(HttpMethod.Post, Aurif);
                    httpRequest.Content = new StringContent(toastText);
                    httpRequest.Headers.Add("Authorization", sastokensentf);
                    httpRequest.Headers.Add("ServiceBusNotification-Format", "gcm");
                    httpRequest.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");


                    response = await httpClient.SendAsync(httpRequest);
                    var content = await response.Content.ReadAsStringAsync();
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


            // The result is false if any of the four sends threw or was refused by its hub.
            if (errFlag)
            {
                return false;
            }
            // True only when every one of the four sends completed with a success status.
            return true;
        }


    }

    /// <summary>
    /// Splits a connection string into endpoint, key name and key value by prefix matching; a part
    /// that matches no prefix is ignored, and a property whose part is absent stays null.
    /// </summary>
    public class ConnectionStringUtility
    {
        public string Endpoint { get; private set; }
        public string SasKeyName { get; private set; }
        public string SasKeyValue { get; private set; }

        public ConnectionStringUtility(string connectionString)
        {
            var parts = connectionString.Split(';');
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("Endpoint"))
                {
                    Endpoint = "https" + parts[i].Substring(11);
                }

                if (parts[i].StartsWith("SharedAccessKeyName"))
                {
                    // Drops the 20 characters of "SharedAccessKeyName=" and keeps the rest of the
                    // part as the key name.
                    SasKeyName = parts[i].Substring(20);
                }

                // The trailing '=' keeps the key-name part out, since "SharedAccessKeyName" has
                // 'N' at that position; Substring(16) then drops "SharedAccessKey=".
                if (parts[i].StartsWith("SharedAccessKey="))
                {
                    SasKeyValue = parts[i].Substring(16);
                }
            }
        }
    }

}
