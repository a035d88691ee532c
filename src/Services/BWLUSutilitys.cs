/*
 * Stores and reads string settings in the Android shared preferences file "NEUSP", running each
 * access on a thread-pool task so callers can await it. Writes take a per-instance lock and reads
 * do not. A key that was never set reads back as null.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using Android.Content;
using Android.Provider;
using Android.App;
using Android.Util;

namespace AlvaVel.Services
{
    class BWLUSutilitys
    {
        /// <summary>
        /// The lock belongs to the instance, so it only serializes writes made through the same
        /// object. Callers that create a new helper for each call do not share it.
        /// </summary>
        private readonly object thisLock = new object();

        public async Task<bool> Vsaveset(string VarName, string value)
        {
            return await Task.Run(() =>
            {
                lock (thisLock)
                {
                    var prefs = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                    var prefEditor = prefs.Edit();
                    prefEditor.PutString(VarName, value);
                    // Apply queues the write and Commit then writes synchronously. The method
                    // returns true whatever Commit reports.
                    prefEditor.Apply();
                    prefEditor.Commit();
                    prefEditor.Dispose();
                    return true;
                }
            });
        }


        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task.Run(() =>
            {
                var prefs = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                // Passing null as the default lets callers tell an unset key apart from a stored
                // value.
                string SomePref = prefs.GetString(VarName, null);
                return SomePref;
            });
        }





    }
}
