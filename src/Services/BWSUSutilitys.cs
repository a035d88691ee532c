/*
 * Stores and reads string settings in the shared preferences file NEUSP, opened in multi-process
 * mode, and runs each access on a thread-pool task. Writes through one instance are serialised on
 * its thisLock, while reads take no lock. A key that was never written reads back as null.
 */
using Android.Content;
using Android.Telephony;
using System;
using System.Text;
using Android.App;
using System.Threading.Tasks;

namespace AlvaVel.Services
{
    class BWSUSutilitys
    {
        object thisLock = new object();
         
        public async Task<bool> Vsaveset(string VarName, string value)
        {
            return await Task.Run(() =>
            {
                lock (thisLock)
                {

                    ISharedPreferencesEditor preferencesEditor = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).Edit();
                    preferencesEditor.PutString(VarName, value);
                    // Apply queues the write in the background and Commit then writes it
                    // synchronously, so the value is stored before the task returns true.
                    preferencesEditor.Apply();
                    preferencesEditor.Commit();
                    preferencesEditor.Dispose();
                    return true;
                }
            });

        }


        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task.Run(() =>
            {

                var Value = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                string val = Value.GetString(VarName, null);
                return val;
            });
        }








    }
}
