// Stand-in for the Android host: Android.App (application, activities, services, fragments, dialogs, notifications).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidStandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context => Phone.App;
    }

    public class Activity : ContextWrapper
    {
        readonly AndroidX.Fragment.App.FragmentManager fragments;
        View content;
        internal bool Resumed;

        public Activity() { fragments = new AndroidX.Fragment.App.FragmentManager(this); }

        public Intent Intent { get; set; }
        public FragmentManager FragmentManager => fragments;
        internal AndroidX.Fragment.App.FragmentManager Fragments => fragments;
        internal View Content => content;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layoutResID) => content = new LayoutInflater(this).Inflate(layoutResID, null);
        public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrent) action(); else Looper.MainLooper.Post(action);
        }

        public void Finish() => Phone.Post(() => Phone.Finish(this));
        public void FinishAndRemoveTask() => Phone.Post(Phone.FinishTask);

        /// <summary>
        /// OnCreate always receives null here; Android passes the saved state Bundle when an
        /// activity is re-created.
        /// </summary>
        internal void PerformCreate() => OnCreate(null);

        /// <summary>
        /// Fragments get OnStart and OnResume only after the activity's OnResume, whereas Android
        /// starts fragments right after the activity's OnStart.
        /// </summary>
        internal void PerformResume()
        {
            OnStart();
            OnResume();
            Resumed = true;
            fragments.Dispatch(f => { f.OnStart(); f.OnResume(); });
        }

        internal void PerformPause()
        {
            Resumed = false;
            fragments.Dispatch(f => { f.OnPause(); f.OnStop(); });
            OnPause();
            OnStop();
        }

        internal void PerformDestroy()
        {
            fragments.Dispatch(f => { f.OnDestroy(); f.OnDetach(); });
            OnDestroy();
        }
    }

    public enum StartCommandFlags { None = 0 }

    public enum StartCommandResult { NotSticky = 2 }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        /// <summary>
        /// Defaults to NotSticky, while Android's Service returns a sticky result by default.
        /// </summary>
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.NotSticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
    }

    /// <summary>Handles each intent on the worker thread and then stops, as Android's IntentService does.</summary>
    public abstract class IntentService : Service
    {
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // OnDestroy runs after every intent, while Android's IntentService stops only once its
            // queue is empty.
            Phone.Worker.Post(() => { OnHandleIntent(intent); Phone.Record("SERVICE", "stop " + GetType().Name); OnDestroy(); });
            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent) => null;
        protected abstract void OnHandleIntent(Intent intent);
    }

    public class Fragment : Java.Lang.Object
    {
        public Bundle Arguments { get; set; }
        public Activity Activity { get; internal set; }
        public Context Context => Activity;
        public View View { get; internal set; }
        public Content.Res.Resources Resources => Activity.Resources;
        public FragmentManager FragmentManager => Activity?.FragmentManager;
        internal int ContainerId;

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity activity;
        readonly List<Fragment> added = new List<Fragment>();
        internal FragmentManager(Activity activity) { this.activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Dispatch(Action<Fragment> call)
        {
            foreach (var f in added.ToList()) call(f);
        }

        internal void Add(int containerId, Fragment f)
        {
            var container = activity.FindViewById<ViewGroup>(containerId);
            f.Activity = activity;
            f.ContainerId = containerId;
            added.Add(f);
            f.OnAttach(activity);
            f.OnCreate(null);
            f.View = f.OnCreateView(new LayoutInflater(activity), container, null);
            if (f.View != null) container.AddView(f.View);
            f.OnActivityCreated(null);
            if (activity.Resumed) { f.OnStart(); f.OnResume(); }
        }

        internal void Remove(Fragment f)
        {
            if (!added.Remove(f)) return;
            if (activity.Resumed) { f.OnPause(); f.OnStop(); }
            activity.FindViewById<ViewGroup>(f.ContainerId)?.RemoveView(f.View);
            f.OnDestroyView();
            f.OnDestroy();
            f.OnDetach();
            f.Activity = null;
        }

        internal void Replace(int containerId, Fragment f)
        {
            foreach (var old in added.Where(a => a.ContainerId == containerId).ToList()) Remove(old);
            Add(containerId, f);
        }

        // Detach takes the fragment's view out of its container and Attach puts the same view back.
        internal void Detach(Fragment f) => activity.FindViewById<ViewGroup>(f.ContainerId)?.RemoveView(f.View);

        internal void Attach(Fragment f)
        {
            var container = activity.FindViewById<ViewGroup>(f.ContainerId);
            if (container != null && f.View != null && !container.Children.Contains(f.View)) container.AddView(f.View);
        }

        internal void Hide(Fragment f)
        {
            if (f.View != null) f.View.Visibility = ViewStates.Gone;
            f.OnHiddenChanged(true);
        }
    }

    /// <summary>Collects the operations; Commit runs them on the main thread afterwards, as Android does.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> ops = new List<Action>();
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        FragmentTransaction Op(Action op) { ops.Add(op); return this; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Op(() => manager.Add(containerViewId, fragment));
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op(() => manager.Replace(containerViewId, fragment));
        public FragmentTransaction Remove(Fragment fragment) => Op(() => manager.Remove(fragment));
        public FragmentTransaction Attach(Fragment fragment) => Op(() => manager.Attach(fragment));
        public FragmentTransaction Detach(Fragment fragment) => Op(() => manager.Detach(fragment));
        public FragmentTransaction Hide(Fragment fragment) => Op(() => manager.Hide(fragment));

        public int Commit()
        {
            // Always returns 0; Android's commit returns a negative number unless the transaction
            // was added to the back stack.
            Phone.Post(() => ops.ForEach(op => op()));
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();
    }

    public class AlertDialog : Java.Lang.Object
    {
        internal string Title, Message;
        internal readonly List<(string which, string text, EventHandler<DialogClickEventArgs> handler)> Buttons = new List<(string, string, EventHandler<DialogClickEventArgs>)>();

        public void Show()
        {
            Phone.Dialog = this;
            Phone.Record("DIALOG", Title + ": " + Message?.Trim() + string.Concat(Buttons.Select(b => " [" + b.which + ": " + b.text + "]")));
        }

        public void Dismiss()
        {
            if (Phone.Dialog == this) Phone.Dialog = null;
        }

        internal void Press(string which)
        {
            var button = Buttons.FirstOrDefault(b => b.which == which);
            Dismiss();
            Phone.Record("DIALOG", "pressed " + which + " " + button.text);
            button.handler?.Invoke(this, new DialogClickEventArgs(which == "positive" ? -1 : -2));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();
            public Builder(Context context) { }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            /// <summary>
            /// Ignores the flag, unlike Android, where false stops back presses and outside touches
            /// from dismissing the dialog.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons.Add(("positive", text, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons.Add(("negative", text, handler)); return this; }
            /// <summary>
            /// Returns the one dialog the builder holds, so repeated calls share it; Android builds
            /// a new dialog on each Create.
            /// </summary>
            public AlertDialog Create() => dialog;
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }

    public class PendingIntent : Java.Lang.Object { }

    public static class RemoteInput
    {
        public const string ResultsClipLabel = "android.remoteinput.results";
        /// <summary>
        /// Reads the results from the intent's extras; Android reads them from the intent's clip
        /// data.
        /// </summary>
        public static Bundle GetResultsFromIntent(Intent intent) => intent.Extras.GetBundle(ResultsClipLabel);
    }

    public enum NotificationImportance { Default = 3, High = 4 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance) { }
        public void EnableLights(bool lights) { }
        public void EnableVibration(bool vibration) { }
    }

    public class Notification : Java.Lang.Object
    {
        public const string CategoryAlarm = "alarm";
        internal string Title, Text;

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            /// <summary>
            /// These setters store nothing, so category, colour, auto-cancel, icon and channel have
            /// no effect here.
            /// </summary>
            public Builder SetCategory(string category) => this;
            public Builder SetColorized(bool colorize) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetChannelId(string channelId) => this;
            public Notification Build() => notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager FromContext(Context context) => new NotificationManager();
        /// <summary>
        /// Does nothing; Notify below only records the id, title and text instead of posting a
        /// notification.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }
        public void Notify(int id, Notification notification) => Phone.Record("NOTIFICATION", id + " " + notification.Title + ": " + notification.Text);
    }
}
