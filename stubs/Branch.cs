// Stand-in for the Branch link and attribution service: init, identity, logout and events are shown.
using System.Collections.Generic;
using Newtonsoft.Json;
using Stubs;

namespace BranchXamarinSDK
{
    public interface IBranchBUOSessionInterface
    {
        void InitSessionComplete(BranchUniversalObject buo, BranchLinkProperties blp);
        void SessionRequestError(BranchError error);
    }

    public class BranchUniversalObject { }

    public class BranchLinkProperties { }

    public class BranchError { }

    public class Branch
    {
        protected static BranchAndroid instance;

        public static Branch GetInstance() => instance;

        public void SetIdentity(string userId) => Phone.Show("branch: SetIdentity " + userId);
        public void Logout() => Phone.Show("branch: Logout");
        public void SendEvent(BranchEvent branchEvent) => Phone.Show("branch: SendEvent " + branchEvent);
    }

    public class BranchAndroid : Branch
    {
        /// <summary>
        /// Here the key is only shown and the callback is never called, whereas the Branch SDK
        /// starts a session and reports it through InitSessionComplete or SessionRequestError.
        /// </summary>
        public static void Init(Android.App.Activity activity, string branchKey, IBranchBUOSessionInterface callback)
        {
            instance = new BranchAndroid();
            Phone.Show("branch: Init " + branchKey);
        }

        public static BranchAndroid getInstance() => instance;

        public void SetTrackingDisabled(bool value) => Phone.Show("branch: SetTrackingDisabled " + value);
        public void SetRequestMetadata(string key, string value) => Phone.Show($"branch: SetRequestMetadata {key} {value}");
    }

    public class BranchEvent
    {
        readonly string name;
        string alias;
        string description;
        readonly Dictionary<string, string> customData = new Dictionary<string, string>();

        public BranchEvent(string eventName) => name = eventName;

        public void SetAlias(string value) => alias = value;
        public void SetDescription(string value) => description = value;
        public void AddCustomData(string key, string value) => customData[key] = value;

        public override string ToString() => $"{name} alias={alias} description={description} {JsonConvert.SerializeObject(customData)}";
    }
}
