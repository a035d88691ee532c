/*
 * Starts the app: records the UI culture, telephony support and Android ID, loads two settings
 * flags, wires three buttons that swap fragments in one container, shows the start page and binds
 * the location service. Every start-page display replaces the two shared geofence timers, so only
 * the newest StartPage receives their callbacks.
 */
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Widget;
using AndroidX.AppCompat.App;
using AlvaVel.Common;
using AlvaVel.Fragments;
using AlvaVel.Helpers;
using AlvaVel.Services;

namespace AlvaVel
{
    /// <summary>
    /// The launcher: reads the device and the settings, shows the StartPage and navigates between
    /// StartPage, RSSView and TestPage in fragment_content.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.MyTheme", MainLauncher = true, Icon = "@drawable/iconRTM")]
    public class MainActivity : AppCompatActivity
    {
        public static bool AdMobOn = true;
        public static bool HardwareSMSR = false;
        public static bool HardwareSMSS = false;
        public static string IMUI = "";
        public static bool SpeachOn = false;
        public static bool SenderSMSUser = false;
        public static bool InitializeApp = true;

        LocationUpdateServiceConnection locationServiceConnection;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);

            utilitys _Utility = new utilitys();
            IMUI = CultureInfo.CurrentUICulture.Name;
            // Without the telephony feature the device can neither send nor receive SMS.
            HardwareSMSR = PackageManager.HasSystemFeature(PackageManager.FeatureTelephony);
            // Sending and receiving are treated alike, so the send flag copies the receive flag.
            HardwareSMSS = HardwareSMSR;
            VariablenPublic.DeviceHardwareID = Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId);

            // A flag only ever switches on here: a stored value containing "1" sets it, while a
            // missing key or "0" leaves the static as it was, which is false in a fresh process.
            string _SpeachOn = await _Utility.Vretrieveset("SpeachOn");
            if (_SpeachOn != null)
            {
                if (_SpeachOn.Contains("1")) { SpeachOn = true; }
            }
            string _AllowFineLocation = await _Utility.Vretrieveset("AllowFineLocation");
            if (_AllowFineLocation != null)
            {
                if (_AllowFineLocation.Contains("1")) { VariablenPublic.AllowFineLocation = true; }
            }

            // These handlers and ShowStartPage run only after both awaited reads finish, so the
            // buttons do nothing until then.
            FindViewById<Button>(Resource.Id.navStartPage).Click += (sender, e) => ShowStartPage();
            FindViewById<Button>(Resource.Id.navRSSView).Click += (sender, e) =>
            {
                RSSView.UserCall = true;
                VariablenPublic.StartPageFocus = false;
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_content, RSSView.NewInstance()).Commit();
            };
            // Unlike the other two buttons, this one uses FragmentManager instead of
            // SupportFragmentManager.
            FindViewById<Button>(Resource.Id.navTestPage).Click += (sender, e) =>
            {
                VariablenPublic.StartPageFocus = false;
                FragmentManager.BeginTransaction().Replace(Resource.Id.fragment_content, TestPage.NewInstance()).Commit();
            };
            ShowStartPage();

            // Each new location of the bound service comes back as a broadcast and is shown as a toast.
            RegisterReceiver(new LocationUpdateServiceBroadcast { Context = this }, new IntentFilter(LocationUpdateService.ActionLocationBroadcast));
            locationServiceConnection = new LocationUpdateServiceConnection(null);
            // AutoCreate creates the service if needed and keeps it alive while this binding
            // exists.
            BindService(new Intent(this, typeof(LocationUpdateService)), locationServiceConnection, Bind.AutoCreate);
        }

        /// <summary>
        /// Shows a new StartPage and runs the geofence timers on it.
        /// </summary>
        void ShowStartPage()
        {
            StartPage startPage = StartPage.NewInstance();
            StartPage.UserCall = true;
            VariablenPublic.StartPageFocus = true;
            // Commit only schedules the replacement, so the timers below may fire before the page
            // is attached.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_content, startPage).Commit();

            // Disposing first stops the previous page's callbacks; the null-conditional call
            // covers the first display, when no timer exists yet.
            VariablenPublic.Rtimer?.Dispose();
            VariablenPublic.Timer?.Dispose();
            // Both repeat every 2000 ms, ReaderStatus from 0 ms and CheckStatus from 1000 ms, so
            // they alternate at 0, 1, 2, 3 s; the callbacks run on thread-pool threads, not the UI
            // thread.
            VariablenPublic.Rtimer = new Timer(startPage.ReaderStatus, null, 0, 2000);
            VariablenPublic.Timer = new Timer(startPage.CheckStatus, null, 1000, 2000);
        }
    }
}
