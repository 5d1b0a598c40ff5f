/*
 * WebView client installed by MainActivity for each hybrid web view, which passes the URL of each
 * finished page load to the Forms control. This happens only for CustomHybridWebViewRenderer
 * renderers, and the null-conditional call skips elements that are not a CustomHybridWebView.
 */
namespace ZenmeLia.Droid
{
    using XLabs.Forms.Controls;


	using Android.Content;
	using Android.Webkit;
	using Android.Runtime;
	using Android.App;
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

	public class CustomWebViewClient : HybridWebViewRenderer.Client
    {
		HybridWebViewRenderer hybridWebViewRenderer;
		public CustomWebViewClient(HybridWebViewRenderer webHybrid) : base(webHybrid)
		{
			hybridWebViewRenderer = webHybrid;
		}

		public override void OnPageFinished(Android.Webkit.WebView view, string url)
		{
			base.OnPageFinished(view, url);
			if (hybridWebViewRenderer is CustomHybridWebViewRenderer) 
			{
				var phoneHybridWebView = hybridWebViewRenderer.Element as CustomHybridWebView;
				phoneHybridWebView?.CallAndroidPageFinishLoaded(url);
			}
		}
	}
}
