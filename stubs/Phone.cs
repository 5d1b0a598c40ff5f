// Stand-in for the phone itself (not an Android API): the state that the OS, Google services and the
// SDK stand-ins share, the main thread's queue, and what the phone shows, one line each.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace Stubs
{
    public static class Phone
    {
        public const int ApiLevel = 29;

        public static readonly List<string> Shown = new List<string>();
        public static readonly List<KeyValuePair<string, string>> Contacts = new List<KeyValuePair<string, string>>();
        public static readonly HashSet<string> Refused = new HashSet<string>();
        public static readonly HashSet<string> Granted = new HashSet<string>();
        public static Xamarin.Essentials.Location Fix;
        public static event Action<Xamarin.Essentials.Location> FixReceived;
        public static Android.Webkit.WebView WebView;
        public static Action Alert;
        public static Action Notification;
        public static int RequestCode;

        /// <summary>The phone's storage: the PHONE_HOME folder, else one under the temp folder.</summary>
        public static readonly string Folder = Directory.CreateDirectory(
            Environment.GetEnvironmentVariable("PHONE_HOME") ?? Path.Combine(Path.GetTempPath(), "zenmelia-phone")).FullName;

        static readonly BlockingCollection<Action> mainQueue = new BlockingCollection<Action>();
        static int pendingAsync;

        public static void Show(string line)
        {
            Shown.Add(line);
            Console.WriteLine(line);
        }

        public static void Post(Action action) => mainQueue.Add(action);

        /// <summary>Makes the calling thread the main thread.</summary>
        public static void StartMainThread() => SynchronizationContext.SetSynchronizationContext(new MainThreadContext());

        /// <summary>Runs the main thread's queue until it is empty and no async handler is still running.</summary>
        public static void RunUntilIdle()
        {
            while (mainQueue.TryTake(out var action, Volatile.Read(ref pendingAsync) > 0 ? 10000 : 0))
                action();
        }

        public static void SetFix(double latitude, double longitude)
        {
            Fix = new Xamarin.Essentials.Location(latitude, longitude);
            FixReceived?.Invoke(Fix);
        }

        public static bool IsGranted(string permission) => Granted.Contains(ShortName(permission));

        /// <summary>The user answers a permission dialog: granted unless told to refuse it.</summary>
        public static bool Ask(string permission)
        {
            var name = ShortName(permission);
            if (!Refused.Contains(name))
                Granted.Add(name);
            return Granted.Contains(name);
        }

        static string ShortName(string permission) => permission.Substring(permission.LastIndexOf('.') + 1);

        /// <summary>Preferences, kept in a file of the phone's so that they outlive a launch.</summary>
        public static Dictionary<string, string> LoadPreferences()
        {
            var file = Path.Combine(Folder, "preferences.json");
            return File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }

        public static void SavePreferences(Dictionary<string, string> preferences) =>
            File.WriteAllText(Path.Combine(Folder, "preferences.json"), JsonConvert.SerializeObject(preferences));

        /// <summary>An id made once per phone and kept (Android id, ad id, push user id).</summary>
        public static string Id(string name)
        {
            var ids = LoadPreferences();
            if (!ids.TryGetValue("phone." + name, out var id))
            {
                ids["phone." + name] = id = Guid.NewGuid().ToString();
                SavePreferences(ids);
            }
            return id;
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override void OperationStarted() => Interlocked.Increment(ref pendingAsync);
            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref pendingAsync);
                Phone.Post(() => { });
            }
        }
    }
}
