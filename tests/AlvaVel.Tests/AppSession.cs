using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Views;
using AlvaVel.Backend;
using AlvaVel.Common;
using AndroidStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlvaVel.Tests
{
    /// <summary>
    /// Starts the app on the stand-in phone as the device program does, each time with a new data
    /// folder and the given settings; the replacement servers run in this process.
    /// </summary>
    static class AppSession
    {
        public static BackendServer Servers => Device.Backend ??= BackendServer.Start();
        static StringWriter requests = new StringWriter();
        static readonly Dictionary<FieldInfo, object> Initial = new[] { typeof(VariablenPublic), typeof(MainActivity), typeof(StartPage), typeof(Fragments.RSSView) }
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).Where(f => !f.IsLiteral && !f.IsInitOnly)
            .ToDictionary(f => f, f => f.GetValue(null));

        /// <summary>How many requests of this session reached the replacement servers with this text.</summary>
        public static int Requests(string text)
        {
            lock (requests) return requests.ToString().Split('\n').Count(l => l.Contains(text));
        }

        /// <summary>A new phone with the settings ("Key=Value") in NEUSP, the app not started.</summary>
        public static void Fresh(params string[] settings)
        {
            VariablenPublic.Timer?.Dispose();
            VariablenPublic.Rtimer?.Dispose();
            Phone.Run(() => { }); // what the last test left on the main thread ends first
            Phone.Reset();
            // The app's static values start over, as in a new process.
            foreach (var field in Initial) field.Key.SetValue(null, field.Value);
            requests = new StringWriter();
            Servers.Log = TextWriter.Synchronized(requests);
            Phone.UseDataDir(Path.Combine(Path.GetTempPath(), "alvavel-test-" + Guid.NewGuid().ToString("N")));
            Phone.Network = Servers.Proxy;
            Phone.SetOnline(true);
            foreach (var setting in settings) Save(setting.Split('=', 2)[0], setting.Split('=', 2)[1]);
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
        }

        /// <summary>
        /// Launches the app as the device program does, with its options ("--offline", "--locale en-US"),
        /// and waits until MainActivity is set up (its last step binds the location service).
        /// </summary>
        public static void Start(string options, params string[] settings)
        {
            Fresh(settings);
            var parsed = new Dictionary<string, string> { ["data"] = Phone.DataDir };
            var words = options.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
                parsed[words[i].TrimStart('-')] = i + 1 < words.Length && !words[i + 1].StartsWith("--") ? words[++i] : "";
            Device.Start(parsed);
            WaitFor("SERVICE bind LocationUpdateService");
        }

        public static void Do(params string[] commands)
        {
            foreach (var command in commands) Device.Execute(command);
        }

        public static void Save(string key, string value) =>
            Phone.App.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).Edit().PutString(key, value).Commit();

        public static string Setting(string key) => Phone.App.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).GetString(key, null);

        public static List<string> Records()
        {
            lock (Phone.Records) return Phone.Records.ToList();
        }

        public static bool Saw(string text) => Records().Any(r => r.Contains(text));

        /// <summary>How many handles this process holds open on the file (or on its deleted copy).</summary>
        public static int OpenHandles(string file) => new DirectoryInfo("/proc/self/fd").GetFiles()
            .Count(fd => { try { return fd.LinkTarget?.StartsWith(file) == true; } catch (IOException) { return false; } });

        /// <summary>Waits until the condition holds, at most the given seconds.</summary>
        public static bool Until(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < end) Thread.Sleep(100);
            return condition();
        }

        /// <summary>Taps again, as a person would, until the tap shows the text.</summary>
        public static void TapUntil(string id, string text) =>
            Assert.True(Until(() => { Do("tap " + id); return Until(() => Saw(text), 1); }), "tap " + id + " never showed " + text);

        public static void WaitFor(string text, int seconds = 30) => Assert.True(Until(() => Saw(text), seconds), "not seen: " + text + "\n" + string.Join("\n", Records()));

        public static T View<T>(int id) where T : View => Phone.Top?.FindViewById<T>(id);

        /// <summary>
        /// Starts the app online and waits until the StartPage has set up its buttons: that is done
        /// when its second ticker check (the one after the setup) asks for the feed.
        /// </summary>
        public static void StartHome(params string[] settings)
        {
            Start("", settings);
            Assert.True(Until(() => Requests("GET feeds.emergency-app.example/news/rlNf") >= 2), "StartPage not set up");
        }
    }
}
