// Stand-in for Android.Webkit and AndroidX's FileProvider. The WebView runs no JavaScript: it keeps
// its settings, clients, interfaces and every script it is given, posts each load to the main
// looper, and offers host-side calls for what a page does (a link tap, a call to an interface, a
// file input, a permission request).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Net.Http;
using Android.OS;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public enum ClientError
    {
        Unknown = -1
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    internal sealed class WebResourceRequest : IWebResourceRequest
    {
        public WebResourceRequest(string url)
        {
            Url = Android.Net.Uri.Parse(url);
        }

        public Android.Net.Uri Url { get; }
    }

    public class WebResourceError : Java.Lang.Object
    {
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        /// <summary>Null while undecided, then whether the load went on.</summary>
        public bool? Proceeded { get; private set; }

        public void Proceed() => Proceeded = true;

        public void Cancel() => Proceeded = false;
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
    }

    public class PermissionRequest : Java.Lang.Object
    {
        private readonly string[] resources;

        public PermissionRequest(Android.Net.Uri origin, string[] resources)
        {
            Origin = origin;
            this.resources = resources;
        }

        public Android.Net.Uri Origin { get; }

        /// <summary>Null while unanswered, then the resources granted (none when denied).</summary>
        public string[] GrantedResources { get; private set; }

        public string[] GetResources() => resources;

        public void Grant(string[] granted) => GrantedResources = granted;

        public void Deny() => GrantedResources = new string[0];
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

        public virtual void OnPageFinished(WebView view, string url) { }

        public virtual void OnLoadResource(WebView view, string url) { }

        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }

        /// <summary>As Android's default: the load is cancelled.</summary>
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error) => handler.Cancel();
    }

    public class WebChromeClient : Java.Lang.Object
    {
        /// <summary>As Android's default: the request is denied.</summary>
        public virtual void OnPermissionRequest(PermissionRequest request) => request.Deny();

        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public abstract class FileChooserParams : Java.Lang.Object
        {
        }

        internal sealed class FileInputParams : FileChooserParams
        {
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, List<string>> cookies = new Dictionary<string, List<string>>();

        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>
        /// Each value is appended under the exact URL string, unlike Android, which parses the
        /// cookie and replaces any earlier cookie of the same name for that domain.
        /// </summary>
        public void SetCookie(string url, string value)
        {
            if (!cookies.TryGetValue(url, out var list))
                cookies[url] = list = new List<string>();
            list.Add(value);
        }

        public bool HasCookies() => cookies.Count > 0;

        public void RemoveAllCookies(IValueCallback callback)
        {
            var removed = cookies.Count > 0;
            cookies.Clear();
            callback?.OnReceiveValue(removed);
        }

        /// <summary>
        /// Android writes the cookies to persistent storage here; this stub does nothing.
        /// </summary>
        public void Flush()
        {
        }
    }

    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
        public WebViewClient WebViewClient { get; private set; }
        public WebChromeClient WebChromeClient { get; private set; }
        public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();
        public List<string> EvaluatedScripts { get; } = new List<string>();
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => JavascriptInterfaces[name] = obj;

        /// <summary>
        /// No script runs and resultCallback is never called, where Android delivers the script's
        /// result to it.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => EvaluatedScripts.Add(script);

        /// <summary>
        /// Nothing is cleared here, unlike Android, which empties the WebView's resource cache.
        /// </summary>
        public void ClearCache(bool includeDiskFiles)
        {
        }

        /// <summary>A javascript: URL is kept as a script; any other URL is loaded, its end posted to the looper.</summary>
        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:"))
            {
                EvaluatedScripts.Add(url.Substring("javascript:".Length));
                return;
            }
            Url = url;
            // No page is fetched and no OnPageStarted or error callback comes; only OnPageFinished
            // is posted, and it runs when the host drains the main looper with RunUntilIdle.
            Looper.MainLooper.Post(() => WebViewClient?.OnPageFinished(this, url));
        }

        /// <summary>
        /// The data, MIME type, encoding and history URL are ignored: only the base URL, or
        /// about:blank when it is null, is loaded as if by LoadUrl.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) =>
            LoadUrl(baseUrl ?? "about:blank");

        // Host-side calls: what the page does.

        /// <summary>A navigation the page starts, such as a link tap: the client may take it over.</summary>
        public void NavigateFromPage(string url)
        {
            if (WebViewClient?.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)) != true)
                LoadUrl(url);
        }

        /// <summary>
        /// The page calls window.name.method(args): only a method marked for JavaScript and exported under
        /// that name, run on the JavaBridge thread; what it throws there crashes the app, so it is rethrown.
        /// </summary>
        public object InvokeJavascriptInterface(string name, string method, params object[] args)
        {
            var target = JavascriptInterfaces[name];
            var member = target.GetType().GetMethods().Single(m =>
                m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null &&
                m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == method);
            object result = null;
            Exception crash = null;
            var bridge = new System.Threading.Thread(() =>
            {
                try
                {
                    result = member.Invoke(target, args);
                }
                catch (TargetInvocationException e)
                {
                    crash = e.InnerException;
                }
            }) { Name = "JavaBridge" };
            bridge.Start();
            bridge.Join();
            if (crash != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(crash);
            return result;
        }

        /// <summary>The page's file input is tapped; whether the chrome client took the callback.</summary>
        public bool ShowFileChooser(IValueCallback filePathCallback) =>
            WebChromeClient?.OnShowFileChooser(this, filePathCallback, new WebChromeClient.FileInputParams()) ?? false;

        /// <summary>The page asks for resources such as the camera.</summary>
        public PermissionRequest RequestPermission(string origin, params string[] resources)
        {
            var request = new PermissionRequest(Android.Net.Uri.Parse(origin), resources);
            (WebChromeClient ?? new WebChromeClient()).OnPermissionRequest(request);
            return request;
        }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>Maps files to content:// URIs through the manifest's provider and its paths resource.</summary>
    public class FileProvider : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var output = AppContext.BaseDirectory;
            var provider = XDocument.Load(Path.Combine(output, "Properties", "AndroidManifest.xml")).Descendants("provider")
                .FirstOrDefault(p => (string)p.Attribute(AndroidNs + "authorities") == authority)
                ?? throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var resource = (string)provider.Elements("meta-data").First().Attribute(AndroidNs + "resource");
            var paths = XDocument.Load(Path.Combine(output, "Resources", resource.TrimStart('@') + ".xml")).Root.Elements();
            var filePath = file.AbsolutePath;
            var match = paths
                .Select(p => (Name: (string)p.Attribute("name"), Root: Path.GetFullPath(Path.Combine(RootOf(p.Name.LocalName, context), (string)p.Attribute("path") ?? ""))))
                .Where(p => filePath.StartsWith(p.Root.TrimEnd('/') + "/"))
                .OrderByDescending(p => p.Root.Length)
                .FirstOrDefault();
            if (match.Name == null)
                throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + filePath);
            var relative = filePath.Substring(match.Root.TrimEnd('/').Length + 1);
            return Android.Net.Uri.Parse($"content://{authority}/{Uri.EscapeDataString(match.Name)}/{string.Join("/", relative.Split('/').Select(Uri.EscapeDataString))}");
        }

        /// <summary>
        /// Only external-path and cache-path roots are known here; Android's FileProvider also
        /// accepts files-path, root-path and the external files, cache and media paths, which this
        /// stub rejects with IllegalArgumentException.
        /// </summary>
        private static string RootOf(string element, Context context) => element switch
        {
            "external-path" => Android.OS.Environment.ExternalStorageDirectory.AbsolutePath,
            "cache-path" => context.CacheDir.AbsolutePath,
            _ => throw new Java.Lang.IllegalArgumentException("Unsupported path element " + element)
        };
    }
}
