/*
 * Checks what MainActivity does when it starts and while it runs: loading the Forms app, reading
 * ticket and deep links from the launch or a later intent, starting the SDKs, asking for the
 * notification permission, relaying permission and activity results, push taps, picture-in-picture
 * and reading the Firebase settings. Each test starts with Droid.Launch, which resets the activity
 * thread, the AppsFlyer and Optimove instances and the push plugin's intents, and then drives the
 * activity through its Perform and Dispatch calls. Shared static state that Launch does not reset
 * is read as a baseline, or undone in a finally block, so the tests do not leak into each other.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using Xunit;
using Permission = Android.Content.PM.Permission;

namespace App.Droid.Tests
{
    /// <summary>
    /// Holds the single permission asked on API 33 and above, compared by value with each recorded
    /// request and result.
    /// </summary>
    public class StartTests
    {
        private static readonly string[] Notifications = { Android.Manifest.Permission.PostNotifications };

        [Fact]
        public void LaunchFromLauncherLoadsTheAppAndStartsTheSdks()
        {
            // Crashlytics is not reset by Launch, so the send count is read before launching and
            // the test expects exactly one more afterwards.
            var sends = Firebase.Crashlytics.FirebaseCrashlytics.Instance.UnsentReportSends;
            MainActivity activity = null;
            var console = Droid.Console(() => activity = Droid.Launch());

            Assert.IsType<App>(Xamarin.Forms.Application.Current);
            Assert.NotNull(Xamarin.Forms.Platform.Android.Platform.GetRenderer(Xamarin.Forms.Application.Current.MainPage));
            Assert.Null(App.Ticket);
            Assert.Null(App.DeepLink);
            // The device id is the Android secure id, taken as is: sixteen lowercase hex digits.
            Assert.Matches("^[0-9a-f]{16}$", App.DeviceId);
            Assert.Equal(Android.Provider.Settings.Secure.GetString(activity.ContentResolver, "android_id"), App.DeviceId);
            var appsFlyer = Com.Appsflyer.AppsFlyerLib.Instance;
            Assert.Equal(global::App.Services.ParameterService.GetAppsFlyerDevKey(), appsFlyer.DevKey);
            Assert.True(appsFlyer.Started);
            Assert.Contains("AppsFlyer conversion data: af_status=Organic", console);
            Assert.Equal(sends + 1, Firebase.Crashlytics.FirebaseCrashlytics.Instance.UnsentReportSends);
            // The launch intent is handed to the push plugin exactly once.
            Assert.Same(activity.Intent, Assert.Single(Plugin.FirebasePushNotification.FirebasePushNotificationManager.ProcessedIntents));
        }

        [Fact]
        public void TicketLinkWhoseHostIsNoRouteSetsTheTicketKeepingItsCaseEvenWhenMalformed()
        {
            // TICKET42 is not a known route, so the host becomes the ticket, kept in upper case,
            // and no deep link is set.
            Droid.Launch("appsport://TICKET42");
            var loaded = Xamarin.Forms.Application.Current;

            Assert.Equal("TICKET42", App.Ticket);
            Assert.Null(App.DeepLink);

            // A second launch builds a new Forms application; the host with a space, which is not
            // a well-formed URI host, still comes through unchanged as the ticket.
            Droid.Launch("appsport://TICKET 42");
            Assert.NotSame(loaded, Xamarin.Forms.Application.Current);
            Assert.Equal("TICKET 42", App.Ticket);
        }

        [Fact]
        public void DeepLinkToAKnownRouteSetsTheDeepLinkAndNoTicketUntilALaterLinkReplacesIt()
        {
            var activity = Droid.Launch("appsport://casino/lobby?game=7");

            Assert.Null(App.Ticket);
            Assert.Equal(new Uri("appsport://casino/lobby?game=7"), App.DeepLink);

            // A later intent replaces the state of the earlier one: the ticket is set and the deep
            // link cleared, not kept beside it.
            activity.PerformNewIntent(new Intent(Intent.ActionView).SetDataAndType(Android.Net.Uri.Parse("appsport://TICKET7"), null));
            Assert.Equal("TICKET7", App.Ticket);
            Assert.Null(App.DeepLink);
        }

        [Fact]
        public void NotificationPermissionIsAskedOnApi33AndTheAnswerReachesEveryHandler()
        {
            var activity = Droid.Launch();
            // The default SDK of Launch is above 33, so the request is made at launch with request
            // code 0.
            Assert.Equal(Notifications, Assert.Single(ActivityThread.PermissionRequests).Permissions);
            Assert.Equal(0, ActivityThread.PermissionRequests[0].RequestCode);

            // A single result dispatched to the activity has to reach all four handlers below,
            // each of which keeps its own last result.
            activity.DispatchRequestPermissionsResult(0, Notifications, new[] { Permission.Granted });

            Assert.Equal(0, Xamarin.Essentials.Platform.LastPermissionsResult?.RequestCode);
            Assert.Equal(Notifications, ZXing.Net.Mobile.Android.PermissionsHandler.LastResult?.Permissions);
            Assert.Equal(new[] { Permission.Granted }, Plugin.Permissions.PermissionsImplementation.Current.LastResult?.GrantResults);
            Assert.Equal(Notifications, activity.LastPermissionsResult?.Permissions);

            // Starting the activity again must not ask a second time once the permission is
            // granted.
            activity.PerformStart();
            Assert.Single(ActivityThread.PermissionRequests);
        }

        [Fact]
        public void NotificationPermissionIsNotAskedBelowApi33()
        {
            // At API 32 the permission is granted by the system, so no request is recorded.
            Droid.Launch(sdk: (BuildVersionCodes)32);

            Assert.Empty(ActivityThread.PermissionRequests);
        }

        [Fact]
        public void PushTappedWhileRunningReachesThePushPlugin()
        {
            var activity = Droid.Launch();
            var push = new Intent().PutExtra("match", "42");
            object opened = null;
            EventHandler<System.Collections.Generic.IDictionary<string, object>> handler = (s, data) => opened = data["match"];
            Plugin.FirebasePushNotification.FirebasePushNotificationManager.OnNotificationOpened += handler;
            try
            {
                activity.PerformNewIntent(push);
            }
            finally
            {
                // The plugin event is static, so the handler is removed even if the intent throws,
                // or later tests would still write to opened.
                Plugin.FirebasePushNotification.FirebasePushNotificationManager.OnNotificationOpened -= handler;
            }

            // The plugin keeps every intent it processed; the last one must be this push, after
            // the launch intent.
            Assert.Same(push, Plugin.FirebasePushNotification.FirebasePushNotificationManager.ProcessedIntents[^1]);
            Assert.Equal("42", opened);
        }

        [Fact]
        public void ActivityResultReachesTheCallbackOnce()
        {
            var activity = Droid.Launch();
            var calls = 0;
            var request = new Intent(Intent.ActionGetContent);

            // The callback is stored under request code 7 and removed when its result arrives, so
            // the second dispatch below finds nothing to call.
            activity.StartActivity(request, 7, (code, result, data) => calls++);
            Assert.Equal((request, 7), Assert.Single(ActivityThread.StartedActivitiesForResult));
            activity.DispatchActivityResult(7, Result.Ok, null);
            activity.DispatchActivityResult(7, Result.Ok, null);

            Assert.Equal(1, calls);
        }

        [Fact]
        public void ActivityResultWithNoCallbackIsIgnored()
        {
            var activity = Droid.Launch();

            // A result with no stored callback is dropped silently, not logged.
            var console = Droid.Console(() => activity.DispatchActivityResult(3, Result.Canceled, null));

            Assert.Equal("", console);
        }

        [Fact]
        public void PictureInPictureStartsOnLeavingAndReportsItsEnd()
        {
            var activity = Droid.Launch();
            var starts = 0;
            var ended = false;
            var subscriber = new object();
            // MessagingCenter is static, so the subscription is removed in the finally block; only
            // messages sent with "Video" as the sender are counted.
            MessagingCenter.Subscribe<string>(subscriber, "PiPStart", sender => starts += sender == "Video" ? 1 : 0);
            try
            {
                activity.PerformUserLeaving();
            }
            finally
            {
                MessagingCenter.Unsubscribe<string>(subscriber, "PiPStart");
            }
            // The callback receives true when picture-in-picture ends and is not called with true
            // before that, so ended stays false until the mode change to off below.
            activity.Minimize(16, 9, left => ended = left);
            Looper.MainLooper.RunUntilIdle();

            Assert.Equal(1, starts);
            // The aspect ratio is kept as given, 16 by 9, not reduced or turned into a decimal.
            Assert.Equal("16/9", activity.PictureInPictureParams.AspectRatio.ToString());
            Assert.True(activity.IsInPictureInPictureMode);
            Assert.False(ended);
            activity.DispatchPictureInPictureModeChanged(false);
            Assert.True(ended);
        }

        [Fact]
        public void PictureInPictureDoesNothingBelowApi26()
        {
            // Picture-in-picture needs API 26, so at 25 leaving sends no message and Minimize sets
            // no parameters.
            var activity = Droid.Launch(sdk: (BuildVersionCodes)25);
            var starts = 0;
            var subscriber = new object();
            MessagingCenter.Subscribe<string>(subscriber, "PiPStart", sender => starts++);
            try
            {
                activity.PerformUserLeaving();
            }
            finally
            {
                MessagingCenter.Unsubscribe<string>(subscriber, "PiPStart");
            }
            activity.Minimize(16, 9, left => { });

            Assert.Equal(0, starts);
            Assert.Null(activity.PictureInPictureParams);
        }

        [Fact]
        public void FirebaseSettingsComeFromTheClientOfThisPackage()
        {
            var activity = Droid.Launch();

            // The settings come from the client entry in the google-services.json asset whose
            // package name matches the app's.
            var firebase = activity.GetFirebaseGoogleService();

            Assert.Equal("1:000000000000:android:0000000000000000", firebase.ApplicationId);
            Assert.Equal("placeholder-api-key", firebase.ApiKey);
            Assert.Equal("app-placeholder", firebase.ProjectId);
            Assert.Equal("app-placeholder.appspot.com", firebase.StorageBucket);
            Assert.Equal("https://app-placeholder.firebaseio.com", firebase.DataBaseUrl);
        }

        [Fact]
        public void FirebaseSettingsAreNullWithNoClientForThePackage()
        {
            var activity = Droid.Launch();
            var file = Path.Combine(AppContext.BaseDirectory, "Assets", "google-services.json");
            var original = File.ReadAllText(file);
            // The asset is shared with the other tests, so it is restored in the finally block;
            // tests run one at a time, so no other test reads it while it is changed.
            File.WriteAllText(file, original.Replace("com.companyname.app", "com.other.app"));
            try
            {
                Assert.Null(activity.GetFirebaseGoogleService());
            }
            finally
            {
                File.WriteAllText(file, original);
            }
        }
    }
}
