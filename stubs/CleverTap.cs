// Stand-in for the CleverTap marketing service: profile, login, events, channels, inbox, token and
// geofence location are shown. It knows its own pushes by the marker key "ct_push" (the stand-in's own),
// shows them as notifications and raises CTPushNotification when the user taps one.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Com.Clevertap.Android.Sdk.Pushnotification;
using Stubs;

namespace Com.Clevertap.Android.Sdk
{
    public interface ICTInboxListener
    {
        void InboxDidInitialize();
        void InboxMessagesDidUpdate();
    }

    public interface IInboxMessageButtonListener
    {
        void OnInboxButtonClick(IDictionary<string, string> p0);
    }

    public interface IInAppNotificationButtonListener
    {
        void OnInAppButtonClick(IDictionary<string, string> p0);
    }

    public class CTInboxStyleConfig
    {
        public string TabBackgroundColor { get; set; }
    }

    public class NotificationInfo
    {
        public bool FromCleverTap { get; set; }
    }

    public class CleverTapAPI
    {
        public const string Marker = "ct_push";

        static CleverTapAPI defaultInstance;

        public static int DebugLevel { get; }

        public event EventHandler<CTPushNotificationEventArgs> CTPushNotification;

        public ICTInboxListener CTNotificationInboxListener { get; set; }
        public string CleverTapAttributionIdentifier => Phone.Id("clevertap");

        public static CleverTapAPI GetDefaultInstance(Context context)
        {
            if (defaultInstance == null)
            {
                defaultInstance = new CleverTapAPI();
                Show("GetDefaultInstance");
            }
            return defaultInstance;
        }

        public static void CreateNotificationChannel(Context context, string channelId, string channelName, string channelDescription, int importance, bool showBadge) =>
            Show($"CreateNotificationChannel {channelId} {channelName}");

        public static NotificationInfo GetNotificationInfo(Bundle extras) => new NotificationInfo { FromCleverTap = extras.Values.ContainsKey(Marker) };

        public static void CreateNotification(Context context, Bundle extras)
        {
            Phone.Show("notification: " + string.Join(" ", extras.Values.Select(v => $"{v.Key}={v.Value}")));
            // No Android notification is posted. The tap is kept in Phone.Notification, so a
            // second push replaces the first one's tap, while the CleverTap SDK posts each push as
            // its own notification.
            Phone.Notification = () => defaultInstance.CTPushNotification?.Invoke(defaultInstance,
                new CTPushNotificationEventArgs { P0 = extras.Values.ToDictionary(v => v.Key, v => (object)v.Value) });
        }

        public void EnableDeviceNetworkInfoReporting(bool value) => Show("EnableDeviceNetworkInfoReporting " + value);
        public void PushProfile(IDictionary<string, Java.Lang.Object> profile) => Show("PushProfile " + Format(profile));
        public void OnUserLogin(IDictionary<string, Java.Lang.Object> profile) => Show("OnUserLogin " + Format(profile));
        public void PushEvent(string eventName, IDictionary<string, Java.Lang.Object> eventActions) => Show($"PushEvent {eventName} {Format(eventActions)}");
        public void PushFcmRegistrationId(string fcmId, bool register) => Show($"PushFcmRegistrationId {fcmId} {register}");
        public void PushNotificationViewedEvent(Bundle extras) => Show("PushNotificationViewedEvent");
        public void ShowAppInbox(CTInboxStyleConfig styleConfig) => Show("ShowAppInbox tab=" + styleConfig.TabBackgroundColor);
        /// <summary>
        /// Both button listeners are dropped here, so inbox and in-app button taps never reach the
        /// app. The CleverTap SDK keeps the listener and calls it when a button is tapped.
        /// </summary>
        public void SetInboxMessageButtonListener(IInboxMessageButtonListener listener) { }
        public void SetInAppNotificationButtonListener(IInAppNotificationButtonListener listener) { }
        public void SetLocationForGeofences(Xamarin.Essentials.Location location, int sdkVersion) =>
            Show($"SetLocationForGeofences {location.Latitude} {location.Longitude}");

        public void InitializeInbox()
        {
            Show("InitializeInbox");
            CTNotificationInboxListener?.InboxDidInitialize();
        }

        static void Show(string call) => Phone.Show("clevertap: " + call);

        static string Format(IDictionary<string, Java.Lang.Object> values) => string.Join(" ", values.Select(v => $"{v.Key}={v.Value}"));

        public class LogLevel
        {
            readonly int value;

            LogLevel(int value) => this.value = value;

            public static LogLevel Debug { get; } = new LogLevel(3);
            public int IntValue() => value;
        }
    }
}

namespace Com.Clevertap.Android.Sdk.Pushnotification
{
    public class CTPushNotificationEventArgs : EventArgs
    {
        public IDictionary<string, object> P0 { get; set; }
    }
}
