/*
 * Exercises the RSS news reader. Tests either open it from the home screen by taps or call RSSView
 * and FeedService directly after Fresh(). The helpers read a cache file through a read-only SQLite
 * connection under the phone data folder's "files" directory. They count Xamarin.Essentials
 * Connectivity handlers owned by RSSView by reflection, to show the reader unsubscribes. They also
 * write feed files under the test output's data folder, so their URLs can be fetched.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AlvaVel.Common;
using AlvaVel.Fragments;
using AlvaVel.Helpers;
using AndroidStandIn;
using SQLite;
using Xunit;
using static AlvaVel.Tests.AppSession;

namespace AlvaVel.Tests
{
    public class NewsTests
    {
        /// <summary>
        /// Expression-bodied, so the grid is looked up again on every use and follows screen
        /// changes.
        /// </summary>
        static GridView Grid => View<GridView>(Resource.Id.RSSWgridview);

        /// <summary>
        /// Example: Personal("RSSOfflineDB.db") gives DataDir/files/RSSOfflineDB.db.
        /// </summary>
        static string Personal(string file) => Path.Combine(Phone.DataDir, "files", file);

        static int CachedRows(string file)
        {
            // Read-only, so counting neither creates nor changes the file. The `using` closes the
            // connection, so the test leaves no handle of its own behind for the OpenHandles
            // check.
            using var db = new SQLiteConnection(Personal(file), SQLiteOpenFlags.ReadOnly);
            return db.Table<RSSView.RSSOfflineDB>().Count();
        }

        static void OpenNews(params string[] settings)
        {
            StartHome(settings);
            Do("tap navRSSView");
            // The reader is set up when it starts reading the titles (speech is on in a new install).
            WaitFor("SPEAK Unsere neusten Artikel");
            // The default feed gives three items, and the tests below rely on that count.
            Assert.Equal(3, Grid.Adapter.Count);
        }

        [Fact]
        public void NewsReaderShowsTheFeedWithPicturesAndCachesIt()
        {
            OpenNews("SpeachOn=1");
            // Passing null as the convert view makes the adapter inflate item 0 afresh.
            var first = (ViewGroup)Grid.Adapter.GetView(0, null, Grid);
            Assert.Equal("Neues Gesetz zur Barrierefreiheit beschlossen", first.FindViewById<TextView>(Resource.Id.RSSWtitle).Text);
            Assert.StartsWith("picture", first.FindViewById<ImageView>(Resource.Id.grid_single_image).Shows);
            // The topic spinner is expected to hold 12 entries.
            Assert.Equal(12, View<Spinner>(Resource.Id.RSSWTitle3).Adapter.Count);
            // Three cached rows, matching the three grid items.
            Assert.Equal(3, CachedRows("RSSOfflineDB.db"));
            WaitFor("SPEAK Artikel 2 : Mehr Geld für Pflegekräfte", 20);
        }

        [Fact]
        public void NewsReaderReleasesItsCacheFileAndConnectivityHandler()
        {
            StartHome();
            // The count is taken before the reader opens, so handlers that existed earlier do not
            // break the final comparison.
            var handlers = ConnectivityHandlers();
            File.WriteAllText(Personal("RSSOfflineDB.db"), "kein SQLite"); // a damaged cache file
            Do("tap navRSSView");
            WaitFor("SPEAK Unsere neusten Artikel");
            Do("tap navStartPage");
            WaitFor("SPEAK Artikel 2 : Mehr Geld für Pflegekräfte", 20);
            Do("tap navRSSView"); // now from the cache
            // Two "Themenauswahl" lines mean the second opening, served from the cache after the
            // damaged file, got as far as the first one did.
            Assert.True(Until(() => Records().Count(r => r == "SPEAK Themenauswahl: Aktuelles") == 2));
            // Zero open handles on the cache path means no connection to it stays open after
            // reading.
            Assert.True(Until(() => OpenHandles(Personal("RSSOfflineDB.db")) == 0));
            Do("tap navStartPage");
            Assert.True(Until(() => ConnectivityHandlers() == handlers));
        }

        /// <summary>
        /// Reads the private static backing field of ConnectivityChanged. It is null when nothing
        /// is subscribed, which `?? 0` turns into 0, and only delegates whose Target is an RSSView
        /// are counted.
        /// </summary>
        static int ConnectivityHandlers() => ((System.Delegate)typeof(Xamarin.Essentials.Connectivity)
            .GetField("ConnectivityChanged", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.GetInvocationList().Count(d => d.Target is RSSView) ?? 0;

        [Fact]
        public void GridItemsAreInflatedForTheScreenThatShowsThem()
        {
            Fresh();
            // Both adapters, the online feed items and the offline rows, must inflate their views
            // with the context they were given, whichever screen that is. Assert.Same checks this.
            foreach (var screen in new Android.Content.Context[] { new MainActivity(), new HTMLContentViewActivity() })
            {
                Assert.Same(screen, new RSSView.GridAdapter(screen, new List<FeedItem> { new FeedItem { Title = "A" } }).GetView(0, null, null).Context);
                Assert.Same(screen, new RSSView.GridAdapterOff(screen, new List<RSSView.RSSOfflineDB> { new RSSView.RSSOfflineDB { Title = "A" } }).GetView(0, null, null).Context);
            }
        }

        [Fact]
        public void TopicChangeLoadsTheTopicFeed()
        {
            OpenNews();
            // Choosing spinner entry 10 should switch WebURL to the VHWB feed. The poll also waits
            // until the grid shows that feed's two items.
            Do("select RSSWTitle3 10");
            Assert.True(Until(() => VariablenPublic.WebURL == "https://feeds.feedburner.com/telrivio/VHWB" && Grid.Adapter.Count == 2));
        }

        [Fact]
        public void PullAndScrollRefreshTheFeed()
        {
            OpenNews();
            // A baseline is taken because opening the reader already fetched the feed, so each
            // later action must add exactly one request.
            var before = Requests("GET feeds.feedburner.com/TelriVio/tpxS");
            Do("pull swipeContainer");
            Assert.True(Until(() => Requests("GET feeds.feedburner.com/TelriVio/tpxS") == before + 1));
            // After a pull refresh the SwipeRefreshLayout is expected to end up disabled.
            Assert.True(Until(() => !View<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.swipeContainer).Enabled));
            Do("scroll RSSWgridview");
            Assert.True(Until(() => Requests("GET feeds.feedburner.com/TelriVio/tpxS") == before + 2));
        }

        [Fact]
        public void OfflineReaderTellsTheUserAndShowsNoGrid()
        {
            Start("--offline", "SpeachOn=1");
            Do("tap navRSSView");
            WaitFor("DIALOG Hinweis !: Ihr Gerät ist zur Zeit nicht online.");
            WaitFor("SPEAK Ihr Gerät ist nicht mit dem Internet verbunden");
            // A null adapter means nothing was loaded into the grid while offline.
            Assert.Null(Grid.Adapter);
        }

        [Fact]
        public void FromBrokerIsUsedOnce()
        {
            OpenNews("FromBroker=1");
            // Opening the reader should reset FromBroker to "0".
            Assert.True(Until(() => Setting("FromBroker") == "0"));
        }

        [Fact]
        public void SpeechOnAOneItemFeedReadsThatItem()
        {
            ServeFeed("einzel", "<item><title>Einzige Meldung</title><link>https://www.telrivio.example/1</link></item>");
            StartHome("SpeachOn=1");
            // Set after the home screen starts and before the tap, so the reader loads the
            // one-item test feed rather than the default.
            VariablenPublic.WebURL = "https://www.telrivio.example/feeds/einzel";
            Do("tap navRSSView");
            WaitFor("SPEAK Artikel 1 : Einzige Meldung");
            // Must stay false over the wait. All records are joined into the failure message, so a
            // crash shows the full sequence.
            Assert.False(Until(() => Saw("CRASH"), 6), string.Join("\n", Records()));
        }

        [Fact]
        public void FeedItemsTakeThePictureFromTheEnclosureOrTheFirstImage()
        {
            Fresh();
            // Item A has an enclosure and an image in its description, and the enclosure must win.
            // Item B has no enclosure and two images, and the first must win even with a class
            // before src. A feed that does not exist must give an empty list.
            ServeFeed("bilder", "<item><title>A</title><enclosure url=\"https://www.telrivio.example/a.png\"/><description>&lt;img src=\"https://www.telrivio.example/x.png\"&gt;</description></item>" +
                "<item><title>B</title><description>Text &lt;img class=\"b\" src=\"https://www.telrivio.example/b.png\"&gt; &lt;img src=\"https://www.telrivio.example/c.png\"&gt;</description></item>");
            var items = FeedService.GetFeedItems("https://www.telrivio.example/feeds/bilder");
            Assert.Equal(new[] { "https://www.telrivio.example/a.png", "https://www.telrivio.example/b.png" }, items.Select(i => i.PictureLink));
            Assert.Empty(FeedService.GetFeedItems("https://www.telrivio.example/feeds/fehlt"));
        }

        /// <summary>A feed of the test's own, served at https://www.telrivio.example/feeds/NAME.</summary>
        static void ServeFeed(string name, string items)
        {
            var feed = Path.Combine(System.AppContext.BaseDirectory, "data", "www.telrivio.example", "feeds", name);
            Directory.CreateDirectory(Path.GetDirectoryName(feed));
            File.WriteAllText(feed, "<rss version=\"2.0\"><channel>" + items + "</channel></rss>");
        }

        /// <summary>
        /// Each feed URL must write its own cache file. The cases of "TelriVio" and "telrivio" are
        /// kept as written in the URLs.
        /// </summary>
        [Theory]
        [InlineData("https://feeds.feedburner.com/TelriVio/tpxS", "RSSOfflineDB.db")]
        [InlineData("https://feeds.feedburner.com/TelriVio/VHWB", "KRSSOfflineDB.db")]
        [InlineData("https://feeds.feedburner.com/telrivio/vnZt", "UNBSOfflineDB.db")]
        [InlineData("https://feeds.feedburner.com/telrivio/zbJq", "TempRSSOfflineDB.db")]
        public async Task RefreshPicksTheCacheFileOfTheFeed(string url, string file)
        {
            Fresh();
            VariablenPublic.WebURL = url;
            await new RSSView().UpdateViewSwipe();
            Assert.True(File.Exists(Personal(file)));
        }

        [Fact]
        public async Task RefreshKeepsTheCacheWhenTheFetchComesBackEmpty()
        {
            Fresh();
            // A pull and a scroll refresh at the same time: only one of them fetches and writes.
            var reader = new RSSView();
            // Two refreshes run at once on the same reader instance, yet there must be exactly one
            // request and a cache of three rows.
            await Task.WhenAll(Task.Run(reader.UpdateViewSwipe), Task.Run(reader.UpdateViewSwipe));
            Assert.Equal(1, Requests("GET feeds.feedburner.com/TelriVio/tpxS"));
            Assert.Equal(3, CachedRows("RSSOfflineDB.db"));
            // When offline, a refresh that gets nothing back must leave the three cached rows in
            // place rather than emptying them.
            Phone.SetOnline(false);
            await new RSSView().UpdateViewSwipe();
            Assert.Equal(3, CachedRows("RSSOfflineDB.db"));
        }

        [Fact]
        public void ArticleShowsHeaderAuthorPictureAndContentWithoutPlaceholders()
        {
            OpenNews();
            Do("item RSSWgridview 0");
            WaitFor("ACTIVITY start HTMLContentViewActivity");
            Assert.True(Until(() => View<ImageView>(Resource.Id.ArtPicture)?.Shows.StartsWith("picture") == true));
            Assert.Equal("Neues Gesetz zur Barrierefreiheit beschlossen", View<TextView>(Resource.Id.ArtHeader).Text);
            Assert.Equal("Anna Muster", View<TextView>(Resource.Id.ArtAuthor).Text);
            var content = View<WebView>(Resource.Id.ArtContent).Shows;
            Assert.Contains("Der Bundestag hat am Donnerstag", content);
            // No "{" may remain, so every template placeholder in the article page must have been
            // filled.
            Assert.DoesNotContain("{", content);
        }

        [Fact]
        public void TestPageShowsItsLayout()
        {
            StartHome();
            Do("tap navTestPage");
            // Searches the child groups of the fragment container for a view showing "Testseite".
            Assert.True(Until(() => View<FrameLayout>(Resource.Id.fragment_content).ChildViews.OfType<ViewGroup>()
                .Any(page => page.ChildViews.Any(v => v.Shows == "Testseite"))));
            // Moving to the test page must clear StartPageFocus.
            Assert.False(VariablenPublic.StartPageFocus);
        }
    }
}
