/*
 * Builds and sends an alert from settings saved through BW0utilitys. SendAlert reads the location
 * permission, flags, alert text and device ID, and takes the last known fused location when
 * allowed. When the SMS licence flag is on, it builds one text and passes it to SendRegisteredSMS,
 * which sends it through SendSMS to each of up to five saved numbers, choosing a SIM per number.
 * When AlertActive is on, SendAlert then posts an APOSITION message and a POSITION message through
 * CreateServiceBusMSG, with the "emergency" and "geo1" arguments, each with retries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using AlvaVel.Common;

namespace AlvaVel
{
    class SMSServiceFireBase
    {
        /// <summary>
        /// Fetched again on every SendAlert call from the application context.
        /// </summary>
        private Android.Gms.Location.FusedLocationProviderClient fusedLocationProviderClient;
        private bool DualSIM = false;
        /// <summary>
        /// Returns true in every case; failed sends show only as retries and debug messages.
        /// </summary>
        public async Task<bool> SendAlert()
        {
            BW0AzureServices _Azure = new BW0AzureServices();
            BW0utilitys _utilitys = new BW0utilitys();

            bool AllowFineLocation = false;
            var DBAllowFineLocation = await _utilitys.Vretrieveset("AllowFineLocation");
            if (DBAllowFineLocation != null)
            {
                // Flags are read with Contains("1"), so "1" or "10" count as on, and a missing key
                // or "0" counts as off.
                if (DBAllowFineLocation.Contains("1"))
                {
                    AllowFineLocation = true;
                }
            }
            string myAltitude = "";
            string myLalitude = "";
            string myLongitude = "";
            if (AllowFineLocation)
            {
                // If the location call throws, the three values stay empty strings rather than "0"
                // and are sent that way.
                try
                {
                    fusedLocationProviderClient = Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(Android.App.Application.Context);
                    var location = await fusedLocationProviderClient.GetLastLocationAsync();
                    // When there is no cached fix, all three values become "0", the same as when
                    // fine location is not allowed.
                    if (location == null)
                    {
                        myAltitude = "0";
                        myLalitude = "0";
                        myLongitude = "0";
                    }
                    else
                    {
                        // ToString uses the device culture, so on de-DE a latitude prints as
                        // "48,1" in both the SMS and the position messages.
                        myAltitude = location.Altitude.ToString();
                        myLalitude = location.Latitude.ToString();
                        myLongitude = location.Longitude.ToString();
                    }
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                myAltitude = "0";
                myLalitude = "0";
                myLongitude = "0";
            }

            string DeviceID = "unknown";
            string GeoSearchMe = "0";
            var rDeviceID = await _utilitys.Vretrieveset("DeviceID"); if (rDeviceID != null) { DeviceID = rDeviceID; }
            var rGeoSearchMe = await _utilitys.Vretrieveset("GeoSearchMe"); if (rGeoSearchMe != null) { GeoSearchMe = rGeoSearchMe; }
            var rGeoMSGID = await _utilitys.Vretrieveset("GeoMSGID"); if (rGeoMSGID != null) { string GeoMSGID = rGeoMSGID; }
            var rEntfernung = await _utilitys.Vretrieveset("Entfernung"); if (rEntfernung != null) { string Entfernung = rEntfernung; }
            var rDualSIM = await _utilitys.Vretrieveset("DualSIM");
            if (rDualSIM != null)
            {
                if (rDualSIM.Contains("1")) { DualSIM = true; }
            }

            bool AlertActive = false;
            var rAlertActive = await _utilitys.Vretrieveset("AlertActive");
            if (rAlertActive != null)
            {
                if (rAlertActive.Contains("1")) { AlertActive = true; }
            }

            string AlertSMSText = "";
            var rAlertSMSText = await _utilitys.Vretrieveset("AlertSMSText");
            if (rAlertSMSText != null)
            {
                AlertSMSText = rAlertSMSText;
            }

            // Normalised to "1" or "0", so the debug message and the check below compare a single
            // value.
            string SMSAllertLicAktive = "0";
            var rSMSAllertLicAktive = await _utilitys.Vretrieveset("SMSAllertLicAktive");
            if (rSMSAllertLicAktive != null)
            {
                if (rSMSAllertLicAktive.ToString().Contains("1")) { SMSAllertLicAktive = "1"; }
            }

            // Not awaited, so this debug message goes out alongside the reads that follow, and its
            // result is never checked.
            _Azure.CreateServiceBusMSG("Geofence Status: SMSLizenz = " + SMSAllertLicAktive , "debug");

            bool AlertSendPos = false;
            var rAlertSendPos = await _utilitys.Vretrieveset("AlertSendPos");
            if (rAlertSendPos != null)
            {
                if (rAlertSendPos.Contains("1")) { AlertSendPos = true; }
            }

            bool AlertSendID = false;
            var rAlertSendID = await _utilitys.Vretrieveset("AlertSendID");
            if (rAlertSendID != null)
            {
                if (rAlertSendID.Contains("1")) { AlertSendID = true; }
            }

            if (SMSAllertLicAktive == "1")
            {
                        string AlertSMSMSG = AlertSMSText;
                        // Example with text "Hilfe", position on and ID off: "Hilfe\r\nLalitude :
                        // 48.1\r\nLongitude : 11.5\r\nAltitude :
                        // 520\r\n\r\n\r\n48.1:11.5\r\n\r\n".
                        AlertSMSMSG = AlertSMSMSG + "\r\n";

                        if (AlertSendPos)
                        {
                            AlertSMSMSG = AlertSMSMSG + "Lalitude : " + myLalitude + "\r\n" +
                                "Longitude : " + myLongitude + "\r\n" +
                                "Altitude : " + myAltitude + "\r\n";
                            AlertSMSMSG = AlertSMSMSG + "\r\n\r\n" + myLalitude + ":" + myLongitude + "\r\n\r\n";
                        }

                        if (AlertSendID)
                        {
                            AlertSMSMSG = AlertSMSMSG + "Geräte-ID : " + DeviceID + "\r\n\r\n";
                        }

                        // Awaited, so every registered SMS is handed to SmsManager before any
                        // position message is tried.
                        await SendRegisteredSMS(AlertSMSMSG);


            }
            


            //Send Emergency

            if (AlertActive)
            {
                // Each loop below sends one message, retries a failure after 10 s, and stops on
                // success or after 10 attempts. Ten failures cost ten waits, about 100 s, before
                // the next step.
                int MyRepeat = 0;
                bool tFlag = false;
                bool aFlag = false;
                bool pFlag = false;

                do
                {
                    aFlag = await _Azure.CreateServiceBusMSG("APOSITION:" + DeviceID + ":" + myLalitude +
                        ":" + myLongitude + ":" + GeoSearchMe, "emergency");
                    if (!aFlag && MyRepeat < 10)
                    {
                        await Task.Delay(10000);
                        MyRepeat++;
                    }
                    else
                    {
                        MyRepeat = 10;
                    }
                }
                while (MyRepeat < 10);
                MyRepeat = 0;
                await Task.Delay(1000);
                do
                {
                    pFlag = await _Azure.CreateServiceBusMSG("POSITION:" + DeviceID + ":" + myLalitude +
                        ":" + myLongitude + ":" + GeoSearchMe, "geo1");
                    if (!pFlag && MyRepeat < 10)
                    {
                        await Task.Delay(10000);
                        MyRepeat++;
                    }
                    else
                    {
                        MyRepeat = 10;
                    }
                }
                while (MyRepeat < 10);
                MyRepeat = 0;

                // tFlag keeps its initial false, so this 3.5 s pause runs on every alert pass.
                if (!tFlag || !aFlag || !pFlag)
                {
                    await Task.Delay(3500);
                }
            }


            return true;
        }

        /// <summary>
        /// SIM 0 uses the default SmsManager and SIM 1 the one for subscription ID 1; any other
        /// value sends nothing. Exceptions are reported as a debug message, and the method still
        /// returns true.
        /// </summary>
        public async Task<bool> SendSMS(string ReceiverID, string SMSMessage, int SIM)
        {
            BW0utilitys _utilitys = new BW0utilitys();

        try
            {
                if (SIM == 0)
                {
                    Android.Telephony.SmsManager smsManager = Android.Telephony.SmsManager.Default;
                    // DivideMessage splits long text into SMS-sized parts. The null PendingIntents
                    // mean no sent or delivery result comes back.
                    IList<String> parts = smsManager.DivideMessage(SMSMessage);
                    smsManager.SendMultipartTextMessage(ReceiverID, null, parts, null, null);
                }

                if (SIM == 1)
                {
                    Android.Telephony.SmsManager smsManager = Android.Telephony.SmsManager.GetSmsManagerForSubscriptionId(1);
                    IList<string> parts = smsManager.DivideMessage(SMSMessage);
                    smsManager.SendMultipartTextMessage(ReceiverID, null, parts, null, null);
                }
            }
            catch (Exception ex)
            {
            BW3AzureServices _Azure = new BW3AzureServices();
                await _Azure.CreateServiceBusMSG("SMS-BModul: FEHLER BEI SMS AUSLÖSUNG : " + ex.Message, "debug");
            }


            var TwilioLicAkt = await _utilitys.Vretrieveset("TwilioSMSLicense");
            if (TwilioLicAkt != null) { string x = TwilioLicAkt.ToString(); }

            await Task.Delay(10);
            return true;
        }

        /// <summary>
        /// Sends Message to up to five numbers in slot order, each awaited before the next, so a
        /// number saved in two slots gets two SMS.
        /// </summary>
        public async Task<bool> SendRegisteredSMS(string Message)
        {
            BW0utilitys _Utils = new BW0utilitys();
            string SMSSIM = "";
            string AlertSMS1 = "", AlertSMS2 = "", AlertSMS3 = "", AlertSMS4 = "", AlertSMS5 = "";
            int SIM = 0;
            var rAlertSMS1 = await _Utils.Vretrieveset("AlertSMS1"); if (rAlertSMS1 != null) { AlertSMS1 = rAlertSMS1; }
            var rAlertSMS2 = await _Utils.Vretrieveset("AlertSMS2"); if (rAlertSMS2 != null) { AlertSMS2 = rAlertSMS2; }
            var rAlertSMS3 = await _Utils.Vretrieveset("AlertSMS3"); if (rAlertSMS3 != null) { AlertSMS3 = rAlertSMS3; }
            var rAlertSMS4 = await _Utils.Vretrieveset("AlertSMS4"); if (rAlertSMS4 != null) { AlertSMS4 = rAlertSMS4; }
            var rAlertSMS5 = await _Utils.Vretrieveset("AlertSMS5"); if (rAlertSMS5 != null) { AlertSMS5 = rAlertSMS5; }
            // Each slot's SIM comes from its matching key, such as SMS1SIM for slot 1. Any value
            // containing "1" picks SIM 1; anything else, or a missing key, picks SIM 0.
            if (AlertSMS1 != "" && AlertSMS1 != null)
            {
                SMSSIM = await _Utils.Vretrieveset("SMS1SIM") ?? "";
                if (SMSSIM.Contains("1")) { SIM = 1; } else { SIM = 0; }
                await SendSMS(AlertSMS1, Message, SIM);
            }

            // AlertSMS1 starts as "" and only takes non-null values, so this null test always
            // passes and the slot is sent whenever its own number is non-empty.
            if (AlertSMS2 != "" && AlertSMS1 != null)
            {
                SMSSIM = await _Utils.Vretrieveset("SMS2SIM") ?? "";
                if (SMSSIM.Contains("1")) { SIM = 1; } else { SIM = 0; }
                await SendSMS(AlertSMS2, Message, SIM);
            }

            if (AlertSMS3 != "" && AlertSMS1 != null)
            {
                SMSSIM = await _Utils.Vretrieveset("SMS3SIM") ?? "";
                if (SMSSIM.Contains("1")) { SIM = 1; } else { SIM = 0; }
                await SendSMS(AlertSMS3, Message, SIM);
            }

            if (AlertSMS4 != "" && AlertSMS1 != null)
            {
                SMSSIM = await _Utils.Vretrieveset("SMS4SIM") ?? "";
                if (SMSSIM.Contains("1")) { SIM = 1; } else { SIM = 0; }
                await SendSMS(AlertSMS4, Message, SIM);
            }

            if (AlertSMS5 != "" && AlertSMS1 != null)
            {
                SMSSIM = await _Utils.Vretrieveset("SMS5SIM") ?? "";
                if (SMSSIM.Contains("1")) { SIM = 1; } else { SIM = 0; }
                await SendSMS(AlertSMS5, Message, SIM);
            }

            return true;
        }


    }
}
