/*
 * Hosts two WebView renderers, a JavaScript bridge and a cookie-clearing service.
 * WebViewChromeRenderer sets up the native WebView and installs a chrome client that asks the user
 * about page permission requests and serves file-upload inputs with a chooser that mixes content
 * picking and camera capture. The pending upload callback and camera path live on the renderer
 * until the activity result reaches OnActivityResult, typically through the static Instance.
 * CasinoWebViewAdvancedRenderer blocks navigation to other hosts and, after each page load,
 * injects script that sends posted messages to JsCasinoBridge, which re-raises recognized actions
 * on the main thread.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Webkit;
using AndroidX.Core.Content;
using System;
using System.IO;
using App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;
using Environment = Android.OS.Environment;
using Object = Java.Lang.Object;
using WebView = Android.Webkit.WebView;
using WebViewClient = Android.Webkit.WebViewClient;
using Android.App;
using Android.Net.Http;
using Activity = Android.App.Activity;
using Android.Graphics.Drawables;
using Uri = Android.Net.Uri;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using App.Interfaces;
using Xamarin.Forms.Internals;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(global::App.Controls.WebViewChrome), typeof(App.Droid.Renderer.WebViewChromeRenderer))]
[assembly: ExportRenderer(typeof(global::App.Controls.CasinoWebViewAdvanced), typeof(App.Droid.Renderer.CasinoWebViewAdvancedRenderer))]
[assembly: Xamarin.Forms.Dependency(typeof(App.Droid.Renderer.WebViewSessionService))]
namespace App.Droid.Renderer;

public class WebViewChromeRenderer : WebViewRenderer
{
    /// <summary>
    /// Set by every constructor, so it points at the most recently built renderer; code outside the
    /// renderer can reach OnActivityResult only through this.
    /// </summary>
    public static WebViewChromeRenderer Instance { get; private set; }
    /// <summary>
    /// Matched in OnActivityResult to pick the file chooser's result out of every other activity
    /// result.
    /// </summary>
    private const int FileChooserRequestCode = 1;
    /// <summary>
    /// Upload callback the WebView is waiting on. Set in OnShowFileChooser and answered once and
    /// cleared in OnActivityResult; at most one is pending, since a new chooser first answers the
    /// old one with null.
    /// </summary>
    private IValueCallback filePathCallback;
    /// <summary>
    /// File the camera was told to write to; OnActivityResult uses it when the result carries no
    /// data Uri.
    /// </summary>
    private string cameraPhotoPath;
    private Activity ActivityContext { get; set; }
    public WebViewChromeRenderer(Android.Content.Context context) : base(context)
    {
        // Null when the context is not an Activity; the FileProvider call in OnActivityResult
        // needs it.
        ActivityContext = context as Activity;
        Instance = this;
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
    {
        base.OnElementChanged(e);
        if (Control != null)
        {
            Control.Settings.JavaScriptEnabled = true;
            // Wipes the cache, disk files included, each time a native control gets a new element.
            Control.ClearCache(true);
            Control.Settings.BuiltInZoomControls = true;
            Control.Settings.DisplayZoomControls = false;
            // Pages may load file URLs, but the next two settings stop scripts in file-URL pages
            // from reading other files or other origins.
            Control.Settings.AllowFileAccess = true;
            Control.Settings.AllowFileAccessFromFileURLs = false;
            Control.Settings.AllowUniversalAccessFromFileURLs = false;
            Control.Settings.LoadWithOverviewMode = true;
            Control.Settings.UseWideViewPort = true;
            Control.Settings.MediaPlaybackRequiresUserGesture = false;
            // The chrome client gets the renderer so it can store the upload callback and photo
            // path on it.
            Control.SetWebChromeClient(new WebViewChromeAndroid(this));

            // Hardware layers are used from API 19 (KitKat) on and software layers below that.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                // API 19+ Hardware acceleration può essere utile sui dispositivi Android più recenti
                Control.SetLayerType(LayerType.Hardware, null);
            }
            else
            {
                // Per Android 4.3 e inferiori
                Control.SetLayerType(LayerType.Software, null);
            }
            if (e.NewElement != null)
            {
                var view = e.NewElement as WebViewChrome;
                if (!view.VerticalScrolling)
                {
                    Control.VerticalScrollBarEnabled = false;

                    // Marking only Move events as handled keeps drags from the WebView, so it
                    // cannot scroll, while Down and Up still reach it and taps keep working.
                    Control.Touch += (sender, touch) =>
                    {
                        touch.Handled = touch.Event.Action == MotionEventActions.Move;
                    };
                }
            }
        }
    }
    /// <summary>
    /// Three outcomes: Ok with a data Uri gives that Uri; Ok without one but with a saved camera
    /// path gives a FileProvider Uri for the photo; anything else gives null, which the WebView
    /// treats as a cancelled upload.
    /// </summary>
    public void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        if (requestCode == FileChooserRequestCode && filePathCallback != null)
        {
            Uri[] results = null;

            if (resultCode == Result.Ok)
            {
                // A camera app given an output Uri writes the photo there and may return no data,
                // hence the fallback to the saved path.
                if (data != null && data.Data != null)
                {
                    results = new Uri[] { data.Data };
                }
                else if (!string.IsNullOrEmpty(cameraPhotoPath))
                {
                    var file = new Java.IO.File(cameraPhotoPath);
                    // The authority must match the one OnShowFileChooser used for the camera
                    // output, or the lookup fails.
                    results = new[] { FileProvider.GetUriForFile(
                    ActivityContext,
                    ActivityContext.PackageName + ".fileprovider",
                    file
                ) };
                }
            }

            // The callback is answered first, then both fields are cleared, so a later result with
            // the same request code finds nothing pending and does nothing.
            filePathCallback.OnReceiveValue(results);
            filePathCallback = null;
            cameraPhotoPath = null;
        }
    }
    public class WebViewChromeAndroid : FormsWebChromeClient
    {
        private readonly WebViewChromeRenderer _renderer;
        private readonly Activity _activity;

        public WebViewChromeAndroid(WebViewChromeRenderer renderer)
        {
            _renderer = renderer;
            // The renderer's context as the hosting activity; both overrides use it to show
            // dialogs and start activities.
            _activity = _renderer.Context as MainActivity;
        }

        /// <summary>
        /// The dialog is built on the UI thread and cannot be dismissed, so every request ends in
        /// exactly one Grant or Deny. Grant passes all requested resources at once; there is no
        /// per-resource choice.
        /// </summary>
        [Android.Annotation.TargetApiAttribute(Value = 21)]
        public override void OnPermissionRequest(PermissionRequest request)
        {
            _activity.RunOnUiThread(() =>
            {
                // May be null; the message then lists nothing after "wants to use:".
                var resources = request.GetResources();
                new Android.App.AlertDialog.Builder(_activity)
                    .SetMessage(request.Origin + " wants to use: " + string.Join(", ", resources ?? new string[0]))
                    .SetPositiveButton("Allow", (s, a) => request.Grant(resources))
                    .SetNegativeButton("Deny", (s, a) => request.Deny())
                    .SetCancelable(false)
                    .Show();
            });
        }

        /// <summary>
        /// The accept types in fileChooserParams are not read, so every upload gets the same
        /// chooser with any MIME type allowed.
        /// </summary>
        public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            // Any earlier upload still waiting is cancelled with null rather than left without an
            // answer.
            _renderer.filePathCallback?.OnReceiveValue(null);
            _renderer.filePathCallback = filePathCallback;

            try
            {
                // Crea cartella
                var storageDir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "NorlerexFolder");
                if (!storageDir.Exists())
                {
                    storageDir.Mkdirs();
                }

                // The tick count keeps names distinct between calls, giving names such as
                // IMG_<ticks>.jpg.
                var file = new Java.IO.File(storageDir + Java.IO.File.Separator + "IMG_" + DateTime.Now.Ticks + ".jpg");


                // Saved before the chooser starts so OnActivityResult can find the photo when the
                // result has no data.
                _renderer.cameraPhotoPath = file.AbsolutePath;

                Intent takePictureIntent = new Intent(MediaStore.ActionImageCapture);
                // If no camera app resolves, the output extra is skipped, but the intent is still
                // offered in the chooser below.
                if (takePictureIntent.ResolveActivity(_activity.PackageManager) != null)
                {
                    Android.Net.Uri photoUri = FileProvider.GetUriForFile(_activity, _activity.PackageName + ".fileprovider", file);
                    takePictureIntent.PutExtra(MediaStore.ExtraOutput, photoUri);
                }
                // The same path is also published as a file-scheme Uri on MainActivity's static
                // imageUri; OnActivityResult here uses the saved path instead.
                MainActivity.imageUri = Uri.FromFile(file);
                Intent contentSelectionIntent = new Intent(Intent.ActionGetContent);
                contentSelectionIntent.AddCategory(Intent.CategoryOpenable);
                contentSelectionIntent.SetType("*/*");

                // The chooser wraps the content picker and adds the camera intent as an extra
                // initial choice; either result comes back under FileChooserRequestCode.
                Intent chooserIntent = new Intent(Intent.ActionChooser);
                chooserIntent.PutExtra(Intent.ExtraIntent, contentSelectionIntent);
                chooserIntent.PutExtra(Intent.ExtraTitle, "Select Source");
                chooserIntent.PutExtra(Intent.ExtraInitialIntents, new Intent[] { takePictureIntent });

                _activity.StartActivityForResult(chooserIntent, FileChooserRequestCode);
                // Returning true tells the WebView the app owns the callback. On an exception
                // false is returned and the callback is neither answered nor kept here.
                return true;
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
                _renderer.filePathCallback = null;
                return false;
            }
        }
    }

}

public class CasinoWebViewAdvancedRenderer : WebViewRenderer
{
    /// <summary>
    /// Run after each finished page load. It replaces window.postMessage and also listens for
    /// message events; either way the value is JSON.stringify'd and passed to the bridge named
    /// androidBridge. posting {action:'closeCasinoWeb'} sends the text {"action":"closeCasinoWeb"},
    /// while posting 'hi' sends "hi" with quotes, which the bridge's JObject.Parse rejects and only
    /// logs.
    /// </summary>
    private const string JavascriptToInject = @"
            (function() {
                var originalPostMessage = window.postMessage;
                window.postMessage = function(message, targetOrigin) {
                    try {
                        console.log('Message => ', JSON.stringify(message));
                        androidBridge.postMessage(JSON.stringify(message));
                    } catch (e) {
                        console.error('Errore invio a AndroidBridge', e);
                    }
                };
                window.addEventListener('message', function(event) {
                    try {
                        console.log('Message => ', JSON.stringify(event.data));
                        androidBridge.postMessage(JSON.stringify(event.data));
                    } catch (e) {
                        console.error('Errore invio a AndroidBridge', e);
                    }
                });

            })();
        ";

    public CasinoWebViewAdvancedRenderer(Android.Content.Context context) : base(context)
    {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
    {
        // Any failure while configuring goes to App.ManageException instead of escaping the
        // renderer.
        try
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control != null)
            {
                var element = e.NewElement as CasinoWebViewAdvanced;
                var color = Color.Rgb(45, 56, 68);
                Control.SetBackgroundColor(color);
                Control.SetLayerType(LayerType.Hardware, null);
                // The same color goes on the WebView and on the renderer view behind it.
                this.SetBackgroundColor(color);
                Control.SetWebViewClient(new AdvancedWebViewClient(this, enabledPostMessage: true));
                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.DisplayZoomControls = false;
                Control.Settings.MediaPlaybackRequiresUserGesture = false;
                Control.Settings.LoadWithOverviewMode = true;
                Control.Settings.UseWideViewPort = true;
                // JavaScript, DOM storage and the bridge are enabled only when the element really
                // is a CasinoWebViewAdvanced.
                if (element != null)
                {
                    // Unhooked in Dispose.
                    element.Navigating += OnNavigating;

                    Control.Settings.JavaScriptEnabled = true;
                    Control.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                    Control.Settings.DomStorageEnabled = true;

                    var jsBridge = new JsCasinoBridge(Context, element);
                    // The name must match the androidBridge global that the injected script calls.
                    Control.AddJavascriptInterface(jsBridge, "androidBridge");
                }
            }
        }
        catch (Exception ex)
        {
            App.ManageException(ex);
        }

    }

    private void OnNavigating(object sender, WebNavigatingEventArgs e)
    {
        var url = e.Url;
        var webView = sender as CasinoWebViewAdvanced;
        var currentUrl = (webView?.Source as UrlWebViewSource)?.Url;

        if (!AreHostsEqual(currentUrl, url))
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Short-circuits: both URLs must yield a host, and the lowercased hosts must be equal.
    /// </summary>
    private bool AreHostsEqual(string url1, string url2)
    {
        return TryGetHost(url1, out var host1) &&
               TryGetHost(url2, out var host2) &&
               host1 == host2;
    }
    private bool TryGetHost(string url, out string host)
    {
        host = null;

        // Primo tentativo: parsing come URI assoluto
        if (System.Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            host = uri.Host.ToLowerInvariant();
            return true;
        }

        // Secondo tentativo: aggiungi scheme se mancante
        if (System.Uri.TryCreate("http://" + url, UriKind.Absolute, out uri))
        {
            host = uri.Host.ToLowerInvariant();
            return true;
        }

        // Fallback estremo: estrai manualmente
        try
        {
            // Takes the text after the first "://" up to the first '/' or ':', so "Host:8080/x"
            // gives "host". Split always yields at least one element, so parts[0] exists; the
            // catch turns any exception, such as one from a null url, into false.
            var s = url;
            var idx = url.IndexOf("://");
            if (idx >= 0) s = url.Substring(idx + 3);
            var parts = s.Split('/', ':');
            host = parts[0].ToLowerInvariant();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Removing the Navigating handler stops the element from calling into this renderer once it is
    /// disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        var view = Element as CasinoWebViewAdvanced;
        if (disposing && Element != null && view != null)
        {
            view.Navigating -= OnNavigating;
        }
        base.Dispose(disposing);
    }


    /// <summary>
    /// Each override wraps its work in try/catch and reports failures to App.ManageException, so a
    /// client callback does not throw back into the WebView.
    /// </summary>
    internal class AdvancedWebViewClient : FormsWebViewClient
    {
        private readonly bool enabledPostMessage;

        public AdvancedWebViewClient(CasinoWebViewAdvancedRenderer renderer, bool? enabledPostMessage) : base(renderer)
        {
            // A null flag counts as false.
            this.enabledPostMessage = enabledPostMessage.GetValueOrDefault();
        }

        /// <summary>
        /// Every certificate error cancels the load; there is no path that proceeds.
        /// </summary>
        public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, SslError error)
        {
            try
            {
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
        /// Injects the postMessage hook after every finished load so each new document gets it:
        /// EvaluateJavascript on API 19 and later, a javascript: URL below that.
        /// </summary>
        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            try
            {
                base.OnPageFinished(view, url);
                if (enabledPostMessage)
                {
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                    {
                        view.EvaluateJavascript(JavascriptToInject, null);

                    }
                    else
                    {
                        view.LoadUrl("javascript:" + JavascriptToInject);
                    }
                }
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        public override void OnLoadResource(WebView view, string url)
        {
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
        /// Older error callback, which carries only an error code and URL; the overload below takes
        /// request-based errors.
        /// </summary>
        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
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
        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            try
            {
                base.OnReceivedError(view, request, error);
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }
    }

}

/// <summary>
/// Receives JSON text from page script through the androidBridge global and re-raises known actions
/// on the Forms element as new objects.
/// </summary>
public class JsCasinoBridge : Java.Lang.Object
{
    private readonly CasinoWebViewAdvanced webView;
    private readonly Context _context;

    public JsCasinoBridge(Context context, CasinoWebViewAdvanced webView)
    {
        _context = context;
        this.webView = webView;
    }

    /// <summary>
    /// JavascriptInterface exposes the method to page script, and Export gives it the Java name
    /// postMessage that the injected script calls. The WebView calls it off the UI thread, hence
    /// the switch to the main thread below.
    /// </summary>
    [Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("postMessage")]
    public void PostMessage(string json)
    {
        Console.WriteLine("[AndroidBridge] Ricevuto: " + json);
        try
        {
            var obj = JObject.Parse(json);
            // A message with no action does nothing.
            var action = obj["action"]?.Value<string>();
            if (action != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Matching is case-sensitive after trimming, so " closeCasinoWeb " matches but
                    // "CloseCasinoWeb" does not; unknown actions are ignored. Each case builds a
                    // fresh object, so fields other than action (and params for login) never reach
                    // the element.
                    switch (action.Trim())
                    {
                        case "closeCasinoWeb":
                            var closeObj = new JObject();
                            closeObj["action"] = "closeCasinoWeb";
                            webView?.RaiseJsMessage(closeObj);
                            break;
                        case "login4casino":
                            var loginObj = new JObject();
                            loginObj["action"] = "login4casino";
                            // A plain params value is copied as a string; an object or array
                            // is copied whole.
                            loginObj["params"] = obj["params"] is JContainer container ? container.DeepClone() : (JToken)obj["params"]?.Value<string>();
                            webView?.RaiseJsMessage(loginObj);
                            break;
                        case "casino4logout":
                            var logoutObj = new JObject();
                            logoutObj["action"] = "casino4logout";
                            webView?.RaiseJsMessage(logoutObj);
                            break;
                    }
                });
            }
        }
        catch (Exception ex)
        {
            // Parse errors are only written to the console; the page gets no reply.
            Console.WriteLine("Errore parsing: " + ex.Message);
        }
    }

}

public class WebViewSessionService : IWebViewSessionService
{
    /// <summary>
    /// Removes every cookie in the app's shared CookieManager, for all sites and not just this
    /// view, then flushes the store.
    /// </summary>
    public void ClearSession(WebViewAdvanced webView)
    {
        // Cancella cookie WebView
        CookieManager.Instance.RemoveAllCookies(null);
        CookieManager.Instance.Flush();

        // Setting Source touches the view, so it runs on the main thread.
        Device.BeginInvokeOnMainThread(() =>
        {
            // Sostituisci con html/pagina vuota, oppure rimuovi dal layout
            webView.Source = "about:blank";
        });
    }
}
