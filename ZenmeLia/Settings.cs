/*
 * Holds app-wide constants: identifiers, web entry URLs, the CRM base URL, and the relative step
 * paths that CRMAPIServices appends to that base by plain concatenation. CRMAPIURL is read once,
 * when the class is first used, and any override must end with a slash like the default.
 */
using Xamarin.Forms;

namespace ZenmeLia
{
    public class Settings
    {
        public const string AppName = "ZenmeLia";
        public const string OneSignalID = "YOUR_ONESIGNAL_APP_ID";
        public const string CosmoseApiKey = "YOUR_COSMOSE_API_KEY";

        public const string WebURL = "https://member.loyalty-portal.example?app=mobile&v=1.3";

        /// <summary>
        /// The {0} and {1} slots are meant for string.Format, and the fixed query parameters before
        /// them stay as written.
        /// </summary>
        public const string NotificationUrl = "https://member.loyalty-portal.example?app=mobile&v=1.3&t={0}&qdata={1}";


        // The CRMAPIURL environment variable points the app at another CRM, such as a stand-in on this machine.
        public static readonly string CRMAPIURL = System.Environment.GetEnvironmentVariable("CRMAPIURL") ?? "https://studio.loyalty-portal.example/api2/LoyaltyService.svc/";
        /// <summary>
        /// HTTP verbs that RESTData assigns directly to request.Method.
        /// </summary>
        public const string POST = "POST";
        public const string GET = "GET";

        //Restful Service Steps
        public const string SaveReferral = "SaveReferral";
        public const string CheckShortcode = "CheckShortcode/{0}"; //after URL, string parameter is passed that's why return string is merged with URL
        public const string RefereeClick = "RefereeClick/{0}"; //after URL, string parameter is passed that's why return string is merged with URL
        public const string SaveUserActivity = "SaveUserActivity";
    }
}
