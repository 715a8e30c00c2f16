// Android side of the Plugin.Permissions stand-in (not served): permissions are asked on the screen (BasePermission),
// not through the activity, so the activity's permission results carry nothing for it.
namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}
