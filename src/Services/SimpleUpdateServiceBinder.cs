/*
 * Local binder handing bound clients the SimpleUpdateService instance it was built with; IsBound
 * is left for callers to set.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace AlvaVel.Services
{
    public class SimpleUpdateServiceBinder : Binder
    {
        public SimpleUpdateServiceBinder(SimpleUpdateService service)
        {
            this.service = service;
        }

        protected SimpleUpdateService service;
        public SimpleUpdateService Service
        {
            get { return service; }
        }

        public bool IsBound { get; set; }
    }
}
