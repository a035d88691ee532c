using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AlvaVel.Common;

namespace AlvaVel.Helpers
{
    /// <summary>
    /// Stores and reads string settings in the "NEUSP" shared preferences file.
    /// </summary>
    class utilitys
    {
        private object thisLock = new object();

        public async Task<bool> Vsaveset(string VarName, string value)
        {
            return await Task.Run(() =>
            {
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
        /// Returns null when the key has never been saved.
        /// </summary>
        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task.Run(() =>
            {
                var prefs = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                return prefs.GetString(VarName, null);
            });
        }

        /// <summary>
        /// Loads the alarm settings into VariablenPublic. A missing text or number becomes "",
        /// and a flag is on only when its value contains "1".
        /// </summary>
        public async Task<bool> ReadAlertParameters()
        {
            VariablenPublic.AlertSMSText = "";
            VariablenPublic.AlertSMS1 = "";
            VariablenPublic.AlertSendPos = false;
            VariablenPublic.AlertSendID = false;

            var rAlertSMSText = await Vretrieveset("AlertSMSText"); if (rAlertSMSText != null) { VariablenPublic.AlertSMSText = rAlertSMSText.ToString(); }
            var rAlertSMS1 = await Vretrieveset("AlertSMS1"); if (rAlertSMS1 != null) { VariablenPublic.AlertSMS1 = rAlertSMS1.ToString(); }
            var rAlertSendPos = await Vretrieveset("AlertSendPos");
            if (rAlertSendPos != null)
            {
                if (rAlertSendPos.Contains("1")) { VariablenPublic.AlertSendPos = true; }
            }
            var rAlertSendID = await Vretrieveset("AlertSendID");
            if (rAlertSendID != null)
            {
                if (rAlertSendID.Contains("1")) { VariablenPublic.AlertSendID = true; }
            }
            return true;
        }
    }
}
