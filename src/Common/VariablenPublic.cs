using System.Threading;

namespace AlvaVel.Common
{
    /// <summary>
    /// Values that the screens and services of the running app share. Nothing here is stored;
    /// the settings themselves stay in NEUSP.
    /// </summary>
    public static class VariablenPublic
    {
        // Feed of the news reader; the topic spinner changes it.
        public static string WebURL = "https://feeds.feedburner.com/TelriVio/tpxS";

        // Alarm settings, read by utilitys.ReadAlertParameters
        public static bool AlertActive = false;
        public static string AlertSMS1 = "";
        public static string AlertSMSText = "";
        public static bool AlertSendPos = false;
        public static bool AlertSendID = false;

        public static bool AllowFineLocation = false;
        public static string DeviceHardwareID = "";
        public static string GeoSearchMe = "0";
        public static string ADMLicense = "0";

        // Position of a searched device, from GeoUtils.SearchingGeoClient
        public static string GeoSearchLalitude = "";
        public static string GeoSearchLongitude = "";
        public static string GeoSearchDate = "";

        // The article that HTMLContentViewActivity shows
        public static string ArtLink = "";
        public static string ArtImageURL = "";
        public static string ArtHeader = "";
        public static string ArtAuthor = "";
        public static string HttpContent = "";
        public static bool ArtShare = false;

        public static bool StartPageFocus = false;
        public static bool StartPageDestroy = false;

        // Geofence timers of the StartPage: Rtimer runs ReaderStatus, Timer runs CheckStatus
        public static Timer Timer;
        public static Timer Rtimer;
    }
}
