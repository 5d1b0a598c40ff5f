using XLabs.Forms.Controls;


using Android.Content;
using Android.Webkit;
using ZenmeLia.Droid;
using Android.Content.PM;
using Android.Util;
using Android.Views;

// ExportRenderer registers the custom renderer with Xamarin.Forms so that it will
// be used for all CustomHybridWebView controls. For more information about custom renderers please see
// http://developer.xamarin.com/guides/cross-platform/xamarinforms/custom-renderer/

// In this case the HybridWebViewRenderer exports the native androidWebView control and adds custom
// behavior to its client.
[assembly: Xamarin.Forms.ExportRenderer (typeof(ZenmeLia.Controls.CustomHybridWebView), 
	                                     typeof(CustomHybridWebViewRenderer))]

namespace ZenmeLia.Droid
{
	using XLabs.Forms.Controls;


	using Android.Content;
	using Android.Webkit;
	using Android.Runtime;
	using Android.App;
	using Android.OS;
	using Android.Provider;
	using Android.Net;
	using Xamarin.Forms;
	using Xamarin.Essentials;

	using Android.Content.PM;

	using Java.IO;
	using Android.Content.Res;
	using Android.Util;
	using Android.Widget;
	using ZenmeLia.Controls;
	using Xamarin.Forms.Platform.Android;
    using Android.Views;

    /// <summary>
    /// Renderer for every CustomHybridWebView. It tunes the native WebView settings and decides how
    /// the Android back button moves through the web history.
    /// </summary>
    public class CustomHybridWebViewRenderer : HybridWebViewRenderer
    {
        VelocityTracker mVelocityTracker;

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);

            // Wiring happens only when a new element is attached. Without this guard a re-attach
            // would subscribe AndroidBackAction a second time.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            // Using software rendering on < 19 due to a possible issue with the drop shadow
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                this.SetLayerType(LayerType.Hardware, null);
            else
                this.SetLayerType(LayerType.Software, null);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Control.Settings.MixedContentMode = MixedContentHandling.CompatibilityMode;
                Control.Settings.DomStorageEnabled = true;
                Control.Settings.CacheMode = CacheModes.Default;
                Control.Settings.SetAppCacheEnabled(true);
                Control.Settings.SetLayoutAlgorithm(WebSettings.LayoutAlgorithm.NarrowColumns);
                Control.Settings.UseWideViewPort = true;
                Control.Settings.SaveFormData = true;
                Control.Settings.EnableSmoothTransition();


                Control.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;

                // Remote WebView debugging follows the app's Debuggable flag, so it is on only in
                // builds marked debuggable.
                Android.Webkit.WebView.SetWebContentsDebuggingEnabled(
                    (Context.ApplicationInfo.Flags & ApplicationInfoFlags.Debuggable) != 0);
            }

            (e.NewElement as CustomHybridWebView).AndroidBackAction += (sender, args) =>
            {
                // The element's CanGoBack reports whether this press moved the web history back
                // (true) or left it unchanged (false).
                if (Control.CanGoBack())
                {

                    WebBackForwardList history = Control.CopyBackForwardList();
                    if (history.Size > 1)
                    {

                        // With two or more entries, this takes the entry before the current one. If it is
                        // the notification landing URL, navigation stops there and the page is
                        // never re-shown by going back.
                        WebHistoryItem previousItem = history.GetItemAtIndex(history.CurrentIndex - 1);

                        if (previousItem != null && previousItem.Url == WebViewPage.notificationUrl)
                        {
                            (e.NewElement as CustomHybridWebView).CanGoBack = false;
                        }
                        else
                        {
                            Control.GoBack();
                            (e.NewElement as CustomHybridWebView).CanGoBack = true;

                        }
                    }
                    else
                    {
                        // Reached when the list has one entry even though Control.CanGoBack()
                        // returned true. The WebView is still asked to go back.
                        Control.GoBack();
                        (e.NewElement as CustomHybridWebView).CanGoBack = true;
                    }
                }
                else
                {
                    (e.NewElement as CustomHybridWebView).CanGoBack = false;
                }



            };
        }
    }
}
