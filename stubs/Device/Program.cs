// Stand-in for the phone and its user: launches the app's launcher activity as Android does (OnCreate,
// OnResume), then reads one device event a line from standard input (see README.md) and, after each,
// runs the main thread until it is idle. A URI given as the argument is the launch intent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Activity = Android.App.Activity;
using ActivityAttribute = Android.App.ActivityAttribute;
using Result = Android.App.Result;
using Android.Content;
using Android.Webkit;
using Com.OneSignal;
using Firebase.Messaging;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Stubs
{
    static class Program
    {
        static Assembly app;
        static Activity activity;

        static void Main(string[] args)
        {
            Phone.StartMainThread();
            app = Assembly.Load("ZenmeLia.Droid");
            activity = (Activity)Activator.CreateInstance(app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            if (args.Length > 0)
                activity.Intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(args[0]));
            activity.PerformCreate(null);
            // Android calls OnStart between OnCreate and OnResume; the Activity here has no
            // OnStart, so only these two run at launch.
            activity.PerformResume();
            Phone.RunUntilIdle();
            for (string line; (line = Console.ReadLine()) != null;)
            {
                Handle(line.Trim());
                Phone.RunUntilIdle();
            }
        }

        static void Handle(string line)
        {
            var words = line.Split(' ', 2);
            var rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "go": Phone.WebView.LoadUrl(rest); break;
                case "js":
                    var call = rest.Split(' ', 2);
                    Phone.WebView.Bridge(call[0], call.Length > 1 ? call[1] : "");
                    break;
                case "file": Phone.WebView.ChromeClient.OnShowFileChooser(Phone.WebView, new FilesCallback(), null); break;
                case "result":
                    var result = rest.Split(' ', 2);
                    activity.PerformActivityResult(result[0] == "ok" ? Result.Ok : Result.Canceled,
                        result.Length > 1 ? new Intent { Data = Android.Net.Uri.Parse(result[1]) } : null);
                    break;
                case "back": activity.OnBackPressed(); break;
                case "intent": activity.PerformNewIntent(new Intent(Intent.ActionView, Android.Net.Uri.Parse(rest))); break;
                case "onesignal": OneSignal.Current.Open(JsonConvert.DeserializeObject<Dictionary<string, object>>(rest)); break;
                case "fcm": MessagingService().OnMessageReceived(new RemoteMessage(JsonConvert.DeserializeObject<Dictionary<string, string>>(rest))); break;
                case "token": MessagingService().OnNewToken(rest); break;
                case "notification": Phone.Notification?.Invoke(); break;
                case "gps":
                    var fix = rest.Split(' ').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                    Phone.SetFix(fix[0], fix[1]);
                    break;
                case "contact":
                    var contact = rest.Split(';');
                    Phone.Contacts.Add(new KeyValuePair<string, string>(contact[0], contact[1]));
                    break;
                case "deny": Phone.Refused.Add(rest); break;
                case "type": ((IElementController)Find<SearchBar>()).SetValueFromRenderer(SearchBar.TextProperty, rest); break;
                case "tap": ((IListViewController)Find<ListView>()).NotifyRowTapped(int.Parse(rest), null); break;
                case "toolbar": ((IMenuItemController)CurrentPage.ToolbarItems.First(t => t.Text == rest)).Activate(); break;
                case "ok":
                    var alert = Phone.Alert;
                    Phone.Alert = null;
                    alert?.Invoke();
                    break;
                case "screen": ShowScreen(); break;
                case "resume":
                    activity.PerformPause();
                    // Only a pause and a resume run here; Android also stops, restarts and starts
                    // the activity around them when it has been hidden.
                    activity.PerformResume();
                    break;
                default: Console.Error.WriteLine("unknown event: " + line); break;
            }
        }

        static FirebaseMessagingService MessagingService() =>
            (FirebaseMessagingService)Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(FirebaseMessagingService))));

        static Page CurrentPage => Application.Current.MainPage is NavigationPage navigation ? navigation.CurrentPage : Application.Current.MainPage;

        static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));

        static T Find<T>() where T : Element => Descendants(CurrentPage).OfType<T>().FirstOrDefault();

        /// <summary>The page on screen: its title, the web view's page, and each row of its list as its template shows it.</summary>
        static void ShowScreen()
        {
            Phone.Show("screen: " + (CurrentPage.Title ?? CurrentPage.GetType().Name));
            if (Find<XLabs.Forms.Controls.HybridWebView>() != null)
                Phone.Show("webview: at " + Phone.WebView.Url);
            var list = Find<ListView>();
            var row = 0;
            foreach (var item in list?.ItemsSource ?? new object[0])
            {
                var cell = (ViewCell)list.ItemTemplate.CreateContent();
                cell.BindingContext = item;
                var texts = Descendants(cell.View).OfType<Label>().Select(label => label.Text);
                Phone.Show($"row {row++}: {string.Join(" | ", texts)} | {cell.View.BackgroundColor.ToHex()}");
            }
        }

        class FilesCallback : IValueCallback
        {
            public void OnReceiveValue(object value) =>
                Phone.Show("webview: files " + (value is Android.Net.Uri[] uris ? string.Join(" ", uris.Select(u => u?.ToString())) : "null"));
        }
    }
}
