// Stand-in for the GeoComply Android SDK: the bases that the app's GeoComply classes extend. Nothing
// calls them.
namespace GCAndroidSupportPermission
{
    public class GCPermissionImp : Java.Lang.Object
    {
    }
}

namespace GCAndroidSDKWrapper.Wrappers
{
    public class GCClientImp : Java.Lang.Object
    {
    }
}
