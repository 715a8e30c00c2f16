// Stand-ins for Android-only parts of plugins not served: Plugin.CurrentActivity, FFImageLoading's renderer init, Akavache's BlobCache.
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		Activity Activity { get; set; }
		void Init(Activity activity, Bundle bundle);
	}

	public static class CrossCurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

		sealed class CurrentActivityImplementation : ICurrentActivity
		{
			public Activity Activity { get; set; }
			public void Init(Activity activity, Bundle bundle) => Activity = activity;
		}
	}
}

namespace FFImageLoading.Forms.Platform
{
	public static class CachedImageRenderer
	{
		/// <summary>Registers the cached-image renderer; no image is drawn here.</summary>
		public static void Init(bool? enableFastRenderer) { }
	}
}

namespace Akavache
{
	public static class BlobCache
	{
		/// <summary>Flushes pending cache writes; nothing is held open here.</summary>
		public static Task Shutdown() => Task.CompletedTask;
	}
}
