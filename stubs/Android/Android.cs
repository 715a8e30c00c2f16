// Stand-ins for small parts of Mono.Android (not usable on net10.0): runtime glue, the log, graphics, media scanner, Uri.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Platform.Android;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute { public bool AllMembers; public bool Conditional; }

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	public interface IJavaObject { }

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception e) => Exception = e;
		public Exception Exception { get; }
		public bool Handled { get; set; }
	}

	public static class AndroidEnvironment
	{
		/// <summary>Raised for an exception nothing caught on the UI thread.</summary>
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
		internal static void Raise(RaiseThrowableEventArgs e) => UnhandledExceptionRaiser?.Invoke(null, e);
	}

	public static class Extensions
	{
		public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject =>
			instance as T ?? (typeof(T) == typeof(Java.Lang.String) ? new Java.Lang.String(instance?.ToString()) as T : throw new InvalidCastException(instance?.GetType() + " -> " + typeof(T)));
	}
}

namespace Android.Util
{
	public static class Log
	{
		static int Write(char level, string tag, string msg, Exception e = null)
		{
			Headless.Record("log", $"{level}/{tag}: {msg}" + (e != null ? " " + e : ""));
			// This stub always returns 0. Android's Log methods return the number of bytes
			// written.
			return 0;
		}
		public static int Verbose(string tag, string msg) => Write('V', tag, msg);
		public static int Debug(string tag, string msg) => Write('D', tag, msg);
		public static int Info(string tag, string msg) => Write('I', tag, msg);
		public static int Error(string tag, string msg) => Write('E', tag, msg);
		public static int Error(string tag, string msg, Java.Lang.Throwable tr) => Write('E', tag, msg, tr);
	}
}

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object { }

	public struct Color
	{
		public Color(int argb) => ToArgb = argb;
		public int ToArgb { get; }
	}

	public static class PorterDuff { public enum Mode { SrcAtop = 9 } }
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public Android.Graphics.Color? Tint { get; private set; }
		/// <summary>
		/// This stub only records the colour; the mode is ignored and nothing is drawn. On Android
		/// the drawable is tinted by the mode.
		/// </summary>
		public void SetColorFilter(Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode) => Tint = color;
	}
}

namespace Android.Views
{
	public interface IMenuItem { Android.Graphics.Drawables.Drawable Icon { get; } }
}

namespace Android.Views.Animations { internal static class Placeholder { } }

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string _s;
		Uri(string s) => _s = s;
		public static Uri Parse(string uriString) => new Uri(uriString);
		public override string ToString() => _s;
	}
}

namespace Android.Media
{
	public static class MediaScannerConnection
	{
		public interface IOnScanCompletedListener { void OnScanCompleted(string path, Android.Net.Uri uri); }

		/// <summary>Adds the files to the device's gallery and tells the listener, from a worker thread as Android does.</summary>
		public static void ScanFile(Android.Content.Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback) =>
			System.Threading.Tasks.Task.Run(() =>
			{
				for (int i = 0; i < paths.Length; i++)
				{
					Headless.Record("gallery", paths[i] + " (" + mimeTypes?.ElementAtOrDefault(i) + ")");
					callback?.OnScanCompleted(paths[i], Android.Net.Uri.Parse("file://" + paths[i]));
				}
			});
	}
}
