/*
 * Shows a short toast with the location carried under the named extra of each received intent, and
 * ignores intents without one. The toast uses the Context property, not the context passed to
 * OnReceive, so the property must be set before a broadcast arrives.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Util;
using Android.Widget;
using AlvaVel.Services;

namespace AlvaVel.Services
{
    internal class LocationUpdateServiceBroadcast : BroadcastReceiver
    {
        public Context Context { get; set; }

        public override void OnReceive(Context context, Intent intent)
        {
            Location mLocation = intent.GetParcelableExtra("com.wNachrichtenSchwerbehinderungCo_5660707.location") as Location;
            if (mLocation != null)
            {
                Toast.MakeText(Context, mLocation.ToString(), ToastLength.Short).Show();
            }
        }
    }
}
