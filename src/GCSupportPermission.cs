/*
 * Exposes GCPermissionImp under an App.Droid type, unchanged.
 */
using GCAndroidSupportPermission;

namespace App.Droid
{
    public class GCSupportPermission : GCPermissionImp
    {
    }
}
