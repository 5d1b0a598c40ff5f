// Stand-in for the CRM web API: SaveReferral, CheckShortcode/{code}, RefereeClick/{code} and
// SaveUserActivity over HttpListener, on the loopback prefix given as the argument. It keeps its
// data in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CrmServer
{
    static class Program
    {
        const string CodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        static readonly Dictionary<string, JObject> referrals = new Dictionary<string, JObject>();
        static readonly Dictionary<string, int> clicks = new Dictionary<string, int>();
        static readonly List<JObject> activities = new List<JObject>();
        static readonly Random random = new Random();

        static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/api2/LoyaltyService.svc/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("listening on " + prefix);
            while (true)
            {
                var context = listener.GetContext();
                var call = context.Request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length).Split('/');
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Console.WriteLine($"{context.Request.HttpMethod} {string.Join("/", call)} {body}");
                var answer = Answer(context.Request.HttpMethod, call, body);
                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(answer?.ToString(Formatting.None) ?? "");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static JObject Answer(string method, string[] call, string body)
        {
            switch (method + " " + call[0])
            {
                case "POST SaveReferral": return SaveReferral(JObject.Parse(body));
                case "GET CheckShortcode" when call.Length == 2:
                    return Result(referrals.ContainsKey(call[1]), new JObject { ["error"] = referrals.ContainsKey(call[1]) ? null : "Invalid code." });
                case "GET RefereeClick" when call.Length == 2:
                    if (!referrals.ContainsKey(call[1]))
                        return Result(false, new JObject { ["error"] = "Invalid code." });
                    clicks[call[1]] = clicks.GetValueOrDefault(call[1]) + 1;
                    return Result(true, new JObject { ["error"] = null });
                case "POST SaveUserActivity":
                    activities.Add(JObject.Parse(body));
                    return Result(true, null);
                default: return null;
            }
        }

        /// <summary>A short code of its own for each referee; a referee is referred once.</summary>
        static JObject SaveReferral(JObject referral)
        {
            var referrer = (string)referral["ReferrerNo"];
            var referee = (string)referral["RefereeNo"];
            if (string.IsNullOrWhiteSpace(referrer) || string.IsNullOrWhiteSpace(referee))
                return Result(false, new JObject { ["ErrId"] = 1, ["RecordName"] = "The referrer's and the friend's numbers are needed." });
            if (referrals.Values.Any(r => (string)r["RefereeNo"] == referee))
                return Result(false, new JObject { ["ErrId"] = 2, ["RecordName"] = "This friend has already been referred." });
            string code;
            do
                code = new string(Enumerable.Range(0, 6).Select(_ => CodeLetters[random.Next(CodeLetters.Length)]).ToArray());
            while (referrals.ContainsKey(code));
            referrals[code] = referral;
            return Result(true, new JObject { ["ErrId"] = 0, ["RecordName"] = code });
        }

        static JObject Result(bool success, JObject data) => new JObject { ["success"] = success, ["data"] = data };
    }
}
