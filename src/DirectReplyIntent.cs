/*
 * Three intent services each read DeviceID and ReceiverID from the settings store, send one
 * "DIRECTMSG:ReceiverID:DeviceID:payload" message through BW0AzureServices, and post a local
 * "Gesendet" notice only when that send reports success. DirectReplyIntent takes its payload from
 * the reply text in the intent's RemoteInput results, typed or voice. PregTrue and PregFalse send
 * the fixed payloads SUCCESS and DENY through the premium send call. Every async call is blocked
 * on with .Result on the service worker thread. All notices go to one channel, under ID 2 unless a
 * MessageID extra gives another.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AlvaVel.Common;

namespace AlvaVel
{
    /// <summary>
    /// The fixed Java name lets a PendingIntent address this service, and with Exported false only
    /// this app can start it.
    /// </summary>
    [Service(Name = "com.wNachrichtenSchwerbehinderungCo_5660707.DirectReplyIntent", Exported = false)]
    public class DirectReplyIntent : Android.App.IntentService
    {
        /// <summary>
        /// Key under which the typed reply is read from the RemoteInput results. The RemoteInput
        /// that offers the reply must use the same key, or Result stays empty.
        /// </summary>
        public static string KEY_TEXT_REPLY = "key_text_reply";
        public static string KEY_NOTIFY_ID = "key_notify_id";
        private string remoteInputResultKey;
        protected override void OnHandleIntent(Android.Content.Intent intent)
        {
            // The service stops when this returns, so each step is waited for here, on the
            // service's worker thread.
            // A null MessageID keeps ID 2. A non-numeric value makes Convert.ToInt32 throw.
            string InotifyID = intent.GetStringExtra("MessageID");
            // A fresh BW0utilitys per call has its own lock, which does not matter here because
            // only reads happen.
            BW0utilitys _Utils = new BW0utilitys();
            // Default notification ID, so confirmations without a MessageID replace one another.
            int notifyID = 2;
            // "NO" is sent in place of an ID that was never saved.
            string DeviceID = "NO";
            string ReceiverID = "NO";
            // This is null when the intent carries no RemoteInput results. The null-conditional
            // calls then give empty strings, and neither send runs.
            Bundle remoteInput = RemoteInput.GetResultsFromIntent(intent);
            string Result = remoteInput?.GetCharSequence(KEY_TEXT_REPLY) ?? string.Empty;
            // A second reply source, read under its own key. A non-empty value is sent on its own
            // and confirmed with a "Gesendet über Wearable!" title.
            string VResult = remoteInput?.GetCharSequence("extra_voice_reply") ?? string.Empty;

            var rDeviceID = _Utils.Vretrieveset("DeviceID").Result; if (rDeviceID != null) { DeviceID = rDeviceID; }
            var rReceiverID = _Utils.Vretrieveset("ReceiverID").Result; if (rReceiverID != null) { ReceiverID = rReceiverID; }
            if (InotifyID != null) { notifyID = Convert.ToInt32(InotifyID); }

            // All three services in this document use the same channel ID and name, so their
            // notices share one channel.
            string CHANNEL_ID = "Push_Channel_01";
            string name = "BrokerChannel";
            Java.Lang.ICharSequence channelName = new Java.Lang.String(name);
            // Created per intent. Its send result, read through .Result, decides whether a
            // confirmation is posted.
            BW0AzureServices _Azure = new BW0AzureServices();

            // When both keys hold text, both branches run and two messages are sent. Each is
            // confirmed only when it went out.
            // Colons inside the reply text are sent unchanged as part of the last field.
            if (Result != null && Result.Length > 0 && _Azure.SendRawNotificationAsync("DIRECTMSG:" + ReceiverID + ":" + DeviceID + ":" + Result).Result)
            {
                // Fetched only after a successful send, so a failed send shows nothing on screen.
                var notificationManager = NotificationManager.FromContext(this);
                // Channels exist from Android 8.0 on. Below that, the builder takes no channel and
                // the colorized flag is left out.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var channel = new NotificationChannel(CHANNEL_ID, channelName, NotificationImportance.High);
                    channel.EnableLights(true);
                    channel.EnableVibration(true);
                    // Creating a channel that already exists does not reset its settings, so
                    // running this on every send leaves user changes to the channel in place.
                    notificationManager.CreateNotificationChannel(channel);
                    var notification = new Notification.Builder(this, CHANNEL_ID)
                                 .SetContentTitle("Gesendet!")
                                 .SetContentText("Ihre Nachricht an den Absender wurde gesendet.")
                                 .SetCategory(Notification.CategoryAlarm)
                                 .SetColorized(true)
                                 .SetAutoCancel(true)
                                 .SetSmallIcon(Resource.Drawable.icon)
                                 .SetChannelId(CHANNEL_ID).Build();
                    // Notify replaces any notification currently shown under the same ID, so this
                    // confirmation takes the place of one posted with notifyID.
                    notificationManager.Notify(notifyID, notification);
                }
                else
                {
                    // Below Android 8.0 the context-only builder is used, since notifications
                    // there have no channel.
                    var notification = new Notification.Builder(this)
                                 .SetContentTitle("Gesendet!")
                                 .SetContentText("Ihre Nachricht an den Absender wurde gesendet.")
                                 .SetCategory(Notification.CategoryAlarm)
                                 .SetAutoCancel(true)
                                 .SetSmallIcon(Resource.Drawable.icon)
                                 .Build();
                    notificationManager.Notify(notifyID, notification);
                }


            }

            // Both sends use notifyID, so when both run, the second confirmation replaces the
            // first.
            if (VResult != null && VResult.Length > 0 && _Azure.SendRawNotificationAsync("DIRECTMSG:" + ReceiverID + ":" + DeviceID + ":" + VResult).Result)
            {
                var notificationManager = NotificationManager.FromContext(this);
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var channel = new NotificationChannel(CHANNEL_ID, channelName, NotificationImportance.High);
                    channel.EnableLights(true);
                    channel.EnableVibration(true);
                    notificationManager.CreateNotificationChannel(channel);
                    var notification = new Notification.Builder(this, CHANNEL_ID)
                                 .SetContentTitle("Gesendet über Wearable!")
                                 .SetContentText("Ihre Nachricht an den Absender wurde gesendet.")
                                 .SetCategory(Notification.CategoryAlarm)
                                 .SetColorized(true)
                                 .SetAutoCancel(true)
                                 .SetSmallIcon(Resource.Drawable.icon)
                                 .SetChannelId(CHANNEL_ID).Build();
                    notificationManager.Notify(notifyID, notification);
                }
                else
                {
                    var notification = new Notification.Builder(this)
                                 .SetContentTitle("Gesendet über Wearable!")
                                 .SetContentText("Ihre Nachricht an den Absender wurde gesendet.")
                                 .SetCategory(Notification.CategoryAlarm)
                                 .SetAutoCancel(true)
                                 .SetSmallIcon(Resource.Drawable.icon)
                                 .Build();
                    notificationManager.Notify(notifyID, notification);
                }


            }


        }
    }

    [Service(Name = "com.wNachrichtenSchwerbehinderungCo_5660707.PregTrue", Exported = false)]
    public class PregTrue : Android.App.IntentService
    {
        /// <summary>
        /// Same flow as DirectReplyIntent, but with a fixed SUCCESS payload and no intent extras
        /// read, so the notice always uses ID 2.
        /// </summary>
        protected override void OnHandleIntent(Android.Content.Intent intent)
        {
            // Waited for as in DirectReplyIntent, so the service does not stop before the send.
            BW0utilitys _Utils = new BW0utilitys();
            string DeviceID = "NO";
            string ReceiverID = "NO";

            // Missing IDs fall back to "NO", as in DirectReplyIntent.
            var rDeviceID = _Utils.Vretrieveset("DeviceID").Result; if (rDeviceID != null) { DeviceID = rDeviceID; }
            var rReceiverID = _Utils.Vretrieveset("ReceiverID").Result; if (rReceiverID != null) { ReceiverID = rReceiverID; }


            // Fixed ID 2, so this notice replaces any other shown under ID 2, including
            // DirectReplyIntent's default confirmation.
            int notifyID = 2;
            string CHANNEL_ID = "Push_Channel_01";
            string name = "BrokerChannel";
            Java.Lang.ICharSequence channelName = new Java.Lang.String(name);
            BW0AzureServices _Azure = new BW0AzureServices();

            // The local notice appears only when this send went out.
            if (!_Azure.SendRawNotificationPremiumAsync("DIRECTMSG:" + ReceiverID + ":" + DeviceID + ":SUCCESS").Result) { return; }
            var notificationManager = NotificationManager.FromContext(this);
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel(CHANNEL_ID, channelName, NotificationImportance.High);
                channel.EnableLights(true);
                channel.EnableVibration(true);
                notificationManager.CreateNotificationChannel(channel);
                var notification = new Notification.Builder(this, CHANNEL_ID)
                             .SetContentTitle("Gesendet!")
                             .SetContentText("Die Registrierungsanforderung wurde genehmigt")
                             .SetCategory(Notification.CategoryAlarm)
                             .SetColorized(true)
                             .SetAutoCancel(true)
                             .SetSmallIcon(Resource.Drawable.icon)
                             .SetChannelId(CHANNEL_ID).Build();
                notificationManager.Notify(notifyID, notification);
            }
            else
            {
                var notification = new Notification.Builder(this)
                             .SetContentTitle("Gesendet!")
                             .SetContentText("Die Registrierungsanforderung wurde genehmigt")
                             .SetCategory(Notification.CategoryAlarm)
                             .SetAutoCancel(true)
                             .SetSmallIcon(Resource.Drawable.icon)
                             .Build();
                notificationManager.Notify(notifyID, notification);
            }


        }
    }
    [Service(Name = "com.wNachrichtenSchwerbehinderungCo_5660707.PregFalse", Exported = false)]
    public class PregFalse : Android.App.IntentService
    {
        /// <summary>
        /// Mirrors PregTrue; only the DENY payload and the notice text differ.
        /// </summary>
        protected override void OnHandleIntent(Android.Content.Intent intent)
        {
            // Waited for as in DirectReplyIntent, so the service does not stop before the send.
            BW0utilitys _Utils = new BW0utilitys();
            string DeviceID = "NO";
            string ReceiverID = "NO";

            var rDeviceID = _Utils.Vretrieveset("DeviceID").Result; if (rDeviceID != null) { DeviceID = rDeviceID; }
            var rReceiverID = _Utils.Vretrieveset("ReceiverID").Result; if (rReceiverID != null) { ReceiverID = rReceiverID; }


            int notifyID = 2;
            string CHANNEL_ID = "Push_Channel_01";
            string name = "BrokerChannel";
            Java.Lang.ICharSequence channelName = new Java.Lang.String(name);
            BW0AzureServices _Azure = new BW0AzureServices();

            // Without a successful send, the method returns and no notice is posted.
            if (!_Azure.SendRawNotificationPremiumAsync("DIRECTMSG:" + ReceiverID + ":" + DeviceID + ":DENY").Result) { return; }
            var notificationManager = NotificationManager.FromContext(this);
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel(CHANNEL_ID, channelName, NotificationImportance.High);
                channel.EnableLights(true);
                channel.EnableVibration(true);
                notificationManager.CreateNotificationChannel(channel);
                var notification = new Notification.Builder(this, CHANNEL_ID)
                             .SetContentTitle("Gesendet!")
                             .SetContentText("Die Registrierungsanforderung wurde abgelehnt!")
                             .SetCategory(Notification.CategoryAlarm)
                             .SetColorized(true)
                             .SetAutoCancel(true)
                             .SetSmallIcon(Resource.Drawable.icon)
                             .SetChannelId(CHANNEL_ID).Build();
                // Same ID 2 as PregTrue, so an approval notice and a denial notice cannot be shown
                // together.
                notificationManager.Notify(notifyID, notification);
            }
            else
            {
                var notification = new Notification.Builder(this)
                             .SetContentTitle("Gesendet!")
                             .SetContentText("Die Registrierungsanforderung wurde abgelehnt!")
                             .SetCategory(Notification.CategoryAlarm)
                             .SetAutoCancel(true)
                             .SetSmallIcon(Resource.Drawable.icon)
                             .Build();
                notificationManager.Notify(notifyID, notification);
            }

        }
    }

}
