/*
 * Checks the portal side end to end: the start-up services, page events, and each bridge callback
 * the page calls with "js name argument". Most runs use a fresh phone with no CRM; the start test
 * reuses one phone across two runs to see stored identity restored.
 */
using System.Linq;
using Xunit;

namespace ZenmeLia.Tests
{
    /// <summary>Jobs 1 to 12: the start, the page events and the portal's bridge callbacks.</summary>
    public class PortalTests
    {
        /// <summary>
        /// Landing loads add t and qdata to this URL, so exact matches on it find only plain portal
        /// loads.
        /// </summary>
        const string Portal = "webview: load https://member.loyalty.example?app=mobile&v=1.3";

        [Fact]
        public void Start_ShowsPortalWithServicesAndRestoresSavedLinkIdentity()
        {
            // One phone across both runs, so the second run sees what the first stored.
            var phone = Device.NewPhone();
            var first = Device.RunOn(phone, Device.NoCrm, null, "js setUser U123");
            Assert.Contains(Portal, first);
            Assert.Contains("clevertap: CreateNotificationChannel General General", first);
            Assert.Contains("clevertap: InitializeInbox", first);
            Assert.Contains("onesignal: init YOUR_ONESIGNAL_APP_ID", first);
            Assert.Contains("branch: Init YOUR_BRANCH_KEY", first);
            // Exactly one SetIdentity in the first run: an empty phone restores nothing at start.
            Assert.Equal(new[] { "branch: SetIdentity U123" }, first.Where(l => l.StartsWith("branch: SetIdentity")));

            var second = Device.RunOn(phone, Device.NoCrm, null);
            // The restored identity is set before the portal loads.
            Assert.True(second.IndexOf("branch: SetIdentity U123") < second.IndexOf(Portal));
        }

        [Fact]
        public void PageEvents_SendEventOfPagesWithEventQueryOnly()
        {
            // The first URL carries an event, with id ahead of eventname; the second carries none.
            var shown = Device.Run(
                "go https://member.loyalty.example/rewards?id=3&eventname=ViewRewards&eventalias=Rewards&eventdescription=Seen&tier=gold",
                "go https://member.loyalty.example/plain?id=4");

            // Started and finished each send it; only the pairs after the event's own count as properties.
            Assert.Equal(2, shown.Count(l => l == "clevertap: PushEvent ViewRewards tier=gold"));
            // Branch takes alias and description from eventalias and eventdescription, and gets
            // the pairs after the event as JSON; id, which came before, is left out.
            Assert.Equal(2, shown.Count(l => l == "branch: SendEvent ViewRewards alias=Rewards description=Seen {\"tier\":\"gold\"}"));
            // Four lines in all, two per service, so the page with no event query sends nothing.
            Assert.Equal(4, shown.Count(l => l.StartsWith("clevertap: PushEvent") || l.StartsWith("branch: SendEvent")));
        }

        [Fact]
        public void OpenUrl_OpensUrlLessItsEventPart()
        {
            // The URL is cut at eventname, and the pairs from there on go into the event; a URL
            // with no event part opens unchanged.
            var shown = Device.Run("js openUrl https://shop.example/item?x=1&eventname=Shop&color=red", "js openUrl https://shop.example/plain?x=1");
            Assert.Contains("clevertap: PushEvent Shop color=red", shown);
            Assert.Contains("launcher: open https://shop.example/item?x=1", shown);
            Assert.Contains("launcher: open https://shop.example/plain?x=1", shown);
        }

        [Fact]
        public void Cookies_AreKeptAndHandedToThePageCallback()
        {
            // Before any cookies are set, the callback receives an empty JSON string.
            var shown = Device.Run("js getCookies before", "js setCookies sid=1; u=2", "js getCookies cb");
            Assert.Contains("webview: js before(\"\")", shown);
            Assert.Contains("webview: js cb(\"sid=1; u=2\")", shown);
        }

        [Fact]
        public void SetUser_SetsLinkIdentityAndEmptyLogsOut()
        {
            // setUser with no id logs out.
            var shown = Device.Run("js setUser U1", "js setUser");
            Assert.Equal(new[] { "branch: SetIdentity U1", "branch: Logout" }, shown.Where(l => l.StartsWith("branch: SetIdentity") || l == "branch: Logout"));
        }

        [Fact]
        public void Login_SendsDobAsLocalMidnightAndDropsBadDobFromMarketingOnly()
        {
            // Midnight 1990-05-15 UTC is 642729600000 ms; eight hours earlier gives 642700800000.
            // The DOB in day/month/year form is left out of CleverTap, but Branch still gets the
            // raw JSON.
            var shown = Device.Run("js CT_Login {\"Name\":\"Ann\",\"DOB\":\"1990-05-15\"}", "js CT_Login {\"Name\":\"Bo\",\"DOB\":\"15/05/1990\"}");
            // The device runs in UTC+8: 1990-05-15T00:00+08:00.
            Assert.Contains("clevertap: OnUserLogin Name=Ann DOB=Date(642700800000)", shown);
            Assert.Contains("branch: SendEvent LOGIN alias=Login description=Return user login {\"Name\":\"Ann\",\"DOB\":\"1990-05-15\"}", shown);
            Assert.Contains("clevertap: OnUserLogin Name=Bo", shown);
            Assert.Contains("branch: SendEvent LOGIN alias=Login description=Return user login {\"Name\":\"Bo\",\"DOB\":\"15/05/1990\"}", shown);
        }

        [Fact]
        public void UpdateProfile_FollowsTheDobRule()
        {
            // Month 13 is not a date, so that DOB is dropped and City alone is pushed.
            var shown = Device.Run("js CT_UpdateProfile {\"Name\":\"Ann\",\"DOB\":\"1990-05-15\"}", "js CT_UpdateProfile {\"City\":\"KL\",\"DOB\":\"1990-13-01\"}");
            Assert.Contains("clevertap: PushProfile Name=Ann DOB=Date(642700800000)", shown);
            Assert.Contains("clevertap: PushProfile City=KL", shown);
        }

        [Fact]
        public void UserEvent_GoesToTheServicesItsNameSays()
        {
            // COMPLETE_REGISTRATION goes to Branch only, with empty alias and description. Login
            // and Sign Up go to CleverTap only. Any other name goes to both, with eventalias and
            // eventdescription taken out of the properties.
            var shown = Device.Run(
                "js CT_UserEvent {\"eventname\":\"COMPLETE_REGISTRATION\",\"a\":\"1\"}",
                "js CT_UserEvent {\"eventname\":\"Login\",\"a\":\"2\"}",
                "js CT_UserEvent {\"eventname\":\"Sign Up\",\"a\":\"3\"}",
                "js CT_UserEvent {\"eventname\":\"Buy\",\"eventalias\":\"B\",\"eventdescription\":\"D\",\"a\":\"4\"}");
            Assert.Equal(new[]
            {
                "branch: SendEvent COMPLETE_REGISTRATION alias= description= {\"a\":\"1\"}",
                "clevertap: PushEvent Login a=2",
                "clevertap: PushEvent Sign Up a=3",
                "clevertap: PushEvent Buy a=4",
                "branch: SendEvent Buy alias=B description=D {\"a\":\"4\"}",
            }, shown.Where(l => l.StartsWith("clevertap: PushEvent") || l.StartsWith("branch: SendEvent")));
        }

        [Fact]
        public void InboxAndChannels_AreShownAndMadeOneAKey()
        {
            // The inbox tab colour is #ee1c3b, and each key and value pair becomes a channel id
            // and name.
            var shown = Device.Run("js CT_ShowInbox", "js CT_PushChannel {\"promo\":\"Promotions\",\"news\":\"News\"}");
            Assert.Contains("clevertap: ShowAppInbox tab=#ee1c3b", shown);
            Assert.Contains("clevertap: CreateNotificationChannel promo Promotions", shown);
            Assert.Contains("clevertap: CreateNotificationChannel news News", shown);
        }

        [Fact]
        public void OpenWaze_StartsViewIntentToNavigate()
        {
            var shown = Device.Run("js openWaze 3.1390,101.6869");
            Assert.Contains("activity: start android.intent.action.VIEW https://waze.com/ul?ll=3.1390,101.6869&navigate=yes", shown);
        }

        [Fact]
        public void Ids_AreHandedBackToThePage()
        {
            // Both ids are 36 characters of hex digits and dashes; tracking authorization is the
            // JSON true.
            var shown = Device.Run("js getOneSignalUserID push", "js getAdId ad", "js getTrackingAuthorization tracking");
            Assert.Contains(shown, l => System.Text.RegularExpressions.Regex.IsMatch(l, "^webview: js push\\(\"[0-9a-f-]{36}\"\\)$"));
            Assert.Contains(shown, l => System.Text.RegularExpressions.Regex.IsMatch(l, "^webview: js ad\\(\"[0-9a-f-]{36}\"\\)$"));
            Assert.Contains("webview: js tracking(true)", shown);
        }

        [Fact]
        public void UserLocation_HandsBackPositionOrZerosWhenRefused()
        {
            // The fix reaches the page as a JSON array of latitude and longitude.
            var granted = Device.Run("gps 3.139 101.687", "js getUserLocation cb");
            Assert.Contains("webview: js cb([3.139,101.687])", granted);

            // When location is refused, the page still gets an answer: zeros after a toast.
            var refused = Device.Run("deny ACCESS_FINE_LOCATION", "gps 3.139 101.687", "js getUserLocation cb");
            Assert.Contains("toast: Please grant the location permissions.", refused);
            Assert.Contains("webview: js cb([0.0,0.0])", refused);
        }
    }
}
