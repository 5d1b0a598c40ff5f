// Stand-in for the XLabs hybrid web view: a Forms view whose Uri loads in the native WebView, with a
// bridge on which the page calls the app's named callbacks and the app calls the page's functions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace XLabs
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value) => Value = value;
        public T Value { get; }
    }
}

namespace XLabs.Serialization
{
    public interface IJsonSerializer
    {
        string Serialize(object obj);
    }
}

namespace XLabs.Serialization.JsonNET
{
    public class JsonSerializer : IJsonSerializer
    {
        public string Serialize(object obj) => JsonConvert.SerializeObject(obj);
    }
}

namespace XLabs.Forms.Controls
{
    using XLabs.Serialization;

    public class HybridWebView : View
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(HybridWebView));

        readonly IJsonSerializer serializer;
        readonly Dictionary<string, Action<string>> callbacks = new Dictionary<string, Action<string>>();
        internal Action<string> InjectJavaScript;

        public HybridWebView(IJsonSerializer jsonSerializer) => serializer = jsonSerializer;

        public Uri Uri
        {
            get => (Uri)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public event EventHandler<EventArgs<Uri>> Navigating;

        public void RegisterCallback(string name, Action<string> action) => callbacks[name] = action;

        /// <summary>Runs name(arguments as JSON) in the page.</summary>
        public void CallJsFunction(string funcName, params object[] parameters) =>
            InjectJavaScript?.Invoke($"{funcName}({string.Join(",", parameters.Select(serializer.Serialize))})");

        internal void OnNavigating(Uri uri) => Navigating?.Invoke(this, new EventArgs<Uri>(uri));

        internal void OnBridgeCall(string name, string data)
        {
            if (callbacks.TryGetValue(name, out var action))
                action(data);
        }
    }

    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, Android.Webkit.WebView>
    {
        public static Func<HybridWebViewRenderer, Client> GetWebViewClientDelegate;
        public static Func<HybridWebViewRenderer, ChromeClient> GetWebChromeClientDelegate;

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                var webView = new Android.Webkit.WebView(Context);
                webView.Settings.JavaScriptEnabled = true;
                webView.SetWebViewClient(GetWebViewClientDelegate?.Invoke(this) ?? new Client(this));
                webView.SetWebChromeClient(GetWebChromeClientDelegate?.Invoke(this) ?? new ChromeClient());
                webView.Bridge = (name, data) => Element.OnBridgeCall(name, data);
                SetNativeControl(webView);
            }
            if (e.NewElement != null)
            {
                e.NewElement.InjectJavaScript = script => Control.EvaluateJavascript(script, null);
                Load();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == HybridWebView.UriProperty.PropertyName)
                Load();
        }

        void Load()
        {
            if (Element.Uri != null)
                Control.LoadUrl(Element.Uri.OriginalString);
        }

        public class Client : Android.Webkit.WebViewClient
        {
            readonly HybridWebViewRenderer renderer;

            public Client(HybridWebViewRenderer renderer) => this.renderer = renderer;

            public override void OnPageStarted(Android.Webkit.WebView view, string url) => renderer.Element?.OnNavigating(new Uri(url));
        }

        public class ChromeClient : Android.Webkit.WebChromeClient { }
    }
}
