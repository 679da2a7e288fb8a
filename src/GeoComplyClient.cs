/*
 * Subclasses GCClientImp with no added members, placing it in App.Droid.
 */
using Android.App;
using GCAndroidSDKWrapper.Wrappers;

namespace App.Droid
{
    public class GeoComplyClient : GCClientImp
    {
    }
}
