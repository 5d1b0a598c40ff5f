// Stand-in for the phone side of Xamarin.Essentials (the served package is reference-only and throws):
// preferences kept in a file of the phone's, a launcher that shows what it opens, permissions asked
// of the phone through the activity, and the phone's last location fix.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using Stubs;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        static Activity activity;
        static int nextRequestCode = 1000;
        static readonly Dictionary<int, TaskCompletionSource<bool>> requests = new Dictionary<int, TaskCompletionSource<bool>>();

        public static void Init(Activity activity, Bundle bundle) => Platform.activity = activity;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requests.Remove(requestCode, out var request))
                request.SetResult(grantResults.All(r => r == Permission.Granted));
        }

        internal static Task<bool> RequestPermissions(string[] permissions)
        {
            var request = new TaskCompletionSource<bool>();
            var requestCode = nextRequestCode++;
            requests[requestCode] = request;
            ActivityCompat.RequestPermissions(activity, permissions, requestCode);
            return request.Task;
        }

        internal static bool IsGranted(string permission) => activity.CheckSelfPermission(permission) == Permission.Granted;
    }

    public static class Preferences
    {
        public static string Get(string key, string defaultValue) =>
            Phone.LoadPreferences().TryGetValue(key, out var value) ? value : defaultValue;

        public static void Set(string key, string value)
        {
            var preferences = Phone.LoadPreferences();
            preferences[key] = value;
            Phone.SavePreferences(preferences);
        }
    }

    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(string uri)
        {
            Phone.Show("launcher: open " + uri);
            // This always reports success without opening anything. Xamarin.Essentials starts the
            // matching activity and gives false when no app can handle the uri.
            return Task.FromResult(true);
        }

        public static Task<bool> TryOpenAsync(Uri uri) => TryOpenAsync(uri.OriginalString);
    }

    /// <summary>
    /// There are only three statuses here. The Xamarin.Essentials enum also has Disabled and
    /// Restricted.
    /// </summary>
    public enum PermissionStatus { Unknown, Denied, Granted }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
        }

        /// <summary>A permission made of the Android permissions it needs.</summary>
        public class BasePlatformPermission : BasePermission
        {
            readonly string[] required;

            protected BasePlatformPermission(params string[] required) =>
                this.required = required.Select(p => "android.permission." + p).ToArray();

            public override Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(required.All(Platform.IsGranted) ? PermissionStatus.Granted : PermissionStatus.Denied);

            public override async Task<PermissionStatus> RequestAsync() =>
                await Platform.RequestPermissions(required) ? PermissionStatus.Granted : PermissionStatus.Denied;
        }

        public class Camera : BasePlatformPermission { public Camera() : base("CAMERA") { } }
        public class ContactsRead : BasePlatformPermission { public ContactsRead() : base("READ_CONTACTS") { } }
        public class LocationWhenInUse : BasePlatformPermission { public LocationWhenInUse() : base("ACCESS_COARSE_LOCATION", "ACCESS_FINE_LOCATION") { } }
        public class StorageRead : BasePlatformPermission { public StorageRead() : base("READ_EXTERNAL_STORAGE") { } }
        public class StorageWrite : BasePlatformPermission { public StorageWrite() : base("WRITE_EXTERNAL_STORAGE") { } }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// This hands back the phone's fix without checking any permission. Xamarin.Essentials
        /// first checks the location permission and throws PermissionException when it is not
        /// granted.
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Phone.Fix);
    }
}
