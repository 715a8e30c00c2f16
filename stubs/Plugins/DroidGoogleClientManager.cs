// Android side of the Plugin.GoogleClient stand-in (not served): sign-in is asked on the screen, not in a Google
// activity, so no activity result ever carries a pending sign-in back.
using Android.App;
using Android.Content;

namespace Plugin.GoogleClient
{
    public partial class GoogleClientManager
    {
        public static void Initialize(Activity activity, string serverClientId = null, string clientId = null, string[] scopes = null, int requestCode = 9637) { }

        public static void OnAuthCompleted(int requestCode, Result resultCode, Intent data) { }
    }
}
