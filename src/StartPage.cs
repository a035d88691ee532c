/*
 * Drives the app's start screen as an AndroidX fragment: an inbox WebView, a scrolling news ticker
 * filled from RSS feeds, a traffic-light alarm button and an SMS button. OnActivityCreated does
 * the full view setup only while the static UserCall flag is set, then loads the inbox page, reads
 * stored flags and checks the news. ReaderStatus loads a distance and two radii into fields that
 * CheckStatus turns into a green, yellow or red status. A change of status is stored, drawn on the
 * button and followed by a detach/attach of the fragment with UserCall set, so the rebuilt view
 * runs setup again. Tapping the light runs SendAlert, which checks SMS permissions, reads the last
 * location, texts the registered number and posts position messages and a notification with
 * retries. State is shared through static members of VariablenPublic and MainActivity.
 */
namespace AlvaVel
{
	using Xamarin.Essentials;
	using System.Net.Http;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.OS;
	using Android.Runtime;
	using Android.Text.Method;
	using Android.Views;
	using Android.Widget;
	using AlvaVel.Helpers;
	using AlvaVel.Common;
	using Android.Content.Res;
	using Android.Util;
	using AndroidX.AppCompat.App;
	using System.Threading.Tasks;
	using Android.Graphics;
	using System.Net;
	using Android.Gms.Ads;
	using Android.Gms.Location;
	using AndroidX.Core.Content;
	using Android.Webkit;
	using Android.Telephony;
	using Android.Provider;
	using System.Threading;
	using Android.Locations;
		
	
	public class StartPage : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Traffic-light button. Its image reflects Status, and a tap runs SendAlert.
        /// </summary>
        Android.Widget.ImageButton imageButton;

        StartPage Xstartpage = null;
        public const string TAG = "StartPage";
		TextView Text2; 
        ImageView btnSMS;
		ImageView imageRTM;
		TextView textmarquee;
		/// <summary>
		/// Last feed result. A fetch that throws leaves it as it was, so it can still be null on a
		/// first run or hold older items later.
		/// </summary>
		List<FeedItem> RSSOutput;
		/// <summary>
		/// Meter, R1 and R2 are the distance and the two radii loaded by ReaderStatus. CheckStatus
		/// compares Meter against R1 and R2, and a zero in any of the three skips that comparison.
		/// </summary>
		double Meter = 0;
		double R1 = 0;
		double R2 = 0;
		/// <summary>
		/// Status holds the light computed on the latest check, and _Status the one last applied to
		/// the view. A difference between the two is what triggers a store and a redraw.
		/// </summary>
		string Status;
		string _Status;
		bool _OnPause = false;
		bool DualSIM = false;
		bool AllowFinelocation;
		bool isOnline; 

		/// <summary>
		/// Saved and restored under the key "current_choice" across instance-state round trips.
		/// </summary>
		double _currentCheckPosition;
		FusedLocationProviderClient fusedLocationProviderClient;
		/// <summary>
		/// Static, so the flag outlives the fragment's view being torn down and rebuilt. It is
		/// shared by every StartPage instance.
		/// </summary>
		public static bool v_UserCall = false;
		public static Boolean UserCall
		{
			get { return v_UserCall; }
			set { v_UserCall = value; }
		}
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Stored under the same key that OnActivityCreated reads back, where 0 is the default
            // when the key is missing.
            outState.PutDouble("current_choice", _currentCheckPosition);
        }

        /// <summary>
        /// The connectivity handler is taken off in OnPause, OnDetach and OnDestroy alike, so
        /// whichever runs first stops updates to a view that may be gone. It is only added again in
        /// OnActivityCreated, past the UserCall gate.
        /// </summary>
        public override void OnDetach()
        {
            base.OnDetach();
			try
			{
				Xamarin.Essentials.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
			}
			catch
			{
				// ignore error
			}
		}

		/// <summary>
		/// After OnDestroy has set StartPageDestroy, resuming reattaches the fragment and marks it
		/// focused. The flag is cleared only when the commit does not throw. Without the flag,
		/// resuming just refreshes the news ticker.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();
			if (VariablenPublic.StartPageDestroy)
			{
				try
				{
					VariablenPublic.StartPageFocus = true;
					this.FragmentManager.BeginTransaction().Attach(this).Commit();
					VariablenPublic.StartPageDestroy = false;
				}
				catch
				{
					//ignore
				}
			}
			else
			{
				CheckExpressNews();
			}
		}
		public override void OnDestroy()
		{
			base.OnDestroy();
			// OnResume reads this flag to choose between reattaching and a plain news refresh.
			VariablenPublic.StartPageDestroy = true;
			try
			{
				Xamarin.Essentials.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
			}
			catch
			{
				// ignore error
			}
		}
		public override void OnHiddenChanged(bool hidden)
		{
			base.OnHiddenChanged(hidden);
		}
		public override void OnPause()
		{
			base.OnPause();
			try
			{
				Xamarin.Essentials.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
			}
			catch
			{
				// ignore error
			}



		}
		/// <summary>
		/// Arguments gets an empty Bundle, so code reading Arguments finds an object rather than
		/// null.
		/// </summary>
		public static StartPage NewInstance()
        {
            var fragment = new StartPage { Arguments = new Bundle() };
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
			base.OnCreateView(inflater, container, savedInstanceState);		
            // Inflated with a null root, so no parent supplies layout parameters.
            // OnActivityCreated sizes the WebView itself later.
            var view = inflater.Inflate(Resource.Layout.fragment_startpage, null);

			return view;

        }
        /// <summary>
        /// Opens StartSideContent from the hosting activity. The sender argument is not used.
        /// </summary>
        private void StartNewActivity(object sender)
        {
            var intent = new Android.Content.Intent(this.Activity, typeof(Common.StartSideContent));
         
            StartActivity(intent);
        }


        /// <summary>
        /// Wires up the page in stages: restore state, find views, return early unless UserCall is
        /// set, size the WebView for the orientation, handle the offline state, ads and buttons,
        /// load the inbox page, subscribe handlers, read stored flags, then check news. It is async
        /// void, so the fragment lifecycle does not wait for the awaited steps.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
			base.OnActivityCreated(savedInstanceState);
			if (savedInstanceState != null)
			{
				try
				{
					_currentCheckPosition = savedInstanceState.GetDouble("current_choice", 0);
				}
				catch
				{
					// ignore error
				}
			}

			imageButton = View.FindViewById<Android.Widget.ImageButton>(Resource.Id.imageButton);
			WebView browser = View.FindViewById<WebView>(Resource.Id.webView);

		    Text2 = View.FindViewById<TextView>(Resource.Id.textView2);
            btnSMS = View.FindViewById<ImageView>(Resource.Id.btnSMS);
            textmarquee = View.FindViewById<TextView>(Resource.Id.textmarquee);
			// A TextView marquee only scrolls while it is selected.
			textmarquee.Selected = true;
			// check if UserCall is a indikator
			if (!UserCall)
			{
				// Without UserCall the method stops here. Views are looked up, but no handler,
				// page load or news check is set up for this view.
				return;
			}
			// Reset at once, so only one setup runs per request. CheckStatus sets it again before
			// it reattaches the fragment.
			UserCall = false;
			DisplayMetrics dispMetrics = Resources.DisplayMetrics;
			int _widthPixel = dispMetrics.WidthPixels;
			int _heightPixel = dispMetrics.HeightPixels;

			// Width larger than height counts as landscape. For 1920x1080 the WebView becomes
			// 1080/2-250 = 290 by 1920-250 = 1670 pixels at half scale. For portrait 1080x1920 it
			// becomes 1920/2-150 = 810 by 1080-250 = 830.
			if (_widthPixel > _heightPixel)
			{
				//The device screen type is LandScape
				imageRTM = View.FindViewById<Android.Widget.ImageView>(Resource.Id.imageViewRTM);
				// Halves whatever layout size the image view currently has, using integer
				// division. imageRTM is looked up only in this branch, so it stays null in
				// portrait.
				imageRTM.LayoutParameters.Height = imageRTM.LayoutParameters.Height / 2;
				imageRTM.LayoutParameters.Width = imageRTM.LayoutParameters.Width / 2;

				browser.ScaleX = (browser.ScaleX / 2);
				browser.ScaleY = (browser.ScaleY / 2);
				browser.LayoutParameters.Height = _heightPixel /2 - 250;
				browser.LayoutParameters.Width = _widthPixel - 250;
			}
			else
			{
				browser.LayoutParameters.Height = _heightPixel / 2 - 150;
				browser.LayoutParameters.Width = _widthPixel - 250;
			}

            // CHECK ONLINE OR OFFLINE
            // Check if we're online
            bool isOnline = false;
			// Only full Internet access counts as online; limited or local-only access is treated
			// as offline.
			NetworkAccess _netAccess = Connectivity.NetworkAccess;
		
			if (_netAccess == NetworkAccess.Internet)
			{
				isOnline = true;
			}
            if(!isOnline)
            {
                try
                {
                    // The poll runs as a lambda posted to the main looper. It changes the marquee
                    // on the UI thread and runs after this method yields, instead of blocking it.
                    // It writes the captured local isOnline, which is the same variable this
                    // method checks later.
                    Handler mainHandler = new Handler(Looper.MainLooper);

                    //Change UI on Main Thread
                    mainHandler.Post(async () =>
                   {
                       var resources = Resources;
                       textmarquee.Text = "Funktionalität eingeschränkt: Sie sind gerade nicht mit dem Internet verbunden.";

					   textmarquee.Visibility = ViewStates.Visible;
					   Boolean DoLoop = true;
					   int DoCount = 0;
					   // Polls connectivity every 2 seconds. DoCount reaches 6 after the sixth
					   // pass, so the loop lasts about 12 seconds at most. When a connection is
					   // found, the loop still waits one more delay before it exits.
					   do
					   {
							_netAccess = Connectivity.NetworkAccess;
						
						 
							if (_netAccess == NetworkAccess.Internet)
						   {
							   isOnline = true;
						   }

						   if (!isOnline)
						   {
							   textmarquee.Visibility = ViewStates.Visible;
						   }
						   else
						   {
							   DoLoop = false;
						   }
						   DoCount = DoCount + 1;
						   if (DoCount > 5)
						   {
							   DoLoop = false;
						   }
						   await Task.Delay(2000);
					   } while (DoLoop == true);
					   // If the device is still offline after the poll, the offline notice stays
					   // visible on the marquee.
					   if(isOnline)
						{
							textmarquee.Visibility = ViewStates.Gone;
						}
					   
				   });
                }
                catch(Exception EX)
                {
                    Android.Util.Log.Info("StartPageStartPage - OnlineHandler: ", EX.ToString());
                }
            }
            else
            {
                browser.Visibility = ViewStates.Visible;    
            }

			// Ads load only when AdMob is enabled and isOnline is true at this point.
			if( (MainActivity.AdMobOn == true) & (isOnline == true))
            {
                AdView ad = View.FindViewById<AdView>(Resource.Id.adView);

                ad.Visibility = ViewStates.Visible;    
                var requestb = new AdRequest.Builder().Build();
                ad.LoadAd(requestb);
            }

            
            // The SMS button follows HardwareSMSR. Invisible still reserves the button's space in
            // the layout.
            if (MainActivity.HardwareSMSR == true)
            {
                btnSMS.Visibility = ViewStates.Visible;
            }
            else
            {
                btnSMS.Visibility = ViewStates.Invisible;
            }

            // Initialisiere Vireables
        utilitys _Utility = new utilitys();


            try
            {
				browser.SetWebViewClient(new WebViewClient()); // hier wird der WebViewClient gesetzt, der die ausgewählte Seite öffnet
                // The page language follows MainActivity.IMUI: any value containing "de" or "DE"
                // picks the German page, and anything else picks the English one.
                if (MainActivity.IMUI.Contains("de") || MainActivity.IMUI.Contains("DE"))
                {
					browser.LoadUrl("https://www.emergency-app.example/AppManifest/AppInboxSARP.html");
                }
                else
                {
                    browser.LoadUrl("https://www.emergency-app.example/AppManifest/AppInboxSARP-EN.html");
                }
				// The debug message is awaited inside the try, so an exception from it hides the
				// browser in the catch below.
				AzureServices _Azure = new AzureServices();
				await _Azure.CreateServiceBusMSG("Startseite initialisiert", "debug");

                if (isOnline)
                {
                    browser.Visibility = ViewStates.Visible;
                }
            }
		    catch
		    {
            browser.Visibility = ViewStates.Invisible;
            }

            // Without HardwareSMSS, the premium page replaces the page loaded above. Both the SMS
            // button and the alarm button are hidden, so SendAlert cannot be started from this
            // view.
            if (MainActivity.HardwareSMSS == false)
            {
                browser.LoadUrl("https://www.emergency-app.example/AppManifest/AppInboxPremium.html");

                btnSMS.Visibility = ViewStates.Invisible;
				imageButton.Visibility = ViewStates.Invisible;

            }


			// The handlers attach to the views found for this view. A detach/attach rebuild
			// creates new views, and those get their own subscriptions on the next gated run.
			imageButton.Click += SendAlert;
            btnSMS.Click += btnSMS_Click;
			// This is the only place the connectivity handler is added.
			Xamarin.Essentials.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

			// A stored value containing "1" turns AlertActive on, and a missing value turns it
			// off. A stored value without "1" leaves AlertActive as it was.
			string _AlertActive = await _Utility.Vretrieveset("AlertActive");

            if (_AlertActive != null)
            {
                if(_AlertActive.Contains("1") == true)
                {
                    VariablenPublic.AlertActive = true;
                }
            }
            else
            {
                VariablenPublic.AlertActive = false;
            }

                bool showText = false;
                // A stored FLWarnung containing "1" shows the red restricted-use notice. Any other
                // value leaves Text2 untouched.
                string rFLWarnung = await _Utility.Vretrieveset("FLWarnung");

                if (rFLWarnung != null)
                {
                    if (rFLWarnung.Contains("1") == true)
                    {
                        showText = true;
                    }
                }

                if (showText)
                {
                    Text2.Text = "NUTZUNG DER APP NUR EINGESCHRÄNKT MÖGLICH";
                    Text2.SetTextColor(Android.Graphics.Color.Red);
                    Text2.Visibility = ViewStates.Visible;
                }


            // News is checked only when isOnline is true here. The posted poll may already have
            // set it by this point, because the method has awaited in between.
            if (isOnline)
            {
                CheckExpressNews();
            }
        }
		///End Code Onactivitycreated()


		private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e )
		{
			// Runs on every connectivity change and updates the isOnline field. Offline replaces
			// the marquee text with the offline notice. Online hides the marquee, which also hides
			// any news ticker shown there.
			NetworkAccess _netAccess = Connectivity.NetworkAccess;

			isOnline = false;
			if (_netAccess == NetworkAccess.Internet)
			{
				isOnline = true;
			}
			if (!isOnline)
			{
				var resources = Resources;
				textmarquee.Text = "Funktionalität eingeschränkt: Sie sind gerade nicht mit dem Internet verbunden.";
				textmarquee.Visibility = ViewStates.Visible;
			}
			else
			{
				textmarquee.Visibility = ViewStates.Gone;
			}
		}


		/// <summary>
		/// Chooses a feed, fetches it and turns the result into a scrolling ticker. A stored
		/// ExpressNews flag containing "1" forces the express feed for one check. Otherwise the
		/// regular feed is read first, and if it has any items the express feed is fetched in its
		/// place. It is async void, so callers such as OnResume do not wait for it.
		/// </summary>
		public async void CheckExpressNews()
        {
			
			string _RSSQuellServer = "https://www.emergency-app.example/index.php/allgemeines/29-eilnachricht?format=feed&type=rss";
            utilitys _Utility = new utilitys();

			// Change by Button
			Boolean ExpressNews = false;
			string rExpressNews = await _Utility.Vretrieveset("ExpressNews");
			if (rExpressNews != null)
			{
				if (rExpressNews.Contains("1") == true)
				{
					ExpressNews = true;
				}
			}

			if (ExpressNews)
			{
				_RSSQuellServer = "https://www.emergency-app.example/index.php/allgemeines/29-eilnachricht?format=feed&type=rss"; // default
			}
			else
			{
				_RSSQuellServer = "https://feeds.emergency-app.example/news/rlNf"; // Default
			}


			try
            {

				RSSOutput = FeedService.GetFeedItems(_RSSQuellServer); // hier wird der RSS Feed vom Aggregator betscchtet
				if(ExpressNews == false )
				{
					// For example, a regular feed with three items causes a second fetch, and
					// RSSOutput then holds the express feed's items, which may be none.
					if (RSSOutput.Count > 0)
					{
						RSSOutput = FeedService.GetFeedItems("https://www.emergency-app.example/index.php/allgemeines/29-eilnachricht?format=feed&type=rss");
					}	
				}

				
                
            }
            catch
            {
            }

			if (ExpressNews)
			{
				// The flag is reset even when the fetch failed, so a forced express check is
				// attempted only once.
				await _Utility.Vsaveset("ExpressNews", "0");
				ExpressNews = false;
			}

			var firstTitle = "";

			// Null means no fetch has succeeded yet. The marquee and the SMS button then keep
			// their current state.
			if (RSSOutput != null)
			{
				if (RSSOutput.Count > 0)
				{
					firstTitle = RSSOutput[0].Title;
					string tickerText = "EILMELDUNG : ";
					int ind = 0;

					// Each outer pass appends every title once, then starts again from the first
					// title until the text reaches 100 characters. With titles "A" and "B", one
					// pass adds 14 characters. The 13-character prefix therefore needs seven
					// passes and ends at 111. Each append adds at least seven characters, so even
					// empty titles end the loop.
					do
					{
						tickerText = tickerText + " " + RSSOutput[ind].Title + " .... ";
						if (RSSOutput.Count > 1)
						{
							do
							{
								ind = ind + 1;
								tickerText = tickerText + " " + RSSOutput[ind].Title + " .... ";
							} while ((RSSOutput.Count - 1) != ind);
						}

						ind = 0;
					} while (tickerText.Length < 100);


					textmarquee.Text = tickerText;

					textmarquee.Visibility = ViewStates.Visible;
					// While a ticker shows, the SMS button is gone. An empty feed makes the button
					// Visible again, whatever HardwareSMSR says.
					btnSMS.Visibility = ViewStates.Gone;

					// Speech announces only the first title, not the whole ticker.
					if (MainActivity.SpeachOn)
					{
						var _TTS = new TextToSpeechImplementation();
						_TTS.Speak(Application.Context, "Es liegt eine Eilmeldung vor. Diese lautet wie folgt: " + firstTitle);
					}

					// The handler is taken off first, so repeated checks keep one on the ticker.
					textmarquee.Click -= Textmarquee_Click;
					textmarquee.Click += Textmarquee_Click;
				}
				else
				{
					textmarquee.Visibility = ViewStates.Gone;
					btnSMS.Visibility = ViewStates.Visible;
				}
			}    
        }


		/// <summary>
		/// Starts the activity from the application context rather than the activity, which Android
		/// only allows with NewTask. ClearTop closes any activities above an existing
		/// WebPageToastExpress in that task.
		/// </summary>
		private void Textmarquee_Click(object sender, EventArgs e)
		{
			Intent intent = new Intent(Application.Context, typeof(WebPageToastExpress));
			intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
			Application.Context.StartActivity(intent);
		}

        /// <summary>
        /// Loads the distance and the two radii from storage into Meter, R1 and R2 for CheckStatus.
        /// A missing setting leaves its field unchanged, and an unparsable one gets a fallback. Its
        /// object parameter fits a timer callback. It is async void, so a caller cannot wait for
        /// the values to arrive.
        /// </summary>
        public async void ReaderStatus(Object state)
        {
            utilitys Reader = new utilitys();
            CharConverters Converter = new CharConverters();

            string mResult = await Reader.Vretrieveset("Entfernung");
            string eR1 = await Reader.Vretrieveset("GeoFenceR1");
            string eR2 = await Reader.Vretrieveset("GeoFenceR2");

            if (mResult != null)
            {
                try
                {
                    Meter = Converter.ConvertToDouble(mResult);
                }
                catch
                {
                    Meter = 1;   // Hiermit ist sichergestellt dass auch wenn die Configuration noch nicht ausgelesen ist, auch kein Alarm ungewollt ausgelöst wird (Meter > 0 !!!)
                    // The stored distance is reset to "0", while Meter itself is set to 1 for this
                    // run.
                    await Reader.Vsaveset("Entfernung", "0"); 
                }
            }

            if (eR1 != null)
            {
                try
                {
                    R1 = Converter.ConvertToDouble(eR1);
                }
                catch
                {
                    R1 = 100;
                    await Reader.Vsaveset("GeoFenceR1", "100");  // Rücklesen wenn falscher Setzdaten
                }
            }

            if (eR2 != null)
            {
                try
                {
                    R2 = Converter.ConvertToDouble(eR2);
                }
                catch
                {
                    R2 = 500;
                    await Reader.Vsaveset("GeoFenceR2", "500");
                }
            }
        }

        private void DEl_Cancel(object sender, DialogClickEventArgs e)
        {
        }


        /// <summary>
        /// Maps the distance onto a traffic light: below R1 is green, between R1 and R2 is yellow,
        /// above R2 is red. With R1 = 100 and R2 = 500, Meter 50 gives "G", 300 gives "Y" and 600
        /// gives "R". Meter exactly 100 or 500 matches no branch, and Status keeps its previous
        /// value.
        /// </summary>
        public async void CheckStatus(Object state)
        {
            try
            {
                // Zero is each field's default before ReaderStatus loads a value, so any zero
                // skips the status calculation.
                if ((R1 != 0) && (R2 != 0) && (Meter != 0))
                {
                    if ((Meter > R1) && (Meter < R2))
                    {
                        Status = "Y";
                    }

                    if (Meter > R2)
                    {
                        Status = "R";
                    }

                    if (Meter < R1)
                    {
                        Status = "G";
                    }

                    // Only a focused, unpaused page whose status changed is stored as GeoFStatus
                    // and redrawn.
                    if ((VariablenPublic.StartPageFocus == true) && (_Status != Status) && (_OnPause == false))
                    {
                        var _u = new utilitys();
                        await _u.Vsaveset("GeoFStatus", Status);

                        if (Status.Contains("Y"))
                        {
                            // Views may only be changed on the UI thread, so each image swap is
                            // posted with RunOnUiThread.
                            Activity.RunOnUiThread(() =>
                            {
                                imageButton.SetImageResource(Resource.Drawable.traffic_light_yellow200px);
                            });
                        }
                        if (Status.Contains("R"))
                        {
							Activity.RunOnUiThread(() =>
							{
								imageButton.SetImageResource(Resource.Drawable.traffic_light_red200px);
                            });
						}
                        if (Status.Contains("G"))
                        {
							Activity.RunOnUiThread(() =>
							{
								imageButton.SetImageResource(Resource.Drawable.traffic_light_green200px);
							});
						}
                        // Detaching and reattaching the fragment redraws it with the new
                        // traffic-light image; UserCall lets a recreated view set itself up again.
                        // _Status is updated afterwards, so a failed commit lets the next tick try
                        // again.
                        UserCall = true;
                        this.FragmentManager.BeginTransaction().Detach(this).Attach(this).Commit();
                        _Status = Status;
                    }
                }
            }
            catch
            {
                // ignore
            }

            // When the page has lost focus, both timers get a due time and a period of 10080000
            // ms. The try absorbs any failure here.
            if (VariablenPublic.StartPageFocus == false)
            {
                try
                {
                    VariablenPublic.Timer.Change(10080000, 10080000);
                    VariablenPublic.Rtimer.Change(10080000, 10080000);
                }
                catch
                {
                    //ignore
                }
            }

            try
            {
                // Repeats the same update without the pause check. It runs only while _Status
                // still differs from Status. After the block above, that happens when _OnPause
                // held the update back or when the block threw before updating _Status.
                if ((_Status != Status) && (VariablenPublic.StartPageFocus == true))
                    {
                        var _u = new utilitys();
                        await _u.Vsaveset("GeoFStatus", Status);

                        if (Status.Contains("Y"))
                        {
                            Activity.RunOnUiThread(() =>
                            {
                                imageButton.SetImageResource(Resource.Drawable.traffic_light_yellow200px);
                            });
                        }
                        if (Status.Contains("R"))
                        {
                            Activity.RunOnUiThread(() =>
                            {
                                imageButton.SetImageResource(Resource.Drawable.traffic_light_red200px);
                            });
                        }
                        if (Status.Contains("G"))
                        {
                            Activity.RunOnUiThread(() =>
                            {
                                imageButton.SetImageResource(Resource.Drawable.traffic_light_green200px);
                            });
                        }
                        UserCall = true;
                        this.FragmentManager.BeginTransaction().Detach(this).Attach(this).Commit();
                        _Status = Status;
                    }
                
            }
            catch
            {
                // ignore
            }
        }


        /// <summary>
        /// Marks the SMS screen as started by the user, then opens SendSMS. SingleTop avoids a
        /// second copy when that activity is already on top.
        /// </summary>
        private void btnSMS_Click(object sender, EventArgs e)
        {
            MainActivity.SenderSMSUser = true;
            var intent = new Android.Content.Intent(Android.App.Application.Context, typeof(SendSMS));
            intent.AddFlags(ActivityFlags.FromBackground | ActivityFlags.NewTask | ActivityFlags.SingleTop);
            StartActivity(intent);
        }
        /// <summary>
        /// Alarm flow behind the traffic-light button. It checks SMS permissions, hides the button,
        /// reads the last location and the stored ids, and texts the registered number. It then
        /// posts the position and a notification to the cloud services with retries, and shows the
        /// button again after five seconds. It is async void, so the click returns at the first
        /// await while the rest continues.
        /// </summary>
        public async void SendAlert(object sender, EventArgs e)
        {
            bool msgReceiver = false;
            bool msgSender = false;
            // The receive permission is checked only on devices with HardwareSMSR. On other
            // devices msgReceiver stays false.
            if (MainActivity.HardwareSMSR == true)
            {
                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.ReceiveSms) != Android.Content.PM.Permission.Granted)
                {                    
						msgReceiver = true;
                }
			}


            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.SendSms) != Android.Content.PM.Permission.Granted)
            {
				msgSender = true;                
            }

			// The blocking dialog comes whenever SendSms is missing, since no alarm SMS can go out.
            if (msgSender == true)
            {
                var _TTS = new TextToSpeechImplementation();
                string msgTitle = "";
                string msgText = "";
                string TTS = "";
                if ((MainActivity.IMUI.Contains("DE") || MainActivity.IMUI.Contains("de")))
                {
                    msgTitle = "FEHLER FUNKTION NICHT VERFÜGBAR";
                    msgText = "\n"+
						"Diese Anwendung benötigt für die Ausführung von Notfall- SMS und den Optionen Search & Rescue einige Berechtigungen die nicht vorhanden sind. \n " +
					"\n" + 
						"Diese Berechtigungen sind erforderlich, damit die App den Alarm senden kann und in der weiteren Alarmkette die Seach & Rescue Funktion arbeitet, damit der Empfänger der Notfall SMS entsprechend handeln kann. \n " +
					"\n " +
						"Wenn Sie mit OK bestätigen, wird nach dem Beenden und Neustart der App, der Einrichtungsassistent gestartet.";



					TTS = "\n" +
					"Diese Anwendung benötigt für die Ausführung von Notfall- SMS und den Optionen Search & Rescue einige Berechtigungen die nicht vorhanden sind. \n " +
					"\n" +
					"Diese Berechtigungen sind erforderlich, damit die App den Alarm senden kann und in der weiteren Alarmkette die Seach & Rescue Funktion arbeitet, damit der Empfänger der Notfall SMS entsprechend handeln kann. \n " +
				"\n " +
					"Wenn Sie mit OK bestätigen, wird nach dem Beenden und Neustart der App, der Einrichtungsassistent gestartet.";
                }
                else
                {
                    msgTitle = "ERROR: FUNCTION NOT ACCESSIBLE";
                    msgText = "\n" +
						"This application requires some permissions that are not available for running emergency SMS and the Search & Rescue options. \n " +
					"\n" +
						"These permissions are required for the app to send the alert and in the further alert chain the Seach & Rescue feature works so that the recipient can act on the emergency SMS accordingly. \n " +
					"\n" +
						"If you confirm with OK, the setup wizard will be launched after the app is closed and restarted.";


					TTS = "This application requires some permissions that are not available for running emergency SMS and the Search & Rescue options. " +
					"These permissions are required for the app to send the alert and in the further alert chain the Seach & Rescue feature works so that the recipient can act on the emergency SMS accordingly. " +
					"If you confirm with OK, the setup wizard will be launched after the app is closed and restarted.";
				}


				AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                alert.SetPositiveButton("(OK) Einrichtung aktivieren", SUW_True); // SUW Berechtigungsassitent
                alert.SetNegativeButton("Abbruch", SUW_False);
                alert.SetMessage(msgText);
                alert.SetTitle(msgTitle);
                alert.Show();
                if (MainActivity.SpeachOn)
                {
                    _TTS.Speak(Activity, TTS);
                }
                // A missing send permission stops here. With only the receive permission missing,
                // the dialog below is shown and the alarm is still sent.
                return;
            }
            // With partial permissions the dialog is only informational, and execution falls
            // through to the alarm below.
            if ((msgReceiver == true) && (msgSender == false))
            {
                var _TTS = new TextToSpeechImplementation();
                string msgTitle = "";
                string msgText = "";
                string TTS = "";
                if ((MainActivity.IMUI.Contains("DE") || MainActivity.IMUI.Contains("de")))
                {
                    msgTitle = "Impairment";
                    msgText = "\nDie notwendigen Berechtigungen sind nur teilweise verfügbar. \n " +
                           "\n" +
                               "Alarm kann gesendet werden, aber die Alarmmeldung kann nicht weiter verarbeitet werden. " +
                               "Hierfür benötigt die App weitere Berechtigungen, damit die App den Alarm senden kann " +
                               "und in der weiteren Alarmkette die Seach & Rescue Funktion arbeitet, " +
                               "der Empfänger der Notfall SMS entsprechend handeln kann. \n " +
                           "\n" +
                               " Wenn Sie mit OK bestätigen, wird nach dem Beenden " +
                               "und Neustart der App, der Einrichtungsassistent gestartet.";


                    TTS = "Die notwendigen Berechtigungen sind nur teilweise verfügbar. " +
                                   "Alarm kann gesendet werden, aber die Alarmmeldung kann nicht weiter verarbeitet werden. " +
                                   "Hierfür benötigt die App weitere Berechtigungen, damit die App den Alarm senden kann " +
                                   "und in der weiteren Alarmkette die Seach & Rescue Funktion arbeitet, " +
                                   "der Empfänger der Notfall SMS entsprechend handeln kann. " +
                                   "Wenn Sie mit OK bestätigen, wird nach dem Beenden " +
                                               "und Neustart der App, der Einrichtungsassistent gestartet.";
                }
                else
                {
                    msgTitle = "Setup Wizard";
                    msgText = "\n" +
                               "The necessary permissions are only partially available. \n " +
                               "\n" +
                                   "Alarm can be sent, but the alarm message can not be processed further. " +
                                   "For this, the app needs more permissions, so that the app can send the alarm " +
                                   "and in the further alarm chain, the Seach & Rescue function works, " +
                                   "the recipient of emergency SMS can act accordingly. \n " +
                               "\n" +
                                   "If you confirm with OK, the setup wizard will be launched " +
                                   "after the app is closed and restarted.";

                    TTS = "The necessary permissions are only partially available. " +
                                   "Alarm can be sent, but the alarm message can not be processed further. " +
                                   "For this, the app needs more permissions, so that the app can send the alarm " +
                                   "and in the further alarm chain, the Seach & Rescue function works, " +
                                   "the recipient of emergency SMS can act accordingly. " +
                                   "If you confirm with OK, the setup wizard will be launched " +
                                               "after the app is closed and restarted.";
                }                      


                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                alert.SetPositiveButton("(OK) Einrichtung aktivieren", SUW_True); // SUW Berechtigungsassitent
                alert.SetNegativeButton("Abbruch", SUW_False);
                alert.SetMessage(msgText);
                alert.SetTitle(msgTitle);
                alert.Show();
                if (MainActivity.SpeachOn)
                {
                    _TTS.Speak(Activity, TTS);
                }

            }


            // The button stays hidden for the whole run, which blocks a second tap until it is
            // shown again at the end.
            imageButton.Visibility = ViewStates.Invisible;
            Toast.MakeText(Context, "Bitte warten. Konfiguration wird gelesen", ToastLength.Short).Show();

			double myAltitude = 0;
			double myLalitude = 0;
			double myLongitude = 0;
			bool ALState = VariablenPublic.AlertActive;
			// Location is read only with AllowFineLocation. A null last location or any failure
			// leaves all three coordinates at 0, and the SMS and messages then carry those zeros.
			if (VariablenPublic.AllowFineLocation)
			{
				try
				{
					fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(Context);
					Android.Locations.Location lastLocation = await fusedLocationProviderClient.GetLastLocationAsync();
					if (lastLocation != null)
					{
						myAltitude = lastLocation.Altitude;
						myLalitude = lastLocation.Latitude;
						myLongitude = lastLocation.Longitude;
					}
				}
				catch
				{
					//ignore
				}
			}
			else
			{
				// Without fine location, AlertActive is forced on for this alarm. ALState restores
				// the earlier value at the end.
				VariablenPublic.AlertActive = true;
			}

            var _Azure = new AzureServices();
            var _utilitys = new utilitys();
         
            await _utilitys.ReadAlertParameters(); // reads changes in the Azure
            var _GeoSearchMe = VariablenPublic.GeoSearchMe;

			// READ GeoMSGID
			string _GeoMSGID = "";
			// _Entfernung, _DeviceID and _GeoSearchMe fall back to "0" when their settings are
			// missing. _GeoMSGID falls back to an empty string.
			string _Entfernung = "0";

			var rGeoMSGID = await _utilitys.Vretrieveset("GeoMSGID");
			if (rGeoMSGID != null)
			{
				_GeoMSGID = rGeoMSGID;
			}
			var rEntfernung = await _utilitys.Vretrieveset("Entfernung");
			if (rEntfernung != null)
			{
				_Entfernung = rEntfernung;
			}

			string _DeviceID = "";
			var rDeviceID = await _utilitys.Vretrieveset("DeviceID");
			if (rDeviceID != null)
			{
				_DeviceID = rDeviceID;
			}
			else
			{
				_DeviceID = "0";
			}

			// The stored GeoSearchMe setting replaces the value taken from VariablenPublic, and
			// "0" is used when the setting is missing.
			var rGeoSearchMe = await _utilitys.Vretrieveset("GeoSearchMe");
			if (rGeoSearchMe != null)
			{
				_GeoSearchMe = rGeoSearchMe;
			}
			else
			{
				_GeoSearchMe = "0";
			}
			// This check sees AlertActive after the fine-location override above.
			if (VariablenPublic.AlertActive == false)
			{
				imageButton.Visibility = ViewStates.Visible;
				try
				{
					Toast.MakeText(Context, "KEINE ALARMIERUNG!! Sie haben die SMS - Alarmierung deaktiviert !!!", ToastLength.Long).Show();
				}
				catch
				{
					//ignore
				}
			}
			else
			{
				// Builds the SMS body. It starts with the configured alert text and a CRLF,
				// optionally adds a labelled position block and a compact latitude:longitude line,
				// and optionally the hardware id. For latitude 48.1 and longitude 11.5, the
				// compact line reads 48.1:11.5 between blank lines, with the decimal separator
				// following the current culture.
				string _SMSText;
				_SMSText = VariablenPublic.AlertSMSText;
				_SMSText = _SMSText + "\r\n";
				if (VariablenPublic.AlertSendPos == true)      //SendPosSelected == true
				{
					_SMSText = _SMSText + "Lalitude : " + myLalitude.ToString() + "\r\nLongitude : " + myLongitude.ToString() + "\r\nAltitude : " + myAltitude.ToString() + "\r\n";
					_SMSText = _SMSText + "\r\n\r\n" + myLalitude.ToString() + ":" + myLongitude.ToString() + "\r\n\r\n";
				}

				if (VariablenPublic.AlertSendID == true) //SendIDSelected
				{
					_SMSText = _SMSText + "Geräte-ID : " + VariablenPublic.DeviceHardwareID + "\r\n\r\n";
				}

				// Endkunden Alarm versenden
				await SendRegisteredSMS(_SMSText);
			}
			// Send Alarm


			if (VariablenPublic.AlertActive == true)
            {
				// Each of the three sends below is retried. A false result waits 10 seconds and
				// tries again, up to 10 attempts, and success sets _i to 10 to leave the loop. In
				// the worst case a loop takes about 100 seconds, and its flag keeps the last
				// attempt's result.
				int _i = 0;
				Boolean _tFlag = false;				
				Boolean _aFlag = false;
				Boolean _pFlag = false;
				do
				{
					// The message is colon-separated: tag, device id, latitude, longitude and the
					// GeoSearchMe value. This one goes to the "emergency" target, and the next one
					// to "geo1".
					_aFlag = await _Azure.CreateServiceBusMSG("APOSITION:" + _DeviceID + ":" + myLalitude.ToString() + ":" + myLongitude.ToString() + ":" + _GeoSearchMe, "emergency");
					if ((_aFlag == false) & (_i < 10))
					{
						await Task.Delay(10000);
						_i++;
					}
					else
					{
						_i = 10; // break the loop
					}
				} while (_i < 10);
				_i = 0;
                // A one-second pause separates the first message from the second.
                await Task.Delay(1000);
				do
				{
					_pFlag = await _Azure.CreateServiceBusMSG("POSITION:" + _DeviceID + ":" + myLalitude.ToString() + ":" + myLongitude.ToString() + ":" + _GeoSearchMe, "geo1");
					if ((_pFlag == false) & (_i < 10))
					{
						await Task.Delay(10000);
						_i++;
					}
					else
					{
						_i = 10; // break the loop
					}
				} while (_i < 10);
				_i = 0;
				do
				{
					// The notification carries the message id, the alert text, the stored distance
					// and the hardware id, separated by colons.
					_tFlag = await _Azure.SendRawNotificationAsync("NOTIFY:" + _GeoMSGID + ":ALARM AUSGELÖST ! .." + VariablenPublic.AlertSMSText + ":" + _Entfernung + ":" + VariablenPublic.DeviceHardwareID);
					if ((_tFlag == false) & (_i < 10))
					{
						await Task.Delay(10000);
						_i++;
					}
					else
					{
						_i = 10; // break the loop
					}
				} while (_i < 10);
				try
                {
					Toast.MakeText(Context, "Mit Ihrer letzten bekannten Position haben sie einen Alarm ausgelöst", ToastLength.Long).Show();

				}
                catch
                {
                    //ignore
                }

				// If any of the three sends never succeeded, a warning follows after 3.5 seconds,
				// between the two confirmation toasts.
				if((_tFlag == false) || (_aFlag == false) || (_pFlag == false))
				{
					await Task.Delay(3500);
					Toast.MakeText(Context, "Verbindungsprobleme. Nicht alle Alarme gesendet!", ToastLength.Long).Show();
				}                 

				try
				{
					Toast.MakeText(Context, "Mit Ihrer letzten bekannten Position haben sie einen Alarm ausgelöst", ToastLength.Long).Show();
				}
				catch
				{
					//ignore
				}
            }
            else
            {
                imageButton.Visibility = ViewStates.Visible;
                try
                {
                    Toast.MakeText(Context, "KEINE ALARMIERUNG!! Sie haben die Alarmierung deaktiviert !!!", ToastLength.Long).Show();
                }
                catch
                {
                    //ignore
                }
            }

            // The button comes back five seconds after the sends finish. ALState is restored only
            // then, so AlertActive stays forced on until this point.
            await Task.Delay(5000);
            imageButton.Visibility = ViewStates.Visible;
			if (VariablenPublic.AllowFineLocation == false)
			{ VariablenPublic.AlertActive = ALState; }   // überschreibt dann die Runtime änderung wenn User Dikation noch aktiv ist
        }


		private async void SUW_False(object sender, DialogClickEventArgs e)
		{
		}

		/// <summary>
		/// Confirming the permission dialog stores AssistRun as "0". The cancel handler above
		/// stores nothing.
		/// </summary>
		private async void SUW_True(object sender, DialogClickEventArgs e)
		{
			var _Utility = new utilitys();
			await _Utility.Vsaveset("AssistRun", "0");
		}

		private void AVR_True(object sender, DialogClickEventArgs e )
		{
		}


        /// <summary>
        /// Sends the message through the default SmsManager, split into as many parts as the text
        /// needs. The sent and delivery intents are null, so no radio result is reported back, and
        /// true only means the hand-off did not throw. The debug service bus calls are not awaited,
        /// so this method does not wait for them.
        /// </summary>
        public async Task<bool> SendSMS(string ReceiverID, string SMSMessage, int SIM)
        {
			AzureServices azureServices = new AzureServices();
            try
            {
				azureServices.CreateServiceBusMSG("SMS Aalrm über intern ausgelöst über Startpage. Empfänger: "+ ReceiverID, "debug");

				SmsManager smsManager = SmsManager.Default;
                var parts = smsManager.DivideMessage(SMSMessage);
                smsManager.SendMultipartTextMessage(ReceiverID, null, parts, null, null);
				azureServices.CreateServiceBusMSG("SMS Aalrm über intern gesendet", "debug");

            }
            catch (Exception)
            {
                Toast.MakeText(Context, "Status fehlerhaft - SMS Versand nicht sichergestellt", ToastLength.Long).Show();
                return false;
            }

            await Task.Delay(10);

            // False only when the send threw, after the failure toast above.
            return true;
        }

        /// <summary>
        /// Sends the alarm text to AlertSMS1 only, on SIM 0. A null or empty number shows a warning
        /// dialog, spoken when speech is on, and returns false. Otherwise the method returns true
        /// after SendSMS, whatever SendSMS returned.
        /// </summary>
        public async Task<bool> SendRegisteredSMS(string Message)
        {
            int _SIM = 0;   //MainActivity.DefaultSmsDevice

            var _u = new utilitys();
            if ((VariablenPublic.AlertSMS1 == "") || (VariablenPublic.AlertSMS1 == null))
            {
                var _TTS = new TextToSpeechImplementation();


				string msgText = "Fehler in der Konfiguration: \n \n- Sie haben keine SMS Nummer " +
						"hinterlegt. Daher kann der Alarm nicht gesendet werden. Aktivieren Sie für die Search & Rescue Funktion " +
						"auch den SMS-Empfang über 'Mich finden'. ";

				string TTSFeedback = "Fehler in der Konfiguration. " +
						"Sie haben keine SMS Nummer " +
						"hinterlegt. Daher kann der Alarm nicht gesendet werden.";

				TextView msgTextView = new TextView(Android.App.Application.Context);
				if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
				{
					msgTextView.TextFormatted = Android.Text.Html.FromHtml(msgText, Android.Text.FromHtmlOptions.ModeLegacy);
				}
				else
				{
					msgTextView.TextFormatted = Android.Text.Html.FromHtml(msgText);
				}

				msgTextView.MovementMethod = LinkMovementMethod.Instance;
                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                alert.SetPositiveButton("OK", AVR_True);

                alert.SetMessage(msgText);
                alert.SetTitle("Warnung !");
                alert.Show();

                if (MainActivity.SpeachOn)
                {
                    _TTS.Speak(Android.App.Application.Context, TTSFeedback);
                }


                
                return false; 
			}
            else
            {
                await SendSMS(VariablenPublic.AlertSMS1, Message, _SIM);
                return true; 
            }
        }
        /// <summary>
        /// Android recreates fragments through a public parameterless constructor, so this one has
        /// to stay.
        /// </summary>
        public StartPage() { }
    }
}
