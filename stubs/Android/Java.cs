// Stand-in for the Java.* bindings of Mono.Android (not usable on net10.0).
using System;
using System.Collections.Generic;
using System.IO;

namespace Java.Lang
{
	public class Object : Android.Runtime.IJavaObject, IDisposable
	{
		public void Dispose() { }
	}

	public class Throwable : System.Exception, Android.Runtime.IJavaObject
	{
		public Throwable() { }
		public Throwable(string message, System.Exception inner = null) : base(message, inner) { }
		public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.Message, e);
	}

	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}

	public sealed class String : Object
	{
		readonly string _s;
		public String(string s) => _s = s;
		public override string ToString() => _s;
	}

	public static class JavaSystem
	{
		public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		readonly string _path;
		public File(string path) => _path = path;
		public string Name => Path.GetFileName(_path);
		/// <summary>
		/// Path.GetFullPath also drops "." and ".." segments, which Java's getAbsolutePath keeps as
		/// written.
		/// </summary>
		public string AbsolutePath => Path.GetFullPath(_path);
	}
}

namespace Java.Net
{
	public static class URLConnection
	{
		/// <summary>
		/// Only these extensions are known here; Android's MIME table knows far more, so other
		/// names give null in this stub.
		/// </summary>
		static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["bmp"] = "image/bmp",
			["pdf"] = "application/pdf", ["txt"] = "text/plain", ["html"] = "text/html", ["htm"] = "text/html",
			["xml"] = "application/xml", ["zip"] = "application/zip", ["mp4"] = "video/mp4", ["mp3"] = "audio/mpeg",
		};
		/// <summary>The MIME type for the file name's extension, null when unknown.</summary>
		public static string GuessContentTypeFromName(string fname) =>
			Types.TryGetValue(Path.GetExtension(fname ?? "").TrimStart('.'), out var t) ? t : null;
	}
}
