using System;
using XLabs.Forms.Controls;
using XLabs.Serialization;

namespace ZenmeLia.Controls
{
    public class WebClientEventArgs : EventArgs
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// A HybridWebView whose Android renderer reports finished pages and answers the back button.
    /// </summary>
    public class CustomHybridWebView : HybridWebView
    {
        public CustomHybridWebView(IJsonSerializer jsonSerializer) : base(jsonSerializer)
        {
        }

        public event EventHandler<WebClientEventArgs> AndroidPageFinishLoaded;
        public event EventHandler AndroidBackAction;

        /// <summary>
        /// Set by the renderer on each back action: true when the web history moved back.
        /// </summary>
        public bool CanGoBack { get; set; }

        public void CallAndroidPageFinishLoaded(string url)
        {
            AndroidPageFinishLoaded?.Invoke(this, new WebClientEventArgs { Url = url });
        }

        public void CallAndroidBackAction()
        {
            AndroidBackAction?.Invoke(this, EventArgs.Empty);
        }
    }
}
