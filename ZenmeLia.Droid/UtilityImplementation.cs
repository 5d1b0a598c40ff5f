/*
 * Android side of IUtility, registered with the Xamarin.Forms DependencyService: it opens Waze
 * links, reports tracking authorization and reads the Google advertising id.
 */
using System;
using Android.Content;
using Android.Net;
using Android.Widget;
using Google.Ads.Identifier;
using Plugin.CurrentActivity;
using ZenmeLia.Interface;

[assembly: Xamarin.Forms.Dependency(typeof(ZenmeLia.Droid.UtilityImplementation))]

namespace ZenmeLia.Droid
{
	public class UtilityImplementation : IUtility
	{
		public UtilityImplementation()
		{
		}

		public void OpenWaze(string url)
        {
            try
            {
                // If no installed app handles the URL, ActivityNotFoundException sends the user to
                // the Waze store page instead.
                var wazeIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                CrossCurrentActivity.Current.Activity.StartActivity(wazeIntent);
            }
            catch (Android.Content.ActivityNotFoundException anfe)
            {
                Intent viewIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.waze"));
                CrossCurrentActivity.Current.Activity.StartActivity(viewIntent);
            }
        }

        public bool CheckAndRequestTrackingAuthorization()
        {
            // Always reports authorization as granted, without asking the user.
            return true;
        }

        public string GetAdId()
        {
            
            // The Play services call blocks and is rejected on the main thread, so callers need to
            // run this from a background thread.
            AdvertisingIdClient.Info adInfo = AdvertisingIdClient.GetAdvertisingIdInfo(Android.App.Application.Context);

            return adInfo.Id;
        }

		
    }
}
