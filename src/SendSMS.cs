/*
 * Takes a partner name and a message from two text fields, looks up the partner's phone number,
 * and either reports in a toast why nothing was sent or sends the text and confirms. All of this
 * happens in the click handler; nothing is sent when the screen is created.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using AlvaVel.Helpers;

namespace AlvaVel
{
    /// <summary>
    /// Sends an SMS to a partner from the partner list, found by name.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.MyTheme", MainLauncher = false)]
    public class SendSMS : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SendSMS);
            FindViewById<Button>(Resource.Id.SMSSend).Click += SMSSend_Click;
        }

        private async void SMSSend_Click(object sender, EventArgs e)
        {
            string PartnerName = FindViewById<EditText>(Resource.Id.SMSPartner).Text;
            string SMSMessage = FindViewById<EditText>(Resource.Id.SMSText).Text;
            DB_Partner _Partner = new DB_Partner();

            // "NF": no partner list on the device, "NE": no partner of that name.
            string Phone = await _Partner.SearchSMSDeviceByName(PartnerName);
            // "NF" and "NE" are compared exactly; any other result, including an empty string or
            // null, is treated as the phone number.
            if (Phone == "NF")
            {
                Toast.MakeText(this, "Keine Partnerliste vorhanden. Die SMS wurde nicht gesendet.", ToastLength.Long).Show();
            }
            else if (Phone == "NE")
            {
                Toast.MakeText(this, "Kein Partner mit dem Namen " + PartnerName + " gefunden. Die SMS wurde nicht gesendet.", ToastLength.Long).Show();
            }
            else
            {
                await new SMSServiceFireBase().SendSMS(Phone, SMSMessage, 0);
                // Shown only once SendSMS completes without throwing; an exception there skips the
                // toast and is not caught in this async void handler.
                Toast.MakeText(this, "SMS an " + PartnerName + " gesendet.", ToastLength.Long).Show();
            }
        }
    }
}
