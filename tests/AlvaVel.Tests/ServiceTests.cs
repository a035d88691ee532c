/*
 * Covers the messaging and background services: an SMS to a partner found by name, notification
 * replies and registration answers sent to notification hubs, push logging, token registration,
 * and location updates switched by a setting. Tests drive services with Do commands, then inspect
 * the records and what Servers captured as notifications, messages and registrations. SavePartner
 * fills two stores for one partner, the DB_Partner database and the SMSPartnerPDB table. The
 * shared device ID is what links a name to a phone number in this data.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using AlvaVel.Helpers;
using AndroidStandIn;
using SQLite;
using Xunit;
using static AlvaVel.Tests.AppSession;

namespace AlvaVel.Tests
{
    public class ServiceTests
    {
        static void OpenSendSMS()
        {
            // The SMS button is reached offline here, and the tap is repeated until SendSMS is
            // recorded as started.
            Start("--offline");
            Assert.True(Until(() => View<ImageView>(Resource.Id.btnSMS)?.Visibility == ViewStates.Visible));
            TapUntil("btnSMS", "ACTIVITY start SendSMS");
        }

        static async Task SavePartner(string name, string deviceID, string phone)
        {
            var partners = new DB_Partner();
            // CreateDB is awaited first so the table exists before SaveToDB writes to it.
            await partners.CreateDB();
            await partners.SaveToDB(name, deviceID);
            using var sms = new SQLiteConnection(Path.Combine(Phone.DataDir, "files", "SMSPartnerPDB.db"));
            // CreateTable in sqlite-net creates the table only when it is missing, so an earlier
            // table is kept.
            sms.CreateTable<SMSDB>();
            sms.Insert(new SMSDB { Phone = phone, DeviceID = deviceID });
        }

        [Fact]
        public async Task SmsGoesToThePartnerFoundByName()
        {
            OpenSendSMS();
            await SavePartner("Anna Beispiel", "dev-anna", "+4916012345");
            Do("type SMSPartner Anna", "type SMSText \"Bin gleich da\"", "tap SMSSend");
            // The expected record names SIM slot 0 and a single part for this short text.
            WaitFor("SMS to +4916012345 (SIM 0, 1 parts): Bin gleich da");
        }

        [Theory]
        [InlineData(false, "TOAST Keine Partnerliste vorhanden.")]
        [InlineData(true, "TOAST Kein Partner mit dem Namen Bernd gefunden.")]
        public async Task SmsToAnUnknownPartnerIsNotSent(bool partnerList, string told)
        {
            OpenSendSMS();
            if (partnerList) await SavePartner("Anna Beispiel", "dev-anna", "+4916012345");
            Do("type SMSPartner Bernd", "tap SMSSend");
            WaitFor(told);
            Assert.False(Saw("SMS to"));
            // After a failed send, LocationDB must have no open handle left behind.
            Assert.Equal(0, OpenHandles(Path.Combine(Phone.DataDir, "files", "LocationDB.db")));
        }

        [Theory]
        [InlineData("key_text_reply", "Gesendet!")]
        [InlineData("extra_voice_reply", "Gesendet über Wearable!")]
        public void ReplyFromANotificationGoesToTheHubs(string key, string title)
        {
            Fresh("DeviceID=devReply", "ReceiverID=recReply");
            // Message 7 carries remote input under the row's key. The key is also part of the
            // text, so each row's hub count matches only its own messages.
            Do("service DirectReplyIntent MessageID=7 remote:" + key + "=\"Bin unterwegs " + key + "\"");
            WaitFor("SERVICE stop DirectReplyIntent");
            // The service stops only after the reply went out and was confirmed.
            Assert.True(Saw("NOTIFICATION 7 " + title + ": Ihre Nachricht an den Absender wurde gesendet."));
            // Exactly four hub notifications must carry the DIRECTMSG line with receiver, device
            // and text.
            Assert.Equal(4, Servers.Notifications.Count(n => n.Body.Contains("DIRECTMSG:recReply:devReply:Bin unterwegs " + key)));
        }

        [Fact]
        public void RegistrationApprovalAndDenialGoToThePremiumHubs()
        {
            Fresh("DeviceID=devApprove", "ReceiverID=recApprove");
            Do("service PregTrue");
            WaitFor("SERVICE stop PregTrue");
            Assert.True(Saw("NOTIFICATION 2 Gesendet!: Die Registrierungsanforderung wurde genehmigt"));
            Do("service PregFalse");
            WaitFor("SERVICE stop PregFalse");
            Assert.True(Saw("NOTIFICATION 2 Gesendet!: Die Registrierungsanforderung wurde abgelehnt!"));
            var success = Servers.Notifications.Where(n => n.Body.Contains("DIRECTMSG:recApprove:devApprove:SUCCESS")).Select(n => n.Hub + "/" + n.Format);
            // The approval goes to two hub/format pairs. They are sorted before comparing, so the
            // order of sending does not matter.
            Assert.Equal(new[] { "androidhub/gcm", "newshub/windows" }, success.OrderBy(h => h));
            Assert.Equal(2, Servers.Notifications.Count(n => n.Body.Contains("DIRECTMSG:recApprove:devApprove:DENY")));
            // Offline nothing goes out, so nothing is confirmed.
            Do("offline", "service PregTrue");
            // Waiting for the second stop record confirms the offline run finished.
            Assert.True(Until(() => Records().Count(r => r == "SERVICE stop PregTrue") == 2));
            // Only one "genehmigt" record overall shows the offline approval raised no
            // confirmation.
            Assert.Single(Records(), r => r.Contains("genehmigt"));
        }

        [Fact]
        public void PushIsLoggedAndReported()
        {
            Fresh();
            Do("push message=HalloPush");
            WaitFor("LOG D/AZURE-NOTIFICATION-HUBS: Key: message, Value: HalloPush");
            // Matched by ending only, so any text before the sentence is accepted.
            Assert.True(Until(() => Servers.Messages("euschwerservicebus", "debug").Any(m => m.EndsWith("Push Notification empfangen."))));
        }

        [Fact]
        public void TokenRefreshRegistersTheTokenAtTheAndroidHub()
        {
            Fresh();
            Do("token");
            // The trailing "<" anchors the end of the token, so a registration holding only a
            // prefix of it does not match.
            Assert.True(Until(() => Servers.Registrations.Any(r => r.Hub == "euschwerbandroid" && r.Body.Contains("<GcmRegistrationId>" + Phone.Token + "<"))));
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("0", false)]
        public void LocationUpdatesFollowTheSetting(string allow, bool shown)
        {
            StartHome("AllowFineLocation=" + allow);
            WaitFor("LOG D/ServiceConnection: OnServiceConnected Called");
            // With the setting on, a warning about a failed location fetch is expected first.
            if (shown) WaitFor("LOG W/LocationUpdateService: Failed to get location.");
            Do("location 52.5 13.4");
            // With the setting on, the toast must appear. With it off, Until must return false
            // over its short wait.
            Assert.Equal(shown, Until(() => Saw("TOAST Location[fused 52.500000,13.400000 alt=0]"), 3));
        }
    }
}
