/*
 * Handles Firebase Cloud Messaging pushes and token refreshes on Android. Each incoming data
 * payload is copied into a Bundle and handed to CleverTap only when CleverTap recognizes it as its
 * own. A new token is saved to preferences and sent to CleverTap only when it differs from the
 * stored one, after which a debug-only identifier log runs.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Widget;
using Com.Clevertap.Android.Sdk;
using Com.Clevertap.Android.Sdk.Pushnotification;
using Firebase.Messaging;
using Google.Ads.Identifier;
using Application = Android.App.Application;
using Task = System.Threading.Tasks.Task;

namespace ZenmeLia.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MultiFcmMessageListenerService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            // CleverTap reads payloads as a Bundle, so each string key and value from the FCM data
            // map is copied in.
            var bundle = new Bundle();
            foreach (var key in message.Data)
            {
                bundle.PutString(key.Key, key.Value);
            }

            var notificationInfo = CleverTapAPI.GetNotificationInfo(bundle);
            // Messages not from CleverTap are dropped here without showing anything.
            if (notificationInfo.FromCleverTap)
            {
                // Shows the notification first, then records a viewed event for the same payload.
                CleverTapAPI.CreateNotification(this, bundle);
                CleverTapAPI.GetDefaultInstance(Application.Context).PushNotificationViewedEvent(bundle);
            }
        }

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);

            var deviceToken = Xamarin.Essentials.Preferences.Get("SushiDeviceToken", "");

            // A token equal to the stored one skips both the save and the CleverTap push.
            if (deviceToken != token)
            {
                Xamarin.Essentials.Preferences.Set("SushiDeviceToken", token);
                CleverTapAPI.GetDefaultInstance(Application.Context).PushFcmRegistrationId(token, true);
            }

            // Runs on every token callback, including when the token is unchanged.
            ToKeepGoogleAdsIdentifier();
        }

        private void ToKeepGoogleAdsIdentifier()
        {
            // Logs only when CleverTap's debug level equals Debug, and does nothing otherwise.
            if (CleverTapAPI.DebugLevel == CleverTapAPI.LogLevel.Debug.IntValue())
            {
                // Any exception while reading the IDs is swallowed, so token handling continues
                // unaffected.
                try
                {
                    string androidId = Android.Provider.Settings.Secure.GetString(ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                    AdvertisingIdClient.Info idInfo = AdvertisingIdClient.GetAdvertisingIdInfo(Application.Context);
                    Log.Info("tunaroll.loyalt", $"Android ID: {androidId}, AAID: {idInfo.Id}, IsLimitAdTrackingEnabled: {idInfo.IsLimitAdTrackingEnabled}");
                }
                catch
                {
                }
            }
        }
    }
}
