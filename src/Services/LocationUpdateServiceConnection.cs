/*
 * Handles binding to the location service. On connect it keeps the binder, marks it bound and
 * raises ServiceConnected. It then starts location updates only if the stored AllowFineLocation
 * setting contains "1". On disconnect it marks the binder unbound; Vretrieveset reads from the
 * same shared preferences file that BWLUSutilitys writes.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AlvaVel.Services;

namespace AlvaVel.Services
{
    public class LocationUpdateServiceConnection : Java.Lang.Object, Android.Content.IServiceConnection
    {
        protected LocationUpdateServiceBinder binder;

        /// <summary>
        /// Starting with an empty delegate lets the event be raised even when nothing has
        /// subscribed.
        /// </summary>
        public event EventHandler<ServiceConnectedEventArgs> ServiceConnected = delegate { };

        public LocationUpdateServiceBinder Binder
        {
            get
            {
                return binder;
            }

            set
            {
                this.binder = value;
            }
        }

        /// <summary>
        /// A null binder is ignored, leaving the field null until OnServiceConnected supplies one.
        /// </summary>
        public LocationUpdateServiceConnection(LocationUpdateServiceBinder binder)
        {
            if (binder != null)
            {
                this.binder = binder;
            }
        }

        /// <summary>
        /// Because this is async void, the settings read and StartLocationUpdates finish after the
        /// callback has returned to its caller. They also run after ServiceConnected has already
        /// fired.
        /// </summary>
        public async void OnServiceConnected(ComponentName name, IBinder service)
        {
            // A binder of any other type fails the cast, and the callback then does nothing.
            LocationUpdateServiceBinder serviceBinder = service as LocationUpdateServiceBinder;
            if (serviceBinder != null)
            {
                this.binder = serviceBinder;
                this.binder.IsBound = true;
                Log.Debug("ServiceConnection", "OnServiceConnected Called");

                ServiceConnected(this, new ServiceConnectedEventArgs() { Binder = service });
                bool AllowFineLocation = false;

                string ResultFL = await Vretrieveset("AllowFineLocation");
                if (ResultFL != null)
                {
                    if (ResultFL.Contains("1"))
                        AllowFineLocation = true;
                }

                // An unset setting, or any value without "1", leaves location updates off.
                if (AllowFineLocation == true)
                    serviceBinder.Service.StartLocationUpdates();

            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // Uses the binder kept by the constructor or by OnServiceConnected, so it must be
            // non-null by this point.
            binder.IsBound = false;
            Log.Debug("ServiceConnection", "Service unbound");
        }

        public async Task<string> Vretrieveset(string VarName)
        {
            var prefs = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);

            var SomePref = prefs.GetString(VarName, null);
            // The preference read runs synchronously on the caller's thread. Only this delay makes
            // the method yield before returning.
            await Task.Delay(1);

            return SomePref;
        }


    }
}
