// Stand-in for the Android host: Android.Content (contexts, intents, settings files, receivers, services),
// Android.Content.PM/Res, Android.Provider, Android.Manifest and Android.Resource.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.OS;
using AndroidStandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0, MultiProcess = 4 }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, FromBackground = 0x4, NewTask = 0x10000000, SingleTop = 0x20000000 }

    [Flags]
    public enum Bind { AutoCreate = 1 }

    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) =>
            new SharedPreferences(Path.Combine(Phone.DataDir, "shared_prefs", name + ".xml"));

        public virtual void StartActivity(Intent intent) => Phone.RequestActivity(intent);

        /// <summary>
        /// Unlike Android, which starts a service later on the main thread and calls OnCreate only
        /// once while it runs, this stub makes a new instance on the caller's thread and calls
        /// OnCreate and OnStartCommand at once, every time.
        /// </summary>
        public virtual ComponentName StartService(Intent intent)
        {
            var service = (Service)Activator.CreateInstance(intent.Component);
            Phone.Record("SERVICE", "start " + intent.Component.Name);
            service.OnCreate();
            service.OnStartCommand(intent, 0, 1);
            return new ComponentName(intent.Component);
        }

        /// <summary>
        /// The flags are ignored, and each bind makes and creates a new instance, where Android
        /// binds to the running service.
        /// </summary>
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            var instance = (Service)Activator.CreateInstance(service.Component);
            Phone.Record("SERVICE", "bind " + service.Component.Name);
            instance.OnCreate();
            var binder = instance.OnBind(service);
            Phone.Post(() => conn.OnServiceConnected(new ComponentName(service.Component), binder));
            return true;
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Phone.Receivers) Phone.Receivers.Add((receiver, filter));
            return null;
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Phone.Record("BROADCAST", intent.Action);
            lock (Phone.Receivers)
                foreach (var (receiver, filter) in Phone.Receivers.Where(r => r.filter.Actions.Contains(intent.Action)))
                    Phone.Post(() => receiver.OnReceive(this, intent));
        }

        /// <summary>
        /// Any name but the layout inflater gives null here, where Android returns the named system
        /// service.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name == LayoutInflaterService ? new Views.LayoutInflater(this) : null;
        public virtual Res.Resources Resources => new Res.Resources();
        public virtual PM.PackageManager PackageManager => new PM.PackageManager();
        public virtual ContentResolver ContentResolver => new ContentResolver();
        internal virtual PM.Permission CheckSelfPermission(string permission) =>
            Phone.Granted.Contains(permission) ? PM.Permission.Granted : PM.Permission.Denied;
    }

    public class ContextWrapper : Context { }

    public class ContentResolver : Java.Lang.Object { }

    public class ComponentName : Java.Lang.Object
    {
        internal ComponentName(Type component) { ClassName = component.FullName; }
        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        internal Type Component;
        readonly Bundle extras = new Bundle();
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }
        public string Action { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras => extras;
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { extras.PutString(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { extras.Put(name, value); return this; }
        public string GetStringExtra(string name) => extras.GetString(name);
        public Java.Lang.Object GetParcelableExtra(string name) => extras.Get(name) as Java.Lang.Object;
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();
        public IntentFilter(string action) { Actions.Add(action); }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface ISharedPreferences : IDisposable
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
        bool Commit();
    }

    /// <summary>One XML file per name, as on the phone; read on every call, so other instances see each write.</summary>
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object FileLock = new object();
        readonly string file;
        readonly Dictionary<string, string> pending = new Dictionary<string, string>();
        public SharedPreferences(string file) { this.file = file; }

        Dictionary<string, string> Load() => File.Exists(file)
            ? XDocument.Load(file).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
            : new Dictionary<string, string>();

        public string GetString(string key, string defValue)
        {
            lock (FileLock) return Load().TryGetValue(key, out var v) ? v : defValue;
        }

        public ISharedPreferencesEditor Edit() => new SharedPreferences(file);
        public ISharedPreferencesEditor PutString(string key, string value) { pending[key] = value; return this; }
        /// <summary>
        /// Apply writes the file synchronously here, while Android's Apply writes it in the
        /// background.
        /// </summary>
        public void Apply() => Commit();

        public bool Commit()
        {
            lock (FileLock)
            {
                var all = Load();
                foreach (var p in pending) all[p.Key] = p.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                new XElement("map", all.Select(p => new XElement("string", new XAttribute("name", p.Key), p.Value))).Save(file);
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureTelephony = "android.hardware.telephony";
        /// <summary>
        /// Only telephony can report true here; Android answers for every feature the device has.
        /// </summary>
        public bool HasSystemFeature(string name) => name == FeatureTelephony && Phone.Telephony;
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Util.DisplayMetrics DisplayMetrics => new Util.DisplayMetrics { WidthPixels = Phone.WidthPixels, HeightPixels = Phone.HeightPixels };
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// Any name but AndroidId gives null in this stub, unlike Android, which reads the
            /// secure setting.
            /// </summary>
            public static string GetString(Content.ContentResolver resolver, string name) => name == AndroidId ? Phone.AndroidId : null;
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReceiveSms = "android.permission.RECEIVE_SMS";
            public const string SendSms = "android.permission.SEND_SMS";
        }
    }

    public static class Resource
    {
        public static class Color
        {
            public const int HoloBlueDark = 17170451;
            public const int HoloBlueLight = 17170450;
        }

        public static class Layout
        {
            public const int SimpleSpinnerDropDownItem = 17367049;
            public const int SimpleSpinnerItem = 17367048;
        }
    }
}
