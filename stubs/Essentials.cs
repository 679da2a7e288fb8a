// Stand-in for the Android part of Xamarin.Essentials: Platform.Init, the permission results handed
// to it, and AppInfo.PackageName from the running package.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static (int RequestCode, string[] Permissions, Permission[] GrantResults)? LastPermissionsResult { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) =>
            LastPermissionsResult = (requestCode, permissions, grantResults);
    }

    public static class AppInfo
    {
        public static string PackageName => Application.Context.PackageName;
    }
}
