// Stand-in for the phone: it starts the app as Android does (the activity marked MainLauncher), takes what a
// person does on the phone as commands, one per line on standard input, and prints what the phone shows.
// The replacement servers of stubs/Backend run in the same process behind a local HTTPS proxy.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AlvaVel.Backend;
using AndroidStandIn;

/// <summary>
/// Main first checks SSL_CERT_FILE, and when it does not name the backend's certificate file it
/// starts the same program again with that variable set and the same arguments, going through the
/// dotnet host when run that way, and returns the child's exit code. In the child, Start reads the
/// options, prepares the data folder, culture, screen size and network, starts the in-process
/// backend once and launches the launcher activity; the tests call Start and Execute directly.
/// Execute splits a line into words, with double quotes grouping spaces, and looks up views by
/// resource id name, accepting only visible ones. It runs screen actions through Phone.Run and
/// prints any exception message after a question mark instead of stopping. The pref command refuses
/// the licence keys.
/// </summary>
public static class Device
{
    public const string Commands = "screen, tap ID, type ID TEXT, item ID N, select ID N, pull ID, scroll ID, dialog positive|negative, back, " +
        "wait SECONDS, online, offline, grant PERMISSION, revoke PERMISSION, location LAT LON [ALT], pref KEY VALUE, " +
        "service NAME [key=value ...] [remote:key=value ...], push key=value ..., token, quit";

    public static BackendServer Backend;

    // The app's licence checks stay in force: no command sets them.
    static readonly string[] Licences = { "SMSAllertLicAktive", "ADMLicense", "GeoLicenseAktiv", "TwilioSMSLicense" };

    /// <summary>Options: --data DIR (kept between runs), --fresh (start from an empty data folder), --locale de-DE,
    /// --offline, --no-telephony, --size 1080x2400, --android-id ID.</summary>
    public static int Main(string[] args)
    {
        // The backend's test certificate is trusted only when SSL_CERT_FILE names it as the process starts.
        if (Environment.GetEnvironmentVariable("SSL_CERT_FILE") != BackendServer.CertificateFile)
        {
            var child = new ProcessStartInfo(Environment.ProcessPath);
            if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet") child.ArgumentList.Add(typeof(Device).Assembly.Location);
            args.ToList().ForEach(child.ArgumentList.Add);
            child.Environment["SSL_CERT_FILE"] = BackendServer.CertificateFile;
            using var process = Process.Start(child);
            process.WaitForExit();
            return process.ExitCode;
        }
        var options = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i++)
            options[args[i].TrimStart('-')] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "";
        Start(options);
        Console.WriteLine("PHONE ready. Commands: " + Commands);
        string line;
        while ((line = Console.ReadLine()) != null && Execute(line)) { }
        return 0;
    }

    public static void Start(IDictionary<string, string> options)
    {
        var data = options.TryGetValue("data", out var d) ? d : "phone-data";
        if (options.ContainsKey("fresh") && Directory.Exists(data)) Directory.Delete(data, true);
        Phone.UseDataDir(Path.GetFullPath(data));
        var culture = new CultureInfo(options.TryGetValue("locale", out var l) ? l : "de-DE");
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
        Phone.Telephony = !options.ContainsKey("no-telephony");
        if (options.TryGetValue("android-id", out var id)) Phone.AndroidId = id;
        if (options.TryGetValue("size", out var size))
        {
            Phone.WidthPixels = int.Parse(size.Split('x')[0]);
            Phone.HeightPixels = int.Parse(size.Split('x')[1]);
        }
        Backend ??= BackendServer.Start();
        Phone.Network = Backend.Proxy;
        Phone.SetOnline(!options.ContainsKey("offline"));
        Phone.Launch(Phone.LauncherActivity(typeof(AlvaVel.MainActivity).Assembly));
    }

    /// <summary>Runs one command; false on quit.</summary>
    public static bool Execute(string line)
    {
        var words = Split(line);
        if (words.Count == 0 || words[0].StartsWith("#")) return true;
        Console.WriteLine("> " + line);
        string Arg(int i) => words.Count > i ? words[i] : "";
        T View<T>() where T : View
        {
            var view = Phone.Top.FindViewById<T>(Phone.ResourceId("id", Arg(1)));
            return view?.Visibility == ViewStates.Visible ? view : throw new ArgumentException("no visible " + typeof(T).Name + " " + Arg(1) + " on the screen");
        }
        try
        {
            switch (words[0])
            {
                case "quit": return false;
                case "screen": Phone.Run(Screen); break;
                case "tap": Phone.Run(() => View<View>().PerformClick()); break;
                case "type": Phone.Run(() => View<TextView>().Text = Arg(2)); break;
                case "item": Phone.Run(() => View<AdapterView>().OnItemClick(int.Parse(Arg(2)))); break;
                case "select": Phone.Run(() => View<Spinner>().Select(int.Parse(Arg(2)))); break;
                case "pull": Phone.Run(() => View<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>().Pull()); break;
                case "scroll": Phone.Run(() => { var list = View<AbsListView>(); list.OnScrollState(ScrollState.TouchScroll); list.OnScrollState(ScrollState.Idle); }); break;
                case "dialog": Phone.Run(() => Phone.Dialog?.Press(Arg(1))); break;
                case "back": Phone.Run(() => Phone.Top?.OnBackPressed()); break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(Arg(1), CultureInfo.InvariantCulture))); break;
                case "online": Phone.SetOnline(true); break;
                case "offline": Phone.SetOnline(false); break;
                case "grant": Phone.Granted.Add(Permission(Arg(1))); break;
                case "revoke": Phone.Granted.Remove(Permission(Arg(1))); break;
                case "location":
                    Phone.SetLocation(double.Parse(Arg(1), CultureInfo.InvariantCulture), double.Parse(Arg(2), CultureInfo.InvariantCulture),
                        words.Count > 3 ? double.Parse(Arg(3), CultureInfo.InvariantCulture) : 0);
                    break;
                case "pref" when Licences.Contains(Arg(1)): Console.WriteLine("? licence settings are not set here"); break;
                case "pref": Phone.App.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).Edit().PutString(Arg(1), Arg(2)).Commit(); break;
                case "service": StartService(Arg(1), words.Skip(2)); break;
                case "push": OnWorker<Android.Gms.Gcm.GcmListenerService>(s => s.OnMessageReceived("push", Values(words.Skip(1)))); break;
                case "token":
                    Phone.Token = "token-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                    OnWorker<Android.Gms.Iid.InstanceIDListenerService>(s => s.OnTokenRefresh());
                    break;
                default: Console.WriteLine("? unknown command. Commands: " + Commands); break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("? " + e.Message);
        }
        return true;
    }

    static string Permission(string name) => name.Contains('.') ? name : "android.permission." + name;

    static void StartService(string name, IEnumerable<string> values)
    {
        var type = typeof(AlvaVel.MainActivity).Assembly.GetTypes().First(t => t.Name == name);
        var intent = new Intent(Phone.App, type);
        var remote = new Bundle();
        foreach (var (key, value) in values.Select(KeyValue))
        {
            if (key.StartsWith("remote:")) remote.PutCharSequence(key.Substring(7), value);
            else intent.PutExtra(key, value);
        }
        if (remote.KeySet().Count > 0) intent.Extras.PutBundle(RemoteInput.ResultsClipLabel, remote);
        Phone.App.StartService(intent);
    }

    static void OnWorker<T>(Action<T> call) where T : Service
    {
        var service = (T)Activator.CreateInstance(typeof(AlvaVel.MainActivity).Assembly.GetTypes().First(t => t.IsSubclassOf(typeof(T))));
        Phone.Worker.Post(() => call(service));
    }

    static Bundle Values(IEnumerable<string> words)
    {
        var bundle = new Bundle();
        foreach (var (key, value) in words.Select(KeyValue)) bundle.PutString(key, value);
        return bundle;
    }

    static (string, string) KeyValue(string word) => (word.Split('=', 2)[0], word.Contains('=') ? word.Split('=', 2)[1] : "");

    static List<string> Split(string line)
    {
        var words = new List<string>();
        var word = new System.Text.StringBuilder();
        bool quoted = false, any = false;
        foreach (var c in line.Trim())
        {
            if (c == '"') { quoted = !quoted; any = true; }
            else if (c == ' ' && !quoted) { if (any) words.Add(word.ToString()); word.Clear(); any = false; }
            else { word.Append(c); any = true; }
        }
        if (any) words.Add(word.ToString());
        return words;
    }

    /// <summary>Prints the visible views of the top activity: id, type and what each shows.</summary>
    static void Screen()
    {
        var top = Phone.Top;
        Console.WriteLine("SCREEN " + top?.GetType().Name + (Phone.Dialog != null ? " (dialog open: " + Phone.Dialog.Title + ")" : ""));
        if (top?.Content != null) Print(top.Content, "  ");
    }

    static void Print(View view, string indent)
    {
        if (view.Visibility != ViewStates.Visible) return;
        var shows = view.Shows;
        if (view.Id != -1 || !string.IsNullOrEmpty(shows))
        {
            Console.WriteLine(indent + (view.Id == -1 ? "-" : Phone.ResourceName(view.Id)) + " " + view.GetType().Name + (string.IsNullOrEmpty(shows) ? "" : " " + shows.Replace("\n", " ")));
            indent += "  ";
        }
        if (view is GridView grid && grid.Adapter != null)
            for (int i = 0; i < grid.Adapter.Count; i++) Print(grid.Adapter.GetView(i, null, grid), indent + "[" + i + "] ");
        else if (view is ViewGroup group)
            foreach (var child in group.ChildViews) Print(child, indent);
    }
}
