/*
 * Saves and reads string settings in the app's "NEUSP" shared preferences, on a pool thread so
 * callers can await them.
 */
using System;
using Android.Content;
using Android.App;

namespace AlvaVel
{
    class BW8utilitys
    {
        // thread safe read and write NEUSP
        private object thisLock = new Object();

        public async System.Threading.Tasks.Task<bool> Vsaveset(string VarName, string value)
        {

            return await System.Threading.Tasks.Task<bool>.Run(() =>
            {
                lock (thisLock)
                {

                    ISharedPreferences pref = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                    ISharedPreferencesEditor edit = pref.Edit();
                    edit.PutString(VarName, value);
                    // Apply queues an asynchronous write and Commit writes synchronously before
                    // the editor is disposed.
                    edit.Apply();
                    edit.Commit();
                    edit.Dispose();
                    return true;

                }

            });


        }

        public async System.Threading.Tasks.Task<string> Vretrieveset(string VarName)
        {

            return await System.Threading.Tasks.Task<string>.Run(() =>
            {

                ISharedPreferences pref = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                // Returns null when no value was ever saved under that name.
                return pref.GetString(VarName, null);


            });


        }

    }
}
