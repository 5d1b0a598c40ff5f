/*
 * Sets up a single web view page as the root of a navigation stack with a coloured bar, and
 * registers a OneSignal handler for opened notifications. Notification extra data and app-link
 * query strings take the same path. Each is flattened to a string dictionary, serialized to JSON
 * and URL-encoded into a qdata parameter. That parameter is appended, with a timestamp, to the
 * member base URL, and the shared page navigates there. The Branch callbacks send a Uri down that
 * path and pass a string URL straight to the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using BranchXamarinSDK;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Newtonsoft.Json;
using ZenmeLia.Helpers;
using Xamarin.Forms;

namespace ZenmeLia
{
    public partial class App : Application, IBranchBUOSessionInterface
    {
        /// <summary>
        /// Every navigation in this class goes through this one page instance.
        /// </summary>
        WebViewPage webViewPage;

        public App()
        {
            InitializeComponent();
            // Created before OneSignal init, so a notification opened at launch finds the page
            // already set.
            webViewPage = new WebViewPage("https://member.loyalty.example?app=mobile&v=1.3");
            MainPage = new NavigationPage(webViewPage);
            (MainPage as NavigationPage).BarBackgroundColor = Color.FromHex("#ee1c3b");
            (MainPage as NavigationPage).BarTextColor = Color.White;

            OneSignal.Current.StartInit(Settings.OneSignalID)
            .HandleNotificationOpened(inNotificationOpenedDelegate).EndInit();
            OneSignal.Current.ClearAndroidOneSignalNotifications();
        }

        private void inNotificationOpenedDelegate(OSNotificationOpenedResult result)
        {
            try
            {
                Dictionary<string, object> jsonData = result.notification.payload.additionalData;
                Dictionary<string, string> flatData = new Dictionary<string, string>();

                string sJson = null;

                if (jsonData != null)
                {
                    foreach (KeyValuePair<string, object> kvp in jsonData)
                    {
                        // Each value is reduced to its ToString text, so the JSON holds only
                        // string values.
                        flatData.Add(kvp.Key, kvp.Value.ToString());
                    }

                    sJson = Newtonsoft.Json.JsonConvert.SerializeObject(flatData);
                }

                // Stays null when the payload carries no additional data, and then nothing
                // navigates.
                if (sJson != null)
                {
                    // The 14-digit local timestamp changes the URL each second, so repeated opens
                    // produce distinct addresses.
                    var url = "https://member.loyalty.example?app=mobile&v=1.3" + "&t=" + DateTime.Now.ToString("yyyyMMddHHmmss") + "&qdata=" + HttpUtility.UrlEncode(sJson);
                    webViewPage.NavigateUrl(url);
                }
            }
            catch { }
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            String[] arrParams = uri.AbsoluteUri.Split('?');
            if (arrParams.Length == 2)
            {
                System.Collections.Specialized.NameValueCollection nvc = HttpUtility.ParseQueryString(arrParams[1]);

                Dictionary<string, string> jsonData = new Dictionary<string, string>();

                foreach (string key in nvc.AllKeys)
                {
                    // AllKeys holds each key once; a repeated key's values come back comma-joined.
                    // A token without '=' has no key and is left out.
                    if (key != null)
                        jsonData.Add(key, nvc[key]);
                }

                var sJson = Newtonsoft.Json.JsonConvert.SerializeObject(jsonData);

                var url = "https://member.loyalty.example?app=mobile&v=1.3" + "&t=" + DateTime.Now.ToString("yyyyMMddHHmmss") + "&qdata=" + HttpUtility.UrlEncode(sJson);

                webViewPage.NavigateUrl(url);
            }
        }

        #region BranchInterface
        public void NavigateUrl(Uri uri)
        {
            // A Uri gets the same query-to-qdata treatment as an app link.
            OnAppLinkRequestReceived(uri);
        }
        public void NavigateUrl(String url)
        {
            // A string URL is loaded as given, with no timestamp or qdata added.
            webViewPage.NavigateUrl(url);
        }
        #endregion



        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        public void InitSessionComplete(BranchUniversalObject buo, BranchLinkProperties blp)
        {
        }

        public void SessionRequestError(BranchError error)
        {
        }


        private void SaveUserActivity(String activity)
        {
            // The stored login id is used when present, otherwise the page's OneSignal user id.
            Utils.SaveUserActivity(Xamarin.Essentials.Preferences.Get("SushiLoginId", webViewPage.onesignalUserID), activity);
        }

    }
}
