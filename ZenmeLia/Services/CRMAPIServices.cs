/*
 * Calls the CRM REST service to save referrals, check shortcodes, record referee clicks and log
 * user activity. Each public method joins Settings.CRMAPIURL with a step path from Settings. It
 * serializes any request object to JSON with Newtonsoft and hands the URL, verb and body to
 * RESTData. The returned body is deserialized into a ResponseCore-based type that carries a
 * success flag and a typed data payload, except in SaveUserActivity, which discards it. Network
 * and status failures reach the caller as exceptions.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZenmeLia.Services
{
    public class CRMAPIServices
    {
        public async static Task<SaveReferralResponse> SaveReferral(ReferralInfo refinfo)
        {
            return Deserialize<SaveReferralResponse>(await RESTData(Settings.CRMAPIURL + Settings.SaveReferral, Settings.POST, Serialize<ReferralInfo>(refinfo)));
        }
        //REFERAL
        public async static Task<CheckShortcodeResponse> CheckShortcode(string shortcode)
        {
            // The shortcode fills the {0} slot of the step, so "AB12" yields the base URL followed
            // by CheckShortcode/AB12, and a GET carries no body.
            return Deserialize<CheckShortcodeResponse>(await RESTData(Settings.CRMAPIURL + string.Format(Settings.CheckShortcode, shortcode), Settings.GET, null));
        }
        //REFERAL
        public async static Task<RefereeClickResponse> RefereeClick(string shortcode)
        {
            return Deserialize<RefereeClickResponse>(await RESTData(Settings.CRMAPIURL + string.Format(Settings.RefereeClick, shortcode), Settings.GET, null));
        }
        public async static Task SaveUserActivity(UserActivityInfo info)
        {
            // Only completion is awaited and the response body is ignored, but a failing call
            // still throws to the caller.
            await RESTData(Settings.CRMAPIURL + Settings.SaveUserActivity, Settings.POST, Serialize<UserActivityInfo>(info));
        }

        #region GenericFunction
        /// <summary>
        /// Sends one request and returns the raw response body as text; every failure is reported
        /// by throwing, never by a special return value.
        /// </summary>
        static async Task<string> RESTData(string url, string method, string reqString)
        {
            DateTime startDate = DateTime.Now;
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Method = method;
            request.ContentType = "application/json;";

            // A body is written only for non-blank input, so GET callers pass null and no request
            // stream is opened.
            if (!string.IsNullOrWhiteSpace(reqString))
            {
                var encoding = new UTF8Encoding();
                byte[] bytes = encoding.GetBytes(reqString);
                // The declared length is the UTF-8 byte count, not the character count: a body
                // containing one é counts that character as two bytes.
                request.ContentLength = bytes.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }
            }
            string respString = string.Empty;
            try
            {
                using (HttpWebResponse res = (HttpWebResponse)(await request.GetResponseAsync()))

                {
                    // Any status other than 200 counts as failure, so even another 2xx code throws
                    // here.
                    if (res.StatusCode != HttpStatusCode.OK)
                        throw new System.ApplicationException(
                            String.Format("Call failed. Received HTTP {0}", res.StatusCode));
                    respString = await new StreamReader(res.GetResponseStream()).ReadToEndAsync();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return respString;
        }

        /// <summary>
        /// JSON is written through a StreamWriter into memory, and the flush pushes buffered text
        /// into the stream before ToArray reads it; without it the result could come back truncated
        /// or empty.
        /// </summary>
        static string Serialize<T>(T obj)
        {
            using (var ms = new MemoryStream())
            using (var sw = new StreamWriter(ms))
            using (var wtr = new JsonTextWriter(sw))
            {
                var ser = new JsonSerializer();
                ser.Serialize(wtr, obj);
                wtr.Flush();
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Reverses Serialize: the string is turned back into UTF-8 bytes and read through a
        /// JsonTextReader into T.
        /// </summary>
        static T Deserialize<T>(string json)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            using (var sr = new StreamReader(ms))
            using (var rdr = new JsonTextReader(sr))
            {
                var ser = new JsonSerializer();
                var obj = ser.Deserialize<T>(rdr);
                return obj;
            }
        }

        #endregion

    }

    #region Serialization
    #region Core
    /// <summary>
    /// Shared response envelope: success reports the outcome and data carries a payload whose type
    /// each derived response class fixes.
    /// </summary>
    public class ResponseCore<T>
    {
        public bool success { get; set; }
        public T data { get; set; }
    }

    public class ResponseDataBase
    {
        public string error { get; set; }
    }

    #endregion

    public class RefereeClickResponse : ResponseCore<ResponseDataBase>
    {
    }

    #region CheckShortcode
    public class CheckShortcodeResponse : ResponseCore<ResponseDataBase>
    {
    }

    #endregion

    #region SaveReferral
    public class SaveReferralResult
    {
        public int ErrId { get; set; }
        public string RecordName { get; set; }
    }

    public class SaveReferralResponse : ResponseCore<SaveReferralResult>
    {
    }

    public class ReferralInfo
    {
        public string ReferralCode { get; set; }
        public string RefereeNo { get; set; }
        public string ReferrerNo { get; set; }
    }
    #endregion
    #endregion


    #region SaveUserActivity

    public class UserActivityInfo
    {
        public string Id { get; set; }
        public string Activity { get; set; }
    }
}
#endregion
