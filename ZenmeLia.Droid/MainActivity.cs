/*
 * Launcher activity that starts the Xamarin.Forms app and bridges the web page to the native SDKs.
 * OnCreate wires the XLabs web view client factories, subscribes to MessagingCenter messages from
 * WebViewPage that carry JSON for CleverTap profiles and events, Branch identity and events, push
 * tokens and notification channels, and then initialises Forms, dialogs, Branch and the app.
 * OnResume asks for a single location fix for CleverTap geofences when location is already
 * granted. CleverTap push taps with a "page" key navigate the app to a member URL. Activity
 * results are relayed through one stored delegate set by StartActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Acr.UserDialogs;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Extensions;
using Android.Gms.Location;
using Android.OS;
using Android.Runtime;
using Android.Views;

using AndroidX.Core.App;

using BranchXamarinSDK;

using Com.Clevertap.Android.Sdk;
using Com.Clevertap.Android.Sdk.Pushnotification;

using Firebase.Iid;


using Newtonsoft.Json;

using Plugin.CurrentActivity;

using ZenmeLia.Controls;
using ZenmeLia.Helpers;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenmeLia.Droid
{
	/// <summary>
	/// SingleTask keeps one instance, so links matching these filters (the custom scheme and the
	/// two https hosts) reach the running activity through OnNewIntent.
	/// </summary>
	[Activity(Label = "NorviTia MY", LaunchMode = LaunchMode.SingleTask, Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.AdjustResize)]
	[IntentFilter(
		new[] { Intent.ActionView },
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
		DataScheme = "norvitiamy",
		DataHost = "open")]

[IntentFilter(
		new[] { Intent.ActionView },
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
		DataScheme = "https",
		DataHost = "links.loyalty.example",
	   	DataPathPrefix = "/page")]
	[IntentFilter(
		new[] { Intent.ActionView },
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
		DataScheme = "https",
		DataHost = "links-alternate.loyalty.example"
	)]

	public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity, ICTInboxListener, IInboxMessageButtonListener, IInAppNotificationButtonListener
	{
		// Milliseconds in a minute (60 × 1000 = 60000), used for both the normal and the fastest
		// location interval.
		const long ONE_MINUTE = 60 * 1000;
		// Stops OnResume from registering the callback again while a request is active;
		// RemoveLocationUpdatesAsync resets it.
		bool isRequestingLocationUpdates = false;
		LocationCallback _locationCallback;
		LocationRequest _locationRequest;
		FusedLocationProviderClient _fusedLocationProviderClient;
		// internal so FusedLocationProviderCallback can push locations through it.
		internal CleverTapAPI _cleverTapAPI;

		// Holds one pending result handler; a second StartActivity before a result comes back
		// replaces the first.
		Action<int, Result, Intent> _resultCallback;

		protected override void OnCreate(Bundle bundle)
		{

			// These are static XLabs hooks, so they must be set before LoadApplication creates any
			// hybrid web view renderer.
			XLabs.Forms.Controls.HybridWebViewRenderer.GetWebViewClientDelegate += WebViewClientDelegate;
			XLabs.Forms.Controls.HybridWebViewRenderer.GetWebChromeClientDelegate += WebChromeClientDelegate;

			TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

			Xamarin.Essentials.Platform.Init(this, bundle); // add this line to your code, it may also be called: savedInstanceState
			CrossCurrentActivity.Current.Init(this, bundle);

			// Created before the subscriptions and the Branch setup that use it.
			_cleverTapAPI = CleverTapAPI.GetDefaultInstance(ApplicationContext);
			_cleverTapAPI.EnableDeviceNetworkInfoReporting(true);

			//Branch user
			MessagingCenter.Subscribe<WebViewPage, string>(this, "setUser", (sender, arg) =>
			{

				// A non-empty id becomes the Branch identity; null or empty logs the Branch user
				// out.
				if (!string.IsNullOrEmpty(arg))
				{
					Branch.GetInstance().SetIdentity(arg);

				}
				else
					Branch.GetInstance().Logout();
			});

			//CosmoHandle
			MessagingCenter.Subscribe<WebViewPage, string>(this, "logCosmose", (sender, arg) =>
			{
			});


			// arg is a JSON object of string pairs. Every key is sent as text except "DOB", which
			// is read as yyyy-MM-dd and sent as a Java Date; a DOB that fails to parse is left
			// out.
			MessagingCenter.Subscribe<WebViewPage, string>(this, "CT_UpdateProfile", (sender, arg) =>
			{
				Dictionary<string, Java.Lang.Object> profileUpdate = new Dictionary<string, Java.Lang.Object>();
				Dictionary<string, string> objProfiles = JsonConvert.DeserializeObject<Dictionary<string, string>>(arg);
				foreach (KeyValuePair<string, string> keyValue in objProfiles)
				{
					if (keyValue.Key == "DOB")
					{
						try
						{
							DateTime date = DateTime.ParseExact(keyValue.Value, "yyyy-MM-dd",
											   System.Globalization.CultureInfo.InvariantCulture);
							// ToUniversalTime treats the parsed date as local time: "1990-05-01"
							// in UTC+8 becomes 1990-04-30 16:00 UTC, which is 641491200000 ms.
							profileUpdate.Add(keyValue.Key, new Java.Util.Date((long)date.ToUniversalTime().Subtract(DateTime.UnixEpoch).TotalMilliseconds));
							continue;
						}
						catch
						{
							continue;
						}
					}
					profileUpdate.Add(keyValue.Key, keyValue.Value);
				};


				_cleverTapAPI.PushProfile(profileUpdate);
			});

			// Same DOB conversion as CT_UpdateProfile, but the map goes to OnUserLogin, and a
			// Branch LOGIN event follows.
			MessagingCenter.Subscribe<WebViewPage, string>(this, "CT_Login", (sender, arg) =>
			{
				Dictionary<string, Java.Lang.Object> profileUpdate = new Dictionary<string, Java.Lang.Object>();

				Dictionary<string, string> objProfiles = JsonConvert.DeserializeObject<Dictionary<string, string>>(arg);
				foreach (KeyValuePair<string, string> keyValue in objProfiles)
				{
					if (keyValue.Key == "DOB")
					{
						try
						{

							DateTime date = DateTime.ParseExact(keyValue.Value, "yyyy-MM-dd",
									   System.Globalization.CultureInfo.InvariantCulture);
							profileUpdate.Add(keyValue.Key, new Java.Util.Date((long)date.ToUniversalTime().Subtract(DateTime.UnixEpoch).TotalMilliseconds));
							continue;
						}
						catch
						{
							continue;
						}
					}
					profileUpdate.Add(keyValue.Key, keyValue.Value);
				};
				//User Onboard processed events for funnels
				_cleverTapAPI.OnUserLogin(profileUpdate);

				BranchEvent eventObj = new BranchEvent("LOGIN");
				eventObj.SetAlias("Login");
				eventObj.SetDescription("Return user login");

				// The Branch event reads objProfiles, so DOB is sent as its original text even
				// when CleverTap dropped it.
				foreach (KeyValuePair<string, string> keyValue in objProfiles)
					eventObj.AddCustomData(keyValue.Key, keyValue.Value);

				Branch.GetInstance().SendEvent(eventObj);
			});

			// The keys "eventname", "eventalias" and "eventdescription" are taken out, and every
			// other pair becomes an event property; a missing eventname stays an empty string.
			MessagingCenter.Subscribe<WebViewPage, string>(this, "CT_UserEvent", (sender, arg) =>
			{
				Dictionary<string, Java.Lang.Object> profileEvent = new Dictionary<string, Java.Lang.Object>();
				var eventname = string.Empty;
				var eventalias = string.Empty;
				var eventDescription = string.Empty;
				Dictionary<string, string> objEvents = JsonConvert.DeserializeObject<Dictionary<string, string>>(arg);
				foreach (KeyValuePair<string, string> keyValue in objEvents)
				{
					switch (keyValue.Key)
					{
						case "eventname":
							eventname = keyValue.Value;
							break;
						case "eventalias":
							eventalias = keyValue.Value;
							break;
						case "eventdescription":
							eventDescription = keyValue.Value;
							break;
						default:
							profileEvent.Add(keyValue.Key, keyValue.Value);
							break;
					}
				}

				// COMPLETE_REGISTRATION goes only to Branch, and "Login" and "Sign Up" go only to
				// CleverTap.
				if (eventname != "COMPLETE_REGISTRATION")
					_cleverTapAPI.PushEvent(eventname, profileEvent);

				if (eventname != "Login" && eventname != "Sign Up")
				{
					BranchEvent eventObj = new BranchEvent(eventname);
					eventObj.SetAlias(eventalias);
					eventObj.SetDescription(eventDescription);

					foreach (KeyValuePair<string, Java.Lang.Object> keyValue in profileEvent)
						eventObj.AddCustomData(keyValue.Key, keyValue.Value.ToString());

					Branch.GetInstance().SendEvent(eventObj);
				}

			});

			MessagingCenter.Subscribe<WebViewPage, string>(this, "FCM_RegId", (sender, arg) =>
			{
				// The last token is kept in preferences, so CleverTap receives a token only when
				// it differs from the stored one.
				string _oldToken = Preferences.Get("SushiDeviceToken", "");
				if (_oldToken != arg)
				{
					Preferences.Set("SushiDeviceToken", arg);
					_cleverTapAPI.PushFcmRegistrationId(arg, true);
				}
			});

			//HANDLE PUSH NOTIFICATION
			MessagingCenter.Subscribe<WebViewPage>(this, "CT_ShowInbox", (sender) =>
			{
				CTInboxStyleConfig inBoxStyle = new CTInboxStyleConfig();
				inBoxStyle.TabBackgroundColor = "#ee1c3b";
				_cleverTapAPI.ShowAppInbox(inBoxStyle);
			});
			// arg maps channel id to channel name; each channel is created with an empty
			// description, level 3 and badges on, and only on Android O or later, where channels
			// exist.
			MessagingCenter.Subscribe<WebViewPage, string>(this, "CT_PushChannel", (sender, arg) =>
			{
				if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
				{
					Dictionary<string, string> objchannels = JsonConvert.DeserializeObject<Dictionary<string, string>>(arg);
					foreach (KeyValuePair<string, string> keyValue in objchannels)
					{
						// set notifyBadge false if you don't want Android to add badges corresponding to the number of notifications received from that channel.
						CleverTapAPI.CreateNotificationChannel(Android.App.Application.Context, keyValue.Key, keyValue.Value, "", 3, true);
					}
				}
			});

			// Runs after the subscriptions and delegates above are in place.
			base.OnCreate(bundle);

			// High-accuracy request on a one-minute interval, although the callback stops updates
			// after the first result.
			_locationRequest = new LocationRequest()
								.SetPriority(LocationRequest.PriorityHighAccuracy)
								.SetInterval(ONE_MINUTE)
								.SetFastestInterval(ONE_MINUTE);

			_locationCallback = new FusedLocationProviderCallback(this);
			_fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(this);
			// Subscribes the push handler that OnDestroy removes again.
			CT_InitNotification();
			CT_InitInbox();

			// Forms is initialised before App is constructed and before UserDialogs is set up.
			Xamarin.Forms.Forms.Init(this, bundle);
			UserDialogs.Init(this);
			// The same App instance goes to Branch and to LoadApplication.
			App _app = new App();

			BranchAndroid.Init(this, Resources.GetString(Resource.String.branch), _app);
			BranchAndroid.getInstance().SetTrackingDisabled(false);
			BranchAndroid.getInstance().SetRequestMetadata("clevertap_attribution_id", _cleverTapAPI.CleverTapAttributionIdentifier);

			// A saved login id restores the Branch identity at startup without waiting for a
			// setUser message.
			var _loginId = Preferences.Get("SushiLoginId", "");
			if (!string.IsNullOrEmpty(_loginId))
			{
				Branch.GetInstance().SetIdentity(_loginId);
			}


			LoadApplication(_app);

			Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			// Xamarin.Essentials permission requests, such as those made by the chrome client,
			// complete only when results are forwarded here.
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}


		// Called by the XLabs renderer for each hybrid web view it creates.
		private XLabs.Forms.Controls.HybridWebViewRenderer.Client WebViewClientDelegate(XLabs.Forms.Controls.HybridWebViewRenderer arg)
		{
			return new CustomWebViewClient(arg);
		}
		private XLabs.Forms.Controls.HybridWebViewRenderer.ChromeClient WebChromeClientDelegate(XLabs.Forms.Controls.HybridWebViewRenderer arg)
		{
			return new CustomWebChromeClient();
		}

		// Lets code outside the activity, such as CustomWebChromeClient, get the result of an
		// activity it starts.
		public void StartActivity(Intent intent, int requestCode, Action<int, Result, Intent> resultCallback)
		{
			_resultCallback = resultCallback;
			StartActivityForResult(intent, requestCode);
		}

		// The stored delegate is called whatever the request code and then cleared, so it runs
		// once and filtering by code is up to the delegate.
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (_resultCallback != null) 
			{
				_resultCallback(requestCode, resultCode, data);
				_resultCallback = null;
			}
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			// Replacing Intent lets later reads of Intent see the latest deep link instead of the
			// launch intent.
			Intent = intent;
		}

		// The renderer delegates are static and CleverTap is shared, so what OnCreate attached to
		// them is released here; else they keep this activity alive and a push tap reaches it too.
		protected override void OnDestroy()
		{
			XLabs.Forms.Controls.HybridWebViewRenderer.GetWebViewClientDelegate -= WebViewClientDelegate;
			XLabs.Forms.Controls.HybridWebViewRenderer.GetWebChromeClientDelegate -= WebChromeClientDelegate;
			_cleverTapAPI.CTPushNotification -= CTPushNotification;
			base.OnDestroy();
		}



		// Only an existing fine-location grant starts updates; no permission is requested here.
		// The flag is set before the await, so a second resume during it does not register again.
		protected override async void OnResume()
		{
			base.OnResume();

			if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == Permission.Granted)
			{
				if (!isRequestingLocationUpdates)
				{
					isRequestingLocationUpdates = true;
					await _fusedLocationProviderClient.RequestLocationUpdatesAsync(_locationRequest, _locationCallback, null);

				}
			}


		}

		// The flag is reset after removal completes, so the next OnResume asks for one more fix.
		internal async void RemoveLocationUpdatesAsync()
		{
			await _fusedLocationProviderClient.RemoveLocationUpdatesAsync(_locationCallback);
			isRequestingLocationUpdates = false;
		}


		void RequestLocationPermission(int requestCode)
		{
			// Asks only when no rationale should be shown; otherwise nothing is requested.
			if (!ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.AccessFineLocation))
			{
				ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.AccessFineLocation }, requestCode);
			}
		}




		//CLEVERTAP

		void CT_InitNotification()
		{
			// Creates the default "General" channel on Android O and later, with the same settings
			// as CT_PushChannel.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{

				// set notifyBadge false if you don't want Android to add badges corresponding to the number of notifications received from that channel.
				CleverTapAPI.CreateNotificationChannel(Android.App.Application.Context, "General", "General", "", 3, true);
			}

			_cleverTapAPI.CTPushNotification += CTPushNotification;
		}

		async Task PushTokenAsync()
		{
			// Gets the current Firebase instance id token and registers it with CleverTap.
			IInstanceIdResult result = await FirebaseInstanceId.Instance.GetInstanceId().AsAsync<IInstanceIdResult>();
			string token = result.Token;
			_cleverTapAPI.PushFcmRegistrationId(token, true);
		}


		void CTPushNotification(object sender, CTPushNotificationEventArgs e)
		{
			try
			{
				// Only payloads with a "page" key navigate. For page "rewards", qdata is
				// {"page":"rewards"}, encoded as %7B%22page%22%3A%22rewards%22%7D, and t is the
				// local time as yyyyMMddHHmmss.
				if (e.P0.ContainsKey("page"))
				{
					Dictionary<string, string> objEvents = new Dictionary<string, string>();
					objEvents.Add("page", e.P0["page"].ToString());
					string jsonStrEvents = JsonConvert.SerializeObject(objEvents);

					string url = string.Format("https://member.loyalty.example?app=mobile&v=1.3&t={0}&qdata={1}", DateTime.Now.ToString("yyyyMMddHHmmss"), Android.Net.Uri.Encode(jsonStrEvents));
					((App)Xamarin.Forms.Application.Current).NavigateUrl(url);

				}
			}
			catch
			{

			}
		}



		void CT_InitInbox()
		{
			// Listeners are attached before InitializeInbox so the inbox callbacks reach this
			// activity.
			_cleverTapAPI.CTNotificationInboxListener = this;
			_cleverTapAPI.SetInboxMessageButtonListener(this);       //To track inbox button click event
			_cleverTapAPI.InitializeInbox();
			_cleverTapAPI.SetInAppNotificationButtonListener(this);  //To track in-app button click event
		}

		// The inbox and button callbacks below take no action.
		public void InboxDidInitialize()
		{

		}

		public void InboxMessagesDidUpdate()
		{

		}

		//// Button click events in app
		public void OnInboxButtonClick(IDictionary<string, string> p0)
		{
			//// Inbox has message button click properties. p0 contains the deep link or key value pair when clicked on Inbox button
		}

		public void OnInAppButtonClick(IDictionary<string, string> p0)
		{
			//// In App Notification has button click properties. p0 contains the deep link or key value pair when clicked on In-App button
		}
	}
}
