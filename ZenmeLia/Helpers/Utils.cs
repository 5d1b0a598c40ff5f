using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using ZenmeLia.Services;

namespace ZenmeLia.Helpers
{
    public static class Utils
    {
        public static Task SaveUserActivity(string id, string activity)
        {
            return CRMAPIServices.SaveUserActivity(new UserActivityInfo { Id = id, Activity = activity });
        }

        /// <summary>
        /// A deep copy through JSON, so changes to the copy never reach the original.
        /// </summary>
        public static T CloneObject<T>(T source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        /// <summary>
        /// The digits of a phone number, in their order: "+60 12-345" gives "6012345".
        /// </summary>
        public static string ExtractNumber(string text)
        {
            return Regex.Replace(text, "[^0-9]", "");
        }

        /// <summary>
        /// Asks the CRM for the referral code of this referrer and referee. Null when the call fails.
        /// </summary>
        public static async Task<SaveReferralResponse> GenerateShareCode(string referrer, string sendTo)
        {
            try
            {
                return await CRMAPIServices.SaveReferral(new ReferralInfo { ReferrerNo = referrer, RefereeNo = sendTo });
            }
            catch
            {
                return null;
            }
        }

        public static async Task<bool> CheckAndRequestPermissionAsync(Permissions.BasePermission permission)
        {
            var status = await permission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                status = await permission.RequestAsync();
            }
            return status == PermissionStatus.Granted;
        }

        public static Task<Location> GetCurrentPosition()
        {
            return Geolocation.GetLastKnownLocationAsync();
        }
    }
}
