/*
 * Event data carrying the IBinder received when a service connects.
 */
using System;
using Android.OS;

namespace AlvaVel.Services
{
    public class ServiceConnectedEventArgs : EventArgs
    {
        public IBinder Binder { get; set; }
    }
}
