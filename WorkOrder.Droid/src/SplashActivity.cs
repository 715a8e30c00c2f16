using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using jalneRo;

namespace WorkOrder.Droid
{
    // Setting the intent filter here allows us to use this activity for push notifications without causing a bunch of
    // Activity lifecycle difficulties. rWO does not currently support external activities for push notifs.
    // https://stackoverflow.com/a/8245239
    [Activity(Label = "rWO Mobile", Icon = "@mipmap/icon", Theme = "@style/SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    [IntentFilter(new[] { "OPEN_ACTIVITY_1" }, Categories = new[] { Intent.CategoryDefault })]
    public class SplashActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        // Forwards its own extras and saved state to MainActivity and then finishes, so it never
        // stays on the back stack.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Lock screen orientation for phones and allow orientation for tablets
            // https://stackoverflow.com/a/11598761
            if (Device.Idiom == TargetIdiom.Phone)
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            // Start the main app
            Intent intent = new Intent(this, typeof(MainActivity));
            // Saved state is copied first, so launch extras with the same key override it.
            if (savedInstanceState != null)
            {
                intent.PutExtras(savedInstanceState);
            }

            if (Intent.Extras != null)
            {
                intent.PutExtras(Intent.Extras);
            }

            // ClearTop reuses an existing MainActivity instance from the task instead of stacking
            // a second one on top.
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
            // Finishing here keeps the back button from returning to the splash screen.
            this.Finish();
        }
    }
}
