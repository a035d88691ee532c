/*
 * Saves and reads string settings in the shared-preferences file "NEUSP". Each call is wrapped in
 * a thread-pool task, so callers can await it or block on .Result.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic; // for Lists
using Android.Content;
using Android.OS;
using Android.App;
using Android.Content.Res;
using Android.Telephony;

namespace AlvaVel
{
    class BW0utilitys
    {
        /// <summary>
        /// Serialises writes only within one instance. Each new BW0utilitys has its own lock.
        /// </summary>
        private object thisLock = new object();
        /// <summary>
        /// Writes one key under thisLock and always returns true. Commit blocks until the write is
        /// done, and its result is ignored.
        /// </summary>
        public async Task<bool> Vsaveset(string VarName, string value)
        {
            return await Task<bool>.Run(() => {
        lock (thisLock)
        {
                            var prefs = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                            var prefEditor = prefs.Edit();
                            prefEditor.PutString(VarName, value);
                            prefEditor.Apply();
                            prefEditor.Commit();
                            prefEditor.Dispose();
                            return true;
                        }
            });
        }

        /// <summary>
        /// Returns null for a key never saved, and callers in this document check for that. Reads
        /// do not take thisLock.
        /// </summary>
        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task<string>.Run(() => {
                var prefs = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                return prefs.GetString(VarName, null);
            });
        }

    }
}
