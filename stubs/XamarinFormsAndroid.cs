// Stand-in for Xamarin.Forms' Android platform layer (Xamarin.Forms.Platform.Android): Forms.Init,
// the activity that loads the app, the renderer registry and the renderers of the Forms base
// types, which build plain native views from the elements and keep them in step.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AButton = Android.Widget.Button;
using AColor = Android.Graphics.Color;
using AContext = Android.Content.Context;
using AEditText = Android.Widget.EditText;
using AListView = Android.Widget.ListView;
using ATextView = Android.Widget.TextView;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AWebView = Android.Webkit.WebView;
using AWebViewClient = Android.Webkit.WebViewClient;
using Looper = Android.OS.Looper;
using MeasureSpec = Android.Views.View.MeasureSpec;
using MeasureSpecMode = Android.Views.View.MeasureSpecMode;

[assembly: ExportRenderer(typeof(Button), typeof(ButtonRenderer))]
[assembly: ExportRenderer(typeof(Label), typeof(LabelRenderer))]
[assembly: ExportRenderer(typeof(Entry), typeof(EntryRenderer))]
[assembly: ExportRenderer(typeof(Picker), typeof(PickerRenderer))]
[assembly: ExportRenderer(typeof(Frame), typeof(Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer))]
[assembly: ExportRenderer(typeof(WebView), typeof(WebViewRenderer))]
[assembly: ExportRenderer(typeof(ListView), typeof(ListViewRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static AContext Context { get; private set; }

        public static void SetFlags(params string[] flags) => Device.SetFlags((Device.Flags ?? new string[0]).Union(flags).ToList());

        public static void Init(AContext activity, Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices(activity);
            Device.Info = new AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            // The idiom is fixed to Phone here; Xamarin.Forms on Android picks Tablet when the
            // screen's smallest width is at least 600 dp.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private sealed class AndroidDeviceInfo : DeviceInfo
        {
            private readonly Android.Util.DisplayMetrics metrics;

            public AndroidDeviceInfo(Android.Util.DisplayMetrics metrics)
            {
                this.metrics = metrics;
            }

            public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);
            public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
            public override double ScalingFactor => metrics.Density;
        }

        private sealed class LooperTicker : Ticker
        {
            private Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 0, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        private sealed class AndroidPlatformServices : IPlatformServices
        {
            private readonly AContext context;

            public AndroidPlatformServices(AContext context)
            {
                this.context = context;
            }

            /// <summary>
            /// Always false here, even off the main thread; Forms answers true whenever the caller
            /// is not on the main looper.
            /// </summary>
            public bool IsInvokeRequired => false;
            /// <summary>
            /// Always Light here; Forms reads Light or Dark from the device's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small or NamedSize.Caption => 12,
                NamedSize.Medium or NamedSize.Body or NamedSize.Subtitle => 16,
                NamedSize.Large => 22,
                NamedSize.Title => 24,
                NamedSize.Header => 96,
                _ => 14
            };

            /// <summary>
            /// Always Color.Default here, whatever the name; Forms looks the name up among
            /// Android's system colors.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// A failing HTTP status throws from GetStreamAsync here; Forms instead logs a warning
            /// and returns a null stream.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

            /// <summary>
            /// Null here; Forms returns isolated storage for the app's files.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => null;

            public void OpenUriAction(Uri uri) => context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView).SetDataAndType(Android.Net.Uri.Parse(uri.ToString()), null));

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
            }

            public void QuitApplication() => (context as Android.App.Activity)?.Finish();

            /// <summary>The size the element's native view measures to within the constraints, in dp.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                var renderer = Platform.Android.Platform.GetRenderer(view);
                if (renderer == null)
                    return new SizeRequest();
                var density = context.Resources.DisplayMetrics.Density;
                int Spec(double constraint) => double.IsInfinity(constraint)
                    ? MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified)
                    : MeasureSpec.MakeMeasureSpec((int)(constraint * density), MeasureSpecMode.AtMost);
                renderer.View.Measure(Spec(widthConstraint), Spec(heightConstraint));
                return new SizeRequest(new Size(renderer.View.MeasuredWidth / density, renderer.View.MeasuredHeight / density));
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            AColor.Argb((int)(self.A * 255) & 255, (int)(self.R * 255) & 255, (int)(self.G * 255) & 255, (int)(self.B * 255) & 255);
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

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        private static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(this VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value)
        {
            bindable.SetValue(RendererProperty, value);
            bindable.IsPlatformEnabled = value != null;
        }

        /// <summary>The renderer registered for the element's type (or nearest base), else a default one, set to the element.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, AContext context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context) ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    /// <summary>
    /// Derives from plain Activity here, while the real class is an AppCompatActivity.
    /// TabLayoutResource and ToolbarResource are only stored, and no tabs or toolbar are inflated.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Xamarin.Forms.Application application;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>Renders the app's main page, again whenever it changes, laid out to the screen.</summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            this.application = application;
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                    SetMainPage();
            };
            SetMainPage();
        }

        private void SetMainPage()
        {
            var page = application.MainPage;
            SetContentView(Platform.CreateRendererWithContext(page, this).View);
            var metrics = Resources.DisplayMetrics;
            // The page gets the whole display in dp, with nothing taken off for the status or
            // navigation bar; Forms lays it out to the activity's content area.
            page.Layout(new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density));
        }
    }

    /// <summary>
    /// A native view group for an element: renderers for its children, its bounds in dp giving its
    /// offset and size in px, measured with exact specs.
    /// </summary>
    public class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(AContext context) : base(context)
        {
        }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                oldElement.ChildAdded -= OnChildAdded;
                oldElement.ChildRemoved -= OnChildRemoved;
            }
            Element = (TElement)element;
            Platform.SetRenderer(element, this);
            element.PropertyChanged += OnElementPropertyChanged;
            element.ChildAdded += OnChildAdded;
            element.ChildRemoved += OnChildRemoved;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
            UpdateBackgroundColor();
            foreach (var child in ((IElementController)element).LogicalChildren)
                OnChildAdded(element, new ElementEventArgs(child));
            UpdateLayout();
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is "X" or "Y" or "Width" or "Height")
                UpdateLayout();
            else if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
                UpdateBackgroundColor();
        }

        private void UpdateBackgroundColor()
        {
            if (!Element.BackgroundColor.IsDefault)
                SetBackgroundColor(Element.BackgroundColor.ToAndroid());
        }

        private void OnChildAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement child)
                AddView(Platform.CreateRendererWithContext(child, Context).View);
        }

        private void OnChildRemoved(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement child && Platform.GetRenderer(child) is IVisualElementRenderer renderer)
            {
                RemoveView(renderer.View);
                Platform.SetRenderer(child, null);
            }
        }

        private void UpdateLayout()
        {
            if (Element.Width < 0 || Element.Height < 0)
                return;
            var density = Resources.DisplayMetrics.Density;
            int left = (int)Math.Round(Element.X * density), top = (int)Math.Round(Element.Y * density);
            int width = (int)Math.Round(Element.Width * density), height = (int)Math.Round(Element.Height * density);
            Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
            Layout(left, top, left + width, top + height);
        }
    }

    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(AContext context) : base(context)
        {
        }
    }

    /// <summary>A renderer whose native Control fills it.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        /// <summary>Whether the control would be wrapped in a container; here it never is.</summary>
        protected bool AutoPackage { get; set; } = true;

        /// <summary>Creates Control with the element's Android defaults when the renderer gets its first element.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl((TNativeView)Activator.CreateInstance(typeof(TNativeView), Context));
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            control.LayoutParameters = new AViewGroup.LayoutParams(AViewGroup.LayoutParams.MatchParent, AViewGroup.LayoutParams.MatchParent);
            AddView(control);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            if (Control == null)
                return;
            Control.Measure(MeasureSpec.MakeMeasureSpec(right - left, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(bottom - top, MeasureSpecMode.Exactly));
            Control.Layout(0, 0, right - left, bottom - top);
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            Control.Text = e.NewElement.Text;
            UpdateColors();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Button.TextProperty.PropertyName)
                Control.Text = Element.Text;
            else if (e.PropertyName == Button.TextColorProperty.PropertyName || e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
                UpdateColors();
        }

        private void UpdateColors()
        {
            // Default colors are not skipped. Color.Default's components are all -1, and
            // (int)(-255) & 255 is 1, so an unset color becomes Argb(1, 1, 1, 1), which is nearly
            // transparent. Forms' button keeps its native colors in that case.
            Control.SetTextColor(Element.TextColor.ToAndroid());
            Control.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
        }
    }

    public class LabelRenderer : ViewRenderer<Label, ATextView>
    {
        public LabelRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FontSizeProperty.PropertyName || e.PropertyName == Label.TextColorProperty.PropertyName)
                UpdateText();
        }

        private void UpdateText()
        {
            Control.Text = Element.Text;
            Control.TextSize = (float)Element.FontSize;
            // An unset TextColor likewise becomes Argb(1, 1, 1, 1) here; Forms keeps the
            // TextView's own color.
            Control.SetTextColor(Element.TextColor.ToAndroid());
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, AEditText>
    {
        public EntryRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Text is copied once. Later Text changes and the user's typing are not synced here,
            // though Forms keeps both in step.
            if (e.NewElement != null)
                Control.Text = e.NewElement.Text;
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, AEditText>
    {
        public PickerRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            // Shows SelectedItem's ToString once, with no later updates and no choice dialog on
            // tap, as Forms' picker has.
            if (e.NewElement != null)
                Control.Text = e.NewElement.SelectedItem?.ToString();
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                UpdateRows();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName || e.PropertyName == ListView.RowHeightProperty.PropertyName)
                UpdateRows();
        }

        /// <summary>A row for each item, RowHeight dp high (48 dp when unset).</summary>
        private void UpdateRows()
        {
            // Only a count and a row height reach the native list; Forms builds each row from the
            // ListView's cells through an adapter.
            Control.Count = Element.ItemsSource?.Cast<object>().Count() ?? 0;
            Control.RowHeight = (int)((Element.RowHeight > 0 ? Element.RowHeight : 48) * Resources.DisplayMetrics.Density);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>, IWebViewDelegate
    {
        public WebViewRenderer(AContext context) : base(context)
        {
        }

        internal IWebViewController ElementController => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (e.OldElement == null)
            {
                Control.SetWebViewClient(new FormsWebViewClient(this));
                Control.SetWebChromeClient(new FormsWebChromeClient());
            }
            e.NewElement.Source?.Load(this);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Element.Source?.Load(this);
        }

        /// <summary>An app load: the element's Navigating may cancel it.</summary>
        public void LoadUrl(string url)
        {
            if (!FormsWebViewClient.SendNavigating(this, url))
                Control.LoadUrl(url);
        }

        public void LoadHtml(string html, string baseUrl) => Control.LoadDataWithBaseURL(baseUrl, html, "text/html", "UTF-8", null);
    }

    public class FormsWebViewClient : AWebViewClient
    {
        private readonly WebViewRenderer renderer;

        public FormsWebViewClient(WebViewRenderer renderer)
        {
            this.renderer = renderer;
        }

        /// <summary>Raises the element's Navigating; whether a handler cancelled it.</summary>
        internal static bool SendNavigating(WebViewRenderer renderer, string url)
        {
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            renderer.ElementController.SendNavigating(args);
            return args.Cancel;
        }

        public override bool ShouldOverrideUrlLoading(AWebView view, global::Android.Webkit.IWebResourceRequest request) =>
            SendNavigating(renderer, request.Url.ToString());

        public override void OnPageFinished(AWebView view, string url)
        {
            base.OnPageFinished(view, url);
            // Every finished page counts as NewPage and Success here; Forms reports the actual
            // kind of navigation, and Failure when loading fails.
            renderer.ElementController.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success));
        }
    }

    public class FormsWebChromeClient : global::Android.Webkit.WebChromeClient
    {
    }

    public sealed class StreamImagesourceHandler
    {
        /// <summary>The stream source's image, or null when it holds none.</summary>
        public async Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, AContext context, CancellationToken cancelationToken = default)
        {
            if (imagesource is StreamImageSource source && source.Stream != null)
            {
                var stream = await source.Stream(cancelationToken).ConfigureAwait(false);
                if (stream != null)
                    return global::Android.Graphics.BitmapFactory.DecodeStream(stream);
            }
            return null;
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// Only the background color is applied here; Forms' frame also draws BorderColor, CornerRadius
    /// and HasShadow.
    /// </summary>
    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(AContext context) : base(context)
        {
        }
    }
}
