/*
 * Checks the platform services that the app looks up through DependencyService: the base URL,
 * AppsFlyer and Optimove event logging, view capture, list hit testing, sharing, view location and
 * web session clearing. Each test launches the app first, because the services and the SDK objects
 * they write to are reset and registered at launch. Results are read back from the SDK instances,
 * the decoded bitmap, the temp folder and the activities the activity thread records as started.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using App.Controls;
using App.Interfaces;
using Xamarin.Forms;
using Xunit;
using Color = Xamarin.Forms.Color;
using Rectangle = Xamarin.Forms.Rectangle;

namespace App.Droid.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Gives null when the stored value is null and otherwise its Java string form.
        /// </summary>
        private static string Value(System.Collections.Generic.IDictionary<string, Java.Lang.Object> values, string key) => values[key]?.ToString();

        [Fact]
        public void BaseUrlIsTheAssetsFolder()
        {
            Droid.Launch();

            Assert.Equal("file:///android_asset/", DependencyService.Get<IBaseUrl>().Get());
        }

        [Fact]
        public void AppsFlyerLogsLoginAndRegistration()
        {
            Droid.Launch();
            var appsFlyer = DependencyService.Get<IAppsFlyer>();

            appsFlyer.TraceLogin("mario", "C123", "2026-12-13 10:00");
            appsFlyer.TraceOpenRegistration();

            var events = Com.Appsflyer.AppsFlyerLib.Instance.LoggedEvents;
            // Login is logged under the SDK's af_login name with four parameters, while opening
            // registration is a custom event with no values at all.
            Assert.Equal(new[] { "af_login", "OpenRegistration" }, events.Select(e => e.Name));
            Assert.Equal("true", Value(events[0].Values, "af_validated"));
            Assert.Equal("mario", Value(events[0].Values, "af_param_1"));
            Assert.Equal("2026-12-13 10:00", Value(events[0].Values, "af_date_a"));
            Assert.Equal("C123", Value(events[0].Values, "af_customer_user_id"));
            Assert.Empty(events[1].Values);
        }

        [Fact]
        public void OptimoveReportsLoginBetAndPageVisit()
        {
            Droid.Launch();
            var optimove = DependencyService.Get<IOptimove>();

            // Amounts are reported differently per field: saldo loses its fraction (12.5 as "12",
            // 100.4 as "100"), while the bet amount is given in hundredths (2.55 as "255").
            optimove.LoginReportEvent("web", 12.5m, "C1", "prod");
            optimove.BetPlacementReportEvent("C1", "calcio", 2.55m, 100.4m);
            // The page string is split at its first question mark: "Home" becomes the title and
            // "?tab=live", still with the mark, becomes the category.
            optimove.PageVisitReportEvent("Home?tab=live", null);

            var events = Com.Optimove.Android.Optimove.Instance.ReportedEvents;
            Assert.Equal("C1", Com.Optimove.Android.Optimove.Instance.UserId);
            Assert.Equal(new[] { "login_app", "bet_placement", "set_page_visit" }, events.Select(e => e.Name));
            Assert.Equal("12", Value(events[0].Parameters, "saldo"));
            Assert.Equal("prod", Value(events[0].Parameters, "env"));
            Assert.Equal("255", Value(events[1].Parameters, "amount"));
            Assert.Equal("100", Value(events[1].Parameters, "saldo"));
            Assert.Equal("Home", Value(events[2].Parameters, "event_page_title"));
            Assert.Equal("?tab=live", Value(events[2].Parameters, "event_category"));
        }

        [Fact]
        public void OptimovePageVisitWithNoTitleIsReportedAsAnException()
        {
            Droid.Launch();

            // The null title must not escape as an exception: it is caught and written to the
            // console, and the event is not reported.
            var console = Droid.Console(() => DependencyService.Get<IOptimove>().PageVisitReportEvent(null, "live"));

            Assert.Contains("NullReferenceException", console);
            Assert.Empty(Com.Optimove.Android.Optimove.Instance.ReportedEvents);
        }

        [Fact]
        public void CaptureGivesThePngOfTheLaidOutViewWithItsColours()
        {
            Droid.Launch();
            var view = new AbsoluteLayout { BackgroundColor = Color.Red };
            view.Children.Add(new BoxView { BackgroundColor = Color.Blue }, new Rectangle(10, 0, 10, 10));
            // The layout is 20 by 10 dp, red on the left half and blue from x 10 to 20.
            Droid.Show(view, new Rectangle(0, 0, 20, 10));

            var png = DependencyService.Get<IImageCapture>().StackLayoutCapture(view);

            using var bitmap = BitmapFactory.DecodeStream(new MemoryStream(png));
            // The PNG is 60 by 30 pixels, three pixels per dp. Pixel (5, 15) is at about 1.7 dp
            // across, inside the red half; pixel (45, 15) is at 15 dp, inside the blue box.
            Assert.Equal((60, 30), (bitmap.Width, bitmap.Height));
            Assert.Equal(Android.Graphics.Color.Rgb(255, 0, 0).ToArgb(), bitmap.GetPixel(5, 15).ToArgb());
            Assert.Equal(Android.Graphics.Color.Rgb(0, 0, 255).ToArgb(), bitmap.GetPixel(45, 15).ToArgb());
        }

        [Fact]
        public void CaptureOfAViewWithNoSizeIsNull()
        {
            Droid.Launch();
            var view = Droid.Show(new StackLayout(), new Rectangle(0, 0, 0, 0));

            // A view laid out at zero width and height yields null instead of an empty image.
            Assert.Null(DependencyService.Get<IImageCapture>().StackLayoutCapture(view));
        }

        [Fact]
        public void ListItemIsTheRowUnderThePoint()
        {
            Droid.Launch();
            var list = Droid.Show(new Xamarin.Forms.ListView { ItemsSource = new[] { "a", "b", "c" }, RowHeight = 50 }, new Rectangle(0, 0, 300, 600));
            var service = DependencyService.Get<IListViewGetItemService>();

            // The expected indexes fit a point given in pixels at the three pixels per dp seen
            // above: 160.7 / 3 ≈ 53.6 dp falls in the second 50-dp row, index 1, and 450 / 3 = 150
            // dp lies past the third and last row, giving -1.
            Assert.Equal(1, service.GetItemFromPoint(10, 160.7, list));
            Assert.Equal(-1, service.GetItemFromPoint(10, 450, list));
            // A list that was never shown has no renderer to hit test, so any point gives -1.
            Assert.Equal(-1, service.GetItemFromPoint(10, 10, new Xamarin.Forms.ListView { ItemsSource = new[] { "a" } }));
        }

        [Fact]
        public async Task ShareWritesTheTicketAndStartsAChooser()
        {
            Droid.Launch();
            var image = Bitmap.CreateBitmap(4, 4, Bitmap.Config.Argb8888);
            var stream = new MemoryStream();
            image.Compress(Bitmap.CompressFormat.Png, 100, stream);
            stream.Position = 0;

            // The stream holds a 4 by 4 PNG, so the width read back from the written file shows
            // the image itself was saved.
            Assert.True(await DependencyService.Get<IShare>().Share("Ticket", "My ticket", stream));

            var file = Path.Combine(Path.GetTempPath(), "ticket.png");
            Assert.Equal(4, BitmapFactory.DecodeStream(File.OpenRead(file)).Width);
            var chooser = Assert.Single(ActivityThread.StartedActivities);
            var send = (Intent)chooser.Extras[Intent.ExtraIntent];
            Assert.Equal((Intent.ActionChooser, Intent.ActionSend, "image/png"), (chooser.Action, send.Action, send.Type));
            Assert.Equal("My ticket", send.Extras[Intent.ExtraText]);
            // The image is shared through the app's file provider as a content URI under its cache
            // path, never as a plain file path.
            Assert.Equal("content://com.companyname.app.fileprovider/cache/ticket.png", send.Extras[Intent.ExtraStream].ToString());
        }

        [Fact]
        public async Task ShareOfAStreamThatIsNoImageFails()
        {
            Droid.Launch();

            // Three bytes that do not decode as an image make Share return false before any
            // chooser is started.
            Assert.False(await DependencyService.Get<IShare>().Share("Ticket", "My ticket", new MemoryStream(new byte[] { 1, 2, 3 })));
            Assert.Empty(ActivityThread.StartedActivities);
        }

        [Fact]
        public void LocationOnScreenIsInDp()
        {
            Droid.Launch();
            var view = Droid.Show(new BoxView(), new Rectangle(10, 20, 50, 50));
            var service = DependencyService.Get<IViewLocationService>();

            Assert.Equal(new Point(10, 20), service.GetLocationOnScreen(view));
            // A view that was never shown has no renderer and is reported at the origin.
            Assert.Equal(Point.Zero, service.GetLocationOnScreen(new BoxView()));
        }

        [Fact]
        public void ClearSessionRemovesCookiesAndBlanksTheView()
        {
            Droid.Launch();
            var webView = Droid.Show(new WebViewAdvanced { Source = "https://example.com/" }, new Rectangle(0, 0, 300, 300));
            CookieManager.Instance.SetCookie("https://example.com/", "session=1");

            DependencyService.Get<IWebViewSessionService>().ClearSession(webView);
            // The session clearing posts work to the main thread, so the looper is run before the
            // cookies and the loaded page are checked.
            Looper.MainLooper.RunUntilIdle();

            Assert.False(CookieManager.Instance.HasCookies());
            Assert.Equal("about:blank", Droid.ControlOf<Android.Webkit.WebView>(webView).Url);
        }
    }
}
