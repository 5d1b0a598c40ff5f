/*
 * Hosts a web page in a hybrid web view and bridges it to native features. The constructor loads a
 * pending notification URL or else the given URL. It then registers named JavaScript callbacks
 * that do three kinds of work: keeping cookies and the login id in preferences, relaying payloads
 * through MessagingCenter, and opening external links, Waze or WhatsApp. Other callbacks answer
 * queries for the push id, advertising id, location and tracking consent by calling a named
 * JavaScript function back. Every page load and navigation also passes through SendCustomEvent,
 * which turns event query parameters into a MessagingCenter event. ShareApplication and
 * ShareToWhatsApp build a referral message from JSON supplied by the page.
 */
using ZenmeLia.Controls;
using ZenmeLia.Helpers;
using ZenmeLia.Interface;
using ZenmeLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using XLabs.Serialization;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Acr.UserDialogs;

namespace ZenmeLia
{
    /// <summary>
    /// Share request parsed from the JSON sent by the shareApp callback; messageTemplate holds a
    /// {0} slot for the generated code.
    /// </summary>
    public class ShareJson
    {
        public string sendTo { get; set; }
        public string countryCode { get; set; }
        public string referrer { get; set; }
        public string messageTemplate { get; set; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        private CustomHybridWebView hybridWebView;
        internal string onesignalUserID;
        /// <summary>
        /// Set only at the end of the constructor, so NavigateUrl does not touch hybridWebView
        /// before it exists.
        /// </summary>
        private bool finishSetup = false;

        /// <summary>
        /// Static, so a URL stored before the page is built is still picked up by the constructor;
        /// it stays set afterwards and also wins over the url argument for later instances.
        /// </summary>
        public static string notificationUrl;

        public WebViewPage(string url)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Registers IdsAvailable, which fills onesignalUserID; until it fires,
            // getOneSignalUserID answers with null.
            OneSignal.Current.IdsAvailable(IdsAvailable);

            IJsonSerializer serializer = new XLabs.Serialization.JsonNET.JsonSerializer();
            hybridWebView = new CustomHybridWebView(serializer);

            if (notificationUrl != null)
            {
                hybridWebView.Uri = new System.Uri(notificationUrl);
            }
            else
            {
                hybridWebView.Uri = new System.Uri(url);
            }
            hybridWebView.HorizontalOptions = LayoutOptions.FillAndExpand;
            hybridWebView.VerticalOptions = LayoutOptions.FillAndExpand;

            // Both handlers route the current URL through SendCustomEvent, so event parameters are
            // reported on page load and on navigation, while the cleaned URL is discarded.
            hybridWebView.AndroidPageFinishLoaded += WebViewLoadFinished;
            hybridWebView.Navigating += WebViewNavigating;

            hybridWebView.RegisterCallback("openUrl",
    new Action<string>((t) =>
    {
        // Event parameters are stripped by SendCustomEvent before the system opens the link; a
        // string that is not an absolute URI makes the Uri constructor throw.
        Uri uri = new Uri(t);
        Launcher.TryOpenAsync(SendCustomEvent(uri.AbsoluteUri));
    })
);

            hybridWebView.RegisterCallback("setCookies",
new Action<string>((t) =>
{
    // The cookie string is kept in preferences under LoginCookies so getCookies can hand it back
    // later, even to a newly created page.
    Device.BeginInvokeOnMainThread(() =>
    {
        Preferences.Set("LoginCookies", t);
    });
})
);

            hybridWebView.RegisterCallback("getCookies",
   new Action<string>((callbackfunction) =>
   {
       Device.BeginInvokeOnMainThread(() =>
       {
           // When nothing is stored, the page receives an empty string rather than null.
           hybridWebView.CallJsFunction(callbackfunction, new string[] { Preferences.Get("LoginCookies", "") });
       });
   })
   );

            hybridWebView.RegisterCallback("setUser",
                    new Action<string>((t) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The login id is persisted under SushiLoginId and broadcast as
                            // setUser with the same value.
                            Preferences.Set("SushiLoginId", t);
                            MessagingCenter.Send(this, "setUser", t);
                        });
                    })
                    );

            hybridWebView.RegisterCallback("logCosmose",
                    new Action<string>((t) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send(this, "logCosmose", t);
                        });
                    })
                    );

            hybridWebView.RegisterCallback("CT_Login",
                   new Action<string>((t) =>
                   {
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           MessagingCenter.Send(this, "CT_Login", t);
                       });
                   })
                   );

            hybridWebView.RegisterCallback("CT_UpdateProfile",
                  new Action<string>((t) =>
                  {
                      Device.BeginInvokeOnMainThread(() =>
                      {
                          MessagingCenter.Send(this, "CT_UpdateProfile", t);
                      });
                  })
                  );

            hybridWebView.RegisterCallback("CT_UserEvent",
                   new Action<string>((t) =>
                   {
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           MessagingCenter.Send(this, "CT_UserEvent", t);
                       });
                   })
                   );

            hybridWebView.RegisterCallback("CT_ShowInbox",
                   new Action<string>((t) =>
                   {
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           // Unlike the other relays this message carries no payload, so the
                           // callback argument is ignored.
                           MessagingCenter.Send(this, "CT_ShowInbox");
                       });
                   })
                   );

            hybridWebView.RegisterCallback("CT_PushChannel",
                   new Action<string>((t) =>
                   {
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           MessagingCenter.Send(this, "CT_PushChannel", t);
                       });
                   })
                   );


            hybridWebView.RegisterCallback("openWaze",
                    new Action<string>((t) =>
                    {
                        // The argument is placed verbatim in the ll parameter, so the page must
                        // pass coordinates already formatted, for example 3.1,101.6.
                        var wazeUrl = $"https://waze.com/ul?ll={t}&navigate=yes";
                        DependencyService.Get<IUtility>().OpenWaze(wazeUrl);
                    })
                    );

            hybridWebView.RegisterCallback("getOneSignalUserID",
                    new Action<string>((callbackfunction) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            hybridWebView.CallJsFunction(callbackfunction, new string[] { onesignalUserID });
                        });
                    })
                    );

            hybridWebView.RegisterCallback("getAdId",
                   new Action<string>((callbackfunction) =>
                   {
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           var adid = DependencyService.Get<IUtility>().GetAdId();
                           hybridWebView.CallJsFunction(callbackfunction, new string[] { adid });
                       });
                   })
                   );

            hybridWebView.RegisterCallback("getUserLocation",
                   new Action<string>((callbackfunction) =>
                   {

                       // Coordinates start at 0,0 and are sent as such when permission is denied,
                       // no position is found or an exception is swallowed, so the callback always
                       // fires.
                       double latitude;
                       double longitude;
                       latitude = 0.0;
                       longitude = 0.0;

                       Device.BeginInvokeOnMainThread(async () =>
                       {
                           try
                           {
                               if (await Utils.CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse()))
                               {
                                   var position = await Utils.GetCurrentPosition();
                                   if (position != null)
                                   {
                                       latitude = position.Latitude;
                                       longitude = position.Longitude;
                                   }
                               }
                               else
                               {
                                   UserDialogs.Instance.Toast("Please grant the location permissions.", TimeSpan.FromSeconds(5));
                               }

                           }
                           catch { }

                           hybridWebView.CallJsFunction(callbackfunction, new double[] { latitude, longitude });
                       });
                   })
                   );

            hybridWebView.RegisterCallback("getTrackingAuthorization",
                   new Action<string>((callbackfunction) =>
                   {
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           try
                           {
                               var is_success = DependencyService.Get<IUtility>().CheckAndRequestTrackingAuthorization();
                               // The result is boxed into an object array for the call; if the
                               // check throws, no callback is made at all.
                               hybridWebView.CallJsFunction(callbackfunction, new object[] { is_success });
                           }
                           catch { }
                       });
                   })
                   );

            hybridWebView.RegisterCallback("shareApp",
                   new Action<string>((json) =>
                   {
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           ShareApplication(json);
                       });
                   })
                   );

            webStackLayout.Children.Add(hybridWebView);

            finishSetup = true;

        }

        /// <summary>
        /// Stores the URL for the next construction and, once setup has finished, loads it into the
        /// current view immediately.
        /// </summary>
        public void NavigateUrl(string url)
        {
            notificationUrl = url;
            if (finishSetup)
            {
                hybridWebView.Uri = new System.Uri(notificationUrl);
            }
        }


        private void LoadFinished(object sender, EventArgs args)
        {

        }

        private void WebViewLoadFinished(object sender, WebClientEventArgs e)
        {
            SendCustomEvent(e.Url);
        }

        private void WebViewNavigating(object sender, XLabs.EventArgs<System.Uri> e)
        {
            SendCustomEvent(e.Value.AbsoluteUri);
        }

        /// <summary>
        /// Reports events encoded in a URL and returns the URL without them. Only a URL with
        /// exactly one ? is examined. Parameters before the first eventname, eventalias or
        /// eventdescription stay. That key and every later one move into a JSON object sent as
        /// CT_UserEvent. Example: page?a=1&amp;eventname=buy&amp;price=5 sends
        /// {"eventname":"buy","price":"5"} and returns page?a=1.
        /// </summary>
        private string SendCustomEvent(string url)
        {
            var queryParameters = url.Split('?');
            if (queryParameters.Length == 2)
            {
                NameValueCollection nvc = HttpUtility.ParseQueryString(queryParameters[1]);
                String propertyValues = String.Empty;
                int eventNameIndex = -1;
                // After each removal i is decremented, so the key that shifts into slot i is not
                // skipped.
                for (int i = 0; i < nvc.AllKeys.Count(); i++)
                {
                    var paramName = nvc.Keys[i];
                    if (paramName == "eventname" || paramName == "eventalias" || paramName == "eventdescription")
                    {
                        // Keys and values are JavaScript-string-encoded so quotes cannot break the
                        // JSON; only the first value of a repeated key is kept, while Remove drops
                        // all of its values.
                        propertyValues += $"\"{HttpUtility.JavaScriptStringEncode(nvc.Keys[i])}\":\"{HttpUtility.JavaScriptStringEncode(nvc.GetValues(i)[0])}\",";
                        eventNameIndex = i;
                        nvc.Remove(nvc.AllKeys[i]);
                        i--;
                    }
                    else if (eventNameIndex >= 0)
                    {
                        propertyValues += $"\"{HttpUtility.JavaScriptStringEncode(nvc.Keys[i])}\":\"{HttpUtility.JavaScriptStringEncode(nvc.GetValues(i)[0])}\",";
                        nvc.Remove(nvc.AllKeys[i]);
                        i--;
                    }
                }
                if (!string.IsNullOrEmpty(propertyValues))
                {
                    MessagingCenter.Send(this, "CT_UserEvent", $"{{{propertyValues.TrimEnd(new char[] { ',' })}}}");
                }

                // The URL is rebuilt only when an event key was found; the remaining pairs are
                // re-encoded by the collection's ToString, and the ? is omitted when none remain.
                if (eventNameIndex >= 0)
                {
                    var query = string.Empty;
                    if (nvc.Count > 0)
                    {
                        query = "?" + nvc.ToString();
                    }
                    url = url.Split('?')[0] + query;
                }
            }

            return url;
        }

        /// <summary>
        /// Asks the view to step back and consumes the key when it can go back; when it cannot, or
        /// on any exception, returning false lets the platform handle Back.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                hybridWebView.CallAndroidBackAction();
                if (hybridWebView.CanGoBack) { return true; }
            }
            catch { }
            return false;
        }

        private void IdsAvailable(string userID, string pushToken)
        {
            onesignalUserID = userID;
        }

        /// <summary>
        /// Invalid or empty JSON leaves shareObj null and the request is dropped silently, as is
        /// one missing its template, referrer or country code. With a recipient the message goes
        /// straight to WhatsApp; without one, the contacts permission is requested and
        /// ContactListPage receives the share object.
        /// </summary>
        private async void ShareApplication(string json)
        {
            ShareJson shareObj = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    shareObj = JsonConvert.DeserializeObject<ShareJson>(json);
                }
                catch
                {
                    shareObj = null;
                }
            }
            if (shareObj != null &&
                !string.IsNullOrWhiteSpace(shareObj.messageTemplate) &&
                !string.IsNullOrWhiteSpace(shareObj.referrer) &&
                !string.IsNullOrWhiteSpace(shareObj.countryCode))
            {
                if (!string.IsNullOrWhiteSpace(shareObj.sendTo))
                {
                    ShareToWhatsApp(shareObj);
                }
                else
                {
                    var permission = await Utils.CheckAndRequestPermissionAsync(new Permissions.ContactsRead());
                    if (permission)
                    {
                        await Navigation.PushAsync(new ContactListPage(shareObj));
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Please grant the contacts permissions.", TimeSpan.FromSeconds(5));
                    }
                }
            }
        }

        private async void ShareToWhatsApp(ShareJson shareObj)
        {
            var sendTo = shareObj.sendTo;
            if (!string.IsNullOrWhiteSpace(sendTo))
            {
                sendTo = Utils.ExtractNumber(sendTo);
                if (!string.IsNullOrWhiteSpace(sendTo))
                {
                    // Normalises the number to begin with the country code: with code 60, both
                    // 0123456789 and 123456789 become 60123456789, while 60123456789 is left
                    // unchanged.
                    if (!sendTo.StartsWith(shareObj.countryCode))
                    {
                        if (sendTo.StartsWith("0"))
                        {
                            sendTo = sendTo.Substring(1);
                        }
                        sendTo = shareObj.countryCode + sendTo;
                    }

                    // The referrer goes through ExtractNumber just like the recipient before the
                    // code is requested.
                    var generateCodeResult = await Utils.GenerateShareCode(Utils.ExtractNumber(shareObj.referrer), sendTo);
                    if (generateCodeResult != null && generateCodeResult.success && generateCodeResult.data != null && !string.IsNullOrEmpty(generateCodeResult.data.RecordName))
                    {
                        // Every {0} in the template becomes the RecordName, and the whole message
                        // is URL-encoded to fit the text parameter.
                        var message = shareObj.messageTemplate.Replace("{0}", generateCodeResult.data.RecordName);
                        message = !string.IsNullOrWhiteSpace(message) ? HttpUtility.UrlEncode(message) : string.Empty;
                        await Launcher.TryOpenAsync(new Uri($"https://wa.me/{sendTo}?text={message}"));
                    }
                    else
                    {
                        var messageConfig = new AlertConfig();
                        // When the call fails but RecordName is present, that value is shown as
                        // the alert text instead of the generic message.
                        if (generateCodeResult != null && generateCodeResult.data != null && !string.IsNullOrEmpty(generateCodeResult.data.RecordName))
                        {
                            messageConfig.Message = generateCodeResult.data.RecordName;
                        }
                        else
                        {
                            messageConfig.Message = "Sorry, an error has occured.";
                        }
                        messageConfig.Title = "Error";
                        messageConfig.SetAction(() => { });
                        UserDialogs.Instance.Alert(messageConfig);
                    }
                }
            }
        }
    }
}
