/*
 * Runs fused location updates for bound clients: OnBind returns a binder wrapping the service,
 * StartLocationUpdates asks for the last known location and then for high-accuracy fixes about
 * every 10 seconds, and each fix is stored and broadcast. Binding alone does not start the
 * updates; a client has to call StartLocationUpdates.
 */
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Locations;
using Android.OS;

namespace AlvaVel.Services
{
    /// <summary>
    /// Bound service that follows the device's position. Each new location is kept in Location and
    /// broadcast under ExtraLocation, which LocationUpdateServiceBroadcast reads.
    /// </summary>
    [Service]
    public class LocationUpdateService : Service
    {
        /// <summary>
        /// The receiver is registered for this same constant in MainActivity, so the two must
        /// match.
        /// </summary>
        public const string ActionLocationBroadcast = "com.wNachrichtenSchwerbehinderungCo_5660707.LocationUpdate";
        public const string ExtraLocation = "com.wNachrichtenSchwerbehinderungCo_5660707.location";
        public string Tag = "LocationUpdateService";
        public Location Location { get; set; }
        FusedLocationProviderClient fusedLocationProviderClient;

        public override IBinder OnBind(Intent intent)
        {
            return new LocationUpdateServiceBinder(this);
        }

        public async void StartLocationUpdates()
        {
            fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(this);
            fusedLocationProviderClient.GetLastLocation().AddOnCompleteListener(new GetLastLocationOnCompleteListener { Service = this });
            // SetInterval is a desired rate in milliseconds, 10000 ms here; fixes may arrive
            // faster or slower.
            LocationRequest locationRequest = LocationRequest.Create().SetPriority(LocationRequest.PriorityHighAccuracy).SetInterval(10000);
            await fusedLocationProviderClient.RequestLocationUpdatesAsync(locationRequest, new LocationUpdateCallback(this));
        }

        class LocationUpdateCallback : LocationCallback
        {
            readonly LocationUpdateService service;

            public LocationUpdateCallback(LocationUpdateService service)
            {
                this.service = service;
            }

            public override void OnLocationResult(LocationResult result)
            {
                // LastLocation is the newest fix of the batch; earlier fixes in the same result
                // are dropped.
                service.Location = result.LastLocation;
                Intent intent = new Intent(ActionLocationBroadcast);
                intent.PutExtra(ExtraLocation, service.Location);
                service.SendBroadcast(intent);
            }
        }
    }
}
