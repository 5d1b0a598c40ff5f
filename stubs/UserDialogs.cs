// Stand-in for Acr.UserDialogs: an alert shows and waits to be dismissed, then runs its action;
// a toast shows.
using System;
using Stubs;

namespace Acr.UserDialogs
{
    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public Action OnAction { get; set; }

        public AlertConfig SetAction(Action action)
        {
            OnAction = action;
            return this;
        }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; private set; }

        public static void Init(Android.App.Activity activity) => Instance = new UserDialogs();

        public void Alert(AlertConfig config)
        {
            Phone.Show($"alert: {config.Title}: {config.Message}");
            Phone.Alert = config.OnAction;
        }

        public void Toast(string title, TimeSpan? dismissTimer = null) => Phone.Show("toast: " + title);
    }
}
