/*
 * Drives the alarm from the home screen of a freshly started app. Settings are saved before
 * launch, and permissions and a location are set through device commands. The tap on imageButton
 * is then checked through the phone's records (SMS, toasts, dialogs, speech) and through the queue
 * messages and hub notifications the replacement servers received. The last three tests call
 * SendAlert and GeoUtils directly on a phone that was only prepared with Fresh, without starting
 * the app.
 */
using System.Linq;
using System.Threading.Tasks;
using AlvaVel.Common;
using AlvaVel.Helpers;
using AndroidStandIn;
using Xunit;
using static AlvaVel.Tests.AppSession;

namespace AlvaVel.Tests
{
    public class AlarmTests
    {
        /// <summary>
        /// First throws when no record matches, so each test waits for the SMS record before
        /// reading it.
        /// </summary>
        static string Sms(string number) => Records().First(r => r.StartsWith("SMS to " + number));

        [Fact]
        public void AlarmTextsPositionAndIdAndPostsToQueuesAndHubs()
        {
            StartHome("AlertSMS1=+4917011111", "AlertSMSText=Notruf Wohnung", "AlertSendPos=1", "AlertSendID=1", "AlertActive=1", "AllowFineLocation=1");
            Do("grant SEND_SMS", "grant RECEIVE_SMS", "location 52.5 13.25 34", "tap imageButton");

            WaitFor("SMS to +4917011111");
            var sms = Sms("+4917011111");
            // The session runs in de-DE, so the location 52.5 given to the location command comes
            // back with a decimal comma, as 52,5.
            Assert.Contains("Notruf Wohnung | Lalitude : 52,5 | Longitude : 13,25 | Altitude : 34", sms);
            Assert.Contains("52,5:13,25", sms);
            Assert.Contains("Geräte-ID : " + Phone.AndroidId, sms);
            WaitFor("TOAST Mit Ihrer letzten bekannten Position haben sie einen Alarm ausgelöst");
            Assert.Contains(Servers.Messages("euschwertopic", "emergency"), m => m.EndsWith("APOSITION:0:52,5:13,25:0"));
            Assert.Contains(Servers.Messages("euschwertopic", "geo1"), m => m.EndsWith("POSITION:0:52,5:13,25:0"));
            // Equal rather than Contains: exactly four hub notifications must carry the alarm text
            // with this device's id, so a missing or repeated post fails.
            Assert.Equal(4, Servers.Notifications.Count(n => n.Body.Contains("NOTIFY::ALARM AUSGELÖST ! ..Notruf Wohnung:0:" + Phone.AndroidId)));
            Assert.False(Saw("Verbindungsprobleme"));
        }

        [Fact]
        public void AlarmTextWithoutPositionAndId()
        {
            StartHome("AlertSMS1=+4917022222", "AlertSMSText=Notruf ohne", "AlertSendPos=0", "AlertSendID=0", "AlertActive=1", "AllowFineLocation=1");
            Do("grant SEND_SMS", "grant RECEIVE_SMS", "location 52.5 13.25", "tap imageButton");
            WaitFor("SMS to +4917022222");
            // With AlertSendPos and AlertSendID at 0, only the separator follows the text, so the
            // SMS ends right after it.
            Assert.EndsWith("parts): Notruf ohne | ", Sms("+4917022222"));
        }

        [Fact]
        public void AlarmWithoutNumberWarnsAndSendsNoSms()
        {
            StartHome("AlertActive=1", "AllowFineLocation=1", "SpeachOn=1");
            Do("grant SEND_SMS", "grant RECEIVE_SMS", "tap imageButton");
            WaitFor("DIALOG Warnung !: Fehler in der Konfiguration");
            WaitFor("SPEAK Fehler in der Konfiguration. Sie haben keine SMS Nummer hinterlegt.");
            Assert.False(Saw("SMS to"));
        }

        /// <summary>
        /// Only the third row, with SEND_SMS granted, still expects the SMS to go out after its
        /// dialog is confirmed.
        /// </summary>
        [Theory]
        [InlineData("revoke SEND_SMS", "revoke RECEIVE_SMS", "DIALOG FEHLER FUNKTION NICHT VERFÜGBAR", false)]
        [InlineData("revoke SEND_SMS", "grant RECEIVE_SMS", "DIALOG FEHLER FUNKTION NICHT VERFÜGBAR", false)]
        [InlineData("grant SEND_SMS", "revoke RECEIVE_SMS", "DIALOG Impairment", true)]
        public void MissingPermissionsBringTheirDialog(string sendPermission, string receivePermission, string dialog, bool sent)
        {
            StartHome("AlertSMS1=+4917033333", "AlertSMSText=Notruf", "AlertActive=1", "AllowFineLocation=1");
            Do(sendPermission, receivePermission, "tap imageButton");
            WaitFor(dialog);
            Do("dialog positive");
            Assert.True(Until(() => Setting("AssistRun") == "0"));
            // Until returns false only after its five seconds, so each row that expects no SMS
            // waits that long.
            Assert.Equal(sent, Until(() => Saw("SMS to +4917033333"), 5));
        }

        [Fact]
        public void AlarmsSwitchedOffSendNothing()
        {
            StartHome("AlertSMS1=+4917044444", "AlertActive=0", "AllowFineLocation=1");
            Do("grant SEND_SMS", "grant RECEIVE_SMS", "tap imageButton");
            WaitFor("TOAST KEINE ALARMIERUNG!! Sie haben die SMS - Alarmierung deaktiviert !!!");
            Assert.False(Saw("SMS to"));
        }

        [Fact]
        public async Task BackgroundAlertTextsOnlyUnderTheSmsLicence()
        {
            // The app is not launched here. Without SMSAllertLicAktive the alert still reaches the
            // queues, carrying the DeviceID devAlert, but texts nobody.
            Fresh("AlertSMS1=+4915155555", "SMS1SIM=0", "AlertSMS2=+4915166666", "AlertSMSText=Hilfe Garten", "AlertActive=1", "DeviceID=devAlert");
            await new SMSServiceFireBase().SendAlert();
            Assert.False(Saw("SMS to +4915155555"));
            Assert.Contains(Servers.Messages("topicbus", "emergency"), m => m.EndsWith("APOSITION:devAlert:0:0:0"));
            Assert.Contains(Servers.Messages("topicbus", "geo1"), m => m.EndsWith("POSITION:devAlert:0:0:0"));

            // Save writes the licence switch straight into NEUSP, which the device's pref command
            // refuses to do.
            Save("SMSAllertLicAktive", "1");
            await new SMSServiceFireBase().SendAlert();
            // Sms takes the first matching record, and the first SendAlert sent none, so this
            // record comes from the second call.
            Assert.StartsWith("SMS to +4915155555 (SIM 0, 1 parts): Hilfe Garten", Sms("+4915155555"));
            // No SIM was saved for the second number: it goes out on SIM 0.
            Assert.StartsWith("SMS to +4915166666 (SIM 0, 1 parts): Hilfe Garten", Sms("+4915166666"));
        }

        [Fact]
        public async Task GeoPositionIsStoredAtTheBackendAndReadBack()
        {
            Fresh("StoreLalitude=52.5", "StoreLongitude=13.4", "GeoSearchMe=1");
            await new GeoUtils().PushSettingGeoLocationUnchecked("devSearch");
            Assert.True(await new GeoUtils().SearchingGeoClient("devSearch"));
            Assert.Equal("52.5", VariablenPublic.GeoSearchLalitude);
            Assert.Equal("13.4", VariablenPublic.GeoSearchLongitude);
        }

        [Fact]
        public async Task GeoSearchFindsNoPositionForUnknownOrHiddenDevices()
        {
            Fresh("StoreLalitude=52.5", "StoreLongitude=13.4", "GeoSearchMe=0");
            await new GeoUtils().PushSettingGeoLocationUnchecked("devHidden");
            // With GeoSearchMe at 0 the pushed device is not found and the search date gets a text
            // containing KEIN. A device that never pushed is not found either.
            Assert.False(await new GeoUtils().SearchingGeoClient("devHidden"));
            Assert.Contains("KEIN", VariablenPublic.GeoSearchDate);
            Assert.False(await new GeoUtils().SearchingGeoClient("devUnknown"));
        }
    }
}
