// Stand-in for the Android host: Android.OS (one main looper thread), Android.Util and Android.Runtime.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using AndroidStandIn;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        static Looper main;
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        internal Looper(string name)
        {
            thread = new Thread(Loop) { IsBackground = true, Name = name };
            thread.Start();
        }

        public static Looper MainLooper { get { lock (typeof(Looper)) return main ??= new Looper("main"); } }
        internal bool IsCurrent => Thread.CurrentThread == thread;
        internal void Post(Action action) => queue.Add(action);

        void Loop()
        {
            // As in Xamarin.Android, only the main thread has a SynchronizationContext; an await on
            // another looper (an IntentService's worker) goes on on the thread pool.
            if (thread.Name == "main") SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                // A failing action is recorded as a crash and the loop goes on, whereas on Android
                // an uncaught exception on the main thread ends the app.
                try { action(); }
                catch (Exception e) { Phone.Record("CRASH", e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim()); }
            }
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper looper;
            public LooperContext(Looper looper) { this.looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;
        public Handler(Looper looper) { this.looper = looper; }
        public bool Post(Action action) { looper.Post(action); return true; }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void PutString(string key, string value) => values[key] = value;
        /// <summary>
        /// Any value is turned into text here; Android's GetString gives null when the key holds a
        /// non-string value.
        /// </summary>
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v?.ToString() : null;
        public void PutCharSequence(string key, string value) => values[key] = value;
        public string GetCharSequence(string key) => GetString(key);
        public void PutDouble(string key, double value) => values[key] = value;
        public double GetDouble(string key, double defaultValue) => values.TryGetValue(key, out var v) && v is double d ? d : defaultValue;
        public void PutBundle(string key, Bundle value) => values[key] = value;
        public Bundle GetBundle(string key) => values.TryGetValue(key, out var v) ? v as Bundle : null;
        public ICollection<string> KeySet() => values.Keys;
        internal void Put(string key, object value) => values[key] = value;
        internal object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
    }

    public interface IBinder { }

    public class Binder : Java.Lang.Object, IBinder { }

    public interface IParcelable { }

    public enum BuildVersionCodes { N = 24, O = 26, Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at Q here, unlike a device, which reports its own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Info(string tag, string msg) => Print("I", tag, msg);
        public static int Debug(string tag, string msg) => Print("D", tag, msg);
        public static int Debug(string tag, string format, params object[] args) => Print("D", tag, string.Format(format, args));
        public static int Warn(string tag, string msg) => Print("W", tag, msg);
        /// <summary>
        /// Always 0 here; Android's Log returns the number of bytes written.
        /// </summary>
        static int Print(string level, string tag, string msg) { Phone.Record("LOG", level + "/" + tag + ": " + msg); return 0; }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}
