// Stand-in for the OneSignal push service: init shows, the phone's push ids go to IdsAvailable, and a
// notification that the user opens goes to the opened-delegate with its additional data.
using System.Collections.Generic;
using Stubs;

namespace Com.OneSignal
{
    using Com.OneSignal.Abstractions;

    public delegate void IdsAvailableCallback(string playerID, string pushToken);

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public class OneSignal
    {
        NotificationOpened opened;

        public static OneSignal Current { get; } = new OneSignal();

        public Builder StartInit(string appId) => new Builder(this, appId);

        /// <summary>
        /// This clears nothing and only shows the call.
        /// </summary>
        public void ClearAndroidOneSignalNotifications() => Phone.Show("onesignal: ClearAndroidOneSignalNotifications");

        public void IdsAvailable(IdsAvailableCallback callback) => Phone.Post(() => callback(Phone.Id("onesignal"), Phone.Id("pushtoken")));

        /// <summary>The user opens a notification carrying this additional data.</summary>
        public void Open(Dictionary<string, object> additionalData) =>
            opened?.Invoke(new OSNotificationOpenedResult { notification = new OSNotification { payload = new OSNotificationPayload { additionalData = additionalData } } });

        public class Builder
        {
            readonly OneSignal oneSignal;
            readonly string appId;

            internal Builder(OneSignal oneSignal, string appId)
            {
                this.oneSignal = oneSignal;
                this.appId = appId;
            }

            public Builder HandleNotificationOpened(NotificationOpened handler)
            {
                oneSignal.opened = handler;
                return this;
            }

            /// <summary>
            /// This only shows the app id, whereas the OneSignal SDK registers the device for
            /// pushes here.
            /// </summary>
            public void EndInit() => Phone.Show("onesignal: init " + appId);
        }
    }
}

namespace Com.OneSignal.Abstractions
{
    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
    }

    public class OSNotification
    {
        public OSNotificationPayload payload;
    }

    public class OSNotificationPayload
    {
        public Dictionary<string, object> additionalData;
    }
}
