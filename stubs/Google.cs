// Stand-in for Google services on the phone and the current-activity plugin: FCM messages and tokens
// delivered to the app's messaging service, fused location updates from the phone's fixes, the ad id
// (made once per phone, kept) and the current activity.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Stubs;

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(IDictionary<string, string> data) => Data = data;
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
    }
}

namespace Firebase.Iid
{
    public interface IInstanceIdResult
    {
        string Token { get; }
    }

    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public Android.Gms.Tasks.Task GetInstanceId() => new Android.Gms.Tasks.Task(new InstanceIdResult());

        class InstanceIdResult : IInstanceIdResult
        {
            public string Token => Phone.Id("fcmtoken");
        }
    }
}

namespace Android.Gms.Tasks
{
    public class Task
    {
        public Task(object result) => Result = result;
        public object Result { get; }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static Task<T> AsAsync<T>(this Android.Gms.Tasks.Task task) => System.Threading.Tasks.Task.FromResult((T)task.Result);
    }
}

namespace Android.Gms.Location
{
    using Xamarin.Essentials;

    public class LocationAvailability { }

    /// <summary>
    /// This holds Xamarin.Essentials locations, where Google Play services gives
    /// Android.Locations.Location.
    /// </summary>
    public class LocationResult
    {
        public LocationResult(IList<Location> locations) => Locations = locations;
        public IList<Location> Locations { get; }
    }

    public class LocationCallback
    {
        public virtual void OnLocationAvailability(LocationAvailability locationAvailability) { }
        public virtual void OnLocationResult(LocationResult result) { }
    }

    public class LocationRequest
    {
        public const int PriorityHighAccuracy = 100;

        public int Priority { get; private set; }
        public long Interval { get; private set; }
        public long FastestInterval { get; private set; }

        public LocationRequest SetPriority(int priority)
        {
            Priority = priority;
            return this;
        }
        public LocationRequest SetInterval(long millis)
        {
            Interval = millis;
            return this;
        }
        public LocationRequest SetFastestInterval(long millis)
        {
            FastestInterval = millis;
            return this;
        }
    }

    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Activity activity) => new FusedLocationProviderClient();
    }

    /// <summary>Hands each fix of the phone's to the callbacks asked for, on the main thread.</summary>
    public class FusedLocationProviderClient
    {
        readonly Dictionary<LocationCallback, Action<Location>> listeners = new Dictionary<LocationCallback, Action<Location>>();

        /// <summary>
        /// The request's priority, its intervals and the looper are ignored, and each fix is posted
        /// as soon as it is set. The fused provider limits updates to the request's intervals.
        /// </summary>
        public System.Threading.Tasks.Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback, object looper)
        {
            listeners[callback] = fix => Phone.Post(() => callback.OnLocationResult(new LocationResult(new[] { fix })));
            Phone.FixReceived += listeners[callback];
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public System.Threading.Tasks.Task RemoveLocationUpdatesAsync(LocationCallback callback)
        {
            if (listeners.Remove(callback, out var listener))
                Phone.FixReceived -= listener;
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}

namespace Google.Ads.Identifier
{
    public static class AdvertisingIdClient
    {
        public static Info GetAdvertisingIdInfo(Context context) => new Info();

        public class Info
        {
            public string Id => Phone.Id("adid");
            /// <summary>
            /// This is fixed to false, whereas the real client reads the user's ad tracking
            /// setting.
            /// </summary>
            public bool IsLimitAdTrackingEnabled => false;
        }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; private set; }

        /// <summary>
        /// The activity is set only here. The plugin also follows activity changes through
        /// lifecycle callbacks.
        /// </summary>
        public void Init(Activity activity, Android.OS.Bundle bundle) => Activity = activity;
    }
}
