// Stand-ins for Firebase (Xamarin.Firebase.*) and Google Play services (Xamarin.GooglePlayServices.*), neither served:
// what the app asks of them is recorded where the device shows it; messages reach the app's FirebaseMessagingService.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Firebase
{
	public class FirebaseApp : Java.Lang.Object
	{
		static FirebaseApp _app;
		public static FirebaseApp InitializeApp(Context context) => _app ??= new FirebaseApp();
	}
}

namespace Firebase.Analytics
{
	public class FirebaseAnalytics : Java.Lang.Object
	{
		public static class Param { public const string ItemId = "item_id"; public const string ItemName = "item_name"; }
		public static class Event { public const string AppOpen = "app_open"; }
		static readonly FirebaseAnalytics Instance = new FirebaseAnalytics();
		public static FirebaseAnalytics GetInstance(Context context) => Instance;
		public void LogEvent(string name, Bundle parameters) => Headless.Record("analytics", name + " " + parameters);
	}
}

namespace Firebase.Crashlytics
{
	public class FirebaseCrashlytics : Java.Lang.Object
	{
		public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();
		bool _enabled;
		readonly List<string> _unsent = new List<string>();
		public void Log(string message) => Headless.Record("crashlytics", message);
		public void SetCrashlyticsCollectionEnabled(bool enabled) => _enabled = enabled;
		public void RecordException(Java.Lang.Throwable throwable)
		{
			Headless.Record("crashlytics", "non-fatal " + throwable.InnerException?.GetType().Name + ": " + throwable.Message);
			if (!_enabled) _unsent.Add(throwable.Message);
		}
		public void SendUnsentReports() { foreach (var m in _unsent) Headless.Record("crashlytics", "sent " + m); _unsent.Clear(); }
	}
}

namespace Firebase.Iid
{
	public interface IInstanceIdResult { string Token { get; } }

	public class FirebaseInstanceId : Java.Lang.Object
	{
		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
		public string Token => Firebase.Messaging.FirebaseMessaging.DeviceToken;
	}
}

namespace Firebase.Messaging
{
	public class FirebaseMessaging : Java.Lang.Object
	{
		public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
		/// <summary>This install's registration token.</summary>
		internal static readonly string DeviceToken = "fcm-" + Guid.NewGuid().ToString("N");

		public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task(new Java.Lang.String(DeviceToken));

		public Android.Gms.Tasks.Task SubscribeToTopic(string topic)
		{
			Headless.Record("fcm", "subscribed to topic " + topic);
			// In this stub the task is already successful, whereas on a device it completes only
			// after the server confirms.
			return new Android.Gms.Tasks.Task(null);
		}

		/// <summary>What Firebase does with a message for this device: hands it to the app's messaging service, off the UI thread.</summary>
		public static System.Threading.Tasks.Task Deliver(RemoteMessage message)
		{
			var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetTypes())
				.FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract
					&& t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>()
						.Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
			if (type == null) throw new InvalidOperationException("no service declares com.google.firebase.MESSAGING_EVENT");
			return System.Threading.Tasks.Task.Run(() =>
			{
				var service = (FirebaseMessagingService)Activator.CreateInstance(type);
				service.OnCreate();
				service.OnMessageReceived(message);
			});
		}
	}

	public class FirebaseMessagingService : Service
	{
		public virtual void OnMessageReceived(RemoteMessage message) { }
		public virtual void OnNewToken(string token) { }
	}

	public class RemoteMessage : Java.Lang.Object
	{
		readonly Notification _notification;
		public RemoteMessage(string title, string body, IDictionary<string, string> data = null)
		{
			_notification = title == null && body == null ? null : new Notification { Title = title, Body = body };
			Data = data ?? new Dictionary<string, string>();
		}
		public IDictionary<string, string> Data { get; }
		public Notification GetNotification() => _notification;

		public class Notification : Java.Lang.Object
		{
			public string Title { get; internal set; }
			public string Body { get; internal set; }
		}
	}
}

namespace Android.Gms.Common
{
	public static class ConnectionResult { public const int Success = 0; public const int ServiceMissing = 1; }

	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
		/// <summary>This device has Play services installed and current.</summary>
		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
		public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing;
		public Android.Gms.Tasks.Task MakeGooglePlayServicesAvailable(Activity activity) => new Android.Gms.Tasks.Task(null);
		public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
	}
}

namespace Android.Gms.Security
{
	public static class ProviderInstaller
	{
		/// <summary>
		/// This stub has an empty body. On a device the call installs or updates the security
		/// provider and throws when it cannot.
		/// </summary>
		public static void InstallIfNeeded(Context context) { }
	}
}

namespace Android.Gms.Tasks
{
	public interface IOnCompleteListener { void OnComplete(Task task); }

	public class Task : Java.Lang.Object
	{
		internal Task(Java.Lang.Object result, Java.Lang.Exception error = null) { Result = result; Exception = error; }
		public bool IsSuccessful => Exception == null;
		public Java.Lang.Object Result { get; }
		public Java.Lang.Exception Exception { get; }
		/// <summary>The listener runs on the main thread, as Play services' default executor does.</summary>
		public Task AddOnCompleteListener(IOnCompleteListener listener)
		{
			Headless.Post(() => listener.OnComplete(this));
			return this;
		}
	}
}
