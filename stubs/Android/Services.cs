// Stand-in for the Android host: Google Play Services (Location, Tasks, Ads, Gcm, Iid), Android.Locations,
// Android.Telephony (SMS are printed, not sent) and Android.Speech.Tts (speech is printed, not played).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidStandIn;

namespace Android.Locations
{
    public class Location : Java.Lang.Object, IParcelable
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "Location[{0} {1:F6},{2:F6} alt={3}]", Provider, Latitude, Longitude, Altitude);
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result) { Result = result; }
        /// <summary>
        /// Always successful and already finished with its result in this stub; listeners are
        /// posted to the main looper.
        /// </summary>
        public bool IsSuccessful => true;
        public Java.Lang.Object Result { get; }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            Phone.Post(() => listener.OnComplete(this));
            return this;
        }
    }
}

namespace Android.Gms.Location
{
    using Android.Locations;

    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public static LocationRequest Create() => new LocationRequest();
        /// <summary>
        /// Priority and interval are ignored here; positions come only when the phone's location is
        /// set.
        /// </summary>
        public LocationRequest SetPriority(int priority) => this;
        public LocationRequest SetInterval(long millis) => this;
    }

    public class LocationResult : Java.Lang.Object
    {
        internal LocationResult(Location location) { LastLocation = location; }
        public Location LastLocation { get; }
    }

    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result) { }
    }

    /// <summary>Answers with the position the device set; each new position goes to the registered callbacks.</summary>
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        static readonly List<LocationCallback> Callbacks = new List<LocationCallback>();

        public Task<Location> GetLastLocationAsync() => System.Threading.Tasks.Task.FromResult(Phone.Location);
        public Android.Gms.Tasks.Task GetLastLocation() => new Android.Gms.Tasks.Task(Phone.Location);

        public System.Threading.Tasks.Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback)
        {
            lock (Callbacks) Callbacks.Add(callback);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        internal static void Clear()
        {
            lock (Callbacks) Callbacks.Clear();
        }

        internal static void Deliver(Location location)
        {
            lock (Callbacks) foreach (var c in Callbacks.ToList()) c.OnLocationResult(new LocationResult(location));
        }
    }
}

namespace Android.Gms.Ads
{
    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdView : ViewGroup
    {
        public AdView(Context context) : base(context) { }
        public void LoadAd(AdRequest request) => Phone.Record("AD", "request");
    }
}

namespace Android.Gms.Gcm
{
    public static class GoogleCloudMessaging
    {
        public const string InstanceIdScope = "GCM";
    }

    public class GcmListenerService : App.Service
    {
        public virtual void OnMessageReceived(string from, Bundle data) { }
        public override IBinder OnBind(Intent intent) => null;
    }
}

namespace Android.Gms.Iid
{
    public class InstanceIDListenerService : App.Service
    {
        public virtual void OnTokenRefresh() { }
        public override IBinder OnBind(Intent intent) => null;
    }

    public class InstanceID : Java.Lang.Object
    {
        public static InstanceID GetInstance(Context context) => new InstanceID();
        /// <summary>
        /// Arguments are ignored and the phone's set token comes back without any network call.
        /// </summary>
        public string GetToken(string authorizedEntity, string scope, Bundle extras) => Phone.Token;
    }
}

namespace Android.Telephony
{
    public class SmsManager : Java.Lang.Object
    {
        readonly int subscription;
        SmsManager(int subscription) { this.subscription = subscription; }
        public static SmsManager Default { get; } = new SmsManager(0);
        public static SmsManager GetSmsManagerForSubscriptionId(int subscriptionId) => new SmsManager(subscriptionId);

        // One SMS holds 160 characters; a longer text goes in parts of 153, as GSM does.
        public IList<string> DivideMessage(string text) => text.Length <= 160
            ? new List<string> { text }
            : Enumerable.Range(0, (text.Length + 152) / 153).Select(i => text.Substring(i * 153, Math.Min(153, text.Length - i * 153))).ToList();

        /// <summary>
        /// Only recorded: the service centre and the sent and delivery intents are ignored, so no
        /// PendingIntent is ever fired.
        /// </summary>
        public void SendMultipartTextMessage(string destinationAddress, string scAddress, IList<string> parts, IList<App.PendingIntent> sentIntents, IList<App.PendingIntent> deliveryIntents) =>
            Phone.Record("SMS", "to " + destinationAddress + " (SIM " + subscription + ", " + parts.Count + " parts): " + string.Concat(parts));
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult { Success = 0, Error = -1 }

    public enum QueueMode { Flush = 0, Add = 1 }

    public class TextToSpeech : Java.Lang.Object
    {
        /// <summary>
        /// Init always reports Success here.
        /// </summary>
        public TextToSpeech(Context context, IOnInitListener listener) => Phone.Post(() => listener.OnInit(OperationResult.Success));

        public OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId)
        {
            Phone.Record("SPEAK", text);
            return OperationResult.Success;
        }

        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }
    }
}
