// Stand-in for Xamarin.Forms on Android: Forms.Init with the platform services that Forms' core needs,
// the activity that loads the app, and the renderer base that puts a native view behind an element.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using global::Android.Content;

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>Makes the app current, renders the page on screen and hands on a link it was opened with.</summary>
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            Render(application.MainPage);
            OpenAppLink(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            OpenAppLink(intent);
        }

        public override void OnBackPressed()
        {
            if (!Application.Current.MainPage.SendBackButtonPressed())
                base.OnBackPressed();
        }

        static void OpenAppLink(Intent intent)
        {
            if (intent?.Action == Intent.ActionView && intent.Data != null)
                Application.Current.SendOnAppLinkRequestReceived(new Uri(intent.Data.ToString()));
        }

        /// <summary>
        /// This only creates and attaches one renderer per element, with no layout or drawing. The
        /// Xamarin.Forms activity builds and lays out a native view tree.
        /// </summary>
        static void Render(Element element)
        {
            var rendererType = Registrar.Registered.GetHandlerType(element.GetType());
            if (rendererType != null)
                ((IVisualElementRenderer)Activator.CreateInstance(rendererType)).SetElement((VisualElement)element);
            foreach (var child in ((IElementController)element).LogicalChildren)
                Render(child);
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IVisualElementRenderer where TView : View
    {
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control) => Control = control;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The platform side of Forms' core: the main thread is the phone's.</summary>
    class PlatformServices : IPlatformServices
    {
        /// <summary>
        /// This is always false, so callers never switch to the phone's queue. In Xamarin.Forms it
        /// is true on any thread other than Android's main looper.
        /// </summary>
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// This is fixed to Light, whereas Xamarin.Forms reports the phone's dark or light setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);
        /// <summary>
        /// This returns null, so nothing drives Forms animations. Xamarin.Forms on Android gives a
        /// ticker tied to the display.
        /// </summary>
        public Ticker CreateTicker() => null;
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size == NamedSize.Small ? 14 : 16;
        /// <summary>
        /// Every view gets an empty size here, whereas Xamarin.Forms measures the native view
        /// behind it.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => null;
        public void OpenUriAction(Uri uri) => Phone.Show("launcher: open " + uri.OriginalString);
        public void QuitApplication() => Phone.Show("activity: finish");
        public async void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            do await Task.Delay(interval); while (callback());
        }
    }
}
