/*
 * Hosts the Xamarin.Forms app on Android. OnCreate sets up several things in turn: the layout
 * resources, three process-wide error handlers, Firebase analytics and Crashlytics, the dependency
 * services, the FCM token request, the notification channel and the plugins. It then loads
 * WorkOrder.App with the launching intent's extras. Errors caught by the handlers flow through
 * ReportError into Crashlytics once IsCrashReportEnable is set. Lifecycle callbacks record
 * FOREGROUND, PAUSED or BACKGROUND under APP_LIFE preferences, and resume rechecks Play Services
 * and the channel. OnDestroy detaches the handlers and shuts the blob cache down.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Security;
using Android.Gms.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Util;

using Firebase;
using Firebase.Analytics;
using Firebase.Crashlytics;
using Firebase.Messaging;

using FFImageLoading.Forms.Platform;

using Plugin.CurrentActivity;
using Plugin.GoogleClient;
using Plugin.Permissions;

using jalneRo;

using Rg.Plugins.Popup;

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using FirebaseApp = Firebase.FirebaseApp;

namespace WorkOrder.Droid
{
	[Activity(Label = "rWO Mobile", Icon = "@mipmap/icon", Theme = "@style/MainTheme", Name = "com.melrivex.rwo.MainActivity", Exported = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class MainActivity : FormsAppCompatActivity
	{
		private const string TAG = "RWO-APP";

		internal static readonly string CHANNEL_ID = "my_notification_channel";
		internal static readonly int NOTIFICATION_ID = 100;

		/// <summary>
		/// Stays false until Firebase is set up in OnCreate, so errors caught by the handlers
		/// registered earlier are dropped rather than sent to Crashlytics before it is initialized.
		/// </summary>
		private bool IsCrashReportEnable { get; set; }

		// The process-wide error handlers of this activity, removed again when it is destroyed.
		EventHandler<RaiseThrowableEventArgs> _runtimeErrors;
		UnhandledExceptionEventHandler _unhandledErrors;
		EventHandler<UnobservedTaskExceptionEventArgs> _asyncErrors;

		#region Life Cycle Methods

		protected override void OnCreate(Bundle bundle)
		{
			Popup.Init(this);

			// Both layouts must be assigned before base.OnCreate, which builds the tab bar and
			// toolbar from them.
			TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

			base.OnCreate(bundle);

			// Phones are locked to portrait while other idioms may rotate; the Orientation and
			// ScreenSize entries in the attribute keep a rotation from recreating the activity.
			if (Device.Idiom == TargetIdiom.Phone)
				RequestedOrientation = ScreenOrientation.Portrait;

			// SSL Certificate verification
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicy) => { return sslPolicy == SslPolicyErrors.None; };

			// Devices below API 21 get their security provider updated through Play Services so
			// TLS connections can use current protocols.
			if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop) ProviderInstaller.InstallIfNeeded(Android.App.Application.Context);

			#region Firebase Crashlytics Implementation

			// Handle runtime errors
			AndroidEnvironment.UnhandledExceptionRaiser += _runtimeErrors = (sender, e) => {
				ReportError(e.Exception);
			};

			// Handle unhandled errors
			AppDomain.CurrentDomain.UnhandledException += _unhandledErrors = (sender, e) => {
				ReportError(e.ExceptionObject as Exception);
			};

			// Handle async errors
			TaskScheduler.UnobservedTaskException += _asyncErrors = (sender, e) => {
				ReportError(e.Exception);
			};

			// Holds the item id and name attached to the AppOpen analytics event below.
			Bundle appBundle = new Bundle();

			//Initialize Firebase
			FirebaseApp.InitializeApp(this);
			var analytics = FirebaseAnalytics.GetInstance(this);
			var crashlytics = FirebaseCrashlytics.Instance;
			crashlytics.Log("RWO Xam Android starting...");
			appBundle.PutString(FirebaseAnalytics.Param.ItemId, "rwo-xam-droid");
			appBundle.PutString(FirebaseAnalytics.Param.ItemName, "RWO Xam Droid");
			analytics.LogEvent(FirebaseAnalytics.Event.AppOpen, appBundle);
			crashlytics.SetCrashlyticsCollectionEnabled(true);
			crashlytics.SendUnsentReports();

			// From here on ReportError forwards exceptions; anything caught before this line was
			// ignored.
			IsCrashReportEnable = true;

			#endregion

			Forms.Init(this, bundle);
			Xamarin.Essentials.Platform.Init(this, bundle);

			//Image Library
			CachedImageRenderer.Init(true);

			// Registration must come before the Get below. The FCM service object receives the
			// token result only if it implements IOnCompleteListener; otherwise the token request
			// is skipped.
			DependencyService.Register<WorkOrder.Services.IFCMServices, WorkOrder.Droid.Renderer.FCMServicesRenderer>();
			DependencyService.Register<jalneRo.Services.IAppServices, jalneRo.Forms.Droid.AppServicesRenderer>();

			var tokenListener = DependencyService.Get<WorkOrder.Services.IFCMServices>() as IOnCompleteListener;

			if (tokenListener != null && FirebaseMessaging.Instance != null)
				FirebaseMessaging.Instance.GetToken().AddOnCompleteListener(tokenListener);

			// Check if its called from the notification
			var data = new Dictionary<string, string>();
			// Extras of the launching intent, such as a tapped notification's data, are copied
			// into the map handed to App. Keys are unique within a Bundle, so Add cannot collide,
			// and an extra that is not a string becomes a null value.
			if (Intent.Extras != null)
			{
				foreach (var key in Intent.Extras.KeySet())
				{
					var value = Intent.Extras.GetString(key);
					data.Add(key, value);
				}
			}

			//Check google play services
			IsPlayServicesAvailable();
			// Create notification channel if it's not existing yet.
			CreateNotificationChannel();

			//User Dialog
			Acr.UserDialogs.UserDialogs.Init(this);
			//CurrentActivity
			CrossCurrentActivity.Current?.Init(this, bundle);

			XamForms.Controls.Droid.Calendar.Init();

			// The final argument is the request code that comes back through OnActivityResult
			// below.
			GoogleClientManager.Initialize(this, null, "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com", null, 9637);

			// Runs last because App needs Forms, Essentials and every plugin above already
			// initialized.
			LoadApplication(new WorkOrder.App(data));
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// Every result is forwarded; GoogleClientManager picks out its own request code.
			GoogleClientManager.OnAuthCompleted(requestCode, resultCode, data);
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Rechecked on each resume so a Play Services install or update made in the meantime
			// is noticed; the result is ignored here.
			IsPlayServicesAvailable();
			CreateNotificationChannel();
			Log.Verbose(TAG, "RWO resuming");
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Android calls OnStart, OnResume, OnPause and OnStop in that order, so APP_STATE
			// moves FOREGROUND, PAUSED, BACKGROUND as the user leaves the app.
			Preferences.Set("APP_STATE", "FOREGROUND", "APP_LIFE"); // "BACKGROUND | PAUSED | FOREGROUND"
			Log.Verbose(TAG, "RWO entering to foreground");
		}

		protected override void OnPause()
		{
			base.OnPause();

			Preferences.Set("APP_STATE", "PAUSED", "APP_LIFE"); // "BACKGROUND | PAUSED | FOREGROUND"
			Log.Verbose(TAG, "RWO paused, entering to background");
		}

		protected override void OnDestroy()
		{
			(Xamarin.Forms.Application.Current as IDisposable)?.Dispose();
			// These handlers hang on process-wide static events. Without removing them, a
			// recreated activity would add a second set, report each error twice, and keep this
			// instance alive.
			AndroidEnvironment.UnhandledExceptionRaiser -= _runtimeErrors;
			AppDomain.CurrentDomain.UnhandledException -= _unhandledErrors;
			TaskScheduler.UnobservedTaskException -= _asyncErrors;

			base.OnDestroy();
			AppExtensions.DebugPrint("Activity Destroyed");

			Preferences.Set("APP_STATE", "BACKGROUND", "APP_LIFE"); // "BACKGROUND | PAUSED | FOREGROUND"
			Log.Verbose(TAG, "RWO destroyed, entering to background");

			// Blocks until the Akavache cache has shut down, so pending writes are flushed before
			// the process can be killed.
			Akavache.BlobCache.Shutdown().Wait();
		}

		protected override void OnStop()
		{
			base.OnStop();

			Preferences.Set("APP_STATE", "BACKGROUND", "APP_LIFE"); // "BACKGROUND | PAUSED | FOREGROUND"
			Log.Verbose(TAG, "RWO stopped, entering to background");
		}

		#endregion

		#region Methods

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			// The Permissions plugin completes its pending requests from this callback before the
			// base activity handles it.
			PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Report Firebase Crashlytics errors / exceptions
		/// </summary>
		/// <param name="ex"></param>
		void ReportError(Exception ex)
		{
			if (!IsCrashReportEnable)
				return;

			// With an inner exception, one log entry holds the outer message and trace, then
			// "InnerException: " followed by the inner message and trace.
			if (ex.InnerException != null)
			{
				string inner = $"{ex.InnerException.Message}\n{ex.InnerException.StackTrace}";
				var error = $"{ex.Message}\n{ex.StackTrace}\nInnerException: {inner}";
				FirebaseCrashlytics.Instance.Log(error);
			}
			else
			{
				var error = $"{ex.Message}\n{ex.StackTrace}";
				FirebaseCrashlytics.Instance.Log(error);
			}

			// The log lines written just before are attached by Crashlytics to this non-fatal
			// report.
			FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(ex));
		}

		/// <summary>
		/// Check if appropriate Google Play Services is available.
		/// </summary>
		/// <returns></returns>
		public bool IsPlayServicesAvailable()
		{
			int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
			// Any code other than Success returns false, and both failure branches still ask Play
			// Services to prompt the user to install or update.
			if (resultCode != ConnectionResult.Success)
			{
				if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
				{
					GoogleApiAvailability.Instance.MakeGooglePlayServicesAvailable(this);
					AppExtensions.DebugPrint(GoogleApiAvailability.Instance.GetErrorString(resultCode),"FCM");
				}
				else
				{
					AppExtensions.DebugPrint("This device is not supported", "FCM");
					Log.Verbose("FCM", "This device is not supported");
					GoogleApiAvailability.Instance.MakeGooglePlayServicesAvailable(this);
				}
				return false;
			}
			else
			{
				AppExtensions.DebugPrint("Google Play Services is available.","FCM");
				Log.Verbose("FCM", "Google Play Services is available.");
				return true;
			}
		}

		/// <summary>
		/// CreateNotificationChannel by app's package name, description and notification importance
		/// </summary>
		private void CreateNotificationChannel()
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
			{
				// Notification channels are new in API 26 (and not a part of the
				// support library). There is no need to create a notification
				// channel on older versions of Android.
				return;
			}

			// Creating a channel whose id already exists leaves it in place, so calling this on
			// every resume adds no duplicates.
			var channel = new NotificationChannel(CHANNEL_ID,
				"FCM Notifications",
				NotificationImportance.Default)
			{
				Description = "Firebase Cloud Messages appear in this channel"
			};

			var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
			notificationManager.CreateNotificationChannel(channel);

			AppExtensions.DebugPrint("Notification channel created.", "FCM");
			Log.Verbose("FCM", "Notification channel created.");
		}
		#endregion
	}
}
