// Android side of the Rg.Plugins.Popup stand-in (not served): Init hands over the activity the pop-ups show on.
// Here pop-ups are modal pages of the Forms app, which the device's screen shows, so it keeps nothing.
namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Android.App.Activity activity) { }
    }
}
