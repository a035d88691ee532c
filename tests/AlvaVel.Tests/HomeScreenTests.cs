/*
 * Drives the home screen through the AppSession helpers. Each test starts a session with
 * command-line style options and settings, then polls views and recorded lines until the expected
 * state shows up: Until returns whether its condition came true, and WaitFor waits for one record.
 * The tests cover the offline banner and warning, the inbox page picked by language and telephony,
 * the express-news ticker with its speech and click handler, and the geofence light picked by
 * comparing a distance with two radii.
 */
using System.Reflection;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Xunit;
using static AlvaVel.Tests.AppSession;

namespace AlvaVel.Tests
{
    public class HomeScreenTests
    {
        [Fact]
        public void HomeScreenShowsTheOfflineBannerAndWarningUntilOnline()
        {
            Start("--offline", "FLWarnung=1");
            // The null-conditional plus `== true` means a view that is not there yet counts as
            // "not yet" inside the poll instead of throwing.
            Assert.True(Until(() => View<TextView>(Resource.Id.textmarquee)?.Text.StartsWith("Funktionalität eingeschränkt") == true));
            var warning = View<TextView>(Resource.Id.textView2);
            Assert.True(Until(() => warning.Visibility == ViewStates.Visible));
            Assert.Equal("NUTZUNG DER APP NUR EINGESCHRÄNKT MÖGLICH", warning.Text);
            Assert.Equal(Color.Red, warning.TextColor);
            Assert.Equal(ViewStates.Visible, View<ImageView>(Resource.Id.btnSMS).Visibility);
            // Checked at once, so this only proves that no ad request was recorded up to this
            // point while offline.
            Assert.False(Saw("AD request"));

            // Going online should remove the banner with Gone, so it no longer takes up layout
            // space, not just Invisible.
            Do("online");
            Assert.True(Until(() => View<TextView>(Resource.Id.textmarquee).Visibility == ViewStates.Gone));
        }

        /// <summary>
        /// The rows are: no option gives the German SARP page with the alarm button shown; en-US
        /// gives the EN page; no telephony gives the premium page with the button Invisible.
        /// </summary>
        [Theory]
        [InlineData("", "AppInboxSARP.html", ViewStates.Visible)]
        [InlineData("--locale en-US", "AppInboxSARP-EN.html", ViewStates.Visible)]
        [InlineData("--no-telephony", "AppInboxPremium.html", ViewStates.Invisible)]
        public void InboxPageAndAlarmButtonFollowLanguageAndSmsHardware(string options, string page, ViewStates alarmButton)
        {
            Start(options);
            Assert.True(Until(() => View<WebView>(Resource.Id.webView)?.Visibility == ViewStates.Visible));
            // Compares the full address, e.g. the first row expects ".../AppManifest/" followed by
            // "AppInboxSARP.html".
            Assert.True(Until(() => View<WebView>(Resource.Id.webView).Shows == "https://www.emergency-app.example/AppManifest/" + page));
            Assert.True(Until(() => View<ImageButton>(Resource.Id.imageButton).Visibility == alarmButton));
            // Unlike the offline test, an ad request must be recorded here.
            WaitFor("AD request");
        }

        [Fact]
        public void TickerRunsTheExpressNewsSpeaksItAndOpensItsPage()
        {
            StartHome("SpeachOn=1");
            Assert.True(Until(() => View<TextView>(Resource.Id.textmarquee).Text.StartsWith("EILMELDUNG :")));
            var ticker = View<TextView>(Resource.Id.textmarquee).Text;
            // The ticker text is passed as the failure message, so a short ticker shows what was
            // actually on screen.
            Assert.True(ticker.Length >= 100, ticker);
            Assert.Contains("Sturmwarnung im Norden", ticker);
            WaitFor("SPEAK Es liegt eine Eilmeldung vor. Diese lautet wie folgt: Sturmwarnung im Norden");
            // Both ticker checks (setup and resume) are done; the ticker holds one click handler.
            Assert.True(Until(() => Requests("GET www.emergency-app.example/index.php/allgemeines/29-eilnachricht") >= 2));
            AndroidStandIn.Phone.Run(() => { });
            // Reads View's private Click backing delegate by reflection. If the field name or
            // flags do not match, GetField returns null and GetValue throws. A second
            // subscription, for example on resume, would make the invocation list longer than one.
            var clicks = (System.Delegate)typeof(View).GetField("Click", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(View<TextView>(Resource.Id.textmarquee));
            Assert.Single(clicks.GetInvocationList());

            // Tapping the ticker should open the article's web page, and going back should finish
            // WebPageToastExpress.
            Do("tap textmarquee");
            WaitFor("WEB https://www.news-portal.example/index.php/allgemeines/29-eilnachricht");
            Do("back");
            WaitFor("ACTIVITY finish WebPageToastExpress");
        }

        [Fact]
        public void ExpressNewsSettingIsUsedOnce()
        {
            // After the ticker has shown the express news, the setting should be put back to "0".
            Start("", "ExpressNews=1");
            Assert.True(Until(() => View<TextView>(Resource.Id.textmarquee).Text.StartsWith("EILMELDUNG :")));
            Assert.True(Until(() => Setting("ExpressNews") == "0"));
        }

        /// <summary>
        /// The radii are R1=100 and R2=500. 50 lies inside R1 and gives green "G", 300 lies between
        /// the radii and gives yellow "Y", 600 lies beyond R2 and gives red "R".
        /// </summary>
        [Theory]
        [InlineData("50", "traffic_light_green200px", "G")]
        [InlineData("300", "traffic_light_yellow200px", "Y")]
        [InlineData("600", "traffic_light_red200px", "R")]
        public void GeofenceLightFollowsTheDistance(string distance, string light, string status)
        {
            Start("", "Entfernung=" + distance, "GeoFenceR1=100", "GeoFenceR2=500");
            Assert.True(Until(() => View<ImageButton>(Resource.Id.imageButton)?.Shows == "@drawable/" + light, 20));
            Assert.True(Until(() => Setting("GeoFStatus") == status));
        }

        [Fact]
        public void GeofenceOnTheInnerRadiusKeepsTheLight()
        {
            // A distance equal to R1 is expected to fall in no band. Until must stay false over
            // its wait of 6, so no GeoFStatus is written, and the button keeps its iconRTM
            // drawable.
            Start("", "Entfernung=100", "GeoFenceR1=100", "GeoFenceR2=500");
            Assert.False(Until(() => Setting("GeoFStatus") != null, 6));
            Assert.Equal("@drawable/iconRTM", View<ImageButton>(Resource.Id.imageButton).Shows);
        }
    }
}
