/*
 * Lets a web page fill an image file input from the gallery or from a new camera shot.
 * OnShowFileChooser accepts the request and hands it to showFileChooser. That method stores the
 * page's callback, checks the camera and storage permissions on the main thread, names a target
 * file for the camera, and launches a chooser through MainActivity.StartActivity. When the
 * activity reports back, OnActivityResult turns the outcome into a URI array, answers the stored
 * callback and clears it. mUploadMessage and mCapturedImageURI carry state between these two
 * calls, so a second request made before the first is answered overwrites them.
 */
using Android.Webkit;
using System;
using Android.Content;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Acr.UserDialogs;
using Xamarin.Essentials;
using ZenmeLia.Helpers;

namespace ZenmeLia.Droid
{
    using XLabs.Forms.Controls;

    using System;

	using Android.Content;
	using Android.Webkit;
	using Android.App;
	using Android.Provider;
	using Android.Net;
	using Android.Content.PM;
	using System.IO;
	using Java.IO;
	using Android.Content.Res;
	using Android.Util;
	using Android.Widget;

	public class CustomWebChromeClient : HybridWebViewRenderer.ChromeClient
	{
		/// <summary>
		/// Request code passed to MainActivity.StartActivity and checked again when the result
		/// comes back.
		/// </summary>
		static int FILECHOOSER_RESULTCODE = 1;
		IValueCallback mUploadMessage;
		Android.Net.Uri mCapturedImageURI = null;

		void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			// MainActivity hands any activity result to the stored delegate, so results for other
			// request codes are dropped here.
			if (requestCode == FILECHOOSER_RESULTCODE)
			{
				// Null when this chooser has already been answered, for example by the error path
				// in showFileChooser.
				if (null == this.mUploadMessage)
				{
					return;
				}
				Android.Net.Uri[] result = null;
				try
				{
					// A cancelled or failed pick answers with null, which the WebView treats as no
					// file chosen.
					if (resultCode != Result.Ok)
					{
						result = null;
					}
					else
					{
						// retrieve from the private variable if the intent is null
						if (data == null || data.Data == null)
						{
							// With no returned data, the result is taken to be a camera shot
							// written to the file named before launch.
							result = new Android.Net.Uri[] { mCapturedImageURI };
						}
						else
						{
							// The gallery path: the WebView helper pulls the picked URI out of the
							// returned intent.
							result = WebChromeClient.FileChooserParams.ParseResult((int)resultCode, data);
						}
					}
				}
				catch (Exception exp)
				{
					var currentActivity = CrossCurrentActivity.Current.Activity as MainActivity;
					if (currentActivity != null)
						Toast.MakeText(currentActivity, "Sorry, an error has occured! " + exp.Message, ToastLength.Short).Show();
				}

				// This runs after the catch as well, so the page is answered even when parsing
				// fails, and clearing the field makes sure each callback is used once.
				mUploadMessage.OnReceiveValue(result);
				mUploadMessage = null;
			}
		}

		/// <summary>
		/// async void with nothing awaited directly: the work is queued on the main thread and this
		/// method returns at once.
		/// </summary>
		async void showFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, Android.Webkit.WebChromeClient.FileChooserParams fileChooserParams)
		{
			var appActivity = CrossCurrentActivity.Current.Activity as MainActivity;
			mUploadMessage = filePathCallback;

			Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
			  {
                  try
                  {

					  // The three permissions are asked in turn, and a refusal skips the later
					  // requests, so GrantPermission is true only if all three are granted.
					  var GrantPermission = await Utils.CheckAndRequestPermissionAsync(new Permissions.Camera());
					  if (GrantPermission) GrantPermission = await Utils.CheckAndRequestPermissionAsync(new Permissions.StorageRead());
					  if (GrantPermission) GrantPermission = await Utils.CheckAndRequestPermissionAsync(new Permissions.StorageWrite());

					  if (GrantPermission)
					  {

						  // Photos go to a "norvitia" folder under the public Pictures directory,
						  // which is created on first use.
						  Java.IO.File imageStorageDir = new Java.IO.File(
							Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "norvitia");
						  if (!imageStorageDir.Exists())
						  {
							  imageStorageDir.Mkdirs();
						  }
						  // Create camera captured image file path and name

						  Java.IO.File file = new Java.IO.File(
							  imageStorageDir + Java.IO.File.Separator + "IMG_"
							  + DateTime.Now.Ticks.ToString() + ".jpg");

						  // The URI is kept in a field so OnActivityResult can return it when the
						  // camera sends back no data.
						  mCapturedImageURI = Android.Net.Uri.FromFile(file);

						  // Camera capture image intent

						  Intent captureIntent = new Intent(
							  Android.Provider.MediaStore.ActionImageCapture);
						  // ExtraOutput makes the camera app write the full image to this URI
						  // instead of returning a thumbnail.
						  captureIntent.PutExtra(Android.Provider.MediaStore.ExtraOutput, mCapturedImageURI);

						  // Create file chooser intent

						  Intent gallery = new Intent("android.intent.action.GET_CONTENT");
						  gallery.AddCategory("android.intent.category.OPENABLE");
						  gallery.SetType("image/*");

						  // Create the chooser intent
						  Intent chooserIntent = Intent.CreateChooser(gallery, "Image Chooser");
						  // Add the camera intent as an extra
						  chooserIntent.PutExtra(Intent.ExtraInitialIntents, new Intent[] { captureIntent });

						  // On select image call onActivityResult method of activity

						  appActivity.StartActivity(chooserIntent, FILECHOOSER_RESULTCODE, OnActivityResult);
					  }
					  else
					  {
						  // The page is answered with nothing, so its file input opens again.
						  mUploadMessage.OnReceiveValue(null);
						  mUploadMessage = null;
						  Acr.UserDialogs.UserDialogs.Instance.Toast("Please grant the camera and storage permissions.", TimeSpan.FromSeconds(5));
					  }
				  }
				  catch (Exception exp)
				  {
					  // The error path also answers with null, so the WebView is not left waiting
					  // on an unanswered callback.
					  mUploadMessage.OnReceiveValue(null);
					  mUploadMessage = null;
					  Toast.MakeText(appActivity, "Sorry, an error has occured. " + exp.Message, ToastLength.Short).Show();
				  }
			  });
		}
		
		/// <summary>
		/// Returning true tells the WebView that filePathCallback will be answered later, which
		/// happens in showFileChooser or OnActivityResult.
		/// </summary>
		public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, Android.Webkit.WebChromeClient.FileChooserParams fileChooserParams)
		{
			showFileChooser(webView, filePathCallback, fileChooserParams);
			return true;

		}
	}
}
