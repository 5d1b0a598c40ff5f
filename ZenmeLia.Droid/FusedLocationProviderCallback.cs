/*
 * Receives fused location results. The first location of a non-empty batch, together with the SDK
 * level, is handed to the activity's CleverTap instance for geofences, and updates are then
 * stopped, so each request yields one fix.
 */
using System.Linq;

using Android.Gms.Location;

namespace ZenmeLia.Droid
{
	public class FusedLocationProviderCallback : LocationCallback
	{
		readonly MainActivity _activity;

		public FusedLocationProviderCallback(MainActivity activity) => _activity = activity;

		public override void OnLocationAvailability(LocationAvailability locationAvailability)
		{

		}

		public override void OnLocationResult(LocationResult result)
		{
			if (result.Locations.Any())
			{
				_activity._cleverTapAPI.SetLocationForGeofences(result.Locations.First(), (int)Android.OS.Build.VERSION.SdkInt);
				_activity.RemoveLocationUpdatesAsync();

			}


		}
	}
}
