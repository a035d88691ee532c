using System.Threading.Tasks;
using AlvaVel.Common;

namespace AlvaVel.Helpers
{
    /// <summary>
    /// The settings helper of the screens: Vsaveset and Vretrieveset on "NEUSP" as in BW0utilitys,
    /// and the alarm settings.
    /// </summary>
    class utilitys : BW0utilitys
    {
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

            var rAlertSMSText = await Vretrieveset("AlertSMSText"); if (rAlertSMSText != null) { VariablenPublic.AlertSMSText = rAlertSMSText; }
            var rAlertSMS1 = await Vretrieveset("AlertSMS1"); if (rAlertSMS1 != null) { VariablenPublic.AlertSMS1 = rAlertSMS1; }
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
