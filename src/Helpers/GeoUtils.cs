/*
 * Sends this device's stored position to the backend and reads another device's position back.
 * PushSettingGeoLocationUnchecked loads the search flag, coordinates and click-to-map mode from
 * settings, posts them as query parameters, logs the outcome to the service bus and, when
 * click-to-map is on, queues a POSITION message as well. SearchingGeoClient requests a device's
 * record with a hash chosen by license level and copies its tagged Lalitude, Longitude and Date
 * values into the static VariablenPublic fields that other code reads. Both requests carry a
 * basic-auth header built from a constant user and password.
 */
using System;
using System.Text;
using System.Net.Http;
using AlvaVel.Common;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using System.Threading.Tasks;



namespace AlvaVel.Helpers
{
    public class GeoUtils
    {

        private HttpClient httpClient;
        /// <summary>
        /// Default "0" until a stored coordinate replaces it; the values stay on the instance after
        /// the call.
        /// </summary>
        public string SBLalitude = "0";
        public string SBLongitude = "0";

        public async Task<Boolean> PushSettingGeoLocationUnchecked (string DeviceID)
        {
            //vars
            AzureServices _Azure = new AzureServices();
            utilitys _Utils = new utilitys();
            CharConverters _Chars = new CharConverters();
            string GeoLicenseAktiv = await _Utils.Vretrieveset("GeoLicenseAktiv");
            if(GeoLicenseAktiv != null)
            {
                GeoLicenseAktiv.ToString();
            }
            // Sent as Allow; "1" is used when no GeoSearchMe setting is stored.
            string GeoSearchMe = "1";
            //GeoSearchMe besteht auch ohne Premium
            string TGeoSearchMe = await _Utils.Vretrieveset("GeoSearchMe");
            if(TGeoSearchMe != null)
            {
                GeoSearchMe = TGeoSearchMe;
            }
            string tStoreLalitude = await _Utils.Vretrieveset("StoreLalitude");
            if(tStoreLalitude != null)
            {
                SBLalitude = tStoreLalitude;
            }
            string tStoreLongitude = await _Utils.Vretrieveset("StoreLongitude");
            if (tStoreLongitude != null)
            {
                SBLongitude = tStoreLongitude;
            }
            Boolean CTM = false; //clickToMap
            string ctmode = await _Utils.Vretrieveset("CTMODE"); 
            if (ctmode != null)
            {
                // Any stored value containing "1" turns click-to-map on, for example "1" or "10".
                if (ctmode.Contains("1"))
                {
                    CTM = true;
                }
            }
            // Written before the request, so it holds "0" even when the post below fails.
            await _Utils.Vsaveset("SecretPush", "0");
            string Lalitude = SBLalitude;
            string Longitude = SBLongitude;

            //set GEO 
            try
            {
                string GeoURL = "https://www.app-backend.example/AppSender/default.aspx";
                await _Utils.Vsaveset("WebJobTick", DateTime.UtcNow.Ticks.ToString()); //Webhook setzen
                GeoURL = GeoURL + "?DeviceID=" + DeviceID + "&Lalitude="+Lalitude+"&Longitude="+Longitude+"&Allow="+GeoSearchMe;
                using HttpClient httpClient = new HttpClient();
                // The post may take up to five minutes; a timeout raises an exception other than
                // HttpRequestException, which the bare catch below swallows.
                httpClient.Timeout = TimeSpan.FromMinutes(5);

                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                string StringToEncode = string.Format("{0}:{1}", "<SYSTEM_USER>", "<SYSTEM_PASSWORD>");
                string authToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(StringToEncode));
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", authToken);
                StringContent _tcon = new StringContent("WebPush", System.Text.Encoding.UTF8);


                using HttpResponseMessage _response = await httpClient.PostAsync(GeoURL, _tcon);
                // EnsureSuccessStatusCode throws HttpRequestException on a non-success status, so
                // this message is only built for success responses and failures go to the catch
                // below.
                _Azure.CreateServiceBusMSG("PushGeo: Response Geodaten screiben" + _response.EnsureSuccessStatusCode(), "debug");

            }
            catch (HttpRequestException)
            {
                _Azure.CreateServiceBusMSG("PushGeo: Fehler beim schreiben Geodaten", "debug");
            }
            catch
            {
            }
            try
            {
                // Runs even when the post failed, since both catches above swallow the error.
                if(CTM==true)
                {
                     await _Azure.CreateServiceBusMSG("POSITION:" + DeviceID.ToString() + ":" + Lalitude.ToString() + ":" + Longitude.ToString()+":"+GeoSearchMe.ToString(), "geo1");
                }
            }
            catch
            {
            }
            // The result is true whatever happened above.
            return true;
        }

        //Jetzt für Premiums GeoSeken
        public async Task<Boolean> SearchingGeoClient (string ClientID)
        {
            string PaHash = "0";
            using var httpClient = new HttpClient();
            //Hash je nach dem ob Premium (aktuell 2) oder nicht (aktuell 1)
            if (VariablenPublic.ADMLicense != "1")
            {
                PaHash = "<REQUESTER_HASH_A>";
            } else
            {
                PaHash =  "<REQUESTER_HASH_B>";
            }
            string URL = "https://www.app-backend.example/AppSender/requester.aspx?DeviceID="+ClientID+"&Hash="+ PaHash;
            //set here basic authentication
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            string StringToEncode = string.Format("{0}:{1}", "<SYSTEM_USER>", "<SYSTEM_PASSWORD>");
            string authToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(StringToEncode));
            httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", authToken);


            string response = "";

            try
            {
                using HttpResponseMessage UrlResult = await httpClient.GetAsync(URL);
                // A non-success status or a network error ends in the catch, which returns false
                // without touching the VariablenPublic fields.
                UrlResult.EnsureSuccessStatusCode();
                response = await UrlResult.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                response = ("Error: " + e.HResult.ToString("X") + " Message: " + e.Message);
                return false;
            }
            StringParsing _Parsing = new StringParsing();
            // Parsing gives "" for a missing tag; the extra Replace strips a stray '>' from the
            // latitude.
            VariablenPublic.GeoSearchLalitude = _Parsing.Parsing(response, "Lalitude");
            VariablenPublic.GeoSearchLalitude = VariablenPublic.GeoSearchLalitude.Replace(">","");
            VariablenPublic.GeoSearchLongitude = _Parsing.Parsing(response, "Longitude");
            VariablenPublic.GeoSearchDate = _Parsing.Parsing(response, "Date");
            // The fields are already set when this test fails; an empty date or one containing
            // "KEIN" means no usable position.
            if (VariablenPublic.GeoSearchDate == "" || VariablenPublic.GeoSearchDate.Contains("KEIN"))
            {
                return false;
            } else
            {
                return true;
            }
        }
    }
}
