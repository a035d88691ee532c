/*
 * Android activity that logs a debug message through AzureServices, then shows one fixed web page
 * in a WebView with JavaScript and zoom enabled; pressing back closes the activity together with
 * its task.
 */
using Xamarin.Essentials;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using AlvaVel.Common;

namespace AlvaVel
{
    /// <summary>
    /// MainLauncher is false, so this screen only opens when another component starts it with an
    /// Intent.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.MyTheme", MainLauncher = false, Icon = "@drawable/iconRTM")]
    public class WebPageToastExpress : Activity
    {

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            // ServiceBus MSg senden
            AzureServices myServiceBusErrorLogger = new AzureServices();
            myServiceBusErrorLogger.CreateServiceBusMSG("Webseite aus Eilmeldung anzeigen", "debug");

            // The layout must be set before FindViewById, otherwise the WebView lookup finds
            // nothing.
            SetContentView(Resource.Layout.eilmeldung_webpage_1);

            // Insert HTML URL into Webview
            WebView myWebview = FindViewById<WebView>(Resource.Id.web_page);
            myWebview.LoadUrl("https://www.news-portal.example/index.php/allgemeines/29-eilnachricht");
            myWebview.Settings.JavaScriptEnabled = true;
            myWebview.Settings.BuiltInZoomControls = true;
            myWebview.Settings.SetSupportZoom(true);
            myWebview.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
            // Scrollbars are drawn over the page content and stay visible instead of fading out.
            myWebview.ScrollbarFadingEnabled = false;
        }

        public override void OnBackPressed()
        {
            // Removes the whole task, so back does not return to an earlier screen of the app.
            FinishAndRemoveTask();
            Finish();
        }

    }

}
