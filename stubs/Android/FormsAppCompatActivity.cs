// Stand-in for Xamarin.Forms.Platform.Android's activity and renderer base (shipped for MonoAndroid only):
// LoadApplication attaches the app to the headless platform; the activity's lifecycle becomes the app's Start/Sleep/Resume.
using Android.Content;
using Android.OS;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		Application _app;
		bool _started, _stopped;

		public static int TabLayoutResource { get; set; }
		public static int ToolbarResource { get; set; }

		protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

		protected void LoadApplication(Application application)
		{
			_app = application;
			FormsPlatform.Attach(application);
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (!_started) { _started = true; _app?.SendStart(); }
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (_stopped) { _stopped = false; _app?.SendResume(); }
		}

		protected override void OnStop()
		{
			base.OnStop();
			_stopped = true;
			_app?.SendSleep();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			FormsPlatform.Detach(_app);
		}

		/// <summary>A modal page, then the navigation stack, takes the back button before the activity does.</summary>
		public override void OnBackPressed()
		{
			var modal = _app?.MainPage?.Navigation.ModalStack;
			if (modal?.Count > 0)
			{
				var top = modal[modal.Count - 1];
				if (!top.SendBackButtonPressed()) _app.MainPage.Navigation.PopModalAsync();
				return;
			}
			if (_app?.MainPage?.SendBackButtonPressed() == true) return;
			base.OnBackPressed();
		}
	}
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	public class NavigationPageRenderer : Java.Lang.Object
	{
		public NavigationPageRenderer(Context context) { }
		protected virtual void UpdateMenuItemIcon(Context context, IMenuItem menuItem, ToolbarItem toolBarItem) { }
	}
}
