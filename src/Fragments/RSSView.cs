/*
 * Shows a grid of news articles from a selectable feed. Articles are cached per feed in a local
 * SQLite file, and the cache is refreshed from the network on start, on a pull gesture or on
 * certain scroll stops. OnActivityCreated does the whole setup: it finds the views, picks the
 * database file from the current feed URL, fills the grid from the cache or the network, may run
 * an automatic refresh and may read titles aloud. UpdateViewSwipe rewrites the cache off the UI
 * thread and is guarded by the UpdateLock flag, so only one refresh runs at a time. The two
 * adapters draw either live FeedItem lists or cached rows, and a click passes the chosen article
 * through the VariablenPublic static fields to a content activity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.SwipeRefreshLayout.Widget;
using Android.Gms.Ads;
using AlvaVel.Common;
using AlvaVel.Helpers;
using SQLite;
using Xamarin.Essentials;
using AlertDialog = Android.App.AlertDialog;

namespace AlvaVel.Fragments
{

    /// <summary>
    /// Fragment that owns the article grid, the topic spinner and the refresh logic. Its static
    /// flags are shared by every instance, while the view references and lists below belong to one
    /// instance.
    /// </summary>
    public class RSSView : Fragment
    {
        private GridView gridview;
        private WebPageToastF Xwebpagetoast; 
        private Spinner spinner;
        /// <summary>
        /// Written by GetPicandConvert and returned from it; it keeps the last decoded picture
        /// between calls.
        /// </summary>
        private Bitmap myBitmap;
        private ProgressBar progressbar;
        private ImageView imageStatus;
        private SwipeRefreshLayout swipeContainer;
        /// <summary>
        /// Nested bundle that is written into the saved state and read back in OnActivityCreated.
        /// </summary>
        private Bundle _saveState;
        /// <summary>
        /// The backing fields are static, so every RSSView instance and any other code reading the
        /// properties below sees the same values.
        /// </summary>
        private static bool v_isOnline = false;
        private static bool v_OnBackPressed = false;
        private static bool v_SpeachOn = false;
        private static bool v_MainSpeachOn = true;
        /// <summary>
        /// OnActivityCreated does nothing unless this is true, and it clears the flag at once, so
        /// each time it is set allows one full setup pass.
        /// </summary>
        private static bool v_UserCall = false;
        public static bool isOnline { get => v_isOnline; set => v_isOnline = value; }
        public static bool OnBackPressed { get => v_OnBackPressed; set => v_OnBackPressed = value; }
        public static bool SpeachOn { get => v_SpeachOn; set => v_SpeachOn = value; }
        public static bool MainSpeachOn { get => v_MainSpeachOn; set => v_MainSpeachOn = value; }
        public static bool UserCall { get => v_UserCall; set => v_UserCall = value; }

        /// <summary>
        /// Holds the non-cancelable wait dialog shown while the first download fills an empty
        /// cache.
        /// </summary>
        private AlertDialog dialog;
        /// <summary>
        /// Holds the cancelable wait dialog shown while a newly selected topic is fetched.
        /// </summary>
        private AlertDialog ProcessD;
        private AlertDialog.Builder dialogBuilder;

        public const string TAG = "RSSViewFragmentArtikel";
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Written into the saved state under "current_choice" and read back in OnActivityCreated.
        /// </summary>
        double _currentCheckPosition = 0;
            
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // These keys must match the ones read in OnActivityCreated, or the restored values
            // fall back to 0 and null.
            outState.PutDouble("current_choice", _currentCheckPosition);
            outState.PutBundle("RSSFragment", _saveState);
        }

        public override void OnResume()
        {
            // Shows the grid again after FromClick has hidden it. The try covers the case where
            // the views were never looked up.
            base.OnResume();
            try
            {
                if (gridview != null)
                {
                    gridview.Visibility = ViewStates.Visible;
                }
            }
            catch
            { }
           
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden); 
        }

        /// <summary>
        /// Creates the fragment with an empty arguments bundle, so Arguments is never null for code
        /// that reads it.
        /// </summary>
        public static RSSView NewInstance()
        {
            RSSView fragment = new RSSView
            {
                Arguments = new Bundle()
            };
            return fragment;
        }

        /// <summary>
        /// Inflates with a null root, so the layout's own root parameters are not merged with the
        /// container's. If inflation fails it returns null; the lookups in OnActivityCreated then
        /// throw and the fallback there runs.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                var view = inflater.Inflate(Resource.Layout.RSSWebView, null);
                return view;
            }
            catch
            {
                return null;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes before the try, so the static Connectivity event drops this instance
            // even when the grid was never found.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            try
            {
                gridview.Visibility = ViewStates.Invisible;
               
            }
            catch
            { }
        }

        public override void OnDetach()
        {
            base.OnDetach();
            // Clears the shared back-press flag. While it is set, UpdateViewSwipe returns false
            // and the automatic refresh in OnActivityCreated is skipped, so the next attach can
            // refresh again.
            OnBackPressed = false;
        }

     
        /// <summary>
        /// The whole setup runs here instead of in OnCreateView. It is async void, so each await
        /// hands control back to the UI thread and the lifecycle goes on, which means the grid is
        /// filled some time after the fragment is shown.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Without UserCall the fragment keeps whatever the view looked like after inflation:
            // no lookups, no handlers and no data.
            if (!UserCall)
            { return; }
            UserCall = false;
            if (savedInstanceState != null)
            {
                // Restore last state for checked position.
                _currentCheckPosition = savedInstanceState.GetDouble("current_choice", 0);
                _saveState = savedInstanceState.GetBundle("RSSFragment");
            }

            utilitys _utility = new utilitys();
            bool FromBroker = false;
            // The stored setting is a string. Any value that contains "1" counts as true, so "1"
            // and "10" both turn the broker path on, and a missing value (null) leaves it off.
            string FB = await _utility.Vretrieveset("FromBroker");
            if(FB != null)
            {
                if(FB.Contains("1"))
                {
                    FromBroker = true;
                }
            }

            // The broker path switches to a fixed feed, asks for an automatic refresh through
            // SpinnerUpdate, and stores "0", so the switch happens only once per stored request.
            if (FromBroker)
            {
                VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/VHWB";
                SpinnerUpdate = true;
                FromBroker = false;
                await _utility.Vsaveset("FromBroker", "0");
            }
            else
            { SpinnerChange = false; }
           

            // With no stored setting, speech is switched on and "1" is saved as the default. A
            // stored value without "1" leaves the static flag as it was; it is not cleared here.
            string SpeachRet = await _utility.Vretrieveset("SpeachOn");
            if(SpeachRet != null)
            {
                if (SpeachRet.Contains("1"))
                {
                    RSSView.SpeachOn = true;
                }
            }
            else
            {
                await _utility.Vsaveset("SpeachOn", "1");
                RSSView.SpeachOn = true;
            }
            // If any lookup throws, for example because View is null after a failed inflate, the
            // catch below runs and the later steps continue with whatever fields are still null.
            try
            {
                gridview = View.FindViewById<GridView>(Resource.Id.RSSWgridview);
                spinner = View.FindViewById<Spinner>(Resource.Id.RSSWTitle3);
                progressbar = View.FindViewById<ProgressBar>(Resource.Id.RSSWprogressBar1);
                imageStatus = View.FindViewById<ImageView>(Resource.Id.RSSWimageView1);
                swipeContainer = View.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeContainer);
                imageStatus.SetImageResource(Resource.Drawable.eu_logo);
                imageStatus.Visibility = ViewStates.Visible;

            }
            catch
            {
                try
                {
                    // Fallback: a new RSSView is added to fragment_content and then detached and
                    // hidden in the same transaction, so it is registered without showing a view.
                    // CommitAllowingStateLoss lets this commit go through even after the activity
                    // state has been saved.
                    FragmentTransaction ft = FragmentManager.BeginTransaction();
                    Fragment fragment = new RSSView();
                    ft.Remove(fragment);
                    ft.Add(Resource.Id.fragment_content, fragment);
                    ft.Detach(fragment);
                    ft.Hide(fragment);
                    ft.CommitAllowingStateLoss();
                }
                catch
                {  }
            }
           

            // Each swipe container step has its own try, so a missing container only writes a log
            // line and the setup goes on.
            try
            {
                swipeContainer.SetColorSchemeResources(Android.Resource.Color.HoloBlueLight, Android.Resource.Color.HoloBlueDark);
            }
            catch(Exception ess)
            {
                Android.Util.Log.Info("RSSViewFragmentArtikelRSSVies Swipe Container: ", ess.ToString());
            }

            try
            {
                swipeContainer.Refresh += SwipeContainer_Refresh;
            }
            catch (Exception ess)
            {
                Android.Util.Log.Info("RSSViewFragmentArtikelRSSVies Swipe Container-Listner: ", ess.ToString());
            }

            // Takes a snapshot of the network state now. The subscription below keeps the static
            // isOnline flag current afterwards. Only NetworkAccess.Internet counts as online, so a
            // constrained or local-only connection counts as offline.
            isOnline = false;
            {
                var NetwAccess = Connectivity.NetworkAccess;
                if (NetwAccess == NetworkAccess.Internet)
                { isOnline = true; }
            }

            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            if (!isOnline)
            {
                // German notice that the device is offline and that the newest articles may not be
                // shown. It is shown as a dialog and, when speech is on, also spoken.
                var AlertText = "Ihr Gerät ist zur Zeit nicht online. Daher werden unter Umständen nicht die aktuellsten Artikel angezeigt.";

                new AndroidX.AppCompat.App.AlertDialog.Builder(Context)
                    .SetPositiveButton("OK", OK_True)
                    .SetMessage(AlertText)
                    .SetTitle("Hinweis !")
                    .Show();

                if (RSSView.SpeachOn)
                {
                    TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                    textToSpeech.Speak(Context, "Ihr Gerät ist nicht mit dem Internet verbunden und können keine aktuellen Artikel angezeigt werden.");
                }
            }

            // Ads are requested only when they are switched on globally and the device was online
            // at setup. Any failure, such as a missing AdView, is swallowed.
            if(MainActivity.AdMobOn && isOnline)
            {
                try
                {
                    var mAdView = View.FindViewById<AdView>(Resource.Id.rssadView);
                    mAdView.Visibility = ViewStates.Visible;
                    var adRequest = new AdRequest.Builder()
                   .Build();
                    mAdView.LoadAd(adRequest);
                }
                catch
                { }
            }
           

            utilitys _utilitys1 = new utilitys();
            // Cache files live in the app's personal folder, one SQLite file per feed.
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // Picks the cache file from fragments of the current feed URL. The checks run in order
            // and do not stop at a match, so when several fragments match, the last one wins. A
            // URL that matches none keeps RSSOfflineDB.db.
            var Filename = "RSSOfflineDB.db";

            if (VariablenPublic.WebURL.Contains("blog.telrivio"))
            {
                Filename = "BRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("medien.telrivio"))
            {
                Filename = "MRSSOfflineDB.db";
            }

            if (VariablenPublic.WebURL.Contains("presse.telrivio"))
            {
                Filename = "PRSSOfflineDB.db";
            }

            if (VariablenPublic.WebURL.Contains("hilfe.telrivio"))
            {
                Filename = "HRSSOfflineDB.db";
            }

            if(VariablenPublic.WebURL.Contains("/telrivio/vnZt"))
            {
                Filename = "UNBSOfflineDB.db";
            }

            // The topic spinner is used only for URLs on the feed-service host. For any other URL
            // the spinner is hidden, its handler is removed and the status image gets a fixed size
            // instead.
            if (VariablenPublic.WebURL.Contains("feeds.feedburner"))
            {

                try
                {
                    // Assigning the adapter below makes the spinner report a first selection, so
                    // the handler has to be attached before that point to see it.
                    spinner.ItemSelected += spinner_ItemSelected;
                }
                catch
                { }

                if (Context != null)
                {
                    // The order of the entries in the RSSTitle array must match the positions 0 to
                    // 11 handled in spinner_ItemSelected; each position is tied to one feed URL
                    // there.
                    var adapter = ArrayAdapter<string>.CreateFromResource(Context, Resource.Array.RSSTitle, Android.Resource.Layout.SimpleSpinnerItem);
                    adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    spinner.Adapter = adapter;
                    spinner.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                spinner.ItemSelected -= spinner_ItemSelected;
                spinner.Visibility = ViewStates.Invisible;
                // Layout parameter values are in pixels: the image becomes 70 by 70, with a left
                // margin of 50 and a top margin of 10.
                LinearLayout.LayoutParams frp2 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                                                                          ViewGroup.LayoutParams.WrapContent
                                                                         );
                frp2.SetMargins(50, 10, 0, 0);
                frp2.Height = 70;
                frp2.Width = 70;

                imageStatus.LayoutParameters = frp2;
            }


            // Creates the file together with its table when it is missing, so the count below
            // always has a table to read. The second constructor argument tells sqlite-net to
            // store DateTime values such as PubDate as ticks.
            if (!System.IO.File.Exists(path + "/" + Filename))
            {

                SQLiteConnection chkfile = new SQLiteConnection(System.IO.Path.Combine(path, Filename), true);
                chkfile.CreateTable<RSSOfflineDB>();
                chkfile.Close();

            }

            // This is a probe read. If the file cannot be opened or read as this table, it is
            // released, deleted and recreated empty. The cached articles for this feed are lost
            // in that case.
            try
            {
                using SQLiteConnection chkdb = new SQLiteConnection(System.IO.Path.Combine(path, Filename), true);
                int recs = chkdb.Table<RSSOfflineDB>().Count();
                chkdb.Close();
            }
            catch
            {
                // Deletes the unreadable file by path and creates a fresh file with an empty table
                // under the same name.
                System.IO.File.Delete(path + "/" + Filename);
                SQLiteConnection chkfile = new SQLiteConnection(System.IO.Path.Combine(path, Filename), true);
                chkfile.CreateTable<RSSOfflineDB>();
                chkfile.Close();

            }

            // This connection stays open through the download loop below and is closed only after
            // it.
            SQLiteConnection RSSdb = new SQLiteConnection(System.IO.Path.Combine(path, Filename), true);

            // Cached rows win: if the file has any, they are shown and no network request is made
            // here. Only an empty cache triggers a download, and only when online. When offline
            // with an empty cache, RSSOutputDB keeps its earlier value.
            if (RSSdb.Table<RSSOfflineDB>().Count() > 0)
            {
                RSSOutputDB = RSSdb.Query<RSSOfflineDB>("select * from RSSOfflineDB");
            }
            else
            {
                if (isOnline)
                {
                    progressbar.Visibility = ViewStates.Visible;
                    var dialogBuilder2 = new AlertDialog.Builder(Context);
                    dialogBuilder2.SetTitle("Bitte warten");
                    dialogBuilder2.SetMessage("lade aktuelle Nachrichten ...");
                    dialogBuilder2.SetCancelable(false);
                    dialog = dialogBuilder2.Create();
                    dialog.Show();

                    // The wait of one second comes before the feed call. GetFeedItems returns its
                    // list directly, so the download runs on the thread that reaches this line.
                    await Task.Delay(1000);
                    RSSOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);

                    // Each item gets a picture: its own image, or the fixed placeholder URL if
                    // that download fails. If both fail, Image is stored as null and the adapter
                    // shows the built-in avatar instead.
                    foreach (var rssitem in RSSOutput)
                    {
                        Bitmap picb;
                        var bitmp = GetImageBitmapFromUrl(rssitem.PictureLink);
                        if (bitmp != null)
                        {
                            picb = bitmp;
                        }
                        else
                        {
                            var NoPic = "https://www.telrivio.example/images/NoPicture.png";
                            picb = GetImageBitmapFromUrl(NoPic);
                        }
                        Byte[] bitmapData;
                        if (picb != null)
                        {
                            using (var ms = new MemoryStream())
                            {
                                // PNG is lossless, so the quality argument 0 is ignored and the
                                // full picture is stored.
                                picb.Compress(Bitmap.CompressFormat.Png, 0, ms);
                                bitmapData = ms.ToArray();
                            }
                        }
                        else
                        { bitmapData = null; }

                        var NewEntry = new RSSOfflineDB
                        {
                            Title = rssitem.Title,
                            Link = rssitem.Link,
                            PictureLink = rssitem.PictureLink,
                            Image = bitmapData,
                            PubDate = rssitem.PubDate,
                            Creator = rssitem.Creator,
                            Category = rssitem.Category,
                            Description = rssitem.Description,
                            Content = rssitem.Content
                        };
                        RSSdb.Insert(NewEntry);

                    }
                    // Reads the rows back from the file instead of using the list just built, so
                    // RSSOutputDB always holds rows with their database Ids.
                    RSSOutputDB = RSSdb.Query<RSSOfflineDB>("select * from RSSOfflineDB");
                    if (RSSOutputDB != null)
                    {
                        if (RSSOutputDB.Count > 0)
                        {
                            gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                        }
                    }
                    progressbar.Visibility = ViewStates.Invisible;
                    dialog.Dismiss();
                }
            }
            RSSdb.Close();

            // Runs after the cache branch as well, so a non-empty RSSOutputDB is bound here even
            // if the branch above already bound it. An empty RSSOutputDB list, for example when
            // the first download returned nothing, leads to a direct network fetch bound through
            // the live adapter.
            if(RSSOutputDB != null)
            {
                if (RSSOutputDB.Count > 0)
                {
                    gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                }
                else
                {
                    if (isOnline)
                    {
                        RSSOutput = FeedService.GetFeedItems(VariablenPublic.WebURL); 

                        if (RSSOutput != null)
                        {
                            if (RSSOutput.Count > 0)
                            {
                                gridview.Adapter = new GridAdapter(Context, RSSOutput);
                            }
                        }
                    }
                }
            }

          


            FrameLayout.LayoutParams frp = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                                                                          ViewGroup.LayoutParams.WrapContent,
                                                                          GravityFlags.NoGravity
                                                                         );
            
           

            // The automatic refresh runs on later setups in this instance when no refresh is
            // running and the app has been initialized, or on the first setup when the file name
            // contains "RSSOffline". Example: on the first pass with UNBSOfflineDB.db, firstload
            // is false and the name lacks "RSSOffline", so neither clause holds and no refresh
            // starts.
            if ((!UpdateLock && MainActivity.InitializeApp && firstload) || (!firstload && Filename.Contains("RSSOffline")))
            {
                var AutUpdateRet = await _utility.Vretrieveset("AutoUpdate");
                imageStatus.Visibility = ViewStates.Visible;
                if (AutUpdateRet != null)
                {
                    // The icon shows whether automatic updates are on. When they are off, or a
                    // back press is pending, the swipe is disabled right away.
                    if (AutUpdateRet.Contains("1") && !OnBackPressed) //AutoUpdate auf An
                    {
                        imageStatus.SetImageResource(Resource.Drawable.Download);
                    }
                    else
                    {
                        imageStatus.SetImageResource(Resource.Drawable.DownloadO);
                        swipeContainer.Refreshing = false;
                        swipeContainer.Enabled = false;
                    }

                    // A pending SpinnerUpdate forces this refresh even when automatic updates are
                    // off, as long as a setting value was stored.
                    if (AutUpdateRet.Contains("1") || SpinnerUpdate) //AutoUpdate auf An)
                    {
                        if (!OnBackPressed)
                        {
                            // The refreshing flag is set through Post so it is applied from the
                            // view's message queue. UpdateViewSwipe touches no views and therefore
                            // runs inside Task.Run. The code after the await touches views and
                            // runs back on the UI thread.
                            swipeContainer.Post(() => swipeContainer.Refreshing = true);
                            await Task.Delay(500);
                            imageStatus.SetImageResource(Resource.Drawable.Update);
                            await Task.Run(async () => { if (!UpdateLock) { await UpdateViewSwipe(); } });
                            if (RSSOutputDB != null)
                            {
                                if (RSSOutputDB.Count > 0)
                                {
                                    gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                                }
                            }
                            imageStatus.SetImageResource(Resource.Drawable.Download);
                            await Task.Delay(500);
                            SpinnerUpdate = false;
                            swipeContainer.Refreshing = false;
                            // The swipe stays disabled after the refresh. It is switched on again
                            // only in gridview_down.
                            swipeContainer.Enabled = false;
                        }
                    }
                }
            }

            // From now on, setup passes in this instance take the first clause of the refresh
            // condition above.
            firstload = true;
            // These handlers are added on every setup pass that gets past the UserCall gate;
            // nothing in this class removes them.
            gridview.ItemClick += gridview_click;
            gridview.Scroll += gridview_scroll;
            gridview.ScrollStateChanged += gridview_down;

           
            // When speech is on, the titles of the first two network articles are read aloud, five
            // seconds apart; a feed with a single item reads that one.
            if (RSSView.SpeachOn)
            {
                if (RSSView.MainSpeachOn)
                {
                    if ((RSSOutput != null) || (RSSOutputDB != null))
                    {


                        TextToSpeechImplementation Speach = new TextToSpeechImplementation();

                        if (RSSOutput != null)
                        {
                            if (RSSOutput.Count > 0)
                            {


                            Speach.Speak(Context, "Unsere neusten Artikel");
                            // Waits three seconds after the intro phrase before the first title is
                            // spoken.
                            await Task.Delay(3000);
                                int index = 0;
                                do
                                {
                                    Speach.Speak(Context, "Artikel " + (index + 1) + " : " + RSSOutput[index].Title);
                                    await Task.Delay(5000);
                                    index++;
                                } while ((index < 2) && (index < RSSOutput.Count));
                            }
                        }

                    }
                }
            }




        }
        /// <summary>
        /// Runs when the user pulls to refresh. It uses the same background refresh as the startup
        /// path and then rebinds the grid from the refreshed cache.
        /// </summary>
        private async void SwipeContainer_Refresh(object sender, EventArgs e)
        {
            await Task.Delay(500);
            imageStatus.SetImageResource(Resource.Drawable.Update);
            // The lock is checked here and taken at once inside UpdateViewSwipe, so a refresh
            // that is already running is not started twice.
            await Task.Run(async () => { if (!UpdateLock) {  await UpdateViewSwipe(); } });
            // RSSOutputDB was replaced by UpdateViewSwipe only if the feed returned items.
            // Otherwise the previous cached rows are bound again.
            if (RSSOutputDB != null)
            {
                if (RSSOutputDB.Count > 0)
                {
                    gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                }
            }
            imageStatus.SetImageResource(Resource.Drawable.Download);
            await Task.Delay(500);
            (sender as SwipeRefreshLayout).Refreshing = false;
            // Turns the pull gesture off again. gridview_down has to enable it before another pull
            // can start a refresh.
            swipeContainer.Enabled = false;
        }
        /// <summary>
        /// Adapter over a live FeedItem list. The title comes from the item, and the picture is
        /// downloaded each time a row is bound.
        /// </summary>
        public class GridAdapter : BaseAdapter
        {
            Context context;
            /// <summary>
            /// The inflater is created once per adapter, from the context that binds its views.
            /// </summary>
            LayoutInflater inflater = null;
            /// <summary>
            /// Declared static, so one lock object is shared by all GridAdapter instances.
            /// </summary>
            static readonly object _syncLock = new object();
            List<FeedItem> rSSOutput;
            List<GridAdapter> rsscontent = new List<GridAdapter>();
            RSSView rSSView;
            bool SpeachOn;
            /// <summary>
            /// Keeps a reference to the caller's list without copying it, so changes to that list
            /// show up on the next redraw. Every construction in this class passes a non-empty
            /// list.
            /// </summary>
            public GridAdapter(Context c, List<FeedItem> rSSOutput)
            {
                this.rSSOutput = rSSOutput;
                context = c;
            }

            public override int Count
            {
                get { return rSSOutput.Count; }
            }

            /// <summary>
            /// Returns no item object and an id of 0. Clicks are resolved by position in
            /// gridview_click instead.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override long GetItemId(int position)
            {
                return 0;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // The inflater is fetched once, from the context given to the constructor.
                if (inflater == null)
                    inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
                // A recycled row view is reused as is; only its title and image are overwritten
                // below, so no content from an earlier row stays visible.
                if (convertView == null)
                    convertView = inflater.Inflate(Resource.Layout.RSSWGridItem, parent, false);
                TextView Title = convertView.FindViewById<TextView>(Resource.Id.RSSWtitle);
                ImageView grid_single_image = convertView.FindViewById<ImageView>(Resource.Id.grid_single_image);
                Title.Text = rSSOutput[position].Title;
                // The download runs on the thread that binds the row. A recycled row triggers a
                // new download, because nothing is cached between calls.
                Bitmap bitmap = GetImageBitmapFromUrl(rSSOutput[position].PictureLink);
                {
                    if (bitmap != null)
                    {
                        grid_single_image.SetImageBitmap(bitmap);
                    }
                    else
                    {
                        // A null result, from a failed download or undecodable data, shows the
                        // built-in placeholder instead.
                        grid_single_image.SetImageResource(Resource.Drawable.No_Img_Avatar);
                    }


                }
                return convertView;
            }
            /// <summary>
            /// Returns null on any exception, for example a null or malformed URL or a network
            /// failure, and also when the response is empty or cannot be decoded.
            /// </summary>
            private Bitmap GetImageBitmapFromUrl(string url)
            {
                Bitmap imageBitmap = null;

                try
                {
                    using (var webClient = new WebClient())
                    {
                        var imageBytes = webClient.DownloadData(url);
                        if (imageBytes != null && imageBytes.Length > 0)
                        {
                            imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                        }
                    }
                }
                catch
                { }

                return imageBitmap;
            }
        }

        /// <summary>
        /// Adapter over cached rows. The picture comes from the stored PNG bytes, so binding a row
        /// needs no network access.
        /// </summary>
        public class GridAdapterOff : BaseAdapter
        {
            Context context;
            LayoutInflater inflater = null;
            static readonly object _syncLock = new object();
            List<RSSOfflineDB> rSSOutput;
            List<GridAdapterOff> rsscontent = new List<GridAdapterOff>();
            RSSView rSSView;
            bool SpeachOn;
            /// <summary>
            /// Keeps a reference to the list without copying it. Note that spinner_ItemSelected
            /// clears the shared RSSOutputDB list in place.
            /// </summary>
            public GridAdapterOff(Context c, List<RSSOfflineDB> rSSOutput)
            {
                this.rSSOutput = rSSOutput;
                context = c;
            }

            public override int Count
            {
                get { return rSSOutput.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override long GetItemId(int position)
            {
                return 0;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                if (inflater == null)
                    inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
                if (convertView == null)
                    convertView = inflater.Inflate(Resource.Layout.RSSWGridItem, parent, false);
                TextView Title = convertView.FindViewById<TextView>(Resource.Id.RSSWtitle);
                ImageView grid_single_image = convertView.FindViewById<ImageView>(Resource.Id.grid_single_image);
                Title.Text = rSSOutput[position].Title;
                // Both a null Image column and bytes that BitmapFactory cannot decode fall back to
                // the placeholder.
                byte[] bitmap = rSSOutput[position].Image;
                if (bitmap != null)
                {
                    Bitmap img = BitmapFactory.DecodeByteArray(bitmap, 0, bitmap.Length);
                    if (img != null)
                    {
                        
                        grid_single_image.SetImageBitmap(img);
                    }
                    else
                    {
                        grid_single_image.SetImageResource(Resource.Drawable.No_Img_Avatar);
                    }
                }
                else
                { grid_single_image.SetImageResource(Resource.Drawable.No_Img_Avatar); }
                return convertView;
            }
        }

        /// <summary>
        /// sqlite-net maps this class to a table named after it. Id is assigned by the database
        /// when a row is inserted. Image holds PNG bytes or null, and PubDate is stored as ticks
        /// because every connection here is opened with true.
        /// </summary>
        public class RSSOfflineDB
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public String Title { get; set; }

            public String Link { get; set; }
            public String PictureLink { get; set; }
            public byte[] Image { get; set; }
            public System.DateTime PubDate { get; set; }
            public String Creator { get; set; }
            public String Category { get; set; }
            public String Description { get; set; }
            public String Content { get; set; }
        }

        /// <summary>
        /// Has the same columns as RSSOfflineDB, but sqlite-net maps it to its own table named
        /// after this class.
        /// </summary>
        public class RSSOfflineDBList
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public String Title { get; set; }

            public String Link { get; set; }
            public String PictureLink { get; set; }
            public byte[] Image { get; set; }
            public System.DateTime PubDate { get; set; }
            public String Creator { get; set; }
            public String Category { get; set; }
            public String Description { get; set; }
            public String Content { get; set; }
        }
        /// <summary>
        /// Has nothing to do; the alert closes itself when the button is pressed.
        /// </summary>
        private async void OK_True(object sender, DialogClickEventArgs e)
        {
        }

        /// <summary>
        /// Marks that the list actually scrolled since the last idle state, so gridview_down does
        /// not treat that stop as a refresh gesture.
        /// </summary>
        private void gridview_scroll(object sender, AbsListView.ScrollEventArgs e)
        {
            GridViewScroll = true;
        }

        /// <summary>
        /// Set by gridview_scroll and cleared at each idle state in gridview_down.
        /// </summary>
        private bool GridViewScroll = false;
        /// <summary>
        /// Counts idle states without scrolling. It is reset to 0 after each check, so it only ever
        /// reaches 1.
        /// </summary>
        private int GridViewSCount = 0;
        /// <summary>
        /// A refresh starts when the scroll state becomes idle and no Scroll event was seen since
        /// the previous idle state, provided no refresh is running and the device is online. The
        /// state is matched through the enum's name, so the name must contain "Idle".
        /// </summary>
        private async void gridview_down(object sender, AbsListView.ScrollStateChangedEventArgs args)
        {
            var StateNow = args.ScrollState.ToString();

            if (StateNow.Contains("Idle") && !GridViewScroll)
            {
                // Example: the counter goes from 0 to 1, passes the check below and is set back to
                // 0 at the end, so every qualifying idle state gets to the refresh checks.
                GridViewSCount = GridViewSCount + 1;

                if (GridViewSCount > 0)
                {
                    if (!UpdateLock)
                    {
                        if (isOnline)
                        {
                            // Enabling the swipe here is what allows later pull gestures to reach
                            // SwipeContainer_Refresh.
                            swipeContainer.Enabled = true;
                            swipeContainer.Post(() => swipeContainer.Refreshing = true);
                            await Task.Delay(500);
                            imageStatus.SetImageResource(Resource.Drawable.Update);
                            await Task.Run(async () => { if (!UpdateLock) { await UpdateViewSwipe(); } });
                            if (RSSOutputDB != null)
                            {
                                if (RSSOutputDB.Count > 0)
                                {
                                    gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                                }
                            }
                            imageStatus.SetImageResource(Resource.Drawable.Download);
                            await Task.Delay(500);
                            SpinnerUpdate = false;
                            swipeContainer.Refreshing = false;
                            swipeContainer.Enabled = false;
                        }
                    }

                    GridViewSCount = 0;
                }
            }

            if (StateNow.Contains("Idle"))
            {
                // Cleared after the check above, so a stop that follows real scrolling resets the
                // flag but does not start a refresh.
                GridViewScroll = false;
            }
        }


        /// <summary>
        /// Downloads the current feed and replaces the cached rows, then stores the rows read back
        /// from the file in RSSOutputDB. It touches no views, which is why callers run it inside
        /// Task.Run. It returns false when a back press is pending or another refresh holds the
        /// lock, and true otherwise, even if the feed returned nothing.
        /// </summary>
        public async Task<bool> UpdateViewSwipe()
        {
            if (OnBackPressed)
            {
                return false;
            }
            // UpdateLock is checked and raised in one step before any work, so the swipe, scroll
            // and startup paths skip a second refresh while this one runs. It is lowered only at
            // the end of the method, so an exception before that leaves it raised.
            lock (this)
            {
                if (UpdateLock) { return false; }
                UpdateLock = true;
            }
            await Task.Delay(1);
            // The file map adds two mixed-case fragments to the ones used in OnActivityCreated and
            // defaults to a temp file instead. String.Contains compares case-sensitively, so those
            // fragments match only URLs with exactly that spelling. As before, the last matching
            // check decides.
            var Filename = "TempRSSOfflineDB.db";
            if (VariablenPublic.WebURL.Contains("/TelriVio/tpxS"))
            {
                Filename = "RSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("/TelriVio/VHWB"))
            {
                Filename = "KRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("blog.telrivio"))
            {
                Filename = "BRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("medien.telrivio"))
            {
                Filename = "MRSSOfflineDB.db";
            }

            if (VariablenPublic.WebURL.Contains("presse.telrivio"))
            {
                Filename = "PRSSOfflineDB.db";
            }

            if (VariablenPublic.WebURL.Contains("hilfe.telrivio"))
            {
                Filename = "HRSSOfflineDB.db";
            }

            if (VariablenPublic.WebURL.Contains("/telrivio/vnZt"))
            {
                Filename = "UNBSOfflineDB.db";
            }
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            bool TfileExist = System.IO.File.Exists(path + "/" + Filename);
            SQLiteConnection NRSS = new SQLiteConnection(System.IO.Path.Combine(path, Filename), true);
            // A new file gets its table before any rows are deleted or inserted. An existing file
            // is assumed to have the table already.
            if (!TfileExist)
            {
                NRSS.CreateTable<RSSOfflineDB>();
            }

            List<FeedItem> rSSOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);

            // The old rows are deleted only when the new feed has items. A null or empty fetch
            // keeps the previous cache and leaves RSSOutputDB as it was.
            if ((rSSOutput != null) && (rSSOutput.Count > 0))
            {
                NRSS.DeleteAll<RSSOfflineDB>();

                foreach (var rssitem in rSSOutput)
                {
                    Bitmap picb;
                    // Uses the same picture fallback as the first download: the item's image, then
                    // the placeholder URL, then null.
                    var bitmp = GetImageBitmapFromUrl(rssitem.PictureLink);
                    if (bitmp != null)
                    {
                        picb = bitmp;
                    } 
                    else
                    {
                        var NoPic = "https://www.telrivio.example/images/NoPicture.png";
                        picb = GetImageBitmapFromUrl(NoPic);
                    }
                    Byte[] bitmapData;
                    if (picb != null)
                    {
                        using (var ms = new MemoryStream())
                        {
                            picb.Compress(Bitmap.CompressFormat.Png, 0, ms);
                            bitmapData = ms.ToArray();
                        }
                    }
                    else
                    { bitmapData = null; }
                   
                    var NewEntry = new RSSOfflineDB
                    {
                        Title = rssitem.Title,
                        Link = rssitem.Link,
                        PictureLink = rssitem.PictureLink,
                        Image = bitmapData,
                        PubDate = rssitem.PubDate,
                        Creator = rssitem.Creator,
                        Category = rssitem.Category,
                        Description = rssitem.Description,
                        Content = rssitem.Content
                    };
                    NRSS.Insert(NewEntry);

                }
                // This assignment happens on the background thread. The callers read the field
                // only after awaiting the task.
                RSSOutputDB = NRSS.Query<RSSOfflineDB>("select * from RSSOfflineDB");
            }
            NRSS.Close();
            UpdateLock = false;
            return true;
        }
        /// <summary>
        /// Same cache rewrite as UpdateViewSwipe, but it works on views directly, so it has to run
        /// on the UI thread. It raises UpdateLock without checking it first. Its file map defaults
        /// to RSSOfflineDB.db and has no mixed-case fragments.
        /// </summary>
        public async Task<bool> UpdateView()
        {
            imageStatus.SetImageResource(Resource.Drawable.Update);
            UpdateLock = true;
            progressbar.Visibility = ViewStates.Visible;
            await Task.Delay(1);
            var Filename = "RSSOfflineDB.db";
            if (VariablenPublic.WebURL.Contains("blog.telrivio"))
            {
                Filename = "BRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("medien.telrivio"))
            {
                Filename = "MRSSOfflineDB.db";
            }

            if (VariablenPublic.WebURL.Contains("presse.telrivio"))
            {
                Filename = "PRSSOfflineDB.db";
            }

            if (VariablenPublic.WebURL.Contains("hilfe.telrivio"))
            {
                Filename = "HRSSOfflineDB.db";
            }

            if (VariablenPublic.WebURL.Contains("/telrivio/vnZt"))
            {
                Filename = "UNBSOfflineDB.db";
            }
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            bool TfileExist = System.IO.File.Exists(path + "/" + Filename);
            // Unlike UpdateViewSwipe, this method creates no table, so it relies on
            // OnActivityCreated having created one in this file.
            SQLiteConnection NRSS = new SQLiteConnection(System.IO.Path.Combine(path, Filename), true);
            List<FeedItem> rSSOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);

            if ((rSSOutput != null) && (rSSOutput.Count > 0))
            {
                NRSS.DeleteAll<RSSOfflineDB>();

                foreach (var rssitem in rSSOutput)
                {

                    Bitmap picb;
                    var bitmp = GetImageBitmapFromUrl(rssitem.PictureLink);
                    if (bitmp != null)
                    {
                        picb = bitmp;
                    }
                    else
                    {
                        var NoPic = "https://www.telrivio.example/images/NoPicture.png";
                        picb = GetImageBitmapFromUrl(NoPic);
                    }
                    Byte[] bitmapData;
                    if (picb != null)
                    {
                        using (var ms = new MemoryStream())
                        {
                            picb.Compress(Bitmap.CompressFormat.Png, 0, ms);
                            bitmapData = ms.ToArray();
                        }
                    }
                    else
                    { bitmapData = null; }

                    var NewEntry = new RSSOfflineDB
                    {
                        Title = rssitem.Title,
                        Link = rssitem.Link,
                        PictureLink = rssitem.PictureLink,
                        Image = bitmapData,
                        PubDate = rssitem.PubDate,
                        Creator = rssitem.Creator,
                        Category = rssitem.Category,
                        Description = rssitem.Description,
                        Content = rssitem.Content
                    };
                    NRSS.Insert(NewEntry);

                }
                RSSOutputDB = NRSS.Query<RSSOfflineDB>("select * from RSSOfflineDB");
                if (RSSOutputDB != null)
                {
                    if (RSSOutputDB.Count > 0)
                    {
                        gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                    }
                }
                 // The progress bar is hidden only when the fetch returned items. After an empty
                 // fetch it stays visible, while the lock and the icon are still reset below.
                 progressbar.Visibility = ViewStates.Invisible;
            }
            NRSS.Close();
            UpdateLock = false;
            imageStatus.SetImageResource(Resource.Drawable.Download);
            return true;
        }
        private bool UpdateLock = false;
        private bool firstload = false;
        private bool SpinnerUpdate = false;
        private bool SpinnerChange = false;
        List<FeedItem> RSSOutput;
        List<RSSOfflineDB> RSSOutputDB;

        /// <summary>
        /// Sets the feed URL for the chosen position. A real topic change refetches the feed into
        /// the live adapter. Without an event argument it falls back to the default feed. Each
        /// position 1 to 11 always counts as a change; position 0 counts only after another topic
        /// was chosen.
        /// </summary>
        private async void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            
            if (e != null)
            {
                bool selector = false;
                switch (e.Position)
                {

                    case 0:
                        VariablenPublic.WebURL = "https://feeds.feedburner.com/TelriVio/tpxS";
                        // With speech on, the topic name is spoken and SpinnerUpdate is set, which
                        // forces the automatic refresh on the next setup pass.
                        if (SpeachOn)
                        {
                            TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                            textToSpeech.Speak(Context, "Themenauswahl: Aktuelles");
                            SpinnerUpdate = true;
                            imageStatus.Visibility = ViewStates.Visible;
                        }

                        // SpinnerChange is set by every other position, so coming back to position
                        // 0 refetches once. The spinner's first selection after setup, with the
                        // flag already cleared, does not refetch.
                        if (SpinnerChange)
                        {
                            SpinnerChange = false;
                            selector = true;
                        }
                        break;

                    case 1:
                        VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/zbJq";
                        SpinnerChange = true;
                        if (SpeachOn)
                        {
                            TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                            textToSpeech.Speak(Context, "Themenauswahl: Allgemeines");
                            SpinnerUpdate = true;
                            imageStatus.SetImageResource(Resource.Drawable.DownloadO);
                        }
                        selector = true;
                        break;
                    case 2:
                        VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/Qshd";
                        SpinnerChange = true;
                        if (SpeachOn)
                        {
                            TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                            textToSpeech.Speak(Context, "Themenauswahl: Politik");
                            SpinnerUpdate = true;
                            imageStatus.SetImageResource(Resource.Drawable.DownloadO);
                        }
                        selector = true;
                        break;
                    case 3:
                        VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/LMQf";
                        SpinnerChange = true;
                        if (SpeachOn)
                        {
                            TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                            textToSpeech.Speak(Context, "Themenauswahl: Recht");
                            SpinnerUpdate = true;
                            imageStatus.SetImageResource(Resource.Drawable.DownloadO);
                        }
                        selector = true;
                        break;

                    case 4:
                        VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/fYLH";
                        SpinnerChange = true;
                        if (SpeachOn)
                        {
                            TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                            textToSpeech.Speak(Context, "Themenauswahl: Steuern");
                            SpinnerUpdate = true;
                            imageStatus.SetImageResource(Resource.Drawable.DownloadO);
                        }
                        selector = true;
                        break;
                    case 5:
                        VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/zdBf";
                        SpinnerChange = true;
                        if (SpeachOn)
                        {
                            TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                            textToSpeech.Speak(Context, "Themenauswahl: Rente");
                            SpinnerUpdate = true;
                            imageStatus.SetImageResource(Resource.Drawable.DownloadO);
                        }
                        selector = true;
                        break;
                    case 6:
                        VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/Droc";
                        SpinnerChange = true;
                        if (SpeachOn)
                        {
                            TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                            textToSpeech.Speak(Context, "Themenauswahl: Pflege");
                            SpinnerUpdate = true;
                            imageStatus.SetImageResource(Resource.Drawable.DownloadO);
                        }
                        selector = true;
                        break;
                    case 7:
                        VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/ocje";
                        SpinnerChange = true;
                        if (SpeachOn)
                        {
                            TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                            textToSpeech.Speak(Context, "Themenauswahl: Pflegesachleistung");
                            SpinnerUpdate = true;
                            imageStatus.SetImageResource(Resource.Drawable.DownloadO);
                        }
                        selector = true;
                        break;
                    case 8:
                        VariablenPublic.WebURL = "https://feeds.feedburner.com/Schwerbehinderung";
                        SpinnerChange = true;
                        if (SpeachOn)
                        {
                            TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                            textToSpeech.Speak(Context, "Themenauswahl: Schwerbehinderung");
                            SpinnerUpdate = true;
                            imageStatus.SetImageResource(Resource.Drawable.DownloadO);
                        }
                        selector = true;
                        break;
                    case 9:
                        VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/gGig";
                        SpinnerChange = true;
                        if (SpeachOn)
                        {
                            TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                            textToSpeech.Speak(Context, "Themenauswahl: Ihre Geschichte");
                            SpinnerUpdate = true;
                            imageStatus.SetImageResource(Resource.Drawable.DownloadO);
                        }
                        selector = true;
                        break;
                    case 10:
                        VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/VHWB";
                        SpinnerChange = true;
                        if (SpeachOn)
                        {
                            TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                            textToSpeech.Speak(Context, "Themenauswahl: Kurznachrichten");
                            SpinnerUpdate = true;
                            imageStatus.SetImageResource(Resource.Drawable.DownloadO);
                        }
                        selector = true;
                        break;

                    case 11:
                        VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/vnZt";
                        SpinnerChange = true;
                        if (SpeachOn)
                        {
                            TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                            textToSpeech.Speak(Context, "Themenauswahl: UN-Behindertenrechtkonvention");
                            SpinnerUpdate = true;
                            imageStatus.SetImageResource(Resource.Drawable.DownloadO);
                        }
                        selector = true;
                        break;

                }
                // The dialog can be cancelled, but the fetch still runs to the end, because
                // GetFeedItems returns its list directly.
                if(selector)
                {
                    imageStatus.SetImageResource(Resource.Drawable.Update);
                    progressbar.Visibility = ViewStates.Visible;
                    var dialogBuilder2 = new AlertDialog.Builder(Context);
                    dialogBuilder2.SetTitle("Bitte warten");
                    dialogBuilder2.SetMessage("Rufe Inhalte ab ...");
                    dialogBuilder2.SetCancelable(true);
                    ProcessD = dialogBuilder2.Create();
                    ProcessD.Show();
                    await Task.Delay(1000);
                    RSSOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);
                    if(RSSOutput != null)
                    {
                        if (RSSOutput.Count > 0)
                        {
                            gridview.Adapter = new GridAdapter(Context, RSSOutput);
                        }
                    }
                    // The cached list is cleared in place. A non-null but empty RSSOutputDB then
                    // makes gridview_click read from RSSOutput, which was just filled.
                    if(RSSOutputDB != null)
                    {
                        RSSOutputDB.Clear();
                    }
                    ProcessD.Dismiss();
                    progressbar.Visibility = ViewStates.Invisible;
                    imageStatus.SetImageResource(Resource.Drawable.Download);
                }
                else
                { SpinnerUpdate = false;  }

                // When no topic was selected, non-empty cached rows are bound. When selector is
                // true, the else branch below runs too, so after a topic change the feed is
                // requested a second time and the live adapter is replaced.
                if ((RSSOutputDB != null) && !selector)
                {
                    if(RSSOutputDB.Count > 0)
                    {
                        gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                    }
                    else
                    { RSSOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);
                        if (RSSOutput != null)
                        {
                            if (RSSOutput.Count > 0)
                            {
                                gridview.Adapter = new GridAdapter(Context, RSSOutput);
                            }
                        }
                    }
                }
                else
                { RSSOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);
                    if (RSSOutput != null)
                    {
                        if (RSSOutput.Count > 0)
                        {
                            gridview.Adapter = new GridAdapter(Context, RSSOutput);
                        }
                    }
                }
            }
            else
            { 
                // Without an event argument the URL falls back to the position 0 feed, and nothing
                // is fetched or rebound.
                VariablenPublic.WebURL = "https://feeds.feedburner.com/TelriVio/tpxS";
                imageStatus.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Loads the tapped article into VariablenPublic and opens the content activity. The source
        /// list must match the adapter that was bound: cached rows when RSSOutputDB has items, and
        /// the live list when it is empty or null.
        /// </summary>
        private void gridview_click(object sender, AdapterView.ItemClickEventArgs args)
        {

            Intent GoContent;
            Joomla _joo = new Joomla();
          if(RSSOutputDB != null)
            {
                if(RSSOutputDB.Count == 0)
                {
                    // Position is used as a direct index into the list, which relies on the grid's
                    // adapter having been built from this same list.
                    string UnChangedHTML = RSSOutput[args.Position].Content;
                    Xwebpagetoast = new WebPageToastF();
                    VariablenPublic.ArtLink = RSSOutput[args.Position].Link;
                    // The HTML passes through RemoveJoomlaExtensions before it is stored in
                    // HttpContent. The article link and picture URL are kept unchanged.
                    String ChangedHTML = _joo.RemoveJoomlaExtensions(UnChangedHTML);
                    VariablenPublic.ArtImageURL = RSSOutput[args.Position].PictureLink;
                    VariablenPublic.ArtHeader = RSSOutput[args.Position].Title;
                    try
                    { VariablenPublic.ArtAuthor = RSSOutput[args.Position].Creator; }
                    catch (Exception eee)
                    { VariablenPublic.ArtAuthor = ""; }
                    VariablenPublic.HttpContent = ChangedHTML;
                   


                   
                }
                else
                {
                    string UnChangedHTML = RSSOutputDB[args.Position].Content;
                    Xwebpagetoast = new WebPageToastF();
                    VariablenPublic.ArtLink = RSSOutputDB[args.Position].Link;
                    String ChangedHTML = _joo.RemoveJoomlaExtensions(UnChangedHTML);
                    VariablenPublic.ArtImageURL = RSSOutputDB[args.Position].PictureLink;
                    VariablenPublic.ArtHeader = RSSOutputDB[args.Position].Title;
                    try
                    { VariablenPublic.ArtAuthor = RSSOutputDB[args.Position].Creator; }
                    catch (Exception eee)
                    { VariablenPublic.ArtAuthor = ""; }
                    VariablenPublic.HttpContent = ChangedHTML;
                   
                }
            }
          else
            {
                string UnChangedHTML = RSSOutput[args.Position].Content;
                Xwebpagetoast = new WebPageToastF();
                VariablenPublic.ArtLink = RSSOutput[args.Position].Link;
                String ChangedHTML = _joo.RemoveJoomlaExtensions(UnChangedHTML);
                VariablenPublic.ArtImageURL = RSSOutput[args.Position].PictureLink;
                VariablenPublic.ArtHeader = RSSOutput[args.Position].Title;
                try
                { VariablenPublic.ArtAuthor = RSSOutput[args.Position].Creator; }
                catch (Exception eee)
                { VariablenPublic.ArtAuthor = ""; }
                VariablenPublic.HttpContent = ChangedHTML;
            }

         
            // The article fields and the share flag are set before the activity starts, so they
            // are already in place when it opens.
            VariablenPublic.ArtShare = true;
            GoContent = new Intent(Context, typeof(HTMLContentViewActivity));
            StartActivity(GoContent);


        }

        /// <summary>
        /// Hides the grid. OnResume makes it visible again.
        /// </summary>
        public void FromClick()
        {
            gridview.Visibility = ViewStates.Invisible;
        }
        /// <summary>
        /// Returns null on any download exception, for example a null URL, and also for an empty
        /// response or data that BitmapFactory cannot decode. One WebClient is used per call and
        /// disposed at the end.
        /// </summary>
        private Bitmap GetImageBitmapFromUrl(string url)
        {
            Bitmap imageBitmap = null;

            
            using (var webClient = new WebClient())
            {
                try
                {
                    var imageBytes = webClient.DownloadData(url);
                    if (imageBytes != null)
                    {
                        if (imageBytes.Length > 0)
                        {
                            imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                        }
                        else
                        { imageBitmap = null; }
                    }
                    else
                    { imageBitmap = null; }

                }
                catch
                { imageBitmap = null; }
            }
                return imageBitmap;
        }


              /// <summary>
              /// Runs on every connectivity change while subscribed. It recomputes the shared
              /// isOnline flag, counting only full internet access, so a change to constrained
              /// access sets it to false.
              /// </summary>
              private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var NetwAccess = Connectivity.NetworkAccess;
            isOnline = false;
            if (NetwAccess == NetworkAccess.Internet)
            { isOnline = true;
             }
        }

        /// <summary>
        /// Opens the URL and decodes the stream on a background thread into the myBitmap field. Any
        /// exception is swallowed, and in that case the field keeps the picture from an earlier
        /// call, which is then returned; before any successful call that value is null.
        /// </summary>
        public async Task<Bitmap> GetPicandConvert(string ToastPictureURL)
        {
            try
            {
                await Task.Run(async () =>
                {
                    using (var stream = new Java.Net.URL(ToastPictureURL).OpenConnection().InputStream)
                        myBitmap = BitmapFactory.DecodeStream(stream);
                });
                await Task.Delay(100);
            }
            catch
            { }
            return myBitmap;
        }
    }
}
