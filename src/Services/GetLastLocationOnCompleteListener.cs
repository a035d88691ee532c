/*
 * Receives the result of a last-known-location request and stores a non-null location on the
 * attached LocationUpdateService. On failure or an empty result it only logs a warning. Service
 * must be set before the task completes, since both branches use it.
 */
using System;
using Android.Locations;
using Android.Util;
using Android.Gms.Tasks;
using AlvaVel.Services;

namespace AlvaVel.Services
{
    public class GetLastLocationOnCompleteListener : Java.Lang.Object, IOnCompleteListener
    {
        public LocationUpdateService Service { get; set; }

        public void OnComplete(Android.Gms.Tasks.Task task)
        {
            if (task.IsSuccessful && task.Result != null)
            {
                Service.Location = (Location)task.Result;
            }
            else
            {
                Log.Warn(Service.Tag, "Failed to get location.");
            }
        }
    }
}
