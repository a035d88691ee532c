// Stand-in for the Android host: the phone's own state (network, position, permissions, hardware) and
// what it shows. The device program and the tests set it; the other stand-in files read it and print here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Device")]

namespace AndroidStandIn
{
    public static class Phone
    {
        public static bool Online = true;
        public static Android.Locations.Location Location;
        public static readonly HashSet<string> Granted = new HashSet<string>();
        public static bool Telephony = true;
        public static string AndroidId = "9774d56d682e549c";
        public static int WidthPixels = 1080, HeightPixels = 2400;
        public static string Token = "token-1";
        public static string DataDir = Path.Combine(Path.GetTempPath(), "alvavel-phone");
        public static Action<string> Out = Console.WriteLine;
        public static readonly List<string> Records = new List<string>();
        public static AlertDialog Dialog;
        public static readonly List<Activity> Activities = new List<Activity>();
        internal static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();
        internal static readonly Looper Worker = new Looper("worker");
        static Application app;

        public static Application App => app ??= new Application();
        public static Activity Top { get { lock (Activities) return Activities.LastOrDefault(); } }

        /// <summary>A new phone: nothing recorded, no activity, receiver, dialog, permission or position.</summary>
        public static void Reset()
        {
            lock (Records) Records.Clear();
            lock (Activities) Activities.Clear();
            lock (Starting) Starting.Clear();
            lock (Receivers) Receivers.Clear();
            Android.Gms.Location.FusedLocationProviderClient.Clear();
            Dialog = null;
            Granted.Clear();
            Location = null;
            Telephony = true;
        }

        public static void Record(string kind, string text)
        {
            var line = kind + " " + text?.Replace("\r", "").Replace("\n", " | ");
            lock (Records) Records.Add(line);
            Out?.Invoke(line);
        }

        /// <summary>The app's data folder: shared_prefs/ for settings, files/ for Personal (SQLite files).</summary>
        public static void UseDataDir(string dir)
        {
            DataDir = dir;
            Directory.CreateDirectory(Path.Combine(dir, "files"));
            Directory.CreateDirectory(Path.Combine(dir, "shared_prefs"));
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(dir, "files"));
        }

        /// <summary>The network the phone reaches when online: the proxy of the replacement servers.</summary>
        public static IWebProxy Network;
        static readonly IWebProxy NoNetwork = new WebProxy("http://127.0.0.1:9");

        public static void SetOnline(bool online)
        {
            Online = online;
            HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = online ? Network : NoNetwork;
            Post(Xamarin.Essentials.Connectivity.RaiseChanged);
        }

        public static void SetLocation(double latitude, double longitude, double altitude)
        {
            Location = new Android.Locations.Location("fused") { Latitude = latitude, Longitude = longitude, Altitude = altitude };
            Post(() => Android.Gms.Location.FusedLocationProviderClient.Deliver(Location));
        }

        public static void Post(Action action) => Looper.MainLooper.Post(action);

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public static void Run(Action action)
        {
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw error;
        }

        /// <summary>Starts the activity as the launcher does: a new task on top of the stack.</summary>
        public static Activity Launch(Type activity, Intent intent = null)
        {
            Activity started = null;
            Run(() => started = StartActivity(intent ?? new Intent(App, activity)));
            return started;
        }

        public static Type LauncherActivity(Assembly app) => app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        static readonly List<Intent> Starting = new List<Intent>();

        /// <summary>As the phone's activity manager: the start is taken at once and the activity created on the main thread.
        /// ClearTop drops a start of the same activity that is still waiting, with every start after it.</summary>
        internal static void RequestActivity(Intent intent)
        {
            lock (Starting)
            {
                int same = intent.Flags.HasFlag(ActivityFlags.ClearTop) ? Starting.FindIndex(i => i.Component == intent.Component) : -1;
                if (same >= 0) Starting.RemoveRange(same, Starting.Count - same);
                Starting.Add(intent);
            }
            Post(() => { lock (Starting) if (!Starting.Remove(intent)) return; StartActivity(intent); });
        }

        internal static Activity StartActivity(Intent intent)
        {
            var previous = Top;
            previous?.PerformPause();
            // ClearTop without SingleTop: the running instance and every activity above it end, then a new one is created.
            int running;
            lock (Activities) running = intent.Flags.HasFlag(ActivityFlags.ClearTop) ? Activities.FindIndex(a => a.GetType() == intent.Component) : -1;
            while (running >= 0 && Activities.Count > running) Remove(Top);
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            lock (Activities) Activities.Add(activity);
            Record("ACTIVITY", "start " + intent.Component.Name);
            activity.PerformCreate();
            activity.PerformResume();
            return activity;
        }

        internal static void Finish(Activity activity)
        {
            if (!Activities.Contains(activity)) return;
            bool top = activity == Top;
            if (top) activity.PerformPause();
            Remove(activity);
            if (top) Top?.PerformResume();
        }

        /// <summary>Ends every activity of the app's task, the top one first.</summary>
        internal static void FinishTask()
        {
            Top?.PerformPause();
            while (Top != null) Remove(Top);
        }

        static void Remove(Activity activity)
        {
            activity.PerformDestroy();
            lock (Activities) Activities.Remove(activity);
            Record("ACTIVITY", "finish " + activity.GetType().Name);
        }

        // The app's resources: Resource.designer.cs names the ids, the layout and values XML travel in the app assembly.
        static Type designer;
        static Type Designer => designer ??= AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => (a, attr: a.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>()))
            .Where(x => x.attr != null && x.attr.IsApplication)
            .Select(x => x.a.GetType(x.attr.FullName)).First();

        public static int ResourceId(string kind, string name) =>
            (int)Designer.GetNestedType(char.ToUpper(kind[0]) + kind.Substring(1)).GetField(name.Replace('.', '_')).GetValue(null);

        public static string ResourceName(int id) => Designer.GetNestedTypes().SelectMany(t => t.GetFields())
            .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;

        internal static XDocument ResourceXml(string path)
        {
            using var stream = Designer.Assembly.GetManifestResourceStream(path);
            return stream == null ? null : XDocument.Load(stream);
        }

        internal static IEnumerable<XDocument> Values() => Designer.Assembly.GetManifestResourceNames()
            .Where(n => n.StartsWith("values/")).Select(ResourceXml);
    }
}
