// Stand-in for the Android host: the AndroidX libraries (AppCompat, Fragment, Core, SwipeRefreshLayout).
using System;
using Android.Content;
using Android.Content.PM;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Android.App.Fragment
    {
        public new FragmentManager FragmentManager => (FragmentManager)base.FragmentManager;
    }

    public class FragmentManager : Android.App.FragmentManager
    {
        internal FragmentManager(Android.App.Activity activity) : base(activity) { }
        public new FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
    }

    public class FragmentTransaction : Android.App.FragmentTransaction
    {
        internal FragmentTransaction(FragmentManager manager) : base(manager) { }
    }

    public class FragmentActivity : Android.App.Activity
    {
        /// <summary>
        /// Returns the same manager as FragmentManager, unlike AndroidX, where the support and
        /// framework fragment managers are separate.
        /// </summary>
        public FragmentManager SupportFragmentManager => Fragments;
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity { }

    public class AlertDialog : Android.App.AlertDialog
    {
        public new class Builder : Android.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(context) { }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;
        /// <summary>
        /// Ignores the colors, unlike AndroidX, which sets the refresh indicator's colors.
        /// </summary>
        public void SetColorSchemeResources(params int[] colorResIds) { }

        /// <summary>A pull-down: only an enabled layout starts refreshing.</summary>
        internal void Pull()
        {
            if (!Enabled) return;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}
