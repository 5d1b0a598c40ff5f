/*
 * Drives phone events through Device.Run, each call on a fresh phone with no CRM, and checks the
 * printed lines, mostly filtered by prefix. Landings keeps only the portal loads that carry a
 * 14-digit t and a qdata value, and URL-decodes that qdata, so landings compare as JSON text.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace ZenmeLia.Tests
{
    /// <summary>Jobs 16 to 22: back, file upload, notifications, links, tokens and location.</summary>
    public class PhoneTests
    {
        /// <summary>The qdata of each landing page of the portal that the phone loads.</summary>
        static string[] Landings(System.Collections.Generic.List<string> shown) => shown
            .Select(l => Regex.Match(l, "^webview: load https://member\\.loyalty\\.example\\?app=mobile&v=1\\.3&t=\\d{14}&qdata=(.*)$"))
            .Where(m => m.Success).Select(m => HttpUtility.UrlDecode(m.Groups[1].Value)).ToArray();

        [Fact]
        public void Back_StepsBackNotPastLandingPageThenLeaves()
        {
            // Two pages deep: the first back reloads /a, the second loads the plain portal URL
            // with only app and v, and the third finishes the activity.
            var shown = Device.Run("go https://member.loyalty.example/a", "go https://member.loyalty.example/b", "back", "back", "back");
            Assert.Equal(new[] { "webview: load https://member.loyalty.example/a", "webview: load https://member.loyalty.example?app=mobile&v=1.3", "activity: finish" },
                shown.SkipWhile(l => !l.EndsWith("/b")).Skip(1));

            // Once a notification has opened a landing page, back from /a finishes the activity
            // rather than reloading that landing.
            var landed = Device.Run("onesignal {\"page\":\"rewards\"}", "go https://member.loyalty.example/a", "go https://member.loyalty.example/b", "back", "back");
            Assert.Equal(new[] { "webview: load https://member.loyalty.example/a", "activity: finish" }, landed.SkipWhile(l => !l.EndsWith("/b")).Skip(1));

            // With no sendTo, shareApp leaves the web view page, and back from there returns to it
            // without leaving the app.
            var referPage = Device.Run("js shareApp {\"countryCode\":\"60\",\"referrer\":\"011\",\"messageTemplate\":\"{0}\"}", "back", "screen");
            Assert.DoesNotContain("activity: finish", referPage);
            Assert.Contains("screen: WebViewPage", referPage);
        }

        [Fact]
        public void FileUpload_HandsPickedOrCapturedImageAndNothingOnCancel()
        {
            // A pick hands its content URI on unchanged, an ok with no data hands over the
            // captured camera file, and a cancel hands over null. The last cancel has no open
            // request, so exactly three files lines appear.
            var shown = Device.Run("file", "result ok content://media/external/images/media/7", "file", "result ok", "file", "result cancel", "result cancel");
            Assert.Contains("permission: android.permission.CAMERA Granted", shown);
            Assert.Equal(3, shown.Count(l => l == "activity: start android.intent.action.CHOOSER"));
            var files = shown.Where(l => l.StartsWith("webview: files")).ToArray();
            Assert.Equal(3, files.Length);
            Assert.Equal("webview: files content://media/external/images/media/7", files[0]);
            Assert.Matches("^webview: files file:///.*/Pictures/norvitia/IMG_\\d+\\.jpg$", files[1]);
            Assert.Equal("webview: files null", files[2]);

            // With the camera refused, no chooser starts, but the page is still answered with
            // null, so it is not left waiting.
            var refused = Device.Run("deny CAMERA", "file");
            Assert.Contains("toast: Please grant the camera and storage permissions.", refused);
            Assert.DoesNotContain(refused, l => l.StartsWith("activity: start"));
            Assert.Contains("webview: files null", refused);
        }

        [Fact]
        public void OneSignalOpened_OpensPortalWithDataAsFlatStrings()
        {
            // The number 5 arrives as the string "5". The second notification, whose id is null,
            // leads to no portal load at all.
            var shown = Device.Run("onesignal {\"page\":\"rewards\",\"id\":5}", "onesignal {\"page\":\"news\",\"id\":null}");
            Assert.Equal(new[] { "{\"page\":\"rewards\",\"id\":\"5\"}" }, Landings(shown));
        }

        [Fact]
        public void DeepLink_OpensPortalWithItsQueryAtLaunchOrWhileOpen()
        {
            // Query pairs become JSON properties. A link with no query loads nothing, and a key
            // with no value, like share, is dropped.
            var shown = Device.Run("intent norvitiamy://open?page=rewards&code=AB12", "intent norvitiamy://open", "intent norvitiamy://open?page=news&share");
            Assert.Equal(new[] { "{\"page\":\"rewards\",\"code\":\"AB12\"}", "{\"page\":\"news\"}" }, Landings(shown));

            // No events: the deep link is the launch argument alone.
            var launched = Device.RunOn(Device.NewPhone(), Device.NoCrm, "norvitiamy://open?page=rewards&code=AB12");
            Assert.Equal(new[] { "{\"page\":\"rewards\",\"code\":\"AB12\"}" }, Landings(launched));
        }

        [Fact]
        public void FcmMessage_ShowsMarketingPushOnlyAndTapOpensItsPage()
        {
            // Only the message with ct_push=1 is shown and reported as viewed. Its tap lands with
            // the page key only, without ct_push or nt.
            var shown = Device.Run("fcm {\"nt\":\"Other\",\"page\":\"news\"}", "notification", "fcm {\"ct_push\":\"1\",\"nt\":\"Hi\",\"page\":\"rewards\"}", "notification");
            Assert.Equal(new[] { "notification: ct_push=1 nt=Hi page=rewards", "clevertap: PushNotificationViewedEvent" },
                shown.Where(l => l.StartsWith("notification:") || l.StartsWith("clevertap: PushNotification")));
            Assert.Equal(new[] { "{\"page\":\"rewards\"}" }, Landings(shown));
        }

        [Fact]
        public void FcmToken_IsRegisteredOnlyWhenItChanges()
        {
            // The repeated T1 is registered once, so two registrations in all.
            var shown = Device.Run("token T1", "token T1", "token T2");
            Assert.Equal(new[] { "clevertap: PushFcmRegistrationId T1 True", "clevertap: PushFcmRegistrationId T2 True" },
                shown.Where(l => l.StartsWith("clevertap: PushFcmRegistrationId")));
        }

        [Fact]
        public void LocationOnResume_GivesFirstFixToGeofencesThenStops()
        {
            // Expected trace: 3.1 after the first resume is not sent, 3.2 after the second resume
            // is, 3.3 under that same resume is not, and 3.4 after the third resume is.
            var shown = Device.Run("resume", "gps 3.1 101.1", "js getUserLocation cb", "resume", "gps 3.2 101.2", "gps 3.3 101.3", "resume", "gps 3.4 101.4");
            Assert.Equal(new[] { "clevertap: SetLocationForGeofences 3.2 101.2", "clevertap: SetLocationForGeofences 3.4 101.4" },
                shown.Where(l => l.StartsWith("clevertap: SetLocationForGeofences")));
        }
    }
}
