using Android.App;

namespace AlvaVel.Common
{
    /// <summary>
    /// Side content screen that StartPage can open.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.MyTheme", MainLauncher = false)]
    public class StartSideContent : Activity
    {
    }
}
