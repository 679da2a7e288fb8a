// Stand-ins for the Xamarin plugins the activity sets up: Plugin.CurrentActivity, Plugin.Fingerprint,
// Plugin.Permissions, ZXing.Net.Mobile, MediaManager and FFImageLoading. Each keeps what it is given.
using System;
using Android.App;
using Android.Content.PM;

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; set; }
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static Func<Activity> CurrentActivityResolver { get; private set; }

        public static void SetCurrentActivityResolver(Func<Activity> resolver) => CurrentActivityResolver = resolver;
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public (int RequestCode, string[] Permissions, Permission[] GrantResults)? LastResult { get; private set; }

        /// <summary>
        /// Only keeps the result; the real plugin also uses it to complete the permission requests
        /// waiting on it.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) =>
            LastResult = (requestCode, permissions, grantResults);
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        public static (int RequestCode, string[] Permissions, Permission[] GrantResults)? LastResult { get; private set; }

        /// <summary>
        /// Only kept here; ZXing's real handler passes it on to the scanner's pending permission
        /// request.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) =>
            LastResult = (requestCode, permissions, grantResults);
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static bool Initialized { get; private set; }

        public static void Init() => Initialized = true;
    }
}

namespace MediaManager
{
    public class CrossMediaManager
    {
        public static CrossMediaManager Current { get; } = new CrossMediaManager();

        public bool IsInitialized { get; private set; }

        public void Init() => IsInitialized = true;
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool? FastRenderers { get; private set; }

        public static void Init(bool? enableFastRenderer) => FastRenderers = enableFastRenderer;
    }
}
