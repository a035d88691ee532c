/*
 * Obtains a push token for the configured sender through the Instance ID API and registers it with
 * the notification hub named by the constants, logging the token or the failure. GetToken is a
 * blocking network call, so Register must not run on the UI thread.
 */
using System;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Iid;
using Android.Util;
using WindowsAzure.Messaging;

namespace AlvaVel
{
    /// <summary>
    /// Registers the device's current push token at the Android notification hub, so that the
    /// hub's notifications reach this device.
    /// </summary>
    public static class MyRegistrationService
    {
        const string HubName = "euschwerbandroid";
        const string ConnectionString = "Endpoint=sb://euschwerbandroid.servicebus.windows.net/;SharedAccessKeyName=Listen2018;SharedAccessKey=<shared-access-key>";
        const string SenderID = "<GCM_SENDER_ID>";

        public static void Register(Context context)
        {
            try
            {
                string token = InstanceID.GetInstance(context).GetToken(SenderID, GoogleCloudMessaging.InstanceIdScope, null);
                NotificationHub hub = new NotificationHub(HubName, ConnectionString, context);
                hub.Register(token);
                Log.Info("MyRegistrationService", "Token registriert: " + token);
            }
            catch (Exception e)
            {
                // Any exception, from the token request or the hub registration, is only logged,
                // and the caller is not told.
                Log.Info("MyRegistrationService", "Registrierung fehlgeschlagen: " + e.Message);
            }
        }
    }
}
