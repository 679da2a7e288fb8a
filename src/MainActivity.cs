/*
 * Main Android activity that starts the Forms app and relays Android callbacks to it. OnCreate
 * initialises plugins and Xamarin.Forms before LoadApplication and registers AppsFlyer. It also
 * sets App.Ticket, App.DeviceId and App.DeepLink from the launch intent. In single-task mode this
 * activity is reused, so OnNewIntent repeats the link handling for later intents. The activity
 * also passes permission and activity results to the libraries that asked for them, drives
 * picture-in-picture video through MessagingCenter and stored callbacks, and reads Firebase
 * settings for the installed package from the bundled google-services.json.
 */
using System;
using Xamarin.Forms;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Firebase.Crashlytics;
using Plugin.FirebasePushNotification;
using App.Droid.AppsFlyer;
using Xamarin.Essentials;

using Android.Net;
using Android.Provider;
using App.Models;
using App.Services;
using Plugin.CurrentActivity;
using Plugin.Fingerprint;
using ZXing.Net.Mobile.Android;
using ZXing.Net.Mobile.Forms.Android;
using MediaManager;
using Android.Content;
using System.Linq;
using Plugin.Permissions;

namespace App.Droid
{
    /// <summary>
    /// Any VIEW intent with the appsport scheme opens this activity, including from a browser. The
    /// listed configuration changes are handled in place, so rotation or a resize does not recreate
    /// the activity.
    /// </summary>
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, DataScheme = "appsport", AutoVerify = true, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
    [Activity(Label = "NORLEREX SPORT", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.SmallestScreenSize | global::Android.Content.PM.ConfigChanges.Density, LaunchMode = LaunchMode.SingleTask, SupportsPictureInPicture = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        #region ATTRIBUTES

        public static Android.Net.Uri imageUri;

        #endregion ATTRIBUTES

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                // Both plugins are given this activity before Forms starts, so they can resolve
                // the current activity.
                CrossFingerprint.SetCurrentActivityResolver(() => this);
                CrossCurrentActivity.Current.Activity = this;

                // These layouts must be set before base.OnCreate, because the Forms toolbar and
                // tabs are built from them.
                Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
                Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

                // *** Mitigazione in attesa dell’aggiornamento di Xamarin Forms ***
                // BoommingException
                StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
                // Building from an empty builder installs a VM policy with no detections enabled.
                StrictMode.SetVmPolicy(builder.Build());

                base.OnCreate(savedInstanceState);
                // Forms flags take effect only when set before Forms.Init.
                Xamarin.Forms.Forms.SetFlags("CollectionView_Experimental");
                Xamarin.Forms.Forms.SetFlags("FastRenderers_Experimental");
                Xamarin.Forms.Forms.Init(this, savedInstanceState);
                Xamarin.Essentials.Platform.Init(this, savedInstanceState);

                FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
                ZXing.Net.Mobile.Forms.Android.Platform.Init();
                CrossMediaManager.Current.Init();

                AppsFlyerRegistration();

                App.Ticket = GetTicketId();
                // The device id is the Settings.Secure android_id value, or null on failure.
                App.DeviceId = GetDeviceId();

                // Deeplink
                var data = Intent?.Data;
                // A link that System.Uri cannot parse stays a ticket link, so the app still loads.
                if (data != null && System.Uri.TryCreate(data.ToString(), UriKind.Absolute, out var url))
                {
                    // When the host matches a route known to DeepLinkNavigatorPages, the ticket is
                    // cleared and the whole URI is stored as DeepLink.
                    var isDeepLink = DeepLinkNavigatorPages.IsRouteKnow(url.Host);

                    if (isDeepLink)
                    {
                        App.Ticket = null;
                        App.DeepLink = url;
                    }
                }
                #region Forms App
                // Ticket, DeviceId and DeepLink are already set when App is constructed.
                LoadApplication(new App());
                #endregion Forms App

                // Sends crash reports saved in earlier sessions.
                Firebase.Crashlytics.FirebaseCrashlytics.Instance.SendUnsentReports();

                // Lets the push plugin handle any notification payload carried by the launch
                // intent.
                FirebasePushNotificationManager.ProcessIntent(this, Intent);

                // Use for inizialize with android version>=26
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    // The builder type exists only on API 26 and later. Minimize uses it under the
                    // same version check.
                    PIPParamsBuilder = new global::Android.App.PictureInPictureParams.Builder();
                }
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        // Initialises AppsFlyer with the dev key from ParameterService, then starts it for this
        // activity. The same listener instance is passed to Init and to
        // RegisterConversionListener.
        protected void AppsFlyerRegistration()
        {
            try
            {
                var conversionListener = new ConversionListener(this);
                Com.Appsflyer.AppsFlyerLib.Instance.SetDebugLog(true);
            
                String devKey = ParameterService.GetAppsFlyerDevKey();

                Com.Appsflyer.AppsFlyerLib.Instance.Init(devKey, conversionListener, this.Application);
                Com.Appsflyer.AppsFlyerLib.Instance.SetAppInviteOneLink("ONELINK_TEMPLATE_ID");
                Com.Appsflyer.AppsFlyerLib.Instance.RegisterConversionListener(this, conversionListener);
                // Passing false leaves collection of advertising identifiers enabled.
                Com.Appsflyer.AppsFlyerLib.Instance.SetDisableAdvertisingIdentifiers(false);

                Com.Appsflyer.AppsFlyerLib.Instance.Start(this, devKey);
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        protected override void OnStart()
        {
            try
            {
                base.OnStart();
                // This runs on every OnStart, not only on first launch, so the check repeats each
                // time the activity becomes visible.
                PushNotificationPermissions();
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        private void PushNotificationPermissions()
        {
            try
            {
                // POST_NOTIFICATIONS is a runtime permission only from API 33 (Tiramisu), so older
                // versions return early.
                if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                    return;

                string[] permissions = { global::Android.Manifest.Permission.PostNotifications };

                global::Android.Content.PM.Permission granted = CheckSelfPermission(global::Android.Manifest.Permission.PostNotifications);
                if (granted != global::Android.Content.PM.Permission.Granted)
                {
                    // Request code 0. The answer arrives in OnRequestPermissionsResult and is
                    // passed on from there.
                    RequestPermissions(permissions, 0);
                }
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }

        }

        protected override void OnNewIntent(Intent intent)
        {
            try
            {
                base.OnNewIntent(intent);

                // Single-task launch mode: a link opened while the app runs arrives here, not in
                // OnCreate, and replaces the ticket or deep link of the earlier one.
                Intent = intent;
                // Intent has just been replaced, so GetTicketId reads the new link. An intent
                // without data leaves the earlier ticket and deep link in place.
                if (intent?.Data != null)
                {
                    App.Ticket = GetTicketId();
                    // Unlike OnCreate, this path clears the earlier DeepLink before the new link
                    // is classified.
                    App.DeepLink = null;
                    if (System.Uri.TryCreate(intent.Data.ToString(), UriKind.Absolute, out var url) && DeepLinkNavigatorPages.IsRouteKnow(url.Host))
                    {
                        App.Ticket = null;
                        App.DeepLink = url;
                    }
                }

                FirebasePushNotificationManager.ProcessIntent(this, intent);
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                // The result goes in turn to Essentials, PermissionsHandler, Plugin.Permissions
                // and the base class.
                Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        private string GetTicketId()
        {
            try
            {
                // EncodedAuthority keeps percent escapes, so an authority written as a%20b is
                // returned as a%20b.
                return Intent?.Data?.EncodedAuthority;
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }

            return null;
        }

        private string GetDeviceId()
        {
            try
            {
                var name = "android_id";
                var resolver = ContentResolver;

                // Reads through the activity's ContentResolver. Returns null if the resolver is
                // missing or the read fails.
                if (resolver != null && !string.IsNullOrEmpty(name))
                {
                    return Settings.Secure.GetString(resolver, name);
                }
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }

            return null;
        }

        // Holds only one pending callback. A second StartActivity before the first result arrives
        // replaces it.
        private Action<int, Result, Intent> ResultCallback { get; set; }

        public void StartActivity(Intent intent, int requestCode, Action<int, Result, Intent> resultCallback)
        {
            try
            {
                ResultCallback = resultCallback;
                StartActivityForResult(intent, requestCode);
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // The callback gets the next activity result whatever its request code, and it is
                // cleared after one call.
                if (ResultCallback != null)
                {
                    ResultCallback(requestCode, resultCode, data);
                    ResultCallback = null;
                }

                // Each result is also forwarded to the WebViewChromeRenderer instance, when one
                // exists.
                Renderer.WebViewChromeRenderer.Instance?.OnActivityResult(requestCode, resultCode, data);
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        #region PIP MODE AND2.0 Immersivo

        private Android.App.PictureInPictureParams.Builder PIPParamsBuilder { get; set; }

        // On API 26 and later, leaving the app sends PiPStart with the sender "Video" before the
        // base handling runs.
        protected override void OnUserLeaveHint()
        {
            try
            {
                // Use for inizialize with android version>=26
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    MessagingCenter.Send<string>("Video", "PiPStart");
                }
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }

            base.OnUserLeaveHint();
        }

        private Action<bool> ResultCallbackVideo { get; set; }

        // Sets the aspect ratio to width:height, so 1920 and 1080 give 16:9. Android rejects
        // ratios wider than about 2.39:1 or taller than 1:2.39, and that exception goes to
        // App.ManageException.
        public void Minimize(int width, int height, Action<bool> resultCallbackVideo)
        {
            try
            {
                // Use for inizialize with android version>=26
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var r = new Android.Util.Rational(width, height);
                    // SetAspectRatio changes the builder itself, so the second Build still carries
                    // the ratio.
                    PIPParamsBuilder.SetAspectRatio(r).Build();
                    EnterPictureInPictureMode(PIPParamsBuilder.Build());

                    // The callback is stored only after entering picture-in-picture succeeds. An
                    // exception skips it.
                    ResultCallbackVideo = resultCallbackVideo;
                }
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        public override void OnPictureInPictureModeChanged(bool isInPictureInPictureMode, global::Android.Content.Res.Configuration newConfig)
        {
            try
            {
                // Use for inizialize with android version>=26
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    base.OnPictureInPictureModeChanged(isInPictureInPictureMode, newConfig);
                    // Leaving picture-in-picture calls the stored callback with true. The callback
                    // is not cleared, so each later exit calls it again.
                    if (!isInPictureInPictureMode)
                    {
                        if (ResultCallbackVideo != null)
                        {
                            ResultCallbackVideo(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        #endregion

        // Reads google-services.json from the assets and picks the client whose Android package
        // name equals the installed package. Its ids are copied into a GoogleServiceParameter.
        // Returns null when no client matches or when any step throws.
        public Droid.GoogleServices.GoogleServiceParameter GetFirebaseGoogleService()
        {
            try
            {
                string file = "google-services.json";
                using (var stream = Assets.Open(file))
                {
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        var strJsonDoc = reader.ReadToEnd();

                        Droid.GoogleServices.GoogleService googleServicefile = Newtonsoft.Json.JsonConvert.DeserializeObject<Droid.GoogleServices.GoogleService>(strJsonDoc);

                        string bundleId = Xamarin.Essentials.AppInfo.PackageName;

                        var clientInfo = googleServicefile.Client.Where(x => x.ClientInfo.AndroidClientInfo.PackageName == bundleId).FirstOrDefault();
                        
                        if (clientInfo != null)
                        {
                            var firebase = new Droid.GoogleServices.GoogleServiceParameter();
                            firebase.ApplicationId = clientInfo.ClientInfo.MobilesdkAppId;
                            // Takes the first API key. An empty key list throws a
                            // NullReferenceException, which the catch turns into null.
                            firebase.ApiKey = clientInfo.ApiKey.FirstOrDefault().CurrentKey;

                            // When ProjectInfo is missing, these three fields stay null.
                            firebase.StorageBucket = googleServicefile.ProjectInfo?.StorageBucket;
                            firebase.DataBaseUrl = googleServicefile.ProjectInfo?.FirebaseUrl;
                            firebase.ProjectId = googleServicefile.ProjectInfo?.ProjectId;

                            return firebase;
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                App.ManageException(ex);

                return null;
            }
        }
    }
}
