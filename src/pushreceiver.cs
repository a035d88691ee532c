/*
 * Google Cloud Messaging listener services. A token refresh re-runs registration through
 * MyRegistrationService. For each received push, the data bundle is logged key by key at debug
 * level, then a debug message is sent through AzureServices.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Gms.Iid;
using Android.Gms.Gcm;
using AlvaVel.Common;

namespace AlvaVel
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" })]
    public class MyInstanceIDListenerService : InstanceIDListenerService
    {
        public override void OnTokenRefresh()
        {
            MyRegistrationService.Register(this);
        }
    }

    [Service(Exported = false), IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class MyGcmListenerService : GcmListenerService
    {
        public override void OnMessageReceived(string from, Bundle data)
        {
            if (data != null)
            {
                foreach (string key in data.KeySet())
                {
                    // GetString returns a value only for string entries, so entries of other types
                    // log an empty value.
                    Log.Debug("AZURE-NOTIFICATION-HUBS", "Key: {0}, Value: {1}", key, data.GetString(key));
                }
            }
            AzureServices _Azure = new AzureServices();
            _Azure.CreateServiceBusMSG("Push Notification empfangen.", "debug");
        }   
    }

}
