/*
 * Checks referrals: shareApp with sendTo goes straight to the CRM and WhatsApp, and shareApp
 * without it opens a contact list page. Runs that need a code use the live CRM server from
 * Device.Crm; the others use the unreachable address, to see the error alert. The last test calls
 * the CRM services in process.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using ZenmeLia.Services;

namespace ZenmeLia.Tests
{
    /// <summary>Jobs 13 to 15 and 23: referrals through the CRM stand-in, to WhatsApp.</summary>
    public class ReferralTests
    {
        /// <summary>
        /// With no sendTo, this opens the contact list page.
        /// </summary>
        const string Share = "js shareApp {\"countryCode\":\"60\",\"referrer\":\"0111111111\",\"messageTemplate\":\"Join with my code {0}\"}";

        [Fact]
        public void ShareTo_NormalisesNumberAndOpensWhatsAppWithCrmCode()
        {
            const string share = "js shareApp {\"sendTo\":\"012-345 6789\",\"countryCode\":\"60\",\"referrer\":\"+60 11-111 1111\",\"messageTemplate\":\"Join with my code {0}\"}";
            // The same pair is shared twice against the live CRM.
            var shown = Device.RunOn(Device.NewPhone(), Device.Crm, null, share, share);
            // 012-345 6789 loses its leading 0 and separators and gains 60, giving 60123456789;
            // the template's {0} gets a six-character code, and spaces encode as +.
            Assert.Matches("^launcher: open https://wa.me/60123456789\\?text=Join\\+with\\+my\\+code\\+[A-Z0-9]{6}$", shown.Single(l => l.StartsWith("launcher:")));
            // The second share of the same pair is refused, so only one launcher line appears.
            Assert.Contains("alert: Error: This friend has already been referred.", shown);

            Assert.Contains("alert: Error: Sorry, an error has occured.", Device.Run(share));
            // An empty template sends nothing and shows no error.
            var noTemplate = Device.RunOn(Device.NewPhone(), Device.Crm, null, share.Replace("Join with my code {0}", ""));
            Assert.DoesNotContain(noTemplate, l => l.StartsWith("launcher:") || l.StartsWith("alert:"));
        }

        [Fact]
        public void ShareWithoutSendTo_ListsPhoneContactsByNameOnceEach()
        {
            // Bob added twice is listed once, and Ann comes first though added later; white marks
            // a row as unselected.
            var shown = Device.Run("contact Bob Tan;+60 13-222 3333", "contact Ann Lee;012-345 6789", "contact Bob Tan;+60 13-222 3333", Share, "screen");
            Assert.Contains("permission: android.permission.READ_CONTACTS Granted", shown);
            Assert.Equal(new[]
            {
                "screen: Refer a Friend",
                "row 0: Ann Lee | 012-345 6789 | #FFFFFFFF",
                "row 1: Bob Tan | +60 13-222 3333 | #FFFFFFFF",
            }, shown.SkipWhile(l => !l.StartsWith("screen:")));

            // Contacts refused: a toast, and the app stays on the web view page.
            var refused = Device.Run("deny READ_CONTACTS", "contact Ann Lee;012-345 6789", Share, "screen");
            Assert.Contains("toast: Please grant the contacts permissions.", refused);
            Assert.Contains("screen: WebViewPage", refused);
        }

        [Fact]
        public void ReferPage_SearchesSelectsAndSendsThenReturnsToPortal()
        {
            // Expected trace: bob filters by name, 0001 by number, and an empty search restores
            // both. The first tap 1 selects Bob (#FFEE1C3B), the second unselects him, so the
            // first SEND has no one to send to. Then tap 0 selects Ann and SEND goes out.
            var shown = Device.RunOn(Device.NewPhone(), Device.Crm, null, "contact Ann Lee;012-555 0001", "contact Bob Tan;+60 12-555 0002", Share,
                "type bob", "screen", "type 0001", "screen", "type", "tap 1", "screen", "tap 1", "toolbar SEND", "screen", "tap 0", "toolbar SEND", "screen");
            // Take(10) covers the four screens: 2, 2, 3 and 3 lines.
            var screens = string.Join("\n", shown.SkipWhile(l => !l.StartsWith("screen:")));
            Assert.Equal(string.Join("\n",
                "screen: Refer a Friend",
                "row 0: Bob Tan | +60 12-555 0002 | #FFFFFFFF",
                "screen: Refer a Friend",
                "row 0: Ann Lee | 012-555 0001 | #FFFFFFFF",
                "screen: Refer a Friend",
                "row 0: Ann Lee | 012-555 0001 | #FFFFFFFF",
                "row 1: Bob Tan | +60 12-555 0002 | #FFEE1C3B",
                // Bob tapped again is unselected, so that SEND has no one to send to.
                "screen: Refer a Friend",
                "row 0: Ann Lee | 012-555 0001 | #FFFFFFFF",
                "row 1: Bob Tan | +60 12-555 0002 | #FFFFFFFF"), string.Join("\n", screens.Split('\n').Take(10)));
            // 012-555 0001 becomes 60125550001, and the web view page follows the send.
            Assert.Matches("\nlauncher: open https://wa.me/60125550001\\?text=Join\\+with\\+my\\+code\\+[A-Z0-9]{6}\nscreen: WebViewPage\n", screens);
            // Only Ann's send opened a link.
            Assert.Single(shown, l => l.StartsWith("launcher:"));
        }

        [Fact]
        public void ReferPage_CrmErrorShowsAlertThenReturnsToPortal()
        {
            // No CRM here, so SEND fails; the refer page stays until ok dismisses the alert.
            var shown = Device.Run("contact Ann Lee;012-345 6789", Share, "tap 0", "toolbar SEND", "screen", "ok", "screen");
            Assert.Equal(new[] { "alert: Error: Sorry, an error has occured.", "screen: Refer a Friend" },
                shown.SkipWhile(l => !l.StartsWith("alert:")).Where(l => !l.StartsWith("row")).Take(2));
            Assert.Equal("screen: WebViewPage", shown[shown.Count - 2]);
        }

        [Fact]
        public async System.Threading.Tasks.Task CrmApi_CallsReachTheCrm()
        {
            // Set in the test process itself, so the in-process CRMAPIServices calls reach the
            // server that Crm starts.
            Environment.SetEnvironmentVariable("CRMAPIURL", Device.Crm);
            var saved = await CRMAPIServices.SaveReferral(new ReferralInfo { ReferrerNo = "60100000001", RefereeNo = "60100000002" });
            Assert.True(saved.success);
            // The new record name is the short code used by the next calls.
            var code = saved.data.RecordName;

            Assert.True((await CRMAPIServices.CheckShortcode(code)).success);
            // An unknown code fails with a non-empty error.
            var unknown = await CRMAPIServices.CheckShortcode("NOCODE");
            Assert.False(unknown.success);
            Assert.False(string.IsNullOrEmpty(unknown.data.error));
            Assert.True((await CRMAPIServices.RefereeClick(code)).success);
            // Only that the call completes is checked.
            await CRMAPIServices.SaveUserActivity(new UserActivityInfo { Id = "U1", Activity = "Login" });

            // Without RefereeNo the save fails, yet RecordName still holds text.
            var missing = await CRMAPIServices.SaveReferral(new ReferralInfo { ReferrerNo = "60100000001" });
            Assert.False(missing.success);
            Assert.False(string.IsNullOrEmpty(missing.data.RecordName));
        }
    }
}
