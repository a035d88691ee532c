using Android.App;
using Android.Content;
using Android.OS;

namespace AlvaVel.Services
{
    /// <summary>
    /// Bound service whose clients reach it through SimpleUpdateServiceBinder.
    /// </summary>
    [Service]
    public class SimpleUpdateService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return new SimpleUpdateServiceBinder(this);
        }
    }
}
