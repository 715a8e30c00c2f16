// Android side of the Xamarin.Essentials stand-in: Init hands over the activity; the members the app calls
// (Preferences, Connectivity, DeviceDisplay) need none here, so it keeps nothing.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
    }
}
