/*
 * Tests the app's helper classes one by one on a phone prepared with Fresh but never launched.
 * Covered are the offline article database, the several copies of the character converters, tag
 * parser, connection string parser and settings utilities, and the Joomla placeholder filter. The
 * Azure service classes are checked by reading their queue messages and hub notifications back
 * from the replacement servers. Theories take type names, create the types by reflection and call
 * their members through dynamic, so the copies need no shared interface.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AlvaVel.Common;
using AlvaVel.Helpers;
using AlvaVel.Services;
using AndroidStandIn;
using Xunit;
using static AlvaVel.Tests.AppSession;

namespace AlvaVel.Tests
{
    public class HelperTests
    {
        [Fact]
        public async Task SavedArticlesAreStoredFoundAndDeleted()
        {
            // Fresh gives a new temporary data folder, so the database file starts absent.
            Fresh();
            var offline = new DB_OfflineDB();
            offline.CreateDB();
            await offline.SaveToDB("Rentenerhöhung im Juli", "https://www.telrivio.example/images/artikel.png", "<p>Die Renten steigen.</p>");
            // The search text is only the start of the saved title, and the article is still
            // found.
            Assert.True(await offline.ArtikelExist("Rentenerhöhung"));
            await offline.DeleteFromDB("Rentenerhöhung im Juli");
            Assert.False(await offline.ArtikelExist("Rentenerhöhung"));
            // A file without the table (a failed create): the calls fail and leave no handle open.
            var file = System.IO.Path.Combine(Phone.DataDir, "files", "OfflineDB.db");
            // SQLite treats a zero-length file as an empty database, so the file opens and the
            // queries fail for lack of the table.
            System.IO.File.WriteAllBytes(file, new byte[0]);
            await Assert.ThrowsAsync<SQLite.SQLiteException>(() => offline.ArtikelExist("Rente"));
            await Assert.ThrowsAsync<SQLite.SQLiteException>(() => offline.SaveToDB("Rente", "", ""));
            // OpenHandles counts entries of /proc/self/fd, so this check works only on Linux.
            Assert.Equal(0, OpenHandles(file));
        }

        public static TheoryData<string> CharConverters => new TheoryData<string>
        {
            nameof(Helpers.CharConverters), nameof(BW0CharConverters), nameof(BW3CharConverters), nameof(EVMERIOCharConverters), nameof(FENSAVELCharConverters)
        };

        /// <summary>
        /// Single throws when no type, or more than one, in the app's assembly has this simple
        /// name.
        /// </summary>
        static dynamic Converter(string name) => Activator.CreateInstance(typeof(MainActivity).Assembly.GetTypes().Single(t => t.Name == name));

        [Theory]
        [MemberData(nameof(CharConverters))]
        public void CharConvertersTurnUmlautsBothWays(string name)
        {
            var converter = Converter(name);
            // Each character becomes the pair its UTF-8 bytes give when read as Windows-1252, so ß
            // becomes ÃŸ. ConverterToUTF8 turns such pairs back and leaves other characters as
            // they are.
            Assert.Equal("Ã„Ã–ÃœÃ¤Ã¶Ã¼ÃŸÂ§", (string)converter.ConverterFromUTF8("ÄÖÜäöüß§"));
            Assert.Equal("Grüße über Straßen §5", (string)converter.ConverterToUTF8("GrÃ¼ÃŸe Ã¼ber StraÃŸen Â§5"));
        }

        [Theory]
        [MemberData(nameof(CharConverters))]
        public void CharConvertersReadCommaAndPointDecimals(string name)
        {
            var converter = Converter(name);
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // The invariant culture keeps the results independent of the de-DE culture that
                // Fresh sets on this thread, and finally restores the old culture.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                Assert.Equal(1.5, (double)converter.ConvertToDouble("1,5"));
                Assert.Equal(1.5, (double)converter.ConvertToDouble("1.5"));
                Assert.Equal(300, (double)converter.ConvertToDouble("300"));
                Assert.Equal(0, (double)converter.ConvertToDouble(""));
                // A comma before a point is read as a thousands separator, so 1,234.5 gives
                // 1234.5, while a lone comma is the decimal mark, so 2,0 gives 2.
                Assert.Equal(1234.5, (double)converter.ConvertToDouble("1,234.5"));
                Assert.Equal(2, (double)converter.ConvertToDouble("2,0"));
                Assert.Equal(7, (double)converter.ConvertToDouble("007"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void StringParsingReadsTheTextBetweenTags()
        {
            foreach (Func<string, string, string> parse in new Func<string, string, string>[] { new StringParsing().Parsing, new BW0StringParsing().Parsing })
            {
                // Spaces around the value are trimmed. A missing tag, a closing tag without its
                // opening tag, or an empty text each give an empty string.
                Assert.Equal("52.5", parse("<Result><Lalitude> 52.5 </Lalitude></Result>", "Lalitude"));
                Assert.Equal("", parse("<Result></Result>", "Date"));
                Assert.Equal("52.5", parse("<Lalitude>52.5</Lalitude>", "Lalitude"));
                Assert.Equal("", parse("Anfang 1</Date>", "Date"));
                Assert.Equal("", parse("", "Date"));
            }
        }

        [Fact]
        public void ConnectionStringUtilitiesSplitEndpointKeyNameAndKey()
        {
            const string connection = "Endpoint=sb://hub.servicebus.windows.net/;SharedAccessKeyName=Listen2018;SharedAccessKey=abc=";
            foreach (dynamic parsed in new object[] { new ConnectionStringUtility(connection), new BW8ConnectionStringUtility(connection),
                new EVMERIOConnectionStringUtility(connection), new FENSAVELConnectionStringUtility(connection) })
            {
                Assert.Equal("https://hub.servicebus.windows.net/", (string)parsed.Endpoint);
                Assert.Equal("Listen2018", (string)parsed.SasKeyName);
                Assert.Equal("abc=", (string)parsed.SasKeyValue);
            }
        }

        [Fact]
        public void JoomlaPlaceholdersAreRemoved()
        {
            // ArtLink is set first because the advpoll placeholder is replaced with a link to it.
            VariablenPublic.ArtLink = "https://www.telrivio.example/artikel/1";
            var joomla = new Joomla();
            Assert.Equal("<p>A</p><p>B</p>", joomla.RemoveJoomlaExtensions("<p>A</p>{googleads center}{KomentoLock}<p>B</p>{ampz:Artikel-Likebutton}"));
            Assert.Contains("href='https://www.telrivio.example/artikel/1'", joomla.RemoveJoomlaExtensions("{advpoll id=3}"));
            // Only the known placeholders are removed; plain bracketed and braced text such as
            // [A], {B} and {C} stays.
            Assert.Equal("<p>[A]</p><p>{B}</p><p>{C}</p>", joomla.RemoveJoomlaExtensions("smartslider3[1]<p>[A]</p>{loadformmaker 2}<p>{B}</p>{loadmoduleid 5}<p>{C}</p>"));
            Assert.EndsWith("</b>{D}", joomla.RemoveJoomlaExtensions("{advpoll id=3}{D}"));
            // The voice variant also drops the HTML tags and the {Play} placeholder, leaving the
            // text between them.
            Assert.Equal("A B", joomla.RemoveJoomlaExtensionsVoice("<p>A</p> <b>B</b>{Play}"));
        }

        [Fact]
        public async Task SettingsSavedByOneUtilitysCopyAreReadByAll()
        {
            Fresh();
            await new utilitys().Vsaveset("AlertSMSText", "Hilfe");
            Assert.Equal("Hilfe", await new BW0utilitys().Vretrieveset("AlertSMSText"));
            Assert.Equal("Hilfe", await new BW8utilitys().Vretrieveset("AlertSMSText"));
            Assert.Equal("Hilfe", await new BW3utilitys().Vretrieveset("AlertSMSText"));
            Assert.Equal("Hilfe", await new BWLUSutilitys().Vretrieveset("AlertSMSText"));
            Assert.Equal("Hilfe", await new BWSUSutilitys().Vretrieveset("AlertSMSText"));
            // A key never saved gives null, not an empty string.
            Assert.Null(await new utilitys().Vretrieveset("NieGespeichert"));
        }

        [Theory]
        [InlineData(nameof(AzureServices), "euschwertopic")]
        [InlineData(nameof(BW0AzureServices), "topicbus")]
        [InlineData(nameof(BW3AzureServices), "topicns")]
        [InlineData(nameof(EVMERIOAzureServices), "euschwertopic")]
        [InlineData(nameof(FENSAVELAzureServices), "betabus")]
        public async Task QueueMessagesGoToTheEmergencyEntityOfTheirNamespace(string name, string serviceNamespace)
        {
            Fresh();
            var azure = Converter(name);
            // The marker holds the class name, so the message found belongs to this row even when
            // other rows post to the same namespace.
            var marker = "APOSITION:" + name;
            Assert.True(await (Task<bool>)azure.CreateServiceBusMSG(marker, "emergency"));
            Assert.Contains(Servers.Messages(serviceNamespace, "emergency"), m => m.EndsWith(":" + marker));
            // The Android hubs get the text as a JSON string, quotes and backslashes included.
            var toast = name + ": Bin \"gleich\" da \\";
            Assert.True(await (Task<bool>)azure.SendRawNotificationAsync(toast));
            // Parsing the body as JSON checks the escaping: data.message must come back equal to
            // the toast, with its quotes and backslash.
            Assert.Equal(2, Servers.Notifications.Count(n => n.Format == "gcm" && n.Body.Contains(":\"" + name + ":")
                && JsonDocument.Parse(n.Body).RootElement.GetProperty("data").GetProperty("message").GetString() == toast));
            // A queue the service refuses, or no network: the send reports false.
            Assert.False(await (Task<bool>)azure.CreateServiceBusMSG(marker, "unbekannt"));
            // Going offline after the refused queue covers the second failure path with the same
            // instance.
            Phone.SetOnline(false);
            Assert.False(await (Task<bool>)azure.CreateServiceBusMSG(marker, "emergency"));
        }

        [Fact]
        public async Task DebugMessagesGoOutOnlyWithTheDebugSwitch()
        {
            Fresh("SRNummer=SRDebug", "DebugSwitch=0");
            await new AzureServices().CreateServiceBusMSG("aus", "debug");
            // The switch is read on each send, so saving 1 between the two calls lets only the
            // second message through, with the SRNummer value before its text.
            Save("DebugSwitch", "1");
            await new AzureServices().CreateServiceBusMSG("an", "debug");
            var debug = Servers.Messages("euschwerservicebus", "debug");
            Assert.DoesNotContain(debug, m => m.EndsWith("aus"));
            Assert.Contains(debug, m => m.EndsWith(":SRDebug: an"));
        }
    }
}
