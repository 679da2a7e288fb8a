/*
 * Replaces the Android view behind the WebViewAdvanced control and connects page JavaScript to C#
 * through a JsBridge object exposed as androidBridge. OnElementChanged configures the native
 * WebView and installs AdvancedWebViewClient. After each finished page, that client injects a blob
 * interceptor and, when post messages are enabled, a script that reroutes postMessage, message
 * events and link clicks into the bridge. The bridge forwards selected messages to the control on
 * the main thread and opens http and https PDF links in an external viewer. It also caches PDF
 * blobs as data URLs keyed by blob URL, so a later click on that URL can write the file to
 * Downloads and open it; the cache lives in the bridge instance, so saving must come before
 * opening for the same URL.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.Net.Http;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using App.Controls;
using SharedLayer;
using SharedLayer.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(global::App.Controls.WebViewAdvanced), typeof(App.Droid.Renderer.WebViewAdvancedRenderer))]
namespace App.Droid.Renderer
{
    /// <summary>
    /// The JavascriptToInject script runs as a self-invoking function. It replaces
    /// window.postMessage and listens for message events, sending both to
    /// androidBridge.postMessage. It also adds a capture-phase click listener that climbs from the
    /// clicked node to the nearest anchor: an href ending in .pdf goes to openPdf and a blob: href
    /// goes to openCurrentBase64File, each with default navigation cancelled. Because the listener
    /// is in the capture phase, it runs before any listener on the link itself.
    /// </summary>
    public class WebViewAdvancedRenderer : WebViewRenderer
    {

        /// <summary>
        ///  Script Javascript will be called to overwrite the postMessage javascript method.
        /// </summary>
        private const string JavascriptToInject = @"
            (function() {
                var originalPostMessage = window.postMessage;
                window.postMessage = function(message, targetOrigin) {
                    try {
                        androidBridge.postMessage(message);
                    } catch (e) {
                        console.error('Errore invio a AndroidBridge', e);
                    }
                };
                window.addEventListener('message', function(event) {
                    try {
                        androidBridge.postMessage(event.data);
                    } catch (e) {
                        console.error('Errore invio a AndroidBridge', e);
                    }
                });

                document.addEventListener('click', function(e) {
                    var target = e.target;
                    while (target && target.tagName !== 'A') {
                        target = target.parentNode;
                    }

                    if (target && target.href && target.href.endsWith('.pdf')) {
                        e.preventDefault();
                        androidBridge.openPdf(target.href);
                    }
                   
                    if (target && target.href && target.href.startsWith('blob:')) {
                        androidBridge.openCurrentBase64File(target.href);
                        e.preventDefault();
                    }

                }, true);
            })();
        ";

        /// <summary>
        /// The context is passed to the base renderer, and its Context property is later handed to
        /// JsBridge for starting activities and showing toasts.
        /// </summary>
        public WebViewAdvancedRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Runs whenever the Forms element is attached or replaced. Work happens only when both a
        /// new element and a native Control exist, and any exception goes to App.ManageException
        /// instead of leaving the renderer.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            

            try
            {
                // Called first so that Control is available for the checks below.
                base.OnElementChanged(e);

                if (e.NewElement != null && Control != null)
                {

                    // A null EnablePostMessage from a failed cast becomes false inside
                    // AdvancedWebViewClient.
                    WebViewAdvanced webApp = e.NewElement as WebViewAdvanced;

                    /// setup the custom WebViewClient.
                    Control.SetWebViewClient(new AdvancedWebViewClient(this, webApp?.EnablePostMessage));

                    // These settings allow pinch zoom with the on-screen buttons hidden and let
                    // media autoplay without a tap. Wide viewport and overview mode together
                    // honour the page's viewport meta tag and fit wide pages to the screen width.
                    Control.Settings.BuiltInZoomControls = true; // * consente lo zoom
                    Control.Settings.DisplayZoomControls = false; // i + - 
                    Control.Settings.MediaPlaybackRequiresUserGesture = false;
                    Control.Settings.LoadWithOverviewMode = true; // fit page to screen width
                    Control.Settings.UseWideViewPort = true; // supporta meta viewport

                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                    {
                        Control.SetLayerType(LayerType.Hardware, null);
                    }
                    else
                    {
                        Control.SetLayerType(LayerType.Software, null);
                    }

                    if (e.NewElement != null)
                    {
                        // nascondo scroll verticale
                        if (!webApp.VerticalScrolling)
                        {
                            Control.VerticalScrollBarEnabled = false;
                            // Only Move actions are marked handled, so drags never reach the
                            // WebView and it cannot scroll in any direction. Down and Up still
                            // pass through, so taps on links keep working.
                            Control.Touch += (sender, touch) => touch.Handled = touch.Event.Action == MotionEventActions.Move;
                        }

                        /// Android Code used to enable the JavaScript.
                        if (webApp.EnablePostMessage)
                        {
                            Control.Settings.JavaScriptEnabled = true;
                            Control.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                            Control.Settings.DomStorageEnabled = true;
                            var bridge = new JsBridge(Context, webApp);
                            // Registers the bridge under the global name androidBridge, which the
                            // injected scripts call. Only members marked JavascriptInterface can
                            // be reached from the page.
                            Control.AddJavascriptInterface(bridge, "androidBridge");
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }


        /// <summary>
        /// Android WebViewClient class that extend FormsWebViewClient.
        /// </summary>
        internal class AdvancedWebViewClient : FormsWebViewClient
        {
            /// <summary>
            /// Captured once at construction; it decides whether OnPageFinished injects the
            /// postMessage script.
            /// </summary>
            private readonly bool enabledPostMessage;

            public AdvancedWebViewClient(WebViewAdvancedRenderer renderer, bool? enabledPostMessage) : base(renderer)
            {
                this.enabledPostMessage = enabledPostMessage ?? false;
            }

            /// Override method to handle the SSL exception.
            public override void OnReceivedSslError(Android.Webkit.WebView view, Android.Webkit.SslErrorHandler handler, SslError error)
            {
                try
                {
                    // Cancels every load that reports an SSL error, whatever the certificate or
                    // host, so such pages never render; the error details are not inspected.
                    if (handler != null)
                    {
                        handler.Cancel();
                    }
                }
                catch (Exception ex)
                {
                    App.ManageException(ex);
                }
            }

            /// <summary>
            /// Method that will trigger onPageFinished from WebViewRender.
            /// In this method I will choose to inject the javascript to overwrite the way postMessage works, only if it has been enabled from the control.
            /// The blob interceptor is injected on every page.
            /// </summary>
            /// <param name="view"></param>
            /// <param name="url"></param>
            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                try
                {
                    base.OnPageFinished(view, url);

                    // Scripts are injected again after every finished page because each navigation
                    // starts a fresh JavaScript context that drops earlier overrides.
                    if (enabledPostMessage)
                    {
                       
                        // Inietta lo script per ridefinire il comportamento di postMessage
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                        {
                            // for Kitkat and onwards
                            view.EvaluateJavascript(JavascriptToInject, null);
                        }
                        else
                        {
                            // Below KitKat there is no EvaluateJavascript, so the script runs by
                            // loading a javascript: URL.
                            view.LoadUrl("javascript:" + JavascriptToInject);
                        }
                    }

                    // Unlike the postMessage script, this runs whatever the value of
                    // enabledPostMessage.
                    InjectBlobInterceptor(view);

                }
                catch (Exception ex)
                {
                    App.ManageException(ex);
                }
            }

            /// <summary>
            /// Wraps URL.createObjectURL so that the page still gets the blob URL back unchanged.
            /// Meanwhile a FileReader reads the blob as a data URL (data:&lt;mime&gt;;base64,...)
            /// and, when reading ends, sends it with the blob URL to saveCurrentBase64File. The
            /// read is asynchronous, so the cache entry appears after the URL is returned, and a
            /// click that arrives first finds nothing to open.
            /// </summary>
            void InjectBlobInterceptor(Android.Webkit.WebView webView)
            {
                // saving the blob html to the js apps
                string js = @"
                    (function() {
                        const orig = URL.createObjectURL; // salvo l’originale

                        URL.createObjectURL = function(blob) { // creo la mia versione
                            const url = orig.call(URL, blob);
                            const reader = new FileReader();
                            reader.onloadend = function() {
                                androidBridge.saveCurrentBase64File(reader.result, url);
                            };
                            reader.readAsDataURL(blob); // converte in Base64 con prefisso MIME

                            return url; // restituisco l’URL come farebbe normalmente
                        };
                    })();
                ";

                webView.EvaluateJavascript(js, null);
            }

            public override void OnLoadResource(Android.Webkit.WebView view, string url)
            {
                // This override and both OnReceivedError overloads only defer to the base class,
                // wrapping the call so that exceptions go to App.ManageException.
                try
                {
                    base.OnLoadResource(view, url);

                }
                catch (Exception ex)
                {
                    App.ManageException(ex);
                }
            }

            /// <summary>
            /// Legacy overload called on older Android versions; the IWebResourceRequest overload
            /// below serves API 23 and later.
            /// </summary>
            public override void OnReceivedError(Android.Webkit.WebView view, [Android.Runtime.GeneratedEnum] ClientError errorCode, string description, string failingUrl)
            {
                try
                {
                    base.OnReceivedError(view, errorCode, description, failingUrl);

                }
                catch (Exception ex)
                {
                    App.ManageException(ex);
                }
            }

            public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
            {
                try
                {
                    base.OnReceivedError(view, request, error);

                }
                catch(Exception ex)
                {
                    App.ManageException(ex);
                }
            }
        }

    }

    /// <summary>
    /// Class that will be a delegate methon to handle postMessage, it will parse the JSON an launch an event to the page.
    /// </summary>
    public class JsBridge : Java.Lang.Object
    {
        /// <summary>
        /// The Forms control that receives forwarded messages through RaiseJsMessage.
        /// </summary>
        private readonly Controls.WebViewAdvanced webView;
        private readonly Android.Content.Context _context;
        /// <summary>
        /// Maps each blob URL to its PDF data URL. SaveCurrentBase64File fills it and
        /// OpenCurrentBase64File reads it; entries are added or overwritten but never removed while
        /// the bridge lives.
        /// </summary>
        private Dictionary<string, string> base64Files = new Dictionary<string, string>();

        public JsBridge(Context context, Controls.WebViewAdvanced webView)
        {
            _context = context;
            this.webView = webView;
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("postMessage")]
        public void PostMessage(string json)
        {
            Console.WriteLine("[AndroidBridge] Ricevuto: " + json);
            try
            {
                var msg = Newtonsoft.Json.JsonConvert.DeserializeObject<JsActionMessage>(json);
                // Only messages whose Message field lowercases to "action from iframe" are
                // forwarded; for example, "Action From IFrame" matches. Any other value, or JSON
                // that parses to null, is dropped silently, and parse errors are only written to
                // the console.
                if (msg?.Message?.ToLower() == "action from iframe")
                {
                    // JavascriptInterface calls arrive on a WebView background thread, so the
                    // event is raised on the UI thread for handlers that touch Forms views.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        
                        webView.RaiseJsMessage(msg);
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore parsing: " + ex.Message);
            }
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("openPdf")]
        public void OpenPdf(string url)
        {
            try
            {
                var uri = Android.Net.Uri.Parse(url);
                var scheme = uri?.Scheme?.ToLowerInvariant();
                // Only http and https go on to the viewer. Schemes such as file:, content: or
                // blob:, and a null scheme from an unparseable string, return without any message.
                if (scheme != "http" && scheme != "https")
                    return;

                LaunchPdfViewer(uri);
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => Android.Widget.Toast.MakeText(_context, "Errore apertura PDF: " + ex.Message, Android.Widget.ToastLength.Long).Show());
            }
        }

        private void LaunchPdfViewer(Android.Net.Uri uri)
        {
            try
            {
                var intent = new Android.Content.Intent(Intent.ActionView);
                intent.SetDataAndType(uri, "application/pdf");
                // NewTask lets StartActivity work from a context that is not an Activity.
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);

                // Each app able to handle the PDF intent also gets an explicit read grant, which
                // the FileProvider content URI from OpenCurrentBase64File needs. If no app
                // matches, StartActivity throws ActivityNotFoundException, which is shown as a
                // toast.
                var resInfoList = _context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);

                foreach (var item in resInfoList)
                {
                    var packageName = item.ActivityInfo.PackageName;
                    _context.GrantUriPermission(packageName, uri, ActivityFlags.GrantReadUriPermission);

                }

                _context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                Device.BeginInvokeOnMainThread(() => Android.Widget.Toast.MakeText(_context, "Nessuna app trovata per aprire PDF", Android.Widget.ToastLength.Long).Show());
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => Android.Widget.Toast.MakeText(_context, "Errore apertura PDF: " + ex.Message, Android.Widget.ToastLength.Long).Show());
            }
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("saveCurrentBase64File")]
        public void SaveCurrentBase64File(string content, string blobUrl)
        {
            try
            {
                // Keeps only strings that start with "data" and contain "pdf", such as
                // "data:application/pdf;base64,...", and ignores other blobs. An existing key is
                // overwritten, so the newest content for a blob URL wins.
                if (content != null &&  content.StartsWith("data") && content.Contains("pdf"))
                {
                    if (base64Files.ContainsKey(blobUrl))
                    {
                        base64Files[blobUrl] = content;
                    }
                    else
                    {
                        base64Files.Add(blobUrl, content);
                    }
                }

            }
            catch (ActivityNotFoundException ex)
            {
                Device.BeginInvokeOnMainThread(() => Android.Widget.Toast.MakeText(_context, "Nessuna app trovata per aprire PDF " + ex.Message, Android.Widget.ToastLength.Long).Show());
            }
        }

        [Android.Webkit.JavascriptInterface]
        [Java.Interop.Export("openCurrentBase64File")]
        public void OpenCurrentBase64File(string url)
        {
            try
            {
                // A null or unknown URL does nothing, for example when the click comes before the
                // FileReader has finished.
                if (url != null && base64Files.ContainsKey(url))
                {
                    var base64WithMimeType = base64Files[url];
                    // Splitting on commas separates the "data:application/pdf;base64" header from
                    // the payload; element 1 is the Base64 text, which is decoded to raw bytes.
                    byte[] bytes = Android.Util.Base64.Decode(base64WithMimeType.Split(",")[1], Android.Util.Base64Flags.Default);

                    // The yyyyMMdd_HHmmss stamp makes names unique to the second. Two opens within
                    // the same second reuse the name, and the output stream below then replaces
                    // the earlier content.
                    string fileName = $"richiesta_prelievo_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";

                    // The file is written to the shared public Downloads folder, not to
                    // app-private storage.
                    var directory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
                    var file = new Java.IO.File(directory, fileName);

                    //// Crea il file se non esiste
                    if (!file.Exists())
                        file.CreateNewFile();

                    // Scrivi i bytes nel file
                    using (var fos = new Java.IO.FileOutputStream(file))
                    {
                        fos.Write(bytes);
                    }

                    // The authority is the package name plus ".fileprovider". It must match a
                    // provider declared for the app that covers this path, or GetUriForFile throws
                    // and the general catch shows a toast.
                    var fileUri = AndroidX.Core.Content.FileProvider.GetUriForFile(_context, _context.PackageName + ".fileprovider", file);

                    LaunchPdfViewer(fileUri);
                }


            }
            catch (ActivityNotFoundException ex)
            {
                Device.BeginInvokeOnMainThread(() => Android.Widget.Toast.MakeText(_context, "Nessuna app trovata per aprire PDF " + ex.Message, Android.Widget.ToastLength.Long).Show());
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => Android.Widget.Toast.MakeText(_context, "Errore apertura PDF: " + ex.Message, Android.Widget.ToastLength.Long).Show());
            }
        }

    }
}
