/*
 * A binder that carries a LocationUpdateService reference to whoever receives it. Service and
 * GetLocationUpdateService return the same object. LocationUpdateServiceConnection sets IsBound
 * when it connects and clears it on disconnect.
 */
using Android.OS;
using Android.Util;
using Android.Gms.Location;
using Android.App;
using Android.Runtime;
using Android.Content;
using  AlvaVel.Services;

namespace AlvaVel.Services
{
    public class LocationUpdateServiceBinder : Binder
    {
        public LocationUpdateServiceBinder(LocationUpdateService service)
        {
            this.service = service;
        }

        protected LocationUpdateService service;

        public LocationUpdateService Service
        {
            get { return this.service; }
        }

        public bool IsBound { get; set; }

        public LocationUpdateService GetLocationUpdateService()
        {
            return service;
        }
    }
}
