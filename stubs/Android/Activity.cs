// Stand-in for Android's activity framework (Android.App / Android.Content, Mono.Android is not usable on net10.0):
// activities are created, started and finished on the UI thread in Android's lifecycle order; intents carry extras.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label, Icon, Theme, Name;
		public bool Exported, MainLauncher;
		public ConfigChanges ConfigurationChanges;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { public string Name; }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) => Actions = actions;
		public string[] Actions { get; }
		public string[] Categories;
	}

	public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

	public class Activity : Context
	{
		public Intent Intent { get; set; }
		public ScreenOrientation RequestedOrientation { get; set; }
		public bool IsFinishing { get; private set; }
		internal bool Resumed, Created, Destroyed;

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
		public virtual void OnBackPressed() => Finish();

		public void Finish()
		{
			if (IsFinishing) return;
			IsFinishing = true;
			Headless.Post(() => ActivityStack.Close(this));
		}

		internal void Create(Bundle b) { OnCreate(b); Created = true; }
		internal void Start() => OnStart();
		internal void Resume()
		{
			OnResume(); Resumed = true;
			if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity != null) Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;
		}
		internal void Pause() { if (!Resumed) return; Resumed = false; OnPause(); }
		internal void Stop() => OnStop();
		internal void Destroy() { if (Destroyed) return; Destroyed = true; OnDestroy(); }
	}

	/// <summary>The device's task: the activities started, top last, and Android's order of lifecycle calls.</summary>
	public static class ActivityStack
	{
		static readonly List<Activity> Stack = new List<Activity>();
		public static IReadOnlyList<Activity> All => Stack;
		public static Activity Top => Stack.LastOrDefault();

		internal static void Launch(Intent intent)
		{
			var type = intent.Component;
			if (type == null)
			{
				Headless.Record("intent", intent.ToString());   // meant for another app (share sheet, viewer, ...)
				return;
			}
			if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
			{
				var i = Stack.FindLastIndex(a => a.GetType() == type);
				if (i >= 0) foreach (var a in Stack.Skip(i).Reverse().ToList()) { a.Pause(); a.Stop(); a.Destroy(); Stack.Remove(a); }
			}
			var prev = Top;
			prev?.Pause();
			var act = (Activity)Activator.CreateInstance(type, true);
			act.Intent = intent;
			act.Create(null);
			if (act.IsFinishing) { act.Destroy(); prev?.Resume(); return; }
			Stack.Add(act);
			act.Start();
			act.Resume();
			prev?.Stop();
		}

		internal static void Close(Activity act)
		{
			if (!Stack.Remove(act)) { act.Destroy(); return; }
			var wasTop = act.Resumed;
			act.Pause();
			if (wasTop && Top != null) { Top.Start(); Top.Resume(); }
			act.Stop();
			act.Destroy();
		}

		/// <summary>The user leaves for the home screen: the top activity is paused and stopped.</summary>
		public static void Home() { if (Top?.Resumed != true) return; Top.Pause(); Top.Stop(); }

		/// <summary>The user comes back to the app: its top activity is started and resumed again.</summary>
		public static void Return() { if (Top == null || Top.Resumed) return; Top.Start(); Top.Resume(); }
	}

	public class Application : Context
	{
		static Context _context;
		/// <summary>The application context (what launchers and services start activities through).</summary>
		public static Context Context => _context ??= new Application();

		static XElement _manifest;
		/// <summary>The app's AndroidManifest.xml, embedded in the head assembly as "AndroidManifest.xml".</summary>
		internal static XElement Manifest => _manifest ??= AppDomain.CurrentDomain.GetAssemblies()
			.Where(a => !a.IsDynamic && a.GetManifestResourceNames().Contains("AndroidManifest.xml"))
			.Select(a => XDocument.Load(a.GetManifestResourceStream("AndroidManifest.xml")).Root).FirstOrDefault();
	}

	public class Service : Context
	{
		public virtual void OnCreate() { }
		/// <summary>
		/// In this stub an unknown channel only drops the notification with a log line. On Android
		/// 8+ startForeground with an invalid channel crashes the app.
		/// </summary>
		public void StartForeground(int id, Notification notification) => NotificationManager.Post(id, notification, "foreground service");
	}

	public class Notification
	{
		public string ChannelId, Title, Text, BigText;
		public PendingIntent ContentIntent;
		public override string ToString() => $"[{ChannelId}] {Title}: {BigText ?? Text}";
	}

	public enum NotificationImportance { Default = 3 }

	public class NotificationChannel
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string Description { get; set; }
	}

	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager();
		static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (Channels) Channels[channel.Id] = channel;
		}

		/// <summary>Shows it in the shade, or drops it as Android 8+ does when its channel was never created.</summary>
		internal static void Post(int id, Notification n, string how = null)
		{
			bool known;
			lock (Channels) known = n.ChannelId != null && Channels.ContainsKey(n.ChannelId);
			if (!known && (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
				Headless.Record("log", $"E/NotificationService: No Channel found for channel={n.ChannelId}, notification #{id} dropped");
			else
				Headless.Record("notification", $"#{id} {n}" + (how != null ? $" ({how})" : ""));
		}
	}

	[Flags] public enum PendingIntentFlags { Immutable = 67108864, UpdateCurrent = 134217728, OneShot = 1073741824 }

	public class PendingIntent : Java.Lang.Object
	{
		public Intent Intent { get; private set; }
		/// <summary>
		/// This stub ignores requestCode and flags. On Android they decide whether an existing
		/// PendingIntent is reused or updated.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
	}
}

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";

		public virtual void StartActivity(Intent intent) => Headless.Post(() => Android.App.ActivityStack.Launch(intent));

		/// <summary>
		/// In this stub any other name gives null, whereas Android returns the matching system
		/// service.
		/// </summary>
		public virtual object GetSystemService(string name) => name == NotificationService ? Android.App.NotificationManager.Instance : null;

		public PackageManager PackageManager => PackageManager.Instance;

		public string PackageName => (string)Android.App.Application.Manifest?.Attribute("package");
	}

	[Flags]
	public enum ActivityFlags { GrantReadUriPermission = 1, ClearTop = 67108864 }

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

		public Intent(string action) => Action = action;
		public Intent(Context context, Type type) => Component = type;

		public string Action { get; set; }
		public string Type { get; private set; }
		public Type Component { get; }
		public ActivityFlags Flags { get; private set; }

		/// <summary>A copy of the extras, or null when there are none (as on Android).</summary>
		public Bundle Extras { get { if (_extras.Count == 0) return null; var b = new Bundle(); foreach (var kv in _extras) b.Put(kv.Key, kv.Value); return b; } }

		public Intent PutExtras(Bundle extras) { foreach (var k in extras.KeySet()) _extras[k] = extras.Get(k); return this; }
		public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }
		public Intent PutExtra(string name, Java.Lang.Object value) { _extras[name] = value; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetType(string type) { Type = type; return this; }

		public static Intent CreateChooser(Intent target, string title) =>
			new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

		public override string ToString() => $"{Action ?? Component?.Name}{(Type != null ? " type=" + Type : "")}" +
			string.Concat(_extras.Select(kv => $" {kv.Key}={kv.Value}"));
	}
}

namespace Android.Content.PM
{
	[Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
	public enum ScreenOrientation { Portrait = 1 }
	public enum Permission { Denied = -1, Granted = 0 }

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		/// <summary>Read from the app's AndroidManifest.xml.</summary>
		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			var m = Android.App.Application.Manifest;
			XNamespace a = "http://schemas.android.com/apk/res/android";
			if (m == null || (string)m.Attribute("package") != packageName) throw new NameNotFoundException(packageName);
			return new PackageInfo
			{
				PackageName = packageName,
				VersionName = (string)m.Attribute(a + "versionName"),
				LongVersionCode = long.Parse((string)m.Attribute(a + "versionCode") ?? "0"),
				ApplicationInfo = new ApplicationInfo { Label = (string)m.Element("application")?.Attribute(a + "label") },
			};
		}

		public class NameNotFoundException : Java.Lang.Exception { public NameNotFoundException(string name) : base(name) { } }
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName, VersionName;
		public long LongVersionCode;
		public ApplicationInfo ApplicationInfo;
	}

	public class ApplicationInfo : Java.Lang.Object
	{
		internal string Label;
		public string LoadLabel(PackageManager pm) => Label;
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> _map = new Dictionary<string, object>();
		public void PutString(string key, string value) => _map[key] = value;
		public string GetString(string key) => _map.TryGetValue(key, out var v) ? v as string : null;
		public ICollection<string> KeySet() => _map.Keys.ToList();
		internal object Get(string key) => _map.TryGetValue(key, out var v) ? v : null;
		internal void Put(string key, object value) => _map[key] = value;
		public override string ToString() => "Bundle[" + string.Join(", ", _map.Select(kv => kv.Key + "=" + kv.Value)) + "]";
	}

	public enum BuildVersionCodes { Lollipop = 21, O = 26, R = 30 }

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>The device's API level.</summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
		}
	}

	public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
	{
		System.Threading.Tasks.Task<TResult> _task;
		protected virtual TResult RunInBackground(params TParams[] @params) => default;
		/// <summary>
		/// Here each call starts RunInBackground again on the thread pool. Android's AsyncTask
		/// throws when executed a second time.
		/// </summary>
		public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
		{
			_task = System.Threading.Tasks.Task.Run(() => RunInBackground(@params));
			return this;
		}
		public TResult GetResult() => _task.GetAwaiter().GetResult();
	}
}
