/*
 * Checks the app's Android web views and their JavaScript bridges: the settings and scripts each
 * renderer applies, the messages the page posts, opening and saving PDF files, the file chooser
 * with its camera option, permission prompts and keeping the casino view on one host. Each test
 * launches the app, shows the Forms web view through Show and then acts on the native WebView as a
 * page would, calling the androidBridge interface through Page, which runs the main looper
 * afterward. Started activities, URI grants, toasts and dialogs are read back from ActivityThread,
 * and WithoutStorage makes shared storage fail for the cases that need a write error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Net.Http;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Webkit;
using App.Controls;
using App.Droid.Renderer;
using Newtonsoft.Json.Linq;
using SharedLayer.Json;
using Xamarin.Forms;
using Xunit;
using AWebView = Android.Webkit.WebView;
using Rectangle = Xamarin.Forms.Rectangle;

namespace App.Droid.Tests
{
    public class WebViewTests
    {
        /// <summary>
        /// Package name given to the installed PDF viewer; the URI grants are checked against it.
        /// </summary>
        private const string PdfViewer = "com.example.pdfviewer";

        /// <summary>
        /// Records each value the web view passes to a file chooser callback: an array of URIs, or
        /// null when nothing is picked.
        /// </summary>
        private sealed class Callback : Java.Lang.Object, IValueCallback
        {
            public List<object[]> Values { get; } = new List<object[]>();

            /// <summary>
            /// The cast leaves null as null, so a cancelled chooser is recorded as a null entry.
            /// </summary>
            public void OnReceiveValue(Java.Lang.Object value) => Values.Add((object[])value);
        }

        private static AWebView Show(Xamarin.Forms.WebView view)
        {
            Droid.Show(view, new Rectangle(0, 0, 300, 500));
            return Droid.ControlOf<AWebView>(view);
        }

        /// <summary>Runs the action with the shared storage unavailable: its path runs through a file.</summary>
        private static T WithoutStorage<T>(Func<T> action)
        {
            // A temp file placed where a directory is expected makes any folder under it
            // impossible to create, so writes to the storage path fail.
            var blocker = Path.GetTempFileName();
            var original = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
            System.Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", Path.Combine(blocker, "sdcard"));
            try
            {
                return action();
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", original);
                // The variable is restored before the blocking file is deleted, so no later code
                // sees the broken path.
                File.Delete(blocker);
            }
        }

        private static object Page(AWebView control, string method, params object[] args)
        {
            var result = control.InvokeJavascriptInterface("androidBridge", method, args);
            // Bridge calls may post work to the main thread, so the looper is run before the test
            // reads their effects.
            Looper.MainLooper.RunUntilIdle();
            return result;
        }

        [Fact]
        public void WebViewAdvancedWithPostMessageBridgesThePageAfterEachLoad()
        {
            Droid.Launch();
            var control = Show(new WebViewAdvanced { Source = "https://example.com/", EnablePostMessage = true });

            Assert.True(control.Settings.BuiltInZoomControls && control.Settings.LoadWithOverviewMode && control.Settings.UseWideViewPort);
            Assert.False(control.Settings.DisplayZoomControls || control.Settings.MediaPlaybackRequiresUserGesture);
            Assert.True(control.Settings.JavaScriptEnabled && control.Settings.DomStorageEnabled);
            Assert.IsType<JsBridge>(control.JavascriptInterfaces["androidBridge"]);
            Assert.Equal(LayerType.Hardware, control.LayerType);
            Assert.True(control.VerticalScrollBarEnabled);
            control.NavigateFromPage("https://example.com/next");
            Looper.MainLooper.RunUntilIdle();
            // Two scripts are evaluated for each load: the first load gives indexes 0 and 1, and
            // the navigation adds the post message hook at 2 and the base64 interceptor at 3.
            Assert.Equal(4, control.EvaluatedScripts.Count);
            Assert.Contains("androidBridge.postMessage(message)", control.EvaluatedScripts[2]);
            Assert.Contains("saveCurrentBase64File", control.EvaluatedScripts[3]);

            var handler = new SslErrorHandler();
            // An SSL error must be refused: the handler is never told to proceed.
            control.WebViewClient.OnReceivedSslError(control, handler, new SslError(3, "https://example.com/"));
            Assert.False(handler.Proceeded);
        }

        [Fact]
        public void WebViewAdvancedWithoutPostMessageOrScrollingGetsOnlyTheInterceptorAndKeepsMoves()
        {
            Droid.Launch();
            var control = Show(new WebViewAdvanced { Source = "https://example.com/", VerticalScrolling = false });

            // Without post messaging, JavaScript stays off and no bridge is added, yet the base64
            // interceptor script is still evaluated once.
            Assert.False(control.Settings.JavaScriptEnabled);
            Assert.Empty(control.JavascriptInterfaces);
            Assert.Contains("saveCurrentBase64File", Assert.Single(control.EvaluatedScripts));
            Assert.False(control.VerticalScrollBarEnabled);
            // With vertical scrolling off, the control still reports Move events as handled but
            // not Down.
            Assert.True(control.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Move, 1, 1, 0)));
            Assert.False(control.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 1, 1, 0)));
        }

        [Fact]
        public void JsBridgeRaisesOnlyTheIframeActionMessage()
        {
            Droid.Launch();
            var view = new WebViewAdvanced { Source = "https://example.com/", EnablePostMessage = true };
            var control = Show(view);
            var messages = new List<JsActionMessage>();
            view.JsMessage += (s, message) => messages.Add(message);

            // Only the message "Action from iframe" is raised; other valid JSON is dropped and
            // JSON that fails to parse is logged to the console instead of thrown.
            Page(control, "postMessage", "{\"message\":\"Action from iframe\",\"amount\":5}");
            Page(control, "postMessage", "{\"message\":\"something else\"}");
            var console = Droid.Console(() => Page(control, "postMessage", "not json"));

            Assert.Equal("Action from iframe", Assert.Single(messages).Message);
            Assert.Contains("Errore parsing", console);
        }

        [Fact]
        public void JsBridgeOpensAWebPdfInTheViewerWithAReadGrant()
        {
            Droid.Launch();
            ActivityThread.InstalledApps.Add(new InstalledApp(PdfViewer, Intent.ActionView, "application/pdf"));
            var control = Show(new WebViewAdvanced { Source = "https://example.com/", EnablePostMessage = true });

            Page(control, "openPdf", "https://example.com/doc.pdf");

            var intent = Assert.Single(ActivityThread.StartedActivities);
            Assert.Equal((Intent.ActionView, "https://example.com/doc.pdf", "application/pdf"), (intent.Action, intent.Data.ToString(), intent.Type));
            // The viewer gets a read grant on the same URI it is asked to open.
            Assert.Equal((PdfViewer, intent.Data), Assert.Single(ActivityThread.UriGrants));
        }

        [Fact]
        public void JsBridgeIgnoresOtherSchemesAndToastsWhenNoViewerIsInstalledOrTheFileCannotBeWritten()
        {
            Droid.Launch();
            var control = Show(new WebViewAdvanced { Source = "https://example.com/", EnablePostMessage = true });

            // A file URI is ignored without a toast; only https PDFs go on to look for a viewer.
            Page(control, "openPdf", "file:///sdcard/doc.pdf");
            Assert.Null(ActivityThread.LastToast);
            Page(control, "openPdf", "https://example.com/doc.pdf");
            Assert.Equal("Nessuna app trovata per aprire PDF", ActivityThread.LastToast);
            Page(control, "saveCurrentBase64File", "data:application/pdf;base64,JVBERg==", "blob:https://example.com/1");
            // Opening the saved blob while storage is blocked fails to write the file and shows
            // the error toast instead of starting a viewer.
            WithoutStorage(() => Page(control, "openCurrentBase64File", "blob:https://example.com/1"));

            Assert.Empty(ActivityThread.StartedActivities);
            Assert.StartsWith("Errore apertura PDF: ", ActivityThread.LastToast);
        }

        [Fact]
        public void JsBridgeSavesTheClickedBlobPdfToDownloadsAndOpensIt()
        {
            Droid.Launch();
            ActivityThread.InstalledApps.Add(new InstalledApp(PdfViewer, Intent.ActionView, "application/pdf"));
            var control = Show(new WebViewAdvanced { Source = "https://example.com/", EnablePostMessage = true });
            var pdf = Encoding.ASCII.GetBytes("%PDF-1.4 receipt");

            Page(control, "saveCurrentBase64File", "data:application/pdf;base64,JVBERg==", "blob:https://example.com/1");
            Page(control, "saveCurrentBase64File", "data:application/pdf;base64," + Convert.ToBase64String(pdf), "blob:https://example.com/2");
            // Two blobs are saved and the second is opened by its URL, so the file written must
            // hold the second blob's bytes, not the last or first one saved.
            Page(control, "openCurrentBase64File", "blob:https://example.com/2");

            var intent = Assert.Single(ActivityThread.StartedActivities);
            var name = intent.Data.ToString().Split('/').Last();
            // The file goes to the public downloads folder and is handed to the viewer through the
            // file provider's downloads path.
            Assert.Equal("content://com.companyname.app.fileprovider/downloads/" + name, intent.Data.ToString());
            Assert.StartsWith("richiesta_prelievo_", name);
            var downloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
            Assert.Equal(pdf, File.ReadAllBytes(Path.Combine(downloads.Path, name)));
            Assert.Equal(PdfViewer, Assert.Single(ActivityThread.UriGrants).Package);
        }

        [Fact]
        public void WebViewChromeFileChooserOffersCameraAndFilesAndAnswersThePage()
        {
            var activity = Droid.Launch();
            ActivityThread.InstalledApps.Add(new InstalledApp("com.example.camera", MediaStore.ActionImageCapture, null));
            var control = Show(new WebViewChrome { Source = "https://example.com/" });
            var picked = new Callback();
            var photo = new Callback();

            // With a camera app installed, the chooser offers content of any type plus one camera
            // intent whose output file is made in advance under the pictures folder.
            Assert.True(control.ShowFileChooser(picked));
            var (chooser, code) = Assert.Single(ActivityThread.StartedActivitiesForResult);
            var content = (Intent)chooser.Extras[Intent.ExtraIntent];
            var camera = Assert.Single((Intent[])chooser.Extras[Intent.ExtraInitialIntents]);
            Assert.Equal((Intent.ActionChooser, Intent.ActionGetContent, "*/*"), (chooser.Action, content.Action, content.Type));
            Assert.StartsWith("content://com.companyname.app.fileprovider/pictures/NorlerexFolder/IMG_", camera.Extras[MediaStore.ExtraOutput].ToString());
            var file = Android.Net.Uri.Parse("content://media/documents/7");
            // A result with data answers the page with that picked URI.
            activity.DispatchActivityResult(code, Result.Ok, new Intent().SetDataAndType(file, "image/png"));
            control.ShowFileChooser(photo);
            var output = ((Intent[])ActivityThread.StartedActivitiesForResult[1].Intent.Extras[Intent.ExtraInitialIntents])[0].Extras[MediaStore.ExtraOutput];
            // The second chooser reuses the same request code, and a result with no data answers
            // with the camera output made for that chooser.
            activity.DispatchActivityResult(code, Result.Ok, null);

            Assert.Equal(file, Assert.Single(Assert.Single(picked.Values)));
            Assert.Equal(output, Assert.Single(Assert.Single(photo.Values)));
        }

        [Fact]
        public void WebViewChromeAnswersNullToACancelAndToAReplacedChooserButNotToAFailedOne()
        {
            var activity = Droid.Launch();
            var control = Show(new WebViewChrome { Source = "https://example.com/" });
            var first = new Callback();
            var failed = new Callback();
            var second = new Callback();

            control.ShowFileChooser(first);
            // When the camera file cannot be made, ShowFileChooser returns false and that callback
            // is never answered.
            Assert.False(WithoutStorage(() => control.ShowFileChooser(failed)));
            control.ShowFileChooser(second);
            // The chooser here uses request code 1. Each callback gets at most one answer: the
            // first gets a single null, the second one null even after two cancels.
            activity.DispatchActivityResult(1, Result.Canceled, null);
            activity.DispatchActivityResult(1, Result.Canceled, null);

            Assert.Null(Assert.Single(first.Values));
            Assert.Empty(failed.Values);
            Assert.Null(Assert.Single(second.Values));
        }

        [Theory]
        [InlineData(DialogButtonType.Positive, true)]
        [InlineData(DialogButtonType.Negative, false)]
        public void WebViewChromePermissionRequestIsAnsweredByTheUser(DialogButtonType button, bool granted)
        {
            Droid.Launch();
            var control = Show(new WebViewChrome { Source = "https://example.com/" });
            var resources = new[] { "android.webkit.resource.VIDEO_CAPTURE" };

            // The request stays unanswered until the user clicks a button in the dialog; the
            // dialog cannot be dismissed without an answer.
            var request = control.RequestPermission("https://meet.example.com", resources);
            Looper.MainLooper.RunUntilIdle();
            Assert.Null(request.GrantedResources);
            var dialog = ActivityThread.LastDialog;
            Assert.Equal("https://meet.example.com wants to use: " + resources[0], dialog.Message);
            Assert.False(dialog.Cancelable);
            dialog.GetButton(button).PerformClick();

            // Refusing grants an empty array, not null, so the request is always answered.
            Assert.Equal(granted ? resources : new string[0], request.GrantedResources);
        }

        [Fact]
        public void CasinoWebViewStaysOnTheHostOfItsSource()
        {
            Droid.Launch();
            var control = Show(new CasinoWebViewAdvanced { Source = "https://casino.example.com/lobby" });

            Assert.True(control.Settings.JavaScriptEnabled);
            Assert.IsType<JsCasinoBridge>(control.JavascriptInterfaces["androidBridge"]);
            Assert.Contains("JSON.stringify(message)", Assert.Single(control.EvaluatedScripts));
            // The host is compared without case, so CASINO.example.com counts as the source host
            // and is loaded.
            control.NavigateFromPage("https://CASINO.example.com/game/7");
            Assert.Equal("https://CASINO.example.com/game/7", control.Url);
            // A different host is blocked, so the URL stays on the last allowed page.
            control.NavigateFromPage("https://elsewhere.example.org/");
            Assert.Equal("https://CASINO.example.com/game/7", control.Url);
        }

        [Fact]
        public void JsCasinoBridgeRelaysOnlyTheCasinoActionsAsNewObjects()
        {
            Droid.Launch();
            var view = new CasinoWebViewAdvanced { Source = "https://casino.example.com/lobby" };
            var control = Show(view);
            var messages = new List<JObject>();
            view.JsMessage += (s, message) => messages.Add(message);

            // The cases cover an action with spaces and an extra field, login with string and with
            // object params, logout, an unknown action, no action and a JSON array.
            foreach (var json in new[]
            {
                "{\"action\":\" closeCasinoWeb \",\"extra\":1}",
                "{\"action\":\"login4casino\",\"params\":\"token-1\",\"extra\":1}",
                "{\"action\":\"login4casino\",\"params\":{\"token\":\"token-3\"}}",
                "{\"action\":\"casino4logout\"}",
                "{\"action\":\"openWallet\"}",
                "{\"params\":\"token-2\"}",
                "[1, 2]"
            })
            {
                Page(control, "postMessage", json);
            }

            // Only the three casino actions are relayed, each as a new object holding just the
            // trimmed action and, for login, its params; the extra fields, the unknown action, the
            // missing action and the array are all dropped.
            Assert.Equal(new[]
            {
                "{\"action\":\"closeCasinoWeb\"}",
                "{\"action\":\"login4casino\",\"params\":\"token-1\"}",
                "{\"action\":\"login4casino\",\"params\":{\"token\":\"token-3\"}}",
                "{\"action\":\"casino4logout\"}"
            }, messages.Select(m => m.ToString(Newtonsoft.Json.Formatting.None)));
        }
    }
}
