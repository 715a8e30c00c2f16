// Android side of the Acr.UserDialogs stand-in (not served): Init hands over the activity the dialogs show on.
// Here they already go to the top page's Forms dialogs, which the device's screen shows, so it keeps nothing.
namespace Acr.UserDialogs
{
    public static partial class UserDialogs
    {
        public static void Init(Android.App.Activity activity) { }
    }
}
