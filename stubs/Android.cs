// Stand-in for the phone's OS (Android.*, Java.*, AndroidX.*): only the members that the app calls,
// working on the phone of Stubs.Phone: activities and intents, the contacts provider, permissions,
// files, the WebView with a back/forward history, toasts and logs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Stubs;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label;
        public string Theme;
        public bool MainLauncher;
        public LaunchMode LaunchMode;
        public ConfigChanges ConfigurationChanges;
        public Android.Views.SoftInput WindowSoftInputMode;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
        public string[] Categories;
        public string DataScheme;
        public string DataHost;
        public string DataPathPrefix;
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application
    {
        public static Context Context { get; } = new Context();
    }

    public class Service : Context { }

    public class Activity : Context
    {
        public Intent Intent { get; set; } = new Intent("android.intent.action.MAIN");
        public Context ApplicationContext => Application.Context;
        public Android.Content.Res.Resources Resources => new Android.Content.Res.Resources(GetType().Assembly);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// Only prints a line; on Android, finishing goes on to pause and destroy the activity, but
        /// no OnPause or OnDestroy runs here.
        /// </summary>
        public void Finish() => Phone.Show("activity: finish");
        /// <summary>
        /// Only prints the intent; Android starts the matching activity and throws
        /// ActivityNotFoundException when none can handle it, which this never throws.
        /// </summary>
        public void StartActivity(Intent intent) => Phone.Show("activity: start " + intent);
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.RequestCode = requestCode;
            StartActivity(intent);
        }
        public Permission CheckSelfPermission(string permission) => Phone.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        // What the OS does to an activity, as the device stand-in asks.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformActivityResult(Result resultCode, Intent data) => OnActivityResult(Phone.RequestCode, resultCode, data);
    }
}

namespace Android.Content
{
    using Android.Content.PM;
    using Android.Database;

    public class Context
    {
        public ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";

        public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
        public readonly List<string> Categories = new List<string>();

        public Intent() { }
        public Intent(string action) => Action = action;
        public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;

        public string Action { get; set; }
        public string Type { get; private set; }
        public Android.Net.Uri Data { get; set; }

        public Intent PutExtra(string name, object value)
        {
            Extras[name] = value;
            return this;
        }
        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }
        public static Intent CreateChooser(Intent target, string title) =>
            new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.INTENT", target).PutExtra("android.intent.extra.TITLE", title);

        public override string ToString() => (Action + " " + Data).Trim();
    }

    public class ActivityNotFoundException : Exception { }

    /// <summary>The contacts provider: one row a phone number of the phone's contacts.</summary>
    public class ContentResolver
    {
        /// <summary>
        /// Ignores the URI, projection, selection, arguments and sort order, unlike Android, which
        /// filters and sorts by them; every contact of Stubs.Phone comes back, one row each, listed
        /// at the time of the call.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            new ContactsCursor(Phone.Contacts.ToList());

        class ContactsCursor : ICursor
        {
            static readonly string[] columns = { "display_name", "data1" };
            readonly List<KeyValuePair<string, string>> rows;
            int position = -1;

            public ContactsCursor(List<KeyValuePair<string, string>> rows) => this.rows = rows;
            public bool MoveToNext() => ++position < rows.Count;
            public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
            /// <summary>
            /// Any index other than 0, even the -1 that GetColumnIndex gives for an unknown column,
            /// reads the number; a real cursor throws on -1.
            /// </summary>
            public string GetString(int columnIndex) => columnIndex == 0 ? rows[position].Key : rows[position].Value;
            public void Close() => position = rows.Count;
            public void Dispose() => Close();
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ApplicationInfoFlags { Debuggable = 2 }

    public class ApplicationInfo
    {
        /// <summary>
        /// Always debuggable here; Android sets this flag only for debuggable builds.
        /// </summary>
        public ApplicationInfoFlags Flags { get; set; } = ApplicationInfoFlags.Debuggable;
    }
}

namespace Android.Content.Res
{
    using System.Reflection;

    /// <summary>The app's resources: ids from its Resource class, texts from its values/strings.xml.</summary>
    public class Resources
    {
        readonly Assembly app;

        public Resources(Assembly app) => this.app = app;

        public string GetString(int id)
        {
            var name = app.GetTypes().Where(t => t.Name == "String" && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields()).First(f => (int)f.GetValue(null) == id).Name;
            using (var strings = app.GetManifestResourceStream("values/strings.xml"))
                return XDocument.Load(strings).Root.Elements("string").First(e => (string)e.Attribute("name") == name).Value;
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.Path);
        /// <summary>
        /// Uses .NET escaping, which also percent-encodes ! ' ( ) *, characters that Android's
        /// Uri.encode leaves as they are.
        /// </summary>
        public static string Encode(string s) => System.Uri.EscapeDataString(s);
        public override string ToString() => text;
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, O = 26 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.ApiLevel;
        }
    }

    public class Bundle
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public void PutString(string key, string value) => Values[key] = value;
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Phone.Folder, type));
    }
}

namespace Android.Provider
{
    public static class ContactsContract
    {
        public static class CommonDataKinds
        {
            public static class Phone
            {
                public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse("content://com.android.contacts/data/phones");
                public const string Number = "data1";
            }
        }

        public static class PhoneLookup
        {
            public static class InterfaceConsts
            {
                public const string DisplayName = "display_name";
            }
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }

    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Android.Content.ContentResolver resolver, string name) => Stubs.Phone.Id(name);
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Info(string tag, string message) => Console.Error.WriteLine($"log: {tag}: {message}");
    }
}

namespace Android.Views
{
    public enum LayerType { None, Software, Hardware }

    public enum ScrollbarStyles { InsideOverlay = 0, OutsideOverlay = 0x2000000 }

    public enum SoftInput { AdjustResize = 0x10 }

    public class VelocityTracker { }

    public class View
    {
        public Android.Content.Context Context => Android.App.Application.Context;
        public LayerType LayerType { get; private set; }

        public void SetLayerType(LayerType layerType, object paint) => LayerType = layerType;
    }
}

namespace Android.Webkit
{
    using Android.Content;

    public enum MixedContentHandling { AlwaysAllow, NeverAllow, CompatibilityMode }

    public enum CacheModes { Default = -1 }

    public class WebSettings
    {
        public enum LayoutAlgorithm { Normal, NarrowColumns }

        public bool JavaScriptEnabled { get; set; }
        public MixedContentHandling MixedContentMode { get; set; }
        public bool DomStorageEnabled { get; set; }
        public CacheModes CacheMode { get; set; }
        public bool AppCacheEnabled { get; private set; }
        public LayoutAlgorithm Layout { get; private set; }
        public bool UseWideViewPort { get; set; }
        public bool SaveFormData { get; set; }

        public void SetAppCacheEnabled(bool enabled) => AppCacheEnabled = enabled;
        public void SetLayoutAlgorithm(LayoutAlgorithm layout) => Layout = layout;
        public void EnableSmoothTransition() { }
    }

    public interface IValueCallback
    {
        void OnReceiveValue(object value);
    }

    public class WebViewClient
    {
        public virtual void OnPageStarted(WebView view, string url) { }
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public class FileChooserParams
        {
            public static Android.Net.Uri[] ParseResult(int resultCode, Intent data) =>
                resultCode == (int)Android.App.Result.Ok && data?.Data != null ? new[] { data.Data } : null;
        }
    }

    public class WebHistoryItem
    {
        public WebHistoryItem(string url) => Url = url;
        public string Url { get; }
    }

    public class WebBackForwardList
    {
        readonly List<string> urls;

        public WebBackForwardList(List<string> urls, int currentIndex)
        {
            this.urls = urls;
            CurrentIndex = currentIndex;
        }

        public int Size => urls.Count;
        public int CurrentIndex { get; }
        public WebHistoryItem GetItemAtIndex(int index) => new WebHistoryItem(urls[index]);
    }

    /// <summary>Shows the pages it loads and the scripts it runs; keeps a back/forward history.</summary>
    public class WebView : Android.Views.View
    {
        readonly List<string> history = new List<string>();
        int current = -1;
        WebViewClient client = new WebViewClient();

        public WebView(Context context) => Phone.WebView = this;

        public WebSettings Settings { get; } = new WebSettings();
        public Android.Views.ScrollbarStyles ScrollBarStyle { get; set; }
        public WebChromeClient ChromeClient { get; private set; } = new WebChromeClient();
        /// <summary>The page calls a bridge callback by name with its data.</summary>
        public Action<string, string> Bridge { get; set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled) { }
        public void SetWebViewClient(WebViewClient webViewClient) => client = webViewClient;
        public void SetWebChromeClient(WebChromeClient webChromeClient) => ChromeClient = webChromeClient;

        /// <summary>
        /// Runs page-started and page-finished at once, inside this call; Android loads
        /// asynchronously and calls the client later.
        /// </summary>
        public void LoadUrl(string url)
        {
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(url);
            Show(++current);
        }

        public string Url => history[current];
        public bool CanGoBack() => current > 0;
        public void GoBack() => Show(--current);
        public WebBackForwardList CopyBackForwardList() => new WebBackForwardList(history.ToList(), current);
        /// <summary>
        /// Only prints the script: nothing runs and the callback is never called, while Android
        /// passes the script's result to it.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => Phone.Show("webview: js " + script);

        void Show(int index)
        {
            Phone.Show("webview: load " + history[index]);
            client.OnPageStarted(this, history[index]);
            client.OnPageFinished(this, history[index]);
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class Toast
    {
        readonly string text;

        Toast(string text) => this.text = text;

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Phone.Show("toast: " + text);
    }
}

namespace AndroidX.Core.App
{
    using Android.App;
    using Android.Content.PM;

    public static class ActivityCompat
    {
        /// <summary>
        /// Always false; Android returns true after the user has denied the permission without
        /// choosing not to be asked again.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

        /// <summary>The permission dialog: the user answers each, and the activity hears the results.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Phone.Post(() =>
        {
            var results = permissions.Select(p => Phone.Ask(p) ? Permission.Granted : Permission.Denied).ToArray();
            for (int i = 0; i < permissions.Length; i++)
                Phone.Show($"permission: {permissions[i]} {results[i]}");
            activity.OnRequestPermissionsResult(requestCode, permissions, results);
        });
    }
}

namespace Java.Lang
{
    public class Object
    {
        readonly object value;

        public Object() { }
        Object(object value) => this.value = value;

        public static implicit operator Object(string value) => new Object(value);
        public override string ToString() => value?.ToString() ?? base.ToString();
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date(long time) => Time = time;
        public long Time { get; }
        public override string ToString() => $"Date({Time})";
    }
}

namespace Java.IO
{
    public class File
    {
        public static readonly string Separator = "/";

        public File(string path) => Path = path;
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }

        public string Path { get; }
        public bool Exists() => Directory.Exists(Path) || System.IO.File.Exists(Path);
        /// <summary>
        /// Returns true also when the folder already existed, whereas Java's mkdirs returns true
        /// only when it created the folder.
        /// </summary>
        public bool Mkdirs() => Directory.CreateDirectory(Path).Exists;
        public override string ToString() => Path;
    }
}
